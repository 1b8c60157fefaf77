// The example: does what the VBE (or Excel) does to start VBE Tools, then passes on the user's
// actions, typed one a line on standard input. "help" lists the commands.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Vbe.Interop;
using VBEHost;

[assembly: InternalsVisibleTo("VBETools.Tests")]

static class Program
{
    const string Help = @"Commands:
  load <file>                     import a module or form (.bas .cls .frm) into the active project
  code <component> [line]         open its code window with the cursor at the line
  design <component>              open its designer
  select <component>              select it in the project explorer
  pick [control ...]              select controls on the active designer (none: the form itself)
  click <bar>/<caption>/...       click a menu item or toolbar button
  choose <bar>/<caption> <item>   choose an item (its text may have spaces) of a combo box
  key <alt|shift+alt|ctrl+alt> <left|right|up|down>   press a hot key
  wait <milliseconds>             let time pass
  front <vbe|excel>               bring the VBE or Excel to the front
  sheetcontrol <name>             Excel: add an ActiveX control to the active sheet and select it
  record <line>                   Excel: do what the macro recorder writes as this line
  ribbon [click <id>]             Excel: print the ribbon buttons, or click one
  close <workbook>                Excel: close a workbook
  call <member> [argument ...]    call the add-in's object as VBA would (a method, else read a property)
  type <component> <text>         type a line at the end of a module's code
  print <component>               print a form's controls or a sheet's ActiveX controls, then the code
  bars                            print the command bars
  windows                         list the open windows
  quit                            unload the add-ins and stop";

    /// <summary>
    /// Marks the main thread as a single-threaded apartment, which COM objects and Windows Forms
    /// expect.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        // "--excel" anywhere among the arguments starts the Excel host instead of the bare VBE.
        var inExcel = args.Contains("--excel");
        // The VBETools assembly is registered before any Host exists and before LoadAddIns runs.
        Host.Register(Assembly.Load("VBETools"));
        var host = new Host(inExcel);
        host.LoadAddIns();
        Console.WriteLine((inExcel ? "Excel" : "VBE") + " started; type help for the commands.");
        string line;
        // Reads until standard input ends, so a piped script of commands runs to its end and the
        // add-ins are still unloaded.
        while ((line = Console.ReadLine()) != null)
        {
            // Splits at the first space only: "code Module1 12" gives the command "code" and the
            // rest "Module1 12".
            var words = line.Trim().Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            // quit leaves the loop rather than going through Run, so Unload below still runs.
            if (words[0] == "quit") break;
            try
            {
                Run(host, words[0], rest);
            }
            catch (Exception e)
            {
                // An exception never ends the loop; the inner exception is preferred because
                // method.Invoke in "call" wraps the add-in's own exception in a
                // TargetInvocationException.
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
            // Lets 50 ms pass after every command, failed ones included, as "wait" does.
            host.Wait(50);
        }
        host.Unload();
    }

