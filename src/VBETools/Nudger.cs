/*
 * Keeps the editor's "VBE Tools Control Nudger" command bar in step with the active window and
 * moves selected UserForm controls on request. EnableNudgeControls enables or disables the bar's
 * "Nudge:" combo box and its Left, Right, Up and Down buttons. Both NudgeControl overloads turn
 * their input into an edge string and a direction string, from key and modifier codes or from the
 * combo box text. They then call NudgeSelectedControls, which passes the form's selection down
 * through NudgeSelected, descending into Frame and MultiPage selections. Each method that opens a
 * try block ignores any exception it catches and releases every COM object it took in its finally
 * block.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Vbe.Interop;
using Microsoft.Vbe.Interop.Forms;

namespace VBETools
{
  internal partial class Nudger
  {
    private const int LOGPIXELSX = 88; // Logical pixels/inch in X
    private const int LOGPIXELSY = 90; // Logical pixels/inch in Y

    [System.Runtime.InteropServices.DllImport("User32", SetLastError = true)]
    public static extern IntPtr GetDC(IntPtr hwnd);

    [System.Runtime.InteropServices.DllImport("User32", SetLastError = true)]
    public static extern int ReleaseDC(IntPtr hwnd, IntPtr dc);

    [System.Runtime.InteropServices.DllImport("gdi32")]
    private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

    /// <summary>
    /// Decides whether the combo box and arrow buttons should be usable in the active window and
    /// sets their Enabled flags. It returns quietly if there is no active window or no command bar.
    /// </summary>
    public void EnableNudgeControls()
    {
      Window     W  = null;
      Windows    Ws = null;
      Window     W2 = null;
      CommandBar cB = null;

      CommandBarControl cBC         = null;
      CommandBarControls cBCs       = null;
      CommandBarControl cBC_Control = null;
      CommandBarComboBox cBD        = null;

      VBComponent VBC    = null;
      bool        bState = false;

      try
      {
        W = Globals.vbe.ActiveWindow;
        if (W == null) return;

        cB = Globals.GetCommandBar("VBE Tools Control Nudger", 0, 0);
        if (cB == null) return;
        // In a designer window, the controls are disabled unless the selected component's designer
        // is a UserForm ("Forms.Form").
        if (W.Type == vbext_WindowType.vbext_wt_Designer)
        {
          VBC = Globals.vbe.SelectedVBComponent;
          if (!VBC.DesignerID.Equals("Forms.Form")) bState = true;
          _ = System.Runtime.InteropServices.Marshal.ReleaseComObject(VBC);
          VBC = null;
        }
        else if (W != Globals.vbe.MainWindow && (W.LinkedWindowFrame == null))
          bState = true;
        else
        {
          // For the main window or a docked window, start from disabled and enable only if at
          // least one designer window is open anywhere in the editor.
          bState = true;
          Ws     = Globals.vbe.Windows;
          // The VBE Windows collection is indexed from 1, so the loop runs from 1 to Count
          // inclusive.
          for (int i = 1; i <= Ws.Count; i++)
          {
            W2 = Ws.Item(i);
            if (W2.Type == vbext_WindowType.vbext_wt_Designer) bState = false;
            _ = System.Runtime.InteropServices.Marshal.ReleaseComObject(W2);
            W2 = null;
          }
        }

        cBCs  = cB.Controls;
        cBC   = cBCs["Nudge:"];
        // Here bState means "disable everything".
        if (bState)
        {
          // If the combo box is already disabled, the buttons are taken to be disabled too, so the
          // COM calls are skipped.
          if (!cBC.Enabled) return;
          string[] sControls = new string[] { "Nudge:", "Left", "Right", "Up", "Down" };
          foreach (string s in sControls)
          {
            cBC_Control = cBCs[s];
            cBC_Control.Enabled = false;
            _ = System.Runtime.InteropServices.Marshal.ReleaseComObject(cBC_Control);
            cBC_Control = null;
          }
          return;
        }

        // bState is reused from here on to mean "arrow buttons enabled".
        bState = true;
        cBC.Enabled = true;

        if (IsOnlyFormSelected())
        {
          cBD = (CommandBarComboBox)cBC;
          try
          {
            // With only the form selected, the arrows are enabled only when the combo box's
            // ListIndex is 3. For example, ListIndex 1 disables them, and a failed read also
            // disables them.
            bState = cBD.ListIndex == 3;
          }
          catch
          {
            bState = false;
          }
        }

        string[] sNudgeControls = new string[] { "Left", "Right", "Up", "Down" };
        foreach (string s in sNudgeControls)
        {
          cBC_Control = cBCs[s];
          cBC_Control.Enabled = bState;
          _ = System.Runtime.InteropServices.Marshal.ReleaseComObject(cBC_Control);
          cBC_Control = null;
        }

        // Released and set to null here so the finally block does not release them a second time.
        _ = System.Runtime.InteropServices.Marshal.ReleaseComObject(cBC);
        cBC = null;

        _ = System.Runtime.InteropServices.Marshal.ReleaseComObject(cBCs);
        cBCs = null;
      }
      catch { return; }
      finally
      {
        // The finally block runs on every path, including the early returns, so each COM reference
        // still held is released once here.
        if (cBD != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(cBD);
        cBD = null;
        if (cBC_Control != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(cBC_Control);
        cBC_Control = null;
        if (cBCs != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(cBCs);
        cBCs = null;
        if (cBC != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(cBC);
        cBC = null;
        if (cB != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(cB);
        cB = null;
        if (VBC != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(VBC);
        VBC = null;

        if (W2  != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(W2);
        W2 = null;
        if (Ws  != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(Ws);
        Ws = null;
        if (W  != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(W);
        W  = null;
      }
    }

    /// <summary>
    /// Nudges the selected controls using a key code and shift state.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="shift"></param>
    public void NudgeControl(uint key, uint shift)
    {
      /* codes :
       Shift
    vbShiftMask (1): SHIFT key
    vbCtrlMask (2): CTRL key
    vbAltMask (4): ALT key

    Key
     40 = DOWN ARROW
     38 = UP ARROW
     37 = LEFT ARROW
     39 = RIGHT ARROW */
      NudgeSelectedControls(edgeFromShift(shift),
                            dirFromKey(key));
    }

    /// <summary>
    /// Moves the selection in direction sDir, using the combo box's current text as the edge. This
    /// is the path the bar's buttons would use, in place of key codes. If the bar or the combo box
    /// cannot be found, the exception is caught and nothing moves.
    /// </summary>
    public void NudgeControl(string sDir)
    {
      CommandBar        Cb   = null;
      CommandBarControls cBCs = null;
      CommandBarControl  cBC  = null;

      CommandBarComboBox cBD  = null;

      try
      {
        Cb = Globals.GetCommandBar("VBE Tools Control Nudger", 0, 0);
        cBCs = Cb.Controls;
        cBC  = cBCs["Nudge:"];  // Find the combobox itself
        cBD  = (CommandBarComboBox)cBC;
        NudgeSelectedControls(cBD.Text, sDir);
      }
      catch { return; }
      finally
      {
        if (cBD != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(cBD);
        cBD = null;
        if (cBC != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(cBC);
        cBC = null;
        if (cBCs != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(cBCs);
        cBCs = null;
        if (Cb != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(Cb);
        Cb = null;
      }
    }

    /// <summary>
    /// Turns an arrow-key code into the direction name that NudgeSelectedControls expects. Any
    /// other key gives an empty string.
    /// </summary>
    private string dirFromKey(uint key)
    {
      switch (key)
      {
        case OnKey.KEY_DOWN:
          return "Down";

        case OnKey.KEY_UP:
          return "Up";

        case OnKey.KEY_LEFT:
          return "Left";

        case OnKey.KEY_RIGHT:
          return "Right";

        default:
          return "";
      }
    }

    /// <summary>
    /// Only these exact masks map to an edge, with Alt giving "Control", Shift+Alt "Top/Left Edge"
    /// and Ctrl+Alt "Bottom/Right Edge"; any other combination, including no modifier, gives an
    /// empty edge.
    /// </summary>
    private string edgeFromShift(uint shift)
    {
      switch (shift)
      {
        case OnKey.MOD_ALT:
          return "Control";

        case OnKey.MOD_ALT | OnKey.MOD_SHIFT:
          return "Top/Left Edge";

        case OnKey.MOD_ALT | OnKey.MOD_CONTROL:
          return "Bottom/Right Edge";

        default:
          return "";
      }
    }

    /// <summary>
    /// Acts only when the selected component is a UserForm, so modules and other designers are left
    /// alone.
    /// </summary>
    private void NudgeSelectedControls(string sEdge, string sKey)
    {
      VBComponent         VBC     = null;
      UserForm            UF      = null;
      Microsoft.Vbe.Interop.Forms.Controls   controls   = null;

      try
      {
        VBC = Globals.vbe.SelectedVBComponent;
        if (VBC == null || !VBC.DesignerID.Equals("Forms.Form")) return;
        UF = (UserForm)VBC.Designer;
        controls = UF.Selected;
        // With no controls selected, the component itself is passed to NudgeIndividualControl
        // instead of a control.
        if (controls.Count == 0)  // Nothing selected
        {
          NudgeIndividualControl(VBC, sEdge, sKey);
        }
        else
        {
          NudgeSelected(controls, sEdge, sKey);
        }
      }
      catch { return; }
      finally
      {
        if (controls != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(controls);
        controls = null;
        if (UF != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(UF);
        UF = null;
        if (VBC != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(VBC);
        VBC = null;
      }
    }

    /// <summary>
    /// Walks a selection and moves each target. With several items selected, each one moves as a
    /// whole. With one Frame or MultiPage selected, the method recurses into that container's own
    /// selection, so nested containers are handled level by level.
    /// </summary>
    private void NudgeSelected(Microsoft.Vbe.Interop.Forms.Controls selected, string edge, string sDir)
    {
      Microsoft.Vbe.Interop.Forms.Control control       = null;
      Microsoft.Vbe.Interop.Forms.Controls   innercontrols = null;
      Microsoft.Vbe.Interop.Forms.Page       page        = null;

      try
      {
        if (selected.Count > 1)
        {
          // Multiple selected - do them all
          for (int i = 0; i < selected.Count; i++)
          {
            // Forms Controls.Item is indexed from 0, unlike the VBE Windows collection above.
            control = selected.Item(i);
            NudgeIndividualControl(control, edge, sDir);
            // Each control is released inside the loop and set to null, so the finally block only
            // sees one still held after an exception.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(control);
            control = null;
          } // end for
        }
        else if (selected.Count == 1)
        {
          control = selected.Item(0);
          if (control is Microsoft.Vbe.Interop.Forms.Frame)
          {
            innercontrols = ((Microsoft.Vbe.Interop.Forms.Frame)control).Selected;
          }
          else if (control is Microsoft.Vbe.Interop.Forms.MultiPage)
          {
            // For a MultiPage, the selection that counts is the one on its currently shown page.
            page = ((Microsoft.Vbe.Interop.Forms.MultiPage)control).SelectedItem;
            innercontrols = page.Selected;
          }
          // A container with nothing selected inside it is moved itself. Otherwise its inner
          // selection is processed recursively.
          if (innercontrols == null || (innercontrols.Count == 0)) NudgeIndividualControl(control, edge, sDir);
          else NudgeSelected(innercontrols, edge, sDir);
        }
      }
      catch { return; }
      finally
      {
        // The inner selection, page and control are released here whichever branch ran, and even
        // when nothing was selected.
        if (control != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(control);
        control = null;
        if (page != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(page);
        page = null;
        if (innercontrols != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(innercontrols);
        innercontrols = null;
      }
    }
  }
}
