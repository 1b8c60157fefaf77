using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("VBE Tools")]
[assembly: AssemblyDescription("VBE Tools for VBA")]
[assembly: AssemblyProduct("VBE Tools")]
[assembly: ComVisible(false)]
// The type library id that PerfTestSingle.AddCalls adds to a VBA project's references.
[assembly: Guid("5A1E5C27-3B8D-4F6A-9C0E-2D7B41F08A63")]
[assembly: AssemblyVersion("3.0.0.0")]
[assembly: AssemblyFileVersion("3.0.0.0")]
