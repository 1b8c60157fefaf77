/*
 * Writes and removes the per-user registry entries that list this assembly's two connector ProgIds
 * as add-ins for the VBA editor (both the 32-bit and 64-bit keys) and for Excel. regasm calls the
 * two attributed static methods during registration and unregistration.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

[ComVisible(true)]
[Guid("AD3C2663-00C0-48AA-AB9A-7EB4B2C4635A")]
[ProgId("VBETools.Register")]
[System.ComponentModel.Description("VBE Tools registration helper")]
public class COMAddinRegistration
{
    [ComRegisterFunction()] // Executed when registered with regasm
    public static void RegisterFunction(Type t)
    {
        // Each path keeps its hive prefix because Registry.SetValue needs the full name.
        // AddCOMAddinEntries strips the prefix again to open the key under CurrentUser.
        AddCOMAddinEntries("HKEY_CURRENT_USER\\Software\\Microsoft\\VBA\\VBE\\6.0\\Addins\\VBETools.ConnectVBA");
        AddCOMAddinEntries("HKEY_CURRENT_USER\\Software\\Microsoft\\VBA\\VBE\\6.0\\Addins64\\VBETools.ConnectVBA");
        AddCOMAddinEntries("HKEY_CURRENT_USER\\Software\\Microsoft\\Office\\Excel\\Addins\\VBETools.ConnectXL");
    }

    private static void AddCOMAddinEntries(string keyName)
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName.Replace("HKEY_CURRENT_USER\\", ""), true))
        {
            // An existing key is left untouched, so re-registering keeps any names or LoadBehavior
            // already there. SetValue creates the key when it is missing.
            if (key == null) // It doesn't exist
            {
                Registry.SetValue(keyName, "Description", "VBE Tools for VBA", RegistryValueKind.String);
                Registry.SetValue(keyName, "FriendlyName", "VBE Tools for VBA", RegistryValueKind.String);
                // LoadBehavior 3 is the Office value for an add-in that is loaded at startup.
                Registry.SetValue(keyName, "LoadBehavior", 3, RegistryValueKind.DWord);
            }
        }
    }

    [ComUnregisterFunction()] // Executed when unregistered with regasm
    public static void UnregisterFunction(Type t)
    {
        RemoveCOMAddinEntries("Software\\Microsoft\\VBA\\VBE\\6.0\\Addins", "VBETools.ConnectVBA");
        RemoveCOMAddinEntries("Software\\Microsoft\\VBA\\VBE\\6.0\\Addins64", "VBETools.ConnectVBA");
        RemoveCOMAddinEntries("Software\\Microsoft\\Office\\Excel\\Addins", "VBETools.ConnectXL");
        // The AddinsData key is only removed here; registration never creates it.
        RemoveCOMAddinEntries("Software\\Microsoft\\Office\\Excel\\AddinsData", "VBETools.ConnectXL");
    }

    private static void RemoveCOMAddinEntries(string keyName, string folder)
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName, true))
        {
            if (key != null) // if the key exists
            {
                // The false argument makes a missing subkey a no-op instead of an exception.
                Registry.CurrentUser.DeleteSubKeyTree(keyName + "\\" + folder, false);
            }
        }
    }
}
