/*
 * Connects the add-in to the VBA editor. On connection it stores the editor, its main window
 * handle and the add-in object in Globals, and it builds the editor menus once host startup is
 * over. On disconnection it removes those menus and releases the stored COM references. The menus
 * are built from OnConnection when the add-in loads after startup, or from OnStartupComplete when
 * it loads at startup; a null check keeps a second set from being made.
 */
using System;
using System.Runtime.InteropServices;
using Extensibility;
using Microsoft.Vbe.Interop;

namespace VBETools
{
    [ComVisible(true),
    Guid("016FC2DB-357E-415B-8960-D1600FC525FF"),
    ProgId("VBETools.ConnectVBA"),
    System.ComponentModel.Description("VBE Tools Connector for the Microsoft VBE"),
    ]

    public class ConnectVBA : IDTExtensibility2
    {
        public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref System.Array custom)
        {
            Window vbeWindow = null;
            try
            {
                Globals.WriteLogEntry("VBE OnConnection start");

                Globals.vbe = (VBE)Application;
                vbeWindow = Globals.vbe.MainWindow;
                Globals.vbeHWnd = new IntPtr(vbeWindow.HWnd);
                Globals.addIn = (AddIn)AddInInst;
                if (Globals.addIn != null)
                    Globals.addIn.Object = new PerfTestGlobal(); // set to return of our object library

                switch (ConnectMode)
                {
                    case ext_ConnectMode.ext_cm_AfterStartup:
                        this.InitializeAddIn();
                        break;
                    case ext_ConnectMode.ext_cm_Startup:
                        break;
                }

            }
            catch (Exception e)
            {
                Globals.WriteLogEntry("Error " + e.Message);
            }
            finally
            {
                Globals.WriteLogEntry("VBE OnConnection end");
                // The window wrapper is only needed to read the handle, so it is released here
                // whether or not the setup threw.
                if (vbeWindow != null) Marshal.ReleaseComObject(vbeWindow);
            }
        }

        // Vbe.OnDisconnection applies to both Excel modes
        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref System.Array custom)
        {
            try
            {
                Globals.WriteLogEntry("VBE OnDisconnection start");

                // Delete VBE dropdown menu, must happen before ReleaseComObject(Globals.xl, Globals.addIn & Globals.vbe)
                if (Globals.menus != null) Globals.menus.RemoveVBEMenus(closing: true);
                if (Globals.menus != null) GC.SuppressFinalize(Globals.menus);
            }
            catch (Exception e)
            {
                Globals.WriteLogEntry("Error " + e.Message);
            }
            finally
            {
                Globals.WriteLogEntry("VBE OnDisconnection end");
            }
            // These steps run outside the try, so the references are cleared even when menu
            // removal fails.
            Globals.menus = null;
            Marshal.ReleaseComObject(Globals.addIn);
            Globals.addIn = null;
            Marshal.ReleaseComObject(Globals.vbe);
            Globals.vbe = null;
            // Collecting twice with a wait in between lets the finalizers of released wrappers
            // run, then reclaims what they freed.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        /// <summary>
        /// At startup OnConnection skips menu creation, so the menus are built here instead.
        /// </summary>
        public void OnStartupComplete(ref System.Array custom)
        {
            this.InitializeAddIn();
        }

        public void OnBeginShutdown(ref System.Array custom)
        {
        }

        // Add menus to the VBE
        void InitializeAddIn()
        {
            Globals.WriteLogEntry("VBE InitializeAddIn start");
            // A repeat call, from both OnConnection and OnStartupComplete, leaves the existing
            // menus in place.
            if (Globals.menus == null)
            {
                Globals.menus = new Menus();
                Globals.menus.SetUpVBEMenus();
            }
            Globals.WriteLogEntry("VBE InitializeAddIn end");
        }
    }

}
