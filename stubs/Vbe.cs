// Stand-in for the VBA editor's object model (Microsoft.Vbe.Interop): the VBE, its windows, add-ins,
// projects, components, code modules, code panes, properties and references, as the add-in reaches them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Vbe.Interop;
using Microsoft.Win32;

namespace VBEHost
{
    internal static class VbeRules
    {
        internal const StringComparison NoCase = StringComparison.OrdinalIgnoreCase;

        internal static COMException Fail(string message, int vbaError = 5) =>
            new COMException(message, unchecked((int)0x800A0000) | vbaError);

        internal static bool IsName(string name) => name != null && Regex.IsMatch(name, @"^\p{L}[\p{L}\p{Nd}_]{0,30}\z");

        internal static string[] SplitLines(string text) => Regex.Split(text ?? "", "\r\n|\n|\r");

        /// <summary>
        /// The VBE lays out each line the add-in writes: a colon between two statements, outside
        /// strings and comments, is followed by one space.
        /// </summary>
        internal static string[] LayOut(string text) => SplitLines(text).Select(line =>
        {
            var quoted = false;
            for (var i = 0; i < line.Length - 1; i++)
            {
                if (line[i] == '"') quoted = !quoted;
                else if (!quoted && line[i] == '\'') break;
                else if (!quoted && line[i] == ':' && line[i + 1] != ' ' && line[i + 1] != '=') line = line.Insert(i + 1, " ");
            }
            return line;
        }).ToArray();

        internal static int Position(object index, int count, int first)
        {
            int i;
            try { i = Convert.ToInt32(index) - first; }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { i = -1; }
            if (i < 0 || i >= count) throw Fail("Subscript out of range", 9);
            return i;
        }
    }

    public class StandInVBE : ComObject, VBE
    {
        static StandInVBE() { RegisterComClass(); }

        private readonly List<StandInVBProject> projects = new List<StandInVBProject>();
        private readonly List<StandInAddIn> addIns = new List<StandInAddIn>();
        private readonly StandInWindow mainWindow;
        private StandInVBProject activeProject;
        private StandInVBComponent selected;
        private StandInWindow activeWindow;
        private StandInCodePane activePane;
        private int nextHandle = 0x20000;

        public StandInVBE(IntPtr mainWindowHandle)
        {
            CommandBarsStandIn = StandInCommandBars.ForVbe();
            WindowsStandIn = new StandInWindows();
            mainWindow = new StandInWindow(vbext_WindowType.vbext_wt_MainWindow, "Microsoft Visual Basic for Applications",
                unchecked((int)mainWindowHandle.ToInt64()));
        }

        public Microsoft.Office.Core.CommandBars CommandBars => CommandBarsStandIn;
        public Windows Windows => WindowsStandIn;
        public VBComponent SelectedVBComponent => selected;
        public Window MainWindow => mainWindow;
        public Window ActiveWindow => activeWindow != null && !activeWindow.Closed ? activeWindow : null;

        public VBProject ActiveVBProject
        {
            get => activeProject;
            set => activeProject = projects.FirstOrDefault(p => p == value) ?? throw VbeRules.Fail("Invalid procedure call or argument");
        }

        public CodePane ActiveCodePane
        {
            get => WindowsStandIn.Open.Any(w => w.CodePane != null && w.CodePane == activePane) ? activePane : null;
            set => Activate(WindowsStandIn.Open.FirstOrDefault(w => w.CodePane != null && w.CodePane == value)
                ?? throw VbeRules.Fail("Invalid procedure call or argument"));
        }

        public StandInCommandBars CommandBarsStandIn { get; }
        public StandInWindows WindowsStandIn { get; }
        public IReadOnlyList<StandInVBProject> Projects => projects.ToList();

        public StandInVBProject AddProject(string name)
        {
            var project = StandInVBProject.Create(name);
            projects.Add(project);
            if (activeProject == null) activeProject = project;
            return project;
        }

