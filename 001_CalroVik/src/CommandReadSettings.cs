using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Показать структуру: разделы сметной структуры с отнесенными элементами; элементы выбранного раздела выделяются
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandReadSettings : IExternalCommand
    {
        /// <summary>
        /// Only reads the stored structure and changes the selection, so no transaction is opened
        /// even though the mode is Manual.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            // A null result ends the command as cancelled before any XML is parsed.
            string xml = SmetStructureForm.ReadStructure(uidoc.Document);
            if (xml == null)
            {
                return Result.Cancelled;
            }
            XmlDocument docXml = new XmlDocument();
            docXml.LoadXml(xml);
            using SmetStructureForm form = new SmetStructureForm(docXml, uidoc.Document, "Сметная структура");
            // If the dialog is cancelled or no section is chosen, the current selection is left
            // unchanged.
            if (form.ShowDialog() != DialogResult.OK || form.Section == null)
            {
                return Result.Cancelled;
            }
            uidoc.Selection.SetElementIds(form.SectionElements);
            return Result.Succeeded;
        }
    }
}
