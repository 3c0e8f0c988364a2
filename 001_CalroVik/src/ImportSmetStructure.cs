using System;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Импорт сметной структуры из файла в документ
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ImportSmetStructure : IExternalCommand
    {
        /// <summary>
        /// Lets the user pick a file and stores its whole XML text in the document as one string,
        /// which HideSmetElements reads later.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Сметная структура|*.xml|Все файлы|*.*";
            ofd.Title = "Импорт сметной структуры";
            if (ofd.ShowDialog() != DialogResult.OK)
            {
                return Result.Cancelled;
            }
            XmlDocument docXml = new XmlDocument();
            try
            {
                // Loading only checks that the file parses. On failure nothing is written and no
                // transaction is started.
                docXml.Load(ofd.FileName);
            }
            catch (Exception)
            {
                MessageBox.Show("Файл не является файлом сметной структуры.", "АВС");
                return Result.Failed;
            }
            using (Transaction t = new Transaction(doc, "Изменение сметной структуры"))
            {
                t.Start();
                new AdnSettingsDataStorageHelper(doc).Write(docXml.OuterXml);
                t.Commit();
            }
            return Result.Succeeded;
        }
    }
}
