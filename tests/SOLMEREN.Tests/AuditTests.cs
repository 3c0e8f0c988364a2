/*
 * xUnit tests that run the Аудит panel's commands through TestHost and check what the commands
 * show, write or select. Each test starts from TestHost.Open or TestHost.Assigned. The callback
 * passed to Run drives the command's form by choosing a file, typing a code or pressing OK.
 * Results are read back from the written XML, TaskDialog.Shown or the active selection.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace SOLMEREN.Tests
{
    // Panel "Аудит": navigator (7), eLOD export (8), stored data (9) and the searches by code (100-104).
    public class AuditTests
    {
        [Fact]
        public void NavigatorSaysTheFunctionIsInDevelopment()
        {
            string text = null;
            TestHost.Open().Run(new NavigatorElements(), f => text = f.Text());
            Assert.Contains("в разработке", text);
        }

        [Fact]
        public void ElodListsTheElementsByCategoryFamilyAndType()
        {
            var app = TestHost.Open();
            var file = TestHost.Temp("elod.xml");
            // Deleting the file first makes the assertions read only what this run wrote.
            File.Delete(file);
            Assert.Equal(Result.Succeeded, app.Run(new LoadAllElementsParametersXML(), f => f.ChooseFile(file)));
            var xml = new XmlDocument { InnerXml = File.ReadAllText(file) };
            Assert.Equal(2, xml.SelectNodes("//Category[@Name='Стены']/Family/Type[@Name='Стена ж/б 200']/Item").Count);
            Assert.Contains("Длина=58000", xml.SelectSingleNode("//Item[@Id='1060']").Attributes["Parameters"].Value);
        }

        [Fact]
        public void SeeDataShowsTheStoredKeyOfTheSelectedElement()
        {
            var app = TestHost.Assigned(1030);
            app.Select(1030);
            // Shown is static, so it is cleared to keep a dialog from an earlier test from
            // satisfying the assertion.
            TaskDialog.Shown.Clear();
            app.Run(new SeedataStorage());
            Assert.Contains(TaskDialog.Shown, s => s.Contains("?ФЕР06-01-001-16*Устройство стен железобетонных из бетона B25*#1030#@") && s.Contains("Скрыт: нет"));
        }

        /// <summary>
        /// Each row gives the search command, the code to type and the ids expected in the
        /// selection, in ascending order. A null code stands for element 1031's IFC GUID, which is
        /// read from the model at run time.
        /// </summary>
        public static TheoryData<IExternalCommand, string, long[]> Searches => new TheoryData<IExternalCommand, string, long[]>
        {
            { new FindElementExecute(), "1030", new long[] { 1030 } },
            { new FindTypeExecute(), "1020", new long[] { 1030, 1031 } },
            { new FindShapeExecute(), "1051", new long[] { 1060 } },
            { new FindHostExecute(), "1030", new long[] { 1060 } },
            { new FindIFCGuidExecute(), null, new long[] { 1031 } },
        };

        [Theory, MemberData(nameof(Searches))]
        public void SearchSelectsTheElementsThatCarryTheCodeTypedWhereTheWindowOpens(IExternalCommand search, string code, long[] found)
        {
            var app = TestHost.Open();
            code = code ?? app.El(1031).get_Parameter(BuiltInParameter.IFC_GUID).AsString();
            // The code is typed into whichever control has focus when the form opens, so the test
            // relies on that control being the code box.
            Assert.Equal(Result.Succeeded, app.Run(search, f => { f.ActiveControl.Text = code; f.Find<System.Windows.Forms.Button>("buttonOk").PerformClick(); }));
            // The ids are sorted before comparing, so the order in which the command selects them
            // doesn't matter.
            Assert.Equal(found, app.ActiveUIDocument.Selection.GetElementIds().Select(i => i.Value).OrderBy(i => i));
        }

        [Fact]
        public void SearchForAnUnknownCodeSelectsNothingAndSaysSo()
        {
            var app = TestHost.Open();
            // Selecting 1030 beforehand makes the empty selection afterwards show that a failed
            // search also clears the selection.
            app.Select(1030);
            app.Run(new FindElementExecute(), f => { f.Find<System.Windows.Forms.TextBox>("textBoxCode").Text = "777"; f.Find<System.Windows.Forms.Button>("buttonOk").PerformClick(); });
            Assert.Empty(app.ActiveUIDocument.Selection.GetElementIds());
            Assert.Contains(TaskDialog.Shown, s => s.Contains("\"777\" не найдены"));
        }
    }
}
