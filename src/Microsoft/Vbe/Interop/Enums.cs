/*
 * COM interop enumerations for the VBA editor's object model: window kinds, procedure kinds,
 * project protection states and component kinds. The TypeIdentifier attribute links each enum to
 * its type-library type, so embedded copies are treated as the same type. Values cross the COM
 * boundary as plain integers, so they must keep the numbers the editor uses.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Vbe.Interop.Forms;
namespace Microsoft.Vbe.Interop
{
    [Guid("BE39F3DB-1B13-11D0-887F-00A0C90F2744")]
    [TypeIdentifier("0002e157-0000-0000-c000-000000000046", "Microsoft.Vbe.Interop.vbext_WindowType")]
    public enum vbext_WindowType
    {
        vbext_wt_CodeWindow = 0,
        vbext_wt_Designer = 1,
        vbext_wt_Browser = 2,
        vbext_wt_Watch = 3,
        vbext_wt_Locals = 4,
        vbext_wt_Immediate = 5,
        vbext_wt_ProjectWindow = 6,
        vbext_wt_PropertyWindow = 7,
        vbext_wt_Find = 8,
        vbext_wt_FindReplace = 9,
        vbext_wt_Toolbox = 10,
        vbext_wt_LinkedWindowFrame = 11,
        vbext_wt_MainWindow = 12,
        /// <summary>
        /// The value jumps from 12 to 15, so keep these explicit numbers when editing.
        /// </summary>
        vbext_wt_ToolWindow = 15
    }


    [TypeIdentifier("0002e157-0000-0000-c000-000000000046", "Microsoft.Vbe.Interop.vbext_ProcKind")]
    public enum vbext_ProcKind
    {
        /// <summary>
        /// Numbered implicitly by order, so Proc=0, Let=1, Set=2 and Get=3, and reordering changes
        /// what the editor receives.
        /// </summary>
        vbext_pk_Proc,
        vbext_pk_Let,
        vbext_pk_Set,
        vbext_pk_Get
    }

    [Guid("0002E129-0000-0000-C000-000000000046")]
    [TypeIdentifier("0002e157-0000-0000-c000-000000000046", "Microsoft.Vbe.Interop.vbext_ProjectProtection")]
    public enum vbext_ProjectProtection
    {
        /// <summary>
        /// Implicitly none=0 and locked=1.
        /// </summary>
        vbext_pp_none,
        vbext_pp_locked
    }

    /// <summary>
    /// Indicates a component's type.
    /// </summary>
    // https://learn.microsoft.com/en-us/office/vba/language/reference/user-interface-help/vbext-componenttype-enumeration
    [Guid("BE39F3D5-1B13-11D0-887F-00A0C90F2744")]
    [TypeIdentifier("0002e157-0000-0000-c000-000000000046", "Microsoft.Vbe.Interop.vbext_ComponentType")]
    public enum vbext_ComponentType
    {
        vbext_ct_StdModule = 1, // Standard module
        vbext_ct_ClassModule = 2, // Class module
        vbext_ct_MSForm = 3, // Form (in Access, a Form and its associated class module)
        /// <summary>
        /// The gaps up to 11 and 100 are part of the mapping, so don't renumber these members.
        /// </summary>
        vbext_ct_ActiveXDesigner = 11,
        vbext_ct_Document = 100 // Document module in Excel, Access, and Word, or a Document object in Word
    }
}
