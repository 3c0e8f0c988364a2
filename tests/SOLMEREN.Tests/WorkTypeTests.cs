/*
 * Tests of the work-type code commands: Coded gives wall 1030 a code through AddWBS, while Code
 * and Stacked write codes straight into a changed model file. The tests then run duplicate, hide,
 * export and delete, and compare the stored strings. A code string is a run of pieces of the form
 * ?code*name*#id#@.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SOLMEREN.Tests
{
    // The work-type code commands of the ribbon's other branch, run by class name.
    public class WorkTypeTests
    {
        static UIApplication Coded()
        {
            var app = TestHost.Open();
            // Set in the test process because AddWBS runs in-process and takes its answer from
            // this file.
            Environment.SetEnvironmentVariable("SOLMEREN_WBS_ANSWER", Path.Combine(TestHost.Root, "examples", "wbs-answer.txt"));
            // One pick, wall 1030, is queued for AddWBS.
            TestHost.Pick(new long[] { 1030 });
            Assert.Equal(Result.Succeeded, app.Run(new AddWBS()));
            return app;
        }

        [Fact]
        public void AddWritesTheAnsweredCodeToTheWall()
        {
            var app = Coded();
            Assert.Equal("?01.02*Монтаж стен*#1030#@", new WBSForDataStorage().GetTextWBS(app.El(1030)));
            // The parameter holds the name after a leading newline, while the storage text keeps
            // the full piece.
            Assert.Equal("\nМонтаж стен", app.El(1030).get_Parameter(new Guid("be5a2704-1510-40b2-a346-8e3ddb9dc2dc")).AsString());
        }

        [Fact]
        public void DuplicateCopiesTheCodeToAWallOfTheSameType()
        {
            var app = Coded();
            app.Select(1030);
            // The first form is confirmed with Да; the second gets a no-op and Run closes it. Wall
            // 1031, of the same type, gets the piece with its own id; wall 1032 stays empty.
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
            // File.Delete doesn't throw on a missing file, and removing it means the checks see
            // only this run's output.
            File.Delete(file);
            app.Run(new Export(), f => f.ChooseFile(file));
            Assert.Contains("1030", File.ReadAllText(file));
            Assert.Contains("Монтаж стен", File.ReadAllText(file));
        }

        // the work-type code stored on an element of the model file, in its parameter (read-only if asked) and storage
        static void Code(JObject element, string value, bool readOnly = false)
        {
            // Existing parameters are kept and the code is appended; Entities, below, is replaced
            // outright.
            element["Parameters"] = element["Parameters"] ?? new JArray();
            ((JArray)element["Parameters"]).Add(new JObject { ["Name"] = "Код вида работ", ["Guid"] = "be5a2704-1510-40b2-a346-8e3ddb9dc2dc", ["Value"] = SetWBSMain.GetStringForSetElement(value), ["ReadOnly"] = readOnly });
            element["Entities"] = new JArray { new JObject { ["Schema"] = "B09117CD-BB06-47AC-88E0-717D5412F934", ["Fields"] = new JObject { ["WBS"] = value } } };
        }

        // two stacked walls of one type (the category the work-type commands take for them), each of a concrete and
        // a brick wall; the first one coded
        static UIApplication Stacked(string code, bool painted = false) => TestHost.Changed(m =>
        {
            var elements = (JArray)m["Elements"];
            // The category is given as a number string, as the stacked walls of the commands use.
            elements.Add(new JObject { ["Id"] = 1022, ["Class"] = "WallType", ["Category"] = "-2003500", ["Name"] = "Составная стена" });
            // Each owner w gets members w+1 (concrete) and w+2 (brick): 1070 owns 1071 and 1072,
            // 1080 owns 1081 and 1082.
            foreach (var w in new long[] { 1070, 1080 })
            {
                elements.Add(new JObject { ["Id"] = w, ["Class"] = "Wall", ["Category"] = "-2003500", ["Name"] = "Составная стена", ["TypeId"] = 1022, ["LevelId"] = 1001 });
                elements.Add(new JObject { ["Id"] = w + 1, ["Class"] = "Wall", ["Category"] = "OST_Walls", ["Name"] = "Стена ж/б 200", ["TypeId"] = 1020, ["LevelId"] = 1001, ["StackedWallOwnerId"] = w });
                elements.Add(new JObject { ["Id"] = w + 2, ["Class"] = "Wall", ["Category"] = "OST_Walls", ["Name"] = "Стена кирпичная утепленная 500", ["TypeId"] = 1021, ["LevelId"] = 1001, ["StackedWallOwnerId"] = w });
            }
            Code(TestHost.Element(m, 1070), code);
            if (painted) TestHost.Element(m, 1070)["PaintMaterialIds"] = new JArray(1013);
        });

        [Fact]
        public void DuplicateCopiesAStackedWallsCodeToItsMembersWithEveryPiece()
        {
            var app = Stacked("?01.02*Монтаж стен*#1071#@?01.03*Кладка*#1072#@?01.05*Грунтовка*@?01.06*Утепление*#2#@");
            app.Select(1070);
            Assert.Equal(Result.Succeeded, app.Run(new DuplicateWB(), f => f.Press("Да"), f => { }));
            // Worked mapping: #1071# becomes #1081# and #1072# becomes #1082#, the piece without
            // an id gets the owner #1080#, and #2# is kept as is.
            Assert.Equal("?01.02*Монтаж стен*#1081#@?01.03*Кладка*#1082#@?01.05*Грунтовка*#1080#@?01.06*Утепление*#2#@", new WBSForDataStorage().GetTextWBS(app.El(1080)));
        }

        [Fact]
        public void DuplicateCopiesAPaintedStackedWallsCodeWithThePaintOption()
        {
            var app = Stacked("?01.02*Монтаж стен*#1071#@?01.03*Кладка*#1072#@", painted: true);
            app.Select(1070);
            Assert.Equal(Result.Succeeded, app.Run(new DuplicateWB(), f => { f.Find<CheckBox>("checkBox7").Checked = true; f.Press("Да"); }, f => { }));
            Assert.Equal("?01.02*Монтаж стен*#1081#@?01.03*Кладка*#1082#@", new WBSForDataStorage().GetTextWBS(app.El(1080)));
        }

        [Fact]
        public void DuplicateWithThePaintOptionLeavesOutOnlyAPaintPieceWithoutAMaterialId()
        {
            var app = TestHost.Changed(m =>
            {
                // The second piece's id is written as 1030!Краска; after duplication, 1031 keeps
                // only the first piece with its own id.
                Code(TestHost.Element(m, 1030), "?01.02*Монтаж стен*#1030#@?01.07*Окраска*#1030!Краска#@");
                Code(TestHost.Element(m, 1031), "");   // the wall of the same type has the parameter, empty
                TestHost.Element(m, 1030)["PaintMaterialIds"] = new JArray(1013);
            });
            app.Select(1030);
            // TaskDialog answers are queued separately from Run's form answers and are taken Yes
            // first, then No.
            TaskDialog.Answers.Enqueue((TaskDialogResult.Yes, false));
            TaskDialog.Answers.Enqueue((TaskDialogResult.No, false));
            Assert.Equal(Result.Succeeded, app.Run(new DuplicateWB(), f => { f.Find<CheckBox>("checkBox7").Checked = true; f.Press("Да"); }, f => { }));
            Assert.Equal("?01.02*Монтаж стен*#1031#@", ForCsv.GetStringParameterWBS(app.El(1031)));
        }

        [Fact]
        public void DuplicateIsCancelledWhenThePickIsCancelled()
        {
            var app = TestHost.Open();
            // Open cleared the pick queue, so with no pick the command is expected to return
            // Cancelled.
            Assert.Equal(Result.Cancelled, app.Run(new DuplicateWB()));
        }

        [Fact]
        public void DeleteClearsTheCodeBesideAnElementWhoseCodeIsReadOnly()
        {
            var app = TestHost.Changed(m =>
            {
                Code(TestHost.Element(m, 1030), "?01.02*Монтаж стен*#1030#@");
                // Only 1031's parameter is read-only; the assertion checks just 1030.
                Code(TestHost.Element(m, 1031), "?01.02*Монтаж стен*#1031#@", readOnly: true);
            });
            app.Select(1030, 1031);
            TaskDialog.Answers.Enqueue((TaskDialogResult.Yes, false));
            TaskDialog.Answers.Enqueue((TaskDialogResult.No, false));
            Assert.Equal(Result.Succeeded, app.Run(new DeleteWBS()));
            Assert.True(string.IsNullOrEmpty(ForCsv.GetStringParameterWBS(app.El(1030))));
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
