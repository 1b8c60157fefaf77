/*
 * Times VBA procedures at run time, and edits VBA source through the VBE object model to insert or
 * strip the timing calls. At run time, VBA code calls PerfTestStartMonitoring, then paired
 * PerfTestProcStart/PerfTestProcEnd calls, then PerfTestStopMonitoring. All of these share ptData:
 * its Monitors list acts as a stack of stopwatches, and its Results dictionary gathers exclusive
 * time per procedure id. At design time, AddCalls walks the selected module or the whole project
 * and uses AddRemCode and CheckAndInsert to put calls at each procedure's start, exits and end;
 * RemoveCalls with RemoveCode strips them again. COM objects taken from the VBE are released with
 * Marshal.ReleaseComObject in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Vbe.Interop;
using System.Reflection;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace VBETools
{
    /// <summary>
    /// Exposed to COM under the ProgId shown, with no generated class interface, so VBA reaches the
    /// members through IPerfTest. Each instance keeps its own timing state in ptData.
    /// </summary>
    [ComVisible(true),
    ProgId("VBETools.PerfTestSingle"),
    Guid("D78CE2C0-ED8B-424C-A05F-1859D263654C"),
    ClassInterface(ClassInterfaceType.None),
    ComSourceInterfaces(typeof(IPerfTestEvents)),
    Description("VBE Tools Performance Tester SingleUse")]
    public class PerfTestSingle : IPerfTest
    {

        public int PerfTestErr { get; set; }

        public string PerfTestErrDescn { get; set; } = "";

        /// <summary>
        /// Path of the last file written by PerfTestStopMonitoring when file output is chosen,
        /// including a generated default name.
        /// </summary>
        public string PerfTestResultFile { get; set; } = "";

        /// <summary>
        /// Timing state for one monitoring session. PerfTestStartMonitoring replaces its
        /// collections, and the Proc calls read and update them.
        /// </summary>
        internal PerfTestData ptData = new PerfTestData();

        /// <summary>
        /// Tab-separated column header that PerfTestStopMonitoring puts above the result lines for
        /// clipboard and file output.
        /// </summary>
        public string PerfTestResultHeader { get { return "Seq\tProcedure Id\tCount\tTotal (ms)\tAvg (ms)\tMax (ms)"; } }

        public PerfTestResult[] PerfTestResults()
        {
            // Results come back in the dictionary's enumeration order; the Sequence on each result
            // records when its id was first seen.
            return ptData.Results.Values.ToArray();
        }

        public void PerfTestStartMonitoring(bool AggregateByCallStack = false)
        {
            // Starting resets every collection, so results from an earlier session are dropped
            // rather than merged.
            ptData.Monitoring = true;
            ptData.ByCallStack = AggregateByCallStack;
            ptData.Monitors = new List<ProcMonitor>();
            ptData.Results = new Dictionary<string, PerfTestResult>();
            ptData.CallStack = new List<string>();
            // The base entry sits at index 0 and has no Results entry. RemoveRange in
            // PerfTestProcEnd only removes entries above the matched one, so this entry stays
            // until the next start.
            ptData.Monitors.Add(new ProcMonitor("Overall.."));
        }

        public void PerfTestProcStart(string ProcId)
        {

            // Calls made while not monitoring return at once, so instrumented code can run without
            // a session.
            if (!ptData.Monitoring) return;

            // update call stack when aggregating by call stack
            if (ptData.ByCallStack)
            {
                // The raw name is pushed before the key is built, so on a first visit it is the
                // last element of the path.
                ptData.CallStack.Add(ProcId);
                // The key becomes the path of names up to the first occurrence of this name. For
                // example, stack [Main, Calc] gives "Main/Calc", while a recursive stack [A, B, A]
                // gives "A", because IndexOf finds the first A.
                ProcId = String.Join("/", ptData.CallStack.GetRange(0, ptData.CallStack.IndexOf(ProcId) + 1));
            }

            // The monitor starts its stopwatch in its constructor, so timing for this call begins
            // here; Monitors works as a stack of open and just-finished calls.
            ptData.Monitors.Add(new ProcMonitor(ProcId));

            // Results holds one entry per id, so repeated or recursive calls add to the same
            // totals.
            if (!ptData.Results.ContainsKey(ProcId))
            {
                // Sequence is computed before Add, so the first id gets 1, the next 2, and so on.
                ptData.Results.Add(ProcId, new PerfTestResult
                {
                    ProcId = ProcId,
                    Count = 0,
                    Sequence = ptData.Results.Count + 1
                });
            }
        }

        public void PerfTestProcEnd(string ProcId)
        {

            if (!ptData.Monitoring) return;

            // Sums the milliseconds of finished callees found above this procedure's monitor;
            // subtracting them makes the totals exclusive time.
            double dubExcl = 0;
            ProcMonitor monitor = null;

            // update call stack when aggregating by call stack
            if (ptData.ByCallStack)
            {
                // The key is rebuilt as in PerfTestProcStart, before popping, so it matches the
                // start key. If ProcId is not on the stack, IndexOf gives -1, GetRange(0, 0) is
                // empty and the key is the empty string.
                string fqn = String.Join("/", ptData.CallStack.GetRange(0, ptData.CallStack.IndexOf(ProcId) + 1));
                // Only the top is popped, and only when it is this name; an end that does not
                // match the top leaves the stack as it is.
                if ((ptData.CallStack.Count > 0)
                    && ptData.CallStack[ptData.CallStack.Count - 1].Equals(ProcId))
                {
                    ptData.CallStack.RemoveAt(ptData.CallStack.Count - 1);
                }
                ProcId = fqn;
            };

            int i;
            // The search runs from the newest monitor down, so the innermost open call with this
            // id is matched, as happens with recursion when call-stack keys are not used.
            for (i = ptData.Monitors.Count - 1; i >= 0; i--)
            {
                monitor = ptData.Monitors[i];
                if (monitor.ProcId.Equals(ProcId))
                {
                    break;
                }
                else if (!monitor.Watch.IsRunning)
                {
                    // Stopped monitors above the match are callees that already ended, and their
                    // inclusive time is subtracted. A callee still running, whose end never
                    // arrived, is not subtracted, so its time stays in this procedure.
                    dubExcl += ((double)monitor.Watch.ElapsedTicks) / Stopwatch.Frequency * 1000;
                }

            }
            // i is -1 only when no monitor has this id; in that case nothing is recorded.
            if (i > -1)
            {
                monitor.Watch.Stop();
                // Ticks become milliseconds via Stopwatch.Frequency. With a Frequency of
                // 10,000,000, 100,000 ticks is 10 ms; if finished callees took 3 ms and 4 ms, this
                // procedure is credited with 3 ms.
                double dubTime = (double)monitor.Watch.ElapsedTicks / Stopwatch.Frequency * 1000 - dubExcl;

                // clear out stop watches further down the list of monitors
                if (i != ptData.Monitors.Count - 1)
                {
                    // Callee monitors are discarded once they have been excluded. This monitor
                    // stays, stopped, so its caller can subtract its inclusive time later; for
                    // example, ending P in [Overall, P, C1, C2] leaves [Overall, P].
                    ptData.Monitors.RemoveRange(i + 1, ptData.Monitors.Count - i - 1);
                }

                // The entry was added by PerfTestProcStart, so this lookup relies on start and end
                // receiving the same id.
                PerfTestResult procRes = ptData.Results[ProcId];

                procRes.TotalMilliseconds += dubTime;
                procRes.Count += 1;
                if (procRes.MaxMilliseconds < dubTime)
                {
                    procRes.MaxMilliseconds = dubTime;
                }

            }

        }

        public void PerfTestStopMonitoring(
            PerfTestOutput OutputLocation = PerfTestOutput.ResultWindow, string FileName = "")
        {

            // Proc calls are ignored from here on, but ptData keeps the results for
            // PerfTestResults.
            ptData.Monitoring = false;
            // String.Join uses each result's ToString for its line and separates the lines with
            // CRLF.
            string results = PerfTestResultHeader + "\r\n" + String.Join("\r\n", ptData.Results.Values);

            // OutputLocation is a set of flags, so several destinations can be chosen at once; the
            // window is used only if Globals.perfTestResultWindow exists.
            if ((Globals.perfTestResultWindow != null) && ((OutputLocation & PerfTestOutput.ResultWindow) > 0))
            {
                Globals.perfTestResultWindow.ShowResults(ptData.Results.Values.ToList());
            }
            if ((OutputLocation & PerfTestOutput.Clipboard) > 0)
            {
                Clipboard.Clear();
                Clipboard.SetText(results);
            }
            if ((OutputLocation & PerfTestOutput.File) > 0)
            {
                if (String.IsNullOrWhiteSpace(FileName))
                {
                    // The default name is built from the temp folder, a PerfTest subfolder, the
                    // first enumerated result id, and the local time in the sortable "s" format
                    // with T changed to an underscore and colons changed to dots, since colons are
                    // not allowed in Windows file names. This needs at least one result.
                    FileName = Path.GetTempPath()
                        + "PerfTest\\" + ptData.Results.ElementAt(0).Key + "_"
                        + DateTime.Now.ToString("s").Replace("T", "_").Replace(":", ".") + ".txt";
                };
                PerfTestResultFile = FileName;
                // The folder is created if it is missing; CreateDirectory does nothing when it
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                File.WriteAllText(FileName, results);
            }
        }

        /// <summary>
        /// Design-time entry point. After the options dialog, it walks the selected component, or
        /// every component in Project scope, and inserts start/end calls into each chosen procedure
        /// and start/stop monitoring calls into the chosen start procedure. Exceptions are
        /// swallowed, so a failure leaves the edits made so far in place.
        /// </summary>
        internal static void AddCalls()
        {

            FPerfTestOptions formPerfTestOptions = new FPerfTestOptions();
            formPerfTestOptions.Init();
            // Cancel leaves the code untouched.
            if (formPerfTestOptions.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }

            CodePane codePane = null;
            VBComponent activeVBC = null;
            VBComponents vbcs = null;

            CodeModule codeModule = null;
            CodeModule tmpCM = null;

            VBProject activeProject = null;
            VBComponent vbcTmp = null;
            References refColl = null;
            Reference refTmp = null;

            try
            {

                codePane = Globals.vbe.ActiveCodePane;
                activeVBC = Globals.vbe.SelectedVBComponent;
                codeModule = activeVBC.CodeModule;
                string procToStripFrom = "";
                vbext_ProcKind vbk = vbext_ProcKind.vbext_pk_Proc;
                if (formPerfTestOptions.Scope == FPerfTestOptions.AddCallsScope.Procedure)
                {
                    // In Procedure scope, only the procedure containing the first selected line is
                    // instrumented. Its kind is kept because a property's Get, Let and Set share
                    // one name.
                    codePane.GetSelection(out int lStartLine, out int lc, out int lEndLine, out int lc2);
                    procToStripFrom = codeModule.get_ProcOfLine(lStartLine, out vbk);
                }

                // create reference text string
                string strPerfRef = "";
                // There are three prefix cases: the variable name when a reference and a variable
                // are used, the add-in object path when no reference is added, and an empty
                // prefix, giving unqualified calls, when a reference is added without a variable.
                if (formPerfTestOptions.AddRefs && formPerfTestOptions.UseVar)
                {
                    // create instance instead of using Globals.ptCalls for easier use with VBA
                    strPerfRef = formPerfTestOptions.VarName + ".";
                }
                else if (!formPerfTestOptions.AddRefs)
                {
                    // can't use Global.ptCalls from VBA because it won't see it; therefore using type library
                    strPerfRef = "Application.VBE.Addins(\"VBETools.ConnectVBA\").Object.";
                }

                activeProject = Globals.vbe.ActiveVBProject;
                vbcs = activeProject.VBComponents;

                // VBE collections are 1-based.
                for (int i = 1; i <= vbcs.Count; i++)
                {
                    // Each component has its own try, so a failure skips only that component, and
                    // finally releases its COM objects before the next Item call.
                    try
                    {
                        vbcTmp = vbcs.Item(i);
                        if (HasCodeModule(vbcTmp))
                        {
                            if ((vbcTmp == activeVBC) || (formPerfTestOptions.Scope == FPerfTestOptions.AddCallsScope.Project))
                            {
                                tmpCM = vbcTmp.CodeModule;
                                // Procedures start after the declaration section; the loop steps
                                // from one procedure's first line to the next.
                                int codeStart = tmpCM.CountOfDeclarationLines + 1;
                                // find all coded proc lines
                                while (codeStart <= tmpCM.CountOfLines)
                                {
                                    // get each Proc Name and Kind
                                    string sProc = tmpCM.get_ProcOfLine(codeStart, out vbext_ProcKind kind);
                                    // Add Property "nicknames" 
                                    string type = "";
                                    // A kind suffix gives a property's Get, Let and Set procedures
                                    // distinct ids; Sub and Function get no suffix.
                                    switch (kind)
                                    {
                                        case vbext_ProcKind.vbext_pk_Get:
                                            type = "_Get";
                                            break;
                                        case vbext_ProcKind.vbext_pk_Let:
                                            type = "_Let";
                                            break;
                                        case vbext_ProcKind.vbext_pk_Set:
                                            type = "_Set";
                                            break;
                                    }
                                    string procName = sProc + type;
                                    if (sProc != null)
                                    {

                                        // The three id forms are picked by IdentifyBy. For a
                                        // Property Get Total in Module1 of VBAProject they are
                                        // "Total_Get", "Module1.Total_Get" and
                                        // "VBAProject.Module1.Total_Get".
                                        string[] sProcIds = { sProc + type, vbcTmp.Name + "." + sProc + type, activeProject.Name + "." + vbcTmp.Name + "." + sProc + type };
                                        // Start/end calls go into every procedure of the scanned
                                        // components, except in Procedure scope, where only the
                                        // selected procedure of the matching kind gets them.
                                        string sProcID = sProcIds[(int)formPerfTestOptions.IdentifyBy];

                                        // see if the specified "strip from" procedure matches the one from the code block
                                        if (formPerfTestOptions.AddProcStartEnd
                                            && ((formPerfTestOptions.Scope != FPerfTestOptions.AddCallsScope.Procedure)
                                            || (sProc.Equals(procToStripFrom) && (kind == vbk))))
                                        {
                                            // get the procedure length
                                            int codeEnd = codeStart + tmpCM.get_ProcCountLines(sProc, kind) - 1;
                                            // strip out the code within this procedure
                                            AddRemCode(vbcTmp, sProc, kind, codeStart, codeEnd, true
                                                , sProcID, strPerfRef, false, false, "");

                                        }
                                        // Both blocks can apply to the start procedure. Each start
                                        // insertion goes directly under the header, so
                                        // StartMonitoring, added second, sits above
                                        // PerfTestProcStart, and StopMonitoring lands below
                                        // PerfTestProcEnd. Monitoring is then on for the start
                                        // procedure's own timing calls. StartProc is compared as
                                        // the module name, a dot, and the name with its kind
                                        // suffix.
                                        if (formPerfTestOptions.AddStartStopMonitoring
                                            && formPerfTestOptions.StartProc.Equals(vbcTmp.Name + "." + procName))
                                        {
                                            // get the procedure length
                                            int codeEnd = codeStart + tmpCM.get_ProcCountLines(sProc, kind) - 1;
                                            // strip out the code within this procedure
                                            AddRemCode(vbcTmp, sProc, kind, codeStart, codeEnd, true
                                                , sProcID, strPerfRef, true, formPerfTestOptions.CallStack, formPerfTestOptions.OutputOptions());
                                        }
                                    }
                                    // The line count is read after AddRemCode has edited the
                                    // procedure, so the step covers inserted lines and lands on
                                    // the next procedure.
                                    codeStart += tmpCM.get_ProcCountLines(sProc, kind);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Released in finally so references from this component are dropped before
                        // the next iteration.
                        if (tmpCM != null)
                        {
                            Marshal.ReleaseComObject(tmpCM);
                            tmpCM = null;
                        }
                        if (vbcTmp != null)
                        {
                            Marshal.ReleaseComObject(vbcTmp);
                            vbcTmp = null;
                        }
                    }
                };

                // Adds a reference to this assembly's type library when it is missing. The GUID is
                // upper-cased and wrapped in braces for comparison with Reference.Guid.
                if (formPerfTestOptions.AddRefs)
                {
                    // add reference to project
                    string guid = "{" + Assembly.GetExecutingAssembly().GetCustomAttribute<GuidAttribute>().Value.ToUpper() + "}";

                    // Stays true unless an existing reference has the same GUID, so a second run
                    // adds no duplicate reference.
                    bool boolAdd = true;

                    try
                    {
                        refColl = activeProject.References;
                        for (int iRef = 1; iRef <= refColl.Count; iRef++)
                        {
                            try
                            {
                                refTmp = refColl.Item(iRef);
                                if (refTmp.Guid.Equals(guid))
                                {
                                    boolAdd = false;
                                    break;
                                }
                            }
                            catch
                            {
                            }
                            finally
                            {
                                if (refTmp != null)
                                {
                                    Marshal.ReleaseComObject(refTmp);
                                    refTmp = null;
                                }
                            }
                        };

                        if (boolAdd) refColl.AddFromGuid(guid, 0, 0);

                        if (formPerfTestOptions.UseVar)
                        {

                            // add line "Dim PTCalls As New PerfTestCalls" to selected Mod
                            vbcs = activeProject.VBComponents;
                            // Item by name selects the module chosen in the dialog for the
                            // declaration.
                            vbcTmp = vbcs.Item(formPerfTestOptions.DimModule);
                            tmpCM = vbcTmp.CodeModule;

                            bool boolDim = true;
                            // Only declaration lines are checked, by exact text, so an existing
                            // Dim with different spacing is not recognised.
                            for (int i = 1; i <= tmpCM.CountOfDeclarationLines; i++)
                            {
                                if (tmpCM[i, 1].Equals("Dim " + formPerfTestOptions.VarName + " As New VBETools." + formPerfTestOptions.VarType))
                                {
                                    boolDim = false;
                                    break;
                                }
                            };

                            if (boolDim)
                            {
                                // Inserted just after the last declaration line; As New makes VBA
                                // create the object on first use.
                                tmpCM.InsertLines(
                                    tmpCM.CountOfDeclarationLines + 1
                                    , "Dim " + formPerfTestOptions.VarName + " As New VBETools." + formPerfTestOptions.VarType);
                            }

                        }

                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Each object is set to null after release, so the outer finally skips it.
                        if (tmpCM != null)
                        {
                            Marshal.ReleaseComObject(tmpCM);
                            tmpCM = null;
                        }
                        if (vbcTmp != null)
                        {
                            Marshal.ReleaseComObject(vbcTmp);
                            vbcTmp = null;
                        }
                        if (vbcs != null)
                        {
                            Marshal.ReleaseComObject(vbcs);
                            vbcs = null;
                        }
                        if (refTmp != null)
                        {
                            Marshal.ReleaseComObject(refTmp);
                            refTmp = null;
                        }
                        if (refColl != null)
                        {
                            Marshal.ReleaseComObject(refColl);
                            refColl = null;
                        }
                    }

                }

            }
            catch
            {

            }
            finally
            {

                if (refTmp != null)
                {
                    Marshal.ReleaseComObject(refTmp);
                    refTmp = null;
                }
                if (refColl != null)
                {
                    Marshal.ReleaseComObject(refColl);
                    refColl = null;
                }
                if (vbcTmp != null)
                {
                    Marshal.ReleaseComObject(vbcTmp);
                    vbcTmp = null;
                }
                if (activeProject != null)
                {
                    Marshal.ReleaseComObject(activeProject);
                    activeProject = null;
                }
                if (tmpCM != null)
                {
                    Marshal.ReleaseComObject(tmpCM);
                    tmpCM = null;
                }
                if (codeModule != null)
                {
                    Marshal.ReleaseComObject(codeModule);
                    codeModule = null;
                }
                if (vbcs != null)
                {
                    Marshal.ReleaseComObject(vbcs);
                    vbcs = null;
                }
                if (activeVBC != null)
                {
                    Marshal.ReleaseComObject(activeVBC);
                    activeVBC = null;
                }
                if (codePane != null)
                {
                    Marshal.ReleaseComObject(codePane);
                    codePane = null;
                }

            }

        }

        /// <summary>
        /// Works on lines lStart to lEnd of one procedure. Pass 1 strips existing calls of the
        /// chosen pair, so a rerun does not duplicate them. Pass 2, when bDoAdd is set, inserts the
        /// start call after the signature and an end call before each Exit and End. lEnd moves with
        /// every deleted or inserted line, so the scan still stops at the procedure's last line.
        /// </summary>
        private static void AddRemCode(VBComponent oVBC, string sProc, vbext_ProcKind lProcKind
            , int lStart, int lEnd, bool bDoAdd, string sProcID, string root, bool StartStopMon, bool byCallStack, string outputFlags)
        {

            CodeModule oCM = null;

            try
            {
                oCM = oVBC.CodeModule;

                // pass 1 - remove all Call lines
                string[] sCalls;
                // StartStopMon selects which pair is stripped and inserted, so adding one pair
                // leaves the other in place.
                if (StartStopMon)
                {
                    sCalls = new string[] { "PerfTestStartMonitoring", "PerfTestStopMonitoring" };
                }
                else
                {
                    sCalls = new string[] { "PerfTestProcStart", "PerfTestProcEnd" };
                };

                // In pass 1, "PTCalls.PerfTestProcEnd "Foo": Exit Sub" becomes "Exit Sub", and a
                // line that held only a call becomes blank and is deleted.
                int iLine = lStart;
                do
                {

                    // allow for multiple calls on one line (e.g. .. PTCalls.ProcStart sProcID: Do stuff...
                    string sLine = oCM[iLine, 1];
                    foreach (string thisCall in sCalls)
                    {
                        if (sLine.Contains(thisCall))
                        {
                            // remove the PerfTestXXXXX call
                            int iPos = sLine.IndexOf(thisCall);
                            // charPos ends at the first comment mark or statement separator after
                            // the call, skipping quoted arguments, or at the end of the line.
                            int charPos = 0;
                            if (iPos > -1)
                            {
                                charPos = iPos + thisCall.Length;
                                // skip past any parameters to find 
                                for (; charPos < sLine.Length; charPos++)
                                {
                                    if (sLine.Substring(charPos, 1).Equals("\""))
                                    {
                                        // Jumps to the closing quote, so a ' or : inside a string
                                        // argument does not end the call.
                                        charPos = sLine.IndexOf("\"", charPos + 1);
                                    }
                                    else if (sLine.Substring(charPos, 1).Equals("'")
                                        || sLine.Substring(charPos, 1).Equals(":"))
                                    {
                                        break;
                                    }
                                }
                            }
                            // assign a slightly improved rule set for removing the reference to PTCalls
                            if (charPos < sLine.Length - 2
                                && sLine.Substring(charPos, 2).Equals(": "))
                            {
                                // A following ": " separator is removed as well, so the rest of
                                // the line starts with the next statement.
                                charPos += 2;
                            }
                            // Removal starts just after the last space before the call, which
                            // drops a prefix such as a variable name and dot. iPos is 1-based
                            // here, hence +2 and later -1; with no space before the call, removal
                            // starts at the first character.
                            iPos = sLine.Substring(0, iPos).Contains(" ")
                                ? sLine.Substring(0, iPos).LastIndexOf(" ") + 2 : 1;
                            sLine = sLine.Substring(0, iPos - 1) + sLine.Substring(charPos);
                            // remove the line if nothing is left
                            if (sLine.Trim().Equals(""))
                            {
                                // After a delete, iLine and lEnd step back one, so the next line,
                                // now at this index, is not skipped and the range still ends at
                                // the procedure's last line.
                                oCM.DeleteLines(iLine, 1);
                                iLine--;
                                lEnd--;
                            }
                            else
                            {
                                oCM.ReplaceLine(iLine, sLine);
                            }
                        }
                    }
                    iLine++;
                } while (iLine <= lEnd);

                // Pass 2 restarts at lStart because pass 1 may have shifted lines.
                if (bDoAdd)
                {
                    // pass 2 - add the call to the beginning and end of the proc
                    iLine = lStart;
                    do
                    {
                        // Lines are trimmed so indentation does not affect the StartsWith and
                        // IndexOf tests; blank and comment lines are skipped.
                        String sLine = oCM[iLine, 1].Trim();
                        if (!sLine.Equals("") &&
                            !sLine.StartsWith("'") && !sLine.StartsWith("Rem "))
                        {
                            // The first code line in the range is the signature, at or before
                            // ProcBodyLine, which means the start call has not yet been inserted.
                            int iCodePos = oCM.get_ProcBodyLine(sProc, lProcKind);
                            if (iLine <= iCodePos)
                            {
                                // get the last line of preamble
                                while (oCM[iCodePos, 1].EndsWith(" _")) iCodePos++;
                                // check that there is actually something to add in here
                                bool boolAdd = true;
                                // Continuation lines ending in " _" are followed to the last line
                                // of the header, so the call goes after the whole signature. A
                                // one-line procedure whose header line contains its End gets
                                // nothing inserted.
                                sLine = oCM[iCodePos, 1];
                                string[] checkEnds = { "End Sub", "End Function", "End Property" };
                                foreach (string checkEnd in checkEnds)
                                {
                                    if (sLine.Contains(checkEnd))
                                    {
                                        boolAdd = false;
                                        break;
                                    }
                                }
                                if (boolAdd)
                                {
                                    // add the call to start of proc
                                    if (StartStopMon)
                                    {
                                        oCM.InsertLines(iCodePos + 1,
                                        root + "PerfTestStartMonitoring"
                                        + (byCallStack ? " True" : ""));
                                    }
                                    else
                                    {
                                        oCM.InsertLines(iCodePos + 1,
                                        root + "PerfTestProcStart \"" + sProcID + "\"");
                                    };
                                    // The loop's increment then moves past the inserted line, to
                                    // the first line of the body.
                                    iLine = iCodePos + 1; // start searching for exits after the inserted line
                                    // lEnd grows by one for each inserted line, so the procedure's
                                    // end stays in range.
                                    lEnd++;
                                }
                            }
                            else // the start of proc is inserted so now check exits and ends
                            {
                                // check exits
                                string[] sExits = { "Exit Sub", "Exit Function", "Exit Property" };
                                bool bDone = false;
                                foreach (string thisExit in sExits)
                                {
                                    // IndexOf also finds the keyword inside strings or comments;
                                    // CheckAndInsert rescans the line with strings and comments in
                                    // mind and changes nothing in that case.
                                    if (sLine.IndexOf(thisExit) > -1)
                                    {
                                        CheckAndInsert(oCM, iLine, sLine, sProcID, thisExit,
                                            root, StartStopMon, outputFlags);
                                        bDone = true;
                                        break;
                                    }
                                }

                                // if not an exit check ends
                                if (!bDone)
                                {
                                    string[] sEnds = { "End Sub", "End Function", "End Property" };
                                    foreach (string thisEnd in sEnds)
                                    {
                                        int i = sLine.IndexOf(thisEnd);
                                        // End at the start of a trimmed line is the procedure's
                                        // own end statement. The end call goes on a new line above
                                        // it, and iLine++ keeps iLine on the End line so the
                                        // loop's increment moves past it.
                                        if (i == 0)
                                        {
                                            // add the call to end of proc
                                            if (StartStopMon)
                                            {
                                                oCM.InsertLines(iLine,
                                                root + "PerfTestStopMonitoring " + outputFlags
                                                + ", \"\"");
                                            }
                                            else
                                            {
                                                oCM.InsertLines(iLine,
                                                root + "PerfTestProcEnd \"" + sProcID + "\"");
                                            };
                                            iLine++;
                                            lEnd++;
                                            break;
                                        }
                                        else if (i > 0)
                                        {
                                            // End appears later in the line, for example after a
                                            // colon or in a single-line If, so the call is put in
                                            // front of it on the same line.
                                            CheckAndInsert(oCM, iLine, sLine, sProcID, thisEnd,
                                                root, StartStopMon, outputFlags);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        iLine++;
                    } while (iLine <= lEnd);
                }
            }
            catch
            {
            }
            finally
            {
                if (oCM != null) Marshal.ReleaseComObject(oCM);
            }

        }

        /// <summary>
        /// Finds the first sEnd outside strings and before any comment, and puts the end call plus
        /// a colon right before it on the same line. For example, "If x Then Exit Sub" becomes "If
        /// x Then PTCalls.PerfTestProcEnd "Foo":Exit Sub". If every match lies inside a string or
        /// comment, the line is left unchanged.
        /// </summary>
        private static void CheckAndInsert(CodeModule oCM, int lLine, string sLine,
            string sProcID, string sEnd, string root, bool StartStopMon, string outputFlags)
        {
            for (int i = 0; i < sLine.Length; i++)
            {
                if (sLine.Substring(i, 1).Equals("\""))
                {
                    // Doubled quotes still parse. For "a""b", the jump from index 0 lands on the
                    // first quote of the pair at 2; the quote at 3 opens a new string, and the
                    // next jump lands on the real closing quote at 5.
                    i = sLine.IndexOf("\"", i + 1);
                }
                else if (sLine.Substring(i, 1).Equals("'") || string.CompareOrdinal(sLine, i, "Rem ", 0, 4) == 0)
                {
                    // A ' or Rem starts a comment, so nothing after it is considered.
                    break;
                }
                else if (string.CompareOrdinal(sLine, i, sEnd, 0, sEnd.Length) == 0)
                {
                    // add the call to end of proc
                    if (StartStopMon)
                    {
                        sLine = sLine.Substring(0, i) + root
                            + "PerfTestStopMonitoring " + outputFlags + ", \"\":" + sLine.Substring(i);
                    }
                    else
                    {
                        sLine = sLine.Substring(0, i) + root + "PerfTestProcEnd \""
                            + sProcID + "\":" + sLine.Substring(i);
                    };
                    oCM.ReplaceLine(lLine, sLine);
                    break;
                }
            }
        }

        /// <summary>
        /// Reports whether the component exposes a code module with a non-empty name; any exception
        /// while reading it counts as having no code module. The module object is released in
        /// finally on every path.
        /// </summary>
        private static bool HasCodeModule(VBComponent vbc)
        {

            CodeModule cm = null;
            try
            {
                cm = vbc.CodeModule;
                return !cm.Name.Equals("");
            }
            catch
            {
                return false;
            }
            finally
            {
                if (cm != null)
                {
                    Marshal.ReleaseComObject(cm);
                    cm = null;
                }
            }

        }

        /// <summary>
        /// Strips timing calls and the As New declarations, either from every component of the
        /// active project along with its reference to this assembly, or from the selected component
        /// only, leaving the reference. The project loop has no per-component catch, so an
        /// exception from one component goes to the outer catch and skips the rest, including
        /// removal of the reference.
        /// </summary>
        internal static void RemoveCalls(bool RemoveFromProject)
        {

            VBProject activeProject = null;
            VBComponents vbcs = null;
            VBComponent vbcTmp = null;
            CodeModule tmpCM = null;
            References refColl = null;
            Reference r = null;

            try
            {

                if (RemoveFromProject)
                {
                    activeProject = Globals.vbe.ActiveVBProject;
                    vbcs = activeProject.VBComponents;
                    for (int i = 1; i <= vbcs.Count; i++)
                    {
                        vbcTmp = vbcs.Item(i);
                        tmpCM = vbcTmp.CodeModule;
                        RemoveCode(tmpCM);
                        Marshal.ReleaseComObject(tmpCM);
                        tmpCM = null;
                        Marshal.ReleaseComObject(vbcTmp);
                        vbcTmp = null;
                    };

                    // remove any reference to PerfTestCalls
                    string guid = "{" + Assembly.GetExecutingAssembly().GetCustomAttribute<GuidAttribute>().Value.ToUpper() + "}";
                    try
                    {
                        refColl = activeProject.References;
                        for (int i = 1; i <= refColl.Count; i++)
                        {
                            try
                            {
                                r = refColl.Item(i);
                                // Only the first reference with this assembly's GUID is removed,
                                // then the loop stops.
                                if (r.Guid.Equals(guid))
                                {
                                    refColl.Remove(r);
                                    break;
                                }
                            }
                            catch
                            {
                            }
                            finally
                            {
                                if (r != null)
                                {
                                    Marshal.ReleaseComObject(r);
                                    r = null;
                                }
                            }
                        };
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (r != null)
                        {
                            Marshal.ReleaseComObject(r);
                            r = null;
                        }
                        if (refColl != null)
                        {
                            Marshal.ReleaseComObject(refColl);
                            refColl = null;
                        }
                    }

                }
                else
                {
                    vbcTmp = Globals.vbe.SelectedVBComponent;
                    tmpCM = vbcTmp.CodeModule;
                    RemoveCode(tmpCM);
                    Marshal.ReleaseComObject(tmpCM);
                    tmpCM = null;
                    Marshal.ReleaseComObject(vbcTmp);
                    vbcTmp = null;
                }

            }
            catch
            {

            }
            finally
            {

                if (r != null)
                {
                    Marshal.ReleaseComObject(r);
                    r = null;
                }
                if (refColl != null)
                {
                    Marshal.ReleaseComObject(refColl);
                    refColl = null;
                }
                if (tmpCM != null)
                {
                    Marshal.ReleaseComObject(tmpCM);
                    tmpCM = null;
                }
                if (vbcTmp != null)
                {
                    Marshal.ReleaseComObject(vbcTmp);
                    vbcTmp = null;
                }
                if (vbcs != null)
                {
                    Marshal.ReleaseComObject(vbcs);
                    vbcs = null;
                }
                if (activeProject != null)
                {
                    Marshal.ReleaseComObject(activeProject);
                    activeProject = null;
                }

            }

        }

        /// <summary>
        /// Removes every call whose name starts with PerfTest from each line of the module, and
        /// deletes Dim ... As New lines for the two VBETools classes. After a call is removed, the
        /// same line is examined again, so several calls on one line go one at a time.
        /// </summary>
        private static void RemoveCode(CodeModule cm)
        {
            for (int iLine = 1; iLine <= cm.CountOfLines; iLine++)
            {
                string sLine = cm[iLine, 1];
                // remove declaration if it's PerfTestCalls - regex check is just for safety
                if (Regex.IsMatch(sLine, "Dim \\w* As New VBETools.PerfTestSingle|Dim \\w* As New VBETools.PerfTestGlobal"))
                {
                    // iLine-- keeps the loop on the index that now holds the following line.
                    cm.DeleteLines(iLine, 1);
                    iLine--;
                }
                else if (sLine.Contains("PerfTest"))
                {
                    // remove each individual call
                    int lastSpace = 0;
                    // lastSpace is the last space before the call, and the cut runs from there to
                    // the ':' that ends the call's statement, or to the end of the line. For "
                    // PTCalls.PerfTestProcEnd "Foo":Exit Sub", the first three characters are
                    // kept, index 3 through the colon at 33 is dropped, and the result is "   Exit
                    // Sub".
                    int pos = 0;
                    bool gotCall = false;
                    for (; pos < sLine.Length; pos++)
                    {
                        if ((!gotCall) && sLine.Substring(pos, 1).Equals(" "))
                        {
                            lastSpace = pos;
                        }
                        else if (sLine.Substring(pos, 1).Equals("\""))
                        {
                            // get past a string
                            pos = sLine.IndexOf("\"", pos + 1);
                        }
                        else if (sLine.Substring(pos).StartsWith("PerfTest"))
                        {
                            gotCall = true;
                        }
                        // take note of others on the same line
                        else if (gotCall && sLine.Substring(pos, 1).Equals(":"))
                        {
                            break;
                        }
                    }
                    if (gotCall)
                    {
                        // assign a slightly improved rule set for removing the reference to PTCalls
                        sLine = sLine.Substring(0, lastSpace)
                            + (pos < sLine.Length ? sLine.Substring(pos + 1) : "");
                        // remove the line if nothing is left
                        if (sLine.Trim().Length > 0)
                        {
                            cm.ReplaceLine(iLine, sLine);
                        }
                        else
                        {
                            cm.DeleteLines(iLine, 1);
                        }
                        // Re-examines this line for another call; when none is found, gotCall
                        // stays false and the loop moves on.
                        iLine--;
                    }
                }
            }
        }

        /// <summary>
        /// Pairs an id with a stopwatch that starts in the constructor. PerfTestProcEnd stops it
        /// and later reads its elapsed ticks when its caller's exclusive time is worked out.
        /// </summary>
        internal class ProcMonitor
        {
            public string ProcId { get; set; }
            public Stopwatch Watch { get; set; }

            public ProcMonitor(string procName)
            {
                ProcId = procName;
                Watch = new Stopwatch();
                Watch.Start();
            }
        }

    }

}