        public void RemoveProject(StandInVBProject project)
        {
            projects.Remove(project);
            foreach (var w in WindowsStandIn.Open.Where(w => w.Component != null && w.Component.Project == project)) w.Close();
            if (selected != null && selected.Project == project) selected = null;
            if (activeProject == project) activeProject = projects.FirstOrDefault();
        }

        public void SelectComponent(StandInVBComponent c)
        {
            selected = c;
            activeProject = c.Project;
        }

        public StandInWindow ShowCodeWindow(StandInVBComponent c, int line = 1)
        {
            var window = ComponentWindow(c, vbext_WindowType.vbext_wt_CodeWindow);
            window.CodePane.SetSelection(line);
            Activate(window);
            return window;
        }

        public StandInWindow ShowDesigner(StandInVBComponent c)
        {
            if (c.DesignerStandIn == null) throw new InvalidOperationException(c.Name + " has no designer.");
            var window = ComponentWindow(c, vbext_WindowType.vbext_wt_Designer);
            Activate(window);
            return window;
        }

        private StandInWindow ComponentWindow(StandInVBComponent c, vbext_WindowType type)
        {
            var window = WindowsStandIn.Open.FirstOrDefault(w => w.Component == c && w.Type == type);
            if (window != null) return window;
            window = new StandInWindow(type, null, nextHandle++, c);
            WindowsStandIn.Add(window);
            return window;
        }

        public StandInWindow AddWindow(vbext_WindowType type, string caption)
        {
            var window = new StandInWindow(type, caption, nextHandle++);
            WindowsStandIn.Add(window);
            return window;
        }

        public void Activate(StandInWindow window)
        {
            if (window.Closed) throw new InvalidOperationException("The window is closed.");
            activeWindow = window;
            if (window.CodePane != null) activePane = window.CodePane;
            if (window.Component != null) SelectComponent(window.Component);
        }

        public StandInAddIn AddAddIn(string progId)
        {
            var addIn = new StandInAddIn(progId);
            addIns.Add(addIn);
            return addIn;
        }

        public StandInAddIn Addins(string progId) =>
            addIns.FirstOrDefault(a => a.ProgId.Equals(progId, VbeRules.NoCase)) ?? throw VbeRules.Fail("Subscript out of range", 9);
    }

    public class StandInWindow : ComObject, Window
    {
        static StandInWindow() { RegisterComClass(); }

        private readonly string caption;
        private bool visible = true;

        internal StandInWindow(vbext_WindowType type, string caption, int hWnd, StandInVBComponent component = null,
            System.Windows.Forms.Form frame = null)
        {
            Type = type;
            this.caption = caption;
            HWnd = hWnd;
            Component = component;
            Frame = frame;
            if (type == vbext_WindowType.vbext_wt_CodeWindow && component != null) CodePane = new StandInCodePane(component.CodeModuleStandIn);
        }

        public vbext_WindowType Type { get; }
        public int HWnd { get; }
        public Window LinkedWindowFrame => null;
        public StandInVBComponent Component { get; }
        public StandInCodePane CodePane { get; }
        public System.Windows.Forms.Form Frame { get; }
        internal bool Closed { get; private set; }

        public string Caption => Component == null ? caption
            : $"{Component.Project.Name} - {Component.Name} ({(Type == vbext_WindowType.vbext_wt_Designer ? "UserForm" : "Code")})";

        public bool Visible
        {
            get => !Closed && (Frame?.Visible ?? visible);
            set
            {
                if (Closed) throw VbeRules.Fail("The window is closed");
                if (Frame != null) Frame.Visible = value; else visible = value;
            }
        }

        public void Close()
        {
            if (Closed) return;
            Closed = true;
            if (Frame == null) return;
            Frame.Hide();
            Frame.Dispose();
        }
    }

    public class StandInWindows : ComObject, Windows
    {
        static StandInWindows() { RegisterComClass(); }

        private readonly List<StandInWindow> items = new List<StandInWindow>();

        internal List<StandInWindow> Open
        {
            get
            {
                items.RemoveAll(w => w.Closed);
                return items.ToList();
            }
        }

        internal void Add(StandInWindow window) => items.Add(window);

