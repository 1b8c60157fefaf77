using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Vbe.Interop.Forms;

namespace Microsoft.Vbe.Interop
{
    /// <summary>
    /// Represents a reference to a type library or a project.
    /// </summary>
    [ComImport]
    [Guid("0002E17E-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Reference
    {
        //
        // Summary:
        //     Returns the globally unique identifier of the referenced type library.
        [DispId(1610743811)]
        string Guid
        {
            // The GUID comes back as a BSTR, so callers compare text and must allow for any
            // difference in case or braces.
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743811)]
            get;
        }
    }

    /// <summary>
    /// Represents the code behind a component.
    /// </summary>
    [ComImport]
    [Guid("0002E16E-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _CodeModule
    {
        //
        // Summary:
        //     Gets or sets the name of a code element.
        //
        // Returns:
        //     Returns the name of a code element as a System.String.
        [DispId(0)]
        string Name
        {
            // DispId 0 makes Name the default member of the module when it is reached late-bound.
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            set;
        }

        /// <summary>
        /// Gets a range of code lines.
        /// </summary>
        /// <param name="StartLine">The line index at which to start</param>
        /// <param name="Count">The number of lines to return</param>
        /// <returns>Returns the indicated code as a <see cref="System.String"/>.</returns>
        [IndexerName("Lines")]
        [DispId(1610743814)]
        string this[[In] int StartLine, [In] int Count]
        {
            // The indexer is exposed to COM as the Lines property and takes two arguments, the
            // first line and a count. Lines are numbered from 1, so reading a whole module uses
            // StartLine 1 and Count CountOfLines.
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743814)]
            get;
        }

        //
        // Summary:
        //     Returns the number of lines in this code module.
        //
        // Returns:
        //     Returns the number of lines as an Int32.
        [DispId(1610743815)]
        int CountOfLines
        {
            // The count includes the declaration lines at the top of the module. An empty module
            // returns 0.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743815)]
            get;
        }

        //
        // Summary:
        //     Inserts a new line at a specified location.
        //
        // Parameters:
        //   Line:
        //     The location where the new line will be placed.
        //
        //   String:
        //     The new text to be placed in the code window.
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743816)]
        void InsertLines([In] int Line, [In][MarshalAs(UnmanagedType.BStr)] string String);

        //
        // Summary:
        //     Deletes one or more lines from this code module.
        //
        // Parameters:
        //   StartLine:
        //     Index of the code line at which to start deleting lines.
        //
        //   Count:
        //     The number of lines to delete.
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743817)]
        void DeleteLines([In] int StartLine, [In] int Count = 1);

        //
        // Summary:
        //     Replaces an existing line at a specified location.
        //
        // Parameters:
        //   Line:
        //     The location of the replacement line.
        //
        //   String:
        //     The new text that will replace what is there.
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743818)]
        void ReplaceLine([In] int Line, [In][MarshalAs(UnmanagedType.BStr)] string String);

        //
        // Summary:
        //     Gets a value indicating the number of lines in the named procedure in the
        //     active module.
        //
        // Parameters:
        //   ProcName:
        //     The name of the procedure.
        //
        //   ProcKind:
        //     The kind of procedure to return the length of.
        //
        // Returns:
        //     The number of lines in the specified procedure.
        [SpecialName]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743820)]
        int get_ProcCountLines([In][MarshalAs(UnmanagedType.BStr)] string ProcName, [In] vbext_ProcKind ProcKind);

        //
        // Summary:
        //     Returns the line number of the first line of the body of the specified procedure
        //     in the active module.
        //
        // Parameters:
        //   ProcName:
        //     The name of the procedure.
        //
        //   ProcKind:
        //     The kind of procedure to return data about.
        //
        // Returns:
        //     The line number of the first line of the body of the procedure.
        [SpecialName]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743821)]
        int get_ProcBodyLine([In][MarshalAs(UnmanagedType.BStr)] string ProcName, [In] vbext_ProcKind ProcKind);

        //
        // Summary:
        //     Returns the name of the procedure at a particular line in the code module.
        //
        // Parameters:
        //   Line:
        //     The line number of the procedure to return information about.
        //
        // Returns:
        //     name of the procedure
        [SpecialName]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743822)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_ProcOfLine([In] int Line, out vbext_ProcKind ProcKind);

        //
        // Summary:
        //     Gets a value indicating the number of lines constituting declarations for the
        //     module.
        //
        // Returns:
        //     The number of declaration lines in the module.
        [DispId(1610743823)]
        int CountOfDeclarationLines
        {
            // Declaration lines run from line 1 to this count. The first procedure therefore
            // starts no earlier than this count plus 1; for example, with 3 declaration lines,
            // procedures begin at line 4 or later.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743823)]
            get;
        }
    }
}
