/*
 * Asks for a text file and stores its full path in the active document's UserParamsStorage inside
 * one transaction, then tells the user which path will be used.
 */
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Выбор файла с пользовательскими параметрами; путь сохраняется в документе (UserParamsStorage)
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class UserParams : IExternalCommand
    {
        public Result Execute(
            ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var doc = commandData.Application.ActiveUIDocument.Document;
            var dialog = new OpenFileDialog
            {
                Filter = "Текстовый файл|*.txt",
                Title = "Выберите файл с пользовательскими параметрами"
            };
            // Closing the dialog or getting an empty name cancels the command before any
            // transaction starts.
            if (dialog.ShowDialog() != DialogResult.OK || string.IsNullOrEmpty(dialog.FileName))
                return Result.Cancelled;

            // Write can create a DataStorage and set an entity, and both change the document, so
            // they need an open transaction.
            using (var transaction = new Transaction(doc, "Путь к файлу с пользовательскими параметрами"))
            {
                transaction.Start();
                new UserParamsStorage(doc).Write(dialog.FileName);
                // Only a Committed status counts as success; any other status fails the command
                // with a message.
                if (transaction.Commit() != TransactionStatus.Committed)
                {
                    MessageBox.Show("Не удалось сохранить путь к файлу с пользовательскими параметрами.", "SOLMEREN");
                    return Result.Failed;
                }
            }

            MessageBox.Show("Пользовательские параметры будут читаться из файла " + dialog.FileName, "SOLMEREN");
            return Result.Succeeded;
        }
    }
}