        public int Count => Open.Count;
        public IEnumerator GetEnumerator() => Open.GetEnumerator();

        public Window Item(object index)
        {
            var open = Open;
            return open[VbeRules.Position(index, open.Count, 1)];
        }

        public Window CreateToolWindow(AddIn AddInInst, string ProgId, string Caption, string GuidPosition, ref object DocObj)
        {
            string Read(string key, string name)
            {
                using (var k = Registry.CurrentUser.OpenSubKey(key)) return k?.GetValue(name) as string;
            }
            string clsid = Read(@"Software\Classes\" + ProgId + @"\CLSID", "");
            string server = @"Software\Classes\CLSID\" + clsid + @"\InprocServer32";
            string cls = clsid == null ? null : Read(server, "Class"), asm = clsid == null ? null : Read(server, "Assembly");
            if (cls == null) throw VbeRules.Fail("ActiveX component can't create object: " + ProgId, 429);
            Type type = (asm == null ? null : System.Type.GetType(cls + ", " + asm))
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(cls)).FirstOrDefault(t => t != null);
            var control = (type == null ? null : Activator.CreateInstance(type)) as System.Windows.Forms.Control
                ?? throw VbeRules.Fail("ActiveX component can't create object: " + ProgId, 429);

            var frame = new System.Windows.Forms.Form { Text = Caption, ClientSize = new System.Drawing.Size(480, 240), ShowInTaskbar = false };
            frame.Controls.Add(control);
            frame.Show();
            Win32.SetParent(control.Handle, frame.Handle);
            EventHandler fit = (s, e) => Win32.MoveWindow(frame.Handle, 0, 0, frame.ClientSize.Width, frame.ClientSize.Height, true);
            fit(frame, EventArgs.Empty);
            frame.Resize += fit;

            var window = new StandInWindow(vbext_WindowType.vbext_wt_ToolWindow, Caption, unchecked((int)frame.Handle.ToInt64()), null, frame);
            items.Add(window);
            DocObj = control;
            return window;
        }
    }

    public class StandInAddIn : ComObject, AddIn
    {
        static StandInAddIn() { RegisterComClass(); }

        internal StandInAddIn(string progId) { ProgId = progId; }

        public string ProgId { get; }
        public object Object { get; set; }
    }

    public class StandInVBProject : ComObject, VBProject
    {
        static StandInVBProject() { RegisterComClass(); }

        private readonly List<StandInVBComponent> components = new List<StandInVBComponent>();

        private StandInVBProject() { }

        internal static StandInVBProject Create(string name)
        {
            var project = new StandInVBProject { Name = name };
            project.Self = project;
            project.CollectionStandIn = new StandInVBComponents(project);
            return project;
        }

        internal StandInVBProject Self { get; private set; }
        internal StandInVBComponents CollectionStandIn { get; private set; }

        public string Name { get; set; }
        public bool Locked { get; set; }
        public vbext_ProjectProtection Protection => Locked ? vbext_ProjectProtection.vbext_pp_locked : vbext_ProjectProtection.vbext_pp_none;
        public VBComponents VBComponents => Locked ? throw VbeRules.Fail("Project is unviewable", 50289) : CollectionStandIn;
        public References References => ReferencesStandIn;
        public StandInReferences ReferencesStandIn { get; } = new StandInReferences();
        public IReadOnlyList<StandInVBComponent> Components => components.ToList();

        public StandInVBComponent AddComponent(string name, vbext_ComponentType type)
        {
            CheckComponentName(name, null);
            var c = StandInVBComponent.Create(Self, name, type);
            components.Add(c);
            return c;
        }

        internal void CheckComponentName(string name, string oldName)
        {
            if (!VbeRules.IsName(name)) throw VbeRules.Fail("Invalid component name: " + name, 380);
            if (!name.Equals(oldName, VbeRules.NoCase) && components.Any(c => c.Name.Equals(name, VbeRules.NoCase)))
                throw VbeRules.Fail("Name conflicts with existing module, project, or object library: " + name, 32813);
        }

