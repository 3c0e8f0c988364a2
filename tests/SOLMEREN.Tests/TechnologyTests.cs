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
        [Fact]
        public void AssignWritesTheAnsweredKeyToParameterAndStorage()
        {
            var app = TestHost.Assigned(1030);
            Assert.Equal("\nУстройство стен железобетонных из бетона B25", app.Abc(1030));
            Assert.Equal("?ФЕР06-01-001-16*Устройство стен железобетонных из бетона B25*#1030#@", new SOLMERENForDataStorage().GetTextSOLMEREN(app.El(1030)));
            Assert.Null(app.Abc(1031));
        }

        [Fact]
        public void AssignWithTheWindowCancelledChangesNothing()
        {
            var app = TestHost.Open();
            Environment.SetEnvironmentVariable("SOLMEREN_KB_ANSWER", null);
            TestHost.Pick(new long[] { 1030 });
            app.Run(new PropSOLMEREN());
            Assert.True(string.IsNullOrEmpty(app.Abc(1030)));
        }

        [Fact]
        public void AssignOnACategoryThatCannotTakeThePropertySaysSo()
        {
            var app = TestHost.Open();
            TestHost.Pick(new long[] { 1001 });
            string text = null;
            app.Run(new PropSOLMEREN(), f => { text = f.Text(); f.Close(); });
            Assert.Contains("не может быть назначено", text);
            Assert.Null(app.El(1001).get_Parameter(TestHost.ABC));
        }
    
        [Fact]
        public void CopyGivesTheKeyToTheWallsOfTheSameTypeHiddenOnesOnlyWhenTickedAndKeepsTheCheckBoxes()
        {
            var app = TestHost.Assigned(1030);
            app.HideByHand(1031);
            app.Select(1030);
            app.Run(new CopyProperty(), f => { f.Find<CheckBox>("Включая скрытые элементы").Checked = false; f.Press("Да"); }, report => Assert.Contains("не найдены", report.Text()));
            Assert.Null(app.Abc(1031));
            Assert.Equal(Result.Succeeded, app.Run(new CopyProperty(), f => { f.Find<CheckBox>("Включая скрытые элементы").Checked = true; f.Press("Да"); }, report => Assert.Contains("Установлено значение АВС", report.Text())));
            Assert.Equal(app.Abc(1030), app.Abc(1031));
            Assert.Null(app.Abc(1032));
            Assert.Equal('1', new StorageForCopeCheckBox(app.Doc()).Read()[0]);
        }

        [Fact]
        public void ClearRemovesTheKeyFromParameterAndStorageAndFromTheHostedRebars()
        {
            var app = TestHost.Assigned(1031);
            var answer = TestHost.Temp("kb-arm.txt");
            System.IO.File.WriteAllText(answer, "ФЕР06-01-001-16*Стена\nФЕР06-01-034*Армирование стен*#arm#@\n");
            Environment.SetEnvironmentVariable("SOLMEREN_KB_ANSWER", answer);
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
            Assert.False(string.IsNullOrEmpty(app.Abc(1031)));
        }

        [Fact]
        public void MarkAsAssignedStoresTheMarkOnTheSelectedElements()
        {
            var app = TestHost.Open();
            app.Select(1030, 1041);
            app.Run(new LikeSetSOLMEREN());
            Assert.Equal("@@@", new SOLMERENForDataStorage().GetTextSOLMEREN(app.El(1030)));
            Assert.Equal("@@@", new SOLMERENForDataStorage().GetTextSOLMEREN(app.El(1041)));
            Assert.True(Class1.ExistSOLMEREN(app.El(1030)));
        }
    
        [Fact]
        public void AssignTranslatesAnOldKeyWithTheElementsValues()
        {
            var app = TestHost.Changed(m => TestHost.Element(m, 1030)["Parameters"].Last.AddAfterSelf(
                new Newtonsoft.Json.Linq.JObject { ["Name"] = "АВС", ["Guid"] = TestHost.ABC.ToString(), ["Value"] = "?ФЕР06*Стена т.'RVT_Толщина' мм*#1030#@" }));
            Environment.SetEnvironmentVariable("SOLMEREN_KB_ANSWER", null);
            TestHost.Pick(new long[] { 1030 });
            app.Run(new PropSOLMEREN());
            Assert.Equal("\nСтена т.'200' мм", app.Abc(1030));
            Assert.DoesNotContain("RVT_", new SOLMERENForDataStorage().GetTextSOLMEREN(app.El(1030)));
        }

        [Fact]
        public void AssignKeepsAnOldKeyThatCannotBeTranslated()
        {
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
            System.IO.File.WriteAllText(answer, "ФЕР06-01-001-16*Стена\nАрмирование стен#arm#@\n");
            Environment.SetEnvironmentVariable("SOLMEREN_KB_ANSWER", answer);
            TestHost.Pick(new long[] { 1030 });
            Assert.Equal(Result.Succeeded, app.Run(new PropSOLMEREN(), f => Assert.Contains("Не установлено свойство АВС для арматур", f.Text())));
            Assert.Equal("\nСтена", app.Abc(1030));
            Assert.True(string.IsNullOrEmpty(app.Abc(1060)));
        }
    }
}
