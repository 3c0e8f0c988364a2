/*
 * Reads Revit parameters and formats them as "\nName=value" lines in millimetres, square metres
 * and cubic metres, with a "-1" or null result when a category cannot be handled. Name lookups go
 * through Select_Parameter, and uslovie decides whether a found parameter counts as filled.
 * Layered elements get one total thickness before the text is built by
 * CollectParametersForSOLMEREN_multy. Elements without layers, and the numbered parts of stair
 * landings and runs, are built here line by line. Area helpers call CollectorParameters inside
 * TemporaryTransaction, which starts a transaction only when the document has none open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    public partial class Class1
    {
        // параметр по имени в нижнем регистре: экземпляра, затем типа, со значением
        public static Parameter Select_Parameter(Element elem, string NameParameter)
        {
            return Select_ParameterUslov(elem, NameParameter);
        }

        // параметр по имени в нижнем регистре, даже без значения (null - у элемента и типа его нет)
        public static Parameter Select_Parameter1(Element elem, string NameParameter)
        {
            // GetTypeId gives an invalid id for elements without a type, so type can be null; the
            // ?. below then makes the last fallback yield null instead of throwing.
            Element type = elem.Document.GetElement(elem.GetTypeId());
            // Only Definition.Name is lowercased, so NameParameter must already be lowercase:
            // passing "Толщина" would never match either fallback. The order is a filled parameter
            // first, then any instance parameter, then any type parameter.
            return Select_Parameter(elem, NameParameter)
                ?? elem.Parameters.Cast<Parameter>().FirstOrDefault(p => p.Definition.Name.ToLower() == NameParameter)
                ?? type?.Parameters.Cast<Parameter>().FirstOrDefault(p => p.Definition.Name.ToLower() == NameParameter);
        }

        // параметр есть и у него есть значение
        public static bool uslovie(Parameter p)
        {
            // A value whose text is empty or only whitespace counts as not filled, even when
            // HasValue is true.
            return p != null && p.HasValue && !string.IsNullOrWhiteSpace(GetValParam(p));
        }

        // строки "Имя=значение" элемента целиком (толщина - всего элемента); "-1" для категории, которую нельзя обработать
        public static string CollectParametersForSOLMEREN(ExternalCommandData cData, Element elem, bool isMulty, string st_param, Action act)
        {
            // Layer widths are in feet. For example, layers of 0.5 ft and 0.25 ft sum to 0.75 ft,
            // which becomes 0.75 × 304.8 = 228.6 mm below.
            SetSOLMERENMain.IsMultiLayers(elem.Document, elem, out IList<CompoundStructureLayer> layers);
            double width = layers.Sum(l => l.Width);
            Parameter thickness = Select_Parameter(elem, "толщина");
            // The "толщина" parameter is used only when the layers sum to exactly zero, for
            // example an element with no layers.
            if (width == 0 && uslovie(thickness))
                width = thickness.AsDouble();
            // ToString() with no arguments uses the current culture, so the decimal separator in
            // the thickness text follows system settings.
            return CollectParametersForSOLMEREN_multy(cData, elem, null, Math.Round(width * 304.8, 1).ToString(), st_param, act);
        }

        // строки "Имя=значение" элемента без слоев (арматура, колонны, двери...); null - категорию нельзя обработать
        static string CollectParametersOfElement(Element elem, BuiltInCategory bic)
        {
            // Stair runs and landings pass even when their category is not in the
            // CategoriesSOLMEREN list.
            if (!CategoriesSOLMEREN.IsCategorySOLMEREN(bic) && !(elem is StairsRun) && !(elem is StairsLanding))
                return null;
            StringBuilder result = new StringBuilder();
            if (elem is Rebar || elem is RebarInSystem || elem is FabricSheet)
            {
                // The single id is grouped under the element name, which gives exactly one group
                // holding only this element.
                GroupRebar rebar = new GroupRebar(elem.Document, elem.Name, new[] { elem.Id }.GroupBy(id => elem.Name).First());
                // A zero mass writes "Масса=" with an empty value instead of "0".
                result.Append("\nДлина=" + rebar.totalLenth + "\nМасса=" + (rebar.totalmass != 0 ? rebar.totalmass.ToString() : "") + "\nКоличество=" + rebar.count);
                if (rebar.totarea != 0)
                    result.Append("\nПлощадь=" + rebar.totarea);
            }
            foreach (string name in new[] { "Длина", "Ширина", "Высота", "Толщина", "Диаметр", "Периметр", "Площадь", "Объем", "Масса", "Количество" })
                result.Append(GetUserParameterForExport(elem, name, result.ToString()).Replace(Environment.NewLine, "\n"));
            // When neither the rebar block nor the user parameters produced a count, the element
            // counts as one piece.
            if (!result.ToString().Contains("\nКоличество="))
                result.Append("\nКоличество=1");
            return result.ToString();
        }

        public static string GetValueMassa(Parameter massa) => CollectorParameters.GetValueMassa(massa);

        public static double sqFootToSquareM(double sqFoot) => CollectorParameters.sqFootToSquareM(sqFoot);

        // площадь стены без вставок (фут2), площадь проемов, число вставок; внутри открытой транзакции или во временной
        public static void OpeningAreaFor_Multy_WallCopy(Wall wall, out double wallAreaGross, out double openingArea, out int count)
        {
            // When the document is already modifiable, TemporaryTransaction returns null. A using
            // block over null skips Dispose, so the measurement runs in the caller's open
            // transaction.
            using (TemporaryTransaction(wall.Document))
                openingArea = CollectorParameters.OpeningAreaForWall(wall, out wallAreaGross, out count);
        }

        // площадь перекрытия без проемов, м2; -1, если площади нет
        public static double AreaBruttoForFloorCopy(Element floor)
        {
            using (TemporaryTransaction(floor.Document))
                return CollectorParameters.AreaBruttoForFloor(floor);
        }

        // временная транзакция, если у документа нет открытой (Dispose ее откатывает)
        internal static Transaction TemporaryTransaction(Document doc)
        {
            // Inside an open transaction, null is returned so that callers work in that
            // transaction instead of starting their own.
            if (doc.IsModifiable)
                return null;
            Transaction transaction = new Transaction(doc, "Temp");
            transaction.Start();
            return transaction;
        }

        // есть значение АВС (в том числе "@@@" - отмечен как назначенный)
        public static bool ExistSOLMEREN(Element elem)
        {
            return !string.IsNullOrEmpty(GetStringParameterSOLMEREN(elem));
        }

        public static bool ExistWBS(Element elem)
        {
            return !string.IsNullOrEmpty(GetStringParameterWBS(elem));
        }

        public static bool ExistWBSForCleaning(Element elem)
        {
            return ExistWBS(elem);
        }

        // есть сметная стоимость (GetStringCost читает параметр стоимости с этим Guid или хранилище составной стены)
        public static bool ExistCOSTForCleaning(Element elem, Guid guidCost)
        {
            return !string.IsNullOrEmpty(GetStringCost(elem));
        }

        // части площадки лестницы: 1.1 - монолитный материал, 1.2 - проступь
        public static string GetParametersStairsLanding(StairsLanding landing, string idPart, out ElementId materialId)
        {
            Element type = landing.Document.GetElement(landing.GetTypeId());
            // "1.2" takes the tread material. Every other idPart, not only "1.1", takes the
            // structural material and the full set of lines below.
            materialId = type.get_Parameter(idPart == "1.2" ? BuiltInParameter.STAIRS_TREAD_STRUCT_MATERIAL_PARAM : BuiltInParameter.STAIRS_STRUCT_MATERIAL_PARAM).AsElementId();
            Parameter area = Select_Parameter(landing, "площадь");
            BoundingBoxXYZ box = landing.get_BoundingBox(null);
            // 0.09290304 converts ft² to m², so 10 ft² gives 0.929030 m². Without a filled area
            // parameter, the bounding box's XY footprint is used instead.
            double square = Math.Round(uslovie(area) ? area.AsDouble() * 0.09290304 : (box.Max.X - box.Min.X) * (box.Max.Y - box.Min.Y) * 0.09290304, 6);
            if (idPart == "1.2")
                return "\nПлощадь=" + square;
            double thickness = Math.Round(landing.Thickness * 304.8, 1);
            // Area in m² times thickness in mm, divided by 1000, gives m³. For example, 2 m² × 200
            // mm / 1000 = 0.4 m³.
            return "\nПлощадь=" + square + "\nТолщина=" + thickness + "\nОбъем=" + Math.Round(square * thickness / 1000, 6);
        }

        // части марша лестницы: 2.1 - монолитный материал, 2.2 - подступенок, 2.3 - проступь
        public static string GetParametersStairsRun(StairsRun run, string idPart, out ElementId materialId)
        {
            Element type = run.Document.GetElement(run.GetTypeId());
            Stairs stairs = run.GetStairs();
            double width = Math.Round(run.ActualRunWidth * 304.8, 1);
            if (idPart == "2.2")
            {
                materialId = type.get_Parameter(BuiltInParameter.STAIRS_RUN_TREAD_DEPTH).AsElementId();
                double height = Math.Round(stairs.ActualRiserHeight * 304.8, 1);
                // Riser area in m² is count × height mm × width mm / 1e6. For example, 10 × 150 ×
                // 1200 / 1e6 = 1.8 m².
                return "\nКоличество=" + run.ActualRisersNumber + "\nВысота=" + height + "\nШирина=" + width + "\nПлощадь=" + Math.Round(run.ActualRisersNumber * height * width / 1000000, 6);
            }
            if (idPart == "2.3")
            {
                materialId = type.get_Parameter(BuiltInParameter.STAIRS_TREAD_STRUCT_MATERIAL_PARAM).AsElementId();
                double depth = Math.Round(stairs.ActualTreadDepth * 304.8, 1);
                // Tread area is worked out the same way: for example, 9 treads × 300 mm × 1200 mm
                // / 1e6 = 3.24 m².
                return "\nКоличество=" + run.ActualTreadsNumber + "\nГлубина=" + depth + "\nШирина=" + width + "\nПлощадь=" + Math.Round(run.ActualTreadsNumber * depth * width / 1000000, 6);
            }
            materialId = type.get_Parameter(BuiltInParameter.STAIRS_RUN_STRUCTURAL_USAGE_PARAM).AsElementId();
            Parameter volume = Select_Parameter(run, "объем");
            // The type is cast to StairsRunType for StructuralDepth. 0.028316846592 converts ft³
            // to m³, and an unfilled volume gives 0.
            return "\nШирина=" + width + "\nВысота=" + Math.Round(run.Height * 304.8, 1) + "\nТолщина=" + Math.Round(((StairsRunType)type).StructuralDepth * 304.8, 1)
                + "\nОбъем=" + (uslovie(volume) ? Math.Round(volume.AsDouble() * 0.028316846592, 6) : 0);
        }
    }
}
