using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using VBEHost;
using Xunit;

namespace VBETools.Tests
{
    /// <summary>
    /// Each test starts from clean settings, registers the add-in as regasm would and starts a
    /// stand-in host that loads it from the registry; it clears the settings again when it ends.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected Host host;
        private readonly Queue<(string title, Action<Form> answer)> answers = new Queue<(string, Action<Form>)>();
        private readonly Timer answerTimer = new Timer { Interval = 50 };
        private readonly List<string> unanswered = new List<string>();
        private DateTime waitingSince = DateTime.Now;

        protected HostTest()
        {
            ClearSettings();
            answerTimer.Tick += AnswerDialog;
            answerTimer.Start();
        }

        private static void ClearSettings()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Office Addins\VBE Tools", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\VBA\VBE\6.0", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\Excel", false);
        }

        protected static void SetOption(string name, string value) => Registry.SetValue(Host.SettingsKey, name, value);

        protected static string Option(string name) => (string)Registry.GetValue(Host.SettingsKey, name, null);

        protected void Start(bool inExcel = false)
        {
            Host.Register(typeof(ConnectVBA).Assembly);
            host = new Host(inExcel);
            host.LoadAddIns();
        }

        /// <summary>Imports a module or form file with these lines into the active project.</summary>
        protected StandInVBComponent Load(string fileName, params string[] lines)
        {
            var path = Path.Combine(Path.GetTempPath(), "vbetools-tests", fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Join("\r\n", lines));
            return host.Project.Import(path);
        }

        /// <summary>A UserForm with the designer lines (controls) and code lines.</summary>
        protected StandInVBComponent LoadForm(string name, string[] designer, params string[] code) =>
            Load(name + ".frm", new[] { "VERSION 5.00", "Begin {C62A69F0-16DC-11CE-9E98-00AA00574A4F} " + name, "Width = 240", "Height = 180" }
                .Concat(designer).Concat(new[] { "End" }).Concat(code).ToArray());

        protected static string[] FormControl(string progType, string name, double left, double top, double width, double height, params string[] inner) =>
            new[] { "Begin Forms." + progType + " " + name, "Left = " + left, "Top = " + top, "Width = " + width, "Height = " + height }
                .Concat(inner).Concat(new[] { "End" }).ToArray();

        protected StandInWindow AddImmediateWindow() => (StandInWindow)((dynamic)host.Vbe).AddWindow(
            (dynamic)Enum.ToObject(Type.GetType("Microsoft.Vbe.Interop.vbext_WindowType, VBETools"), 5), "Immediate");

        protected static string Code(StandInVBComponent component) => component.CodeModuleStandIn.Text;

        /// <summary>The next dialog titled so is answered by the action (the user's part).</summary>
        protected void Answer(string title, Action<Form> answer) => answers.Enqueue((title, answer));

        /// <summary>Answers a message box by closing it, keeping its title.</summary>
        protected void CloseMessage(string title, List<string> shown) => Answer(title, f => { shown.Add(f.Text); f.Close(); });

        protected void AssertAllAnswered()
        {
            Assert.Empty(unanswered);
            Assert.Empty(answers);
        }

        /// <summary>
        /// Answers the first queued dialog once it shows; a dialog that nobody answers within
        /// five seconds is noted and closed, so that a test fails instead of waiting forever.
        /// </summary>
        private void AnswerDialog(object sender, EventArgs e)
        {
            var open = Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList();
            var form = answers.Count == 0 ? null : open.LastOrDefault(f => f.Text == answers.Peek().title);
            if (form != null)
            {
                waitingSince = DateTime.Now;
                // Answered from the message loop, not from this tick, so that a dialog the answer
                // opens can be answered in turn.
                form.BeginInvoke(answers.Dequeue().answer, form);
            }
            else if (open.Count == 0)
            {
                waitingSince = DateTime.Now;
            }
            else if (DateTime.Now - waitingSince > TimeSpan.FromSeconds(5))
            {
                waitingSince = DateTime.Now;
                unanswered.Add(open.Last().Text);
                open.Last().Close();
            }
        }

        protected static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        protected static void Click(Form form, string button) => Find<Button>(form, button).PerformClick();

        /// <summary>A button or menu item of the VBE's (or else Excel's) command bars, by path.</summary>
        protected dynamic Control(string path) => host.Vbe.CommandBarsStandIn.Find(path) ?? (host.Excel == null ? null : host.Excel.CommandBarsStandIn.Find(path));

        public void Dispose()
        {
            answerTimer.Stop();
            host?.Unload();
            host = null;
            // An add-in object left for the finalizer must not outlive its host.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            ClearSettings();
        }
    }
}
