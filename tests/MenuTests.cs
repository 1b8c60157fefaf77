using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using VBEHost;
using Xunit;

namespace VBETools.Tests
{
    public class MenuTests : HostTest
    {
        private static readonly object Missing = Type.Missing;

        /// <summary>
        /// Passes "VBETools" as the Tag argument of Office's FindControl and Type.Missing for the
        /// others. It returns the live control, so a later read of Visible or Caption sees its
        /// current state.
        /// </summary>
        private dynamic ModuleSizeButton() =>
            ((dynamic)host.Vbe.CommandBarsStandIn.Bar("Standard")).FindControl(Missing, Missing, "VBETools", Missing, Missing);

        [Fact]
        public void Menus_and_toolbars_follow_the_options_and_disconnecting_saves_the_nudger_bar()
        {
            // With EnableCloseWindows at N the Close All Windows item must not be built, and the
            // three NudgeBar values decide where the nudger bar opens.
            SetOption("EnableCloseWindows", "N");
            SetOption("NudgeBarPos", "4");
            SetOption("NudgeBarTop", "120");
            SetOption("NudgeBarLeft", "300");

            Start();

            Assert.NotNull(Control("Menu Bar/&VBE Tools/VBE Tools Options"));
            Assert.NotNull(Control("Menu Bar/&VBE Tools/Performance Tester: Add Calls..."));
            Assert.NotNull(Control("Menu Bar/&VBE Tools/Performance Tester: Show Results Window"));
            Assert.NotNull(Control("Menu Bar/&VBE Tools/Set Recording Position"));
            Assert.Null(Control("Menu Bar/&Window/Close All Windows"));
            Assert.NotNull(Control("MSForms Control/Rename Control and Code"));
            Assert.NotNull(ModuleSizeButton());
            var bar = host.Vbe.CommandBarsStandIn.Bar("VBE Tools Control Nudger");
            Assert.True(bar.Visible);
            Assert.Equal(120, bar.Top);
            Assert.Equal(300, bar.Left);
            // A nonzero id means a hot key is registered for modifier 1 and key 37, the pair
            // NudgerTests names Alt and Left.
            Assert.NotEqual(0, Win32.HotKeyId(1, 37, out _));

            // The bar is moved and hidden before Unload so that disconnecting must write its
            // current state: NudgeBarVis becomes N, NudgeBarTop becomes 150, and NudgeBarPos keeps
            // 4.
            bar.Top = 150;
            bar.Visible = false;
            host.Unload();
            host = null;

            Assert.True(bar.Deleted);
            Assert.Equal("N", Option("NudgeBarVis"));
            Assert.Equal("4", Option("NudgeBarPos"));
            Assert.Equal("150", Option("NudgeBarTop"));
        }

        [Fact]
        public void Options_saves_what_is_checked_and_rebuilds_the_menus_while_the_licence_server_refuses_a_key()
        {
            Start();
            string licenceMessage = null;
            // The licence handler is registered inside the options handler, before btnLicense is
            // clicked, so it is ready when the licence dialog opens on top of Options.
            Answer("VBE Tools Options", options =>
            {
                Find<CheckBox>(options, "cbCloseAllWindows").Checked = false;
                Answer("VBE Tools Licence", licence =>
                {
                    Find<TextBox>(licence, "txtKey").Text = "ABCD-EFGH-IJKL";
                    Click(licence, "btnActivate");
                    licenceMessage = Find<Label>(licence, "lblMessage").Text;
                    Click(licence, "btnClose");
                });
                Click(options, "btnLicense");
                Click(options, "btnOK");
            });

            // This click opens Options, which runs the handler above; the licence message is
            // captured there and checked only after the dialogs close.
            Assert.True(Control("Menu Bar/&VBE Tools/VBE Tools Options").Click());

            AssertAllAnswered();
            Assert.Equal("N", Option("EnableCloseWindows"));
            Assert.Equal("Y", Option("EnablePerfTest"));
            Assert.Null(Control("Menu Bar/&Window/Close All Windows"));
            // Exactly one match for each name in the dump shows that OK rebuilt the menu and the
            // nudger bar without leaving a second copy of either.
            Assert.Single(Regex.Matches(host.Vbe.CommandBarsStandIn.Dump(), "\"&VBE Tools\""));
            Assert.Single(Regex.Matches(host.Vbe.CommandBarsStandIn.Dump(), "VBE Tools Control Nudger"));
            // The refused key is shown in the dialog, makes one request to the licence server, and
            // is not stored as LicenseKey.
            Assert.Equal("The key was refused.", licenceMessage);
            Assert.Equal(1, host.LicenseServer.Requests);
            Assert.Null(Option("LicenseKey"));
        }

