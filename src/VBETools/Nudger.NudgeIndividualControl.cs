/*
 * Nudges a UserForm or one of its controls in the VBA editor by one screen pixel, either moving it
 * or dragging one of its edges. The pixel step is converted to points from the DPI of the editor
 * window. The edge string then picks the branch: a whole form component is resized, a designer
 * control is moved within its parent, or a frame's top-left or bottom-right edge is dragged. A
 * direction string matching no case changes nothing.
 */
using System;
using Microsoft.Vbe.Interop;

namespace VBETools
{

	internal partial class Nudger
	{
		
		private void NudgeIndividualControl(dynamic oCtl, string edge, string sDir)
		{
			dynamic oParent;
			IntPtr hProt = Globals.vbeHWnd;
			IntPtr hDC;
			hDC = GetDC(hProt);
			// These are points per pixel (72 points per inch divided by pixels per inch), so at 96
			// DPI each nudge is 0.75 points.
			double xMult = 72 / (double)GetDeviceCaps(hDC, LOGPIXELSX);
			double yMult = 72 / (double)GetDeviceCaps(hDC, LOGPIXELSY);
			// The device context is only needed for the DPI query, so it is released straight
			// away.
			ReleaseDC(hProt, hDC);
			if (oCtl is VBComponent) {
				// oCtl is a UserForm selected from the Project Explorer
				// 'oCtl' is not the Form object but rather the VBComponent object
				VBComponent oCtlComponent = null;
				Microsoft.Vbe.Interop.Properties properties = null;
				Property prop = null;
				try {
					oCtlComponent = (VBComponent)oCtl;
					properties = oCtlComponent.Properties;
					switch (sDir ?? "") {
						case "Left":
							{
								// Left and Up shrink the form by one pixel, while Right and Down
								// grow it; shrinking stops once the size is no longer positive.
								prop = properties.Item("Width");
								if (prop.Value > 0) {
									prop.Value -= xMult;
								}
								break;
							}
						case "Right":
							{
								prop = properties.Item("Width");
								prop.Value += xMult;
								break;
							}
						case "Up":
							{
								prop = properties.Item("Height");
								if (prop.Value > 0) {
									prop.Value -= yMult;
								}
								break;
							}
						case "Down":
							{
								prop = properties.Item("Height");
								prop.Value += yMult;
								break;
							}
					}
				} catch (Exception ex) {
				} finally {
					// The COM references are released in the reverse order they were taken, even
					// when a property access threw.
					if (prop != null) {
						System.Runtime.InteropServices.Marshal.ReleaseComObject(prop);
					}
					prop = null;
					if (properties != null) {
						System.Runtime.InteropServices.Marshal.ReleaseComObject(properties);
					}
					properties = null;
					if (oCtlComponent != null) {
						System.Runtime.InteropServices.Marshal.ReleaseComObject(oCtlComponent);
					}
					oCtlComponent = null;
				}
			} else if (edge.Equals("Control")){
				// oCtl is a UserForm control from inside of the designer
				oParent = null;
				try {
					switch (sDir ?? "") {
						case "Up":
							{
								if (oCtl.Top > 0) {
									oCtl.Top -= yMult;
								}
								break;
							}
						case "Down":
							{
								oParent = oCtl.Parent;
								// Moving stops once the top or left reaches the parent's extent:
								// Height or Width for a component parent, and InsideHeight or
								// InsideWidth for any other parent.
								if ((oParent is VBComponent && oCtl.Top < oParent.Height) || (!(oParent is VBComponent) && oCtl.Top < oParent.InsideHeight)) {
									oCtl.Top += yMult;
								}
								break;
							}
						case "Left":
							{
								if (oCtl.Left > 0) {
									oCtl.Left -= xMult;
								}
								break;
							}
						case "Right":
							{
								oParent = oCtl.Parent;
								if ((oParent is VBComponent && oCtl.Left < oParent.Width) || (!(oParent is VBComponent) && oCtl.Left < oParent.InsideWidth)) {
									oCtl.Left += xMult;
								}
								break;
							}
					}
				} catch {
				} finally {
					if (oParent != null) {
						System.Runtime.InteropServices.Marshal.ReleaseComObject(oParent);
					}
					oParent = null;
				}
			} else if (edge.Equals("Top/Left Edge")) {
				// oCtl is UserForm frame selected inside of the designer
				switch (sDir ?? "") {
					case "Up":
						{
							if (oCtl.Top > 0) {
								// The position and the size change by opposite amounts, so the
								// bottom or right edge stays put.
								oCtl.Top -= yMult;
								oCtl.Height += yMult;
							}
							break;
						}
					case "Down":
						{
							if (oCtl.Height > 0) {
								oCtl.Top += yMult;
								oCtl.Height -= yMult;
							}
							break;
						}
					case "Left":
						{
							if (oCtl.Left > 0) {
								oCtl.Left -= xMult;
								oCtl.Width += xMult;
							}
							break;
						}
					case "Right":
						{
							if (oCtl.Width > 0) {
								oCtl.Left += xMult;
								oCtl.Width -= xMult;
							}
							break;
						}
				}
			} else if (edge.Equals("Bottom/Right Edge")) {
				// oCtl is UserForm frame selected inside of the designer
				switch (sDir ?? "") {
					case "Up":
						{
							// Only the size changes here, so the top-left corner stays fixed.
							if (oCtl.Height > 0) {
								oCtl.Height -= yMult;
							}
							break;
						}
					case "Down":
						{
							oCtl.Height += yMult;
							break;
						}
					case "Left":
						{
							if (oCtl.Width > 0) {
								oCtl.Width -= xMult;
							}
							break;
						}
					case "Right":
						{
							oCtl.Width += xMult;
							break;
						}
				}
			}

		}
	}
}
