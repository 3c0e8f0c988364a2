/*
 * Collects elements for SOLMEREN processing and reads values and sizes from them. Several
 * collectors return elements or ids whose built-in category passes
 * CategoriesSOLMEREN.IsCategorySOLMEREN, taken either from the active view or from the whole
 * document. They then append AssemblyInstance elements found document-wide, filtered by visibility
 * in the active view or by ExistSOLMEREN depending on the method. GetValueParameterFromRevitAlias
 * parses a placeholder in sub_str, picks a ParametersFromRevit reader by element kind (stacked
 * wall, stairs, single or multi-layer) and returns a '?'-prefixed value, in some branches followed
 * by a '$'-separated type or manufacturer name. Get_All_Param_Elem merges instance and type
 * parameters, and DeltaZ and DeltaX measure an element's extent in millimetres from tessellated
 * solid edges.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using View = Autodesk.Revit.DB.View;
using System.Collections.Generic;

namespace SOLMEREN
{
    public partial class Class1
    {
        /// <summary>
        /// Returns the SOLMEREN-category elements yielded by the active view's collector, plus each
        /// assembly in the document that passes the visibility test below and for which
        /// ExistSOLMEREN is true. Elements without a category are dropped before GetBuiltInCategory
        /// is called, so the null check must stay first in the predicate.
        /// </summary>
        public static IEnumerable<Element> GetAllElementsActiveView(Document doc)
        {
            View curView = doc.ActiveView;
            var result = new FilteredElementCollector(doc, curView.Id).ToElements().Where(e => e.Category != null && CategoriesSOLMEREN.IsCategorySOLMEREN(SetSOLMERENMain.GetBuiltInCategory(e.Category))).ToList();
            // Assemblies are collected from the whole document rather than through the view
            // collector, and each one is then tested against the active view with visibility
            // evaluated as in the reveal-hidden temporary mode.
            var classFilter = new ElementClassFilter(typeof(AssemblyInstance));
            var assembliesCollector = new FilteredElementCollector(doc);
            foreach (var instance in assembliesCollector.WherePasses(classFilter).ToElements())
            {
                if (curView.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.RevealHiddenElements, instance.Id) && ExistSOLMEREN(instance))
                {
                    result.Add(instance);
                }
            }

            return result;
        }
        /// <summary>
        /// Id-based variant of GetAllElementsActiveView with two differences: the Category object
        /// is passed straight to IsCategorySOLMEREN instead of its BuiltInCategory, and assemblies
        /// are kept on the visibility test alone, without ExistSOLMEREN.
        /// </summary>
        public static IEnumerable<ElementId> GetAllElementsIDActiveView(Document doc)
        {
            View curView = doc.ActiveView;
            // doc.GetElement runs per id inside the predicate; the null-category check comes first
            // so the second lookup is never reached for elements without a category.
            var result = new FilteredElementCollector(doc, curView.Id).ToElementIds().Where(e => doc.GetElement(e).Category != null && CategoriesSOLMEREN.IsCategorySOLMEREN(doc.GetElement(e).Category)).ToList();
            var classFilter = new ElementClassFilter(typeof(AssemblyInstance));
            var assembliesCollector = new FilteredElementCollector(doc);
            foreach (var instance in assembliesCollector.WherePasses(classFilter).ToElements())
            {
                if (curView.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.RevealHiddenElements, instance.Id))
                {
                    result.Add(instance.Id);
                }
            }
            return result;
        }
        /// <summary>
        /// Same selection as GetAllElementsActiveView but returning ids, with an extra
        /// CanBeHidden(curView) condition on the view's elements so that only elements the view can
        /// hide are kept; assemblies are not tested with CanBeHidden.
        /// </summary>
        public static IEnumerable<ElementId> GetAllElementsIDActiveViewForPTM(Document doc)
        {
            View curView = doc.ActiveView;
            var result = new FilteredElementCollector(doc, curView.Id).ToElementIds()
                .Where(e => doc.GetElement(e).Category != null && CategoriesSOLMEREN.IsCategorySOLMEREN(SetSOLMERENMain.GetBuiltInCategory(doc.GetElement(e).Category)) && doc.GetElement(e).CanBeHidden(curView)).ToList();
            var classFilter = new ElementClassFilter(typeof(AssemblyInstance));
            var assembliesCollector = new FilteredElementCollector(doc);
            foreach (var instance in assembliesCollector.WherePasses(classFilter).ToElements())
            {
                if (curView.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.RevealHiddenElements, instance.Id) && ExistSOLMEREN(instance))
                {
                    result.Add(instance.Id);
                }
            }

            return result;
        }
        /// <summary>
        /// Document-wide, not view-based: collects non-type, view-independent elements of SOLMEREN
        /// categories that ExistCOSTForCleaning accepts with the GUID below. Unlike the WBS
        /// variant, no assemblies are appended.
        /// </summary>
        public static IEnumerable<ElementId> GetAllElementsIdViewWithCost(Document doc)
        {
            // Parsed once per call and handed to ExistCOSTForCleaning for every candidate element.
            Guid guidCost = Guid.Parse("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");


            List<ElementId> result = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .WhereElementIsViewIndependent()
                .ToElementIds()
                .Where(e => doc.GetElement(e).Category != null &&
                            CategoriesSOLMEREN.IsCategorySOLMEREN(SetSOLMERENMain.GetBuiltInCategory(doc.GetElement(e).Category)) && ExistCOSTForCleaning(doc.GetElement(e), guidCost))
                .ToList();
            return result;
        }
        /// <summary>
        /// Like GetAllElementsIdViewWithCost but filtered by ExistWBSForCleaning. Afterwards every
        /// AssemblyInstance in the document is appended with no visibility, category or WBS check.
        /// </summary>
        public static IEnumerable<ElementId> GetAllElementsIdViewWithWBS(Document doc)
        {



            List<ElementId> result = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .WhereElementIsViewIndependent()
                .ToElementIds()
                .Where(e => doc.GetElement(e).Category != null &&
                            CategoriesSOLMEREN.IsCategorySOLMEREN(SetSOLMERENMain.GetBuiltInCategory(doc.GetElement(e).Category)) && ExistWBSForCleaning(doc.GetElement(e)))
                .ToList();
            var classFilter = new ElementClassFilter(typeof(AssemblyInstance));
            var assembliesCollector = new FilteredElementCollector(doc);
            foreach (var instance in assembliesCollector.WherePasses(classFilter).ToElements())
            {
                result.Add(instance.Id);
            }
            return result;
        }
        /// <summary>
        /// Reads the whole document rather than any view: every non-type element of a SOLMEREN
        /// category, then every assembly instance without further conditions.
        /// </summary>
        public static IEnumerable<Element> GET_ALL_ELEMENTs_ViewPlan(Document doc)
        {
            var result = new FilteredElementCollector(doc).WhereElementIsNotElementType().Where(e => e.Category != null && CategoriesSOLMEREN.IsCategorySOLMEREN(SetSOLMERENMain.GetBuiltInCategory(e.Category))).ToList();
            var classFilter = new ElementClassFilter(typeof(AssemblyInstance));
            var assembliesCollector = new FilteredElementCollector(doc);
            foreach (var instance in assembliesCollector.WherePasses(classFilter).ToElements())
            {
                result.Add(instance);
            }
            return result;
        }
        /// <summary>
        /// Id counterpart of GET_ALL_ELEMENTs_ViewPlan with the same document-wide selection,
        /// returned as a concrete List.
        /// </summary>
        public static List<ElementId> GET_ALL_ELEMENTsID_ViewPlan(Document doc)
        {
            var result = new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElementIds()
                .Where(e => doc.GetElement(e).Category != null && CategoriesSOLMEREN.IsCategorySOLMEREN(SetSOLMERENMain.GetBuiltInCategory(doc.GetElement(e).Category))).ToList();
            var classFilter = new ElementClassFilter(typeof(AssemblyInstance));
            var assembliesCollector = new FilteredElementCollector(doc);
            foreach (var instance in assembliesCollector.WherePasses(classFilter).ToElements())
            {
                result.Add(instance.Id);
            }
            return result;
        }
        /// <summary>
        /// Resolves one placeholder sub_str for elm and returns '?value', '?value$name' or an empty
        /// string on failure. Err receives either the text built in the catch handlers or result.
        /// inf is a dump split on line feeds into lines for the ParametersFromRevit readers.
        /// Stacked walls are handled first, ahead of the IsLayer split, although IsLayer is
        /// computed for them as well.
        /// </summary>
        public static string GetValueParameterFromRevitAlias(ExternalCommandData cData, Element elm, string sub_str, out string Err, string inf)
        {
            Document doc = cData.Application.ActiveUIDocument.Document;
            string result = string.Empty;
            IList<CompoundStructureLayer> layersCompounds = null;

            BuiltInCategory bicElem = SetSOLMERENMain.GetBuiltInCategory(elm.Category);
            // Starts at -1 so later checks can tell whether a reader reported a manufacturer id.
            ElementId id_manufacturer = new ElementId(-1);
            bool IsLayer = SetSOLMERENMain.IsMultiLayers(doc, elm, out layersCompounds);
            string[] inf_SF;
            if (bicElem == BuiltInCategory.OST_StackedWalls)
            {
                try
                {
                    char t = (char)10;
                    inf_SF = inf.Split(t);
                    string value_layer = string.Empty;
                    var value = string.Empty;
                    IList<ElementId> profileIds = (elm as Wall).GetStackedWallMemberIds();
                    string paramValue;
                    // IndexOf returns -1 when '*#' is absent, and the +1 turns that into 0, hence
                    // the != 0 test. The substring is the text between '*#' and the last '#': for
                    // 'abc*#2.5#', index1 is 4, index2 is 8 and value_layer is '2.5'.
                    int index1 = sub_str.IndexOf("*#") + 1;
                    int index2 = sub_str.LastIndexOf('#');
                    if (index1 != 0 && index2 != -1)
                        value_layer = sub_str.Substring(index1 + 1, index2 - index1 - 1);
                    // n comes from Only_Digital. More than three characters is read as an element
                    // id whose element replaces elm; otherwise n addresses a member of the stacked
                    // wall.
                    string n = Only_Digital(value_layer);
                    if (n.Length > 3)
                    {
                        elm = doc.GetElement(new ElementId(Convert.ToInt32(n)));
                        paramValue = ParametersFromRevit.Get_Value_Parameter_From_Revit_Sborka_Elem(cData, elm, sub_str, inf_SF, out Err);

                    }
                    else
                    {
                        // First throws on an empty n, which lands in the general catch and yields
                        // an empty result with the export-error message.
                        _ = n.First();
                        // The first character is a 1-based member index, and the first two
                        // characters are then removed. An n of '1.3' picks the first member and
                        // turns '#1.3#' into '#3#'; Replace changes sub_str only when it contains
                        // '#'+n+'#'. An index past the member count makes ElementAt throw, which
                        // the general catch also handles.
                        var num_elem_layer = Convert.ToInt32(n.First().ToString());
                        var elemid = profileIds.ElementAt(num_elem_layer - 1);
                        var edit_str = n.Remove(0, 2);
                        var new_sub_str = sub_str.Replace("#" + n + "#", "#" + edit_str + "#");
                        elm = doc.GetElement(elemid);
                        paramValue = ParametersFromRevit.Get_Value_Parameter_From_Revit_StackedWall(cData, elm, new_sub_str, "1", out Err, out id_manufacturer);
                    }

                    // value is still empty here, so the result is '?' followed by the reader's
                    // output.
                    var newResult = value + "?" + paramValue;
                    if (id_manufacturer.IntegerValue != -1)
                        _ = doc.GetElement(id_manufacturer).Name;
                    // On success Err is set to result, which this branch leaves empty.
                    Err = result;
                    return newResult;
                }
                catch (System.IndexOutOfRangeException Exc)
                {
                    // Each catch returns empty text and builds Err from a leading line break, a
                    // Russian message (array bounds or export error), the family name from
                    // Show_Name_Family_Full, the element id and the placeholder.
                    Err = "\r\nВыход за границы массива" + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                    return string.Empty;
                }
                catch (Exception Exc)
                {
                    Err = "\r\nОшибка выгрузки" + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                    return string.Empty;
                }

            }
            // Elements that are not multi-layer go to the stairs reader or the general
            // assembly-element reader; multi-layer ones are dispatched on the placeholder text in
            // the else branch.
            if (IsLayer == false)
            {
                char t = (char)10;
                inf_SF = inf.Split(t);
                // Exact type comparison, so only Stairs itself, not a subclass, takes this path.
                if (elm.GetType() == typeof(Autodesk.Revit.DB.Architecture.Stairs))
                {
                    try
                    {

                        var type = string.Empty;
                        var value_layer = string.Empty;
                        var newResult = string.Empty;
                        var value = string.Empty;
                        // Unlike the stacked-wall parse there is no +1 here, so the test is
                        // against -1 and the offsets are +2; for 'abc*#5#' value_layer is '5'.
                        int index1 = sub_str.IndexOf("*#");
                        int index2 = sub_str.LastIndexOf('#');
                        if (index1 != -1 && index2 != -1)
                            value_layer = sub_str.Substring(index1 + 2, index2 - index1 - 2);
                        else
                        {
                            // Without a '*#' marker the general reader's value is placed first,
                            // giving '?general?stairs' or '?general?stairs$type'; with a marker
                            // only the stairs part is returned.
                            value = ParametersFromRevit.Get_Value_Parameter_From_Revit_Sborka_Elem(cData, elm, sub_str, inf_SF, out Err);
                            newResult += "?" + value;
                        }
                        value = ParametersFromRevit.Get_Value_Parameter_From_Revit_Stairs(cData, elm, sub_str, value_layer, out Err, out type);
                        // The type is appended after '$' only when the stairs reader returned a
                        // non-empty one.
                        if (!string.IsNullOrEmpty(type))
                            newResult = newResult + "?" + value + "$" + type;
                        else
                            newResult += "?" + value;
                        Err = result;
                        return newResult;
                    }
                    catch (System.IndexOutOfRangeException Exc)
                    {
                        Err = "\r\nВыход за границы массива" + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                        return string.Empty;
                    }
                    catch (Exception Exc)
                    {
                        Err = "\r\nОшибка выгрузки" + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                        return string.Empty;
                    }
                }
                else
                {
                    try
                    {
                        // An empty or null value yields an empty string rather than a lone '?'.
                        var val = ParametersFromRevit.Get_Value_Parameter_From_Revit_Sborka_Elem(cData, elm, sub_str, inf_SF, out Err);
                        if (!string.IsNullOrEmpty(val))
                            return "?" + val;
                        return string.Empty;
                    }
                    catch (System.IndexOutOfRangeException Exc)
                    {
                        Err = "\r\nВыход за границы массива" + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                        return string.Empty;
                    }
                    catch (Exception Exc)
                    {
                        Err = "\r\nОшибка выгрузки " + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                        return string.Empty;
                    }
                }

            }
            else
            {
                try
                {
                    var newResult = string.Empty;
                    var value_layer = string.Empty;
                    var val = string.Empty;
                    // Same parse as the stacked-wall branch; value_layer stays empty when sub_str
                    // has no '*#'.
                    int index1 = sub_str.IndexOf("*#") + 1;
                    int index2 = sub_str.LastIndexOf('#');
                    if (index1 != 0 && index2 != -1)
                        value_layer = sub_str.Substring(index1 + 1, index2 - index1 - 1);
                    // Order matters: '.' is checked before '!', and an empty or longer-than-two
                    // value goes to the general reader. As a result, only one- or two-character
                    // values without '.' or '!' reach the multi-layer reader.
                    if (value_layer.Contains('.'))
                    {
                        char t = (char)10;
                        inf_SF = inf.Split(t);
                        val = ParametersFromRevit.Get_Value_Parameter_From_Revit_Sborka_Elem(cData, elm, sub_str, inf_SF, out Err);
                        if (!string.IsNullOrEmpty(val))
                            newResult += "?" + val;
                        else
                            return string.Empty;
                    }
                    else if (value_layer.Contains('!'))
                    {
                        // The paint reader writes result, which becomes Err at the end; its value
                        // is appended even when empty.
                        val = ParametersFromRevit.Get_Value_Parameter_From_Revit_Paint(elm, sub_str, value_layer, out result);
                        newResult += "?" + val;
                    }
                    else if (value_layer == string.Empty || value_layer.Length > 2)
                    {
                        // For roofs, inf is rebuilt by CollectParametersForSOLMEREN before
                        // splitting, replacing the caller's dump.
                        if (bicElem == BuiltInCategory.OST_Roofs)
                            inf = CollectParametersForSOLMEREN(cData, elm, true, "1", Action.export);
                        char t = (char)10;
                        inf_SF = inf.Split(t);
                        val = ParametersFromRevit.Get_Value_Parameter_From_Revit_Sborka_Elem(cData, elm, sub_str, inf_SF, out Err);
                        if (!string.IsNullOrEmpty(val))
                            newResult += "?" + val;
                        else
                            return string.Empty;
                    }
                    else
                    {
                        // This reader fills result and id_manufacturer. An id of -1 means none was
                        // set and the label 'Не назначено' (not assigned) is used; otherwise the
                        // manufacturer element's Name follows '$'.
                        val = ParametersFromRevit.Get_Value_Parameter_From_Revit_Sborka_Multi(cData, elm, sub_str, out result, out id_manufacturer, inf);
                        var name = string.Empty;
                        if (id_manufacturer.IntegerValue == -1)
                            name = "Не назначено";
                        else
                            name = doc.GetElement(id_manufacturer).Name;
                        newResult = newResult + "?" + val + "$" + name;
                    }
                    Err = result;
                    return newResult;
                }
                catch (System.IndexOutOfRangeException Exc)
                {
                    Err = "\r\nВыход за границы массива" + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                    return string.Empty;
                }
                catch (Exception Exc)
                {
                    Err = "\r\nОшибка выгрузки" + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                    return string.Empty;
                }

            }
        }
        /// <summary>
        /// Returns a ParameterSet with the element's own parameters followed by those of its type,
        /// when it has one; info is always set to empty.
        /// </summary>
        public static ParameterSet Get_All_Param_Elem(Document doc, Element elem, out string info)
        {
            ParameterSet paramSet = new ParameterSet();
            foreach (Parameter p in elem.Parameters)
            {
                try
                {
                    // Insert failures are swallowed so that one failing parameter does not stop
                    // the rest from being added.
                    paramSet.Insert(p);
                }
                catch (Exception ex)
                {
                }
            }
            // Comparing the id's text with '-1' detects an element with no type, so doc.GetElement
            // is not called with an invalid id.
            if (!elem.GetTypeId().ToString().Equals("-1"))
            {
                foreach (Parameter pp in doc.GetElement(elem.GetTypeId()).Parameters)
                {
                    try
                    {
                        paramSet.Insert(pp);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            info = string.Empty;
            return paramSet;
        }
        /// <summary>
        /// Returns the vertical extent of elem in millimetres, taken from the Z values of
        /// tessellated edges of the solids in its geometry; other geometry objects are ignored. If
        /// the top-level geometry gives 0, the symbol geometry of each GeometryInstance is scanned
        /// the same way.
        /// </summary>
        public static double DeltaZ(Element elem)
        {
            Options options = elem.Document.Application.Create.NewGeometryOptions();
            if (options != null)
            {
                options.ComputeReferences = true;
            }
            double deltaZ = 0;
            Options op = new Options();
            GeometryElement geo = elem.get_Geometry(op);
            // list_z is shared across all solids, so the result spans every solid seen so far
            // rather than the last one. Solids spanning 0–3 ft and 5–8 ft give (8 − 0) × 304.8 =
            // 2438.4 mm.
            List<double> list_z = new List<double>();
            foreach (var item in geo)
            {
                if (item == null)
                {
                    continue;
                }
                // The break inside the case exits only the switch, so the loop moves on to the
                // next geometry object.
                switch (item)
                {
                    case Solid geometryObjectSolid:
                        {
                            List<double> list_z3 = new List<double>();
                            List<double> list_y = new List<double>();
                            List<double> list_x = new List<double>();
                            foreach (Edge edge in geometryObjectSolid.Edges)
                            {
                                var polylines = edge.Tessellate();
                                foreach (
                                    var polyline in polylines)
                                {
                                    list_z3.Add(polyline.Z);
                                    list_y.Add(polyline.Y);
                                    list_x.Add(polyline.X);
                                }
                            }
                            double delta_y = 0;
                            double delta_x = 0;

                            list_z.AddRange(list_z3);
                            // deltaZ is recomputed only when this solid yielded points; a solid
                            // without edges leaves the earlier value.
                            if (list_z3.Count != 0)
                                deltaZ = Math.Abs(list_z.Max() - list_z.Min()) * 304.8;//feet to mm
                            if (list_x.Count != 0)
                                delta_x = Math.Abs(list_x.Max() - list_x.Min());
                            if (list_y.Count != 0)
                                delta_y = Math.Abs(list_y.Max() - list_y.Min());
                            else if (list_z3.Count == 0)
                                continue;

                            list_z3.Clear();
                            list_x.Clear();
                            list_y.Clear();
                            break;
                        }
                }
            }
            // The fallback runs only when no top-level solid produced a nonzero Z span. list_z is
            // not cleared, so top-level points still take part in the span computed from symbol
            // solids.
            if (deltaZ == 0)
            {
                foreach (GeometryObject item in geo)
                {
                    if (item is GeometryInstance curIns)
                    {
                        foreach (GeometryObject geometryObject in curIns.SymbolGeometry)
                        {
                            if (geometryObject == null)
                            {
                                continue;
                            }
                            switch (geometryObject)
                            {
                                case Solid geometryObjectSolid:
                                    {
                                        List<double> list_z3 = new List<double>();
                                        List<double> list_y = new List<double>();
                                        List<double> list_x = new List<double>();
                                        foreach (Edge edge in geometryObjectSolid.Edges)
                                        {
                                            var polylines = edge.Tessellate();
                                            foreach (
                                                var polyline in polylines)
                                            {
                                                list_z3.Add(polyline.Z);
                                                list_y.Add(polyline.Y);
                                                list_x.Add(polyline.X);
                                            }
                                        }
                                        double delta_y = 0;
                                        double delta_x = 0;

                                        list_z.AddRange(list_z3);
                                        if (list_z3.Count != 0)
                                            deltaZ = Math.Abs(list_z.Max() - list_z.Min()) * 304.8;//feet to mm
                                        if (list_x.Count != 0)
                                            delta_x = Math.Abs(list_x.Max() - list_x.Min());
                                        if (list_y.Count != 0)
                                            delta_y = Math.Abs(list_y.Max() - list_y.Min());
                                        else if (list_z3.Count == 0)
                                            continue;

                                        list_z3.Clear();
                                        list_x.Clear();
                                        list_y.Clear();
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
            return deltaZ;
        }
        /// <summary>
        /// Returns the X extent in millimetres from the same tessellated edge points as DeltaZ.
        /// Unlike DeltaZ, spans are computed per solid, and each solid with points overwrites
        /// deltaX, so the last such solid decides the result. The instance-geometry fallback is
        /// still triggered by deltaZ being 0, not deltaX.
        /// </summary>
        public static double DeltaX(Element elem)
        {
            Options options = elem.Document.Application.Create.NewGeometryOptions();
            if (options != null)
            {
                options.ComputeReferences = true;
            }
            double deltaZ = 0;
            double deltaX = 0;
            Options op = new Options();
            GeometryElement geo = elem.get_Geometry(op);
            List<double> list_z = new List<double>();
            foreach (var item in geo)
            {
                if (item == null)
                {
                    continue;
                }
                switch (item)
                {
                    case Solid geometryObjectSolid:
                        {
                            List<double> list_z3 = new List<double>();
                            List<double> list_y = new List<double>();
                            List<double> list_x = new List<double>();
                            foreach (Edge edge in geometryObjectSolid.Edges)
                            {
                                var polylines = edge.Tessellate();
                                foreach (
                                    var polyline in polylines)
                                {
                                    list_z3.Add(polyline.Z);
                                    list_y.Add(polyline.Y);
                                    list_x.Add(polyline.X);
                                }
                            }
                            double delta_y = 0;

                            // Here deltaZ uses only this solid's own points and serves as the
                            // trigger for the fallback below.
                            if (list_z3.Count != 0)
                                deltaZ = Math.Abs(list_z3.Max() - list_z3.Min()) * 304.8;//feet to mm
                            // A solid whose X runs from 1 to 3.5 ft gives 2.5 × 304.8 = 762 mm.
                            if (list_x.Count != 0)
                                deltaX = Math.Abs(list_x.Max() - list_x.Min()) * 304.8;//feet to mm
                            if (list_y.Count != 0)
                                delta_y = Math.Abs(list_y.Max() - list_y.Min());
                            else if (list_z3.Count == 0)
                                continue;

                            list_z3.Clear();
                            list_x.Clear();
                            list_y.Clear();
                            break;
                        }
                }
            }
            // Runs when no top-level solid had a Z span; the deltaX found at the top level is kept
            // unless a symbol solid overwrites it.
            if (deltaZ == 0)
            {
                foreach (GeometryObject item in geo)
                {
                    if (item is GeometryInstance curIns)
                    {
                        // Each solid in the symbol geometry overwrites deltaX in turn, so the last
                        // one with points determines the returned value.
                        foreach (GeometryObject geometryObject in curIns.SymbolGeometry)
                        {
                            if (geometryObject == null)
                            {
                                continue;
                            }
                            switch (geometryObject)
                            {
                                case Solid geometryObjectSolid:
                                    {
                                        List<double> list_z3 = new List<double>();
                                        List<double> list_y = new List<double>();
                                        List<double> list_x = new List<double>();
                                        foreach (Edge edge in geometryObjectSolid.Edges)
                                        {
                                            var polylines = edge.Tessellate();
                                            foreach (
                                                var polyline in polylines)
                                            {
                                                list_z3.Add(polyline.Z);
                                                list_y.Add(polyline.Y);
                                                list_x.Add(polyline.X);
                                            }
                                        }
                                        double delta_y = 0;

                                        if (list_z3.Count != 0)
                                            deltaZ = Math.Abs(list_z3.Max() - list_z3.Min()) * 304.8;//feet to mm
                                        if (list_x.Count != 0)
                                            deltaX = Math.Abs(list_x.Max() - list_x.Min()) * 304.8;//feet to mm
                                        if (list_y.Count != 0)
                                            delta_y = Math.Abs(list_y.Max() - list_y.Min());
                                        else if (list_z3.Count == 0)
                                            continue;

                                        list_z3.Clear();
                                        list_x.Clear();
                                        list_y.Clear();
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
            return deltaX;
        }
    }
}
