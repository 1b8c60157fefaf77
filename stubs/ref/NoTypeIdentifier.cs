// Stand-in build support (see VBETools.Ref.csproj): a TypeIdentifier attribute in each interop
// namespace takes the place of System.Runtime.InteropServices.TypeIdentifierAttribute there.
using System;

namespace Extensibility { class TypeIdentifierAttribute : Attribute { public TypeIdentifierAttribute() { } public TypeIdentifierAttribute(string scope, string identifier) { } } }
namespace Microsoft.Vbe.Interop { class TypeIdentifierAttribute : Extensibility.TypeIdentifierAttribute { public TypeIdentifierAttribute() { } public TypeIdentifierAttribute(string scope, string identifier) { } } }
namespace Microsoft.Vbe.Interop.Forms { class TypeIdentifierAttribute : Extensibility.TypeIdentifierAttribute { public TypeIdentifierAttribute() { } } }
namespace Microsoft.Office.Core { class TypeIdentifierAttribute : Extensibility.TypeIdentifierAttribute { public TypeIdentifierAttribute() { } public TypeIdentifierAttribute(string scope, string identifier) { } } }
namespace Microsoft.Office.Interop.Excel { class TypeIdentifierAttribute : Extensibility.TypeIdentifierAttribute { public TypeIdentifierAttribute() { } public TypeIdentifierAttribute(string scope, string identifier) { } } }
