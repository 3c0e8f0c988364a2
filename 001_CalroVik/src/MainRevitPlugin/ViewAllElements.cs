/*
 * Unhides every non-type element that is hidden in the active view. The transaction, clearing of
 * АВС hide marks and clearing of the stored last-hidden list are all handled by ViewElements.Show.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Показать элементы - Все элементы: на активном виде показываются все скрытые элементы
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ViewAllElements : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            Autodesk.Revit.DB.View view = doc.ActiveView;
            List<ElementId> toShow = new FilteredElementCollector(doc).WhereElementIsNotElementType()
                .Where(e => e.CanBeHidden(view) && e.IsHidden(view)).Select(e => e.Id).ToList();
            // When nothing is hidden, a message is shown and the command returns Cancelled without
            // opening a transaction.
            if (toShow.Count == 0)
            {
                MessageBox.Show("На активном виде нет скрытых элементов.", "АВС");
                return Result.Cancelled;
            }
            ViewElements.Show(doc, view, toShow);
            return Result.Succeeded;
        }
    }
}
