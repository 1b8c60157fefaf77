/*
 * Tests recording macro lines into a code module at a marker comment, driven from the VBE menu and
 * from an Excel ribbon button with the host started inExcel. The marker is a fixed comment line.
 * The ribbon button is enabled only while a marker exists, and clicking it toggles between
 * recording and stopping, which is shown in its label.
 */
using System;
using VBEHost;
using Xunit;

namespace VBETools.Tests
{
    public class RecAtMarkTests : HostTest
    {
        private const string Mark = "'[VBETools Recording Marker]";

        private RibbonButtonState Button => host.Ribbon["btnRecAtMark"];

        [Fact]
        public void Recorded_lines_land_above_the_marker_and_the_recording_workbook_closes()
        {
            Start(inExcel: true);
            var module = Load("Module1.bas", "Sub Target()", "    Range(\"A1\").Value = 1", "End Sub");
            host.Vbe.ShowCodeWindow(module, 3);
            Assert.True(Control("Menu Bar/&VBE Tools/Set Recording Position").Click());
            Assert.True(Button.Enabled);

            Assert.True(host.ClickRibbon("btnRecAtMark"));
            Assert.Equal("Stop Recording", Button.Label);
            // The recorded lines go above the marker with the body's four-space indent, and
            // closing the recording workbook leaves only one workbook.
            host.Excel.RecordLine("Range(\"B2\").Select");
            host.Excel.RecordLine("ActiveCell.Value = 2");
            Assert.True(host.ClickRibbon("btnRecAtMark"));
            host.Wait(1200);

            Assert.Equal(string.Join("\r\n", "Sub Target()", "    Range(\"A1\").Value = 1",
                "    Range(\"B2\").Select", "    ActiveCell.Value = 2", Mark, "End Sub"), Code(module));
            Assert.Equal(1, ((dynamic)host.Excel.WorkbooksStandIn).Count);
            Assert.Equal("Record at Mark", Button.Label);
        }

        [Fact]
        public void The_button_needs_a_marker_and_removing_the_marker_keeps_the_code_it_trailed()
        {
            Start(inExcel: true);
            Assert.False(Button.Enabled);
            Assert.False(host.ClickRibbon("btnRecAtMark"));
            var module = Load("Module1.bas", "Sub Target()", "    x = 1 " + Mark, "End Sub");
            host.Vbe.ShowCodeWindow(module, 3);

            Assert.True(Control("Menu Bar/&VBE Tools/Set Recording Position").Click());
            Assert.Equal(string.Join("\r\n", "Sub Target()", "    x = 1 " + Mark, Mark, "End Sub"), Code(module));
            Assert.True(Control("Menu Bar/&VBE Tools/Remove Recording Position").Click());
            Assert.Equal(string.Join("\r\n", "Sub Target()", "    x = 1 ", "End Sub"), Code(module));

            Assert.True(Control("Menu Bar/&VBE Tools/Set Recording Position").Click());
            Assert.True(Button.Enabled);
            ((dynamic)host.Excel.ActiveWorkbook).Close(false, Type.Missing, Type.Missing);
            Assert.DoesNotContain(Mark, Code(module));
            Assert.False(Button.Enabled);
        }
    }
}
