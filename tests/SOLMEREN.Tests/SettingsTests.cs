/*
 * Covers the settings commands and the help buttons. Settings rewrites the assembly path in the
 * add-in manifest for the current Revit version, UserParams stores a user parameter file in the
 * document for the exports, and each help button, pressed in the separate host, sends its page to
 * a browser that the host logs.
 */
using System;
using System.IO;
using Autodesk.Revit.UI;
using Xunit;

namespace SOLMEREN.Tests
{
    // Panel "<version>": settings (110, 111); panel "Справка" (12, 13, 14).
    public class SettingsTests
    {
        /// <summary>
        /// Manifest path for Revit 2024, matching the version each test sets.
        /// </summary>
        const string Manifest = "/C:/ProgramData/Autodesk/Revit/Addins/2024/SOLMEREN.addin";

        [Fact]
        public void SettingsRepointsTheManifestToTheChosenFolder()
        {
            var app = TestHost.Open();
            // The version decides which manifest the command looks for.
            VersionRevit.SetVersion("Autodesk Revit 2024");
            Directory.CreateDirectory(Path.GetDirectoryName(Manifest));
            File.WriteAllText(Manifest, "<RevitAddIns><AddIn><Assembly>/old/Solmeren_win/Exec/SOLMEREN_Plugin_24.dll</Assembly></AddIn></RevitAddIns>");
            var chosen = TestHost.Temp("abc");
            File.WriteAllText(chosen + "\\Solmeren_win\\Exec\\SOLMEREN_Plugin_24.dll", "");   // Windows path arithmetic, as the code does it
            string done = null;
            // Choosing a folder that holds the DLL makes the command write the new path into the
            // manifest and show a message.
            app.Run(new Settings(), f => f.ChooseFolder(chosen), f => done = f.Text());
            Assert.Contains("<Assembly>" + chosen + "\\Solmeren_win\\Exec\\SOLMEREN_Plugin_24.dll</Assembly>", File.ReadAllText(Manifest));
            Assert.NotNull(done);
        }

        [Fact]
        public void SettingsWithoutAManifestSaysSo()
        {
            var app = TestHost.Open();
            VersionRevit.SetVersion("Autodesk Revit 2024");
            if (File.Exists(Manifest)) File.Delete(Manifest);
            string text = null;
            // Without the manifest the command fails and names the missing file.
            Assert.Equal(Result.Failed, app.Run(new Settings(), f => text = f.Text()));
            Assert.Equal("Не найден файл SOLMEREN.addin", text);
        }

        [Fact]
        public void UserParamsStoresTheChosenFileForTheExports()
        {
            var app = TestHost.Open();
            var file = TestHost.Temp("user-params.txt");
            // A plain name and a name with a {сумма} suffix. The collected lines carry each name
            // without its suffix.
            File.WriteAllText(file, "Марка\nДлина стержня{сумма}\n");
            Assert.Equal(Result.Succeeded, app.Run(new UserParams(), f => f.ChooseFile(file), f => { }));
            Assert.Equal(file, new UserParamsStorage(app.Doc()).Read());
            Assert.Contains("\nМарка=С-1", Class1.CollectParametersForSOLMEREN(new ExternalCommandData { Application = app }, app.El(1030), false, "", Class1.Action.set));
            Assert.Contains("\nДлина стержня=2900", Class1.CollectParametersForSOLMEREN(new ExternalCommandData { Application = app }, app.El(1060), false, "", Class1.Action.set));
        }
    
        [Theory]
        [InlineData("12", "http://help.docs-portal.example/bim-manual/")]
        [InlineData("13", "https://abc.example/products")]
        [InlineData("14", "https://www.youtube.com/watch?v=gLzeIBq-rZM")]
        public void HelpButtonsOpenTheirPages(string button, string url)
        {
            // Runs the host with one button press and checks its log: the command succeeds and the
            // browser is sent the page.
            var output = TestHost.Host("--press " + button);
            Assert.Contains("Result: Succeeded", output);
            Assert.Contains("[browser] " + url, output);
        }
    }
}
