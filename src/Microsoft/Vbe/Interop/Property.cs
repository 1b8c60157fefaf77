using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Vbe.Interop;
using Microsoft.Vbe.Interop.Forms;

namespace Microsoft.Vbe.Interop
{
    /// <summary>
    /// Represents a property of an object in the development environment.
    /// </summary>
    [ComImport]
    [Guid("0002E18C-0000-0000-C000-000000000046")]
    [DefaultMember("Value")]
    [TypeIdentifier]
    public interface Property
    {
        //
        // Summary:
        //     Gets or sets the value of the property.
        //
        // Returns:
        //     The value of the property.
        [DispId(0)]
        dynamic Value
        {
            // Marshalled as a VARIANT, so the getter can return any COM value type; callers must
            // cast the result to the type they expect.
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            get;

            // The setter also takes a VARIANT, and the DispId of 0 makes Value the default member,
            // so late-bound callers can assign to the Property itself.
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            set;
        }
    }
}
