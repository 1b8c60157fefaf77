using System.Drawing;
using System.Windows.Forms;

namespace VBETools
{
    /// <summary>
    /// This class displays a simple dialog box asking for a single input, much like a simple
    /// VBA input box.
    /// </summary>
    internal static class InputBox
    {
        /// <summary>
        /// Sets up and shows the input dialog box.
        /// </summary>
        /// <param name="input">The name to display by default.</param>
        /// <returns>The entered name or "" if the dialog box was cancelled.</returns>
        public static string Show(string input)
        {
            // Form and control positions are all derived from this size; the Cancel button sits at
            // x = 200 - 80 = 120 and OK at 40.
            var formSize = new Size(200, 70);

            var form = new Form
            {
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                StartPosition = FormStartPosition.CenterParent,
                ClientSize = formSize,
                Text = "New Control Name",
            };

            var textBox = new TextBox
            {
                Size = new Size(formSize.Width - 10, 23),
                Location = new Point(5, 5),
                Text = input,
            };
            form.Controls.Add(textBox);

            var okButton = new Button
            {
                DialogResult = DialogResult.OK,
                Name = "okButton",
                Size = new Size(75, 23),
                Text = "&OK",
                Location = new Point(formSize.Width - 80 - 80, 39),
            };
            form.Controls.Add(okButton);

            var cancelButton = new Button
            {
                DialogResult = DialogResult.Cancel,
                Name = "cancelButton",
                Size = new Size(75, 23),
                Text = "&Cancel",
                Location = new Point(formSize.Width - 80, 39),
            };
            form.Controls.Add(cancelButton);

            form.AcceptButton = okButton;
            form.CancelButton = cancelButton;

            // The dialog result comes from the buttons' DialogResult, so Enter maps to OK and
            // Escape to Cancel via AcceptButton and CancelButton.
            using (form)
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    return textBox.Text;
                }
            }
            // An empty string means cancel, so a caller cannot tell that from an OK with a cleared
            // box.
            return "";
        }
    }
}
