// Stand-in: the Office command bars of the VBE and of Excel (menus, toolbars, right-click bars and
// their controls) for the stand-in host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Core;

namespace VBEHost
{
    public class StandInCommandBars : ComObject, CommandBars
    {
        static StandInCommandBars() { RegisterComClass(); }

        private readonly List<StandInCommandBar> bars = new List<StandInCommandBar>();
        private int nextId = 1;

        public Func<string, string> LabelMso { get; set; }
        public Action<string> ExecuteMsoHandler { get; set; }

        public CommandBar this[object Index]
        {
            get
            {
                var bar = Index is string name
                    ? bars.FirstOrDefault(b => b.Name == name)
                    : bars.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                return bar ?? throw new COMException("Invalid procedure call or argument", unchecked((int)0x800A0005));
            }
        }

        public int Count => bars.Count;

        /// <summary>
        /// MenuBar and Temporary are ignored here. In Office, a Temporary bar is deleted when the
        /// host closes, and MenuBar set to True makes the new bar replace the active menu bar.
        /// </summary>
        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            var name = Given(Name) ? (string)Name : "Custom" + nextId;
            if (bars.Any(b => b.Name == name))
                throw new COMException("Invalid procedure call or argument", unchecked((int)0x800A0005));
            var position = Given(Position) ? (MsoBarPosition)Convert.ToInt32(Position) : MsoBarPosition.msoBarTop;
            return AddBar(name, position, false);
        }

        /// <summary>
        /// Without a LabelMso callback this returns the idMso itself, where Office returns the
        /// label of the built-in control.
        /// </summary>
        public string GetLabelMso(string idMso) => LabelMso != null ? LabelMso(idMso) : idMso;

        /// <summary>
        /// With no handler set, nothing runs, where Office executes the built-in control named by
        /// idMso.
        /// </summary>
        public void ExecuteMso(string idMso) => ExecuteMsoHandler?.Invoke(idMso);

        public IEnumerator GetEnumerator() => bars.ToList().GetEnumerator();

        public StandInCommandBar Bar(string name) => bars.FirstOrDefault(b => b.Name == name);

        public object Find(string path)
        {
            var parts = path.Split('/');
            object found = Bar(parts[0]);
            for (var i = 1; i < parts.Length && found != null; i++)
            {
                var controls = found is StandInCommandBar bar ? bar.ControlsStandIn
                    : found is StandInCommandBarPopup popup ? popup.ControlsStandIn : null;
                found = controls == null ? null : controls.Items.FirstOrDefault(c => c.Caption == parts[i]);
            }
            return found;
        }

        public string Dump()
        {
            var text = new StringBuilder();
            foreach (var bar in bars)
            {
                text.AppendLine($"{bar.Name} Id={bar.Id} Visible={bar.Visible} Position={bar.Position} RowIndex={bar.RowIndex} Top={bar.Top} Left={bar.Left}");
                bar.ControlsStandIn.Dump(text, 1);
            }
            return text.ToString();
        }

        public static StandInCommandBars ForVbe()
        {
            var cbs = new StandInCommandBars();
            var menu = cbs.AddBar("Menu Bar", MsoBarPosition.msoBarTop, true).ControlsStandIn;
            menu.AddPopup("&File", 30002);
            menu.AddPopup("&Edit", 30003);
            menu.AddPopup("&View", 30004);
            menu.AddPopup("&Insert", 30005);
            menu.AddPopup("F&ormat", 30006);
            menu.AddPopup("&Debug", 30165);
            menu.AddPopup("&Run", 30012);
            menu.AddPopup("&Tools", 30007);
            menu.AddPopup("&Add-Ins", 30038);
            menu.AddPopup("&Window", 30009).ControlsStandIn.AddButtons(("&Split", 302), ("Tile &Horizontally", 303), ("Tile &Vertically", 304), ("&Cascade", 305));
            menu.AddPopup("&Help", 30010);
            cbs.AddBar("Standard", MsoBarPosition.msoBarTop, true).ControlsStandIn
                .AddButtons(("&Save", 3), ("Cu&t", 21), ("&Copy", 19), ("&Paste", 22), ("&Undo", 128), ("&Redo", 129), ("Run Sub/UserForm", 186), ("&Break", 189), ("&Reset", 228));
            cbs.AddBar("MSForms Control", MsoBarPosition.msoBarPopup, false).ControlsStandIn
                .AddButtons(("Cu&t", 21), ("&Copy", 19), ("&Paste", 22), ("&Delete", 478), ("View &Code", 2558), ("&Properties", 222));
            return cbs;
        }

