using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Скрыть готовые - С кодом вида работ: на активном виде скрываются элементы, у которых назначен код вида работ
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class HideWBS : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            List<ElementId> ids = Class1.GetAllElementsActiveViewWithWBS(doc).ToList();
            if (ids.Count == 0)
            {
                MessageBox.Show("На активном виде нет элементов с кодом вида работ.", "АВС");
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
    }
}