    /// <summary>
    /// Internal rather than private, so the test assembly named by InternalsVisibleTo can drive
    /// commands directly.
    /// </summary>
    internal static void Run(Host host, string command, string rest)
    {
        var vbe = host.Vbe;
        // The first word of rest is matched exactly against the component names; with an empty
        // rest or no match, component is null.
        var component = rest.Length == 0 ? null : host.Project.Components.FirstOrDefault(c => c.Name == rest.Split(' ')[0]);
        switch (command)
        {
            case "help":
                Console.WriteLine(Help);
                break;
            case "load":
                host.Project.Import(Path.GetFullPath(rest));
                break;
            case "code":
                var parts = rest.Split(' ');
                // The line defaults to 1; a second word that is not a number throws, and Main
                // prints the error.
                vbe.ShowCodeWindow(component, parts.Length > 1 ? int.Parse(parts[1]) : 1);
                break;
            case "design":
                vbe.ShowDesigner(component);
                break;
            case "select":
                vbe.SelectComponent(component);
                break;
            case "pick":
                // The active window has to be a component window, whose DesignerStandIn is the
                // form the controls are picked on.
                var form = ((StandInWindow)((dynamic)vbe).ActiveWindow).Component.DesignerStandIn;
                // Each name is looked up with form.Find; an empty rest gives an empty array.
                Pick(form, rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(name => form.Find(name)).ToArray());
                break;
            case "click":
                Console.WriteLine(Control(host, rest).Click() ? "clicked" : "disabled");
                break;
            case "choose":
                // Captions and item texts may both contain spaces, so each space is tried in turn
                // as the split, and the first whose left part names a combo box wins; required is
                // false, so a left part naming nothing gives null instead of throwing. With
                // "Bar/My Box Item 2", "Bar/My" is tried first, then "Bar/My Box". When no space
                // fits, split stays 0 and the whole rest is taken as the path.
                var split = Enumerable.Range(0, rest.Length).Where(i => rest[i] == ' ')
                    .FirstOrDefault(i => Control(host, rest.Substring(0, i), false) is StandInCommandBarComboBox);
                Console.WriteLine(Control(host, split > 0 ? rest.Substring(0, split) : rest).Choose(rest.Substring(split + 1)) ? "chosen" : "disabled");
                break;
            case "key":
                var keyWords = rest.Split(' ');
                // "alt" gives 1, "shift+alt" gives 5, and any other word, ctrl+alt included, gives
                // 3.
                var modifiers = keyWords[0] == "alt" ? 1u : keyWords[0] == "shift+alt" ? 5u : 3u;
                // Key codes follow the array's order from 37: "left" 37, "up" 38, "right" 39,
                // "down" 40; an unknown word gives IndexOf's -1, so 36.
                var key = (uint)(37 + Array.IndexOf(new[] { "left", "up", "right", "down" }, keyWords[1]));
                Console.WriteLine(host.PressHotKey(modifiers, key) ? "pressed" : "no hot key");
                break;
            case "wait":
                host.Wait(int.Parse(rest));
                break;
            case "front":
                // Any word but "vbe" brings Excel to the front.
                host.BringToFront(rest == "vbe");
                break;
            case "sheetcontrol":
                var sheet = (StandInWorksheet)host.Excel.ActiveSheet;
                // A control already on the sheet with that name is reused, else one is added from
                // the Forms.CommandButton.1 class, so repeating the command selects the same
                // control.
                host.Excel.Select(sheet.OLEObjects.FirstOrDefault(o => o.Name == rest) ?? sheet.AddOLEObject(rest, "Forms.CommandButton.1"));
                break;
            case "record":
                host.Excel.RecordLine(rest);
                break;
            case "ribbon":
                // After a click the buttons are listed as well, so the click's effect on labels,
                // visibility and enabled state shows at once.
                if (rest.StartsWith("click ")) Console.WriteLine(host.ClickRibbon(rest.Substring(6)) ? "clicked" : "disabled");
                foreach (var button in host.Ribbon)
                    Console.WriteLine($"{button.Key}: \"{button.Value.Label}\" visible={button.Value.Visible} enabled={button.Value.Enabled}");
                break;
            case "close":
                ((dynamic)host.Excel.WorkbooksStandIn)[rest].Close(false);
                break;
            case "call":
                var callWords = rest.Split(' ');
                var target = host.AddInObject();
                // A method of that name is preferred; only when there is none is the name read as
                // a property, through its getter.
                var method = target.GetType().GetMethod(callWords[0]) ?? target.GetType().GetProperty(callWords[0]).GetGetMethod();
                var parameters = method.GetParameters();
                // Each parameter takes the word at its position after the member name, an enum by
                // its member's name and anything else through Convert.ChangeType; a parameter with
                // no word takes its declared default. For Foo(int n, string s = "x") and "call Foo
                // 3", the arguments are 3 and "x".
                var arguments = parameters.Select((p, i) => i + 1 < callWords.Length
                    ? (p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, callWords[i + 1]) : Convert.ChangeType(callWords[i + 1], p.ParameterType))
                    : p.DefaultValue).ToArray();
                var result = method.Invoke(target, arguments);
                // An array result prints one item a line; a null result prints nothing.
                if (result is Array array) foreach (var item in array) Console.WriteLine(item);
                else if (result != null) Console.WriteLine(result);
                break;
            case "type":
                var typed = rest.Split(new[] { ' ' }, 2);
                var module = component.CodeModuleStandIn;
                module.InsertLines(module.CountOfLines + 1, typed.Length > 1 ? typed[1] : "");
                break;
            case "print":
                if (component.DesignerStandIn != null)
                    foreach (var c in component.DesignerStandIn.AllControls)
                        Console.WriteLine($"[{c.Name}] Left {c.Left}, Top {c.Top}, Width {c.Width}, Height {c.Height}");
                if (host.Excel != null)
                    foreach (StandInWorkbook book in host.Excel.WorkbooksStandIn)
                        foreach (var sheetOfModule in book.Sheets.Where(s => book.Project == component.Project && s.CodeName == component.Name))
                            foreach (var oleObject in sheetOfModule.OLEObjects) Console.WriteLine($"[{oleObject.Name}]");
                Console.WriteLine(component.CodeModuleStandIn.Text);
                break;
            case "bars":
                Console.WriteLine(vbe.CommandBarsStandIn.Dump());
                if (host.Excel != null) Console.WriteLine(host.Excel.CommandBarsStandIn.Dump());
                break;
            case "windows":
                // The windows are dynamic, so Type and Caption are read late-bound, and the active
                // one is found by comparing each with the VBE's ActiveWindow.
                foreach (dynamic window in vbe.WindowsStandIn)
                    Console.WriteLine(window.Type + " " + window.Caption + (window == ((dynamic)vbe).ActiveWindow ? " (active)" : ""));
                break;
            default:
                Console.WriteLine("unknown command; type help");
                break;
        }
    }

    static dynamic Control(Host host, string path, bool required = true)
    {
        // Excel's bars are searched only when Excel is present and the VBE has no match. The
        // (object) cast gives the conditional a type, since a throw expression and a bare null
        // have none; with required false a miss returns null.
        return host.Vbe.CommandBarsStandIn.Find(path) ?? (host.Excel == null ? null : host.Excel.CommandBarsStandIn.Find(path))
            ?? (required ? throw new ArgumentException("no control " + path) : (object)null);
    }

    /// <summary>
    /// Selects the controls, each within its container: a control in a Frame or on a page is
    /// selected there, and its container in turn.
    /// </summary>
    static void Pick(StandInUserForm form, StandInControl[] controls)
    {
        // Controls whose parent is the form itself are selected in one call; the cast to object
        // makes the comparison by reference.
        form.Select(controls.Where(c => c.Parent == (object)form).ToArray());
        // The rest are grouped by parent, so each Frame or Page gets one Select call with all its
        // chosen controls; a group whose parent is neither is not selected.
        foreach (var group in controls.Where(c => c.Parent != (object)form).GroupBy(c => c.Parent))
        {
            if (group.Key is StandInFrame frame)
            {
                frame.Select(group.ToArray());
                // The frame is then picked in turn, so a frame inside a page or another frame
                // climbs up until it reaches the form.
                Pick(form, new StandInControl[] { frame });
            }
            else if (group.Key is StandInPage page)
            {
                page.Select(group.ToArray());
                // The MultiPage holding the page is searched for in form.Controls and picked in
                // turn; First throws when none there holds it.
                Pick(form, new StandInControl[] { form.Controls.OfType<StandInMultiPage>().First(m => m.Pages.Contains(page)) });
            }
        }
    }
}
