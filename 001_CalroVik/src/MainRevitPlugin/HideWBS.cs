using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;

namespace SOLMEREN
{
    /// <summary>
    /// Скрыть готовые - С кодом вида работ: на активном виде скрываются элементы, у которых назначен код вида работ
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class HideWBS : WithoutSOLMEREN
    {
        protected override IEnumerable<ElementId> Collect(Document doc) => Class1.GetAllElementsActiveViewWithWBS(doc);
        protected override string NothingToHide => "На активном виде нет элементов с кодом вида работ.";
    }
}
