/*
 * Options dialog that shows seven on/off feature settings stored as "Y"/"N" registry strings and
 * saves them back only when OK is pressed. On load each checkbox is filled from the registry, and
 * then the license state is applied, which may force the arrow-key and performance options off.
 * The caller supplies an FLicense that provides the license message, the update flag and the
 * state. The License button opens that dialog modally and then reapplies the license state. Cancel
 * closes the form without writing anything.
 */
namespace VBETools
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Microsoft.Win32;

    internal class FOptions : Form
    {
        private IContainer components;
        private PictureBox picLogo;
        private Label lblVBETools;
        private Label lblCopyright;
        private GroupBox grpOptions;
        private CheckBox cbUseArrowKeys;
        private CheckBox cbModuleSize;
        private CheckBox cbVBEToolbar;
        private CheckBox cbCloseAllWindows;
        private CheckBox cbRename;
        private Label lblCtrlAltArrow;
        private Label lblShiftAltArrow;
        private Label lblAltArrow;
        private LinkLabel lblURL;
        private Button btnCancel;
        private Button btnOK;
        private CheckBox cbPerfMon;
        private Label lblLicenseInfo;
        private Button btnLicense;
        /// <summary>
        /// Supplied by the constructor and dereferenced in Load and by the License button, so it
        /// must not be null. Load makes this form its owner.
        /// </summary>
        private readonly FLicense mLicense;
        private ToolTip toolTip1;
        private LinkLabel urlUpdate;
        private CheckBox cbRecAtMark;

        public FOptions(FLicense license)
        {
            mLicense = license;
            InitializeComponent();
        }

        private void FOptions_Load(object sender, EventArgs e)
        {
            mLicense.Owner = this;
            picLogo.BackColor = System.Drawing.Color.Transparent;
            // A missing value defaults to "Y", so every feature starts enabled. Equals is
            // case-sensitive, so any other stored value reads as off; for example, "y" leaves the
            // box unchecked.
            cbCloseAllWindows.Checked = Globals.GetRegistryValue("EnableCloseWindows", "Y").Equals("Y");
            cbVBEToolbar.Checked = Globals.GetRegistryValue("EnableControlNudger", "Y").Equals("Y");
            cbModuleSize.Checked = Globals.GetRegistryValue("EnableModuleSize", "Y").Equals("Y");
            cbUseArrowKeys.Checked = Globals.GetRegistryValue("EnableNudgeKeys", "Y").Equals("Y");
            cbRename.Checked = Globals.GetRegistryValue("RenameControl", "Y").Equals("Y");
            cbPerfMon.Checked = Globals.GetRegistryValue("EnablePerfTest", "Y").Equals("Y");
            cbRecAtMark.Checked = Globals.GetRegistryValue("EnableRecAtMark", "Y").Equals("Y");
            // Replaces the fixed designer caption with the running assembly's version.
            lblVBETools.Text = "VBE Tools " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Called after the checkboxes are filled, so license restrictions override the stored
            // arrow-key and performance settings.
            UpdateLicenseLabel();
        }

        private void UpdateLicenseLabel()
        {
            lblLicenseInfo.Text = mLicense.LicenseMessage;
            urlUpdate.Visible = mLicense.UpdateAvailable;
            // Licensed shows grey text and removes the tooltip. InTrial only sets a warning
            // tooltip and leaves the colour unchanged. Every other state turns the text red and
            // locks two options off.
            switch (mLicense.State)
            {
                case LicenseState.Licensed:
                    lblLicenseInfo.ForeColor = System.Drawing.Color.DarkGray;
                    toolTip1.SetToolTip(lblLicenseInfo, null); // Switches of the tool tip
                    break;
                case LicenseState.InTrial:
                    toolTip1.SetToolTip(lblLicenseInfo, "After the trial period, the following restrictions will apply:\r\n- Moving controls with the keyboard will be disabled\r\n- Adding Performance Monitor code will be disabled");
                    break;
                default:
                    lblLicenseInfo.ForeColor = System.Drawing.Color.Red;
                    // Unchecking raises CheckedChanged, which disables the three hint labels. The
                    // explicit label lines below still matter when the box was already unchecked,
                    // because then no event fires.
                    cbUseArrowKeys.Checked = false;
                    cbUseArrowKeys.Enabled = false;
                    lblAltArrow.Enabled = false;
                    lblCtrlAltArrow.Enabled = false;
                    lblShiftAltArrow.Enabled = false;
                    cbPerfMon.Checked = false;
                    cbPerfMon.Enabled = false;
                    toolTip1.SetToolTip(lblLicenseInfo, "The following restrictions are being applied:\r\n- Moving controls with the keyboard is disabled\r\n- Adding Performance Monitor code is disabled");
                    break;
            }
        }

        private void picLogo_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.toolmaker.example");
        }

        private void lblURL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.toolmaker.example");
        }

        private void cbUseArrowKeys_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps the three shortcut hint labels enabled exactly when nudging with arrow keys is
            // enabled.
            lblAltArrow.Enabled = cbUseArrowKeys.Checked;
            lblCtrlAltArrow.Enabled = cbUseArrowKeys.Checked;
            lblShiftAltArrow.Enabled = cbUseArrowKeys.Checked;
        }

        private void urlUpdate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.toolmaker.example/vbetools");
        }

        private void btnLicense_Click(object sender, EventArgs e)
        {
            // The license dialog can change the state, so the label, colour, tooltip and
            // restrictions are refreshed after it closes.
            mLicense.ShowDialog();
            UpdateLicenseLabel();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Each setting is written as a string value under the key named by Globals.psREG_KEY.
            // An option disabled by the license state is saved as "N".
            Registry.SetValue(Globals.psREG_KEY, @"EnableCloseWindows", cbCloseAllWindows.Checked ? "Y" : "N");
            Registry.SetValue(Globals.psREG_KEY, @"EnableControlNudger", cbVBEToolbar.Checked ? "Y" : "N");
            Registry.SetValue(Globals.psREG_KEY, @"EnableModuleSize", cbModuleSize.Checked ? "Y" : "N");
            Registry.SetValue(Globals.psREG_KEY, @"EnableNudgeKeys", cbUseArrowKeys.Checked ? "Y" : "N");
            Registry.SetValue(Globals.psREG_KEY, @"RenameControl", cbRename.Checked ? "Y" : "N");
            Registry.SetValue(Globals.psREG_KEY, @"EnablePerfTest", cbPerfMon.Checked ? "Y" : "N");
            Registry.SetValue(Globals.psREG_KEY, @"EnableRecAtMark", cbRecAtMark.Checked ? "Y" : "N");
            
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Disposing the designer container also disposes toolTip1, which was created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Equal MinimumSize and MaximumSize make the form fixed-size. AcceptButton and
        /// CancelButton map Enter and Esc to the OK and Cancel buttons, whose handlers run before
        /// the dialog closes.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FOptions));
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.lblVBETools = new System.Windows.Forms.Label();
            this.lblCopyright = new System.Windows.Forms.Label();
            this.grpOptions = new System.Windows.Forms.GroupBox();
            this.lblCtrlAltArrow = new System.Windows.Forms.Label();
            this.lblShiftAltArrow = new System.Windows.Forms.Label();
            this.lblAltArrow = new System.Windows.Forms.Label();
            this.cbUseArrowKeys = new System.Windows.Forms.CheckBox();
            this.cbModuleSize = new System.Windows.Forms.CheckBox();
            this.cbPerfMon = new System.Windows.Forms.CheckBox();
            this.cbRename = new System.Windows.Forms.CheckBox();
            this.cbVBEToolbar = new System.Windows.Forms.CheckBox();
            this.cbRecAtMark = new System.Windows.Forms.CheckBox();
            this.cbCloseAllWindows = new System.Windows.Forms.CheckBox();
            this.lblLicenseInfo = new System.Windows.Forms.Label();
            this.lblURL = new System.Windows.Forms.LinkLabel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnLicense = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.urlUpdate = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.grpOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // picLogo
            // 
            this.picLogo.BackColor = System.Drawing.Color.Transparent;
            this.picLogo.Image = ((System.Drawing.Image)(resources.GetObject("picLogo.Image")));
            this.picLogo.Location = new System.Drawing.Point(13, 13);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(87, 50);
            this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picLogo.TabIndex = 0;
            this.picLogo.TabStop = false;
            this.picLogo.Click += new System.EventHandler(this.picLogo_Click);
            // 
            // lblVBETools
            // 
            this.lblVBETools.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVBETools.Location = new System.Drawing.Point(106, 11);
            this.lblVBETools.Name = "lblVBETools";
            this.lblVBETools.Size = new System.Drawing.Size(205, 23);
            this.lblVBETools.TabIndex = 1;
            this.lblVBETools.Text = "VBE Tools 3.0";
            // 
            // lblCopyright
            // 
            this.lblCopyright.Location = new System.Drawing.Point(110, 34);
            this.lblCopyright.Name = "lblCopyright";
            this.lblCopyright.Size = new System.Drawing.Size(202, 13);
            this.lblCopyright.TabIndex = 2;
            this.lblCopyright.Text = "© Toolmaker";
            // 
            // grpOptions
            // 
            this.grpOptions.Controls.Add(this.lblCtrlAltArrow);
            this.grpOptions.Controls.Add(this.lblShiftAltArrow);
            this.grpOptions.Controls.Add(this.lblAltArrow);
            this.grpOptions.Controls.Add(this.cbUseArrowKeys);
            this.grpOptions.Controls.Add(this.cbModuleSize);
            this.grpOptions.Controls.Add(this.cbPerfMon);
            this.grpOptions.Controls.Add(this.cbRename);
            this.grpOptions.Controls.Add(this.cbVBEToolbar);
            this.grpOptions.Controls.Add(this.cbRecAtMark);
            this.grpOptions.Controls.Add(this.cbCloseAllWindows);
            this.grpOptions.Controls.Add(this.lblLicenseInfo);
            this.grpOptions.Location = new System.Drawing.Point(13, 70);
            this.grpOptions.Name = "grpOptions";
            this.grpOptions.Size = new System.Drawing.Size(330, 239);
            this.grpOptions.TabIndex = 2;
            this.grpOptions.TabStop = false;
            this.grpOptions.Text = "Options";
            // 
            // lblCtrlAltArrow
            // 
            this.lblCtrlAltArrow.Location = new System.Drawing.Point(23, 89);
            this.lblCtrlAltArrow.Name = "lblCtrlAltArrow";
            this.lblCtrlAltArrow.Size = new System.Drawing.Size(300, 13);
            this.lblCtrlAltArrow.TabIndex = 1;
            this.lblCtrlAltArrow.Text = "Ctrl + Alt + Arrow key = Resize right/bottom edge";
            // 
            // lblShiftAltArrow
            // 
            this.lblShiftAltArrow.Location = new System.Drawing.Point(23, 74);
            this.lblShiftAltArrow.Name = "lblShiftAltArrow";
            this.lblShiftAltArrow.Size = new System.Drawing.Size(300, 13);
            this.lblShiftAltArrow.TabIndex = 1;
            this.lblShiftAltArrow.Text = "Shift + Alt + Arrow key = Resize left/top edge";
            // 
            // lblAltArrow
            // 
            this.lblAltArrow.Location = new System.Drawing.Point(23, 59);
            this.lblAltArrow.Name = "lblAltArrow";
            this.lblAltArrow.Size = new System.Drawing.Size(300, 13);
            this.lblAltArrow.TabIndex = 1;
            this.lblAltArrow.Text = "Alt + Arrow key = Move control";
            // 
            // cbUseArrowKeys
            // 
            this.cbUseArrowKeys.Location = new System.Drawing.Point(6, 42);
            this.cbUseArrowKeys.Name = "cbUseArrowKeys";
            this.cbUseArrowKeys.Size = new System.Drawing.Size(314, 17);
            this.cbUseArrowKeys.TabIndex = 2;
            this.cbUseArrowKeys.Text = "Enable using Alt+Arrow keys to nudge controls:";
            this.cbUseArrowKeys.UseVisualStyleBackColor = true;
            this.cbUseArrowKeys.CheckedChanged += new System.EventHandler(this.cbUseArrowKeys_CheckedChanged);
            // 
            // cbModuleSize
            // 
            this.cbModuleSize.Location = new System.Drawing.Point(6, 197);
            this.cbModuleSize.Name = "cbModuleSize";
            this.cbModuleSize.Size = new System.Drawing.Size(314, 17);
            this.cbModuleSize.TabIndex = 9;
            this.cbModuleSize.Text = "Enable \'Module Size\' button on the standard toolbar";
            this.cbModuleSize.UseVisualStyleBackColor = true;
            // 
            // cbPerfMon
            // 
            this.cbPerfMon.Location = new System.Drawing.Point(6, 105);
            this.cbPerfMon.Name = "cbPerfMon";
            this.cbPerfMon.Size = new System.Drawing.Size(314, 17);
            this.cbPerfMon.TabIndex = 5;
            this.cbPerfMon.Text = "Enable \'Performance Tester\'";
            this.cbPerfMon.UseVisualStyleBackColor = true;
            // 
            // cbRename
            // 
            this.cbRename.Location = new System.Drawing.Point(6, 151);
            this.cbRename.Name = "cbRename";
            this.cbRename.Size = new System.Drawing.Size(314, 17);
            this.cbRename.TabIndex = 7;
            this.cbRename.Text = "Enable \'Rename Control and Code\' on control right-click";
            this.cbRename.UseVisualStyleBackColor = true;
            // 
            // cbVBEToolbar
            // 
            this.cbVBEToolbar.Location = new System.Drawing.Point(6, 19);
            this.cbVBEToolbar.Name = "cbVBEToolbar";
            this.cbVBEToolbar.Size = new System.Drawing.Size(314, 17);
            this.cbVBEToolbar.TabIndex = 1;
            this.cbVBEToolbar.Text = "Enable \'VBE Tools\' control nudger toolbar";
            this.cbVBEToolbar.UseVisualStyleBackColor = true;
            // 
            // cbRecAtMark
            // 
            this.cbRecAtMark.Location = new System.Drawing.Point(6, 128);
            this.cbRecAtMark.Name = "cbRecAtMark";
            this.cbRecAtMark.Size = new System.Drawing.Size(314, 17);
            this.cbRecAtMark.TabIndex = 6;
            this.cbRecAtMark.Text = "Enable \'Record at Mark\'";
            this.cbRecAtMark.UseVisualStyleBackColor = true;
            // 
            // cbCloseAllWindows
            // 
            this.cbCloseAllWindows.Location = new System.Drawing.Point(6, 174);
            this.cbCloseAllWindows.Name = "cbCloseAllWindows";
            this.cbCloseAllWindows.Size = new System.Drawing.Size(314, 17);
            this.cbCloseAllWindows.TabIndex = 8;
            this.cbCloseAllWindows.Text = "Enable \'Close All Windows\' item on the Window menu";
            this.cbCloseAllWindows.UseVisualStyleBackColor = true;
            // 
            // lblLicenseInfo
            // 
            this.lblLicenseInfo.Location = new System.Drawing.Point(3, 221);
            this.lblLicenseInfo.Name = "lblLicenseInfo";
            this.lblLicenseInfo.Size = new System.Drawing.Size(320, 13);
            this.lblLicenseInfo.TabIndex = 6;
            this.lblLicenseInfo.Text = "Trial Version";
            // 
            // lblURL
            // 
            this.lblURL.Location = new System.Drawing.Point(110, 49);
            this.lblURL.Name = "lblURL";
            this.lblURL.Size = new System.Drawing.Size(202, 13);
            this.lblURL.TabIndex = 1;
            this.lblURL.TabStop = true;
            this.lblURL.Text = "www.toolmaker.example";
            this.lblURL.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblURL_LinkClicked);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(268, 315);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(187, 315);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnLicense
            // 
            this.btnLicense.Location = new System.Drawing.Point(106, 315);
            this.btnLicense.Name = "btnLicense";
            this.btnLicense.Size = new System.Drawing.Size(75, 23);
            this.btnLicense.TabIndex = 3;
            this.btnLicense.Text = "License";
            this.btnLicense.UseVisualStyleBackColor = true;
            this.btnLicense.Click += new System.EventHandler(this.btnLicense_Click);
            // 
            // urlUpdate
            // 
            this.urlUpdate.AutoSize = true;
            this.urlUpdate.Location = new System.Drawing.Point(12, 320);
            this.urlUpdate.Name = "urlUpdate";
            this.urlUpdate.Size = new System.Drawing.Size(88, 13);
            this.urlUpdate.TabIndex = 6;
            this.urlUpdate.TabStop = true;
            this.urlUpdate.Text = "Update Available";
            this.urlUpdate.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.urlUpdate_LinkClicked);
            // 
            // FOptions
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(355, 350);
            this.Controls.Add(this.urlUpdate);
            this.Controls.Add(this.btnLicense);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblURL);
            this.Controls.Add(this.grpOptions);
            this.Controls.Add(this.lblCopyright);
            this.Controls.Add(this.lblVBETools);
            this.Controls.Add(this.picLogo);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(371, 389);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(371, 389);
            this.Name = "FOptions";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "VBE Tools Options";
            this.Load += new System.EventHandler(this.FOptions_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.grpOptions.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
