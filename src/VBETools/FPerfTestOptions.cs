/*
 * Runs a modal options dialog for adding performance-test calls to VBA code in the VBE. Init fills
 * the scope, module and procedure lists from the active project and the current selection, then
 * restores earlier choices from the registry. Each control change calls CheckOK, which sets which
 * controls are enabled, checks the variable name and rebuilds a sample VBA routine. On OK,
 * btnOK_Click copies the choices into internal properties for the caller and writes them back to
 * the registry before closing. The constructor only builds the controls; the lists and saved
 * choices come from Init.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Vbe.Interop;

namespace VBETools {
    /// <summary>
    /// Hidden from COM; a caller reads the result properties after the dialog closes with
    /// DialogResult.OK.
    /// </summary>
    [ComVisible(false)]
    public class FPerfTestOptions : Form {
        private System.ComponentModel.IContainer components;

        public FPerfTestOptions() {
            InitializeComponent();
        }

        /// <summary>
        /// Adds up to three scope entries in the order project, module, procedure, so an entry's
        /// index equals the AddCallsScope value it stands for. Each COM reference is released as
        /// soon as it has been used and then set to null, so the finally block releases only what
        /// an exception left held.
        /// </summary>
        public void Init() {
            cboAddCallsTo.Items.Clear();
            VBProject      vbp  = null;
            VBComponents   cs   = null;
            VBComponent    c    = null;
            CodeModule     cm   = null;
            CodePane       cp   = null;

            try {
                vbp = Globals.vbe.ActiveVBProject;
                // For a protected project the lists stay empty and only the registry choices are
                // restored below.
                if (null != vbp && vbp.Protection == vbext_ProjectProtection.vbext_pp_none) {
                    // Project-level procedures
                    cboAddCallsTo.Items.Add("Selected project (" + vbp.Name + ")");
                    cs = vbp.VBComponents;
                    // VBComponents is 1-based, so the loop runs from 1 to Count inclusive.
                    for (int i = 1; i <= cs.Count; i++) {
                        c = cs.Item(i);
                        cboModuleNames.Items.Add(c.Name);
                        cm = c.CodeModule;
                        // Entries take the form "Module.Proc", with property accessors suffixed as
                        // GetProcNames does, for example "Module1.Total_Get".
                        foreach (string sProc in GetProcNames(cm)) {
                            cboProcedureNames.Items.Add(c.Name + "." + sProc);
                        }
                        
                        // Each reference is set to null right after release so the finally block
                        // does not release it a second time.
                        Marshal.ReleaseComObject(cm);
                        cm = null;
                        
                        Marshal.ReleaseComObject(c);
                        c = null;
                    }
                    Marshal.ReleaseComObject(cs);
                    cs = null;

                    // Module-level procedures
                    c = Globals.vbe.SelectedVBComponent;
                    // The module scope is offered only when the selected component has a code
                    // module; see HasCodeModule.
                    if (null != c && HasCodeModule(c)) {
                        cboAddCallsTo.Items.Add("Selected module (" + c.Name + ")");
                        cboModuleNames.SelectedItem = c.Name;

                        // Procedure-level procedures
                        cp = Globals.vbe.ActiveCodePane;
                        if (null != cp) {
                            cm = cp.CodeModule;
                            // Only the start line of the selection is used; ProcOfLine maps that
                            // line to the procedure that encloses it.
                            cp.GetSelection(out int nLine, out _, out _, out _);
                            string sProc = cm.get_ProcOfLine(nLine, out vbext_ProcKind pk);
                            Marshal.ReleaseComObject(cm);
                            cm = null;
                            Marshal.ReleaseComObject(cp);
                            cp = null;
                            // A null name adds no procedure entry.
                            if (null != sProc) {
                                sProc += pk == vbext_ProcKind.vbext_pk_Get ? " [Get]" : pk == vbext_ProcKind.vbext_pk_Set ? " [Set]" : pk == vbext_ProcKind.vbext_pk_Let ? " [Let]" : "";
                                cboAddCallsTo.Items.Add("Selected procedure (" + sProc + ")");
                                // Worked example: "Total [Get]" becomes "Total_Get]" and then
                                // "Total_Get", so in Module1 this selects "Module1.Total_Get",
                                // which matches the form GetProcNames added.
                                cboProcedureNames.SelectedItem = c.Name + "." + sProc.Replace(" [", "_").TrimEnd(']');
                            }
                        }
                    }
                    // c is still held here whether or not the component had a code module, so it
                    // is released on both paths.
                    if (null != c) {
                        Marshal.ReleaseComObject(c);
                    }
                    c = null;
                }
            } catch {
            } finally {
                if (null != cp) {
                    Marshal.ReleaseComObject(cp);
                }
                cp = null;
                if (null != cm) {
                    Marshal.ReleaseComObject(cm);
                }
                cm = null;
                if (null != c) {
                    Marshal.ReleaseComObject(c);
                }
                c = null;
                if (null != cs) {
                    Marshal.ReleaseComObject(cs);
                }
                cs = null;
                if (null != vbp) { 
                    Marshal.ReleaseComObject(vbp);
                }
                vbp = null;
            }

            // The scope is saved as an enum name by btnOK_Click and parsed back here; it defaults
            // to Project.
            AddCallsScope eAddCallsBy = (AddCallsScope)System.Enum.Parse(typeof(AddCallsScope), Globals.GetRegistryValue("PerfTestScope", AddCallsScope.Project.ToString()));
            // Clamps to the entries that exist: a saved Procedure (2) with only two entries
            // selects index 1, and an empty list gives -1.
            cboAddCallsTo.SelectedIndex = (int)eAddCallsBy > cboAddCallsTo.Items.Count - 1 ? cboAddCallsTo.Items.Count - 1 : (int)eAddCallsBy;

            AddCallsScope eIdentifyBy = (AddCallsScope)System.Enum.Parse(typeof(AddCallsScope), Globals.GetRegistryValue("PerfTestIdentifyBy", AddCallsScope.Procedure.ToString()));
            // cboIdentifyBy always holds three fixed items, so any AddCallsScope value indexes it
            // directly.
            cboIdentifyBy.SelectedIndex = (int)eIdentifyBy;

            // Flags are stored as "Y" or "N", and any value other than "Y" reads as unchecked.
            // Most default to Y, but using a variable defaults to N.
            chkAddStartStopMonitoring.Checked = Globals.GetRegistryValue("PerfTestAddStartStopTesting", "Y").Equals("Y");
            chkAddProcStartEnd.Checked = Globals.GetRegistryValue("PerfTestAddProcStartEnd", "Y").Equals("Y");
            chkUseCallStack.Checked = Globals.GetRegistryValue("PerfTestUseCallStack", "Y").Equals("Y");
            chkResultsWindow.Checked = Globals.GetRegistryValue("PerfTestOutputWindow", "Y").Equals("Y");
            chkClipboard.Checked = Globals.GetRegistryValue("PerfTestOutputClipboard", "Y").Equals("Y");
            chkOutputFile.Checked = Globals.GetRegistryValue("PerfTestOutputFile", "Y").Equals("Y");
            chkAddRefs.Checked = Globals.GetRegistryValue("PerfTestAddRefs", "Y").Equals("Y");
            chkUsingVar.Checked = Globals.GetRegistryValue("PerfTestUseVariable", "N").Equals("Y");
            txtVariableName.Text = Globals.GetRegistryValue("PerfTestVariableName", "oPT");
            cboDeclaredAs.Text = Globals.GetRegistryValue("PerfTestVariableType", "PerfTestSingle");

            // A final pass so enabled states and the sample code match the restored settings.
            CheckOK();
        }

        /// <summary>
        /// Walks the module body from the first line after the declarations and jumps over each
        /// procedure by its line count, so each procedure is listed once. Example: with 2
        /// declaration lines and a 5-line Sub A, nLine starts at 3, A is added, nLine becomes
        /// 3+4=7, and the loop step moves it to 8, the next procedure. Property accessors that
        /// share a name become separate entries through the _Get, _Let and _Set suffixes.
        /// </summary>
        private List<string> GetProcNames(CodeModule cm) {
            // Actually gets a list of all Subs, Functions, Property Gets, Property Lets, and Property Sets
            // Get, Let, Set are identified by a procedure name separated by underscores.
            List<string> vProcs = new List<string>();
            for (int nLine = cm.CountOfDeclarationLines + 1; nLine < cm.CountOfLines; nLine++) {
                string sProc = cm.get_ProcOfLine(nLine, out vbext_ProcKind pk);
                vProcs.Add(sProc + (pk == vbext_ProcKind.vbext_pk_Get ? "_Get" : pk == vbext_ProcKind.vbext_pk_Let ? "_Let" : pk == vbext_ProcKind.vbext_pk_Set ? "_Set" : ""));
                nLine += cm.get_ProcCountLines(sProc, pk) - 1;
            }
            return vProcs;
        }
        
        /// <summary>
        /// Recomputes all derived UI state from the current control values. It runs at the end of
        /// Init and from every change handler, and it changes only the controls it sets.
        /// </summary>
        private void CheckOK() {
            // Makes sure a scope is selected by picking the last entry, which is the narrowest one
            // available.
            if (cboAddCallsTo.SelectedIndex == -1) {
                cboAddCallsTo.SelectedIndex = cboAddCallsTo.Items.Count - 1;
            }

            cboAddCallsTo.Enabled = chkAddProcStartEnd.Checked;
            lblIdentifyBy.Enabled = chkAddProcStartEnd.Checked;
            cboIdentifyBy.Enabled = chkAddProcStartEnd.Checked;

            cboProcedureNames.Enabled = chkAddStartStopMonitoring.Checked;
            chkUseCallStack.Enabled = chkAddStartStopMonitoring.Checked;
            lblResults.Enabled = chkAddStartStopMonitoring.Checked;
            chkResultsWindow.Enabled = chkAddStartStopMonitoring.Checked;
            chkClipboard.Enabled = chkAddStartStopMonitoring.Checked;
            chkOutputFile.Enabled = chkAddStartStopMonitoring.Checked;

            chkUsingVar.Enabled = chkAddRefs.Checked;
            // The variable-name, type and module controls need both the reference flag and the
            // variable flag.
            txtVariableName.Enabled = chkAddRefs.Checked && chkUsingVar.Checked;
            lblDeclaredIn.Enabled = chkAddRefs.Checked && chkUsingVar.Checked;
            lblDeclaredAs.Enabled = chkAddRefs.Checked && chkUsingVar.Checked;
            cboDeclaredAs.Enabled = chkAddRefs.Checked && chkUsingVar.Checked;
            cboModuleNames.Enabled = chkAddRefs.Checked && chkUsingVar.Checked;

            lblComment.Visible = chkOutputFile.Checked;

            // A name must be a letter followed by letters, digits or underscores: "oPT" passes,
            // while "1x" and "" fail. An invalid name blocks OK only when a variable is actually
            // in use.
            bool bIsVariableNameValid = Regex.IsMatch(txtVariableName.Text, @"^[a-zA-Z][a-zA-Z0-9_]*$") || !chkAddRefs.Checked || !chkUsingVar.Checked;
            txtVariableName.BackColor = bIsVariableNameValid ? SystemColors.Window : Color.Red;
            btnOK.Enabled = bIsVariableNameValid;

            List<string> r = new List<string>();
            string sUse = "";
            // There are three call forms: through the declared variable, through the add-in object
            // when no reference is added, or unqualified (sUse stays empty) when a reference is
            // added without a variable.
            if (chkAddRefs.Checked && chkUsingVar.Checked) {
                sUse = txtVariableName.Text + ".";
                r.Add("Dim " + txtVariableName.Text + " As New VBETools." + cboDeclaredAs.Text);
                r.Add("");
            } else if (!chkAddRefs.Checked) {
                sUse = "Application.VBE.Addins(\"VBETools.ConnectVBA\").object.";
            }
            // Needs a selected identify-by item; the three combo items line up with this array by
            // index.
            string sProc = (new string[] { "LongRoutine", "Module.LongRoutine", "Project.Module.LongRoutine" })[cboIdentifyBy.SelectedIndex];

            r.Add("Sub LongRoutine()");
            if (chkAddStartStopMonitoring.Checked) {
                r.Add("    " + sUse + "PerfTestStartMonitoring" + (chkUseCallStack.Checked ? " True" : ""));
            }
            if (chkAddProcStartEnd.Checked) {
                r.Add("    " + sUse + "PerfTestProcStart \"" + sProc + "\"");
            }
            r.Add("");
            r.Add("    'Do Stuff");
            r.Add("");
            if (chkAddProcStartEnd.Checked) {
                r.Add("    " + sUse + "PerfTestProcEnd \"" + sProc + "\"");
            }
            if (chkAddStartStopMonitoring.Checked) {
                r.Add("    " + sUse + "PerfTestStopMonitoring _");
                // OutputOptions supplies the Output argument; the trailing line continuation is
                // added only when a FileName line follows.
                r.Add("        Output:=" + OutputOptions() + (chkOutputFile.Checked ? ", _" : ""));
                if (chkOutputFile.Checked) {
                    r.Add("        FileName:=\"C:\\SomeFolder\\LongRoutineTiming.txt\"");
                }
            }

            r.Add("End Sub");

            txtSampleCode.Lines = r.ToArray();
        }

        /// <summary>
        /// Joins the chosen output constants with " + ". For example, window and file give
        /// "PerfTestOutput_ResultWindow + PerfTestOutput_File", and nothing checked gives
        /// "PerfTestOutput_None".
        /// </summary>
        internal string OutputOptions() {
            List<string> s = new List<string>();

            if (chkResultsWindow.Checked) {
                s.Add("PerfTestOutput_ResultWindow");
            }
            if (chkClipboard.Checked) {
                s.Add("PerfTestOutput_Clipboard");
            }
            if (chkOutputFile.Checked) {
                s.Add("PerfTestOutput_File");
            }

            return s.Count > 0 ? String.Join(" + ", s) : "PerfTestOutput_None";
        }

        /// <summary>
        /// Treats a component as having code when its CodeModule can be fetched and has a non-empty
        /// name; any exception counts as false, and the module is released either way.
        /// </summary>
        private bool HasCodeModule(VBComponent vbc) {
            CodeModule cm = null;
            try {
                cm = vbc.CodeModule;
                return !cm.Name.Equals("");
            } catch {
                return false;
            } finally {
                if (null != cm) {
                    Marshal.ReleaseComObject(cm);
                }
                cm = null;
            }

        }

        /// <summary>
        /// Each change handler below only calls CheckOK again, so the sample code and enabled
        /// states follow the controls.
        /// </summary>
        private void chkAddProcStartEnd_CheckedChanged(object sender, EventArgs e) {
            CheckOK();
        }

        private void cboIdentifyBy_SelectedIndexChanged(object sender, EventArgs e) {
            CheckOK();
        }

        private void chkAddStartStopMonitoring_CheckedChanged(object sender, EventArgs e) {
            CheckOK();
        }

        private void chkUseCallStack_CheckedChanged(object sender, EventArgs e) {
            CheckOK();
        }

        private void cboDeclaredAs_SelectedIndexChanged(object sender, EventArgs e) {
            CheckOK();
        }

        private void cbOutputTo_CheckedChanged(object sender, EventArgs e) {
            CheckOK();
        }

        private void chkResultsWindow_CheckedChanged(object sender, EventArgs e) {
            CheckOK();
        }

        private void chkClipboard_CheckedChanged(object sender, EventArgs e) {
            CheckOK();
        }

        private void chkOutputFile_CheckedChanged(object sender, EventArgs e) {
            CheckOK();
        }

        private void chkAddRefs_CheckedChanged(object sender, EventArgs e) {
            CheckOK();
        }

        private void chkUsingVar_CheckedChanged(object sender, EventArgs e) {
            CheckOK();
        }

        private void txtVariableName_TextChanged(object sender, EventArgs e) {
            CheckOK();
        }

        private void lblURL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            Process.Start("https://www.perftool.example/perftest");
        }

        /// <summary>
        /// Scope and IdentifyBy are cast from combo indexes, which works because both lists are
        /// ordered Project, Module, Procedure. OutputTo combines the output flags with OR; for
        /// example, clipboard and file give Clipboard | File.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e) {
            AddRefs       = chkAddRefs.Checked;
            Scope         = (AddCallsScope)cboAddCallsTo.SelectedIndex;
            IdentifyBy    = (AddCallsScope)cboIdentifyBy.SelectedIndex;
            DimModule     = cboModuleNames.Text;
            UseVar        = chkUsingVar.Checked;
            VarName       = txtVariableName.Text;
            VarType       = cboDeclaredAs.Text;
            StartProc     = cboProcedureNames.Text;
            CallStack     = chkUseCallStack.Checked;
            AddProcStartEnd        = chkAddProcStartEnd.Checked;
            AddStartStopMonitoring = chkAddStartStopMonitoring.Checked;
            OutputTo      = (chkResultsWindow.Checked ? PerfTestOutput.ResultWindow : PerfTestOutput.None)
                          | (chkClipboard.Checked     ? PerfTestOutput.Clipboard    : PerfTestOutput.None)
                          | (chkOutputFile.Checked    ? PerfTestOutput.File         : PerfTestOutput.None);

            // Writes under the same value names Init reads, so the next Init restores these
            // choices; the scopes are stored as enum names for Enum.Parse.
            Registry.SetValue(Globals.psREG_KEY, "PerfTestAddProcStartEnd", chkAddProcStartEnd.Checked ? "Y" : "N");
            Registry.SetValue(Globals.psREG_KEY, "PerfTestAddStartStopTesting", chkAddStartStopMonitoring.Checked ? "Y" : "N");
            Registry.SetValue(Globals.psREG_KEY, "PerfTestVariableName", txtVariableName.Text);
            Registry.SetValue(Globals.psREG_KEY, "PerfTestVariableType", cboDeclaredAs.Text);
            Registry.SetValue(Globals.psREG_KEY, "PerfTestUseCallStack", chkUseCallStack.Checked ? "Y" : "N");
            Registry.SetValue(Globals.psREG_KEY, "PerfTestOutputWindow", chkResultsWindow.Checked ? "Y" : "N");
            Registry.SetValue(Globals.psREG_KEY, "PerfTestOutputClipboard", chkClipboard.Checked ? "Y" : "N");
            Registry.SetValue(Globals.psREG_KEY, "PerfTestOutputFile", chkOutputFile.Checked ? "Y" : "N");
            Registry.SetValue(Globals.psREG_KEY, "PerfTestAddRefs", chkAddRefs.Checked ? "Y" : "N");
            Registry.SetValue(Globals.psREG_KEY, "PerfTestUseVariable", chkUsingVar.Checked ? "Y" : "N");
            Registry.SetValue(Globals.psREG_KEY, "PerfTestScope", Scope.ToString());
            Registry.SetValue(Globals.psREG_KEY, "PerfTestIdentifyBy", IdentifyBy.ToString());

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Cancel leaves the result properties untouched and saves nothing to the registry.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates, places and wires the controls. cboAddCallsTo, cboProcedureNames and
        /// cboModuleNames get no items here because Init fills them, while the item order of
        /// cboIdentifyBy fixes its mapping to AddCallsScope.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FPerfTestOptions));
            this.chkAddRefs = new System.Windows.Forms.CheckBox();
            this.grpOptions = new System.Windows.Forms.GroupBox();
            this.chkUsingVar = new System.Windows.Forms.CheckBox();
            this.lblResults = new System.Windows.Forms.Label();
            this.lblIdentifyBy = new System.Windows.Forms.Label();
            this.chkAddProcStartEnd = new System.Windows.Forms.CheckBox();
            this.cboIdentifyBy = new System.Windows.Forms.ComboBox();
            this.lblSample = new System.Windows.Forms.Label();
            this.cboAddCallsTo = new System.Windows.Forms.ComboBox();
            this.cboProcedureNames = new System.Windows.Forms.ComboBox();
            this.cboDeclaredAs = new System.Windows.Forms.ComboBox();
            this.cboModuleNames = new System.Windows.Forms.ComboBox();
            this.lblDeclaredAs = new System.Windows.Forms.Label();
            this.lblDeclaredIn = new System.Windows.Forms.Label();
            this.txtVariableName = new System.Windows.Forms.TextBox();
            this.lblComment = new System.Windows.Forms.Label();
            this.txtSampleCode = new System.Windows.Forms.TextBox();
            this.chkOutputFile = new System.Windows.Forms.CheckBox();
            this.chkClipboard = new System.Windows.Forms.CheckBox();
            this.chkResultsWindow = new System.Windows.Forms.CheckBox();
            this.chkUseCallStack = new System.Windows.Forms.CheckBox();
            this.chkAddStartStopMonitoring = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.lblURL = new System.Windows.Forms.LinkLabel();
            this.grpOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkAddRefs
            // 
            this.chkAddRefs.Location = new System.Drawing.Point(9, 135);
            this.chkAddRefs.Name = "chkAddRefs";
            this.chkAddRefs.Size = new System.Drawing.Size(797, 21);
            this.chkAddRefs.TabIndex = 11;
            this.chkAddRefs.Text = "Add reference to Performance Tester library";
            this.chkAddRefs.UseVisualStyleBackColor = true;
            this.chkAddRefs.CheckedChanged += new System.EventHandler(this.chkAddRefs_CheckedChanged);
            // 
            // grpOptions
            // 
            this.grpOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grpOptions.Controls.Add(this.chkUsingVar);
            this.grpOptions.Controls.Add(this.lblResults);
            this.grpOptions.Controls.Add(this.lblIdentifyBy);
            this.grpOptions.Controls.Add(this.chkAddProcStartEnd);
            this.grpOptions.Controls.Add(this.cboIdentifyBy);
            this.grpOptions.Controls.Add(this.lblSample);
            this.grpOptions.Controls.Add(this.cboAddCallsTo);
            this.grpOptions.Controls.Add(this.cboProcedureNames);
            this.grpOptions.Controls.Add(this.cboDeclaredAs);
            this.grpOptions.Controls.Add(this.cboModuleNames);
            this.grpOptions.Controls.Add(this.lblDeclaredAs);
            this.grpOptions.Controls.Add(this.lblDeclaredIn);
            this.grpOptions.Controls.Add(this.txtVariableName);
            this.grpOptions.Controls.Add(this.lblComment);
            this.grpOptions.Controls.Add(this.txtSampleCode);
            this.grpOptions.Controls.Add(this.chkOutputFile);
            this.grpOptions.Controls.Add(this.chkClipboard);
            this.grpOptions.Controls.Add(this.chkResultsWindow);
            this.grpOptions.Controls.Add(this.chkUseCallStack);
            this.grpOptions.Controls.Add(this.chkAddStartStopMonitoring);
            this.grpOptions.Controls.Add(this.chkAddRefs);
            this.grpOptions.Location = new System.Drawing.Point(12, 6);
            this.grpOptions.Name = "grpOptions";
            this.grpOptions.Size = new System.Drawing.Size(817, 416);
            this.grpOptions.TabIndex = 1;
            this.grpOptions.TabStop = false;
            // 
            // chkUsingVar
            // 
            this.chkUsingVar.Location = new System.Drawing.Point(29, 158);
            this.chkUsingVar.Name = "chkUsingVar";
            this.chkUsingVar.Size = new System.Drawing.Size(98, 17);
            this.chkUsingVar.TabIndex = 12;
            this.chkUsingVar.Text = "Using variable";
            this.chkUsingVar.UseVisualStyleBackColor = true;
            this.chkUsingVar.CheckedChanged += new System.EventHandler(this.chkUsingVar_CheckedChanged);
            // 
            // lblResults
            // 
            this.lblResults.Location = new System.Drawing.Point(26, 115);
            this.lblResults.Name = "lblResults";
            this.lblResults.Size = new System.Drawing.Size(90, 13);
            this.lblResults.TabIndex = 13;
            this.lblResults.Text = "Write results to:";
            // 
            // lblIdentifyBy
            // 
            this.lblIdentifyBy.Location = new System.Drawing.Point(26, 42);
            this.lblIdentifyBy.Name = "lblIdentifyBy";
            this.lblIdentifyBy.Size = new System.Drawing.Size(160, 13);
            this.lblIdentifyBy.TabIndex = 13;
            this.lblIdentifyBy.Text = "Identify procedures by:";
            // 
            // chkAddProcStartEnd
            // 
            this.chkAddProcStartEnd.AutoSize = true;
            this.chkAddProcStartEnd.Location = new System.Drawing.Point(9, 14);
            this.chkAddProcStartEnd.Name = "chkAddProcStartEnd";
            this.chkAddProcStartEnd.Size = new System.Drawing.Size(185, 17);
            this.chkAddProcStartEnd.TabIndex = 0;
            this.chkAddProcStartEnd.Text = "Add Procedure Start/End calls to:";
            this.chkAddProcStartEnd.UseVisualStyleBackColor = true;
            this.chkAddProcStartEnd.CheckedChanged += new System.EventHandler(this.chkAddProcStartEnd_CheckedChanged);
            // 
            // cboIdentifyBy
            // 
            this.cboIdentifyBy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboIdentifyBy.FormattingEnabled = true;
            this.cboIdentifyBy.Items.AddRange(new object[] {
            "Procedure",
            "Module.Procedure",
            "Project.Module.Procedure"});
            this.cboIdentifyBy.Location = new System.Drawing.Point(206, 39);
            this.cboIdentifyBy.Name = "cboIdentifyBy";
            this.cboIdentifyBy.Size = new System.Drawing.Size(208, 21);
            this.cboIdentifyBy.TabIndex = 2;
            this.cboIdentifyBy.SelectedIndexChanged += new System.EventHandler(this.cboIdentifyBy_SelectedIndexChanged);
            // 
            // lblSample
            // 
            this.lblSample.AutoSize = true;
            this.lblSample.Location = new System.Drawing.Point(6, 184);
            this.lblSample.Name = "lblSample";
            this.lblSample.Size = new System.Drawing.Size(116, 13);
            this.lblSample.TabIndex = 12;
            this.lblSample.Text = "Sample code changes:";
            // 
            // cboAddCallsTo
            // 
            this.cboAddCallsTo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboAddCallsTo.FormattingEnabled = true;
            this.cboAddCallsTo.Location = new System.Drawing.Point(206, 12);
            this.cboAddCallsTo.Name = "cboAddCallsTo";
            this.cboAddCallsTo.Size = new System.Drawing.Size(208, 21);
            this.cboAddCallsTo.TabIndex = 1;
            // 
            // cboProcedureNames
            // 
            this.cboProcedureNames.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboProcedureNames.FormattingEnabled = true;
            this.cboProcedureNames.Location = new System.Drawing.Point(340, 66);
            this.cboProcedureNames.Name = "cboProcedureNames";
            this.cboProcedureNames.Size = new System.Drawing.Size(318, 21);
            this.cboProcedureNames.TabIndex = 5;
            // 
            // cboDeclaredAs
            // 
            this.cboDeclaredAs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDeclaredAs.FormattingEnabled = true;
            this.cboDeclaredAs.Items.AddRange(new object[] {
            "PerfTestGlobal",
            "PerfTestSingle"});
            this.cboDeclaredAs.Location = new System.Drawing.Point(284, 156);
            this.cboDeclaredAs.Name = "cboDeclaredAs";
            this.cboDeclaredAs.Size = new System.Drawing.Size(98, 21);
            this.cboDeclaredAs.TabIndex = 14;
            this.cboDeclaredAs.SelectedIndexChanged += new System.EventHandler(this.cboDeclaredAs_SelectedIndexChanged);
            // 
            // cboModuleNames
            // 
            this.cboModuleNames.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboModuleNames.FormattingEnabled = true;
            this.cboModuleNames.Location = new System.Drawing.Point(447, 156);
            this.cboModuleNames.Name = "cboModuleNames";
            this.cboModuleNames.Size = new System.Drawing.Size(211, 21);
            this.cboModuleNames.TabIndex = 15;
            // 
            // lblDeclaredAs
            // 
            this.lblDeclaredAs.Location = new System.Drawing.Point(212, 159);
            this.lblDeclaredAs.Name = "lblDeclaredAs";
            this.lblDeclaredAs.Size = new System.Drawing.Size(75, 13);
            this.lblDeclaredAs.TabIndex = 10;
            this.lblDeclaredAs.Text = "declared as";
            // 
            // lblDeclaredIn
            // 
            this.lblDeclaredIn.Location = new System.Drawing.Point(388, 159);
            this.lblDeclaredIn.Name = "lblDeclaredIn";
            this.lblDeclaredIn.Size = new System.Drawing.Size(60, 13);
            this.lblDeclaredIn.TabIndex = 10;
            this.lblDeclaredIn.Text = "in module";
            // 
            // txtVariableName
            // 
            this.txtVariableName.Location = new System.Drawing.Point(130, 156);
            this.txtVariableName.Name = "txtVariableName";
            this.txtVariableName.Size = new System.Drawing.Size(78, 20);
            this.txtVariableName.TabIndex = 13;
            this.txtVariableName.Text = "oPT";
            this.txtVariableName.TextChanged += new System.EventHandler(this.txtVariableName_TextChanged);
            // 
            // lblComment
            // 
            this.lblComment.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblComment.Location = new System.Drawing.Point(6, 394);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(800, 13);
            this.lblComment.TabIndex = 7;
            this.lblComment.Text = "Please add the FileName manually. If PerfTestStopMonitoring is called with PerfTestOutput_File but no file name, a file is created in %TEMP%\\PerfTest.";
            // 
            // txtSampleCode
            // 
            this.txtSampleCode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSampleCode.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSampleCode.Location = new System.Drawing.Point(9, 200);
            this.txtSampleCode.Multiline = true;
            this.txtSampleCode.Name = "txtSampleCode";
            this.txtSampleCode.Size = new System.Drawing.Size(797, 191);
            this.txtSampleCode.TabIndex = 16;
            this.txtSampleCode.Text = resources.GetString("txtSampleCode.Text");
            // 
            // chkOutputFile
            // 
            this.chkOutputFile.Location = new System.Drawing.Point(340, 114);
            this.chkOutputFile.Name = "chkOutputFile";
            this.chkOutputFile.Size = new System.Drawing.Size(110, 17);
            this.chkOutputFile.TabIndex = 10;
            this.chkOutputFile.Text = "File";
            this.chkOutputFile.UseVisualStyleBackColor = true;
            this.chkOutputFile.CheckedChanged += new System.EventHandler(this.chkOutputFile_CheckedChanged);
            // 
            // chkClipboard
            // 
            this.chkClipboard.Location = new System.Drawing.Point(234, 114);
            this.chkClipboard.Name = "chkClipboard";
            this.chkClipboard.Size = new System.Drawing.Size(100, 17);
            this.chkClipboard.TabIndex = 9;
            this.chkClipboard.Text = "Clipboard";
            this.chkClipboard.UseVisualStyleBackColor = true;
            this.chkClipboard.CheckedChanged += new System.EventHandler(this.chkClipboard_CheckedChanged);
            // 
            // chkResultsWindow
            // 
            this.chkResultsWindow.Location = new System.Drawing.Point(119, 114);
            this.chkResultsWindow.Name = "chkResultsWindow";
            this.chkResultsWindow.Size = new System.Drawing.Size(110, 17);
            this.chkResultsWindow.TabIndex = 8;
            this.chkResultsWindow.Text = "Results Window";
            this.chkResultsWindow.UseVisualStyleBackColor = true;
            this.chkResultsWindow.CheckedChanged += new System.EventHandler(this.chkResultsWindow_CheckedChanged);
            // 
            // chkUseCallStack
            // 
            this.chkUseCallStack.Location = new System.Drawing.Point(29, 91);
            this.chkUseCallStack.Name = "chkUseCallStack";
            this.chkUseCallStack.Size = new System.Drawing.Size(325, 17);
            this.chkUseCallStack.TabIndex = 6;
            this.chkUseCallStack.Text = "Aggregate by full call stack";
            this.chkUseCallStack.UseVisualStyleBackColor = true;
            this.chkUseCallStack.CheckedChanged += new System.EventHandler(this.chkUseCallStack_CheckedChanged);
            // 
            // chkAddStartStopMonitoring
            // 
            this.chkAddStartStopMonitoring.Location = new System.Drawing.Point(9, 68);
            this.chkAddStartStopMonitoring.Name = "chkAddStartStopMonitoring";
            this.chkAddStartStopMonitoring.Size = new System.Drawing.Size(325, 17);
            this.chkAddStartStopMonitoring.TabIndex = 4;
            this.chkAddStartStopMonitoring.Text = "Add StartMonitoring and StopMonitoring calls to procedure";
            this.chkAddStartStopMonitoring.UseVisualStyleBackColor = true;
            this.chkAddStartStopMonitoring.CheckedChanged += new System.EventHandler(this.chkAddStartStopMonitoring_CheckedChanged);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(754, 428);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(673, 428);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // lblURL
            // 
            this.lblURL.AutoSize = true;
            this.lblURL.Location = new System.Drawing.Point(9, 433);
            this.lblURL.Name = "lblURL";
            this.lblURL.Size = new System.Drawing.Size(161, 13);
            this.lblURL.TabIndex = 2;
            this.lblURL.TabStop = true;
            this.lblURL.Text = "www.perftool.example/perftest";
            this.lblURL.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblURL_LinkClicked);
            // 
            // FPerfTestOptions
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(837, 459);
            this.Controls.Add(this.lblURL);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.grpOptions);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(2000, 1000);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(853, 498);
            this.Name = "FPerfTestOptions";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Performance Tester Options";
            this.grpOptions.ResumeLayout(false);
            this.grpOptions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Results for the caller; the shown code assigns them only in btnOK_Click.
        /// </summary>
        internal AddCallsScope Scope { get; set; }
        internal AddCallsScope IdentifyBy { get; set; }
        internal bool AddRefs { get; set; }
        internal bool UseVar { get; set; }
        internal string DimModule { get; set; }
        internal string VarName { get; set; }
        internal string VarType { get; set; }
        internal string StartProc { get; set; }
        internal bool CallStack { get; set; }
        internal bool AddProcStartEnd { get; set; }
        internal bool AddStartStopMonitoring { get; set; }
        internal PerfTestOutput OutputTo { get; set; }
        /// <summary>
        /// Order matters: the values 0, 1 and 2 are used as combo indexes and cast back from them.
        /// </summary>
        internal enum AddCallsScope { Project, Module, Procedure }

        private System.Windows.Forms.CheckBox chkAddRefs;
        private System.Windows.Forms.GroupBox grpOptions;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TextBox txtSampleCode;
        private System.Windows.Forms.Label lblComment;
        private System.Windows.Forms.ComboBox cboModuleNames;
        private System.Windows.Forms.Label lblDeclaredIn;
        private System.Windows.Forms.TextBox txtVariableName;
        private System.Windows.Forms.ComboBox cboProcedureNames;
        private System.Windows.Forms.CheckBox chkAddStartStopMonitoring;
        private System.Windows.Forms.Label lblSample;
        private System.Windows.Forms.CheckBox chkUseCallStack;
        private System.Windows.Forms.CheckBox chkAddProcStartEnd;
        private System.Windows.Forms.Label lblIdentifyBy;
        private System.Windows.Forms.ComboBox cboIdentifyBy;
        private System.Windows.Forms.ComboBox cboAddCallsTo;
        private System.Windows.Forms.ComboBox cboDeclaredAs;
        private System.Windows.Forms.Label lblDeclaredAs;
        private System.Windows.Forms.CheckBox chkOutputFile;
        private System.Windows.Forms.CheckBox chkClipboard;
        private System.Windows.Forms.CheckBox chkResultsWindow;
        private System.Windows.Forms.Label lblResults;
        private System.Windows.Forms.LinkLabel lblURL;
        private System.Windows.Forms.CheckBox chkUsingVar;

    }
}
