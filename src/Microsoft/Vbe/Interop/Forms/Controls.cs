/*
 * COM interface for a form's control collection. Count uses dispatch id 60, Item is the default
 * member at dispatch id 0, and the interface can be enumerated.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Vbe.Interop.Forms
{
    /// <summary>
    /// The collection of controls on a form.
    /// </summary>
    [ComImport]
    [Guid("04598FC7-866C-11CF-AB7C-00AA00C08FCF")]
    [DefaultMember("Item")]
    [TypeIdentifier]
    public interface Controls : IEnumerable
    {
        [DispId(60)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(60)]
            get;
        }

        /// <summary>
        /// varg is marshaled as a VARIANT and the result as IDispatch, so the call is late-bound
        /// through dynamic.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic Item([In][MarshalAs(UnmanagedType.Struct)] object varg);
    }
}
