// Stand-in: the Excel objects the add-in uses (application, workbooks, sheets, ActiveX controls on
// sheets, the macro recorder's dialog) and the ribbon objects, for the stand-in host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Vbe.Interop;

namespace VBEHost
{
    public class StandInExcel : ComObject, Microsoft.Office.Interop.Excel.Application
    {
        static StandInExcel() { RegisterComClass(); }

        private readonly StandInVBE vbe;
        private StandInWorkbook activeWorkbook;
        private object selection;
        private StandInWorkbook recordWorkbook;
        private StandInCodeModule recordModule;
        private int nextBook = 2;
        private int nextMacro = 1;

        public StandInExcel(StandInVBE vbe)
        {
            this.vbe = vbe;
            WorkbooksStandIn = new StandInWorkbooks();
            Dialogs = new StandInDialogs(RecordMacroDialog);
            CommandBarsStandIn = StandInCommandBars.ForExcel();
            CommandBarsStandIn.LabelMso = id => id != "MacroRecord" ? id : Recording ? "Stop Recording" : "Record Macro...";
            CommandBarsStandIn.ExecuteMsoHandler = id =>
            {
                // Ids other than MacroRecord do nothing here, where Excel runs the named command.
                if (id != "MacroRecord") return;
                if (Recording) StopRecording();
                else StartRecording("Macro" + nextMacro++, false);
            };
        }

        public VBE VBE => vbe;
        public CommandBars CommandBars => CommandBarsStandIn;
        public StandInCommandBars CommandBarsStandIn { get; }
        public Workbooks Workbooks => WorkbooksStandIn;
        public StandInWorkbooks WorkbooksStandIn { get; }
        public dynamic ActiveWorkbook => activeWorkbook;
        public dynamic ActiveSheet => activeWorkbook == null ? null : activeWorkbook.ActiveSheetStandIn;
        public dynamic Selection => selection;
        public Dialogs Dialogs { get; }
        public bool Recording => recordModule != null;

        public StandInWorkbook AddWorkbook(string name)
        {
            var project = vbe.AddProject("VBAProject");
            project.AddComponent("ThisWorkbook", vbext_ComponentType.vbext_ct_Document);
            var wkb = new StandInWorkbook(name, project);
            wkb.Self = wkb;
            wkb.Closing = Closed;
            WorkbooksStandIn.Items.Add(wkb);
            activeWorkbook = wkb;
            return wkb;
        }

        public void Activate(StandInWorkbook wkb) => activeWorkbook = wkb;

        public void Activate(StandInWorksheet sheet)
        {
            activeWorkbook = sheet.Workbook;
            activeWorkbook.ActiveSheetStandIn = sheet;
        }

        public void Select(object selection) => this.selection = selection;

        public void RecordLine(string vbaLine)
        {
            if (!Recording) return;
            CodeModule module = recordModule;
            module.InsertLines(module.CountOfLines, "    " + vbaLine);
        }

        public void StopRecording()
        {
            recordModule = null;
            recordWorkbook = null;
        }

        private bool RecordMacroDialog(object name, object where)
        {
            var newWorkbook = StandInCommandBars.Given(where) && Convert.ToInt32(where) == 2;
            return StartRecording(StandInCommandBars.Given(name) ? (string)name : "Macro" + nextMacro++, newWorkbook);
        }

        private bool StartRecording(string name, bool newWorkbook)
        {
            if (Recording || !newWorkbook && activeWorkbook == null) return false;
            var wkb = newWorkbook ? AddWorkbook("Book" + nextBook++) : activeWorkbook;
            var names = new HashSet<string>(wkb.Project.Components.Select(c => ((VBComponent)c).Name), StringComparer.OrdinalIgnoreCase);
            var n = 1;
            while (names.Contains("Module" + n)) n++;
            recordModule = wkb.Project.AddComponent("Module" + n, vbext_ComponentType.vbext_ct_StdModule).CodeModuleStandIn;
            recordWorkbook = wkb;
            CodeModule module = recordModule;
            module.InsertLines(module.CountOfLines + 1,
                string.Join("\r\n", "Sub " + name + "()", "'", "' " + name + " Macro", "'", "", "'", "End Sub"));
            return true;
        }

        private void Closed(StandInWorkbook wkb)
        {
            if (ReferenceEquals(wkb, recordWorkbook)) StopRecording();
            WorkbooksStandIn.Items.RemoveAll(w => ReferenceEquals(w, wkb));
            vbe.RemoveProject(wkb.Project);
            if (ReferenceEquals(wkb, activeWorkbook)) activeWorkbook = WorkbooksStandIn.Items.LastOrDefault();
        }
    }

    public class StandInWorkbooks : ComObject, Workbooks
    {
        static StandInWorkbooks() { RegisterComClass(); }

        internal List<StandInWorkbook> Items { get; } = new List<StandInWorkbook>();

