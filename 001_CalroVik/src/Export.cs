using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Экспорт кодов видов работ выбранных элементов (или всех элементов проекта с кодом) во внешний файл
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Export : IExternalCommand
    {
        /// <summary>
        /// Exports to CSV. With nothing selected, it falls back to every element returned by
        /// GetAllElementsIdViewWithWBS.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            ICollection<ElementId> ids = uidoc.Selection.GetElementIds();
            if (ids.Count == 0)
            {
                ids = ForCsv.GetAllElementsIdViewWithWBS(doc).ToList();
            }
            StringBuilder sb = new StringBuilder("Код элемента;Имя;Код вида работ");
            int count = 0;
            foreach (ElementId id in ids)
            {
                Element element = doc.GetElement(id);
                string wbs = ForCsv.GetStringParameterWBS(element);
                if (!string.IsNullOrEmpty(wbs))
                {
                    // Line breaks inside the value become spaces, so each element stays on one
                    // semicolon-separated row.
                    sb.Append("\n" + id.ToString() + ";" + element.Name + ";" + wbs.Replace("\n", " ").Trim());
                    count++;
                }
            }
            // When no element has a value, no file is written, but the command still reports
            // success.
            if (count == 0)
            {
                MessageBox.Show("Нет элементов с заполненным свойством Код вида работ", "SOLMEREN");
                return Result.Succeeded;
            }
            ForCsv.SaveTextToFile(sb.ToString());
            return Result.Succeeded;
        }
    }
}
