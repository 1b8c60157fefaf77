/*
 * Tests the performance tester end to end: putting timing calls into VBA code from the options
 * dialog, taking them out again, and the timing object those calls reach. The insertion tests
 * answer the dialog with ChooseOptions and compare the exact module text, so the spacing and line
 * order of inserted calls are part of what is checked. The timing tests call the add-in object
 * directly, use Thread.Sleep to create measurable gaps, and read results from the PerfTestResult
 * array, the results grid, a file and the clipboard.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using VBEHost;
using Xunit;

namespace VBETools.Tests
{
    public class PerfTestTests : HostTest
    {
        /// <summary>
        /// Prefix that inserted calls carry when there is neither a project reference nor a
        /// variable to call through.
        /// </summary>
        private const string AddInObject = "Application.VBE.Addins(\"VBETools.ConnectVBA\").Object.";

        /// <summary>
        /// Main calls Work, and Work has an Exit Function inline on an If line, which gives both a
        /// nested call and an early exit to instrument.
        /// </summary>
        private static readonly string[] Source =
        {
            "Option Explicit", "",
            "Sub Main()", "    Work", "End Sub", "",
            "Function Work() As Long", "    If Work = 0 Then Exit Function", "    Work = 1", "End Function",
        };

        private dynamic AddCalls => Control("Menu Bar/&VBE Tools/Performance Tester: Add Calls...");

        /// <summary>Answers the options dialog; scope and identify-by are the lists' indexes.</summary>
        private void ChooseOptions(int scope, int identifyBy, string startProc, bool addRefs, bool useVar, bool startEnd = true, bool startStop = true) =>
            Answer("Performance Tester Options", f =>
            {
                // Every field of the dialog is set here, so each test states its whole
                // configuration.
                Find<CheckBox>(f, "chkAddProcStartEnd").Checked = startEnd;
                Find<ComboBox>(f, "cboAddCallsTo").SelectedIndex = scope;
                Find<ComboBox>(f, "cboIdentifyBy").SelectedIndex = identifyBy;
                // Start/stop monitoring is ticked only when a start procedure is given and
                // startStop is true. The procedure combo is set to the index of that name, or of
                // an empty string when the name is null.
                Find<CheckBox>(f, "chkAddStartStopMonitoring").Checked = startProc != null && startStop;
                Find<ComboBox>(f, "cboProcedureNames").SelectedIndex = Find<ComboBox>(f, "cboProcedureNames").Items.IndexOf(startProc ?? "");
                Find<CheckBox>(f, "chkUseCallStack").Checked = false;
                Find<CheckBox>(f, "chkResultsWindow").Checked = true;
                Find<CheckBox>(f, "chkClipboard").Checked = false;
                Find<CheckBox>(f, "chkOutputFile").Checked = false;
                Find<CheckBox>(f, "chkAddRefs").Checked = addRefs;
                // The tests below show three outcomes: with useVar, calls go through a declared
                // oPT variable; with addRefs alone they are written bare; with neither they carry
                // the AddInObject prefix.
                Find<CheckBox>(f, "chkUsingVar").Checked = useVar;
                Find<ComboBox>(f, "cboDeclaredAs").SelectedItem = "PerfTestSingle";
                Find<ComboBox>(f, "cboModuleNames").SelectedItem = "Module1";
                Click(f, "btnOK");
            });

        private static string LibraryGuid => "{" + typeof(PerfTestSingle).Assembly.GetCustomAttribute<GuidAttribute>().Value.ToUpper() + "}";

        [Fact]
        public void Adding_calls_twice_times_each_procedure_once_with_the_monitoring_pair_the_reference_and_the_variable()
        {
            Start();
            var module = Load("Module1.bas", Source);
            host.Vbe.ShowCodeWindow(module, 4);
            ChooseOptions(1, 1, "Module1.Main", addRefs: true, useVar: true);
            // Two answers are queued because each Add Calls click opens the dialog once.
            ChooseOptions(1, 1, "Module1.Main", addRefs: true, useVar: true);

            Assert.True(AddCalls.Click());
            Assert.True(AddCalls.Click());

            AssertAllAnswered();
            // After the second add the text matches a single add: each procedure has one start/end
            // pair, the monitoring pair wraps Main's body, and the inserted lines have no
            // indentation. The inline Exit gets its end call joined in front of it with a colon.
            Assert.Equal(string.Join("\r\n",
                "Option Explicit",
                "Dim oPT As New VBETools.PerfTestSingle",
                "",
                "Sub Main()",
                "oPT.PerfTestStartMonitoring",
                "oPT.PerfTestProcStart \"Module1.Main\"",
                "    Work",
                "oPT.PerfTestProcEnd \"Module1.Main\"",
                "oPT.PerfTestStopMonitoring PerfTestOutput_ResultWindow, \"\"",
                "End Sub",
                "",
                "Function Work() As Long",
                "oPT.PerfTestProcStart \"Module1.Work\"",
                "If Work = 0 Then oPT.PerfTestProcEnd \"Module1.Work\": Exit Function",
                "    Work = 1",
                "oPT.PerfTestProcEnd \"Module1.Work\"",
                "End Function"), Code(module));
            dynamic references = host.Project.ReferencesStandIn;
            // One reference after two adds shows that the second add did not add the reference
            // again.
            Assert.Equal(1, references.Count);
            Assert.Equal(LibraryGuid, references.Item(1).Guid);
        }

        [Fact]
        public void An_unchecked_box_leaves_out_its_calls_while_the_other_box_adds_them()
        {
            Start();
            var module = Load("Module1.bas", Source);
            host.Vbe.ShowCodeWindow(module, 4);
            // With startEnd false only the monitoring pair is written. With identifyBy 0 the
            // second round uses bare names such as "Main" instead of "Module1.Main".
            ChooseOptions(1, 0, "Module1.Main", addRefs: false, useVar: false, startEnd: false);
            Assert.True(AddCalls.Click());
            Assert.Equal(string.Join("\r\n", "Option Explicit", "", "Sub Main()", AddInObject + "PerfTestStartMonitoring", "    Work",
                AddInObject + "PerfTestStopMonitoring PerfTestOutput_ResultWindow, \"\"", "End Sub", "",
                "Function Work() As Long", "    If Work = 0 Then Exit Function", "    Work = 1", "End Function"), Code(module));

            // Removing the module's calls first means the second add starts from code with no
            // calls in it.
            Assert.True(Control("Menu Bar/&VBE Tools/Performance Tester: Remove Calls from Module").Click());
            ChooseOptions(1, 0, "Module1.Main", addRefs: false, useVar: false, startStop: false);
            Assert.True(AddCalls.Click());

            AssertAllAnswered();
            Assert.DoesNotContain("Monitoring", Code(module));
            Assert.Contains(AddInObject + "PerfTestProcStart \"Main\"", Code(module));
            Assert.Contains(AddInObject + "PerfTestProcEnd \"Work\": Exit Function", Code(module));
        }

        [Fact]
        public void Removing_calls_from_a_module_keeps_the_reference_and_from_the_project_drops_it()
        {
            Start();
            var module = Load("Module1.bas", Source);
            var other = Load("Module2.bas", "Sub Other()", "    Main", "End Sub");
            host.Vbe.ShowCodeWindow(module, 4);
            // Scope index 0 also reaches Module2, and with the reference added and no variable the
            // calls are written bare.
            ChooseOptions(0, 0, null, addRefs: true, useVar: false);
            Assert.True(AddCalls.Click());
            Assert.Equal("Sub Other()\r\nPerfTestProcStart \"Other\"\r\n    Main\r\nPerfTestProcEnd \"Other\"\r\nEnd Sub", Code(other));

            host.Vbe.ShowCodeWindow(other);
            // With Module2's window active, removal touches only Module2 and keeps both Module1's
            // calls and the reference.
            Assert.True(Control("Menu Bar/&VBE Tools/Performance Tester: Remove Calls from Module").Click());
            Assert.Equal("Sub Other()\r\n    Main\r\nEnd Sub", Code(other));
            Assert.Contains("PerfTestProcStart \"Main\"", Code(module));
            Assert.Equal(1, ((dynamic)host.Project.ReferencesStandIn).Count);

            // Removing from the whole project also strips Module1 and drops the reference.
            Assert.True(Control("Menu Bar/&VBE Tools/Performance Tester: Remove Calls from Project").Click());
            // Adding the end call before an inline Exit writes the line back trimmed.
            Assert.Equal(string.Join("\r\n", Source).Replace("    If Work", "If Work"), Code(module));
            Assert.Equal(0, ((dynamic)host.Project.ReferencesStandIn).Count);
        }

        [Fact]
        public void End_calls_go_before_each_exit_and_end_but_not_into_strings_or_comments()
        {
            Start();
            // The comment and the string both contain Exit Sub, but only the real Exit Sub after
            // If may get an end call.
            var module = Load("Module1.bas", "Sub Check(ByVal x As Long)", "    ' Exit Sub when x is 0", "    If x = 0 Then Exit Sub", "    MsgBox \"Exit Sub now\", vbInformation", "End Sub");
            host.Vbe.ShowCodeWindow(module, 3);
            ChooseOptions(2, 0, null, addRefs: false, useVar: false);

            Assert.True(AddCalls.Click());

            Assert.Equal(string.Join("\r\n",
                "Sub Check(ByVal x As Long)",
                AddInObject + "PerfTestProcStart \"Check\"",
                "    ' Exit Sub when x is 0",
                "If x = 0 Then " + AddInObject + "PerfTestProcEnd \"Check\": Exit Sub",
                "    MsgBox \"Exit Sub now\", vbInformation",
                AddInObject + "PerfTestProcEnd \"Check\"",
                "End Sub"), Code(module));
        }

        [Fact]
        public void The_options_list_every_procedure_and_preview_calls_through_the_add_in_object()
        {
            Start();
            // Four procedures, A to D, each three lines long.
            var lines = new[] { "A", "B", "C", "D" }.SelectMany(p => new[] { "Sub " + p + "()", "    Debug.Print 1", "End Sub" }).ToArray();
            var module = Load("Module1.bas", lines);
            host.Vbe.ShowCodeWindow(module, 1);
            string[] names = null;
            string sample = null;
            Answer("Performance Tester Options", f =>
            {
                names = Find<ComboBox>(f, "cboProcedureNames").Items.Cast<string>().ToArray();
                Find<CheckBox>(f, "chkAddRefs").Checked = false;
                sample = Find<TextBox>(f, "txtSampleCode").Text;
                // Cancel is pressed after the list and the sample are read, so the menu click must
                // still return true and leave the module unchanged.
                Click(f, "btnCancel");
            });

            Assert.True(AddCalls.Click());

            AssertAllAnswered();
            Assert.Equal(new[] { "Module1.A", "Module1.B", "Module1.C", "Module1.D" }, names);
            // The preview text is matched with a lowercase object, unlike the AddInObject constant
            // used for inserted code.
            Assert.Contains("Application.VBE.Addins(\"VBETools.ConnectVBA\").object.PerfTestProcStart", sample);
            Assert.Equal(string.Join("\r\n", lines), Code(module));
        }

        [Fact]
        public void The_results_window_docks_in_the_vbe_shows_the_results_and_sorts_by_a_clicked_column()
        {
            Start();
            Assert.True(Control("Menu Bar/&VBE Tools/Performance Tester: Show Results Window").Click());
            host.Wait(500);
            StandInWindow window = ((dynamic)host.Vbe.WindowsStandIn).Item(1);
            var resultWindow = window.Frame.Controls.OfType<PerfTestResultWindow>().Single();
            dynamic pt = host.AddInObject();
            pt.PerfTestStartMonitoring();
            pt.PerfTestProcStart("Slow");
            // Slow sleeps 40 ms and Fast does not sleep, so sorting by Total reverses the start
            // order shown at first.
            Thread.Sleep(40);
            pt.PerfTestProcEnd("Slow");
            pt.PerfTestProcStart("Fast");
            pt.PerfTestProcEnd("Fast");

            pt.PerfTestStopMonitoring(PerfTestOutput.ResultWindow, "");
            host.Wait(500);

            Assert.True(window.Visible);
            Assert.Equal(DockStyle.Fill, resultWindow.Dock);
            var grid = resultWindow.Controls.OfType<DataGridView>().Single();
            string[] Rows() => grid.Rows.Cast<DataGridViewRow>().Select(r => ((PerfTestResult)r.DataBoundItem).ProcId).ToArray();
            Assert.Equal(new[] { "Slow", "Fast" }, Rows());
            grid.Sort(grid.Columns["Total"], ListSortDirection.Ascending);
            Assert.Equal(new[] { "Fast", "Slow" }, Rows());
        }

        [Fact]
        public void The_add_in_object_times_calls_without_their_callees_and_writes_the_results_where_asked()
        {
            Start();
            dynamic pt = host.AddInObject();
            // Passing false turns off call-stack keys, so each procedure is keyed by its own name.
            pt.PerfTestStartMonitoring(false);
            pt.PerfTestProcStart("Outer");
            Thread.Sleep(20);
            pt.PerfTestProcStart("Inner");
            // Outer's time is about 20 ms because the 80 ms spent in Inner is not counted toward
            // it. The 15 to 60 range allows for timer slack, and a total that included Inner would
            // be 100 or more.
            Thread.Sleep(80);
            pt.PerfTestProcEnd("Inner");
            pt.PerfTestProcEnd("Outer");
            // An end with no matching start adds no result row.
            pt.PerfTestProcEnd("NeverStarted");
            var file = Path.Combine(Path.GetTempPath(), "vbetools-tests", "results.txt");

            // Both flags are set, so one stop writes the same text to the file and the clipboard:
            // the header line, then one line per result, joined by CRLF with no trailing newline.
            pt.PerfTestStopMonitoring(PerfTestOutput.Clipboard | PerfTestOutput.File, file);

            PerfTestResult[] results = pt.PerfTestResults();
            Assert.Equal(new[] { "Outer", "Inner" }, results.Select(r => r.ProcId));
            Assert.All(results, r => Assert.Equal(1, r.Count));
            Assert.InRange(results[0].TotalMilliseconds, 15, 60);
            Assert.True(results[1].TotalMilliseconds >= 75);
            var text = File.ReadAllText(file);
            Assert.Equal(pt.PerfTestResultHeader + "\r\n" + results[0].AsString + "\r\n" + results[1].AsString, text);
            Assert.Equal(file, pt.PerfTestResultFile);
            Assert.Equal(text, Clipboard.GetText());

            // Stopping again with File and no path writes a file in the temp folder's PerfTest
            // directory whose name starts with Outer_.
            pt.PerfTestStopMonitoring(PerfTestOutput.File);
            Assert.StartsWith(Path.GetTempPath() + "PerfTest\\Outer_", (string)pt.PerfTestResultFile);
            Assert.True(File.Exists(pt.PerfTestResultFile));
        }

        [Fact]
        public void Aggregating_by_call_stack_keys_the_results_by_path()
        {
            Start();
            dynamic pt = host.AddInObject();
            // Passing true keys results by call path: B inside A is recorded as A/B, separate from
            // the later top-level B.
            pt.PerfTestStartMonitoring(true);
            pt.PerfTestProcStart("A");
            pt.PerfTestProcStart("B");
            pt.PerfTestProcEnd("B");
            pt.PerfTestProcEnd("A");
            pt.PerfTestProcStart("B");
            pt.PerfTestProcEnd("B");

            pt.PerfTestStopMonitoring(PerfTestOutput.None);

            PerfTestResult[] results = pt.PerfTestResults();
            Assert.Equal(new[] { "A", "A/B", "B" }, results.Select(r => r.ProcId));
            Assert.All(results, r => Assert.Equal(1, r.Count));
        }
    }
}
