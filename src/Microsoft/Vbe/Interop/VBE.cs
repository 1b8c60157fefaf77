/*
 * Declares the VBA editor's top-level object and its window type as embedded COM interfaces with
 * no managed bodies. Every accessor is an InternalCall stub that COM fills in, bound by its
 * DispId. VBE extends Application and exposes the command bars, the window collection, the
 * selected component, the main and active windows, and the active project and code pane. Of these,
 * only the active project and code pane can also be set. Window covers one editor window: closing
 * it, its visibility, its kind as a vbext_WindowType, its linked frame and its handle. Changing a
 * DispId or a member declaration breaks the binding to the editor.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Vbe.Interop.Forms;

namespace Microsoft.Vbe.Interop
{
    /// <summary>
    /// The top-level object in the Visual Basic for Applications development environment.
    /// </summary>
    [ComImport]
    [Guid("0002E166-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface VBE : Application
    {
        [DispId(108)]
        Microsoft.Office.Core.CommandBars CommandBars
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(108)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(110)]
        Windows Windows
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(110)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Read-write; the setter passes the project in as a COM interface pointer to switch which
        /// project is active.
        /// </summary>
        [DispId(201)]
        VBProject ActiveVBProject
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(201)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(201)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        [DispId(202)]
        VBComponent SelectedVBComponent
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(202)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(204)]
        Window MainWindow
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(204)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(205)]
        Window ActiveWindow
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(205)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Also read-write; assigning a CodePane asks the editor to make that pane active.
        /// </summary>
        [DispId(206)]
        CodePane ActiveCodePane
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(206)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(206)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }
    }


    /// <summary>
    /// Represents a window in the Visual Basic development environment.
    /// </summary>
    [ComImport]
    [Guid("0002E16B-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Window
    {
        /// <summary>
        /// Close takes no arguments and returns nothing, so success can only be seen from the
        /// editor's state afterward.
        /// </summary>
        [DispId(99)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Close();

        [DispId(106)]
        bool Visible
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(106)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(106)]
            [param: In]
            set;
        }

        /// <summary>
        /// The kind arrives as a raw integer mapped onto vbext_WindowType, where ToolWindow is 15,
        /// not 13.
        /// </summary>
        [DispId(112)]
        vbext_WindowType Type
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(112)]
            get;
        }

        /// <summary>
        /// Returns another Window, so frame windows can be reached by chaining this property.
        /// </summary>
        [DispId(117)]
        Window LinkedWindowFrame
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(117)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The native window handle is returned as a 32-bit int.
        /// </summary>
        [DispId(120)]
        int HWnd
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(120)]
            get;
        }
    }
}