        public static StandInCommandBars ForExcel()
        {
            var cbs = new StandInCommandBars();
            var menu = cbs.AddBar("Worksheet Menu Bar", MsoBarPosition.msoBarTop, true).ControlsStandIn;
            menu.AddPopup("&File", 30002);
            menu.AddPopup("&Edit", 30003);
            menu.AddPopup("&View", 30004);
            menu.AddPopup("&Tools", 30007);
            menu.AddPopup("&Help", 30010);
            cbs.AddBar("Cell", MsoBarPosition.msoBarPopup, false).ControlsStandIn
                .AddButtons(("Cu&t", 21), ("&Copy", 19), ("&Paste", 22), ("&Insert...", 3181), ("&Delete...", 292));
            cbs.AddBar("ActiveX Control", MsoBarPosition.msoBarPopup, false).ControlsStandIn
                .AddButtons(("Cu&t", 21), ("&Copy", 19), ("&Paste", 22), ("&Properties", 222), ("&View Code", 488));
            return cbs;
        }

        internal StandInCommandBar AddBar(string name, MsoBarPosition position, bool visible)
        {
            var bar = new StandInCommandBar(name, nextId++, position, visible);
            bar.Self = bar;
            bar.Siblings = bars;
            bars.Add(bar);
            return bar;
        }

        internal static bool Given(object argument) => argument != null && !(argument is Missing);

