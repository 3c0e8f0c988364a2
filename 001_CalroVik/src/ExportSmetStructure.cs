using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Экспорт сметной структуры документа в файл
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ExportSmetStructure : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // A null result means the structure could not be read, so the command is cancelled.
            string xml = SmetStructureForm.ReadStructure(commandData.Application.ActiveUIDocument.Document);
            if (xml == null)
            {
                return Result.Cancelled;
            }
            SaveFileDialog dlgSave = new SaveFileDialog();
            dlgSave.Filter = "Сметная структура|*.xml";
            dlgSave.Title = "Экспорт сметной структуры";
            if (dlgSave.ShowDialog() != DialogResult.OK)
            {
                return Result.Cancelled;
            }
            XmlDocument docXml = new XmlDocument();
            // Parsing before saving means malformed text throws here and is not written to the
            // file.
            docXml.LoadXml(xml);
            docXml.Save(dlgSave.FileName);
            return Result.Succeeded;
        }
    }
}
