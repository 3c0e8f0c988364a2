// Stand-in for Revit itself, the host's part only: a console program that loads the add-in named in a Revit add-in
// manifest (.addin), calls OnStartup, prints the ribbon, opens a model file (the Revit stand-in's JSON) as the active
// document, raises Idling, then presses a ribbon button or runs a command class, with the selection, the answers to
// element picks and to TaskDialogs (a button; "+checked" also ticks its verification box) given on the command line;
// prints the Result and message, saves the model.
// The add-in runs with the current directory at "/" and culture ru-RU, as on the product's users' machines.
//
//   RevitHost --addin <SOLMEREN.addin> [--model model.json] [--press <button id> | --command <FullClassName>]
//             [--select 5,7] [--pick "5;7,8"] [--answer Yes+checked,No] [--save out.json]
//
// Exit code: 0 when the start (and the command) succeeded or were cancelled, 1 when the command (without one: the
// start) returned Failed, 2 on an exception (printed), 3 on a wrong command line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        var opt = new Dictionary<string, string>();
        for (int i = 0; i < args.Length; i += 2)
        {
            if (!new[] { "--addin", "--model", "--press", "--command", "--select", "--pick", "--answer", "--save" }.Contains(args[i]) || i + 1 >= args.Length)
                return Usage("unknown option or missing value: " + args[i]);
            opt[args[i]] = args[i + 1];
        }
        if (!opt.ContainsKey("--addin") || (opt.ContainsKey("--press") && opt.ContainsKey("--command")))
            return Usage("--addin is required; --press and --command exclude each other");
        string Full(string key) => opt.TryGetValue(key, out var p) ? Path.GetFullPath(p) : null;
        string manifest = Full("--addin"), model = Full("--model"), save = Full("--save");
        try
        {
            return Run(opt, manifest, model, save);
        }
        catch (Exception e)
        {
            Console.WriteLine("Exception: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
            return 2;
        }
    }

    static int Usage(string error)
    {
        Console.Error.WriteLine(error);
        Console.Error.WriteLine("usage: RevitHost --addin <file.addin> [--model model.json] [--press <button id> | --command <FullClassName>] " +
                                "[--select 5,7] [--pick \"5;7,8\"] [--answer Yes+checked,No] [--save out.json]");
        return 3;
    }

    static int Run(Dictionary<string, string> opt, string manifest, string model, string save)
    {
        // the manifest: <RevitAddIns><AddIn Type="Application"><Assembly>…</Assembly><FullClassName>…</FullClassName></AddIn></RevitAddIns>
        var addins = XDocument.Load(manifest).Root.Elements("AddIn").ToList();
        string AssemblyOf(XElement a)
        {
            var p = ((string)a.Element("Assembly")).Trim();
            return Path.IsPathRooted(p) ? p : Path.Combine(Path.GetDirectoryName(manifest), p);
        }
        var appAddin = addins.First(a => (string)a.Attribute("Type") == "Application");

        // as Revit runs add-ins on the users' machines
        var ru = new CultureInfo("ru-RU");
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = ru;
        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ru;
        Environment.CurrentDirectory = "/";
        // as Revit does, an add-in's own dependencies are found in its folder, whatever version they ask for
        AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
        {
            var file = Path.Combine(Path.GetDirectoryName(AssemblyOf(appAddin)), new AssemblyName(e.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        };

        var app = new Autodesk.Revit.ApplicationServices.Application();
        var ctl = new UIControlledApplication(app);
        var external = (IExternalApplication)Activator.CreateInstance(
            Assembly.LoadFrom(AssemblyOf(appAddin)).GetType(((string)appAddin.Element("FullClassName")).Trim(), true), true);
        var started = external.OnStartup(ctl);
        Console.WriteLine("OnStartup: " + started);
        PrintRibbon(ctl);

        var uiapp = new UIApplication(app);
        if (model != null)
        {
            uiapp.ActiveUIDocument = new UIDocument(app.OpenDocumentFile(model));
            Console.WriteLine("Document: " + uiapp.ActiveUIDocument.Document.Title);
        }
        ctl.RaiseIdling(uiapp, new Autodesk.Revit.UI.Events.IdlingEventArgs());
        ExternalEvent.RunPending(uiapp);

        string type = null, assembly = null;
        if (opt.TryGetValue("--press", out var id))
        {
            var button = ctl.Panels.SelectMany(p => p.panel.Items)
                .SelectMany(i => i is PulldownButton pd ? pd.Buttons.Cast<RibbonItem>() : new[] { i })
                .OfType<PushButton>().FirstOrDefault(b => b.Name == id)
                ?? throw new ArgumentException("no push button with id " + id + " on the ribbon");
            type = button.ClassName;
            assembly = button.AssemblyName;
        }
        else if (opt.TryGetValue("--command", out type))
            assembly = AssemblyOf(addins.FirstOrDefault(a => ((string)a.Element("FullClassName"))?.Trim() == type) ?? appAddin);
        int code = started == Result.Failed ? 1 : 0;
        if (type != null)
        {
            var sel = uiapp.ActiveUIDocument?.Selection;
            if (opt.TryGetValue("--select", out var s))
                (sel ?? throw new ArgumentException("--select needs --model")).SetElementIds(Ids(s));
            if (opt.TryGetValue("--pick", out var picks) && picks.Length > 0)
                foreach (var pick in picks.Split(';'))
                    Autodesk.Revit.UI.Selection.Selection.Picks.Enqueue(Ids(pick).Select(e => e.Value).ToList());
            if (opt.TryGetValue("--answer", out var answers))
                foreach (var a in answers.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim().Split('+')))
                    TaskDialog.Answers.Enqueue(((TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), a[0], true), a.Length > 1 && a[1] == "checked"));
            var before = Text(sel);

            Console.WriteLine("Command: " + type);
            var command = (IExternalCommand)Activator.CreateInstance(Assembly.LoadFrom(assembly).GetType(type, true), true);
            string message = "";
            var result = command.Execute(new ExternalCommandData { Application = uiapp }, ref message, new ElementSet());
            Console.WriteLine("Result: " + result);
            if (!string.IsNullOrEmpty(message)) Console.WriteLine("Message: " + message);
            ExternalEvent.RunPending(uiapp);
            if (Text(sel) != before) Console.WriteLine("Selection: " + Text(sel));
            code = result == Result.Failed ? 1 : 0;
        }
        if (save != null)
        {
            (uiapp.ActiveUIDocument?.Document ?? throw new ArgumentException("--save needs --model")).Save(save);
            Console.WriteLine("Saved: " + save);
        }
        return code;
    }

    static List<ElementId> Ids(string list) =>
        list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(i => new ElementId(long.Parse(i.Trim(), CultureInfo.InvariantCulture))).ToList();

    static string Text(Autodesk.Revit.UI.Selection.Selection sel) =>
        sel == null ? "" : string.Join(",", sel.GetElementIds().Select(i => i.Value));

    static void PrintRibbon(UIControlledApplication ctl)
    {
        string Line(RibbonItem i) => i.Name + ": " + i.ItemText?.Replace("\r\n", " ").Replace("\n", " ") + (i is PushButton b ? " -> " + b.ClassName : "");
        foreach (var tab in ctl.Tabs.Concat(ctl.Panels.Select(p => p.tab)).Distinct())
        {
            Console.WriteLine("Tab: " + tab);
            foreach (var (_, panel) in ctl.Panels.Where(p => p.tab == tab))
            {
                Console.WriteLine("  Panel: " + panel.Name);
                foreach (var item in panel.Items)
                {
                    Console.WriteLine("    " + Line(item));
                    if (item is PulldownButton pd)
                        foreach (var b in pd.Buttons) Console.WriteLine("      " + Line(b));
                }
            }
        }
    }
}
