/*
 * Runs the exchange commands end to end on the test host's model. Each test builds or alters a
 * model, prepares input files and queued dialog answers, runs one command, and then reads back the
 * written XML, the stored key text or a parameter value. Exports learn where to save from an
 * answer file named by SOLMEREN_SAVE_ANSWER, and the key assignment reads SOLMEREN_KB_ANSWER, so
 * tests set these before the run that needs them. Dialog answers go into TaskDialog.Answers before
 * the command that asks for them. Cost tests read the cost shared parameter by the GUID kept in
 * Cost.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SOLMEREN.Tests
{
    // Panel "Импорт/Экспорт": the Recomposer export (50, 51), the property file (60, 61) and costs (151, 152).
    public class ExchangeTests
    {
        /// <summary>
        /// GUID of the shared parameter holding each element's cost. Cost tests read it through
        /// get_Parameter, and the last test strips it from the shared parameter file.
        /// </summary>
        static readonly Guid Cost = new Guid("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");

        /// <summary>
        /// Gives a temp path with any earlier file removed, so an assert can never pass on output
        /// left by an earlier run. File.Delete does nothing when the file is absent.
        /// </summary>
        static string Fresh(string name)
        {
            var file = TestHost.Temp(name);
            File.Delete(file);
            return file;
        }

        [Fact]
        public void RecomposerExportWritesTheElementsWithAKeyAndHidesThemWhenTicked()
        {
            // Element 1030 starts with a key assigned, and it is the only element the export has
            // to write.
            var app = TestHost.Assigned(1030);
            var file = Fresh("export.rcfr");
            var answer = Fresh("save-answer.txt");
            // The answer file holds just the output path, and the environment variable points the
            // export's save step at that file.
            File.WriteAllText(answer, file);
            Environment.SetEnvironmentVariable("SOLMEREN_SAVE_ANSWER", answer);
            app.Select(1030);
            // Yes with the box ticked. The ticked box is what makes the export hide the written
            // elements in the active view, as the next assert checks.
            TaskDialog.Answers.Enqueue((TaskDialogResult.Yes, true));
            app.Run(new ExportAlias(), f => { }, f => { });
            Assert.True(app.El(1030).IsHidden(app.Doc().ActiveView));
            // Each written element gives one Item under SourceInformation/Data whose ID attribute
            // is the element id.
            var items = new XmlDocument { InnerXml = File.ReadAllText(file) }.SelectNodes("//SourceInformation/Data/Item");
            Assert.Equal("1030", items[0].Attributes["ID"].Value);
            Assert.Equal(1, items.Count);
        }

        [Fact]
        public void RecomposerExportDropsAnUnmetCoefficientAndTakesAnEmptyUserParameterFile()
        {
            // Both walls get a stored key in the schema entity. Its quoted placeholder has a
            // bracketed rule after the parameter name, and its #id#@ tail holds the element's own
            // id.
            var app = TestHost.Changed(m =>
            {
                foreach (var (id, rule) in new[] { (1030, "Класс>3~1,5"), (1031, "Толщина>300~2") })
                    TestHost.Element(m, id)["Entities"] = new Newtonsoft.Json.Linq.JArray(new Newtonsoft.Json.Linq.JObject { ["Schema"] = "b77287cd-bb06-47ac-88e0-717d5412f934",
                        ["Fields"] = new Newtonsoft.Json.Linq.JObject { ["SOLMEREN"] = "?ФЕР06*Стена т.'RVT_Толщина.[" + rule + "]' мм*#" + id + "#@" } });
            });
            var file = Fresh("coeff.rcfr");
            var answer = Fresh("save-answer.txt");
            File.WriteAllText(answer, file);
            Environment.SetEnvironmentVariable("SOLMEREN_SAVE_ANSWER", answer);
            var userParams = Fresh("user-params-empty.txt");
            // An empty user parameter file is stored in the document, and the export must still
            // run with no user parameters listed.
            File.WriteAllText(userParams, "");
            // The write happens inside a transaction, as Revit requires for any change to the
            // document.
            using (var t = new Transaction(app.Doc(), "параметры")) { t.Start(); new UserParamsStorage(app.Doc()).Write(userParams); t.Commit(); }
            app.Select(1030, 1031);
            // Box unticked this time, so nothing is expected to be hidden.
            TaskDialog.Answers.Enqueue((TaskDialogResult.Yes, false));
            app.Run(new ExportAlias(), f => { }, f => { });
            var items = new XmlDocument { InnerXml = File.ReadAllText(file) }.SelectNodes("//SourceInformation/Data/Item");
            Assert.Equal(2, items.Count);
            // In the second item's code the whole quoted placeholder, rule included, becomes the
            // bare value 200, and the #id#@ tail is not part of the written code.
            Assert.Equal("?ФЕР06*Стена т.'200' мм*", items[1].Attributes["Code"].Value);
        }

        [Fact]
        public void RecomposerExportFillsTheKeyOfAStackedWallsLayerWithTheLayersValue()
        {
            var app = TestHost.Changed(m =>
            {
                // Stacked wall 2000 gets a key whose placeholder names the base layer thickness
                // and whose tail points at member 101.
                TestHost.StackedWall(m);
                TestHost.Element(m, 2000)["Entities"] = JArray.Parse("[{'Schema': 'b77287cd-bb06-47ac-88e0-717d5412f934', 'Fields': {'SOLMEREN': \"?ФЕР08-02*Кладка стен т.'RVT_Толщина базового слоя' мм*#101#@\"}}]");
            });
            var file = Fresh("stacked.rcfr");
            var answer = Fresh("save-answer-stacked.txt");
            File.WriteAllText(answer, file);
            Environment.SetEnvironmentVariable("SOLMEREN_SAVE_ANSWER", answer);
            app.Select(2000);
            TaskDialog.Answers.Enqueue((TaskDialogResult.Yes, false));
            app.Run(new ExportAlias(), f => { }, f => { });
            var item = new XmlDocument { InnerXml = File.ReadAllText(file) }.SelectSingleNode("//SourceInformation/Data/Item[@ID='2000']");
            // The placeholder is filled with 380, the thickness of that layer.
            Assert.Equal("?ФЕР08-02*Кладка стен т.'380' мм*", item.Attributes["Code"].Value);
        }

        [Fact]
        public void RecomposerExportWritesEveryCodeOfTheGrossWallsWithTheirFormworkArea()
        {
            var kb = Fresh("kb-gross.txt");
            // One answer line holding two codes joined by '?', each with its own quoted area
            // placeholder; PropSOLMEREN assigns it as the key.
            File.WriteAllText(kb, "ФЕР06-01-001*Стены 'RVT_Площадь брутто' м2?ФЕР06-01-002*Опалубка 'RVT_Площадь конструкций опалубки' м2\n");
            Environment.SetEnvironmentVariable("SOLMEREN_KB_ANSWER", kb);
            var app = TestHost.Changed(m =>
            {
                // Element 1080 is a copy of wall 1031 under a new id and the FaceWall class, so
                // the export is checked on a face wall as well as a plain wall.
                var face = (JObject)TestHost.Element(m, 1031).DeepClone();
                face["Id"] = 1080;
                face["Class"] = "FaceWall";
                ((JArray)m["Elements"]).Add(face);
            });
            foreach (var wall in new long[] { 1030, 1080 })
            {
                // The selection is cleared and one wall picked, so each PropSOLMEREN run assigns
                // the key to that wall only.
                app.Select();
                TestHost.Pick(new[] { wall });
                app.Run(new PropSOLMEREN());
            }
            var file = Fresh("gross.rcfr");
            var answer = Fresh("save-answer.txt");
            File.WriteAllText(answer, file);
            Environment.SetEnvironmentVariable("SOLMEREN_SAVE_ANSWER", answer);
            app.Select(1030, 1080);
            TaskDialog.Answers.Enqueue((TaskDialogResult.Yes, false));
            app.Run(new ExportAlias(), f => { }, f => { });
            var items = new XmlDocument { InnerXml = File.ReadAllText(file) }.SelectNodes("//SourceInformation/Data/Item");
            // Each wall yields one item per code, in order. The formwork area comes out at twice
            // the gross area for both walls: 18 to 36 and 12 to 24.
            Assert.Equal(new[] { "1030 ?ФЕР06-01-001*Стены '18' м2*", "1030 ?ФЕР06-01-002*Опалубка '36' м2*",
                                 "1080 ?ФЕР06-01-001*Стены '12' м2*", "1080 ?ФЕР06-01-002*Опалубка '24' м2*" },
                items.Cast<XmlNode>().Select(i => i.Attributes["ID"].Value + " " + i.Attributes["Code"].Value));
        }

        [Fact]
        public void ExportWithoutPropertyWritesEveryElementWithItsParameters()
        {
            var app = TestHost.Open();
            var file = Fresh("all.xml");
            // The form callback answers the file dialog with the output path, and the command must
            // report Succeeded.
            Assert.Equal(Result.Succeeded, app.Run(new LoadAllElementsParametersXML_All(), f => f.ChooseFile(file)));
            // Items sit under Category nodes by name, and each Item keeps all its parameters in
            // one Parameters attribute as name=value pairs.
            var item = new XmlDocument { InnerXml = File.ReadAllText(file) }.SelectSingleNode("//Category[@Name='Стены']//Item[@Id='1032']");
            Assert.Contains("Толщина базового слоя=380", item.Attributes["Parameters"].Value);
        }

        [Fact]
        public void ExportWithoutPropertyWritesEveryLineOfAWallPartWithoutAreaAndOfAFoundationWithoutWidth()
        {
            var app = TestHost.Changed(m =>
            {
                var elements = (Newtonsoft.Json.Linq.JArray)m["Elements"];
                // A Part made from wall 1030, with a bounding box but no area parameter.
                elements.Add(Newtonsoft.Json.Linq.JObject.Parse("{'Id': 1070, 'Class': 'Part', 'Category': 'OST_Parts', 'Name': 'Часть', 'LevelId': 1001, 'SourceIds': [1030], 'Box': [0, -100, 0, 3000, 100, 3000]}"));
                // A foundation type and an instance of it. The instance carries only a box and a
                // 900 mm height, with no width parameter.
                elements.Add(Newtonsoft.Json.Linq.JObject.Parse("{'Id': 1080, 'Class': 'FamilySymbol', 'Category': 'OST_StructuralFoundation', 'Name': 'ФМ-1', 'FamilyName': 'Фундамент столбчатый'}"));
                elements.Add(Newtonsoft.Json.Linq.JObject.Parse("{'Id': 1081, 'Class': 'FamilyInstance', 'Category': 'OST_StructuralFoundation', 'Name': 'ФМ-1', 'TypeId': 1080, 'LevelId': 1001, 'Box': [0, 0, -900, 1200, 1200, 0], " +
                    "'Parameters': [{'Name': 'Высота', 'Value': 900, 'Unit': 'mm'}]}"));
            });
            var file = Fresh("all-parts.xml");
            Assert.Equal(Result.Succeeded, app.Run(new LoadAllElementsParametersXML_All(), f => f.ChooseFile(file)));
            var xml = new XmlDocument { InnerXml = File.ReadAllText(file) };
            // The Part and the foundation are still written even without area or width, each with
            // a count of 1.
            var part = xml.SelectSingleNode("//Item[@Id='1070']").Attributes["Parameters"].Value;
            Assert.Contains("Наличие проемов=Нет", part);
            Assert.Contains("Количество=1", part);
            var foundation = xml.SelectSingleNode("//Item[@Id='1081']").Attributes["Parameters"].Value;
            Assert.Contains("Высота=900", foundation);
            Assert.Contains("Количество=1", foundation);
        }

        [Fact]
        public void PropertiesExportedByTypeAreImportedIntoAModelWithoutKeys()
        {
            var app = TestHost.Assigned(1030);
            // The model has a key on 1030 and is written by type; the header line of the file says
            // so.
            var file = Fresh("keys.txt");
            app.Run(new WriteTypesFile(), f => f.ChooseFile(file));
            Assert.Equal("Тип", File.ReadAllLines(file)[0]);

            // A second, untouched model, where the type lines must reach every instance of the
            // type.
            var fresh = TestHost.Open();
            Assert.Equal(Result.Succeeded, fresh.Run(new SetSOLMERENFromFile(), f => f.ChooseFile(file), f => Assert.Contains("Установлено значение АВС", f.Text())));
            // 1030 and 1031 take the source's value, while 1032 stays empty.
            Assert.Equal(app.Abc(1030), fresh.Abc(1030));
            Assert.Equal(app.Abc(1030), fresh.Abc(1031));
            Assert.True(string.IsNullOrEmpty(fresh.Abc(1032)));
        }

        [Fact]
        public void ImportReportsALineWithAnUnknownIdAndDoesNotApplyIt()
        {
            var app = TestHost.Open();
            var file = Fresh("unknown.txt");
            // A header, then a line for id 9999, which the model lacks, then a valid line for type
            // 1020.
            File.WriteAllText(file, "Тип\n9999?ФЕР01*Неизвестно*#9999#@\n1020?ФЕР06*Стены*#1030#@");
            // The queued No answers the dialog the import raises.
            TaskDialog.Answers.Enqueue((TaskDialogResult.No, false));
            string report = null;
            app.Run(new SetSOLMERENFromFile(), f => f.ChooseFile(file), f => report = f.Text(), f => { });
            Assert.StartsWith("Не получилось установить свойство АВС", report);
            // The bad line is reported and skipped, and the good one is still applied. The
            // expected value starts with a newline before the name.
            Assert.Equal("\nСтены", app.Abc(1030));
        }

        [Fact]
        public void ImportByIdReportsALineWithAnIdThatIsNoNumberAndGoesOn()
        {
            var app = TestHost.Open();
            var file = Fresh("bad-id.txt");
            // The id 1O31 has a letter in it, so it cannot parse as an id; the line after it must
            // still be applied.
            File.WriteAllText(file, "Экземпляр\n1O31?ФЕР01*Опечатка*#1031#@\n1030?ФЕР06*Стены*#1030#@");
            string report = null;
            // The run still succeeds, and 1031 is left without a key.
            Assert.Equal(Result.Succeeded, app.Run(new SetSOLMERENFromFile(), f => f.ChooseFile(file), f => report = f.Text(), f => { }));
            Assert.StartsWith("Не получилось установить свойство АВС", report);
            Assert.Equal("\nСтены", app.Abc(1030));
            Assert.True(string.IsNullOrEmpty(app.Abc(1031)));
        }

        [Fact]
        public void ImportByIdReportsAStackedWallsPieceWithoutItsMemberAndKeepsTheOthers()
        {
            var app = TestHost.Changed(m => { TestHost.StackedWall(m); TestHost.Element(m, 2000)["Category"] = "-2003500"; });
            var file = Fresh("stacked-by-id.txt");
            // One by-instance line for 2000 with three pieces joined by '?'. Only the middle piece
            // has a member id in the #id#@ form.
            File.WriteAllText(file, "Экземпляр\n2000?ФЕР15-04-001*Штукатурка #1*@?ФЕР08-02-001*Кладка*#2002#@?ФЕР15-06-001*Окраска #2*@");
            string report = null;
            app.Run(new SetSOLMERENFromFile(), f => f.ChooseFile(file), f => report = f.Text(), f => { });
            Assert.StartsWith("Не получилось установить свойство АВС", report);
            // The pieces without a member are reported and dropped, and the stored text keeps only
            // the middle piece.
            Assert.Equal("?ФЕР08-02-001*Кладка*#2002#@", new SOLMERENForDataStorage().GetTextSOLMEREN(app.El(2000)));
        }

        [Fact]
        public void ImportByTypeChecksTheFirstCollectedParameterOfAStackedWall()
        {
            var app = TestHost.Changed(TestHost.StackedWall);
            var file = Fresh("stacked.txt");
            // A by-type line for 2001 whose placeholder is the base layer thickness, which the
            // import has to find on the stacked wall it collects.
            File.WriteAllText(file, "Тип\n2001?ФЕР08-02-001*Кладка т.'RVT_Толщина базового слоя' мм*#1021#@");
            string done = null;
            Assert.Equal(Result.Succeeded, app.Run(new SetSOLMERENFromFile(), f => f.ChooseFile(file), f => done = f.Text()));
            // The message counts one element set, with the double space the message carries before
            // the count.
            Assert.StartsWith("Установлено значение АВС для  1 ", done);
            Assert.Contains("ФЕР08-02-001", new SOLMERENForDataStorage().GetTextSOLMEREN(app.El(2000)));
        }

        [Fact]
        public void ImportByTypeDoesNotTakeAParameterWhoseNameOnlyEndsAnother()
        {
            var app = TestHost.Changed(m =>
            {
                // Every Марка parameter of walls 1030 and 1031 becomes ADSK_Марка, so no parameter
                // there has the exact name the key asks for.
                foreach (var w in new[] { 1030, 1031 })
                    foreach (var p in TestHost.Element(m, w)["Parameters"])
                        if ((string)p["Name"] == "Марка") p["Name"] = "ADSK_Марка";
            });
            var userParams = Fresh("adsk-params.txt");
            // The user parameter list names ADSK_Марка, making it a collected parameter whose name
            // merely ends with Марка.
            File.WriteAllText(userParams, "ADSK_Марка\n");
            app.Run(new UserParams(), f => f.ChooseFile(userParams), f => { });
            var file = Fresh("mark.txt");
            File.WriteAllText(file, "Тип\n1020?ФЕР06*Стена марки 'RVT_Марка'*#1030#@");
            string report = null;
            app.Run(new SetSOLMERENFromFile(), f => f.ChooseFile(file), f => report = f.Text(), f => { });
            // A name that only ends with the wanted one is no match: the line fails and neither
            // wall gets a key.
            Assert.StartsWith("Не получилось установить свойство АВС", report);
            Assert.True(string.IsNullOrEmpty(app.Abc(1030)));
            Assert.True(string.IsNullOrEmpty(app.Abc(1031)));
        }

        [Fact]
        public void ImportPutsTheMissingAsteriskBeforeTheKey()
        {
            var app = TestHost.Open();
            var file = Fresh("no-asterisk.txt");
            // The line lacks the asterisk between the text and the #1030#@ tail; the import has to
            // add it and apply the line.
            File.WriteAllText(file, "Тип\n1020?ФЕР06*Стены#1030#@");
            TaskDialog.Answers.Enqueue((TaskDialogResult.No, false));
            app.Run(new SetSOLMERENFromFile(), f => f.ChooseFile(file), f => Assert.Contains("Установлено значение АВС", f.Text()));
            // Both instances of type 1020 get the value.
            Assert.Equal("\nСтены", app.Abc(1030));
            Assert.Equal("\nСтены", app.Abc(1031));
        }

        [Fact]
        public void CostImportSetsTheEstimateCostsAndClearingRemovesThem()
        {
            var app = TestHost.Open();
            var file = CostFile();
            app.Run(new CostExecute(), f => f.ChooseFile(file), f => { });
            // The expected costs follow from each Item's Volume share of its estimate item times
            // that item's Cost. For 1030: 2.5/10 of 1000.50 plus 1/4 of 400, which is 250.125 +
            // 100 = 350.125. For 1031: 5/10 of 1000.50 = 500.25.
            Assert.Equal(350.125, app.El(1030).get_Parameter(Cost).AsDouble(), 6);
            Assert.Equal(500.25, app.El(1031).get_Parameter(Cost).AsDouble(), 6);

            // Clearing works on the selection only: 1030 drops to 0 while 1031 keeps 500.25.
            app.Select(1030);
            app.Run(new CostClearExecute());
            Assert.Equal(0, app.El(1030).get_Parameter(Cost).AsDouble());
            Assert.Equal(500.25, app.El(1031).get_Parameter(Cost).AsDouble(), 6);
        }

        /// <summary>
        /// Data items tie element ids to estimate items through EstimLink, each with a Volume.
        /// EstimateInformation gives each estimate item its total Volume and Cost, written with a
        /// decimal point.
        /// </summary>
        static string CostFile()
        {
            var file = Fresh("cost.rcfx");
            File.WriteAllText(file, "<Root><SourceInformation><Data>" +
                "<Item LevelType=\"5\" BIM_ID=\"1030\" EstimLink=\"E1\" Volume=\"2.5\"/><Item LevelType=\"5\" BIM_ID=\"1030\" EstimLink=\"E2\" Volume=\"1\"/>" +
                "<Item LevelType=\"5\" BIM_ID=\"1031\" EstimLink=\"E1\" Volume=\"5\"/></Data></SourceInformation>" +
                "<EstimateInformation><Item ID=\"E1\" Volume=\"10\" Cost=\"1000.50\"/><Item ID=\"E2\" Volume=\"4\" Cost=\"400\"/></EstimateInformation></Root>");
            return file;
        }

        [Fact]
        public void CostImportUnderACultureWithADecimalPointReadsTheSameCosts()
        {
            var app = TestHost.Open();
            var file = CostFile();
            // The thread switches to a culture whose decimal separator is a point, and the costs
            // read must be the same. The finally block puts ru-RU back even if the run throws.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            try { app.Run(new CostExecute(), f => f.ChooseFile(file), f => { }); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU"); }
            Assert.Equal(350.125, app.El(1030).get_Parameter(Cost).AsDouble(), 6);
            Assert.Equal(500.25, app.El(1031).get_Parameter(Cost).AsDouble(), 6);
        }

        [Fact]
        public void CostImportAddsAMissingCostDefinitionToTheSharedParameterFileAndKeepsTheOthers()
        {
            // The shared parameter file next to the command's assembly loses every line with the
            // cost GUID, so the import has to add that definition back. The original text is kept
            // for the finally block.
            var shared = Path.Combine(Path.GetDirectoryName(typeof(CostExecute).Assembly.Location), "SharedParams.txt");
            var original = File.ReadAllText(shared);
            try
            {
                File.WriteAllLines(shared, Array.FindAll(File.ReadAllLines(shared), l => !l.Contains(Cost.ToString())));
                var app = TestHost.Open();
                var file = CostFile();
                app.Run(new CostExecute(), f => f.ChooseFile(file), f => { });
                Assert.Equal(350.125, app.El(1030).get_Parameter(Cost).AsDouble(), 6);
                var text = File.ReadAllText(shared);
                // The file still has the SOLMEREN_Parameters group and the TestHost.ABC
                // definition, and now also the cost definition.
                Assert.Contains("GROUP\t1\tSOLMEREN_Parameters", text);
                Assert.Contains(TestHost.ABC.ToString(), text);
                Assert.Contains(Cost.ToString(), text);
            }
            finally { File.WriteAllText(shared, original); }
        }
    }
}
