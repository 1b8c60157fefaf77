/*
 * COM-visible performance tester that works like PerfTestSingle but takes its timing data from
 * Globals.ptData rather than keeping its own.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace VBETools
{
    /// <summary>
    /// VBETools Performance Test Class used for global instances.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IPerfTestEvents))]
    [ProgId("VBETools.PerfTestGlobal")]
    [Description("VBE Tools Performance Tester GlobalUse")]
    [Guid("B41791E5-553D-48DA-A900-7A90B7213B41")]
    public class PerfTestGlobal : PerfTestSingle
    {
        public PerfTestGlobal() : base()

        {
            // Runs after the base constructor, so this assignment replaces whatever ptData value
            // that constructor set.
            this.ptData = Globals.ptData;
        }
    }
}
