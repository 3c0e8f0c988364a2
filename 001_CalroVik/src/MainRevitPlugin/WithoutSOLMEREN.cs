/*
 * Base command that hides chosen elements in the active view. Collect supplies the ids and
 * NothingToHide the message shown when there are none; subclasses such as HideWBS override both.
 * Hiding goes through ExportAlias.HideElementsInView inside a transaction opened here.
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
    /// Скрыть готовые - Со сметным свойством: на активном виде скрываются элементы, у которых назначено свойство АВС
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class WithoutSOLMEREN : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            // The ids are gathered into a list before the transaction, so that an empty result can
            // cancel the command without changing the document.
            List<ElementId> ids = Collect(doc).ToList();
            if (ids.Count == 0)
            {
                MessageBox.Show(NothingToHide, "АВС");
                return Result.Cancelled;
            }
            using (Transaction t = new Transaction(doc, "Скрыть элементы"))
            {
                t.Start();
                ExportAlias.HideElementsInView(doc, doc.ActiveView, ids);
                t.Commit();
            }
            return Result.Succeeded;
        }

        protected virtual IEnumerable<ElementId> Collect(Document doc) => Class1.GetAllElementsActiveViewWithSOLMEREN(doc);
        protected virtual string NothingToHide => "На активном виде нет элементов со сметным свойством АВС.";
    }
}
