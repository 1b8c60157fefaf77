using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Vbe.Interop
{
    /// <summary>
    /// The base of the VBE object.
    /// </summary>
    [ComImport]
    [Guid("0002E158-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Application
    {
    }

    /// <summary>
    /// The windows open in the VBE, numbered from 1.
    /// </summary>
    [ComImport]
    [Guid("0002E16A-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Windows : IEnumerable
    {
        [DispId(0)]
        Window Item([In][MarshalAs(UnmanagedType.Struct)] object index);

        [DispId(10)]
        int Count { get; }

        /// <summary>
        /// Hosts the ActiveX control named by ProgId in a new dockable window and hands the control
        /// back through DocObj.
        /// </summary>
        [DispId(11)]
        Window CreateToolWindow([In] AddIn AddInInst, [In] string ProgId, [In] string Caption,
            [In] string GuidPosition, [In, Out][MarshalAs(UnmanagedType.IDispatch)] ref object DocObj);
    }

    [ComImport]
    [Guid("0002E17A-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface AddIn
    {
        /// <summary>
        /// What VBA reaches as Application.VBE.Addins("...").Object.
        /// </summary>
        [DispId(6)]
        object Object
        {
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
            [param: In, MarshalAs(UnmanagedType.IDispatch)]
            set;
        }
    }

    [ComImport]
    [Guid("0002E160-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface VBProject
    {
        [DispId(1610743808)]
        string Name { get; set; }

        [DispId(1610743811)]
        References References { get; }

        [DispId(1610743821)]
        vbext_ProjectProtection Protection { get; }

        [DispId(1610743823)]
        VBComponents VBComponents { get; }
    }

    /// <summary>
    /// The components of a project, numbered from 1; Item also takes a component's name.
    /// </summary>
    [ComImport]
    [Guid("0002E162-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface VBComponents : IEnumerable
    {
        [DispId(0)]
        VBComponent Item([In][MarshalAs(UnmanagedType.Struct)] object index);

        [DispId(1)]
        VBProject Parent { get; }

        [DispId(10)]
        int Count { get; }
    }

    [ComImport]
    [Guid("0002E164-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface VBComponent
    {
        [DispId(1)]
        VBComponents Collection { get; }

        [DispId(2)]
        CodeModule CodeModule { get; }

        [DispId(4)]
        vbext_ComponentType Type { get; }

        [DispId(9)]
        Properties Properties { get; }

        /// <summary>
        /// The name can be set; the VBE refuses an invalid or taken name.
        /// </summary>
        [DispId(48)]
        string Name { get; set; }

        /// <summary>
        /// The designer of a UserForm is its Microsoft.Vbe.Interop.Forms.UserForm.
        /// </summary>
        [DispId(56)]
        object Designer
        {
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        /// <summary>
        /// "Forms.Form" for a UserForm.
        /// </summary>
        [DispId(60)]
        string DesignerID { get; }
    }

    /// <summary>
    /// The class interface of a code module.
    /// </summary>
    [ComImport]
    [Guid("0002E16E-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface CodeModule : _CodeModule
    {
        [DispId(1610743808)]
        VBComponent Parent { get; }
    }

    [ComImport]
    [Guid("0002E176-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface CodePane
    {
        /// <summary>
        /// Lines and columns are numbered from 1.
        /// </summary>
        [DispId(1610743812)]
        void GetSelection(out int StartLine, out int StartColumn, out int EndLine, out int EndColumn);

        [DispId(1610743821)]
        CodeModule CodeModule { get; }
    }

    [ComImport]
    [Guid("0002E188-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Properties : IEnumerable
    {
        [DispId(0)]
        Property Item([In][MarshalAs(UnmanagedType.Struct)] object index);
    }

    /// <summary>
    /// The references of a project, numbered from 1.
    /// </summary>
    [ComImport]
    [Guid("0002E17C-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface References : IEnumerable
    {
        [DispId(0)]
        Reference Item([In][MarshalAs(UnmanagedType.Struct)] object index);

        [DispId(10)]
        int Count { get; }

        [DispId(11)]
        Reference AddFromGuid([In] string Guid, [In] int Major, [In] int Minor);

        [DispId(13)]
        void Remove([In] Reference Reference);
    }
}
