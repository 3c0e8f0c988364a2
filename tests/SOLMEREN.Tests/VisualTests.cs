/*
 * Tests of the visualization commands: each test prepares a model through TestHost, runs the hide
 * or show commands, then checks hiddenness in the active view and the marks read through
 * HiddenElements and DataLastElementsHide.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace SOLMEREN.Tests
{
    // Panel "Визуализация": hide the elements with an estimate property (30), show the hidden ones (40, 41).
    public class VisualTests
    {
        static bool Hidden(UIApplication app, long id) => app.El(id).IsHidden(app.Doc().ActiveView);

        [Fact]
        public void HideWithPropertyHidesTheWallsThatHaveAKeyOrTheAssignedMark()
        {
            // Wall 1030 gets a key through the assign job; 1031 is then selected and
            // LikeSetSOLMEREN run, whose result isn't checked, though 1031 is later expected
            // hidden.
            var app = TestHost.Assigned(1030);
            app.Select(1031);
            app.Run(new LikeSetSOLMEREN());
            Assert.Equal(Result.Succeeded, app.Run(new WithoutSOLMEREN()));
            Assert.True(Hidden(app, 1030) && Hidden(app, 1031));
            // Wall 1032 got neither, so it must stay visible.
            Assert.False(Hidden(app, 1032));
            Assert.True(new HiddenElements().GetIsHidden(app.El(1030)));
        }

        [Fact]
        public void HideWithPropertyOnAViewWithoutKeysSaysSoAndHidesNothing()
        {
            var app = TestHost.Open();
            string text = null;
            // The single answer only records the dialog's text; Run then closes the dialog.
            app.Run(new WithoutSOLMEREN(), f => text = f.Text());
            Assert.Contains("нет элементов со сметным свойством", text);
            Assert.Empty(new FilteredElementCollector(app.Doc()).Where(e => e.IsHidden(app.Doc().ActiveView)));
        }

        [Fact]
        public void ShowHiddenShowsWhatTheHideCommandsHid()
        {
            var app = TestHost.Assigned(1030);
            app.Run(new WithoutSOLMEREN());
            // Hidden between the commands and not by them, so ViewElements is expected to leave
            // 1032 hidden.
            app.HideByHand(1032);
            Assert.Equal(Result.Succeeded, app.Run(new ViewElements()));
            Assert.False(Hidden(app, 1030));
            Assert.True(Hidden(app, 1032));
            Assert.False(new HiddenElements().GetIsHidden(app.El(1030)));
        }

        [Fact]
        public void ShowAllShowsEveryHiddenElementAndTakesOffTheHiddenMarks()
        {
            var app = TestHost.Assigned(1030);
            app.Run(new WithoutSOLMEREN());
            app.HideByHand(1041);
            Assert.Equal(Result.Succeeded, app.Run(new ViewAllElements()));
            Assert.Empty(new FilteredElementCollector(app.Doc()).Where(e => e.IsHidden(app.Doc().ActiveView)));
            Assert.False(new HiddenElements().GetIsHidden(app.El(1030)));
            // The stored list of last hidden elements reads back as an empty string.
            Assert.Equal("", new DataLastElementsHide(app.Doc()).ReadListHide());
        }
    }
}
