/*
 * Runs the example's commands against a host started the way the add-in is loaded, and checks the
 * text each command prints. Run captures the console output of one command so that the test can
 * compare it with the expected lines.
 */
using System;
using System.IO;
using Xunit;

namespace VBETools.Tests
{
    /// <summary>The example's commands, run on the host that started the add-in.</summary>
    public class ExampleTests : HostTest
    {
        /// <summary>
        /// Swaps Console.Out for a StringWriter while Program.Run works. The finally block puts the
        /// old writer back even if the command throws, so later output is not captured by mistake.
        /// </summary>
        private string Run(string command, string rest)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Program.Run(host, command, rest);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void After_a_full_collection_a_control_picked_by_name_is_nudged_and_printed_with_the_form()
        {
            Start();
            Run("load", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "frmOrder.frm"));
            // Forcing a full collection and running finalizers here checks that objects created by
            // loading the form stay usable once unreferenced ones are collected.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            Run("design", "frmOrder");
            Run("pick", "CommandButton1");
            Assert.Equal("pressed", Run("key", "alt right").Trim());
            Assert.Equal("chosen", Run("choose", "VBE Tools Control Nudger/Nudge: Bottom/Right Edge").Trim());
            Run("click", "VBE Tools Control Nudger/Down");

            // The trailing empty string makes the joined text end with a newline, matching the
            // output of print.
            Assert.Equal(string.Join(Environment.NewLine,
                "[CommandButton1] Left 12.75, Top 12, Width 72, Height 24.75",
                "[Frame1] Left 12, Top 48, Width 150, Height 60",
                "[TextBox1] Left 6, Top 6, Width 120, Height 18",
                "Private Sub CommandButton1_Click()\r\n    TextBox1.Text = \"Ordered\"\r\n    CommandButton1.Enabled = False\r\nEnd Sub", ""),
                Run("print", "frmOrder"));
        }
    }
}
