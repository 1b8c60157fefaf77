/*
 * Reports whether the selected VBA component's user form designer has no controls selected. It
 * returns false only when a form has at least one selected control; any other component, or a
 * caught COM error, yields true.
 */
using System;
using VBE = Microsoft.Vbe.Interop;

namespace VBETools
{
    internal partial class Nudger
    {
        #region "private" functions

        private bool IsOnlyFormSelected()
        {
            VBE.VBComponent component = null;
            VBE.Forms.UserForm userform = null;
            VBE.Forms.Controls controls = null;
            try
            {
                component = Globals.vbe.SelectedVBComponent;
                // Only form designers are cast below; other components fall through to the final
                // true.
                if (component.Designer != null && component.DesignerID.Equals("Forms.Form"))
                {
                    userform = (VBE.Forms.UserForm)component.Designer;
                    controls = userform.Selected;
                    return controls.Count == 0;
                }
            }
            catch { }
            finally
            {
                // Runs even after the early return, releasing each COM reference in reverse order
                // of acquisition.
                if (controls != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(controls);
                controls = null;
                if (userform != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(userform);
                userform = null;
                if (component != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(component);
                component = null;
            }
            return true;
        }

        #endregion
    }
}
