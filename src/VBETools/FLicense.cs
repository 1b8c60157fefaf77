/*
 * Decides and shows the product's licence state: a trial counted from a start day kept in the
 * registry, or a state returned by the licence server for a key. The constructor sets the trial
 * state first, then, when a key is stored under LicenseKey, asks the server, and an accepted
 * answer replaces that state, while a refused key or an unreached server leaves the trial state.
 * Activate sends the typed key the same way and stores it only when the server accepts it.
 * LicenseMessage turns State into the shown text, and after Activate the reason for a failed
 * request is shown instead.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;

namespace VBETools
{
    /// <summary>
    /// The licence dialog. The trial starts at first use and lasts TRIAL_DAYS; a key typed here
    /// is sent to the licence server named by the LicenseServer registry value, and only the
    /// server's answer can make the state Licensed, Refunded or Revoked.
    /// </summary>
    internal class FLicense : Form
    {
        /// <summary>
        /// Length of the trial in days; TrialDaysLeft counts down from it.
        /// </summary>
        private const int TRIAL_DAYS = 30;

        private readonly string mProductName;
        /// <summary>
        /// Sent to the server as the product field; the product name is only shown to the user.
        /// </summary>
        private readonly string mProductId;
        /// <summary>
        /// Why the last request failed, or empty after an accepted answer; btnActivate_Click shows
        /// it in preference to LicenseMessage.
        /// </summary>
        private string mServerMessage = "";

        private Label lblMessage;
        private Label lblKey;
        private TextBox txtKey;
        private Button btnActivate;
        private Button btnClose;

        public FLicense(string productName, string productId)
        {
            mProductName = productName;
            mProductId = productId;
            InitializeComponent();
            // The trial state stands unless the server later gives an accepted answer.
            State = TrialState();
            // A key accepted earlier is asked about again, so the server's word stays in force.
            var key = Globals.GetRegistryValue("LicenseKey", "");
            if (key.Length > 0)
            {
                AskServer(key);
            }
            lblMessage.Text = LicenseMessage;
        }

        public LicenseState State { get; private set; }

        /// <summary>
        /// Set from any line of the answer, even when the key is refused, because it is read before
        /// the state line is checked.
        /// </summary>
        public bool UpdateAvailable { get; private set; }

        public string LicenseMessage
        {
            get
            {
                switch (State)
                {
                    case LicenseState.Licensed:
                        return mProductName + " is licensed";
                    case LicenseState.InTrial:
                        return "Trial version: " + TrialDaysLeft() + " days left";
                    case LicenseState.TrialExpired:
                        return "The trial period has expired";
                    case LicenseState.Refunded:
                        return "The licence was refunded";
                    default:
                        return "The licence was revoked";
                }
            }
        }

        /// <summary>
        /// Reading the start also records it: the first call stores today in yyyy-MM-dd form, so
        /// the trial counts from the first time a state or message is asked for.
        /// </summary>
        private static DateTime TrialStart()
        {
            var start = Globals.GetRegistryValue("TrialStart", "");
            if (start.Length == 0)
            {
                start = DateTime.Today.ToString("yyyy-MM-dd");
                Registry.SetValue(Globals.psREG_KEY, "TrialStart", start);
            }
            // A value that is not a date counts as a trial that started long ago.
            return DateTime.TryParseExact(start, "yyyy-MM-dd", null,
                System.Globalization.DateTimeStyles.None, out var date) ? date : DateTime.MinValue;
        }

        private static int TrialDaysLeft()
        {
            // Whole days since the start, taken from 30 and floored at 0: a start 10 days before
            // today leaves 20, one 45 days before leaves 0, and DateTime.MinValue leaves 0.
            return Math.Max(0, TRIAL_DAYS - (int)(DateTime.Today - TrialStart()).TotalDays);
        }

        private static LicenseState TrialState()
        {
            // Zero days left, reached on the thirtieth day after the start, already counts as
            // expired.
            return TrialDaysLeft() > 0 ? LicenseState.InTrial : LicenseState.TrialExpired;
        }

        /// <summary>
        /// Sends the key to the licence server. Its first answer line is the state (Licensed,
        /// Refunded or Revoked; anything else refuses the key), a line "UpdateAvailable" tells of
        /// a newer version. Returns false when the key was refused or the server not reached.
        /// </summary>
        private bool AskServer(string key)
        {
            var server = Globals.GetRegistryValue("LicenseServer", "");
            // An empty LicenseServer value stops here, before any request, and leaves State as it
            // was.
            if (server.Length == 0)
            {
                mServerMessage = "No licence server is set.";
                return false;
            }
            string[] answer;
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    // The body is a URL-encoded form with product and key escaped and the assembly
                    // version sent as is; blank lines of the answer are dropped, so the first line
                    // that counts is the first non-empty one.
                    answer = client.UploadString(server,
                        "product=" + Uri.EscapeDataString(mProductId)
                        + "&version=" + GetType().Assembly.GetName().Version
                        + "&key=" + Uri.EscapeDataString(key))
                        .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (Exception e)
            {
                // Any exception from the request is reported here and leaves State unchanged.
                mServerMessage = "The licence server could not be reached: " + e.Message;
                return false;
            }
            UpdateAvailable = Array.IndexOf(answer, "UpdateAvailable") >= 0;
            // An empty answer gives an empty first line, which falls to the refusal branch.
            switch (answer.Length > 0 ? answer[0] : "")
            {
                case "Licensed":
                    State = LicenseState.Licensed;
                    break;
                case "Refunded":
                    State = LicenseState.Refunded;
                    break;
                case "Revoked":
                    State = LicenseState.Revoked;
                    break;
                default:
                    mServerMessage = "The key was refused.";
                    return false;
            }
            // Clearing the message lets the caller show LicenseMessage for the new state.
            mServerMessage = "";
            return true;
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {
            var key = txtKey.Text.Trim();
            // A blank box does nothing: no request is sent and the message stays.
            if (key.Length == 0) return;
            if (AskServer(key))
            {
                // Stored only after an accepted answer, so the constructor asks the server about
                // this key the next time the dialog is built.
                Registry.SetValue(Globals.psREG_KEY, "LicenseKey", key);
            }
            lblMessage.Text = mServerMessage.Length > 0 ? mServerMessage : LicenseMessage;
        }

        /// <summary>
        /// Builds the fixed-size dialog in code; Enter runs Activate, and Escape closes it with
        /// DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            lblMessage = new Label { Location = new Point(12, 12), Size = new Size(360, 30), Name = "lblMessage" };
            lblKey = new Label { Location = new Point(12, 50), Size = new Size(80, 13), Text = "Licence key:" };
            txtKey = new TextBox { Location = new Point(95, 47), Size = new Size(277, 20), Name = "txtKey" };
            btnActivate = new Button { Location = new Point(216, 80), Size = new Size(75, 23), Text = "Activate", Name = "btnActivate" };
            btnClose = new Button { Location = new Point(297, 80), Size = new Size(75, 23), Text = "Close", Name = "btnClose", DialogResult = DialogResult.Cancel };
            btnActivate.Click += btnActivate_Click;
            Controls.AddRange(new Control[] { lblMessage, lblKey, txtKey, btnActivate, btnClose });
            AcceptButton = btnActivate;
            CancelButton = btnClose;
            ClientSize = new Size(384, 115);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "FLicense";
            Text = mProductName + " Licence";
        }
    }
}
