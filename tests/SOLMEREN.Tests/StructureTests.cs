/*
 * Exercises the structure commands against one XML text kept in the document by
 * AdnSettingsDataStorageHelper. Sections are EstimateInformation items keyed by ID, and each holds
 * Links items for its linked elements. Structured seeds the document with the example structure,
 * whose section 20 links one element, and Choose drives the section picker form. Each test runs a
 * command and then counts links, reads the selection, checks hidden state, or reads the list
 * DataLastElementsHide keeps.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace SOLMEREN.Tests
{
    // Panel "Структуризация" (20-23), the structure's exchange (62, 63) and hiding what it links (31).
    public class StructureTests
    {
        /// <summary>
        /// Links reads the stored XML afresh on each call and counts the Links items of the section
        /// with that ID; a missing section gives 0.
        /// </summary>
        static string Xml(UIApplication app) => new AdnSettingsDataStorageHelper(app.Doc()).Read();
        static int Links(UIApplication app, string section) => new XmlDocument { InnerXml = Xml(app) }.SelectNodes($"//EstimateInformation/Item[@ID='{section}']/Links/Item").Count;

        static UIApplication Structured()
        {
            var app = TestHost.Open();
            // Writing to the document needs a transaction.
            using (var t = new Transaction(app.Doc(), "структура"))
            {
                t.Start();
                new AdnSettingsDataStorageHelper(app.Doc()).Write(File.ReadAllText(Path.Combine(TestHost.Root, "examples", "structure.xml")));
                t.Commit();
            }
            return app;
        }

        /// <summary>
        /// Returns a form callback that selects the top tree node with exactly that text and
        /// presses OK. First throws if no node has the text, which fails the test.
        /// </summary>
        static Action<Form> Choose(string section) => f =>
        {
            var tree = f.Find<TreeView>("treeView1");
            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == section);
            f.Find<Button>("buttonOK").PerformClick();
        };

        [Fact]
        public void ImportReadsAStructureFileIntoTheDocument()
        {
            var app = TestHost.Open();
            Assert.Equal(Result.Succeeded, app.Run(new ImportSmetStructure(), f => f.ChooseFile(Path.Combine(TestHost.Root, "examples", "structure.xml"))));
            // After the import, the example's section 20 links one element.
            Assert.Equal(1, Links(app, "20"));
        }

        [Fact]
        public void ExportWritesTheDocumentsStructureToAFile()
        {
            var app = Structured();
            var file = TestHost.Temp("structure-out.xml");
            File.Delete(file);
            Assert.Equal(Result.Succeeded, app.Run(new ExportSmetStructure(), f => f.ChooseFile(file)));
            // The example structure has two sections.
            Assert.Equal(2, new XmlDocument { InnerXml = File.ReadAllText(file) }.SelectNodes("//EstimateInformation/Item").Count);
        }

        [Fact]
        public void LinkPutsTheSelectedWallsUnderTheChosenSection()
        {
            var app = Structured();
            app.Select(1030, 1031);
            // Choosing section 1 links both walls under section ID 10, and section 20 keeps its
            // one link.
            Assert.Equal(Result.Succeeded, app.Run(new CommandWriteSettings(), Choose("Раздел 1. Стены")));
            Assert.Equal(2, Links(app, "10"));
            Assert.Equal(1, Links(app, "20"));
        }

        [Fact]
        public void ShowSelectsTheElementsOfTheChosenSection()
        {
            var app = Structured();
            Assert.Equal(Result.Succeeded, app.Run(new CommandReadSettings(), Choose("Раздел 2. Перекрытия")));
            // Section 2 holds just element 1041, and the command leaves exactly that selected.
            Assert.Equal(new long[] { 1041 }, app.ActiveUIDocument.Selection.GetElementIds().Select(i => i.Value));
        }

        [Fact]
        public void ClearRemovesEveryLink()
        {
            var app = Structured();
            Assert.Equal(Result.Succeeded, app.Run(new DeleteStructure()));
            Assert.Equal(0, Links(app, "20"));
        }

        [Fact]
        public void RemoveElementUnlinksOnlyTheSelectedElement()
        {
            var app = Structured();
            app.Select(1030);
            // With 1030 linked to section 10, removing the selected 1041 empties section 20 and
            // leaves section 10 with its one link.
            app.Run(new CommandWriteSettings(), Choose("Раздел 1. Стены"));
            app.Select(1041);
            Assert.Equal(Result.Succeeded, app.Run(new RemoveElement()));
            Assert.Equal(0, Links(app, "20"));
            Assert.Equal(1, Links(app, "10"));
        }

        [Fact]
        public void HideLinkedHidesWhatTheStructureLinks()
        {
            var app = Structured();
            Assert.Equal(Result.Succeeded, app.Run(new HideSmetElements()));
            var view = app.Doc().ActiveView;
            // Only linked elements are hidden, so 1041 is hidden and 1030 is not, and the hidden
            // ids are recorded in the document.
            Assert.True(app.El(1041).IsHidden(view));
            Assert.False(app.El(1030).IsHidden(view));
            Assert.Contains("1041", new DataLastElementsHide(app.Doc()).ReadListHide());
        }

        [Fact]
        public void HideLinkedWithoutAStructureSaysSo()
        {
            var app = TestHost.Open();
            string text = null;
            app.Run(new HideSmetElements(), f => text = f.Text());
            // A bare model has no structure, so the command only reports that nothing was found.
            Assert.Contains("не найдены", text);
        }
    }
}
