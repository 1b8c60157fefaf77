// Stand-in host: does what the VBE and Excel do with a COM add-in. It registers the add-in as
// regasm would, loads each add-in that the registry lists with LoadBehavior 3, reads the ribbon an
// Excel add-in hands it, and passes on the user's actions: clicks, hot keys, time passing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Win32;

namespace VBEHost
{
    public sealed class Host
    {
        public const string VbeAddinsKey = @"Software\Microsoft\VBA\VBE\6.0\Addins64";
        public const string ExcelAddinsKey = @"Software\Microsoft\Office\Excel\Addins";
        public const string SettingsKey = @"HKEY_CURRENT_USER\Software\Office Addins\VBE Tools";
        public static readonly IntPtr VbeWindow = (IntPtr)0x10000;
        public static readonly IntPtr ExcelWindow = (IntPtr)0x10100;

        private readonly List<IDTExtensibility2> addIns = new List<IDTExtensibility2>();
        private readonly Dictionary<string, XElement> ribbonButtons = new Dictionary<string, XElement>();
        private object ribbonAddIn;

        /// <summary>
        /// The VBE alone, with one empty project, or Excel with the workbook Book1 and its VBE.
        /// The licence server stand-in starts with the host, and the add-in's setting names it.
        /// </summary>
        public Host(bool inExcel = false)
        {
            Vbe = new StandInVBE(VbeWindow);
            if (inExcel)
            {
                Excel = new StandInExcel(Vbe);
                Excel.AddWorkbook("Book1").AddSheet("Sheet1", "Sheet1");
            }
            else
            {
                Vbe.AddProject("VBAProject");
            }
            LicenseServer = new LicenseServer();
            Registry.SetValue(SettingsKey, "LicenseServer", LicenseServer.Url);
            BringToFront(!inExcel);
        }

        public StandInVBE Vbe { get; }

        public StandInExcel Excel { get; }

        public LicenseServer LicenseServer { get; }

        public StandInVBProject Project => Vbe.Projects.FirstOrDefault(p => p == Vbe.ActiveVBProject);

        /// <summary>The ribbon buttons' label, visibility and enabled state as last read.</summary>
        public Dictionary<string, RibbonButtonState> Ribbon { get; } = new Dictionary<string, RibbonButtonState>();