        internal static COMException Dead() =>
            new COMException("The object has been deleted", unchecked((int)0x80004005));
    }

    public class StandInCommandBar : ComObject, CommandBar
    {
        static StandInCommandBar() { RegisterComClass(); }

        internal StandInCommandBar(string name, int id, MsoBarPosition position, bool visible)
        {
            Name = name;
            Id = id;
            Position = position;
            Visible = visible;
            ControlsStandIn = new StandInCommandBarControls();
        }

        internal StandInCommandBar Self { get; set; }
        internal List<StandInCommandBar> Siblings { get; set; }

        public CommandBarControls Controls => ControlsStandIn;
        internal StandInCommandBarControls ControlsStandIn { get; }
        public string Name { get; set; }
        public int Id { get; }
        public bool Visible { get; set; }
        public MsoBarPosition Position { get; set; }
        public int RowIndex { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
        public bool Deleted { get; private set; }

        public void Delete()
        {
            if (Deleted) throw StandInCommandBars.Dead();
            Deleted = true;
            Siblings.RemoveAll(b => ReferenceEquals(b, Self));
        }

        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive)
        {
            var recursive = StandInCommandBars.Given(Recursive) && Convert.ToBoolean(Recursive);
            return ControlsStandIn.Find(Type, Id, Tag, Visible, recursive);
        }
    }

    public class StandInCommandBarControls : ComObject, CommandBarControls
    {
        static StandInCommandBarControls() { RegisterComClass(); }

        internal List<StandInCommandBarControl> Items { get; } = new List<StandInCommandBarControl>();

        public CommandBarControl this[object Index]
        {
            get
            {
                StandInCommandBarControl control;
                if (Index is string caption)
                    control = Items.FirstOrDefault(c => c.Caption == caption)
                              ?? Items.FirstOrDefault(c => c.Caption.Replace("&", "") == caption.Replace("&", ""));
                else
                    control = Items.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                return control ?? throw new COMException("Invalid procedure call or argument", unchecked((int)0x800A0005));
            }
        }

        public int Count => Items.Count;

        /// <summary>
        /// Temporary is ignored. Only button, combo box and popup types are built. Any other type
        /// throws the invalid-argument error, including msoControlEdit and msoControlDropdown,
        /// which Office accepts.
        /// </summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            var type = StandInCommandBars.Given(Type) ? (MsoControlType)Convert.ToInt32(Type) : MsoControlType.msoControlButton;
            var id = StandInCommandBars.Given(Id) ? Convert.ToInt32(Id) : 1;
            StandInCommandBarControl control;
            switch (type)
            {
                case MsoControlType.msoControlButton: control = new StandInCommandBarButton(); break;
                case MsoControlType.msoControlComboBox: control = new StandInCommandBarComboBox(); break;
                case MsoControlType.msoControlPopup: control = new StandInCommandBarPopup(); break;
                default: throw new COMException("Invalid procedure call or argument", unchecked((int)0x800A0005));
            }
            control.Self = control;
            control.Siblings = Items;
            // An Id that names a built-in command is only stored. The control keeps an empty
            // caption and does nothing when clicked, where Office gives it the caption and
            // behaviour of that command.
            control.Id = id;
            if (StandInCommandBars.Given(Parameter)) control.Parameter = (string)Parameter;
            var before = StandInCommandBars.Given(Before) ? Convert.ToInt32(Before) : 0;
            if (before >= 1 && before <= Items.Count) Items.Insert(before - 1, control);
            else Items.Add(control);
            return control;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();

        internal StandInCommandBarPopup AddPopup(string caption, int id)
        {
            var popup = (StandInCommandBarPopup)Add(MsoControlType.msoControlPopup, id, Missing.Value, Missing.Value, true);
            popup.Caption = caption;
            return popup;
        }

        internal void AddButtons(params (string Caption, int Id)[] buttons)
        {
            foreach (var (caption, id) in buttons)
                Add(MsoControlType.msoControlButton, id, Missing.Value, Missing.Value, false).Caption = caption;
        }

        internal CommandBarControl Find(object type, object id, object tag, object visible, bool recursive)
        {
            foreach (var control in Items)
            {
                if ((!StandInCommandBars.Given(type) || control.Kind == (MsoControlType)Convert.ToInt32(type))
                    && (!StandInCommandBars.Given(id) || control.Id == Convert.ToInt32(id))
                    && (!StandInCommandBars.Given(tag) || control.Tag == (string)tag)
                    && (!StandInCommandBars.Given(visible) || !Convert.ToBoolean(visible) || control.Visible))
                    return control;
                if (recursive && control is StandInCommandBarPopup popup)
                {
                    var found = popup.ControlsStandIn.Find(type, id, tag, visible, true);
                    if (found != null) return found;
                }
            }
            return null;
        }

        internal void Dump(StringBuilder text, int depth)
        {
            foreach (var control in Items)
            {
                text.Append(new string(' ', depth * 2)).AppendLine(control.Describe());
                if (control is StandInCommandBarPopup popup) popup.ControlsStandIn.Dump(text, depth + 1);
            }
        }
    }

    public abstract class StandInCommandBarControl : ComObject, CommandBarControl
    {
        static StandInCommandBarControl() { RegisterComClass(); }

        internal StandInCommandBarControl Self { get; set; }
        internal List<StandInCommandBarControl> Siblings { get; set; }
        internal abstract MsoControlType Kind { get; }

        public int Id { get; internal set; }
        public string Caption { get; set; } = "";
        public string Tag { get; set; } = "";
        public string Parameter { get; set; } = "";
        public string TooltipText { get; set; } = "";
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool BeginGroup { get; set; }
        public bool Deleted { get; private set; }

        /// <summary>
        /// Temporary is ignored, so the control is removed from its list at once either way.
        /// </summary>
        public void Delete(object Temporary)
        {
            if (Deleted) throw StandInCommandBars.Dead();
            Deleted = true;
            Siblings.RemoveAll(c => ReferenceEquals(c, Self));
        }

        internal virtual string Describe() =>
            $"\"{Caption}\" {Kind.ToString().Substring(10)} Id={Id} Tag=\"{Tag}\" Parameter=\"{Parameter}\" Enabled={Enabled} Visible={Visible} BeginGroup={BeginGroup}";
    }

    public class StandInCommandBarButton : StandInCommandBarControl, CommandBarButton
    {
        static StandInCommandBarButton() { RegisterComClass(); }

        private _CommandBarButtonEvents_ClickEventHandler click;

        internal override MsoControlType Kind => MsoControlType.msoControlButton;

        public MsoButtonStyle Style { get; set; }

        event _CommandBarButtonEvents_ClickEventHandler CommandBarButton.Click
        {
            add => click += value;
            remove => click -= value;
        }

        public bool Click()
        {
            if (!Enabled || !Visible) return false;
            var cancelDefault = false;
            // A CancelDefault set by a handler is dropped, because no built-in action runs here.
            // In Office, leaving it False lets the control's built-in action run after the
            // handlers.
            click?.Invoke((CommandBarButton)Self, ref cancelDefault);
            return true;
        }

        internal override string Describe() => base.Describe() + $" Style={Style} TooltipText=\"{TooltipText}\"";
    }

    public class StandInCommandBarComboBox : StandInCommandBarControl, CommandBarComboBox
    {
        static StandInCommandBarComboBox() { RegisterComClass(); }

        private readonly List<string> items = new List<string>();
        private int listIndex;
        private string text = "";

        internal override MsoControlType Kind => MsoControlType.msoControlComboBox;

        public event _CommandBarComboBoxEvents_ChangeEventHandler Change;

        public MsoComboStyle Style { get; set; }

        public void AddItem(string Text, object Index)
        {
            var index = StandInCommandBars.Given(Index) ? Convert.ToInt32(Index) : 0;
            if (index >= 1 && index <= items.Count) items.Insert(index - 1, Text);
            else items.Add(Text);
        }

        public int ListIndex
        {
            get => listIndex;
            set
            {
                if (value < 0 || value > items.Count)
                    throw new COMException("Invalid procedure call or argument", unchecked((int)0x800A0005));
                listIndex = value;
                text = value == 0 ? "" : items[value - 1];
            }
        }

        public string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                listIndex = items.IndexOf(text) + 1;
            }
        }

        public bool Choose(string text)
        {
            var index = items.IndexOf(text) + 1;
            if (!Enabled || index == 0) return false;
            ListIndex = index;
            Change?.Invoke((CommandBarComboBox)Self);
            return true;
        }

        internal override string Describe() =>
            base.Describe() + $" Style={Style} Items=[{string.Join(", ", items.Select(i => "\"" + i + "\""))}] Text=\"{text}\"";
    }

    public class StandInCommandBarPopup : StandInCommandBarControl, CommandBarPopup
    {
        static StandInCommandBarPopup() { RegisterComClass(); }

        public StandInCommandBarPopup()
        {
            ControlsStandIn = new StandInCommandBarControls();
        }

        internal override MsoControlType Kind => MsoControlType.msoControlPopup;

        public CommandBarControls Controls => ControlsStandIn;
        internal StandInCommandBarControls ControlsStandIn { get; }
    }
}
