using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using VBEHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VBETools.Tests
{
    /// <summary>
    /// Each test starts from clean settings, registers the add-in as regasm would and starts a
    /// stand-in host that loads it from the registry.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected Host host;
        private readonly Queue<(string title, Action<Form> answer)> answers = new Queue<(string, Action<Form>)>();
        private readonly Timer answerTimer = new Timer { Interval = 50 };

        protected HostTest()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Office Addins\VBE Tools", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\VBA\VBE\6.0", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\Excel", false);
            answerTimer.Tick += AnswerDialog;
        }

        protected static void SetOption(string name, string value) => Registry.SetValue(Host.SettingsKey, name, value);

        protected static string Option(string name) => (string)Registry.GetValue(Host.SettingsKey, name, null);

        protected void Start(bool inExcel = false)
        {
            Host.Register(typeof(ConnectVBA).Assembly);
            host = new Host(inExcel);
            host.LoadAddIns();
        }

        /// <summary>The next dialog titled so is answered by the action (the user's part).</summary>
        protected void Answer(string title, Action<Form> answer)
        {
            answers.Enqueue((title, answer));
            answerTimer.Start();
        }

        protected void AssertAllAnswered() => Assert.Empty(answers);

        private void AnswerDialog(object sender, EventArgs e)
        {
            if (answers.Count == 0) return;
            var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Text == answers.Peek().title);
            if (form == null) return;
            answerTimer.Stop();
            answers.Dequeue().answer(form);
            if (answers.Count > 0) answerTimer.Start();
        }

        protected static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        protected static void Click(Form form, string button) => Find<Button>(form, button).PerformClick();

        /// <summary>A button or menu item of the VBE's (or else Excel's) command bars, by path.</summary>
        protected dynamic Control(string path) => host.Vbe.CommandBarsStandIn.Find(path) ?? host.Excel?.CommandBarsStandIn.Find(path);

        public void Dispose()
        {
            answerTimer.Stop();
            host?.Unload();
            host = null;
            // An add-in object left for the finalizer must not outlive its host.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
