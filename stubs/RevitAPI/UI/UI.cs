// Stand-in for Autodesk Revit's API (RevitAPIUI.dll): the application, documents, selection with scripted picks,
// task dialogs that print and answer from a list, external events run on the next idle, and ribbon items.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class ControlledApplication
    {
        /// <summary>
        /// These are fixed values here; Revit reports its own installed version and build.
        /// </summary>
        public string VersionName { get; internal set; } = "Autodesk Revit 2024";
        public int VersionBuild { get; internal set; } = 20240315;
    }
    public partial class Application : ControlledApplication
    {
        public string SharedParametersFilename { get; set; } = "";
        public DefinitionFile OpenSharedParameterFile() => DefinitionFile.Read(SharedParametersFilename);
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();
    }
}

namespace Autodesk.Revit.Creation
{
    public partial class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet c) => new InstanceBinding(c);
        public Options NewGeometryOptions() => new Options();
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalCommand { Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements); }
    public interface IExternalApplication { Result OnStartup(UIControlledApplication application); Result OnShutdown(UIControlledApplication application); }

    public partial class ExternalCommandData
    {
        public UIApplication Application { get; set; }
        public View View => Application?.ActiveUIDocument?.Document.ActiveView;
    }

    public partial class UIApplication
    {
        public UIApplication(Autodesk.Revit.ApplicationServices.Application app) { Application = app; }
        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }
        /// <summary>
        /// Always zero, since there is no window, unlike Revit, which gives its main window's
        /// handle.
        /// </summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;
        public event EventHandler<Events.IdlingEventArgs> Idling;
        /// <summary>
        /// This Idling is raised only through RaiseIdling; the host raises the
        /// UIControlledApplication's Idling instead, while Revit raises both.
        /// </summary>
        internal void RaiseIdling(object sender, Events.IdlingEventArgs e) => Idling?.Invoke(sender, e);
    }

    public partial class UIDocument
    {
        public UIDocument(Document doc) { Document = doc; Selection = new Selection.Selection(doc); }
        public Document Document { get; }
        public Selection.Selection Selection { get; }
        public View ActiveView => Document.ActiveView;
    }

    public partial class UIControlledApplication
    {
        public UIControlledApplication(Autodesk.Revit.ApplicationServices.ControlledApplication app) { ControlledApplication = app; }
        public Autodesk.Revit.ApplicationServices.ControlledApplication ControlledApplication { get; }
        public event EventHandler<Events.IdlingEventArgs> Idling;
        /// <summary>
        /// Never raised in this stub, unlike Revit, which raises it before its dialogs show.
        /// </summary>
        public event EventHandler<Events.DialogBoxShowingEventArgs> DialogBoxShowing;
        public void RaiseIdling(object sender, Events.IdlingEventArgs e) => Idling?.Invoke(sender, e);
        public readonly List<(string tab, RibbonPanel panel)> Panels = new List<(string, RibbonPanel)>();
        public readonly List<string> Tabs = new List<string>();
        public void CreateRibbonTab(string name)
        {
            if (Tabs.Contains(name)) throw new Exceptions.ArgumentException("Tab with the same name exists already.");
            Tabs.Add(name);
        }
        /// <summary>
        /// There is no check that the tab exists or that the panel name is new on it; Revit throws
        /// for either.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string tab, string name) { var p = new RibbonPanel(name); Panels.Add((tab, p)); return p; }
        /// <summary>
        /// Panels without a tab go under a fixed tab name here, whereas Revit puts them on its
        /// Add-Ins tab.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string name) => CreateRibbonPanel("Надстройки", name);
    }

    public enum ContextualHelpType { None, Url, ContextId, ChmFile }
    public partial class ContextualHelp { public ContextualHelp(ContextualHelpType t, string path) { HelpType = t; HelpPath = path; } public ContextualHelpType HelpType { get; } public string HelpPath { get; } }

    // ribbon items, as far as the ribbon helper puts them on a panel
    public partial class RibbonPanel
    {
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }
        public string Title { get; set; }
        public bool Visible { get; set; } = true;
        public readonly List<RibbonItem> Items = new List<RibbonItem>();
        /// <summary>
        /// Item names are not checked for duplicates; Revit throws when the panel already has an
        /// item of that name.
        /// </summary>
        public RibbonItem AddItem(RibbonItemData data) { var i = data.Make(); Items.Add(i); return i; }
        public IList<RibbonItem> GetItems() => Items;
    }
    public abstract partial class RibbonItemData
    {
        protected RibbonItemData(string name, string text) { Name = name; Text = text; }
        public string Name { get; } public string Text { get; set; }
        public string ToolTip { get; set; }
        public object LargeImage { get; set; }
        public object Image { get; set; }
        internal abstract RibbonItem Make();
    }
    public partial class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text) { AssemblyName = assemblyName; ClassName = className; }
        public string AssemblyName { get; } public string ClassName { get; }
        internal override RibbonItem Make() => new PushButton(Name, Text) { AssemblyName = AssemblyName, ClassName = ClassName };
    }
    public partial class PulldownButtonData : RibbonItemData
    {
        public PulldownButtonData(string name, string text) : base(name, text) { }
        internal override RibbonItem Make() => new PulldownButton(Name, Text);
    }
    public abstract partial class RibbonItem
    {
        protected RibbonItem(string name, string text) { Name = name; ItemText = text; }
        public string Name { get; } public string ItemText { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public string ToolTip { get; set; }
        public object LargeImage { get; set; }
        public object Image { get; set; }
    }
    public partial class PushButton : RibbonItem
    {
        internal PushButton(string name, string text) : base(name, text) { }
        public string AssemblyName { get; internal set; } public string ClassName { get; internal set; }
    }
    public partial class PulldownButton : RibbonItem
    {
        internal PulldownButton(string name, string text) : base(name, text) { }
        public readonly List<PushButton> Buttons = new List<PushButton>();
        public PushButton AddPushButton(PushButtonData d) { var b = (PushButton)d.Make(); Buttons.Add(b); return b; }
        public IList<RibbonItem> GetItems() => Buttons.Cast<RibbonItem>().ToList();
    }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8, CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }
    [Flags] public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    // Prints itself; answers with the next of the host's answers (a button, and whether its verification box is ticked),
    // else its default button.
    public partial class TaskDialog
    {
        public static readonly Queue<(TaskDialogResult Button, bool Checked)> Answers = new Queue<(TaskDialogResult, bool)>();
        bool verificationChecked;
        public bool WasVerificationChecked() => verificationChecked;
        public static readonly List<string> Shown = new List<string>();
        public TaskDialog(string title) { Title = title; }
        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string ExpandedContent { get; set; }
        public string VerificationText { get; set; }
        public bool AllowCancellation { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.Ok;
        public TaskDialogResult DefaultButton { get; set; }
        public TaskDialogResult Show()
        {
            var text = string.Join("\n", new[] { MainInstruction, MainContent, ExpandedContent }.Where(s => !string.IsNullOrEmpty(s)));
            return Answer(Title, text, DefaultButton != TaskDialogResult.None ? DefaultButton
                : CommonButtons.HasFlag(TaskDialogCommonButtons.Ok) ? TaskDialogResult.Ok
                : CommonButtons.HasFlag(TaskDialogCommonButtons.Yes) ? TaskDialogResult.Yes : TaskDialogResult.Close, out verificationChecked);
        }
        public static TaskDialogResult Show(string title, string text) => Answer(title, text, TaskDialogResult.Close, out _);
        public static TaskDialogResult Show(string title, string text, TaskDialogCommonButtons buttons) =>
            Answer(title, text, buttons.HasFlag(TaskDialogCommonButtons.Ok) ? TaskDialogResult.Ok : buttons.HasFlag(TaskDialogCommonButtons.Yes) ? TaskDialogResult.Yes : TaskDialogResult.Close, out _);
        static TaskDialogResult Answer(string title, string text, TaskDialogResult byDefault, out bool ticked)
        {
            // A queued answer is returned even if the dialog offers no such button, which a user
            // in Revit could not do.
            var (r, c) = Answers.Count > 0 ? Answers.Dequeue() : (byDefault, false);
            ticked = c;
            Shown.Add(title + ": " + text);
            Console.WriteLine($"[TaskDialog] {title}: {text} -> {r}{(c ? "+checked" : "")}");
            return r;
        }
    }

    public interface IExternalEventHandler { void Execute(UIApplication app); string GetName(); }
    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }
    // Raised events run on the host's next idle.
    public partial class ExternalEvent : IDisposable
    {
        static readonly Queue<ExternalEvent> pending = new Queue<ExternalEvent>();
        readonly IExternalEventHandler handler;
        ExternalEvent(IExternalEventHandler h) { handler = h; }
        public static ExternalEvent Create(IExternalEventHandler h) => new ExternalEvent(h);
        /// <summary>
        /// Raising an event that is already waiting queues it again, so its handler runs twice;
        /// Revit returns Pending instead and runs it once.
        /// </summary>
        public ExternalEventRequest Raise() { pending.Enqueue(this); return ExternalEventRequest.Accepted; }
        public static void RunPending(UIApplication app) { while (pending.Count > 0) pending.Dequeue().handler.Execute(app); }
        public void Dispose() { }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement, Subelement }
    public interface ISelectionFilter { bool AllowElement(Element elem); bool AllowReference(Reference reference, XYZ position); }

    public partial class Selection
    {
        // The host's answers to picks: each entry is one pick (one element for PickObject, several for PickObjects).
        public static readonly Queue<List<long>> Picks = new Queue<List<long>>();
        readonly Document doc;
        List<ElementId> ids = new List<ElementId>();
        internal Selection(Document d) { doc = d; }
        public ICollection<ElementId> GetElementIds() => ids.ToList();
        public void SetElementIds(ICollection<ElementId> elementIds) => ids = elementIds.ToList();
        List<long> Next(string prompt)
        {
            Console.WriteLine("[Pick] " + prompt);
            if (Picks.Count == 0) throw new Exceptions.OperationCanceledException("The user aborted the pick operation.");
            return Picks.Dequeue();
        }
        Reference Ref(long id, ISelectionFilter f)
        {
            var e = doc.GetElement(new ElementId(id)) ?? throw new Exceptions.ArgumentException("no element " + id);
            // A rejected element cancels the pick here, whereas Revit simply does not let the user
            // pick it.
            if (f != null && !f.AllowElement(e)) throw new Exceptions.OperationCanceledException("The picked element is not allowed.");
            return new Reference(e);
        }
        public Reference PickObject(ObjectType t) => PickObject(t, null, "");
        public Reference PickObject(ObjectType t, string prompt) => PickObject(t, null, prompt);
        public Reference PickObject(ObjectType t, ISelectionFilter f) => PickObject(t, f, "");
        /// <summary>
        /// The object type is ignored and every pick yields a whole-element reference, whereas
        /// Revit gives face, edge or point references for those types; AllowReference is never
        /// called.
        /// </summary>
        public Reference PickObject(ObjectType t, ISelectionFilter f, string prompt) => Ref(Next(prompt)[0], f);
        public IList<Reference> PickObjects(ObjectType t) => PickObjects(t, null, "");
        public IList<Reference> PickObjects(ObjectType t, string prompt) => PickObjects(t, null, prompt);
        public IList<Reference> PickObjects(ObjectType t, ISelectionFilter f) => PickObjects(t, f, "");
        public IList<Reference> PickObjects(ObjectType t, ISelectionFilter f, string prompt) => Next(prompt).Select(i => Ref(i, f)).ToList();
    }
}

namespace Autodesk.Revit.DB
{
    public partial class ElementSet : System.Collections.IEnumerable
    {
        readonly List<Element> items = new List<Element>();
        /// <summary>
        /// Duplicates are added and true is always returned, unlike Revit, which returns false for
        /// an element already in the set.
        /// </summary>
        public bool Insert(Element e) { items.Add(e); return true; }
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public System.Collections.IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class Reference
    {
        internal Reference(Element e) { ElementId = e.Id; }
        public ElementId ElementId { get; }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public partial class IdlingEventArgs : EventArgs { public void SetRaiseWithoutDelay() { } }
    public partial class DialogBoxShowingEventArgs : EventArgs { public string DialogId => ""; public bool OverrideResult(int r) => true; }
}

namespace Autodesk.Revit.DB.Events
{
    public partial class DocumentClosingEventArgs : EventArgs { public Document Document { get; internal set; } }
}