        public StandInVBComponent Import(string path)
        {
            string[] lines = File.ReadAllLines(path);
            vbext_ComponentType type;
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".bas": type = vbext_ComponentType.vbext_ct_StdModule; break;
                case ".cls": type = vbext_ComponentType.vbext_ct_ClassModule; break;
                case ".frm": type = vbext_ComponentType.vbext_ct_MSForm; break;
                case ".doccls": type = vbext_ComponentType.vbext_ct_Document; break;
                default: throw new ArgumentException("Not a module file: " + path);
            }
            var name = lines.Select(l => Regex.Match(l, "^\\s*Attribute\\s+VB_Name\\s*=\\s*\"(.*)\"")).FirstOrDefault(m => m.Success);
            var c = AddComponent(name != null ? name.Groups[1].Value : Path.GetFileNameWithoutExtension(path), type);
            int i = 0;
            while (i < lines.Length)
            {
                string t = lines[i].Trim();
                if (t.StartsWith("VERSION ", VbeRules.NoCase) || t.StartsWith("Attribute ", VbeRules.NoCase)) i++;
                else if (Regex.IsMatch(t, @"^Begin\b", RegexOptions.IgnoreCase))
                {
                    i++;
                    StandInUserForm.ReadBlock(c.DesignerStandIn, lines, ref i);
                }
                else break;
            }
            c.CodeModuleStandIn.Text = string.Join("\r\n", lines.Skip(i).Where(l => !l.TrimStart().StartsWith("Attribute ", VbeRules.NoCase)));
            return c;
        }
    }

    public class StandInVBComponents : ComObject, VBComponents
    {
        static StandInVBComponents() { RegisterComClass(); }

        private readonly StandInVBProject project;

        internal StandInVBComponents(StandInVBProject project) { this.project = project; }

        public VBProject Parent => project;
        public int Count => project.Components.Count;
        public IEnumerator GetEnumerator() => project.Components.GetEnumerator();

        public VBComponent Item(object index)
        {
            var all = project.Components;
            if (index is string name)
                return all.FirstOrDefault(c => c.Name.Equals(name, VbeRules.NoCase)) ?? throw VbeRules.Fail("Subscript out of range", 9);
            return all[VbeRules.Position(index, all.Count, 1)];
        }
    }

    public class StandInVBComponent : ComObject, VBComponent
    {
        static StandInVBComponent() { RegisterComClass(); }

        private string name;

        private StandInVBComponent() { }

        internal static StandInVBComponent Create(StandInVBProject project, string name, vbext_ComponentType type)
        {
            var c = new StandInVBComponent();
            c.Setup(c, project, name, type);
            return c;
        }

        private void Setup(StandInVBComponent self, StandInVBProject project, string name, vbext_ComponentType type)
        {
            Project = project;
            this.name = name;
            Type = type;
            CodeModuleStandIn = new StandInCodeModule(self);
            var properties = new List<StandInProperty>();
            if (type == vbext_ComponentType.vbext_ct_MSForm)
            {
                var form = DesignerStandIn = StandInUserForm.Create(name);
                properties.Add(new StandInProperty("Width", () => form.Width, v => form.Width = Convert.ToDouble(v)));
                properties.Add(new StandInProperty("Height", () => form.Height, v => form.Height = Convert.ToDouble(v)));
            }
            PropertiesStandIn = new StandInProperties(properties);
        }

        public VBComponents Collection => Project.CollectionStandIn;
        public CodeModule CodeModule => CodeModuleStandIn;
        public vbext_ComponentType Type { get; private set; }
        public Properties Properties => PropertiesStandIn;
        public object Designer => DesignerStandIn;
        public string DesignerID => DesignerStandIn != null ? "Forms.Form" : "";
        public StandInCodeModule CodeModuleStandIn { get; private set; }
        public StandInUserForm DesignerStandIn { get; private set; }
        public StandInVBProject Project { get; private set; }
        internal StandInProperties PropertiesStandIn { get; private set; }

        public string Name
        {
            get => name;
            set
            {
                Project.CheckComponentName(value, name);
                name = value;
                if (DesignerStandIn != null) DesignerStandIn.Name = value;
            }
        }
    }

    public class StandInCodeModule : ComObject, CodeModule
    {
        static StandInCodeModule() { RegisterComClass(); }

        private static readonly Regex ProcStart = new Regex(
            @"^(?:(?:Public|Private|Friend)\s+)?(?:Static\s+)?(Sub|Function|Property\s+Get|Property\s+Let|Property\s+Set)\s+(\w+)",
            RegexOptions.IgnoreCase);
        private static readonly Regex ProcEnd = new Regex(@"^End\s+(?:Sub|Function|Property)\b", RegexOptions.IgnoreCase);

        private readonly StandInVBComponent component;
        private List<string> lines = new List<string>();

        internal StandInCodeModule(StandInVBComponent component) { this.component = component; }

        public VBComponent Parent => component;
        public string Name { get => component.Name; set => component.Name = value; }
        public int CountOfLines => lines.Count;
        public IReadOnlyList<string> AllLines => lines.ToList();

        public string Text
        {
            get => string.Join("\r\n", lines);
            set
            {
                lines = VbeRules.SplitLines(value).ToList();
                if (lines[lines.Count - 1].Length == 0) lines.RemoveAt(lines.Count - 1);
            }
        }

        [System.Runtime.CompilerServices.IndexerName("Lines")]
        public string this[int StartLine, int Count]
        {
            get
            {
                if (Count == 0) return "";
                CheckLine(StartLine, Count < 0 ? -1 : 1);
                return string.Join("\r\n", lines.Skip(StartLine - 1).Take(Count));
            }
        }

        public void InsertLines(int Line, string String)
        {
            if (Line != lines.Count + 1) CheckLine(Line, 1);
            lines.InsertRange(Line - 1, VbeRules.LayOut(String));
        }

        public void DeleteLines(int StartLine, int Count = 1)
        {
            CheckLine(StartLine, Count);
            lines.RemoveRange(StartLine - 1, Count);
        }

        public void ReplaceLine(int Line, string String)
        {
            CheckLine(Line, 1);
            lines.RemoveAt(Line - 1);
            lines.InsertRange(Line - 1, VbeRules.LayOut(String));
        }

        private void CheckLine(int start, int count)
        {
            if (start < 1 || count < 0 || start + count - 1 > lines.Count) throw VbeRules.Fail("Invalid procedure call or argument");
        }

        private List<(string Name, vbext_ProcKind Kind, int Start, int Body, int End)> Procedures()
        {
            var procs = new List<(string Name, vbext_ProcKind Kind, int Start, int Body, int End)>();
            int lastCode = 0;
            for (int n = 1; n <= lines.Count; n++)
            {
                string t = lines[n - 1].Trim();
                var m = ProcStart.Match(t);
                if (m.Success)
                {
                    int end = n + 1;
                    while (end < lines.Count && !ProcEnd.IsMatch(lines[end - 1].Trim())) end++;
                    end = Math.Min(end, lines.Count);
                    string word = m.Groups[1].Value.ToLowerInvariant();
                    var kind = word.EndsWith(" get") ? vbext_ProcKind.vbext_pk_Get : word.EndsWith(" let") ? vbext_ProcKind.vbext_pk_Let
                        : word.EndsWith(" set") ? vbext_ProcKind.vbext_pk_Set : vbext_ProcKind.vbext_pk_Proc;
                    procs.Add((m.Groups[2].Value, kind, lastCode + 1, n, end));
                    lastCode = n = end;
                }
                else if (t.Length > 0 && !t.StartsWith("'") && !Regex.IsMatch(t, @"^Rem\b", RegexOptions.IgnoreCase)) lastCode = n;
            }
            if (procs.Count > 0)
            {
                var last = procs[procs.Count - 1];
                while (last.End < lines.Count && lines[last.End].Trim().Length == 0) last.End++;
                procs[procs.Count - 1] = last;
            }
            return procs;
        }

        private (string Name, vbext_ProcKind Kind, int Start, int Body, int End) Procedure(string name, vbext_ProcKind kind)
        {
            var proc = Procedures().FirstOrDefault(p => p.Kind == kind && p.Name.Equals(name, VbeRules.NoCase));
            return proc.Name != null ? proc : throw VbeRules.Fail("Sub or Function not defined", 35);
        }

        public int CountOfDeclarationLines
        {
            get
            {
                var procs = Procedures();
                return procs.Count == 0 ? lines.Count : procs[0].Start - 1;
            }
        }

        public string get_ProcOfLine(int Line, out vbext_ProcKind ProcKind)
        {
            CheckLine(Line, 1);
            var proc = Procedures().FirstOrDefault(p => Line >= p.Start && Line <= p.End);
            ProcKind = proc.Name == null ? vbext_ProcKind.vbext_pk_Proc : proc.Kind;
            return proc.Name;
        }

        public int get_ProcCountLines(string ProcName, vbext_ProcKind ProcKind)
        {
            var proc = Procedure(ProcName, ProcKind);
            return proc.End - proc.Start + 1;
        }

        public int get_ProcBodyLine(string ProcName, vbext_ProcKind ProcKind) => Procedure(ProcName, ProcKind).Body;
    }

    public class StandInCodePane : ComObject, CodePane
    {
        static StandInCodePane() { RegisterComClass(); }

        private readonly StandInCodeModule module;
        private int line = 1, column = 1;

        internal StandInCodePane(StandInCodeModule module) { this.module = module; }

        public CodeModule CodeModule => module;

        public void GetSelection(out int StartLine, out int StartColumn, out int EndLine, out int EndColumn)
        {
            StartLine = EndLine = line;
            StartColumn = EndColumn = column;
        }

        public void SetSelection(int line, int column = 1)
        {
            this.line = line;
            this.column = column;
        }
    }

    public class StandInProperties : ComObject, Properties
    {
        static StandInProperties() { RegisterComClass(); }

        private readonly List<StandInProperty> items;

        internal StandInProperties(List<StandInProperty> items) { this.items = items; }

        public IEnumerator GetEnumerator() => items.GetEnumerator();

        public Property Item(object index)
        {
            if (index is string name)
                return items.FirstOrDefault(p => p.Name.Equals(name, VbeRules.NoCase)) ?? throw VbeRules.Fail("Invalid procedure call or argument");
            return items[VbeRules.Position(index, items.Count, 1)];
        }
    }

    public class StandInProperty : ComObject, Property
    {
        static StandInProperty() { RegisterComClass(); }

        private readonly Func<object> read;
        private readonly Action<object> write;

        internal StandInProperty(string name, Func<object> read, Action<object> write)
        {
            Name = name;
            this.read = read;
            this.write = write;
        }

        internal string Name { get; }

        public dynamic Value
        {
            get => read();
            set => write((object)value);
        }
    }

    public class StandInReferences : ComObject, References
    {
        static StandInReferences() { RegisterComClass(); }

        private readonly List<StandInReference> items = new List<StandInReference>();

        public int Count => items.Count;
        public IEnumerator GetEnumerator() => items.ToList().GetEnumerator();
        public Reference Item(object index) => items[VbeRules.Position(index, items.Count, 1)];

        public Reference AddFromGuid(string Guid, int Major, int Minor)
        {
            if (items.Any(r => r.Guid.Equals(Guid, VbeRules.NoCase)))
                throw VbeRules.Fail("Name conflicts with existing module, project, or object library", 32813);
            var reference = new StandInReference(Guid);
            items.Add(reference);
            return reference;
        }

        public void Remove(Reference Reference)
        {
            if (items.RemoveAll(r => r.Guid.Equals(Reference?.Guid, VbeRules.NoCase)) == 0) throw VbeRules.Fail("Subscript out of range", 9);
        }
    }

    public class StandInReference : ComObject, Reference
    {
        static StandInReference() { RegisterComClass(); }

        internal StandInReference(string guid) { Guid = guid; }

        public string Guid { get; }
    }
}
