/*
 * Runs the add-in through the host the way Revit loads it and checks the results from outside. The
 * ribbon log maps each button id to its command class, a pressed button changes a model the host
 * saves, and the first Idling event records the active document and the Revit version.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.UI;
using Xunit;

namespace SOLMEREN.Tests
{
    // The start: Revit_SOLMEREN.OnStartup through the host's load path builds the ribbon; buttons run their commands.
    public class StartTests
    {
        [Fact]
        public void TheHostStartsTheAddInWithEveryButtonOfTheRibbon()
        {
            var output = TestHost.Host("");
            Assert.Contains("OnStartup: Succeeded", output);
            Assert.Contains("Tab: Сметная система АВС", output);
            // Each button logs as an indented line of the form id, caption, arrow and SOLMEREN
            // class. The optional \r copes with CRLF output, and ToDictionary throws if an id
            // shows up twice.
            var buttons = Regex.Matches(output, @"^\s+(\d+): .* -> SOLMEREN\.(\w+)\r?$", RegexOptions.Multiline).Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            var expected = new Dictionary<string, string>
            {
                ["1100"] = "PropSOLMEREN", ["2100"] = "CopyProperty", ["3100"] = "CleaningProperty", ["4100"] = "LikeSetSOLMEREN",
                ["20"] = "CommandWriteSettings", ["21"] = "CommandReadSettings", ["22"] = "DeleteStructure", ["23"] = "RemoveElement",
                ["30"] = "WithoutSOLMEREN", ["31"] = "HideSmetElements", ["40"] = "ViewElements", ["41"] = "ViewAllElements",
                ["50"] = "ExportAlias", ["51"] = "LoadAllElementsParametersXML_All", ["60"] = "WriteTypesFile", ["61"] = "SetSOLMERENFromFile",
                ["62"] = "ExportSmetStructure", ["63"] = "ImportSmetStructure", ["151"] = "CostExecute", ["152"] = "CostClearExecute",
                ["7"] = "NavigatorElements", ["8"] = "LoadAllElementsParametersXML", ["9"] = "SeedataStorage",
                ["100"] = "FindElementExecute", ["101"] = "FindTypeExecute", ["102"] = "FindShapeExecute", ["103"] = "FindHostExecute",
                ["104"] = "FindIFCGuidExecute", ["110"] = "Settings", ["111"] = "UserParams", ["12"] = "Help", ["13"] = "LinkSOLMEREN", ["14"] = "ToYouTube",
            };
            // Comparing sorted pairs fails on any missing, extra or re-pointed button, whatever
            // order the ribbon was built in.
            Assert.Equal(expected.OrderBy(kv => kv.Key), buttons.OrderBy(kv => kv.Key));
        }

        [Fact]
        public void APressedButtonRunsItsCommandOnTheModel()
        {
            var saved = TestHost.Temp("pressed.json");
            // Presses 1100, PropSOLMEREN, with wall 1031 picked, then saves the model to JSON so
            // the assigned key text can be searched.
            var output = TestHost.Host($"--model {Path.Combine(TestHost.Root, "examples", "model.json")} --press 1100 --pick 1031 --save {saved}");
            Assert.Contains("Result: Succeeded", output);
            Assert.Contains("Устройство стен железобетонных", File.ReadAllText(saved));
        }

        [Fact]
        public void TheFirstIdlingKeepsTheActiveDocument()
        {
            var app = TestHost.Open();
            // The field is cleared first, so the assert shows that the Idling event set it and no
            // earlier test did.
            Revit_SOLMEREN.doc = null;
            var ui = new UIControlledApplication(app.Application);
            Assert.Equal(Result.Succeeded, new Revit_SOLMEREN().OnStartup(ui));
            // Raising Idling by hand stands in for Revit's first idle moment after startup.
            ui.RaiseIdling(app, new Autodesk.Revit.UI.Events.IdlingEventArgs());
            Assert.Same(app.Doc(), Revit_SOLMEREN.doc);
            Assert.Equal("Autodesk Revit 2024", VersionRevit.GetVersion());
        }
    }
}
