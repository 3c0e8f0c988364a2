using System.Xml;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Очистить структуру: из всех разделов сметной структуры удаляются отнесенные элементы
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class DeleteStructure : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            // If the document holds no estimate structure, nothing is cleared and the command
            // reports cancellation.
            if (SmetStructureForm.ReadStructure(doc) == null)
            {
                return Result.Cancelled;
            }
            XmlDocument docXml;
            GetSmetXML.ClearStructure(doc, out docXml);
            // Writing to the document's data storage changes the model, so it has to run inside an
            // open transaction.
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
