using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace SOLMEREN
{
    /// <summary>
    /// Краска (инструмент "Покраска") на гранях элемента
    /// </summary>
    public static class Paint
    {
        // число материалов краски на элементе; их Id - в paintIds
        public static int IsPainted(Element elem, out List<ElementId> paintIds)
        {
            // With true, GetMaterialIds returns only materials applied with the Paint tool, so an
            // unpainted element gives 0.
            paintIds = elem.GetMaterialIds(true).ToList();
            return paintIds.Count;
        }

        // окрашенная площадь материала, м2
        public static double GetAreaPaint(Element elem, ElementId paintId)
        {
            // Revit returns areas in square feet, and 1 ft² = 0.09290304 m². So 10 ft² gives
            // 0.929030 after rounding to six places.
            return Math.Round(elem.GetMaterialArea(paintId, true) * 0.09290304, 6);
        }

        // окрашенная площадь материала без вычета проемов (вставки удаляются в подтранзакции и возвращаются), м2
        public static double GetAreaPaintBrutto(Element elem, ElementId paintId)
        {
            Document doc = elem.Document;
            // The inserts are deleted inside a sub-transaction that is always rolled back, so the
            // model keeps them. The surrounding transaction is needed for the sub-transaction to
            // start.
            using (Class1.TemporaryTransaction(doc))
            {
                SubTransaction tr = new SubTransaction(doc);
                tr.Start();
                if (elem is HostObject host)
                    doc.Delete(host.FindInserts(true, true, true, true));
                // Regeneration is needed before measuring; without it the area still reflects the
                // deleted inserts.
                doc.Regenerate();
                double area = GetAreaPaint(elem, paintId);
                tr.RollBack();
                return area;
            }
        }
    }
}
