using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace SOLMEREN.Tests
{
    // The work-type code commands of the ribbon's other branch, run by class name.
    public class WorkTypeTests
    {
        static UIApplication Coded()
        {
            var app = TestHost.Open();
            Environment.SetEnvironmentVariable("SOLMEREN_WBS_ANSWER", Path.Combine(TestHost.Root, "examples", "wbs-answer.txt"));
            TestHost.Pick(new long[] { 1030 });
            Assert.Equal(Result.Succeeded, app.Run(new AddWBS()));
            return app;
        }

        [Fact]
        public void AddWritesTheAnsweredCodeToTheWall()
        {
            var app = Coded();
            Assert.Equal("?01.02*Монтаж стен*#1030#@", new WBSForDataStorage().GetTextWBS(app.El(1030)));
            Assert.Equal("\nМонтаж стен", app.El(1030).get_Parameter(new Guid("be5a2704-1510-40b2-a346-8e3ddb9dc2dc")).AsString());
        }

        [Fact]
        public void DuplicateCopiesTheCodeToAWallOfTheSameType()
        {
            var app = Coded();
            app.Select(1030);
            app.Run(new DuplicateWB(), f => f.Press("Да"), f => { });
            Assert.Equal("?01.02*Монтаж стен*#1031#@", ForCsv.GetStringParameterWBS(app.El(1031)));
            Assert.True(string.IsNullOrEmpty(ForCsv.GetStringParameterWBS(app.El(1032))));
        }

        [Fact]
        public void HideHidesTheCodedElementsInTheActiveView()
        {
            var app = Coded();
            app.Run(new HideWBS());
            var view = app.Doc().ActiveView;
            Assert.True(app.El(1030).IsHidden(view));
            Assert.False(app.El(1031).IsHidden(view));
        }

        [Fact]
        public void ExportWritesTheCodesToAFile()
        {
            var app = Coded();
            var file = TestHost.Temp("wbs.txt");
            File.Delete(file);
            app.Run(new Export(), f => f.ChooseFile(file));
            Assert.Contains("1030", File.ReadAllText(file));
            Assert.Contains("Монтаж стен", File.ReadAllText(file));
        }

        [Fact]
        public void DeleteClearsTheCode()
        {
            var app = Coded();
            app.Select(1030);
            Assert.Equal(Result.Succeeded, app.Run(new DeleteWBS()));
            Assert.True(string.IsNullOrEmpty(ForCsv.GetStringParameterWBS(app.El(1030))));
        }
    }
}
