/*
 * COM-visible contracts for a performance tester. A caller starts monitoring, brackets each timed
 * procedure with start and end calls that share a ProcId, then stops monitoring and sends the
 * results to the chosen outputs. IPerfTestResult exposes per-ProcId aggregates such as count,
 * total, maximum and average. PerfTestOutput is a flags enum, so one stop call can write to
 * several destinations.
 */
using Microsoft.Vbe.Interop;
using Microsoft.Win32;
using System.IO;
using System.Runtime.InteropServices;

namespace VBETools
{
    [ComVisible(true)]
    [Guid("535C1109-97EE-4E9D-A338-B2D205C59786")]
    public interface IPerfTest
    {
        /// <summary>
        /// By default, timings are aggregated without regard to the call stack.
        /// </summary>
        void PerfTestStartMonitoring(bool AggregateByCallStack = false);
        /// <summary>
        /// Each start needs an end call with the same ProcId so the interval can be closed.
        /// </summary>
        void PerfTestProcStart(string ProcId);
        void PerfTestProcEnd(string ProcId);
        /// <summary>
        /// Without arguments, results go only to the result window.
        /// </summary>
        void PerfTestStopMonitoring(PerfTestOutput OutputLocation = PerfTestOutput.ResultWindow, string FileName = "");
        string PerfTestResultFile { get; }
        string PerfTestResultHeader { get; }

        /// <summary>
        /// Returned as an array, so COM clients receive a SAFEARRAY of result objects.
        /// </summary>
        PerfTestResult[] PerfTestResults();
    }

    [ComVisible(true)]
    [Guid("DE904F97-A4B1-4C93-8C97-E1935B1EC848")]

    public interface IPerfTestResult
    {
        int Sequence { get; }
        string ProcId { get; }
        int Count { get; }
        double TotalMilliseconds { get; }
        double MaxMilliseconds { get; }
        double AvgMilliseconds { get; }
        double TotalTime { get; }
        double MaxTime { get; }
        double AvgTime { get; }
        string AsString { get; }
    }

    /// <summary>
    /// The event interface of PerfTestSingle and PerfTestGlobal; they raise no events.
    /// </summary>
    [ComVisible(true)]
    [Guid("6F0C35B2-8E44-4C1A-9B1D-3A7E2C5D9F10")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPerfTestEvents
    {
    }

    /// <summary>
    /// The event interface of PerfTestResult; it raises no events.
    /// </summary>
    [ComVisible(true)]
    [Guid("B3E9A7D4-1C62-4F85-A0B8-5D4E6F7A8C21")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPerfTestResultEvents
    {
    }

    [ComVisible(true)]
    [Guid("CEF05387-581A-47D2-8996-09BDD3529691")]
    [System.ComponentModel.Description("Performance Tester output options")]
    [System.Flags]
    public enum PerfTestOutput
    {
        None = 0,
        /// <summary>
        /// Bits 1, 2 and 4 combine, so Clipboard | File = 5 selects both and None = 0 selects no
        /// output.
        /// </summary>
        Clipboard = 1 << 0,
        ResultWindow = 1 << 1,
        File = 1 << 2,
    }
}
