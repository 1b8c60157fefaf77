/*
 * Lets a macro be recorded at a chosen spot in a module. SetRecordPosition inserts a marker
 * comment at the active code pane's cursor and remembers that module and the workbook whose
 * project owns it. After a recording, MoveRecordedCode finds the recorded procedure by name,
 * copies its inner lines above the marker and closes the recording's workbook without saving.
 * CanRecordAtMark reports whether the marker is still present. RemoveRecordMarker strips the
 * marker, which also happens when the remembered workbook closes.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Vbe.Interop;
using static VBETools.Globals;

namespace VBETools
{
    class RecAtMark
    {
        /// <summary>
        /// Matching uses Contains, so the marker text can sit anywhere on a line.
        /// </summary>
        const string MARK = "'[VBETools Recording Marker]";
        /// <summary>
        /// Kept so that this workbook's BeforeClose event can clear the marker state.
        /// </summary>
        Workbook mWkb;
        CodeModule mToCM;
            
        internal IRibbonUI Ribbon { get; set; }

        public bool CanRecordAtMark
        {
            get
            {
                if (mToCM != null)
                {
                    try
                    {
                        return mToCM[1, mToCM.CountOfLines].Contains(MARK);
                    }
                    catch
                    {
                        // A failed read drops both wrappers and refreshes the ribbon, which
                        // disables the button.
                        Marshal.ReleaseComObject(mToCM);
                        mToCM = null;
                        if (mWkb != null) Marshal.ReleaseComObject(mWkb);
                        mWkb = null;
                        Ribbon.Invalidate();
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Puts the marker line at the active code pane's line, after removing an earlier marker,
        /// and keeps that module and the workbook whose project holds it.
        /// </summary>
        public void SetRecordPosition()
        {
            CodePane pane = null;
            VBComponent comp = null;
            VBComponents comps = null;
            VBProject proj = null;
            VBProject wkbProj = null;
            Workbooks wkbks = null;
            Workbook wkb = null;
            try
            {
                // Must run before mToCM is released, because it works on the previously remembered
                // module.
                RemoveRecordMarker();
                if (mWkb != null)
                {
                    // The handler is unhooked before release, so the old workbook stops calling
                    // back into this object.
                    mWkb.BeforeClose -= MWkb_BeforeClose;
                    Marshal.ReleaseComObject(mWkb);
                }
                mWkb = null;
                if (mToCM != null) Marshal.ReleaseComObject(mToCM);
                mToCM = null;

                pane = vbe.ActiveCodePane;
                if (pane == null) return;
                // Only the selection's start line is used. InsertLines puts the marker above that
                // line and pushes the cursor line down by one.
                pane.GetSelection(out int line, out _, out _, out _);
                mToCM = pane.CodeModule;
                mToCM.InsertLines(line, MARK);

                // Walks from the module up through its component and collection to the owning
                // project, which is then compared with each open workbook's project.
                comp = mToCM.Parent;
                comps = comp.Collection;
                proj = comps.Parent;
                wkbks = xl.Workbooks;
                // The loop stops at the first match. Non-matching workbooks are released at once;
                // the match is kept in mWkb with BeforeClose hooked.
                for (int i = 1; i <= wkbks.Count && mWkb == null; i++)
                {
                    wkb = wkbks[i];
                    wkbProj = wkb.HasVBProject ? wkb.VBProject : null;
                    if (wkbProj != null && wkbProj == proj)
                    {
                        mWkb = wkb;
                        mWkb.BeforeClose += MWkb_BeforeClose;
                    }
                    else
                    {
                        Marshal.ReleaseComObject(wkb);
                    }
                    wkb = null;
                    if (wkbProj != null) Marshal.ReleaseComObject(wkbProj);
                    wkbProj = null;
                }
            }
            catch (Exception e)
            {
                WriteLogEntry("Error " + e.Message);
            }
            finally
            {
                if (wkbProj != null) Marshal.ReleaseComObject(wkbProj);
                if (wkb != null) Marshal.ReleaseComObject(wkb);
                if (wkbks != null) Marshal.ReleaseComObject(wkbks);
                if (proj != null) Marshal.ReleaseComObject(proj);
                if (comps != null) Marshal.ReleaseComObject(comps);
                if (comp != null) Marshal.ReleaseComObject(comp);
                if (pane != null) Marshal.ReleaseComObject(pane);
            }
            // Ribbon is still null here if RibbonLoaded has not run yet.
            Ribbon?.Invalidate();
        }

        public void RemoveRecordMarker()
        {
            if (CanRecordAtMark)
            {
                for (int i = 1; i <= mToCM.CountOfLines; i++)
                {
                    // mToCM[i, 1] is the single line i.
                    if (mToCM[i, 1].Contains(MARK))
                    {
                        string line = mToCM[i, 1].Replace(MARK, "");
                        // Code that shares a line with the marker is kept by replacing the line; a
                        // line holding only the marker is deleted.
                        if (line.Trim().Length > 0)
                            mToCM.ReplaceLine(i, line);
                        else
                        {
                            mToCM.DeleteLines(i);
                            i--;
                        }
                    }
                }
            }
        }
        
        //Wkb.BeforeClose
        void MWkb_BeforeClose(ref bool Cancel)
        {
            // Cancel is left unchanged. The marker is cleared before the workbook closes, and both
            // wrappers are dropped.
            RemoveRecordMarker();
            if (mToCM != null) Marshal.ReleaseComObject(mToCM);
            mToCM = null;
            if (mWkb != null) Marshal.ReleaseComObject(mWkb);
            mWkb = null;
            Ribbon.Invalidate();
        }

        public void MoveRecordedCode(string macroName)
        {
            Workbooks wkbks = null;
            Workbook wkb = null;
            VBProject VBProj = null;
            VBComponents oMods = null;
            VBComponent oMod = null;
            CodeModule oRec = null;
            if (mToCM != null)
            {
                try
                {
                    wkbks = xl.Workbooks;
                    // Searches workbooks from the highest index down and skips protected projects.
                    for (int i = wkbks.Count; i >= 1; i--)
                    {
                        // Each wrapper is released before its variable is reused for the next
                        // item. The finally block releases whatever is still held.
                        if (wkb != null) Marshal.ReleaseComObject(wkb);
                        wkb = wkbks[i];
                        if (wkb.HasVBProject)
                        {
                            if (VBProj != null) Marshal.ReleaseComObject(VBProj);
                            VBProj = wkb.VBProject;
                            if (VBProj.Protection == vbext_ProjectProtection.vbext_pp_none)
                            {
                                if (oMods != null) Marshal.ReleaseComObject(oMods);
                                oMods = VBProj.VBComponents;
                                for (int j = 1; j <= oMods.Count; j++)
                                {
                                    if (oMod != null) Marshal.ReleaseComObject(oMod);
                                    oMod = oMods.Item(j);
                                    if (oMod.Type == vbext_ComponentType.vbext_ct_StdModule)
                                    {
                                        if (oRec != null) Marshal.ReleaseComObject(oRec);
                                        oRec = oMod.CodeModule;
                                        if (oRec[1, oRec.CountOfLines].Contains(macroName))
                                        {
                                            int bodyStart = oRec.get_ProcBodyLine(macroName, vbext_ProcKind.vbext_pk_Proc);
                                            if (bodyStart != 0)
                                            {
                                                int bodyCount = oRec.get_ProcCountLines(macroName, vbext_ProcKind.vbext_pk_Proc);
                                                string copyLines = oRec[bodyStart + 6, bodyCount - 7];
                                                for (int k = 1; k <= mToCM.CountOfLines; k++)
                                                {
                                                    if (mToCM[k, 1].Contains(MARK))
                                                    {
                                                        // Inserting at the marker's line puts the copied
                                                        // code above it, so the marker stays in place for
                                                        // further recordings.
                                                        mToCM.InsertLines(k, copyLines);
                                                        Marshal.ReleaseComObject(oRec);
                                                        oRec = null;
                                                        Marshal.ReleaseComObject(oMod);
                                                        oMod = null;
                                                        Marshal.ReleaseComObject(oMods);
                                                        oMods = null;
                                                        Marshal.ReleaseComObject(VBProj);
                                                        VBProj = null;
                                                        // The workbook holding the recorded macro is closed
                                                        // without saving, and the method returns after the
                                                        // first marker is used.
                                                        wkb.Close(SaveChanges: false);
                                                        Marshal.ReleaseComObject(wkb);
                                                        wkb = null;
                                                        Marshal.ReleaseComObject(wkbks);
                                                        wkbks = null;
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    if (oRec != null) Marshal.ReleaseComObject(oRec);
                    oRec = null;
                    if (oMod != null) Marshal.ReleaseComObject(oMod);
                    oMod = null;
                    if (oMods != null) Marshal.ReleaseComObject(oMods);
                    oMods = null;
                    if (VBProj != null) Marshal.ReleaseComObject(VBProj);
                    VBProj = null;
                    if (wkb != null) Marshal.ReleaseComObject(wkb);
                    wkb = null;
                    if (wkbks != null) Marshal.ReleaseComObject(wkbks);
                    wkbks = null;
                }
            }
        }
    }
}
