/*
 * Checks the add-in's registry entries under HKEY_CURRENT_USER: a 32-bit VBE key, a 64-bit VBE key
 * and an Excel key.
 */
using Microsoft.Win32;
using VBEHost;
using Xunit;

namespace VBETools.Tests
{
    public class RegistrationTests : HostTest
    {
        const string Vbe32 = @"HKEY_CURRENT_USER\Software\Microsoft\VBA\VBE\6.0\Addins\VBETools.ConnectVBA";
        const string Vbe64 = @"HKEY_CURRENT_USER\Software\Microsoft\VBA\VBE\6.0\Addins64\VBETools.ConnectVBA";
        const string Excel = @"HKEY_CURRENT_USER\Software\Microsoft\Office\Excel\Addins\VBETools.ConnectXL";

        [Fact]
        public void Registering_writes_the_three_addin_keys_keeping_existing_ones_and_unregistering_removes_them()
        {
            // Register leaves this existing key with LoadBehavior 0 and does not even add a
            // FriendlyName, while the two new keys get LoadBehavior 3.
            Registry.SetValue(Vbe32, "LoadBehavior", 0, RegistryValueKind.DWord);

            Host.Register(typeof(ConnectVBA).Assembly);

            Assert.Equal(0, Registry.GetValue(Vbe32, "LoadBehavior", null));
            Assert.Null(Registry.GetValue(Vbe32, "FriendlyName", null));
            Assert.Equal(3, Registry.GetValue(Vbe64, "LoadBehavior", null));
            Assert.Equal(3, Registry.GetValue(Excel, "LoadBehavior", null));
            Assert.Equal("VBE Tools for VBA", Registry.GetValue(Excel, "FriendlyName", null));

            // Unregister removes all three, including the key that existed before, so
            // Registry.GetValue returns the null default passed in.
            Host.Unregister(typeof(ConnectVBA).Assembly);

            Assert.Null(Registry.GetValue(Vbe32, "LoadBehavior", null));
            Assert.Null(Registry.GetValue(Vbe64, "LoadBehavior", null));
            Assert.Null(Registry.GetValue(Excel, "LoadBehavior", null));
        }
    }
}
