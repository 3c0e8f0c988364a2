/*
 * Repoints the SOLMEREN add-in manifest at a plugin DLL in a folder the user chooses. It reads the
 * manifest for the selected Revit version and extracts the text between the Assembly tags. It
 * opens a folder dialog at the current DLL's folder, and from the chosen folder derives a new DLL
 * path that must exist. It then replaces the old path in the manifest and overwrites the file.
 * Each failed check shows a message or quietly returns Failed, and the change applies after Revit
 * restarts.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Serializable]
    internal class Settings : IExternalCommand
    {
        public Result Execute(
            ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var UserVar = string.Empty;
            VersionRevit.GetSelectedUserVar(out UserVar);
            // Only the digits of the selected version are kept, and they name the version folder
            // under the shared Addins directory.
            var versionNumber = Class1.Only_Digital(UserVar).Trim();
            var addinFileName = "SOLMEREN.addin";
            var addinPath = "C:/ProgramData/Autodesk/Revit/Addins/" + versionNumber + "/" + addinFileName;
            var input = string.Empty;
            try
            {
                if (!System.IO.File.Exists(addinPath))
                {
                    MessageBox.Show("Не найден файл " + addinFileName);
                    return Result.Failed;
                }

                using (var streamReader = new System.IO.StreamReader(addinPath))
                {
                    while (!streamReader.EndOfStream)
                        input = streamReader.ReadToEnd();
                }

                // The first opening tag and the last closing tag bound the assembly path; if
                // either is missing, the manifest is rejected.
                var assemblyStart = input.IndexOf("<Assembly>");
                var assemblyEnd = input.LastIndexOf("</Assembly>");
                if (assemblyStart == -1 || assemblyEnd == -1)
                {
                    MessageBox.Show("Файл SOLMEREN.addin не соответствует формату");
                    return Result.Failed;
                }

                // The offset 10 is the length of "<Assembly>"; for "<Assembly>X</Assembly>", start
                // is 0 and end is 11, giving Substring(10, 1), which is "X".
                var assemblyPath = input.Substring(assemblyStart + 10, assemblyEnd - assemblyStart - 10);
                var dialog = new FolderBrowserDialog
                {
                    RootFolder = Environment.SpecialFolder.MyComputer
                };
                var dllName = "SOLMEREN_Plugin_24.dll";
                if (assemblyPath.IndexOf(dllName) == -1)
                {
                    MessageBox.Show("Файл SOLMEREN.addin не соответствует формату");
                    return Result.Failed;
                }
                // The dialog starts at the current path with the DLL name cut off, and this start
                // value is kept to detect an unchanged choice.
                dialog.SelectedPath = assemblyPath.Remove(assemblyPath.IndexOf(dllName));
                var initialPath = dialog.SelectedPath;
                dialog.ShowDialog();
                var selectedPath = dialog.SelectedPath;
                // Leaving the folder unchanged or ending with an empty path counts as a cancel.
                if (selectedPath.Equals(initialPath))
                    return Result.Failed;
                if (string.IsNullOrEmpty(selectedPath))
                    return Result.Failed;
                var rootPath = selectedPath;
                // If the chosen path contains "solmeren_win" in any case, the root ends at the
                // next backslash after it. For example, "D:\Tools\Solmeren_win\Lib" gives the root
                // "D:\Tools\Solmeren_win" and the DLL
                // "D:\Tools\Solmeren_win\Exec\SOLMEREN_Plugin_24.dll". If no backslash follows,
                // the relative part stays empty.
                var solmerenWinIndex = selectedPath.ToLower().IndexOf("solmeren_win");
                var relativePath = string.Empty;
                if (solmerenWinIndex != -1)
                {
                    selectedPath = selectedPath.Replace("/", "\\");
                    var separatorIndex = selectedPath.IndexOf("\\", solmerenWinIndex);
                    if (separatorIndex != -1)
                    {
                        rootPath = selectedPath.Substring(0, separatorIndex);
                        relativePath = "\\Exec\\" + dllName;
                    }
                }
                else
                {
                    // Otherwise the chosen folder is treated as the parent of a Solmeren_win
                    // folder.
                    relativePath = "\\Solmeren_win\\Exec\\" + dllName;
                }

                if (string.IsNullOrEmpty(rootPath) | string.IsNullOrWhiteSpace(rootPath))
                    return Result.Failed;
                if (!System.IO.File.Exists(rootPath + relativePath))
                {
                    MessageBox.Show("По указанному пути не найден файл " + dllName);
                    return Result.Failed;
                }

                var newValue = rootPath + relativePath;
                // Replace changes every occurrence of the old path in the manifest, not only the
                // one inside the Assembly tags.
                input = input.Replace(assemblyPath, newValue);
                // FileMode.Create truncates the existing manifest, which is then rewritten as
                // UTF-8.
                var fileStream = new System.IO.FileStream(addinPath, FileMode.Create);
                var streamWriter = new System.IO.StreamWriter(fileStream, System.Text.Encoding.UTF8);
                try
                {
                    streamWriter.WriteLine(input);
                    streamWriter.Close();
                    fileStream.Close();
                    fileStream.Dispose();
                }
                catch
                {
                    MessageBox.Show("Не удалось указать новый путь в файле AddIn.", "SOLMEREN");
                    return Result.Failed;
                }

                MessageBox.Show("Изменения вступят в силу после перезагрузки Revit.", "SOLMEREN");
                return Result.Succeeded;
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show("Нет доступа к файлу " + addinFileName + ".Возможно, необходимы права администратора");
                return Result.Failed;
            }
        }
    }
}
