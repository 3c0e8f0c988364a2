using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace SOLMEREN.Tests
{
    // Panel "Технология": assign (1100), copy (2100), clear (3100) and mark (4100) estimate properties.
    public class TechnologyTests
    {
        /// <summary>
        /// The АВС parameter gets the description after a leading newline, while the storage gets
        /// the whole record: "?code*text*#id#@" with the element's own id.
        /// </summary>
        [Fact]
        public void AssignWritesTheAnsweredKeyToParameterAndStorage()
        {
            var app = TestHost.Assigned(1030);
            Assert.Equal("\nУстройство стен железобетонных из бетона B25", app.Abc(1030));
            Assert.Equal("?ФЕР06-01-001-16*Устройство стен железобетонных из бетона B25*#1030#@", new SOLMERENForDataStorage().GetTextSOLMEREN(app.El(1030)));
            // Only the picked wall is assigned; 1031, of the same type, gets nothing.
            Assert.Null(app.Abc(1031));
        }

        [Fact]
        public void AssignWritesTheAnsweredKeyToTheStorageOfAStackedWallOfOneWall()
        {
            // Changed, unlike Assigned, sets no answer file, and environment variables persist
            // from earlier tests, so each test sets its own.
            var app = TestHost.Changed(TestHost.StackedWall);
            Environment.SetEnvironmentVariable("SOLMEREN_KB_ANSWER", System.IO.Path.Combine(TestHost.Root, "examples", "kb-answer.txt"));
            TestHost.Pick(new long[] { 2000 });
            Assert.Equal(Result.Succeeded, app.Run(new PropSOLMEREN()));
            // The record carries the stacked wall's id 2000, not that of its member 2002.
            Assert.Equal("?ФЕР06-01-001-16*Устройство стен железобетонных из бетона B25*#2000#@", new SOLMERENForDataStorage().GetTextSOLMEREN(app.El(2000)));
        }

        [Fact]
        public void AssignWithTheWindowCancelledChangesNothing()
        {
            var app = TestHost.Open();
            // With no answer file the АВС window is taken as cancelled. The variable is unset
            // because an earlier test may have left it set.
            Environment.SetEnvironmentVariable("SOLMEREN_KB_ANSWER", null);
            TestHost.Pick(new long[] { 1030 });
            app.Run(new PropSOLMEREN());
            // Either outcome counts: the parameter left absent or left empty.
            Assert.True(string.IsNullOrEmpty(app.Abc(1030)));
        }

        [Fact]
        public void AssignOnACategoryThatCannotTakeThePropertySaysSo()
        {
            var app = TestHost.Open();
            TestHost.Pick(new long[] { 1001 });
            string text = null;
            // The answer reads the message and closes the form itself, so Run does not close it
            // again.
            app.Run(new PropSOLMEREN(), f => { text = f.Text(); f.Close(); });
            Assert.Contains("не может быть назначено", text);
            // The parameter is not even added to the element.
            Assert.Null(app.El(1001).get_Parameter(TestHost.ABC));
        }
    
        [Fact]
        public void CopyGivesTheKeyToTheWallsOfTheSameTypeHiddenOnesOnlyWhenTickedAndKeepsTheCheckBoxes()
        {
            var app = TestHost.Assigned(1030);
            app.HideByHand(1031);
            app.Select(1030);
            // There are two answers: the copy form, then the report. With hidden elements left
            // out, the only wall of the type is 1031, which is hidden by hand, so nothing is
            // found.
            app.Run(new CopyProperty(), f => { f.Find<CheckBox>("Включая скрытые элементы").Checked = false; f.Press("Да"); }, report => Assert.Contains("не найдены", report.Text()));
            Assert.Null(app.Abc(1031));
            Assert.Equal(Result.Succeeded, app.Run(new CopyProperty(), f => { f.Find<CheckBox>("Включая скрытые элементы").Checked = true; f.Press("Да"); }, report => Assert.Contains("Установлено значение АВС", report.Text())));
            Assert.Equal(app.Abc(1030), app.Abc(1031));
            // 1032 is the brick wall, of another type, so it never gets the key.
            Assert.Null(app.Abc(1032));
            // The checkbox states are kept in the document. The first character is '1' because the
            // last run ticked "Включая скрытые элементы".
            Assert.Equal('1', new StorageForCopeCheckBox(app.Doc()).Read()[0]);
        }

        // an element of the model given the "АВС" parameter, and the stored key when there is one
        static void WithKey(Newtonsoft.Json.Linq.JObject model, long id, string key)
        {
            var e = TestHost.Element(model, id);
            // Elements in the model file may have no Parameters array.
            if (e["Parameters"] == null) e["Parameters"] = new Newtonsoft.Json.Linq.JArray();
            ((Newtonsoft.Json.Linq.JArray)e["Parameters"]).Add(new Newtonsoft.Json.Linq.JObject { ["Name"] = "АВС", ["Guid"] = TestHost.ABC.ToString(), ["StorageType"] = "String", ["Value"] = key == null ? null : "\nКлюч" });
            // The key is spliced into the JSON text as it is, so it must hold no quote or
            // backslash.
            if (key != null) e["Entities"] = Newtonsoft.Json.Linq.JArray.Parse("[{\"Schema\": \"b77287cd-bb06-47ac-88e0-717d5412f934\", \"Fields\": {\"SOLMEREN\": \"" + key + "\"}}]");
        }
        /// <summary>
        /// Reads the storage record, not the parameter.
        /// </summary>
        static string Stored(UIApplication app, long id) => new SOLMERENForDataStorage().GetTextSOLMEREN(app.El(id));

        [Fact]
        public void CopyOnStackedWallsKeepsEveryPieceOfTheKey()
        {
            var app = TestHost.Changed(m =>
            {
                var elements = (Newtonsoft.Json.Linq.JArray)m["Elements"];
                elements.Add(Newtonsoft.Json.Linq.JObject.Parse("{\"Id\": 1022, \"Class\": \"WallType\", \"Category\": \"-2003500\", \"Name\": \"Составная стена\"}"));
                // Each stacked wall has two members, first and first+1: 1070 has 1072 and 1073,
                // and 1071 has 1074 and 1075.
                foreach (var (wall, first) in new[] { (1070L, 1072L), (1071L, 1074L) })
                {
                    elements.Add(Newtonsoft.Json.Linq.JObject.Parse($"{{\"Id\": {wall}, \"Class\": \"Wall\", \"Category\": \"-2003500\", \"Name\": \"Составная стена\", \"TypeId\": 1022, \"LevelId\": 1001, \"Box\": [0, 5000, 0, 6000, 5200, 6000]}}"));
                    elements.Add(Newtonsoft.Json.Linq.JObject.Parse($"{{\"Id\": {first}, \"Class\": \"Wall\", \"Category\": \"OST_Walls\", \"TypeId\": 1020, \"StackedWallOwnerId\": {wall}}}"));
                    elements.Add(Newtonsoft.Json.Linq.JObject.Parse($"{{\"Id\": {first + 1}, \"Class\": \"Wall\", \"Category\": \"OST_Walls\", \"TypeId\": 1021, \"StackedWallOwnerId\": {wall}}}"));
                }
                WithKey(m, 1070, "?ФЕР06-01-001-16*Стена*#1072#@?ФЕР08-02-001*Кладка*#1073#@?ФЕР15-02-016*Штукатурка*@?ФЕР26-01-039*Утепление*#2#@");
            });
            app.Select(1070);
            Assert.Equal(Result.Succeeded, app.Run(new CopyProperty(), f => f.Press("Да"), report => Assert.Contains("для  1 элементов", report.Text())));
            // Pieces naming a member are moved to the matching member (1072→1074, 1073→1075). The
            // piece with no id gets the target stacked wall's own id, 1071. "#2#" names no member
            // and is kept as it is.
            Assert.Equal("?ФЕР06-01-001-16*Стена*#1074#@?ФЕР08-02-001*Кладка*#1075#@?ФЕР15-02-016*Штукатурка*#1071#@?ФЕР26-01-039*Утепление*#2#@", Stored(app, 1071));
        }

        [Fact]
        public void CopyFromARoomGivesTheKeyToTheRoomsOfTheSameName()
        {
            var app = TestHost.Changed(m =>
            {
                // Rooms are matched on the ROOM_NAME value, so each room needs that parameter as
                // well as its Name.
                foreach (var (id, name) in new[] { (1080L, "Кухня"), (1081L, "Кухня"), (1082L, "Спальня") })
                {
                    ((Newtonsoft.Json.Linq.JArray)m["Elements"]).Add(Newtonsoft.Json.Linq.JObject.Parse($"{{\"Id\": {id}, \"Class\": \"Room\", \"Category\": \"OST_Rooms\", \"Name\": \"{name}\", \"LevelId\": 1001, \"Box\": [0, 0, 0, 3000, 3000, 3000], \"Parameters\": [{{\"Name\": \"Имя\", \"BuiltIn\": \"ROOM_NAME\", \"Value\": \"{name}\"}}]}}"));
                    WithKey(m, id, id == 1080 ? "?ФЕР11-01-011*Полы*#1080#@" : null);
                }
            });
            app.Select(1080);
            Assert.Equal(Result.Succeeded, app.Run(new CopyProperty(), f => f.Press("Да"), report => Assert.Contains("Установлено значение АВС", report.Text())));
            // Only 1081 shares the name "Кухня". Its copy carries its own id.
            Assert.Equal("?ФЕР11-01-011*Полы*#1081#@", Stored(app, 1081));
            Assert.True(string.IsNullOrEmpty(Stored(app, 1082)));
        }

        [Fact]
        public void CopyFromARebarByItsHostsCategoryLeavesTheRebarsOfOtherHosts()
        {
            var app = TestHost.Changed(m =>
            {
                // These are clones of rebar 1060: 1061 is hosted by wall 1031 and 1062 by 1041.
                foreach (var (id, host) in new[] { (1061L, 1031L), (1062L, 1041L) })
                {
                    var rebar = (Newtonsoft.Json.Linq.JObject)TestHost.Element(m, 1060).DeepClone();
                    rebar["Id"] = id; rebar["HostId"] = host;
                    ((Newtonsoft.Json.Linq.JArray)m["Elements"]).Add(rebar);
                    WithKey(m, id, null);
                }
                WithKey(m, 1060, "?ФЕР06-01-034*Армирование*#1060#@");
            });
            app.Select(1060);
            Assert.Equal(Result.Succeeded, app.Run(new CopyProperty(), f => { f.Find<CheckBox>("Дублировать по категории элемента-родителя").Checked = true; f.Press("Да"); },
                report => Assert.Contains("для  1 элементов", report.Text())));
            // Only 1061 is counted in the report. Its record takes its own id in place of 1060.
            Assert.Equal("?ФЕР06-01-034*Армирование*#1061#@", Stored(app, 1061));
            Assert.True(string.IsNullOrEmpty(Stored(app, 1062)));
        }

        [Fact]
        public void CopyComparingAParameterEmptyOnBothWallsTakesThemAsEqual()
        {
            var app = TestHost.Changed(m =>
            {
                foreach (var id in new long[] { 1030, 1031 })
                    ((Newtonsoft.Json.Linq.JArray)TestHost.Element(m, id)["Parameters"]).Add(Newtonsoft.Json.Linq.JObject.Parse("{\"Name\": \"Комментарии\", \"Value\": \"\"}"));
                WithKey(m, 1030, "?ФЕР06-01-001-16*Стена*#1030#@");
                WithKey(m, 1031, null);
            });
            app.Select(1030);
            Assert.Equal(Result.Succeeded, app.Run(new CopyProperty(), f =>
            {
                // Only the second level of the tree, under the group nodes, holds parameter names.
                f.Find<TreeView>().Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).First(n => n.Text == "Комментарии").Checked = true;
                f.Press("Да");
            }, report => Assert.Contains("Установлено значение АВС", report.Text())));
            Assert.Equal("?ФЕР06-01-001-16*Стена*#1031#@", Stored(app, 1031));
        }

        [Fact]
        public void CopyWithTheStructureLinksTheCopyOnlyWhereTheSourceIsLinked()
        {
            // wall 11030: its id ends in the source's id 1030; it is linked by layer
            var app = TestHost.Changed(m => ((Newtonsoft.Json.Linq.JArray)m["Elements"]).Add(new Newtonsoft.Json.Linq.JObject(TestHost.Element(m, 1032)) { ["Id"] = 11030 }));
            Environment.SetEnvironmentVariable("SOLMEREN_KB_ANSWER", System.IO.Path.Combine(TestHost.Root, "examples", "kb-answer.txt"));
            TestHost.Pick(new long[] { 1030 });
            app.Run(new PropSOLMEREN());
            // The storage can be written only inside an open transaction.
            using (var t = new Transaction(app.Doc(), "структура"))
            {
                t.Start();
                new AdnSettingsDataStorageHelper(app.Doc()).Write("<Estimate><EstimateInformation><Item ID=\"10\"><Links><Item Value=\"1030\" /></Links></Item>"
                    + "<Item ID=\"20\"><Links><Item Value=\"11030+-1+?\" /></Links></Item></EstimateInformation></Estimate>");
                t.Commit();
            }
            app.Select(1030);
            app.Run(new CopyProperty(), f => { f.Find<CheckBox>("С отнесением к сметной структуре").Checked = true; f.Press("Да"); }, report => { });
            var xml = new System.Xml.XmlDocument { InnerXml = new AdnSettingsDataStorageHelper(app.Doc()).Read() };
            // 1031 is linked under item 10 beside 1030.
            Assert.Equal(new[] { "1030", "1031" }, xml.SelectNodes("//Item[@ID='10']/Links/Item/@Value").Cast<System.Xml.XmlNode>().Select(v => v.Value));
            // The suffixed link of 11030 is not taken as a link of 1030, even though its id ends
            // in 1030.
            Assert.Equal(new[] { "11030+-1+?" }, xml.SelectNodes("//Item[@ID='20']/Links/Item/@Value").Cast<System.Xml.XmlNode>().Select(v => v.Value));
        }

        [Fact]
        public void ClearRemovesTheKeyFromParameterAndStorageAndFromTheHostedRebars()
        {
            // 1031 is assigned first, so the clear below can be checked to leave it alone.
            var app = TestHost.Assigned(1031);
            var answer = TestHost.Temp("kb-arm.txt");
            // The first line answers the host. The second is a rebar record, whose "#arm#" is
            // turned into "#arm_1060#" for the rebar 1060 hosted by 1030.
            System.IO.File.WriteAllText(answer, "ФЕР06-01-001-16*Стена\nФЕР06-01-034*Армирование стен*#arm#@\n");
            Environment.SetEnvironmentVariable("SOLMEREN_KB_ANSWER", answer);
            // The selection is emptied before the pick, as in Assigned.
            app.Select();
            TestHost.Pick(new long[] { 1030 });
            app.Run(new PropSOLMEREN());
            Assert.Equal("?ФЕР06-01-034*Армирование стен*#arm_1060#@", new SOLMERENForDataStorage().GetTextSOLMEREN(app.El(1060)));
            app.Select(1030);
            Assert.Equal(Result.Succeeded, app.Run(new CleaningProperty()));
            Assert.True(string.IsNullOrEmpty(app.Abc(1030)));
            Assert.True(string.IsNullOrEmpty(new SOLMERENForDataStorage().GetTextSOLMEREN(app.El(1030))));
            Assert.True(string.IsNullOrEmpty(app.Abc(1060)));
            Assert.True(string.IsNullOrEmpty(new SOLMERENForDataStorage().GetTextSOLMEREN(app.El(1060))));
            // Only the selected wall and its rebars are cleared.
            Assert.False(string.IsNullOrEmpty(app.Abc(1031)));
        }

        [Fact]
        public void AssignShowsTheHostsRebarsSplitByTheMarkedParameterWithTheirVariants()
        {
            var app = TestHost.Changed(m =>
            {
                var bar = TestHost.Element(m, 1060);
                ((Newtonsoft.Json.Linq.JArray)bar["Parameters"]).Add(new Newtonsoft.Json.Linq.JObject { ["Name"] = "Марка", ["Value"] = "К-1" });
                ((Newtonsoft.Json.Linq.JArray)bar["Parameters"]).Add(new Newtonsoft.Json.Linq.JObject { ["Name"] = "Комментарии", ["Value"] = "Хомуты\nшаг=200" });
                // The clone 1061 keeps HostId, so both bars belong to wall 1030.
                var other = (Newtonsoft.Json.Linq.JObject)bar.DeepClone();
                other["Id"] = 1061;
                // The length only needs to differ from 1060's, so the part shows "варианты".
                other["Parameters"].First(p => (string)p["Name"] == "Длина стержня")["Value"] = 3100;
                bar.AddAfterSelf(other);
            });
            var file = TestHost.Temp("user-params-rebar.txt");
            // "{делить}" marks the parameter the rebars are split by. Both bars have "Марка" К-1,
            // so they form one part.
            System.IO.File.WriteAllText(file, "Марка{делить}\nДлина стержня\nКомментарии\n");
            using (var t = new Transaction(app.Doc(), "параметры")) { t.Start(); new UserParamsStorage(app.Doc()).Write(file); t.Commit(); }
            var part = Assert.Single(Assert.Single(new RebarParts(app.El(1030)).JsonRebars).Parts);
            Assert.Equal("Марка = К-1", part.Name);
            Assert.Contains(part.Attributes, a => a.Name == "Длина стержня" && a.Value == "варианты");
            // Only the first line of a multi-line value is shown, and "шаг=200" becomes no
            // attribute.
            Assert.Contains(part.Attributes, a => a.Name == "Комментарии" && a.Value == "Хомуты");
            Assert.DoesNotContain(part.Attributes, a => a.Name == "шаг");
        }

        [Fact]
        public void MarkAsAssignedStoresTheMarkOnTheSelectedElements()
        {
            var app = TestHost.Open();
            app.Select(1030, 1041);
            app.Run(new LikeSetSOLMEREN());
            // The mark "@@@" is stored in place of a key, and ExistSOLMEREN counts it as assigned.
            Assert.Equal("@@@", new SOLMERENForDataStorage().GetTextSOLMEREN(app.El(1030)));
            Assert.Equal("@@@", new SOLMERENForDataStorage().GetTextSOLMEREN(app.El(1041)));
            Assert.True(Class1.ExistSOLMEREN(app.El(1030)));
        }
    
        [Fact]
        public void AssignTranslatesAnOldKeyWithTheElementsValues()
        {
            var app = TestHost.Changed(m => TestHost.Element(m, 1030)["Parameters"].Last.AddAfterSelf(
                new Newtonsoft.Json.Linq.JObject { ["Name"] = "АВС", ["Guid"] = TestHost.ABC.ToString(), ["Value"] = "?ФЕР06*Стена т.'RVT_Толщина' мм*#1030#@" }));
            // With the window cancelled, the old key is still translated and written.
            Environment.SetEnvironmentVariable("SOLMEREN_KB_ANSWER", null);
            TestHost.Pick(new long[] { 1030 });
            app.Run(new PropSOLMEREN());
            // 'RVT_Толщина' is replaced with the wall's own value, 200.
            Assert.Equal("\nСтена т.'200' мм", app.Abc(1030));
            Assert.DoesNotContain("RVT_", new SOLMERENForDataStorage().GetTextSOLMEREN(app.El(1030)));
        }

        [Fact]
        public void AssignKeepsAnOldKeyThatCannotBeTranslated()
        {
            // Walls have no "Ширина проема", so the placeholder cannot be filled, and the old key
            // stays unchanged in the parameter.
            const string old = "?ФЕР06*Проем т.'RVT_Ширина проема' мм*#1030#@";
            var app = TestHost.Changed(m => TestHost.Element(m, 1030)["Parameters"].Last.AddAfterSelf(
                new Newtonsoft.Json.Linq.JObject { ["Name"] = "АВС", ["Guid"] = TestHost.ABC.ToString(), ["Value"] = old }));
            Environment.SetEnvironmentVariable("SOLMEREN_KB_ANSWER", null);
            TestHost.Pick(new long[] { 1030 });
            app.Run(new PropSOLMEREN());
            Assert.Equal(old, app.Abc(1030));
        }

        [Fact]
        public void AssignWithARebarRecordThatCannotBeSetStillAssignsTheHost()
        {
            var app = TestHost.Open();
            var answer = TestHost.Temp("kb-arm-text.txt");
            // The rebar line lacks the "code*text" form, so it cannot be set. The host line still
            // can.
            System.IO.File.WriteAllText(answer, "ФЕР06-01-001-16*Стена\nАрмирование стен#arm#@\n");
            Environment.SetEnvironmentVariable("SOLMEREN_KB_ANSWER", answer);
            TestHost.Pick(new long[] { 1030 });
            // The command still succeeds; the message about the rebars is the only form.
            Assert.Equal(Result.Succeeded, app.Run(new PropSOLMEREN(), f => Assert.Contains("Не установлено свойство АВС для арматур", f.Text())));
            Assert.Equal("\nСтена", app.Abc(1030));
            Assert.True(string.IsNullOrEmpty(app.Abc(1060)));
        }
    }
}
