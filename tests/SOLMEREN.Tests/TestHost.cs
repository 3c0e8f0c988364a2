// Runs the add-in's commands as the host does (current directory "/", culture ru-RU) on stand-in models, and answers
// the WinForms dialogs they open as a user would.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SOLMEREN.Tests
{
    static class TestHost
    {
        public static readonly string Root;
        public static readonly Guid ABC = new Guid("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");

        static TestHost()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "SOLMEREN.sln"))) Root = Path.GetDirectoryName(Root);
            // Setting the current directory to "/" makes relative paths in code under test resolve
            // against the filesystem root, not the test output folder.
            Environment.CurrentDirectory = "/";
            // With ru-RU as the default, numbers format with a comma as the decimal separator
            // unless a thread sets its own culture.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("ru-RU");
            // PATH entries are joined with ':', so stubs/bin is searched before any other folder,
            // and child processes started by Host inherit it.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        // the host program, as README starts it: the add-in from bin/, the stand-in browser on PATH
        public static string Host(string args)
        {
            // RevitHost.exe runs under mono with the add-in manifest from bin/ and the caller's
            // arguments appended; the test reads its UTF-8 standard output.
            var p = Process.Start(new ProcessStartInfo("mono", $"{Path.Combine(Root, "stubs", "RevitHost", "bin", "RevitHost.exe")} --addin {Path.Combine(Root, "bin", "SOLMEREN.addin")} {args}")
            {
                UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = System.Text.Encoding.UTF8,
                EnvironmentVariables = { ["SOLMEREN_KB_ANSWER"] = Path.Combine(Root, "examples", "kb-answer.txt"), ["LD_PRELOAD"] = Path.Combine(Root, "bin", "libmonourl.so") }
            });
            // Output is read to the end before waiting, so a child that fills the pipe can't block
            // while the test waits for it to exit.
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        /// <summary>
        /// Each name maps to one fixed path under the system temp folder, so a second call with the
        /// same name reuses the file; tests run one at a time (parallelization is disabled for the
        /// assembly).
        /// </summary>
        public static string Temp(string name) => Path.Combine(Path.GetTempPath(), "solmeren-tests-" + name);

        /// <summary>
        /// Path.Combine returns its second argument unchanged when that is absolute, so Changed can
        /// pass a temp path while the default resolves under Root.
        /// </summary>
        public static UIApplication Open(string model = "examples/model.json")
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
            var app = new Autodesk.Revit.ApplicationServices.Application();
            var doc = app.OpenDocumentFile(Path.Combine(Root, model));
            // The static document field on Revit_SOLMEREN is replaced here, so nothing from a
            // previous test's model stays in it.
            Revit_SOLMEREN.doc = doc;
            // These queues are static and would otherwise carry answers, shown dialogs and picks
            // over from one test to the next.
            TaskDialog.Answers.Clear(); TaskDialog.Shown.Clear(); Autodesk.Revit.UI.Selection.Selection.Picks.Clear();
            return new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) };
        }

        // the walls given an estimate key through the assign job, the АВС window answering examples/kb-answer.txt
        public static UIApplication Assigned(params long[] walls)
        {
            var app = Open();
            // Set in this process, because the commands run in-process here and Host's variables
            // reach only its child process.
            Environment.SetEnvironmentVariable("SOLMEREN_KB_ANSWER", System.IO.Path.Combine(Root, "examples", "kb-answer.txt"));
            foreach (var w in walls)
            {
                // Select with no ids empties the selection before each wall's single pick is
                // queued.
                app.Select();
                Pick(new[] { w });
                // No form answers are passed, so any window the command opens fails Run's
                // empty-unexpected check.
                Assert.Equal(Result.Succeeded, app.Run(new PropSOLMEREN()));
            }
            return app;
        }

        // the example model with a change of the test's own
        public static UIApplication Changed(System.Action<JObject> change)
        {
            // Every call rewrites the same temp model file, so only the latest change is on disk.
            var json = JObject.Parse(File.ReadAllText(Path.Combine(Root, "examples", "model.json")));
            change(json);
            var file = Temp("changed-model.json");
            File.WriteAllText(file, json.ToString());
            return Open(file);
        }
        /// <summary>
        /// First throws InvalidOperationException when no element has the id.
        /// </summary>
        public static JObject Element(JObject model, long id) => model["Elements"].Cast<JObject>().First(e => (long)e["Id"] == id);

        // a stacked wall (2000, of the type 2001) of one member (2002), a copy of the brick wall 1032
        public static void StackedWall(JObject model)
        {
            // DeepClone leaves element 1032 itself unchanged; only the copy gets the new ids.
            var member = (JObject)Element(model, 1032).DeepClone();
            member["Id"] = 2002; member["StackedWallOwnerId"] = 2000;
            ((JArray)model["Elements"]).Add(JObject.Parse("{Id: 2001, Class: 'WallType', Category: 'OST_StackedWalls', Name: 'Составная стена', Kind: 'Stacked'}"));
            ((JArray)model["Elements"]).Add(JObject.Parse("{Id: 2000, Class: 'Wall', Category: 'OST_StackedWalls', Name: 'Составная стена', TypeId: 2001, LevelId: 1001, Box: [0, 3750, 0, 6000, 4250, 3000]}"));
            ((JArray)model["Elements"]).Add(member);
        }

        public static Document Doc(this UIApplication app) => app.ActiveUIDocument.Document;
        public static Element El(this UIApplication app, long id) => app.Doc().GetElement(new ElementId(id));
        /// <summary>
        /// Null when the element has no parameter with the ABC Guid.
        /// </summary>
        public static string Abc(this UIApplication app, long id) => app.El(id).get_Parameter(ABC)?.AsString();

        // the user hides an element in the active view by hand, not through an АВС command
        public static void HideByHand(this UIApplication app, long id)
        {
            // The view change is made inside a started and committed transaction.
            using (var t = new Transaction(app.Doc(), "скрыть вручную")) { t.Start(); app.Doc().ActiveView.HideElements(new[] { new ElementId(id) }); t.Commit(); }
        }
        public static void Select(this UIApplication app, params long[] ids) =>
            app.ActiveUIDocument.Selection.SetElementIds(ids.Select(i => new ElementId(i)).ToList());
        public static void Pick(params long[][] picks)
        {
            // Each array is one pick, taken in the order queued.
            foreach (var p in picks) Autodesk.Revit.UI.Selection.Selection.Picks.Enqueue(p.ToList());
        }

        // Runs the command; each answer is given to the next form that opens (in order).
        public static Result Run(this UIApplication app, IExternalCommand command, params Action<Form>[] answers)
        {
            // Form answers are consumed first to last, one per newly visible form.
            var pending = new Queue<Action<Form>>(answers);
            // HashSet.Add returns false for a form already handled, so a form that stays open over
            // several ticks is answered only once.
            var seen = new HashSet<Form>();
            var unexpected = new List<string>();
            // A WinForms timer ticks on the UI thread, so its ticks run while the command's modal
            // dialog pumps messages.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The list is copied before acting because closing a form changes
                // Application.OpenForms during the loop.
                foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && seen.Add(f)).ToList())
                {
                    // A form that opens after all answers are used is recorded as "title: text"
                    // instead of being answered.
                    if (pending.Count > 0) pending.Dequeue()(f);
                    else unexpected.Add(f.Text + ": " + f.Text());
                    // A form left open by its answer is closed, so the command's modal call
                    // returns and Execute can go on.
                    if (f.Visible) f.Close();
                }
            };
            timer.Start();
            try
            {
                string message = "";
                var r = command.Execute(new ExternalCommandData { Application = app }, ref message, new ElementSet());
                // Checked only after Execute returns: e.g. two answers and one form leave one
                // pending and fail; if Execute throws, finally still stops the timer.
                Assert.Empty(unexpected);
                Assert.Empty(pending);
                return r;
            }
            finally { timer.Stop(); timer.Dispose(); }
        }

        /// <summary>
        /// Depth-first search through child controls; a null name matches the first control of type
        /// T, otherwise the Name or Text must equal it; null when none matches.
        /// </summary>
        public static T Find<T>(this Control c, string name = null) where T : Control
        {
            foreach (Control x in c.Controls)
            {
                if (x is T t && (name == null || x.Name == name || x.Text == name)) return t;
                var d = x.Find<T>(name);
                if (d != null) return d;
            }
            return null;
        }

        // the text a dialog shows: its label, or a MessageBox's own text
        public static string Text(this Form f) =>
            f.Find<Label>()?.Text ?? (string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(f) ?? f.Text;

        // an open or save dialog: types the file name and confirms
        public static void ChooseFile(this Form f, string path)
        {
            // First throws if the form has no drop-down-style combo box or no button labelled Open
            // or Save.
            f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            f.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
        }

        // a folder dialog: the folder the user ends on
        public static void ChooseFolder(this Form f, string path)
        {
            ((FolderBrowserDialog)f.GetType().GetField("owner", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f)).SelectedPath = path;
            // SelectedPath is written on the owning dialog before the form is left with Cancel.
            f.Press("Cancel");
        }

        /// <summary>
        /// Find returns null when no button's text or name matches, so the call then throws
        /// NullReferenceException.
        /// </summary>
        public static void Press(this Form f, string buttonText) => f.Find<Button>(buttonText).PerformClick();
    }
}
