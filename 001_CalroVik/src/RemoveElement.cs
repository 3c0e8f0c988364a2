/*
 * Removes each selected element from the estimate structure stored in the document, after checking
 * that something is selected and that the structure exists.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Удалить элемент: выбранные элементы удаляются из сметной структуры
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class RemoveElement : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            ICollection<ElementId> ids = uidoc.Selection.GetElementIds();
            if (ids.Count == 0)
            {
                MessageBox.Show("Выберите элементы, которые нужно удалить из сметной структуры.", "АВС");
                return Result.Cancelled;
            }
            // ReadStructure shows its own message when the document has no structure, so the
            // command only cancels here; the XML it returns is not used further.
            if (SmetStructureForm.ReadStructure(uidoc.Document) == null)
            {
                return Result.Cancelled;
            }
            foreach (ElementId id in ids)
            {
                // Each id goes by its string form, with one call per selected element.
                GetSmetXML.RemoveElement(uidoc.Document, id.ToString());
            }
            return Result.Succeeded;
        }
    }
}
