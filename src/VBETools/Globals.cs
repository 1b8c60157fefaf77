/*
 * Holds the add-in's shared state and small helpers that other classes call directly: the registry
 * key and title, the VBE and host objects, the menu and recording instances, and the
 * performance-test data. Settings are read from one registry key and fall back to a default.
 * Toolbars are found in the VBE by name, by id or by position. Log lines are appended to a
 * timestamped file, but only when a marker file exists. GetCommandBar returns null until vbe has
 * been assigned.
 */
using Microsoft.Office.Core;
using Microsoft.Vbe.Interop;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace VBETools
{
    internal static class Globals
    {
        #region Variables

        /// <summary>
        /// Full path including the hive, as Registry.GetValue and SetValue expect; every setting
        /// the add-in reads or writes is a value under this one key.
        /// </summary>
        public static string psREG_KEY = @"HKEY_CURRENT_USER\Software\Office Addins\VBE Tools";
        public static string psAPP_TITLE = "VBE Tools";
        public static bool pbIS_IN_EXCEL = false;

        /// <summary>
        /// One shared instance of the performance-test state, created when the class is first used.
        /// </summary>
        public static PerfTestData ptData = new PerfTestData();
        public static PerfTestResultWindow perfTestResultWindow;

        public static Microsoft.Office.Interop.Excel.Application xl = null;
        public static VBE vbe = null;
        public static AddIn addIn = null;
        public static IntPtr vbeHWnd;
        public static Menus menus = null;
        public static RecAtMark recAtMark = null;

        // Private variables

        private static string logFile = "";

        #endregion

        #region Methods

        public static string GetRegistryValue(
            string key,
            string defaultValue)
        {
            // Get a registry value (for use at startup)

            try
            {
                // GetValue gives null when the key itself is absent, so ToString throws and the
                // catch returns the default; a missing value name already yields defaultValue.
                // Example: with no EnableModuleSize value this returns "Y".
                return Registry.GetValue(psREG_KEY, key, defaultValue).ToString();
            }
            catch
            {
                return defaultValue;
            }
        }

        public static CommandBar GetCommandBar(
            string name,
            int id,
            int number)
        {
            // Find VBE's specified toolbar
            if (vbe == null)
            {
                return null;
            }
            CommandBars cbs = null;
            CommandBar cb = null;

            try
            {
                cbs = vbe.CommandBars;

                // Find by name or ID
                for (int i = 1; i <= cbs.Count; i++)
                {
                    // CommandBars is 1-based. Each bar that doesn't match is released at once, so
                    // only the bar being returned keeps a reference, and the caller owns it.
                    cb = cbs[i];
                    if (cb.Name.Equals(name) || cb.Id == id)
                    {
                        return cb;
                    }
                    Marshal.ReleaseComObject(cb);
                    cb = null;
                }
                // Not found, so locate by number
                if (number > 0)
                {
                    // Positional fallback, used only when number is positive. Callers pass 1 for
                    // the menu bar and 0 when a name or id match is required.
                    return cbs[number];
                }
                return null;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (cbs != null)
                {
                    // Releases the collection's wrapper only; the bar being returned is a separate
                    // wrapper that keeps its own reference.
                    Marshal.ReleaseComObject(cbs);
                }
                cbs = null;
            }
        }

        public static void WriteLogEntry(string message)
        {
            try
            {
                // "None" records that logging is off, so the folder checks run only once per
                // process.
                if (logFile.Equals("None"))
                {
                    return;
                }
                if (logFile.Equals(""))
                {
                    var sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Office Addins");
                    // Logging is switched on only by the presence of VBETdebug.txt in the Office
                    // Addins folder under the roaming application data folder.
                    if (!Directory.Exists(sPath) || !File.Exists(Path.Combine(sPath, "VBETdebug.txt")))
                    {
                        logFile = "None";
                        return;
                    }
                    // One file per session, named from the time of the first entry, with dots in
                    // place of colons because file names can't contain colons.
                    logFile = Path.Combine(sPath, "VE Tools " + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + ".txt");
                }

                // The file is opened in append mode and closed after each entry. Any IO failure is
                // swallowed, so logging never interrupts the caller.
                using (var writer = new StreamWriter(logFile, true))
                {
                    writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message);
                }
            }
            catch
            {
                // Ignore
            }
        }
        #endregion
    }

    /// <summary>
    /// Mutable state for the performance tester, reached through Globals.ptData. Its three
    /// collections start empty rather than null.
    /// </summary>
    internal class PerfTestData
    {
        public bool Monitoring;
        public bool ByCallStack;
        public List<PerfTestSingle.ProcMonitor> Monitors
            = new List<PerfTestSingle.ProcMonitor>();
        public Dictionary<string, PerfTestResult> Results
            = new Dictionary<string, PerfTestResult>();
        public List<string> CallStack
            = new List<string>();

    }
}
