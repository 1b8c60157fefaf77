using System.Linq;
using VBEHost;
using Xunit;

namespace VBETools.Tests
{
    public class NudgerTests : HostTest
    {
        /// <summary>
        /// Modifier and virtual-key codes for PressHotKey; the asserts show Alt moves a control and
        /// Ctrl+Alt resizes it.
        /// </summary>
        private const uint Alt = 1, CtrlAlt = 3, Left = 37, Up = 38, Right = 39, Down = 40;

        private StandInUserForm OpenForm(params string[][] controls)
        {
            var form = LoadForm("UserForm1", controls.SelectMany(c => c).ToArray());
            host.Vbe.ShowDesigner(form);
            return form.DesignerStandIn;
        }

        [Fact]
        public void The_toolbar_moves_the_selected_control_or_drags_the_chosen_edge_by_one_pixel()
        {
            Start();
            var form = OpenForm(FormControl("CommandButton", "CommandButton1", 12, 24, 72, 24));
            var button = form.Find("CommandButton1");
            form.Select(button);
            host.Wait(1200);

            // In the default move mode, Right shifts Left from 12 to 12.75 and leaves Width at 72.
            Assert.True(Control("VBE Tools Control Nudger/Right").Click());
            Assert.Equal(12.75, button.Left);
            Assert.Equal(72, button.Width);

            Assert.True(Control("VBE Tools Control Nudger/Nudge:").Choose("Top/Left Edge"));
            // With the top/left edge chosen, Up takes Top from 24 to 23.25 and Height from 24 to
            // 24.75, so the bottom edge stays at 48.
            Assert.True(Control("VBE Tools Control Nudger/Up").Click());
            Assert.Equal(23.25, button.Top);
            Assert.Equal(24.75, button.Height);
        }

        [Fact]
        public void The_hot_keys_move_and_resize_the_selected_control_while_the_vbe_is_in_front()
        {
            Start();
            var form = OpenForm(FormControl("CommandButton", "CommandButton1", 12, 24, 72, 24));
            var button = form.Find("CommandButton1");
            form.Select(button);

            Assert.True(host.PressHotKey(Alt, Down));
            Assert.True(host.PressHotKey(CtrlAlt, Right));
            host.BringToFront(false);
            // This press still returns true but moves nothing. Top ends at 24.75 from the first
            // Alt+Down alone, and Left stays 12 because Ctrl+Alt+Right widened the button instead
            // of moving it.
            Assert.True(host.PressHotKey(Alt, Down));

            Assert.Equal(24.75, button.Top);
            Assert.Equal(72.75, button.Width);
            Assert.Equal(12, button.Left);
        }

        [Fact]
        public void Nudging_stops_at_the_form_edge_moves_a_frame_inner_selection_and_resizes_a_form_with_nothing_selected()
        {
            Start();
            var form = OpenForm(FormControl("Label", "Label1", 0, 0, 60, 12),
                FormControl("Frame", "Frame1", 12, 30, 120, 80, FormControl("TextBox", "TextBox1", 6, 6, 60, 18)));
            var label = form.Find("Label1");
            form.Select(label);
            // Label1 sits at 0,0, so the Left and Up nudges stop at the form edge.
            host.PressHotKey(Alt, Left);
            host.PressHotKey(Alt, Up);
            Assert.Equal(0, label.Left);
            Assert.Equal(0, label.Top);

            var frame = (StandInFrame)form.Find("Frame1");
            var textBox = form.Find("TextBox1");
            // Selecting TextBox1 inside the frame before selecting the frame makes Alt+Right move
            // the inner control from 6 to 6.75, while the frame keeps Left 12.
            frame.Select(textBox);
            form.Select(frame);
            host.PressHotKey(Alt, Right);
            Assert.Equal(6.75, textBox.Left);
            Assert.Equal(12, frame.Left);

            form.Select();
            host.Wait(1200);
            // With nothing selected, a move has no target and the click reports false; in
            // bottom/right edge mode the form itself widens to 240.75.
            Assert.False(Control("VBE Tools Control Nudger/Right").Click());
            Assert.True(Control("VBE Tools Control Nudger/Nudge:").Choose("Bottom/Right Edge"));
            Assert.True(Control("VBE Tools Control Nudger/Right").Click());
            Assert.Equal(240.75, form.Width);
        }
    }
}