        [Fact]
        public void An_expired_trial_drops_adding_performance_calls_and_the_nudge_hot_keys()
        {
            // A trial that started 30 days ago counts as expired, so Add Calls and the nudge hot
            // key go while Remove Calls stays.
            SetOption("TrialStart", DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd"));

            Start();

            Assert.Null(Control("Menu Bar/&VBE Tools/Performance Tester: Add Calls..."));
            Assert.NotNull(Control("Menu Bar/&VBE Tools/Performance Tester: Remove Calls from Module"));
            Assert.Equal(0, Win32.HotKeyId(1, 37, out _));
            Assert.False(host.PressHotKey(1, 37));
        }

        [Fact]
        public void Close_all_windows_closes_code_windows_and_designers_only()
        {
            Start();
            var module = Load("Module1.bas", "Sub A()", "End Sub");
            var classModule = Load("Class1.cls", "Option Explicit");
            var form = LoadForm("UserForm1", new string[0]);
            host.Vbe.ShowCodeWindow(module);
            host.Vbe.ShowCodeWindow(classModule);
            host.Vbe.ShowDesigner(form);
            // The Immediate window is opened last so the command has one window that it must leave
            // open.
            AddImmediateWindow();

            Assert.True(Control("Menu Bar/&Window/Close All Windows").Click());

            Assert.Equal(1, ((dynamic)host.Vbe.WindowsStandIn).Count);
            Assert.Equal("Immediate", ((dynamic)host.Vbe.WindowsStandIn).Item(1).Caption);
        }

        [Fact]
        public void The_module_size_button_shows_the_active_module_while_the_vbe_is_in_front()
        {
            Start();
            var lines = new List<string> { "Sub A()" };
            // Each body line is 28 characters, and Code joins lines with CRLF as the exact-text
            // asserts elsewhere show. Size is therefore 7 + 100×28 + 7 + 101×2 = 3016, which gives
            // a caption of 2.9KB and a tooltip with 3,016 bytes.
            for (var i = 0; i < 100; i++) lines.Add("    Debug.Print \"" + new string('x', 10) + "\"");
            lines.Add("End Sub");
            var module = Load("Module1.bas", lines.ToArray());
            var size = Code(module).Length;
            host.Vbe.ShowCodeWindow(module);

            // Each 1200 ms wait comes before the button is read, so the button has had time to
            // reflect the window change just made.
            host.Wait(1200);

            var button = ModuleSizeButton();
            Assert.True(button.Visible);
            Assert.Equal((size / 1024.0).ToString("0.0") + "KB", button.Caption);
            Assert.Contains("Module1", (string)button.TooltipText);
            Assert.Contains(size.ToString("#,##0") + " bytes", (string)button.TooltipText);

            // Activating the Immediate window and calling BringToFront(false) leave the button
            // shown; only BringToFront(true) hides it.
            host.Vbe.Activate(AddImmediateWindow());
            host.BringToFront(false);
            host.Wait(1200);
            Assert.True(button.Visible);

            host.BringToFront(true);
            host.Wait(1200);
            Assert.False(button.Visible);
        }
    }
}
