/*
 * Renames a user form, a control on a user form, or an ActiveX control on an Excel worksheet, then
 * rewrites VBA source so that references follow the new name. Both public entry points keep
 * prompting through InputBox until the name setter accepts the input, or until the user enters
 * nothing or the unchanged name. They then pass the old and new strings to ReplaceName for a
 * single code module and to ReplaceNames for every module in the project. ReplaceName matches text
 * with character-boundary checks rather than parsing VBA. COM objects are released with
 * Marshal.ReleaseComObject in finally blocks, and exceptions are swallowed.
 */
using System;
using System.Windows.Forms;
using Microsoft.Vbe.Interop;
using Microsoft.Vbe.Interop.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace VBETools
{
    static class Renamer
    {
        /// <summary>
        /// Works on the component selected in the VBA editor. If no control is selected in the form
        /// designer, the form itself is renamed; if one control is selected, possibly nested inside
        /// frames or multipage pages, that control is renamed.
        /// </summary>
        public static void RenameVBAControl()
        {
            Microsoft.Vbe.Interop.VBProject vbp =null;
            Microsoft.Vbe.Interop.VBComponent vbcUserForm = null;
            Microsoft.Vbe.Interop.CodeModule cmsUserForm = null;
            Microsoft.Vbe.Interop.Forms.UserForm ufDetails = null;
            Microsoft.Vbe.Interop.Forms.Controls controls = null;
            Microsoft.Vbe.Interop.Forms.Control oc = null;
            try
            {
                vbcUserForm = Globals.vbe.SelectedVBComponent;
                // A DesignerID of "Forms.Form" marks a user form designer; standard modules and
                // classes exit without a prompt.
                if (!vbcUserForm.DesignerID.Equals("Forms.Form")) // Not a user form
                    return;
                ufDetails = vbcUserForm.Designer as Microsoft.Vbe.Interop.Forms.UserForm;
                controls = ufDetails.Selected;
                // If nothing is selected, oc stays null and the form becomes the rename target.
                if (controls.Count > 0)
                {
                    oc = GetSelectedControl(controls);
                    // A null result means several controls were selected at some level, or a COM
                    // call failed during the lookup.
                    if (oc == null)
                    {
                        MessageBox.Show("Please select only one control to rename.", "Rename Control");
                        return;
                    }
                }
                string sOldName = (oc == null) ? vbcUserForm.Name : oc.Name;
                string sNewName = sOldName;
                bool boolInputLoop = false;
                while (!boolInputLoop)
                {
                    // On each retry the box is prefilled with the last rejected entry, not the
                    // original name.
                    sNewName = InputBox.Show(sNewName);
                    // Empty input or the unchanged name ends the method before any code is
                    // touched, so it acts as cancel.
                    if (sNewName.Equals("") || sNewName.Equals(sOldName))
                        return;
                    boolInputLoop = true;
                    try
                    {
                        // Name validity is left to the VBE: a throwing setter is what triggers the
                        // retry.
                        if (oc == null) vbcUserForm.Name = sNewName; else oc.Name = sNewName;
                    }
                    catch
                    {
                        boolInputLoop = false;
                        MessageBox.Show("Invalid control name.", "Rename Control", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                vbp = Globals.vbe.ActiveVBProject;
                if (oc == null)
                {
                    // For a form rename, bare references are rewritten in every module, e.g.
                    // "UserForm1.Show" becomes "UserForm2.Show" because the next character is '.'.
                    ReplaceNames(vbp, sOldName, sNewName);
                }
                else
                {
                    // The first pass rejects any occurrence preceded by '.', so "Me.Old" survives
                    // it and is handled only by the second, "Me."-prefixed pass.
                    cmsUserForm = vbcUserForm.CodeModule;
                    ReplaceName(cmsUserForm, sOldName, sNewName);
                    ReplaceName(cmsUserForm, "Me." + sOldName, "Me." + sNewName);
                    // Other modules reach the control through the form, e.g. form "UserForm1" and
                    // control "Old" give "UserForm1.Old" → "UserForm1.New".
                    sOldName = vbcUserForm.Name + "." + sOldName;
                    sNewName = vbcUserForm.Name + "." + sNewName;
                    ReplaceNames(vbp, sOldName, sNewName);
                }
            }
            catch
            {
            }
            finally
            {
                // These releases run whether the steps above finished, returned early, or threw
                // into the empty catch.
                if (oc != null)
                    Marshal.ReleaseComObject(oc);
                oc = null;
                if(controls!=null)
                 Marshal.ReleaseComObject(controls);
                controls = null;
                if (ufDetails != null)
                    Marshal.ReleaseComObject(ufDetails);
                ufDetails = null;
                if (cmsUserForm != null)
                    Marshal.ReleaseComObject(cmsUserForm);
                cmsUserForm = null;
                if (vbcUserForm != null)
                    Marshal.ReleaseComObject(vbcUserForm);
                vbcUserForm = null;
                if (vbp != null)
                    Marshal.ReleaseComObject(vbp);
                vbp=null;
            }
        }

        /// <summary>
        /// Finds the single control the user means. If a Frame or MultiPage is selected and
        /// something inside it is also selected, the method recurses into that inner selection, so
        /// the innermost selected control wins. It returns null if more than one control is
        /// selected at any level or if a COM call throws.
        /// </summary>
        private static Microsoft.Vbe.Interop.Forms.Control GetSelectedControl(Microsoft.Vbe.Interop.Forms.Controls selected)
        {
            Microsoft.Vbe.Interop.Forms.Control oc = null;
            Microsoft.Vbe.Interop.Forms.Frame of = null;
            Microsoft.Vbe.Interop.Forms.Controls ocs = null;
            Microsoft.Vbe.Interop.Forms.MultiPage omp = null;
            Microsoft.Vbe.Interop.Forms.Page op = null;
            bool boolOK = false;
            try
            {
                if (selected.Count > 1) return null;
                // This Forms collection is indexed from zero here, whereas VBComponents is indexed
                // from one.
                oc = selected.Item(0);
                if (oc is Microsoft.Vbe.Interop.Forms.Frame)
                {
                    of = (Microsoft.Vbe.Interop.Forms.Frame)oc;
                    ocs = of.Selected;
                }
            else
                if (oc is Microsoft.Vbe.Interop.Forms.MultiPage)
                {
                    omp = (Microsoft.Vbe.Interop.Forms.MultiPage)oc;
                    // For a MultiPage, only the selection on its currently selected page is
                    // examined.
                    op = omp.SelectedItem;
                    ocs = op.Selected;
                }
                else
                {
                    boolOK = true;
                    return oc;
                }
                // If the container is selected with nothing selected inside it, the container
                // itself is the target.
                if (ocs.Count == 0)
                {
                    boolOK = true;
                    return oc;
                }
                // Example: Frame1 is selected with CommandButton1 selected inside it, so the
                // recursion returns CommandButton1.
                return GetSelectedControl(ocs);
            }
            catch
            {
                return null;
            }
            finally
            {
                // boolOK marks that oc is being handed back to the caller, so oc and its container
                // casts are kept; when a recursive result is returned instead, the outer container
                // is released. ocs and op are always intermediates.
                if (ocs != null)
                    Marshal.ReleaseComObject(ocs);
                ocs = null;
                if (of != null && !boolOK)
                    Marshal.ReleaseComObject(of);
                of = null;
                if (op != null)
                    Marshal.ReleaseComObject(op);
                op = null;
                if (omp != null && !boolOK)
                    Marshal.ReleaseComObject(omp);
                omp = null;
                if (!boolOK)
                {
                    if (oc != null)
                        Marshal.ReleaseComObject(oc);
                    oc = null;
                }
            }
        }

        /// <summary>
        /// Runs ReplaceName over the code module of every component, using 1-based indexing. Each
        /// component and module is released within its iteration. An exception ends the loop early,
        /// and the finally releases the pair in hand.
        /// </summary>
        static void ReplaceNames(Microsoft.Vbe.Interop.VBProject vbp, string sOldName, string sNewName)
        {
            Microsoft.Vbe.Interop.VBComponents vbcs = null;
            Microsoft.Vbe.Interop.VBComponent vbc = null;
            Microsoft.Vbe.Interop.CodeModule cm = null;
            try
            {
                vbcs = vbp.VBComponents;
                for (int i = 1; i <= vbcs.Count; i++)
                {
                    vbc = vbcs.Item(i);
                    cm = vbc.CodeModule;
                    ReplaceName(cm, sOldName, sNewName);
                    Marshal.ReleaseComObject(cm);
                    cm = null;
                    Marshal.ReleaseComObject(vbc);
                    vbc = null;
                }
            }
            catch
            {
            }
            finally
            {
                if (cm != null)
                    Marshal.ReleaseComObject(cm);
                cm = null;
                if (vbc != null)
                    Marshal.ReleaseComObject(vbc);
                vbc = null;
                if (vbcs != null)
                    Marshal.ReleaseComObject(vbcs);
                vbcs = null;
            }
        }

        /// <summary>
        /// Renames the selected ActiveX control on the active sheet of the active workbook, then
        /// updates the sheet's own module and qualified references elsewhere. Any failure ends
        /// silently in the outer catch.
        /// </summary>
        public static void RenameExcelControl()
        {
            Excel.OLEObject ole =null;
            Excel.Workbook wb =null;
            Excel.Worksheet sh = null;
            Microsoft.Vbe.Interop.VBProject vbp = null;
            Excel.ShapeRange shape =null;
            Microsoft.Vbe.Interop.VBComponents vbcs = null;
            Microsoft.Vbe.Interop.VBComponent vbc = null;
            Microsoft.Vbe.Interop.CodeModule cm = null;
            try
            {
                ole = Globals.xl.Selection;
                wb = (Excel.Workbook)Globals.xl.ActiveWorkbook;
                vbp = wb.VBProject;
                // The code of a locked project cannot be changed, so the method stops before
                // renaming and the control name and code never diverge.
                if (vbp.Protection == Microsoft.Vbe.Interop.vbext_ProjectProtection.vbext_pp_locked)
                {
                    MessageBox.Show("The VBProject is locked, so the code can not be modified.", "Rename Control", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (!(ole is null))
                {
                    string sOldName = ole.Name;
                    string sNewName = sOldName;
                    bool boolInputLoop = false;
                    while (!boolInputLoop)
                    {
                        sNewName = InputBox.Show(sNewName);
                        if (sNewName.Equals("") || sNewName.Equals(sOldName))
                            return;
                        boolInputLoop = true;
                        // Only ASCII letters and digits pass, e.g. "cmdOK2" is accepted but
                        // "cmd_OK" is rejected before Excel sees it.
                        if (!Regex.IsMatch(sNewName, "^[a-zA-Z0-9]+$"))
                        {
                            boolInputLoop = false;
                            MessageBox.Show("Invalid control name.", "Rename Control", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            try
                            {
                                // Both the OLE object and its shape are renamed so the two names
                                // stay in step.
                                ole.Name = sNewName;
                                shape = ole.ShapeRange;
                                shape.Name = sNewName;
                            }
                            catch
                            {
                                boolInputLoop = false;
                                MessageBox.Show("Invalid control name.", "Rename Control", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }
                    // The sheet's module is found by matching the component name to the sheet's
                    // CodeName, which can differ from the tab caption.
                    sh = (Excel.Worksheet)Globals.xl.ActiveSheet;
                    vbcs = vbp.VBComponents;
                    for (int i = 1; i <= vbcs.Count; i++)
                    {
                        try
                        {
                            vbc = vbcs.Item(i);
                            if (vbc.Name.Equals(sh.CodeName))
                            {
                                cm = vbc.CodeModule;
                                ReplaceName(cm, sOldName, sNewName);
                                ReplaceName(cm, "Me." + sOldName, "Me." + sNewName);
                                // The loop stops at the first match; the inner finally still
                                // releases cm and vbc on break.
                                break;
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            if (cm != null)
                                Marshal.ReleaseComObject(cm);
                            cm = null;
                            if (vbc != null)
                                Marshal.ReleaseComObject(vbc);
                            vbc = null;
                        }
                    }
                    // Other modules refer to the control through the sheet's code name, e.g.
                    // "Sheet1.Old" → "Sheet1.New".
                    sOldName = sh.CodeName + "." + sOldName;
                    sNewName = sh.CodeName + "." + sNewName;
                    ReplaceNames(vbp, sOldName, sNewName);
                }
            }
            catch
            {
            }
            finally
            {
                if (cm != null)
                    Marshal.ReleaseComObject(cm);
                cm = null;
                if (vbc != null)
                    Marshal.ReleaseComObject(vbc);
                vbc = null;
                if (vbcs != null)
                    Marshal.ReleaseComObject(vbcs);
                vbcs = null;
                if (shape != null)
                    Marshal.ReleaseComObject(shape);
                shape = null;
                if (vbp != null)
                    Marshal.ReleaseComObject(vbp);
                vbp = null;
                if (sh != null)
                    Marshal.ReleaseComObject(sh);
                sh = null;
                if (wb != null)
                    Marshal.ReleaseComObject(wb);
                wb = null;
                if (ole != null)
                    Marshal.ReleaseComObject(ole);
                ole = null;
            }
        }

        /// <summary>
        /// Replaces an occurrence only if three tests pass. The double quotes before it, not
        /// counting the character just before it, must number an even count. The preceding
        /// character must be a space, '(', '=', '"' or an apostrophe, or the occurrence must start
        /// the line. The following character must be a space, ',', ')', ':', '"', '_' or '.', or
        /// the occurrence must end the line. Matching is case-sensitive.
        /// </summary>
        static void ReplaceName(Microsoft.Vbe.Interop.CodeModule cm, string sOldName, string sNewName)
        {
            for (int i = 1; i <= cm.CountOfLines; i++)
            {
                bool boolLineChanged = false;
                // Lines are 1-based, and cm[i, 1] yields the single line i.
                string sLine = cm[i, 1];
                int intIndex = sLine.IndexOf(sOldName);
                while (intIndex > -1)
                {
                    int intStart = intIndex + sOldName.Length;
                    // Example: in MsgBox "Press Old now", sLeft is MsgBox "Press with one quote,
                    // so it is odd and the occurrence is skipped. In x = Controls("Old"), sLeft is
                    // x = Controls( with no quotes, so the quoted name is renamed.
                    string sLeft = (intIndex == 0) ? "" : sLine.Substring(0, intIndex - 1);
                    if ((sLeft.Length - sLeft.Replace("\"", "").Length) % 2 == 0) // Not in string
                    {
                        if (intIndex == 0)
                            sLeft = " ";
                        else
                            sLeft = sLine.Substring(intIndex - 1, 1);
                        if (" (=\"\'".Contains(sLeft))
                        {
                            string sRight = (intIndex + sOldName.Length >= sLine.Length) ? " " : sLine.Substring(intIndex + sOldName.Length, 1);
                            // "Private Sub Old_Click()" has ' ' before and '_' after, so it
                            // becomes "Private Sub New_Click()". "OldValue" fails on 'V' and stays
                            // unchanged.
                            if (" ,):\"_.".Contains(sRight))
                            {
                                sLine = sLine.Substring(0, intIndex) + sNewName + sLine.Substring(intIndex + sOldName.Length);
                                // The search resumes after the inserted text, so a new name that
                                // contains the old one, e.g. Old → OldX, is not matched again.
                                intStart = intIndex + sNewName.Length;
                                boolLineChanged = true;
                            }
                        }
                    }
                    intIndex = sLine.IndexOf(sOldName, intStart);
                }
                // Only lines that changed are written back.
                if (boolLineChanged)
                    cm.ReplaceLine(i, sLine);
            }
        }
    }
}
