/*
 * Connects the add-in to Excel and supplies its ribbon. On connection it stores the Excel
 * application in Globals. Once startup is done, and when the RenameControl setting is Y, it adds a
 * temporary rename button to the ActiveX control context menu. The ribbon's record-at-mark button
 * starts Excel's recorder into a new workbook; a timer then polls until recording stops and passes
 * the macro name to RecAtMark.MoveRecordedCode. Recording state is inferred by comparing Excel's
 * live MacroRecord label with the label read when the ribbon XML was requested.
 */
using System;
using System.Runtime.InteropServices;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;

namespace VBETools
{
    [ComVisible(true),
    Guid("3D1BAAE4-B71C-45B1-813D-80922FED915E"),
    ProgId("VBETools.ConnectXL"),
    System.ComponentModel.Description("VBE Tools Connector for Microsoft Excel"),
    ]
    public partial class ConnectXL : IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// Static field that holds the polling timer only while a recording started from the ribbon
        /// is running.
        /// </summary>
        private static System.Windows.Forms.Timer timer;
        private CommandBarButton oBtn;

        public static string psMENU_TAG = "VBETools";

        // Excel.OnConnection
        public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref System.Array custom)
        {
            try
            {
                Globals.WriteLogEntry("Excel OnConnection start");

                Globals.xl = (Microsoft.Office.Interop.Excel.Application)Application;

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
                Globals.WriteLogEntry("Excel OnConnection end");
            }
        }

        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref System.Array custom)
        {
            try
            {
                Globals.WriteLogEntry("Excel OnDisconnection start");

                // Deleting the button here also removes it when only the add-in is unloaded, not
                // Excel itself.
                if (oBtn != null) oBtn.Delete();

                Globals.WriteLogEntry("Excel OnDisconnection end");
            }
            catch (Exception e)
            {
                Globals.WriteLogEntry("Error " + e.Message);
            }
            // This release follows the try, so the button and application wrappers are cleared
            // even if Delete threw.
            if (oBtn != null) Marshal.ReleaseComObject(oBtn); // 2.14
            oBtn = null;
            Marshal.ReleaseComObject(Globals.xl); // 2.14
            Globals.xl = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        public void OnStartupComplete(ref System.Array custom)
        {
            this.InitializeAddIn();
        }

        public void OnBeginShutdown(ref System.Array custom)
        {
        }

        /// <summary>
        /// Puts the rename button on Excel's right-click menu for ActiveX controls on a sheet.
        /// </summary>
        void InitializeAddIn()
        {
            Globals.WriteLogEntry("Excel InitializeAddIn start");
            CommandBars cbs = null;
            CommandBar cb = null;
            CommandBarControls cbcs = null;
            try
            {
                // The oBtn check stops a second call from adding a duplicate button. Y is passed
                // as the default setting value.
                if (oBtn == null && Globals.GetRegistryValue("RenameControl", "Y").Equals("Y"))
                {
                    cbs = Globals.xl.CommandBars;
                    cb = cbs["ActiveX Control"];
                    cbcs = cb.Controls;
                    // Temporary controls are not kept between Excel sessions, so the button is
                    // added again each time.
                    oBtn = (CommandBarButton)cbcs.Add(MsoControlType.msoControlButton, Temporary: true);
                    oBtn.Caption = "Rename Control and Code";
                    oBtn.Tag = psMENU_TAG;
                    oBtn.BeginGroup = true;
                    // oBtn is kept in a field, so the wrapper, and with it the Click handler,
                    // stays alive after this method returns.
                    oBtn.Click += BtnClick;
                }
            }
            catch (Exception e)
            {
                Globals.WriteLogEntry("Error " + e.Message);
            }
            finally
            {
                // Only the intermediate collection and bar wrappers are released; the button stays
                // referenced in oBtn.
                if (cbcs != null) Marshal.ReleaseComObject(cbcs);
                if (cb != null) Marshal.ReleaseComObject(cb);
                if (cbs != null) Marshal.ReleaseComObject(cbs);
            }
            Globals.WriteLogEntry("Excel InitializeAddIn end");
        }

        public void BtnClick(CommandBarButton button, ref bool cancelDefault)
        {
            try
            {
                Renamer.RenameExcelControl();
                // Set only after a successful rename, which suppresses Excel's own action for the
                // click. If the rename throws, the flag stays unchanged.
                cancelDefault = true;
            }
            catch
            {
            }
        }

        #region IRibbonExtensibility Members
        /// <summary>
        /// Creates the shared RecAtMark object and captures the current MacroRecord label as the
        /// baseline that isXlRecording compares against.
        /// </summary>
        string IRibbonExtensibility.GetCustomUI(string RibbonID)
        {
            Globals.recAtMark = new RecAtMark();
            mRecordMacroText = RecordMacroLabel;
            return GetResource("Ribbon.xml");
        }

        public void RibbonLoaded(IRibbonUI ribbon)
        {
            Globals.recAtMark.Ribbon = ribbon;
        }

        public bool RecAtMarkVisible(IRibbonControl control)
        {
            return Globals.GetRegistryValue("EnableRecAtMark", "Y").Equals("Y");
        }

        public bool RecAtMarkEnabled(IRibbonControl control)
        {
            // Enabled only while the remembered module still holds the marker line.
            return Globals.recAtMark != null && Globals.recAtMark.CanRecordAtMark;
        }

        public string RecAtMarkLabel(IRibbonControl control)
        {
            return isXlRecording ? "Stop Recording" : "Record at Mark";
        }
        #endregion

        /// <summary>
        /// The ribbon button: stops a running recording, or else records a new macro into a new
        /// workbook and watches for the recording to end.
        /// </summary>
        public void RecAtMarkClick(IRibbonControl control)
        {
            CommandBars oCmdBars = null;
            try
            {
                if (isXlRecording)
                {
                    oCmdBars = Globals.xl.CommandBars;
                    // Running MacroRecord while recording stops the recorder; the timer then sees
                    // the label change back.
                    oCmdBars.ExecuteMso("MacroRecord");
                }
                else
                {
                    // The name is VBETools followed by 14 digits of local time down to the second.
                    // MoveRecordedCode later finds the recorded procedure by this name.
                    mMacroName = "VBETools" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    // Record New Macro: the name, no shortcut key, stored in a new workbook (2).
                    if (Globals.xl.Dialogs[XlBuiltInDialog.xlDialogRecordMacro].Show(mMacroName, Type.Missing, 2))
                    {
                        // The timer only starts when the dialog returns true, so cancelling the
                        // dialog starts no polling. It fires every 500 ms.
                        timer = new System.Windows.Forms.Timer { Interval = 500 };
                        timer.Tick += CheckIfRecording;
                        timer.Start();
                    }
                }
                // Invalidating makes Excel call the label and enabled callbacks again, so the
                // caption switches.
                Globals.recAtMark.Ribbon.Invalidate();
            }
            catch (Exception e)
            {
                Globals.WriteLogEntry("Error " + e.Message);
            }
            finally
            {
                if (oCmdBars != null) Marshal.ReleaseComObject(oCmdBars);
            }
        }

        string mRecordMacroText = "";
        string mMacroName = "";

        private void CheckIfRecording(object sender, EventArgs e)
        {
            // Runs on the UI thread. Once the label matches the baseline again, the recorded body
            // is moved to the marker and polling ends.
            if (!isXlRecording)
            {
                Globals.recAtMark.MoveRecordedCode(mMacroName);

                // stop timer
                timer.Stop();
                timer = null;
                Globals.recAtMark.Ribbon.Invalidate();
            }
        }

        /// <summary>
        /// A readonly property that gets the current label of Excel's
        /// macro record control
        /// </summary>
        string RecordMacroLabel
        {
            get
            {
                CommandBars oCmdBars = null;
                try
                {
                    oCmdBars = Globals.xl.CommandBars;
                    // isXlRecording relies on this caption differing from the baseline while
                    // recording. Any failure returns an empty string.
                    return oCmdBars.GetLabelMso("MacroRecord");
                }
                catch
                { }
                finally
                {
                    if (oCmdBars != null) Marshal.ReleaseComObject(oCmdBars);
                }
                return "";
            }
        }

        bool isXlRecording
        {
            // True whenever the live label differs from the one captured in GetCustomUI.
            get { return !RecordMacroLabel.Equals(mRecordMacroText); }
        }

        string GetResource(string resourceName)
        {
            System.Reflection.Assembly oAsm;
            string[] resourceNames;
            System.IO.StreamReader textStreamReader;
            string resourceText;

            oAsm = System.Reflection.Assembly.GetExecutingAssembly();
            resourceNames = oAsm.GetManifestResourceNames();

            foreach (string name in resourceNames)
            {
                // Manifest names carry a namespace prefix, so the first name ending with the file
                // name is used. Null is returned when none match.
                if (name.EndsWith(resourceName))
                {
                    textStreamReader = new System.IO.StreamReader(oAsm.GetManifestResourceStream(name));
                    resourceText = textStreamReader.ReadToEnd();
                    textStreamReader.Close();
                    return resourceText;
                }
            }
            return null;
        }
    }
}
