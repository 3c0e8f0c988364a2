using System;
using System.IO;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace SOLMEREN.Tests
{
    // Panel "Импорт/Экспорт": the Recomposer export (50, 51), the property file (60, 61) and costs (151, 152).
    public class ExchangeTests
    {
        static readonly Guid Cost = new Guid("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");

        static string Fresh(string name)
        {
            var file = TestHost.Temp(name);
            File.Delete(file);
            return file;
        }

        [Fact]
        public void RecomposerExportWritesTheElementsWithAKeyAndHidesThemWhenTicked()
        {
            var app = TestHost.Assigned(1030);
            var file = Fresh("export.rcfr");
            var answer = Fresh("save-answer.txt");
            File.WriteAllText(answer, file);
            Environment.SetEnvironmentVariable("SOLMEREN_SAVE_ANSWER", answer);
            app.Select(1030);
            TaskDialog.Answers.Enqueue((TaskDialogResult.Yes, true));
            app.Run(new ExportAlias(), f => { }, f => { });
            Assert.True(app.El(1030).IsHidden(app.Doc().ActiveView));
            var items = new XmlDocument { InnerXml = File.ReadAllText(file) }.SelectNodes("//SourceInformation/Data/Item");
            Assert.Equal("1030", items[0].Attributes["ID"].Value);
            Assert.Equal(1, items.Count);
        }

        [Fact]
        public void ExportWithoutPropertyWritesEveryElementWithItsParameters()
        {
            var app = TestHost.Open();
            var file = Fresh("all.xml");
            Assert.Equal(Result.Succeeded, app.Run(new LoadAllElementsParametersXML_All(), f => f.ChooseFile(file)));
            var item = new XmlDocument { InnerXml = File.ReadAllText(file) }.SelectSingleNode("//Category[@Name='Стены']//Item[@Id='1032']");
            Assert.Contains("Толщина базового слоя=380", item.Attributes["Parameters"].Value);
        }

        [Fact]
        public void PropertiesExportedByTypeAreImportedIntoAModelWithoutKeys()
        {
            var app = TestHost.Assigned(1030);
            var file = Fresh("keys.txt");
            app.Run(new WriteTypesFile(), f => f.ChooseFile(file));
            Assert.Equal("Тип", File.ReadAllLines(file)[0]);

            var fresh = TestHost.Open();
            Assert.Equal(Result.Succeeded, fresh.Run(new SetSOLMERENFromFile(), f => f.ChooseFile(file), f => Assert.Contains("Установлено значение АВС", f.Text())));
            Assert.Equal(app.Abc(1030), fresh.Abc(1030));
            Assert.Equal(app.Abc(1030), fresh.Abc(1031));
            Assert.True(string.IsNullOrEmpty(fresh.Abc(1032)));
        }

        [Fact]
        public void ImportReportsALineWithAnUnknownIdAndDoesNotApplyIt()
        {
            var app = TestHost.Open();
            var file = Fresh("unknown.txt");
            File.WriteAllText(file, "Тип\n9999?ФЕР01*Неизвестно*#9999#@\n1020?ФЕР06*Стены*#1030#@");
            TaskDialog.Answers.Enqueue((TaskDialogResult.No, false));
            string report = null;
            app.Run(new SetSOLMERENFromFile(), f => f.ChooseFile(file), f => report = f.Text(), f => { });
            Assert.StartsWith("Не получилось установить свойство АВС", report);
            Assert.Equal("\nСтены", app.Abc(1030));
        }

        [Fact]
        public void ImportPutsTheMissingAsteriskBeforeTheKey()
        {
            var app = TestHost.Open();
            var file = Fresh("no-asterisk.txt");
            File.WriteAllText(file, "Тип\n1020?ФЕР06*Стены#1030#@");
            TaskDialog.Answers.Enqueue((TaskDialogResult.No, false));
            app.Run(new SetSOLMERENFromFile(), f => f.ChooseFile(file), f => Assert.Contains("Установлено значение АВС", f.Text()));
            Assert.Equal("\nСтены", app.Abc(1030));
            Assert.Equal("\nСтены", app.Abc(1031));
        }

        [Fact]
        public void CostImportSetsTheEstimateCostsAndClearingRemovesThem()
        {
            var app = TestHost.Open();
            var file = Fresh("cost.rcfx");
            File.WriteAllText(file, "<Root><SourceInformation><Data>" +
                "<Item LevelType=\"5\" BIM_ID=\"1030\" EstimLink=\"E1\" Volume=\"2.5\"/><Item LevelType=\"5\" BIM_ID=\"1030\" EstimLink=\"E2\" Volume=\"1\"/>" +
                "<Item LevelType=\"5\" BIM_ID=\"1031\" EstimLink=\"E1\" Volume=\"5\"/></Data></SourceInformation>" +
                "<EstimateInformation><Item ID=\"E1\" Volume=\"10\" Cost=\"1000.50\"/><Item ID=\"E2\" Volume=\"4\" Cost=\"400\"/></EstimateInformation></Root>");
            app.Run(new CostExecute(), f => f.ChooseFile(file), f => { });
            Assert.Equal(350.125, app.El(1030).get_Parameter(Cost).AsDouble(), 6);
            Assert.Equal(500.25, app.El(1031).get_Parameter(Cost).AsDouble(), 6);

            app.Select(1030);
            app.Run(new CostClearExecute());
            Assert.Equal(0, app.El(1030).get_Parameter(Cost).AsDouble());
            Assert.Equal(500.25, app.El(1031).get_Parameter(Cost).AsDouble(), 6);
        }
    }
}
