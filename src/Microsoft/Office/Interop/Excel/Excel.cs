using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Excel's application object. ActiveWorkbook, ActiveSheet and Selection are VARIANTs.
    /// </summary>
    [ComImport]
    [Guid("000208D5-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Application
    {
        [DispId(308)]
        dynamic ActiveSheet { get; }

        [DispId(311)]
        dynamic ActiveWorkbook { get; }

        [DispId(1439)]
        CommandBars CommandBars { get; }

        [DispId(761)]
        Dialogs Dialogs { get; }

        [DispId(147)]
        dynamic Selection { get; }

        [DispId(1470)]
        Microsoft.Vbe.Interop.VBE VBE { get; }

        [DispId(572)]
        Workbooks Workbooks { get; }
    }

    /// <summary>
    /// The open workbooks, numbered from 1.
    /// </summary>
    [ComImport]
    [Guid("000208DB-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Workbooks : IEnumerable
    {
        [DispId(0)]
        Workbook this[[In][MarshalAs(UnmanagedType.Struct)] object Index] { get; }

        [DispId(118)]
        int Count { get; }
    }

    public delegate void WorkbookEvents_BeforeCloseEventHandler(ref bool Cancel);

    [ComImport]
    [Guid("000208DA-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Workbook
    {
        [DispId(277)]
        void Close([In, Optional] object SaveChanges, [In, Optional] object Filename, [In, Optional] object RouteWorkbook);

        [DispId(1427)]
        bool HasVBProject { get; }

        [DispId(1466)]
        Microsoft.Vbe.Interop.VBProject VBProject { get; }

        event WorkbookEvents_BeforeCloseEventHandler BeforeClose;
    }

    [ComImport]
    [Guid("000208D8-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Worksheet
    {
        /// <summary>
        /// The name of the sheet's VBA module.
        /// </summary>
        [DispId(1373)]
        string CodeName { get; }
    }

    /// <summary>
    /// An ActiveX control on a sheet.
    /// </summary>
    [ComImport]
    [Guid("00020883-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface OLEObject
    {
        [DispId(110)]
        string Name { get; set; }

        [DispId(1528)]
        ShapeRange ShapeRange { get; }
    }

    [ComImport]
    [Guid("000C031D-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface ShapeRange
    {
        [DispId(110)]
        string Name { get; set; }
    }

    [ComImport]
    [Guid("00020879-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Dialogs : IEnumerable
    {
        [DispId(0)]
        Dialog this[[In] XlBuiltInDialog Index] { get; }
    }

    /// <summary>
    /// A built-in dialog; Show's arguments fill its fields, and it returns false when cancelled.
    /// </summary>
    [ComImport]
    [Guid("0002087A-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Dialog
    {
        [DispId(496)]
        bool Show([In, Optional] object Arg1, [In, Optional] object Arg2, [In, Optional] object Arg3,
            [In, Optional] object Arg4);
    }

    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlBuiltInDialog")]
    public enum XlBuiltInDialog
    {
        /// <summary>
        /// Record New Macro: macro name, shortcut key, where to store it (2: a new workbook).
        /// </summary>
        xlDialogRecordMacro = 214
    }
}
