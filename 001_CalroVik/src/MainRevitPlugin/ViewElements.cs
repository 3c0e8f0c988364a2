/*
 * Unhides, in the active view, elements hidden by АВС commands. It gathers ids from two sources:
 * the stored last-hidden list and elements carrying the HiddenElements mark. Show then unhides
 * them, clears the marks and empties the stored list in one transaction; ViewAllElements reuses
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Показать элементы - Скрытые АВС: на активном виде показываются элементы, скрытые командами АВС
    /// (отмеченные HiddenElements и записанные в DataLastElementsHide); отметки снимаются
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ViewElements : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            Autodesk.Revit.DB.View view = doc.ActiveView;
            HiddenElements hide = new HiddenElements();
            DataLastElementsHide dataHide = new DataLastElementsHide(doc);
            List<ElementId> toShow = new List<ElementId>();
            // The stored list looks like "id, id": Trim removes the spaces, empty entries are
            // skipped, and any entry that is not an integer makes Convert.ToInt32 throw.
            foreach (string id in dataHide.ReadListHide().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Element el = doc.GetElement(new ElementId(Convert.ToInt32(id.Trim())));
                // Ids of deleted elements (GetElement returns null) and of elements already
                // visible in the view are dropped.
                if (el != null && el.IsHidden(view))
                    toShow.Add(el.Id);
            }
            foreach (Element el in new FilteredElementCollector(doc).WhereElementIsNotElementType())
            {
                // The Contains check keeps ids that are already in the list from being added a
                // second time.
                if (!toShow.Contains(el.Id) && el.IsHidden(view) && hide.GetIsHidden(el))
                    toShow.Add(el.Id);
            }
            if (toShow.Count == 0)
            {
                MessageBox.Show("На активном виде нет элементов, скрытых командами АВС.", "АВС");
                return Result.Cancelled;
            }
            Show(doc, view, toShow);
            return Result.Succeeded;
        }

        /// <summary>
        /// Показывает элементы на виде, снимает с них отметки скрытия АВС и очищает список последних скрытых
        /// </summary>
        internal static void Show(Document doc, Autodesk.Revit.DB.View view, List<ElementId> toShow)
        {
            HiddenElements hide = new HiddenElements();
            using (Transaction t = new Transaction(doc, "Показать элементы"))
            {
                t.Start();
                view.UnhideElements(toShow);
                foreach (ElementId id in toShow)
                {
                    // Only elements that carry the АВС mark are reset; ids from ViewAllElements
                    // without a mark are just unhidden.
                    if (hide.GetIsHidden(doc.GetElement(id)))
                        hide.SetIsHide(doc.GetElement(id), false);
                }
                // The stored list is emptied on every call, including a reveal of all elements
                // from ViewAllElements.
                new DataLastElementsHide(doc).WriteListHide(string.Empty);
                t.Commit();
            }
        }
    }
}