        public Workbook this[object Index]
        {
            get
            {
                var wkb = Index is string name
                    ? Items.FirstOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase))
                    : Items.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                return wkb ?? throw new COMException("Subscript out of range", unchecked((int)0x800A0009));
            }
        }

        public int Count => Items.Count;

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class StandInWorkbook : ComObject, Workbook
    {
        static StandInWorkbook() { RegisterComClass(); }

        private readonly List<StandInWorksheet> sheets = new List<StandInWorksheet>();
        private bool closed;

        internal StandInWorkbook(string name, StandInVBProject project)
        {
            Name = name;
            Project = project;
        }

        internal StandInWorkbook Self { get; set; }
        internal Action<StandInWorkbook> Closing { get; set; }
        internal StandInWorksheet ActiveSheetStandIn { get; set; }

        public string Name { get; }
        public StandInVBProject Project { get; }
        public IReadOnlyList<StandInWorksheet> Sheets => sheets.AsReadOnly();
        public bool HasVBProject => true;
        public VBProject VBProject => Project;

        public event WorkbookEvents_BeforeCloseEventHandler BeforeClose;

        /// <summary>
        /// SaveChanges, Filename and RouteWorkbook are ignored. Nothing is saved and no prompt is
        /// shown, whereas Excel may ask whether to save a changed workbook.
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            if (closed) throw new COMException("Object has been closed", unchecked((int)0x800A01A8));
            var cancel = false;
            BeforeClose?.Invoke(ref cancel);
            if (cancel) return;
            closed = true;
            Closing(Self);
        }

        public StandInWorksheet AddSheet(string name, string codeName)
        {
            var sheet = new StandInWorksheet(name, Project.AddComponent(codeName, vbext_ComponentType.vbext_ct_Document));
            sheet.Workbook = Self;
            sheets.Add(sheet);
            if (ActiveSheetStandIn == null) ActiveSheetStandIn = sheet;
            return sheet;
        }
    }

    public class StandInWorksheet : ComObject, Worksheet
    {
        static StandInWorksheet() { RegisterComClass(); }

        private readonly StandInVBComponent component;
        private readonly List<StandInOLEObject> oleObjects = new List<StandInOLEObject>();

        internal StandInWorksheet(string name, StandInVBComponent component)
        {
            Name = name;
            this.component = component;
        }

        internal StandInWorkbook Workbook { get; set; }

        public string Name { get; }
        public string CodeName => ((VBComponent)component).Name;
        public IReadOnlyList<StandInOLEObject> OLEObjects => oleObjects.AsReadOnly();

        public StandInOLEObject AddOLEObject(string name, string progId)
        {
            var ole = new StandInOLEObject(progId);
            ole.Self = ole;
            ole.Siblings = oleObjects;
            ole.Name = name;
            oleObjects.Add(ole);
            return ole;
        }
    }

    public class StandInOLEObject : ComObject, OLEObject
    {
        static StandInOLEObject() { RegisterComClass(); }

        private string name = "";
        private StandInShapeRange shapeRange;

        internal StandInOLEObject(string progId) { ProgId = progId; }

        internal StandInOLEObject Self { get; set; }
        internal List<StandInOLEObject> Siblings { get; set; }

        public string ProgId { get; }

        public string Name
        {
            get => name;
            set
            {
                if (string.IsNullOrEmpty(value) || !value.All(c => char.IsLetterOrDigit(c) || c == '_')
                    || Siblings.Any(o => !ReferenceEquals(o, Self) && string.Equals(o.Name, value, StringComparison.OrdinalIgnoreCase)))
                    throw new COMException("Unable to set the Name property of the OLEObject class", unchecked((int)0x800A03EC));
                name = value;
            }
        }

        public ShapeRange ShapeRange
        {
            get
            {
                if (shapeRange == null)
                {
                    shapeRange = new StandInShapeRange();
                    shapeRange.Ole = Self;
                }
                return shapeRange;
            }
        }
    }

    public class StandInShapeRange : ComObject, ShapeRange
    {
        static StandInShapeRange() { RegisterComClass(); }

        internal StandInOLEObject Ole { get; set; }

        public string Name
        {
            get => Ole.Name;
            set => Ole.Name = value;
        }
    }

    public class StandInRange : ComObject
    {
        static StandInRange() { RegisterComClass(); }

        public StandInRange(string address) { Address = address; }

        public string Address { get; }
    }

    public class StandInDialogs : ComObject, Dialogs
    {
        static StandInDialogs() { RegisterComClass(); }

        private readonly Func<object, object, bool> recordMacro;

        internal StandInDialogs(Func<object, object, bool> recordMacro) { this.recordMacro = recordMacro; }

        /// <summary>
        /// Only xlDialogRecordMacro gets a working Show. For every other dialog, Show returns False
        /// without showing anything, where Excel displays the built-in dialog.
        /// </summary>
        public Dialog this[XlBuiltInDialog Index] =>
            new StandInDialog(Index == XlBuiltInDialog.xlDialogRecordMacro ? recordMacro : null);

        public IEnumerator GetEnumerator() => Enumerable.Empty<Dialog>().GetEnumerator();
    }

    public class StandInDialog : ComObject, Dialog
    {
        static StandInDialog() { RegisterComClass(); }

        private readonly Func<object, object, bool> show;

        internal StandInDialog(Func<object, object, bool> show) { this.show = show; }

        /// <summary>
        /// Only Arg1 and Arg3 reach the callback, and Arg2 and Arg4 are ignored, unlike Excel,
        /// which passes every argument to the dialog.
        /// </summary>
        public bool Show(object Arg1, object Arg2, object Arg3, object Arg4) => show != null && show(Arg1, Arg3);
    }

    public class StandInRibbonUI : ComObject, IRibbonUI
    {
        static StandInRibbonUI() { RegisterComClass(); }

        private readonly Action invalidated;

        public StandInRibbonUI(Action invalidated) { this.invalidated = invalidated; }

        /// <summary>
        /// Invalidate only calls the callback given to the constructor. Office instead queries the
        /// callbacks of every control again the next time the ribbon is drawn.
        /// </summary>
        public void Invalidate() => invalidated?.Invoke();
    }

    public class StandInRibbonControl : ComObject, IRibbonControl
    {
        static StandInRibbonControl() { RegisterComClass(); }

        public StandInRibbonControl(string id) { Id = id; }

        public string Id { get; }
    }
}