        /// <summary>
        /// What regasm does: writes the COM class keys of every COM-visible class, then calls the
        /// assembly's [ComRegisterFunction] methods.
        /// </summary>
        public static void Register(Assembly assembly)
        {
            foreach (var type in ComClasses(assembly))
            {
                var clsid = type.GUID.ToString("B").ToUpper();
                var progId = ProgId(type);
                using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\CLSID\" + clsid))
                {
                    key.SetValue("", type.FullName);
                    using (var inproc = key.CreateSubKey("InprocServer32"))
                    {
                        inproc.SetValue("", "mscoree.dll");
                        inproc.SetValue("Class", type.FullName);
                        inproc.SetValue("Assembly", assembly.FullName);
                        inproc.SetValue("CodeBase", new Uri(assembly.Location).AbsoluteUri);
                    }
                    using (var progIdKey = key.CreateSubKey("ProgId")) progIdKey.SetValue("", progId);
                }
                using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + progId))
                {
                    key.SetValue("", type.FullName);
                    using (var clsidKey = key.CreateSubKey("CLSID")) clsidKey.SetValue("", clsid);
                }
                CallRegistrationFunctions(type, typeof(ComRegisterFunctionAttribute));
            }
        }

        /// <summary>What regasm /unregister does.</summary>
        public static void Unregister(Assembly assembly)
        {
            foreach (var type in ComClasses(assembly))
            {
                CallRegistrationFunctions(type, typeof(ComUnregisterFunctionAttribute));
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\CLSID\" + type.GUID.ToString("B").ToUpper(), false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + ProgId(type), false);
            }
        }

        private static IEnumerable<Type> ComClasses(Assembly assembly)
        {
            var visibleByDefault = assembly.GetCustomAttribute<ComVisibleAttribute>()?.Value ?? true;
            return assembly.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericType
                && (t.GetCustomAttribute<ComVisibleAttribute>(false)?.Value ?? visibleByDefault));
        }

        private static string ProgId(Type type) => type.GetCustomAttribute<ProgIdAttribute>()?.Value ?? type.FullName;

        private static void CallRegistrationFunctions(Type type, Type attribute)
        {
            foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
            {
                if (method.IsDefined(attribute, false)) method.Invoke(null, new object[] { type });
            }
        }

        /// <summary>Makes the class registered under the ProgId, as COM's CreateObject does.</summary>
        public static object CreateObject(string progId)
        {
            var clsid = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Classes\" + progId + @"\CLSID", "", null) as string;
            if (clsid == null) throw new COMException("Class not registered: " + progId);
            var inproc = @"HKEY_CURRENT_USER\Software\Classes\CLSID\" + clsid + @"\InprocServer32";
            var type = Type.GetType(Registry.GetValue(inproc, "Class", "") + ", " + Registry.GetValue(inproc, "Assembly", ""), true);
            return Activator.CreateInstance(type);
        }

        private static IEnumerable<string> Listed(string addinsKey)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(addinsKey))
            {
                if (key == null) return new string[0];
                return key.GetSubKeyNames().Where(name =>
                {
                    using (var addIn = key.OpenSubKey(name)) return Equals(addIn.GetValue("LoadBehavior"), 3);
                }).ToList();
            }
        }

        /// <summary>
        /// Loads at startup what the registry lists: Excel's add-ins (each handing its ribbon
        /// over), then the VBE's, then tells each that startup is complete.
        /// </summary>
        public void LoadAddIns()
        {
            var custom = (Array)new object[0];
            if (Excel != null)
            {
                foreach (var progId in Listed(ExcelAddinsKey))
                {
                    var addIn = Connect(progId, Excel, null);
                    if (addIn is IRibbonExtensibility ribbon) LoadRibbon(ribbon);
                }
            }
            foreach (var progId in Listed(VbeAddinsKey))
            {
                Connect(progId, Vbe, Vbe.AddAddIn(progId));
            }
            foreach (var addIn in addIns.ToList()) addIn.OnStartupComplete(ref custom);
        }

        private IDTExtensibility2 Connect(string progId, object application, object addInInst)
        {
            try
            {
                var addIn = (IDTExtensibility2)CreateObject(progId);
                var custom = (Array)new object[0];
                addIn.OnConnection(application, ext_ConnectMode.ext_cm_Startup, addInInst, ref custom);
                addIns.Add(addIn);
                return addIn;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Could not load " + progId + ": " + e.Message);
                return null;
            }
        }

        /// <summary>Shuts down: each add-in is told and disconnected, the last loaded first.</summary>
        public void Unload()
        {
            var custom = (Array)new object[0];
            foreach (var addIn in addIns) addIn.OnBeginShutdown(ref custom);
            for (var i = addIns.Count - 1; i >= 0; i--) addIns[i].OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            addIns.Clear();
            // The host's main windows go: Windows frees their hot keys, and a NativeWindow that
            // subclassed one lets go of it.
            foreach (var window in new[] { VbeWindow, ExcelWindow })
            {
                Win32.DestroyWindow(window);
                NativeWindow.FromHandle(window)?.ReleaseHandle();
            }
            LicenseServer.Dispose();
        }

        private void LoadRibbon(IRibbonExtensibility addIn)
        {
            var xml = addIn.GetCustomUI("Microsoft.Excel.Workbook");
            if (string.IsNullOrEmpty(xml)) return;
            var ui = XDocument.Parse(xml);
            ribbonAddIn = addIn;
            foreach (var button in ui.Descendants(ui.Root.Name.Namespace + "button"))
            {
                ribbonButtons[(string)button.Attribute("id")] = button;
            }
            var onLoad = (string)ui.Root.Attribute("onLoad");
            if (onLoad != null) Callback(onLoad, new StandInRibbonUI(ReadRibbon));
            ReadRibbon();
        }

        /// <summary>Asks the add-in's callbacks for each button's label, visibility and state.</summary>
        private void ReadRibbon()
        {
            foreach (var button in ribbonButtons)
            {
                var control = new StandInRibbonControl(button.Key);
                Ribbon[button.Key] = new RibbonButtonState
                {
                    Label = (string)Attribute(button.Value, "label", control) ?? "",
                    Visible = (bool?)Attribute(button.Value, "visible", control) ?? true,
                    Enabled = (bool?)Attribute(button.Value, "enabled", control) ?? true,
                };
            }
        }

        private object Attribute(XElement button, string name, IRibbonControl control)
        {
            var callback = (string)button.Attribute("get" + char.ToUpper(name[0]) + name.Substring(1));
            if (callback != null) return Callback(callback, control);
            var value = (string)button.Attribute(name);
            return value == null ? null : name == "label" ? value : (object)bool.Parse(value);
        }

        private object Callback(string name, object argument)
        {
            return ribbonAddIn.GetType().GetMethod(name).Invoke(ribbonAddIn, new[] { argument });
        }

        /// <summary>Clicks a ribbon button; a hidden or disabled one does nothing.</summary>
        public bool ClickRibbon(string id)
        {
            if (!Ribbon.TryGetValue(id, out var state) || !state.Visible || !state.Enabled) return false;
            Callback((string)ribbonButtons[id].Attribute("onAction"), new StandInRibbonControl(id));
            return true;
        }

        /// <summary>Makes the VBE, or else Excel, the foreground window.</summary>
        public void BringToFront(bool vbe)
        {
            Win32.SetForegroundWindow(vbe ? VbeWindow : ExcelWindow);
        }

        /// <summary>
        /// Presses a key with modifiers (OnKey's MOD_ values): the window that registered it as a
        /// hot key gets WM_HOTKEY, as Windows sends it. False when no hot key is registered.
        /// </summary>
        public bool PressHotKey(uint modifiers, uint key)
        {
            var id = Win32.HotKeyId(modifiers, key, out var hWnd);
            var window = id == 0 ? null : NativeWindow.FromHandle(hWnd);
            if (window == null) return false;
            var message = Message.Create(hWnd, Win32.WM_HOTKEY, (IntPtr)id, (IntPtr)((key << 16) | modifiers));
            typeof(NativeWindow).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(window, new object[] { message });
            return true;
        }

        /// <summary>Lets time pass with the message loop running, so timers tick.</summary>
        public void Wait(int milliseconds)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (DateTime.Now < end);
        }

        /// <summary>What VBA reaches as Application.VBE.Addins(progId).Object.</summary>
        public object AddInObject(string progId = "VBETools.ConnectVBA") => Vbe.Addins(progId).Object;
    }

    public class RibbonButtonState
    {
        public string Label { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
    }
}
