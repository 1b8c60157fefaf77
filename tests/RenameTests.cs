/*
 * Tests the Rename Control and Code command on UserForm controls, on the form itself and on
 * ActiveX controls on an Excel sheet. TypeName queues an answer for the name prompt, and
 * CloseMessage queues the closing of one Rename Control message, recording its text. Both are
 * queued in the order the prompts should appear. Results are checked on the names and on the exact
 * text of every module that refers to them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VBEHost;
using Xunit;

namespace VBETools.Tests
{
    public class RenameTests : HostTest
    {
        /// <summary>
        /// Fills the prompt's only text box and presses its accept button.
        /// </summary>
        private void TypeName(string name) => Answer("New Control Name", f =>
        {
            f.Controls.OfType<TextBox>().Single().Text = name;
            ((Button)f.AcceptButton).PerformClick();
        });

        /// <summary>
        /// btnGoText shares btnGo's prefix, and btnGo appears as an identifier, inside a string
        /// literal, as a Controls argument and in a comment. The rename therefore shows which of
        /// these uses are changed.
        /// </summary>
        private StandInVBComponent FormWithButton() => LoadForm("UserForm1",
            FormControl("CommandButton", "btnGo", 12, 12, 72, 24).Concat(FormControl("TextBox", "btnGoText", 12, 40, 72, 24)).ToArray(),
            "Private Sub btnGo_Click()",
            "    Me.btnGo.Caption = \"Press btnGo\"",
            "    btnGo.Enabled = False",
            "    btnGoText.Text = Controls(\"btnGo\").Name ' btnGo",
            "End Sub");

        [Fact]
        public void Renaming_a_userform_control_asks_again_after_a_refused_name_and_renames_its_code()
        {
            Start();
            var form = FormWithButton();
            var module = Load("Module1.bas", "Sub Show()", "    UserForm1.btnGo.Caption = \"Go\"", "End Sub");
            host.Vbe.ShowDesigner(form);
            form.DesignerStandIn.Select(form.DesignerStandIn.Find("btnGo"));
            var messages = new List<string>();
            // A name with a space is refused with one message, and the prompt comes back for the
            // second name.
            TypeName("btn Start");
            CloseMessage("Rename Control", messages);
            TypeName("btnStart");

            Assert.True(Control("MSForms Control/Rename Control and Code").Click());

            AssertAllAnswered();
            Assert.Single(messages);
            Assert.Equal("btnStart", form.DesignerStandIn.Controls[0].Name);
            // Identifiers, the Controls("btnGo") argument and the comment are renamed; the caption
            // string and btnGoText are not.
            Assert.Equal(string.Join("\r\n",
                "Private Sub btnStart_Click()",
                "    Me.btnStart.Caption = \"Press btnGo\"",
                "    btnStart.Enabled = False",
                "    btnGoText.Text = Controls(\"btnStart\").Name ' btnStart",
                "End Sub"), Code(form));
            Assert.Equal(string.Join("\r\n", "Sub Show()", "    UserForm1.btnStart.Caption = \"Go\"", "End Sub"), Code(module));
        }

        [Fact]
        public void With_no_control_selected_the_form_is_renamed_and_with_two_nothing_is()
        {
            Start();
            var form = FormWithButton();
            var module = Load("Module1.bas", "Sub Show()", "    UserForm1.Show", "    MsgBox \"Shows UserForm1\"", "End Sub");
            host.Vbe.ShowDesigner(form);
            var designer = form.DesignerStandIn;
            // With both controls selected the command shows a message instead of a prompt, and
            // nothing is renamed.
            designer.Select(designer.Controls.ToArray());
            var messages = new List<string>();
            CloseMessage("Rename Control", messages);
            Assert.True(Control("MSForms Control/Rename Control and Code").Click());
            Assert.Single(messages);
            Assert.Equal("btnGo", designer.Controls[0].Name);

            // With nothing selected the form itself is renamed; references in other modules are
            // updated, but the MsgBox string is not.
            designer.Select();
            TypeName("MainForm");
            Assert.True(Control("MSForms Control/Rename Control and Code").Click());

            AssertAllAnswered();
            Assert.Equal("MainForm", form.Name);
            Assert.Equal(string.Join("\r\n", "Sub Show()", "    MainForm.Show", "    MsgBox \"Shows UserForm1\"", "End Sub"), Code(module));
        }

        [Fact]
        public void Renaming_an_activex_control_on_a_sheet_renames_its_code_unless_the_project_is_locked()
        {
            Start(inExcel: true);
            StandInWorkbook book = host.Excel.ActiveWorkbook;
            var sheet = book.Sheets[0];
            var control = sheet.AddOLEObject("CommandButton1", "Forms.CommandButton.1");
            var sheetModule = book.Project.Components.First(c => c.Name == "Sheet1");
            // The sheet module handles the button's Click event, so both the handler name and the
            // Me reference must follow the rename.
            sheetModule.CodeModuleStandIn.Text = "Private Sub CommandButton1_Click()\r\n    Me.CommandButton1.Caption = \"Done\"\r\nEnd Sub";
            var module = Load("Module1.bas", "Sub Reset()", "    Sheet1.CommandButton1.Caption = \"Go\"", "End Sub");
            host.Excel.Select(control);
            var messages = new List<string>();
            // Go_Button is refused with a message, and the prompt comes back for GoButton.
            TypeName("Go_Button");
            CloseMessage("Rename Control", messages);
            TypeName("GoButton");

            Assert.True(Control("ActiveX Control/Rename Control and Code").Click());

            AssertAllAnswered();
            Assert.Single(messages);
            Assert.Equal("GoButton", control.Name);
            Assert.Equal("Private Sub GoButton_Click()\r\n    Me.GoButton.Caption = \"Done\"\r\nEnd Sub", Code(sheetModule));
            Assert.Equal("Sub Reset()\r\n    Sheet1.GoButton.Caption = \"Go\"\r\nEnd Sub", Code(module));

            // With the project locked, the command shows a message and leaves the name unchanged.
            book.Project.Locked = true;
            CloseMessage("Rename Control", messages);
            Assert.True(Control("ActiveX Control/Rename Control and Code").Click());
            AssertAllAnswered();
            Assert.Equal(2, messages.Count);
            Assert.Equal("GoButton", control.Name);

            // The button is fetched before Unload so its Deleted flag can still be checked after
            // the host is gone.
            var button = Control("ActiveX Control/Rename Control and Code");
            host.Unload();
            host = null;
            Assert.True(button.Deleted);
        }

        [Fact]
        public void With_renaming_turned_off_excel_gets_no_rename_button_and_unloads()
        {
            // With RenameControl off, Excel gets no rename button, and unloading still raises no
            // exception.
            SetOption("RenameControl", "N");
            Start(inExcel: true);
            Assert.Null(Control("ActiveX Control/Rename Control and Code"));

            Assert.Null(Record.Exception(() => host.Unload()));
            host = null;
        }
    }
}
