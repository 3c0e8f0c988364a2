/*
 * Reads Revit parameter values as text, picks parameters by name, measures element geometry, and
 * parses helper strings. Name lookups search the element's own parameters first, preferring those
 * backed by a ParameterElement, then those with a value, and fall back to the element's type;
 * GetValParam turns the chosen parameter into a string. Geometry helpers read solids from the
 * element's top-level geometry and, when that yields nothing, from nested GeometryInstance
 * geometry, converting feet to square or cubic metres. The methods are static and keep no state
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace SOLMEREN
{
    public partial class Class1
    {
        // заполняет строку значением параметра из встроенного параметра
        public static string GetValueFromBuiltinParameter18(Element elem, BuiltInParameter bParam)
        {
            // "0" is the result when the element lacks the parameter or its storage type is None
            // with no usable display text.
            string strVal = "0";
            Parameter builtinParam = elem.get_Parameter(bParam);
            if (builtinParam != null)
            {
                StorageType util_storage = builtinParam.StorageType;

                // Switch Based on the Storage Type
                switch (util_storage)
                {
                    case StorageType.Double:
                        double dblVal = builtinParam.AsDouble();
                        // The raw internal value is formatted with the current culture, so no unit
                        // conversion happens here.
                        return dblVal.ToString();
                    case StorageType.Integer:
                        int intVal = builtinParam.AsInteger();
                        return intVal.ToString();
                    case StorageType.ElementId:
                        ElementId idVal = builtinParam.AsElementId();
                        // ElementId.ToString yields the id's number, not the referenced element's
                        // name.
                        return idVal.ToString();
                    case StorageType.String:
                        string strval = builtinParam.AsValueString();
                        // A display string of "0" is treated like a missing one so the raw string
                        // gets a chance; if both are null the method returns "0".
                        if (strval != null && strval != "0")
                            return strval;
                        strval = builtinParam.AsString();
                        if (strval != null)
                            return strval;
                        return "0";

                    case StorageType.None:
                        string strVal2 = builtinParam.AsValueString();
                        if (strVal2 != null && strVal2 != "0")
                            return strVal2;
                        break;
                }
            }
            return strVal;
        }

        // заполняет строку значением параметра из встроенного параметра
        public static string GetValueFromBuiltinParameter(Element elem, BuiltInParameter bParam)
        {
            // Same logic as GetValueFromBuiltinParameter18: "0" when the parameter is missing or
            // has no usable value.
            string strVal = "0";
            Parameter builtinParam = elem.get_Parameter(bParam);
            if (builtinParam != null)
            {
                StorageType util_storage = builtinParam.StorageType;

                // Switch Based on the Storage Type
                switch (util_storage)
                {
                    case StorageType.Double:
                        double dblVal = builtinParam.AsDouble();
                        return dblVal.ToString();
                    case StorageType.Integer:
                        int intVal = builtinParam.AsInteger();
                        return intVal.ToString();
                    case StorageType.ElementId:
                        ElementId idVal = builtinParam.AsElementId();
                        return idVal.ToString();
                    case StorageType.String:
                        string strval = builtinParam.AsValueString();
                        // Falls through to AsString when the display string is null or exactly
                        // "0"; returns "0" only if AsString is null too.
                        if (strval != null && strval != "0")
                            return strval;
                        strval = builtinParam.AsString();
                        if (strval != null)
                            return strval;
                        return "0";

                    case StorageType.None:
                        string strVal2 = builtinParam.AsValueString();
                        if (strVal2 != null && strVal2 != "0")
                            return strVal2;
                        break;
                }
            }
            return strVal;
        }

        // GetValue параметра ПШ
        public static string GetValueParameterForCompare(Element elem, string NameParameter)
        {
            Document doc = elem.Document;

            // Matches names case-insensitively; an element can expose several parameters with the
            // same name, such as a built-in and a shared one.
            var parameters = elem.Parameters.Cast<Parameter>().Where(p => p.Definition.Name.ToLower().Equals(NameParameter.ToLower()));

            int count = parameters.Count();

            // With exactly one match its value is returned at once, even an empty string, and the
            // type is not consulted.
            if (count == 1)
            {
                return GetValParam(parameters.First());
            }

            if (count > 1)
            {
                foreach (Parameter param in parameters)
                {
                    // Built-in parameters have ids that resolve to no element, so this pass
                    // prefers project or shared parameters defined by a ParameterElement.
                    if (doc.GetElement(param.Id) is ParameterElement)
                    {
                        string res = GetValParam(param);
                        if (res != null)
                            return res;
                    }
                }
                // Second pass takes the first same-named parameter that has a value.
                foreach (Parameter parameter in parameters.Where(p => p.HasValue))
                {
                    if (parameter != null)
                    {
                        string value = Class1.GetValParam(parameter);
                        if (value != null)
                            return value;
                    }
                }
            }

            var t = elem.GetTypeId();
            // An id of -1 means the element has no type, so there is no type-level fallback.
            if (t.IntegerValue != -1)
            {
                var typeParameters = doc.GetElement(t).Parameters.Cast<Parameter>().Where(p => p.Definition.Name.ToLower() == NameParameter.ToLower());

                if (typeParameters.Count() == 1)
                {
                    string res = GetValParam(typeParameters.First());
                    if (res != null)
                        return res;
                }
                if (typeParameters.Count() > 1)
                {
                    foreach (Parameter parameter in typeParameters)
                    {
                        if (parameter != null)
                        {
                            string res = GetValParam(parameter);
                            if (res != null)
                                return res;
                        }
                    }
                }
            }
            // null means the name matched nothing that produced a value on the instance or its
            // type.
            return null;
        }
        /// <summary>
        /// Returns null only for a null parameter; a parameter with no text and non-numeric storage
        /// gives an empty string.
        /// </summary>
        public static string GetValParam(Parameter p)
        {
            if (p != null)
            {
                // The formatted display value, which carries project units, wins over the raw
                // string.
                if (!String.IsNullOrEmpty(p.AsValueString()) && !String.IsNullOrWhiteSpace(p.AsValueString()))
                { return p.AsValueString(); }
                if (!String.IsNullOrEmpty(p.AsString()) && !String.IsNullOrWhiteSpace(p.AsString()))
                {
                    return p.AsString();
                }
                else
                {
                    // With no text at all, numeric storage is returned as the string form of
                    // FootToMetres(p).
                    if (p.StorageType == StorageType.Double || p.StorageType == StorageType.Integer)
                    {
                        p.AsDouble();
                        return FootToMetres(p).ToString();
                    }
                    return string.Empty;
                }
            }
            return null;
        }

        // проверяет параметры по условию и заменяет
        public static Parameter Select_ParameterUslov(Element elem, string NameParameter)
        {
            Document doc = elem.Document;
            // Parameter names are lowercased but NameParameter is compared as given, so callers
            // must pass it in lowercase to get a match.
            var parameters = elem.Parameters.Cast<Parameter>().Where(p => p.Definition.Name.ToLower().Equals(NameParameter));
            int count = parameters.Count();

            if (count == 1)
            {
                Parameter par = parameters.First();
                // The single match is returned only if uslovie accepts it; otherwise the search
                // continues to the type parameters.
                if (uslovie(par))
                {
                    return par;
                }
            }

            if (count > 1)
            {
                foreach (Parameter param in parameters)
                {
                    // Same preference as GetValueParameterForCompare: ParameterElement-backed
                    // parameters first, then ones with a value, each also having to pass uslovie.
                    if (doc.GetElement(param.Id) is ParameterElement && uslovie(param))
                    {
                        return param;
                    }
                }
                foreach (Parameter parameter in parameters.Where(p => p.HasValue))
                {
                    if (uslovie(parameter))
                    {
                        return parameter;
                    }
                }
            }

            var t = elem.GetTypeId();
            if (t.IntegerValue != -1)
            {
                var typeParameters = doc.GetElement(t).Parameters.Cast<Parameter>().Where(p => p.Definition.Name.ToLower() == NameParameter);

                if (typeParameters.Count() == 1)
                {
                    Parameter par = typeParameters.First();
                    if (uslovie(par))
                    {
                        return par;
                    }
                }
                if (typeParameters.Count() > 1)
                {
                    foreach (Parameter parameter in typeParameters)
                    {
                        if (uslovie(parameter))
                        {
                            return parameter;
                        }
                    }
                }
            }

            // null when no instance or type parameter of that name passes uslovie.
            return null;
        }

        // ограничивающий прямоугольник наклонных элементов по наружной поверхности модели
        public static BoundingBoxXYZ getAlignedBoundingBoxFromElement(Element elem)
        {

            LocationCurve locationC = elem.Location as LocationCurve;
            // Only elements placed by a bounded curve, such as beams or walls, get a box;
            // point-based or unbound ones return null.
            if (locationC != null && locationC.Curve.IsBound)
            {
                var geometryElementOpt = new Options() { IncludeNonVisibleObjects = false, ComputeReferences = false };

                var geometryObj = elem.get_Geometry(geometryElementOpt);
                if (geometryObj != null)
                {
                    XYZ p1 = locationC.Curve.GetEndPoint(0);
                    XYZ p2 = locationC.Curve.GetEndPoint(1);
                    // по XY!!!
                    p2 = new XYZ(p2.X, p2.Y, p1.Z);

                    var dir = p2 - p1;
                    var norm = XYZ.BasisZ;
                    var trf = Transform.Identity;
                    trf.Origin = p1;
                    trf.BasisX = dir.Normalize();
                    // Z cross X gives the horizontal axis across the element; for
                    // BasisX=(0.6,0.8,0) this is (-0.8,0.6,0), and X cross Y then returns
                    // BasisZ=(0,0,1).
                    trf.BasisY = norm.CrossProduct(trf.BasisX).Normalize();
                    trf.BasisZ = trf.BasisX.CrossProduct(trf.BasisY).Normalize();

                    // A non-orthonormal or mirrored frame cannot serve as a box transform, so the
                    // method gives up.
                    if (!trf.IsConformal || trf.Determinant < 0)
                    {
                        return null;
                    }

                    var modelToElementTransform = trf.Inverse;
                    // Moving the geometry into the element's frame lets the axis-aligned bounding
                    // box fit the element along its own direction instead of the model axes.
                    var bbox = geometryObj.GetTransformed(modelToElementTransform).GetBoundingBox(); // криво, но работает

                    // Min above Max means the box came back empty, so the extents are rebuilt from
                    // the tessellated edges of top-level solids.
                    if (bbox.Max.X < bbox.Min.X)
                    {
                        List<XYZ> extremePoints = new List<XYZ>();
                        IEnumerable<Solid> solids = geometryObj.OfType<Solid>();
                        foreach (Solid solid in solids)
                        {
                            foreach (Edge edge in solid.Edges)
                            {
                                extremePoints.AddRange(edge.Tessellate());
                            }
                        }
                        bbox = new BoundingBoxXYZ();
                        // Edge points are in model coordinates and must be moved into the element
                        // frame before taking min and max.
                        extremePoints = extremePoints.Select(pt => modelToElementTransform.OfPoint(pt)).ToList();
                        if (extremePoints.Any())
                        {
                            bbox = new BoundingBoxXYZ();
                            bbox.Max = new XYZ(extremePoints.Max(pt => pt.X), extremePoints.Max(pt => pt.Y), extremePoints.Max(pt => pt.Z));
                            bbox.Min = new XYZ(extremePoints.Min(pt => pt.X), extremePoints.Min(pt => pt.Y), extremePoints.Min(pt => pt.Z));
                        }
                        else { return null; }
                    }
                    // Composing with trf places the locally computed box back in the model, so Min
                    // and Max stay in element coordinates while Transform maps them out.
                    bbox.Transform = trf.Multiply(bbox.Transform);
                    return bbox;
                }
            }
            return null;
        }

        // GetValue Builtin parameter
        private static double GetBuiltinfParameter(Element elem, BuiltInParameter bP)
        {
            // Returns 0.0 when the parameter is missing; the value stays in Revit internal units.
            Parameter param = elem.get_Parameter(bP);
            double val = 0.0;
            if (param != null)
            {
                val = param.AsDouble();
            }
            return val;
        }

        // деление разделов
        public static ElementId GetPartSource(Element e)
        {
            Part part = e as Part;

            if (part != null)
            {

                // Only a Part derived from exactly one source element resolves; Parts merged from
                // several sources fall through.
                ICollection<LinkElementId> deps = part.GetSourceElementIds();

                if (deps.Count == 1)
                {
                    ElementId hostId = deps.First().HostElementId;
                    Element el = part.Document.GetElement(hostId);
                    // Returns the type of the source element, not the source element itself.
                    return el.GetTypeId();
                }
            }
            // ElementId(-1) signals "no single source", matching the -1 check used for missing
            // types elsewhere.
            return new ElementId(-1);
        }

        // элементы, которые могут быть составными
        public static bool MayBeMulty(Element elem)
        {
            // These five categories (walls, ceilings, floors, structural foundations, roofs) are
            // the only ones reported as possibly built from several layers.
            if (SetSOLMERENMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_Walls ||
                SetSOLMERENMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_Ceilings ||
                SetSOLMERENMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_Floors ||
                SetSOLMERENMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_StructuralFoundation ||
                SetSOLMERENMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_Roofs)
            {
                return true;
            }
            return false;
        }

        // Проверяет формулу на соответствие формату ?
        public static bool FormatSOLMEREN(string val)
        {
            // True when the text starts with '?' or with a newline followed by '?'; val must be
            // non-empty because First() throws on an empty sequence.
            return val.First().Equals('?') || val.IndexOf("\n?") == 0;
        }

        // РАСЧЕТ МАТЕРИАЛЬНЫХ ДАННЫХ КОЛОННЫ
        private static double GetAreaCross(Element column, out double areaTopografy, out double perimetr)
        {
            try
            {
                Document doc = column.Document;
                Autodesk.Revit.DB.Options opt;
                opt = doc.Application.Create.NewGeometryOptions();
                GeometryElement geo = column.get_Geometry(opt);
                // Outputs are set before any geometry is read so they hold values even when a
                // solid-free element skips both loops.
                double sum_area = 0.0; areaTopografy = 0.0; perimetr = 0.0;

                // ищем в Solid
                foreach (GeometryObject obj in geo)
                {
                    Solid solid = obj as Solid;
                    if (solid == null) continue; //  фейл

                    foreach (Face face in solid.Faces)
                    {
                        // Only faces whose normal is exactly vertical count toward the
                        // cross-section; top and bottom are both added, so a prism with a 0.5 m²
                        // section reports 1.0.
                        if (face is PlanarFace planarFace && (planarFace.FaceNormal.Z == 1 || planarFace.FaceNormal.Z == -1))
                        {
                            // 0.092903039 converts square feet to square metres (0.3048 squared).
                            sum_area += face.Area * 0.092903039; // в кв.м.
                            foreach (CurveLoop curvLoop in planarFace.GetEdgesAsCurveLoops().ToList())
                            {
                                // Perimeter is summed over every edge loop of both horizontal
                                // faces and stays in feet, unlike the areas.
                                perimetr += curvLoop.GetExactLength();
                            }
                        }
                        else
                        {
                            // Every non-horizontal face, including sloped ones, goes to
                            // areaTopografy in square metres.
                            areaTopografy += face.Area * 0.092903039;
                        }
                    }
                    // Stops after the first top-level solid that has horizontal faces; earlier
                    // solids without them have still added to areaTopografy.
                    if (sum_area != 0) break;
                }

                // ищем в InstanceGeometry
                if (sum_area == 0)
                {
                    // Family instances usually keep their solids inside a GeometryInstance, so
                    // symbol geometry is searched when the top level gave no section.
                    foreach (GeometryObject elem in geo)
                    {
                        GeometryInstance geometryInstance = elem as GeometryInstance;
                        if (geometryInstance == null) continue;
                        foreach (GeometryObject obj in geometryInstance.GetSymbolGeometry())
                        {
                            Solid solid = obj as Solid;

                            if (solid == null) continue; //  фейл

                            foreach (Face face in solid.Faces)
                            {
                                if (face is PlanarFace planarFace && (planarFace.FaceNormal.Z == 1 || planarFace.FaceNormal.Z == -1))
                                {
                                    sum_area += face.Area * 0.092903039; // в кв.м.

                                    foreach (CurveLoop curvLoop in planarFace.GetEdgesAsCurveLoops().ToList())
                                    {
                                        perimetr += curvLoop.GetExactLength();
                                    }
                                }
                                else
                                {
                                    areaTopografy += face.Area * 0.092903039;
                                }
                            }
                            // This break leaves only the inner loop, so further GeometryInstances
                            // still add their faces to the totals.
                            if (sum_area != 0) break;
                        }
                    }
                }
                return sum_area;
            }
            catch (Exception)
            {
                // Any geometry failure resets both outputs and reports zero area rather than
                // propagating.
                perimetr = 0.0; areaTopografy = 0.0;
                return 0.0;
            }
        }

        // получение информации (словарь) из строки
        public static Dictionary<string, string> GetDictionaryParameters(string parameters)
        {
            try
            {
                Dictionary<string, string> dictParam = new Dictionary<string, string>();

                // Lines are split on '\n' only, so with "\r\n" endings each value keeps a trailing
                // '\r'.
                string[] items = parameters.Split('\n');
                foreach (string element in items)
                {
                    if (string.IsNullOrEmpty(element))
                        continue;
                    int index = element.IndexOf('=');
                    if (index == -1)
                        continue;
                    // Splits on the first '=', so values may themselves contain '='; keys are not
                    // trimmed.
                    string value = element.Substring(index + 1);
                    string key = element.Substring(0, index);
                    if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                        continue;

                    // The first occurrence of a key wins. Example: "a=1\nb=\na=2" gives {a:"1"},
                    // as b has an empty value and the second a is ignored.
                    if (!dictParam.ContainsKey(key))
                    {
                        dictParam.Add(key, value);
                    }
                }
                return dictParam;
            }
            catch (Exception)
            {
                // A null input makes Split throw, which is caught here and returned as null.
                return null;
            }
        }

        // проверяет видимость элемента в существующем виде
        public static bool IsElementVisibleInView(View view, Element el)
        {
            if (view == null)
                throw new ArgumentNullException("view");

            if (el == null)
                throw new ArgumentNullException("el");
            Document doc = el.Document;
            ElementId elId = el.Id;

            // check if the element is hidden in the view  
            ElementParameterFilter parFilter = new ElementParameterFilter(ParameterFilterRuleFactory
                .CreateEqualsRule(new ElementId(BuiltInParameter.ID_PARAM),
                    elId));

            // The category filter is a quick filter that narrows the collector before the slower
            // parameter filter runs.
            ElementCategoryFilter catFilter = new ElementCategoryFilter(el.Category.Id);

            // A collector scoped to a view id returns only elements visible in that view, so
            // finding the element's own id there means it is shown.
            return new FilteredElementCollector(doc, view.Id)
                .WhereElementIsNotElementType()
                .WherePasses(catFilter)
                .WherePasses(parFilter)
                .Any();
        }

        // количество категорий АВС в документе
        public static List<Category> GetAllCategorySOLMERENFromDocument(Document doc)
        {
            try
            {
                FilteredElementCollector elements1 = new FilteredElementCollector(doc);
                // Only instance elements are scanned, so categories present only on types are not
                // reported.
                return elements1.WhereElementIsNotElementType()
                    .ToElements()
                    .Select(x => x.Category)
                    .Where(y => y != null && CategoriesSOLMEREN.IsCategorySOLMEREN(y))
                    .Distinct(new CategoryComparer())
                    .ToList();
            }
            catch (Exception)
            {
                // Callers get null, not an empty list, when collection fails.
                return null;
            }
        }

        // расчет площади symbol
        public static double GetSquareSymbolGeometry(Element elem)
        {
            // Default Options are used, so the geometry comes at the application's default detail
            // level.
            Options opt = new Options();
            GeometryElement geo = elem.get_Geometry(opt);
            double S = 0.0;

            foreach (GeometryObject elem2 in geo)
            {
                Solid solid2 = elem2 as Solid;
                if (null != solid2)
                {
                    // Surface area of the first solid with non-zero area, converted from square
                    // feet to square metres and rounded to six decimals.
                    S = Math.Round(solid2.SurfaceArea * 0.3048 * 0.3048, 6);
                    if (S != 0) break;
                }
            }

            // ищем в InstanceGeometry
            if (S == 0)
            {
                foreach (GeometryObject geomObj in geo)
                {
                    GeometryInstance geometryInstance = geomObj as GeometryInstance;

                    if (null != geometryInstance)
                    {
                        // This fallback reads instance geometry, which is already placed in model
                        // coordinates.
                        foreach (GeometryObject obj in geometryInstance.GetInstanceGeometry())
                        {
                            Solid solid = obj as Solid;
                            if (null != solid)
                            {
                                S = Math.Round(solid.SurfaceArea * 0.3048 * 0.3048, 6);
                                if (S != 0) break;
                            }
                        }
                    }
                }
            }
            return S;
        }
        // расчет объема symbol
        public static double GetVolumeSymbolGeometry(Element elem)
        {
            // Volume is read the same way as area in GetSquareSymbolGeometry: first non-zero solid
            // at top level, then nested geometry.
            Options opt = new Options();
            GeometryElement geo = elem.get_Geometry(opt);
            double volume = 0.0;

            foreach (GeometryObject elem2 in geo)
            {
                Solid solid2 = elem2 as Solid;
                if (null != solid2)
                {
                    // Cubic feet become cubic metres through 0.3048 cubed, rounded to six
                    // decimals.
                    volume = Math.Round(solid2.Volume * 0.3048 * 0.3048 * 0.3048, 6);
                    if (volume != 0) break;
                }
            }

            // ищем в InstanceGeometry
            if (volume == 0)
            {
                foreach (GeometryObject geomObj in geo)
                {
                    GeometryInstance geometryInstance = geomObj as GeometryInstance;

                    if (null != geometryInstance)
                    {
                        // Unlike the area method, this fallback reads the untransformed symbol
                        // geometry; volume is unchanged by placement, so the result is the same.
                        foreach (GeometryObject obj in geometryInstance.SymbolGeometry)
                        {
                            Solid solid = obj as Solid;
                            if (null != solid)
                            {
                                volume = Math.Round(solid.Volume * 0.3048 * 0.3048 * 0.3048, 6);
                                if (volume != 0) break;
                            }
                        }
                    }
                }
            }
            return volume;
        }

    }
}
