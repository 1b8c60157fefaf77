using System.Runtime.InteropServices;

namespace Microsoft.Vbe.Interop.Forms
{
    /// <summary>
    /// A UserForm's designer; Selected holds the controls selected on it (0-based).
    /// </summary>
    [ComImport]
    [Guid("04598FC8-866C-11CF-AB7C-00AA00C08FCF")]
    [TypeIdentifier]
    public interface UserForm
    {
        [DispId(0x202)]
        Controls Selected
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// A control on a form. Its position and size are reached late-bound.
    /// </summary>
    [ComImport]
    [Guid("04598FC6-866C-11CF-AB7C-00AA00C08FCF")]
    [TypeIdentifier]
    public interface Control
    {
        [DispId(0x100)]
        string Name { get; set; }
    }

    [ComImport]
    [Guid("29B86A70-F52E-11CE-9BCE-00AA00608E01")]
    [TypeIdentifier]
    public interface Frame
    {
        [DispId(0x202)]
        Controls Selected
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport]
    [Guid("04598FC9-866C-11CF-AB7C-00AA00C08FCF")]
    [TypeIdentifier]
    public interface MultiPage
    {
        /// <summary>
        /// The page shown in the designer.
        /// </summary>
        [DispId(0x205)]
        Page SelectedItem
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport]
    [Guid("5CEF5612-713D-11CE-80C9-00AA00611080")]
    [TypeIdentifier]
    public interface Page
    {
        [DispId(0x202)]
        Controls Selected
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
