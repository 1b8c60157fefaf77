/*
 * Builds and tears down the add-in's VBE menu items, toolbar buttons, nudger toolbar and nudge hot
 * keys, and routes their events. SetUpVBEMenus first calls RemoveVBEMenus, then adds controls
 * through AddControl. AddControl tags each control, stores an action name in its Parameter and
 * records it in mControls, so that RemoveVBEMenus can later delete and release it. BtnClick and
 * DdChange strip the tag from Parameter to pick the action. A one-second timer runs from the end
 * of setup until removal and refreshes the module-size button and the nudger while the VBE is the
 * foreground window. Registry settings decide which parts appear.
 */
using Microsoft.Office.Core;
using Microsoft.Vbe.Interop;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VBETools
{
    /// <summary>
    /// This class handles all the various menu operations, including setting
    /// up menus and controls, and the button and drop-down events.
    /// </summary>
    internal partial class Menus
    {
        #region Variables

        /// <summary>Menu tag value identifying the VBE Tools menu and its child menus and controls.</summary>
        public static string psMENU_TAG = "VBETools";
        /// <summary>Menu tag value identifying the VBE Tools References menu.</summary>
        public static string psMNU_TOOLSREFS = "VBEToolsRefs";
        /// <summary>Menu caption for the VBE Tools menu.</summary>
        public static string msMENU_TEXT = "&VBE Tools";
        /// <summary>Menu caption for the VBE Tools Options button.</summary>
        public static string msMENU_ABOUT = "VBE Tools Options";
        /// <summary>Menu caption for the VBE Tools Indent menu.</summary>
        public static string msMENU_PROJ_WIN = "Indent";

        /// <summary>
        /// Static, so the Timer created by the latest constructor replaces any earlier one. It
        /// drives OnTimedEvent and stays off from RemoveVBEMenus until the end of SetUpVBEMenus.
        /// </summary>
        private static Timer timer;

        /// <summary>
        /// The Options button, kept so that RemoveVBEMenus(closing: true) can release it.
        /// </summary>
        private CommandBarButton btnAbout;
        /// <summary>
        /// The module-size button on the Standard toolbar; ShowModuleSize rewrites its caption and
        /// tooltip on each tick. It is null when the option is off or the bar wasn't found.
        /// </summary>
        private CommandBarButton btnModSize;
        /// <summary>
        /// Performance tester tool window, created on first request and reused afterwards.
        /// </summary>
        private Window toolWindow;
        /// <summary>
        /// Hot-key hook bound to the VBE window handle, so Globals.vbeHWnd must be set before a
        /// Menus is constructed.
        /// </summary>
        private readonly OnKey onKey;
        private readonly FLicense mLicense;

        /// <summary>
        /// Compared with Globals.vbeHWnd so that timed updates run only while the VBE is active.
        /// </summary>
        [DllImport("user32", SetLastError = true)]
        public static extern IntPtr GetForegroundWindow();
        /// <summary>
        /// Suspends drawing of one window; passing IntPtr.Zero lifts the lock.
        /// </summary>
        [DllImport("user32")]
        private static extern long LockWindowUpdate(
            IntPtr Handle);

        private readonly Random mRnd = new Random();
        // List of VBE Tools menus and controls created in the VBE
        private readonly List<CommandBarControl> mControls
            = new List<CommandBarControl>();

        /// <summary>
        /// Receives every nudge request, from the toolbar buttons, the edge drop-down and the hot
        /// keys.
        /// </summary>
        private readonly Nudger nudger = new Nudger();

        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="Menus"/> class.
        /// </summary>
        public Menus()
        {
            Globals.WriteLogEntry("VBE Menus constructor start");
            onKey = new OnKey(Globals.vbeHWnd);
            mLicense = new FLicense("VBE Tools", 
                "{C97DF6B5-1C3C-4409-82C9-6857229D71E2}");
            // Fires once a second, but stays disabled until SetUpVBEMenus finishes, so no tick
            // touches controls that don't exist yet.
            timer = new Timer
                {
                    Interval = 1000,
                    Enabled = false
                };
            timer.Tick += OnTimedEvent;
            Globals.WriteLogEntry("VBE Menus constructor end");
        }
        /// <summary>
        /// Finalizes an instance of the <see cref="Menus"/> class.
        /// </summary>
        ~Menus()
        {
            // RemoveVBEMenus deletes, releases and clears the tracked controls and saves the
            // nudger bar layout before the remaining references are released.
            RemoveVBEMenus();
            for (var i = 0; i < mControls.Count; i++)
            {
                if (mControls[i] != null)
                {
                    Marshal.ReleaseComObject(mControls[i]);
                }
                mControls[i] = null;
            }
            if (btnAbout != null)
            {
                Marshal.ReleaseComObject(btnAbout);
            }
            btnAbout = null;
            if (btnModSize != null)
            {
                Marshal.ReleaseComObject(btnModSize);
            }
            btnModSize = null;
            if (toolWindow != null)
            {
                Marshal.ReleaseComObject(toolWindow);
            }
            toolWindow = null;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Builds the menus, toolbars and hot keys that the options enable, after removing what an
        /// earlier call built. A missing option counts as "Y".
        /// </summary>
        public void SetUpVBEMenus()
        {
            Globals.WriteLogEntry("SetUpVBEMenus start");
            // Clearing first lets the Options dialog call this method again without duplicating
            // controls. It also saves the nudger bar layout that AddNudgerToolbar then restores.
            RemoveVBEMenus();

            // Adding Performance Tester calls and the nudge hot keys need a licence or the trial.
            var licensed = mLicense.State == LicenseState.Licensed
                           || mLicense.State == LicenseState.InTrial;

            CommandBar cb = null;
            CommandBarControls cbcs = null;
            CommandBarControls popupControls = null;
            CommandBarPopup popup = null;
            try
            {
                // Finds the menu bar by name, or takes bar 1 when no bar is named "Menu Bar".
                cb = Globals.GetCommandBar("Menu Bar", 0, 1);
                cbcs = cb.Controls;
                // The top-level VBE Tools pop-up; the items below go into its Controls.
                popup = (CommandBarPopup)AddControl(cbcs, MsoControlType.msoControlPopup, msMENU_TEXT, "Menu");
                popupControls = popup.Controls;
                btnAbout = (CommandBarButton)AddControl(popupControls, MsoControlType.msoControlButton, msMENU_ABOUT, "Options");

                if (Globals.GetRegistryValue("EnablePerfTest", "Y").Equals("Y"))
                {
                    if (licensed)
                    {
                        // Only licensed or trial users get the Add Calls item; the removal and
                        // results items are added either way.
                        AddControl(popupControls, MsoControlType.msoControlButton, "Performance Tester: Add Calls...", "AddPerfTestCalls").BeginGroup = true;
                    }
                    // Starts the group when Add Calls is absent, so the separator sits above
                    // whichever performance item comes first.
                    AddControl(popupControls, MsoControlType.msoControlButton, "Performance Tester: Remove Calls from Project", "RemoveCallsFromProject").BeginGroup = !licensed;
                    AddControl(popupControls, MsoControlType.msoControlButton, "Performance Tester: Remove Calls from Module", "RemoveCallsFromModule");
                    AddControl(popupControls, MsoControlType.msoControlButton, "Performance Tester: Show Results Window", "ShowPerfTestWindow");
                }
                if (Globals.GetRegistryValue("EnableRecAtMark", "Y").Equals("Y"))
                {
                    AddControl(popupControls, MsoControlType.msoControlButton, "Set Recording Position", "SetRecordPos").BeginGroup = true;
                    AddControl(popupControls, MsoControlType.msoControlButton, "Remove Recording Position", "RemoveRecordPos");
                }
                if (Globals.GetRegistryValue("EnableCloseWindows", "Y").Equals("Y"))
                {
                    // The VBE's Window menu has the fixed id 30009.
                    AddBarControl((CommandBarPopup)cb.FindControl(Id: 30009), null, "Close All Windows", "CloseWindows");
                }
            }
            catch (Exception e)
            {
                // A failure here skips the remaining menu items, but the toolbar, nudger and
                // hot-key setup below still runs.
                Globals.WriteLogEntry("Error " + e.Message);
            }
            finally
            {
                if (popupControls != null) Marshal.ReleaseComObject(popupControls);
                if (cbcs != null) Marshal.ReleaseComObject(cbcs);
                // The added controls stay referenced through mControls and btnAbout after these
                // wrappers are released.
                if (cb != null) Marshal.ReleaseComObject(cb);
            }

            if (Globals.GetRegistryValue("RenameControl", "Y").Equals("Y"))
            {
                // Adds the item to the bar named "MSForms Control"; when no bar has that name,
                // AddBarControl logs and returns null.
                AddBarControl(null, "MSForms Control", "Rename Control and Code", "RenameControl");
            }
            if (Globals.GetRegistryValue("EnableModuleSize", "Y").Equals("Y"))
            {
                // Starts as "N/A" in caption-only style; ShowModuleSize fills in the size.
                btnModSize = (CommandBarButton)AddBarControl(null, "Standard", "N/A", "ModuleSize");
                if (btnModSize != null) btnModSize.Style = MsoButtonStyle.msoButtonCaption;
            }
            if (Globals.GetRegistryValue("EnableControlNudger", "Y").Equals("Y"))
            {
                AddNudgerToolbar();
            }

            // Hot keys need both a licence or trial and the EnableNudgeKeys setting.
            var nudgeKeys = licensed && Globals.GetRegistryValue("EnableNudgeKeys", "Y").Equals("Y");
            // Alt moves, Shift+Alt drags the top/left edge, Ctrl+Alt the bottom/right edge; a null
            // procedure unhooks the key.
            foreach (var key in new[] { OnKey.KEY_LEFT, OnKey.KEY_UP, OnKey.KEY_RIGHT, OnKey.KEY_DOWN })
            {
                foreach (var shift in new[] { OnKey.MOD_ALT, OnKey.MOD_ALT | OnKey.MOD_SHIFT, OnKey.MOD_ALT | OnKey.MOD_CONTROL })
                {
                    // Runs 12 times, four arrow keys by three modifier sets. When nudge keys are
                    // off, the same combinations are passed null, which clears any hooks left from
                    // an earlier call.
                    onKey.RegisterOnKey(key, shift, nudgeKeys ? NudgeKeys : (OnKey.HotKeyClick)null);
                }
            }

            // Started last so the first tick sees the finished controls.
            timer.Enabled = true;
            Globals.WriteLogEntry("SetUpVBEMenus end");
        }

        /// <summary>
        /// Adds a control with the VBE Tools tag and action to the pop-up, or else to the named bar,
        /// and keeps it so that RemoveVBEMenus deletes it. Returns null when there is no such bar.
        /// </summary>
        private CommandBarControl AddBarControl(CommandBarPopup popup, string barName, string caption, string action)
        {
            CommandBar cb = null;
            CommandBarControls cbcs = null;
            try
            {
                // With no pop-up, the bar must match barName exactly, because number 0 disables
                // the positional fallback. A missing bar leaves cb null, so cb.Controls throws
                // into the catch.
                if (popup == null)
                {
                    cb = Globals.GetCommandBar(barName, 0, 0);
                    cbcs = cb.Controls;
                }
                else
                {
                    cbcs = popup.Controls;
                }
                // AddControl tracks the control in mControls and it isn't released here; the
                // caller may also keep the returned reference.
                var control = AddControl(cbcs, MsoControlType.msoControlButton, caption, action);
                control.BeginGroup = true;
                return control;
            }
            catch (Exception e)
            {
                Globals.WriteLogEntry("Error " + e.Message);
                return null;
            }
            finally
            {
                if (cbcs != null) Marshal.ReleaseComObject(cbcs);
                if (cb != null) Marshal.ReleaseComObject(cb);
                // The pop-up passed in is released here, so callers must not use it after this
                // call.
                if (popup != null) Marshal.ReleaseComObject(popup);
            }
        }

        private CommandBarControl AddControl(CommandBarControls controls, MsoControlType type, string caption, string action)
        {
            // Temporary: Office removes the control when the host application closes, so it isn't
            // saved with the VBE's command bars.
            var control = controls.Add(type, Temporary: true);
            control.Caption = caption;
            control.Tag = psMENU_TAG;
            // BtnClick and DdChange read the action back by dropping the tag's length:
            // "VBEToolsOptions" becomes "Options".
            control.Parameter = psMENU_TAG + action;
            // Only buttons get the shared Click handler; the nudger combo box is wired to DdChange
            // by its caller.
            if (control is CommandBarButton button)
            {
                button.Click += BtnClick;
            }
            // Every control is tracked, including those on the pop-up and on the nudger toolbar,
            // so RemoveVBEMenus can delete it.
            mControls.Add(control);
            return control;
        }

        /// <summary>
        /// Adds the "VBE Tools Control Nudger" toolbar where RemoveVBEMenus saved it.
        /// </summary>
        private void AddNudgerToolbar()
        {
            CommandBars cbs = null;
            CommandBar cb = null;
            CommandBarControls cbcs = null;
            try
            {
                cbs = Globals.vbe.CommandBars;
                // A temporary bar that isn't a menu bar, added at the top. RemoveVBEMenus deletes
                // it after saving its layout.
                cb = cbs.Add("VBE Tools Control Nudger", MsoBarPosition.msoBarTop, false, true);
                cbcs = cb.Controls;
                var combo = (CommandBarComboBox)AddControl(cbcs, MsoControlType.msoControlComboBox, "Nudge:", "NudgeEdge");
                combo.AddItem("Control");
                combo.AddItem("Top/Left Edge");
                combo.AddItem("Bottom/Right Edge");
                // ListIndex is 1-based, so 1 selects "Control".
                combo.ListIndex = 1;
                combo.Style = MsoComboStyle.msoComboLabel;
                combo.Change += DdChange;
                // Each direction gets an action such as "NudgeLeft", which BtnClick maps back to
                // "Left".
                foreach (var dir in new[] { "Left", "Right", "Up", "Down" })
                {
                    ((CommandBarButton)AddControl(cbcs, MsoControlType.msoControlButton, dir, "Nudge" + dir))
                        .Style = MsoButtonStyle.msoButtonCaption;
                }

                // Restores the layout that RemoveVBEMenus saved, with the position defaulting to
                // the top. A stored value that isn't an integer throws and is logged, and the
                // settings after it, visibility included, are not applied.
                cb.Position = (MsoBarPosition)int.Parse(Globals.GetRegistryValue("NudgeBarPos", ((int)MsoBarPosition.msoBarTop).ToString()));
                var row = Globals.GetRegistryValue("NudgeBarRow", "");
                // Row, top and left are applied only when a value was saved; an empty string means
                // none was.
                if (row.Length > 0) cb.RowIndex = int.Parse(row);
                var top = Globals.GetRegistryValue("NudgeBarTop", "");
                if (top.Length > 0) cb.Top = int.Parse(top);
                var left = Globals.GetRegistryValue("NudgeBarLeft", "");
                if (left.Length > 0) cb.Left = int.Parse(left);
                cb.Visible = Globals.GetRegistryValue("NudgeBarVis", "Y").Equals("Y");
            }
            catch (Exception e)
            {
                Globals.WriteLogEntry("Error " + e.Message);
            }
            finally
            {
                if (cbcs != null) Marshal.ReleaseComObject(cbcs);
                if (cb != null) Marshal.ReleaseComObject(cb);
                if (cbs != null) Marshal.ReleaseComObject(cbs);
            }
        }

        /// <summary>
        /// Removes all the VBE menus and controls.
        /// </summary>
        public void RemoveVBEMenus(bool closing = false)
        {
            Globals.WriteLogEntry("RemoveVBEMenus start");
            // Stops the timer first so that no tick reaches btnModSize while it is being released.
            timer.Enabled = false;

            // Only on closing is the Options button released here; in a normal rebuild
            // SetUpVBEMenus reassigns btnAbout.
            if (closing && btnAbout != null)
            {
                Marshal.ReleaseComObject(btnAbout);
                btnAbout = null;
            }

            // Loop all controls deleting ours
            CommandBarControl control = null;
            try
            {
                for (var i = 0; i < mControls.Count; i++)
                {
                    control = mControls[i];
                    try
                    {
                        // When closing, controls are only released, not deleted; they were added
                        // as temporary.
                        if (control != null && !closing)
                        {
                            control.Delete();
                        }
                    }
                    catch
                    {
                        // Ignore any errors (mainly because sometimes VBE
                        // doesn't delete controls from toolbars and menus
                        // if they are the last ones present, caused by
                        // referencing a deleted control)
                    }
                    finally
                    {
                        if (control != null)
                        {
                            // Released whether or not Delete succeeded, so each tracked reference
                            // is released once.
                            Marshal.ReleaseComObject(control);
                        }
                        control = null;
                    }
                }
            }
            catch
            {
                // Ignore any errors
            }

            // Cleared even after an error, so the next setup starts from an empty list.
            mControls.Clear();

            // Release COM references if there are any
            if (btnModSize != null)
            {
                Marshal.ReleaseComObject(btnModSize);
            }
            btnModSize = null;

            // Save Nudger settings
            CommandBar cb = null;
            try
            {
                // Looked up by exact name only (number 0); the bar is absent when the nudger
                // option was off.
                cb = Globals.GetCommandBar("VBE Tools Control Nudger", 0, 0);
                if (cb != null)
                {
                    // Registry.SetValue creates the key if it is missing. These five values are
                    // the ones AddNudgerToolbar reads back.
                    Registry.SetValue(Globals.psREG_KEY,
                        "NudgeBarVis", cb.Visible ? "Y" : "N");
                    Registry.SetValue(Globals.psREG_KEY,
                        "NudgeBarPos", ((int)cb.Position).ToString());
                    Registry.SetValue(Globals.psREG_KEY,
                        "NudgeBarRow", cb.RowIndex.ToString());
                    Registry.SetValue(Globals.psREG_KEY,
                        "NudgeBarTop", cb.Top.ToString());
                    Registry.SetValue(Globals.psREG_KEY,
                        "NudgeBarLeft", cb.Left.ToString());
                    // Deleted only after its layout is saved, because the values come from the
                    // live bar.
                    cb.Delete(); // Remove it!
                }
            }
            catch
            {
                // Ignore any errors
            }
            finally
            {
                if (cb != null)
                {
                    Marshal.ReleaseComObject(cb);
                }
                cb = null;
            }
            Globals.WriteLogEntry("RemoveVBEMenus end");
        }
        /// <summary>
        /// Handles the Timer.Tick event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The EventArgs that contains the event data.</param>
        private void OnTimedEvent(
            object sender,
            EventArgs e)
        {
            try
            {
                // Skips all work unless the VBE window has focus, so nothing updates while another
                // window is active.
                if (GetForegroundWindow() == Globals.vbeHWnd)
                {
                    // Settings are read from the registry on every tick.
                    if (Globals.GetRegistryValue("EnableModuleSize", "Y")
                        .Equals("Y"))
                    {
                        ShowModuleSize();
                    }
                    if (Globals.GetRegistryValue("EnableControlNudger", "Y")
                        .Equals("Y"))
                    {
                        nudger.EnableNudgeControls();
                    }
                }
            }
            catch
            {
                // Ignore any errors
            }
        }

        /// <summary>
        /// Displays the current module's size
        /// </summary>
        private void ShowModuleSize()
        {
            if (Globals.vbe.ActiveWindow == null)
            {
                return;
            }
            Window win = null;
            CodePane pane = null;
            CodeModule mod = null;

            VBProject pro = null;
            VBComponent com = null;

            try
            {
                win = Globals.vbe.ActiveWindow;
                // True only for code windows; designers and object browser windows hide the size
                // button.
                var isModule = win.Type == vbext_WindowType.vbext_wt_CodeWindow
                               && win.Type != vbext_WindowType.vbext_wt_Designer
                               && win.Type != vbext_WindowType.vbext_wt_Browser;

                pane = Globals.vbe.ActiveCodePane;

                // A code window with no active code pane also falls to the else branch.
                if (isModule && pane != null)
                {
                    mod = pane.CodeModule;
                    btnModSize.Visible = true;

                    // Get the number of bytes in the current module
                    var size = mod.CountOfLines == 0
                                   ? 0
                                   : string.Join(string.Empty,
                                                 mod[1, mod.CountOfLines])
                                           .Length;

                    // Display it to the nearest KB
                    var caption = (size / 1024.0).ToString("0.0") + "KB";

                    // The caption is the module's text length in KB to one decimal: 1536
                    // characters give "1.5KB", and an empty module gives "0.0KB". It is written
                    // only when it changes, which avoids a COM update every second.
                    if (!caption.Equals(btnModSize.Caption))
                    {
                        btnModSize.Caption = caption;
                        btnModSize.Style = MsoButtonStyle.msoButtonCaption;
                    }

                    // Also show the whole project
                    pro = Globals.vbe.ActiveVBProject;

                    // Display the selected component name
                    com = Globals.vbe.SelectedVBComponent;

                    // \r breaks the tooltip into lines, and the exact count is grouped with
                    // commas, so 12345 shows as "12,345 bytes".
                    var tooltip = "Project:           " + pro.Name + "\r\rComponent:  " + com.Name + "\r\rSize:                 " + size.ToString("#,##0") + " bytes";

                    if (!tooltip.Equals(btnModSize.TooltipText))
                    {
                        btnModSize.TooltipText = tooltip;
                    }
                }
                else
                {
                    // Hidden, with placeholder text, whenever no code window is active.
                    btnModSize.Visible = false;
                    btnModSize.Caption = "N/A";
                    btnModSize.TooltipText = "No active code pane";
                }
            }
            catch
            {
                // Ignore any errors
            }
            finally
            {
                // Every COM object fetched above is released here, even when an exception stopped
                // the update part-way.
                if (mod != null)
                {
                    Marshal.ReleaseComObject(mod);
                }
                mod = null;
                if (pane != null)
                {
                    Marshal.ReleaseComObject(pane);
                }
                pane = null;
                if (com != null)
                {
                    Marshal.ReleaseComObject(com);
                }
                com = null;
                if (pro != null)
                {
                    Marshal.ReleaseComObject(pro);
                }
                pro = null;
                if (win != null)
                {
                    Marshal.ReleaseComObject(win);
                }
                win = null;
            }
        }

        /// <summary>
        /// Handles drop-down change events.
        /// </summary>
        /// <param name="dd">The drop-down object that was changed.</param>
        public void DdChange(
            CommandBarComboBox dd)
        {
            try
            {
                // Reacts only to the nudger's edge drop-down, whose Parameter is the tag followed
                // by "NudgeEdge".
                if (dd.Parameter.Substring(psMENU_TAG.Length)
                        .Equals("NudgeEdge"))
                {
                    nudger.EnableNudgeControls();
                }
            }
            catch
            {
                // Ignore any errors
            }
        }

        /// <summary>
        /// Handles invoke events for VBE buttons.
        /// </summary>
        /// <param name="button">The button that was clicked.</param>
        /// <param name="cancelDefault">Set to true to cancel any other actions.</param>
        public void BtnClick(
            CommandBarButton button,
            ref bool cancelDefault)
        {
            try
            {
                // Parameter holds the tag plus an action name, so dropping the tag's length leaves
                // the action.
                var menuItem = button.Parameter.Substring(psMENU_TAG.Length);

                switch (menuItem)
                {
                    case "Options":
                        var fo = new FOptions(mLicense);
                        // Menus are rebuilt only when the options dialog closes with OK, so the
                        // new settings take effect at once.
                        if (fo.ShowDialog() != DialogResult.OK)
                        {
                            break;
                        }
                        SetUpVBEMenus();
                        break;
                    case "CloseWindows":
                        CloseAllWindows();
                        break;
                    case "NudgeUp":
                    case "NudgeLeft":
                    case "NudgeDown":
                    case "NudgeRight":
                        // Drops the five characters of "Nudge", so "NudgeUp" passes "Up".
                        nudger.NudgeControl(menuItem.Substring(5));
                        break;
                    case "RenameControl":
                        Renamer.RenameVBAControl();
                        // Tells the VBE to skip any further handling of this click.
                        cancelDefault = true;
                        break;
                    case "AddPerfTestCalls":
                        PerfTestSingle.AddCalls();
                        break;
                    case "RemoveCallsFromProject":
                        PerfTestSingle.RemoveCalls(true);
                        break;
                    case "RemoveCallsFromModule":
                        PerfTestSingle.RemoveCalls(false);
                        break;
                    case "ShowPerfTestWindow":
                        // The tool window is created once and reused. If creation fails,
                        // toolWindow stays null, the next line throws, and the catch below absorbs
                        // the exception.
                        if (toolWindow == null)
                        {
                            CreatePerfTestWindow();
                        }
                        toolWindow.Visible = true;
                        Globals.perfTestResultWindow.Init();
                        break;
                    case "SetRecordPos":
                        // Does nothing while recAtMark hasn't been assigned.
                        Globals.recAtMark?.SetRecordPosition();
                        break;
                    case "RemoveRecordPos":
                        Globals.recAtMark?.RemoveRecordMarker();
                        break;
                }
            }
            catch
            {
                // Ignore any errors
            }
        }

        /// <summary>
        /// Hot-key callback registered in SetUpVBEMenus. It passes the pressed key and its modifier
        /// set, which decide between moving the control and dragging one of its edges.
        /// </summary>
        public void NudgeKeys(OnKey.KeyHookInfo hookInfo)
        {
            nudger.NudgeControl(hookInfo.keyId, hookInfo.shift);
        }

        /// <summary>
        /// Create the tool window used to display the performance test results.
        /// </summary>
        private void CreatePerfTestWindow()
        {
            // Errors are ignored and leave toolWindow null, so a later request tries again.
            if (toolWindow == null)
            {
                Windows wins = null;
                try
                {
                    object userControl = null;
                    wins = Globals.vbe.Windows;
                    // Hosts the user control identified by its ProgID and class GUID; the VBE
                    // hands the created control back through userControl.
                    toolWindow = wins.CreateToolWindow(
                            Globals.addIn,
                            "VBETools.PerfTestResultWindow",
                            "Performance Tester Results Window",
                            typeof(PerfTestResultWindow).GUID.ToString(),
                            ref userControl);
                    // Shared through Globals so that the Show Results Window action can call Init
                    // on it.
                    Globals.perfTestResultWindow
                        = (PerfTestResultWindow)userControl;
                }
                catch
                {
                    // Ignore any errors
                }
                finally
                {
                    if (wins != null)
                    {
                        Marshal.ReleaseComObject(wins);
                    }
                    wins = null;
                }
            }
        }

        /// <summary>
        /// Close all code modules, designers and forms. Forms that are docked
        /// in their own window are NOT closed.
        /// </summary>
        private void CloseAllWindows()
        {
            Windows wins = null;
            Window win = null;

            // No catch here: errors propagate to BtnClick, which ignores them.
            try
            {
                // Freezes drawing of the VBE while windows close; the finally block lifts the lock
                // even if a close throws.
                LockWindowUpdate(Globals.vbeHWnd);
                wins = Globals.vbe.Windows;
                // Windows is 1-based, and a closed window leaves it, so the loop runs backwards.
                for (var i = wins.Count; i >= 1; i--)
                {
                    win = wins.Item(i);
                    // && binds tighter than ||, so the null LinkedWindowFrame test applies only to
                    // browser windows, and every code and designer window closes.
                    if (win.Type == vbext_WindowType.vbext_wt_CodeWindow
                            || win.Type == vbext_WindowType.vbext_wt_Designer
                            || win.Type == vbext_WindowType.vbext_wt_Browser
                                && win.LinkedWindowFrame == null)
                    {
                        win.Close();
                    }
                    // Released on each pass, so the finally block only handles the window held
                    // when an exception occurred.
                    Marshal.ReleaseComObject(win);
                    win = null;
                }
            }
            finally
            {
                LockWindowUpdate(IntPtr.Zero);

                if (win != null)
                {
                    Marshal.ReleaseComObject(win);
                }
                win = null;
                if (wins != null)
                {
                    Marshal.ReleaseComObject(wins);
                }
                wins = null;
            }
        }

        #endregion
    }
}
