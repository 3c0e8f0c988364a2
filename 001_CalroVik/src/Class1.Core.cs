/*
 * Static helpers for a Revit add-in that read, compare and format element parameters and collect
 * element ids from views. Parameter values are looked up on the instance first and then on its
 * type element. Values that differ are detected by comparing value strings, element ids, doubles
 * and strings in turn. Free-text parameter values are cleaned into numbers, letters or unit
 * labels. The SOLMEREN, cost and WBS values are read through storage helper classes and shared
 * parameters keyed by GUID. Most methods keep no state between calls and work through the
 * element's own Document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.Eventing.Reader;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;

namespace SOLMEREN
{
    public partial class Class1
    {
        public static bool rv;

        /// <summary>
        /// Picks a Russian plural ending for a count given as text, going by its last two digits.
        /// "1" or "21" gives "", "2", "3", "4" or "23" gives "та", and "11", "12", "5" or "25"
        /// gives "ов". An empty string throws from Last(), because there is no last character.
        /// </summary>
        public static string GetStringEnd(string value)
        {
            if (value.Last() == '1')
            {
                if (value == "1")
                {
                    return "";
                }
                // A '1' right before the final 1 makes the number 11, 111 and so on, which fall
                // through to the "ов" ending.
                if (value[value.Length - 2] != '1')
                {
                    return "";
                }
            }
            else if (value.Last() == '2' || value.Last() == '3' || value.Last() == '4')
            {
                if (value.Length == 1)
                {
                    return "та";
                }
                if (value[value.Length - 2] != '1')
                {
                    return "та";
                }
            }
            // Every other case ends here: endings 0 and 5–9, and the teens 11–14.
            return "ов";
        }

        /// <summary>
        /// Returns true when the name contains, ignoring case, one of the four listed words. For
        /// example "ADSK_Наименование" matches because it contains "наименование". Both sides are
        /// lowercased with the current culture, so Cyrillic letters of either case compare equal.
        /// </summary>
        public static bool isParameterException(string parameterName)
        {
            string[] exception_list = new string[]
            {
                "наименование".ToLower(),
                "обозначение".ToLower(),
                "примечание".ToLower(),
                "Код изделия".ToLower()
            };

            foreach (string parameter in exception_list) {
                // Substring match, so any longer name that holds a listed word also counts as an
                // exception.
                if (parameterName.ToLower().Contains(parameter)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gathers the rebar, rebar-system and fabric-sheet wrappers whose hostId matches the given
        /// host, and wraps each in an ElementGroup. The result keeps that order: all rebar first,
        /// then rebar systems, then fabric sheets. When nothing matches, the list is empty, never
        /// null.
        /// </summary>
        public static List<ElementGroup> GetAllRebarAndRebarSystemForCopy(ElementId hostElement, List<RebarHost> filterRebar, List<RebarSystemHost> filterRebarSystem, List<FabricSheetHost> filterFabricScheet)
        {
            List<ElementGroup> rebarHosts = new List<ElementGroup>();
            foreach (RebarHost rebarHost in filterRebar)
            {
                if (rebarHost.hostId == hostElement)
                {
                    rebarHosts.Add(new ElementGroup(rebarHost));
                }
            }
            foreach (RebarSystemHost rebarSystemHost in filterRebarSystem)
            {
                if (rebarSystemHost.hostId == hostElement)
                {
                    rebarHosts.Add(new ElementGroup(rebarSystemHost));
                }
            }
            foreach (FabricSheetHost fabricSheetHost in filterFabricScheet)
            {
                if (fabricSheetHost.hostId == hostElement)
                {
                    rebarHosts.Add(new ElementGroup(fabricSheetHost));
                }
            }
            return rebarHosts;
        }

        /// <summary>
        /// Returns one Parameter per requested name, at the same index as the name in s. The names
        /// in s must already be lowercase, because they are compared with lowercased definition
        /// names. Instance parameters are searched first and type parameters only fill what is
        /// still missing. A slot stays null when no parameter of that name passes uslovie.
        /// </summary>
        public static Parameter[] GetParametersList(string[] s, Element elem)
        {
            // Result slots line up with s. For s = {"длина","масса"}, param[0] gets the length
            // parameter and param[1] the mass parameter.
            Parameter[] param = new Parameter[s.Count()];
            // l counts the names not yet found; the type pass below runs only while it is above
            // zero.
            int l = s.Count();

            Document doc = elem.Document;
            ParameterSet parameters = elem.Parameters;

            var en = parameters.GetEnumerator();
            while (en.MoveNext())
            {
                try
                {
                    Parameter par = (Parameter)en.Current;
                    string pName = par.Definition.Name.ToLower();

                    if (s.Contains(pName))
                    {
                        // A negative id marks a built-in parameter. If a parameter with a positive
                        // id and the same name also exists and passes uslovie, that one is used in
                        // its place.
                        if (par.Id.IntegerValue < 0)
                        {
                            IEnumerable<Parameter> shared = parameters.Cast<Parameter>().Where(pr => pr.Definition.Name.ToLower().Equals(pName) && pr.Id.IntegerValue > 0);
                            if (shared.Count() > 0)
                            {
                                Parameter sharedParameter = shared.First();
                                if (uslovie(sharedParameter)) { par = sharedParameter; }
                            }
                        }
                        // A parameter that fails uslovie leaves its slot open, so the type element
                        // may still fill it.
                        if (!uslovie(par))
                            continue;

                        // IndexOf returns the first match, so a name listed twice in s fills only
                        // its first slot.
                        int col = Array.IndexOf(s, pName);
                        l--;
                        param[col] = par;
                    }
                }
                catch (Exception) { }
            }
            en.Reset();

            // Type fallback: with s = {"длина","масса"} and only "длина" found on the instance, l
            // is 1, so the type's parameters are scanned for "масса".
            if (l > 0)
            {
                ElementId typeId = elem.GetTypeId();
                // -1 is the invalid id, meaning the element has no type to fall back to.
                if (typeId.IntegerValue != -1)
                {
                    var en1 = doc.GetElement(typeId).Parameters.GetEnumerator();
                    while (en1.MoveNext() && l > 0)
                    {
                        try
                        {
                            Parameter typeParameter = (Parameter)en1.Current;
                            string pName = typeParameter.Definition.Name.ToLower();
                            if (s.Contains(pName))
                            {
                                if (!uslovie(typeParameter))
                                    continue;

                                int col = Array.IndexOf(s, pName);
                                l--;
                                param[col] = typeParameter;
                            }
                        }
                        catch (Exception) { }
                    }
                    en1.Reset();
                }
            }
            return param;
        }

        /// <summary>
        /// Returns true as soon as any parameter listed in ListCheckTree differs on el from the
        /// copied one in FPE_list, and false when all of them match. A list entry matches when the
        /// values are equal or, if it has a range, when el's value lies in that range. A missing
        /// parameter on el, or any exception, also returns true. An empty ListCheckTree returns
        /// false.
        /// </summary>
        public static bool CheckExistParametersForDuplicate(List<IndexText> ListCheckTree, List<FullParameterElement> FPE_list, Element el)
        {
            foreach (var index in ListCheckTree)
            {
                try
                {
                    // The entry's index picks the source parameter, and its lowercased name is
                    // used to find the same parameter on el.
                    Parameter copiedParameter = FPE_list[index.index].p;
                    Parameter parameter = Select_Parameter1(el, copiedParameter.Definition.Name.ToLower());
                    if (parameter == null)
                        return true;
                    if (copiedParameter == null)
                        return true;
                    // When the source has a display string, this block always ends the check for
                    // this entry: it continues on a match and returns true on any other outcome.
                    // So the element-id, double and string checks below run only for sources whose
                    // display string is blank.
                    if (!string.IsNullOrEmpty(copiedParameter.AsValueString())
                        && !string.IsNullOrWhiteSpace(copiedParameter.AsValueString()))
                    {
                        if (!string.IsNullOrEmpty(parameter.AsValueString())
                            && !string.IsNullOrWhiteSpace(parameter.AsValueString()))
                            if (parameter.AsValueString() == copiedParameter.AsValueString() && index.HasRange == false
                                || index.HasRange == true && CopyProperty.InRange(parameter, index.begin, index.end, 0))
                                continue;
                        return true;
                    }
                    // A blank source with a non-blank target counts as a difference.
                    if (string.IsNullOrEmpty(copiedParameter.AsValueString()) || string.IsNullOrWhiteSpace(copiedParameter.AsValueString()))
                        if (!string.IsNullOrEmpty(parameter.AsValueString())
                            && !string.IsNullOrWhiteSpace(parameter.AsValueString()))
                            return true;
                    // Element-id comparison for sources whose id is not -1. A range check here is
                    // passed mode 1 instead of 0.
                    if (copiedParameter.AsElementId() != null && copiedParameter.AsElementId() != new ElementId(-1))
                    {
                        if (parameter.AsElementId() != null && parameter.AsElementId() != new ElementId(-1))
                            if (parameter.AsElementId() == copiedParameter.AsElementId() && index.HasRange == false
                                || index.HasRange == true && CopyProperty.InRange(parameter, index.begin, index.end, 1))
                                continue;
                        return true;
                    }
                    // Numeric comparison for a non-zero source double, using exact equality or the
                    // range check with mode 2.
                    if (copiedParameter.AsDouble() != 0)
                    {
                        if (parameter.AsDouble() != 0)
                            if (parameter.AsDouble() == copiedParameter.AsDouble() && index.HasRange == false
                                || index.HasRange == true && CopyProperty.InRange(parameter, index.begin, index.end, 2))
                                continue;
                        return true;
                    }
                    // Raw string comparison, used when the display string was blank but AsString
                    // is not.
                    if (!string.IsNullOrEmpty(copiedParameter.AsString()) && !string.IsNullOrWhiteSpace(copiedParameter.AsString()))
                    {
                        if (!string.IsNullOrEmpty(parameter.AsString()) && !string.IsNullOrWhiteSpace(parameter.AsString()))
                            if (parameter.AsString() == copiedParameter.AsString() && index.HasRange == false
                                || index.HasRange == true && CopyProperty.InRange(parameter, index.begin, index.end, 1))
                                continue;
                        return true;
                    }
                    // All source values were empty, so any text on the target counts as a
                    // difference.
                    if (!string.IsNullOrEmpty(parameter.AsString()) && !string.IsNullOrWhiteSpace(parameter.AsString()))
                        return true;
                }
                catch (Exception)
                {
                    // Any failure while reading the two parameters counts as a difference rather
                    // than a match.
                    return true;
                }
            }
            // Reached only when every listed parameter matched, or when the list was empty.
            return false;
        }

        /// <summary>
        /// Returns the element's family-and-type display text when it is present. Otherwise it
        /// returns the family name read from the type element. When the element has no type, the
        /// result is an empty string.
        /// </summary>
        public static string Show_Name_Family_Full(Element elem)
        {
            Document doc1 = elem.Document;
            ElementId elemTypeId1 = elem.GetTypeId();
            Element type1 = doc1.GetElement(elemTypeId1);
            string Name = string.Empty;
            FamilySymbol type = type1 as FamilySymbol;

            // Preferred source: the built-in family-and-type parameter, used when its display
            // string is not empty.
            if (elem.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM) != null
                && !string.IsNullOrEmpty(elem.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).AsValueString()))
            {
                return elem.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).AsValueString();
            }
            else
            {
                // A FamilySymbol is itself an ElementType. The next branch covers other
                // ElementType kinds, such as system family types, which read the same family-name
                // parameter.
                if (type != null) 
                {
                    Name = type.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM).AsString();
                }
                if (type == null)
                {
                    var type2 = type1 as ElementType;
                    if (type2 != null)
                        Name = type2.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM).AsString();
                }
            }
            return Name;
        }
        /// <summary>
        /// Returns the element's Level. It returns null when the element has no level, or when its
        /// LevelId points to an element that is not a Level.
        /// </summary>
        public static Level GetLevelInformation(Element element)
        {
            // check this first
            if (element.LevelId.Equals(ElementId.InvalidElementId))
                return null;
            return (element.Document.GetElement(element.LevelId) as Level);
        }
        /// <summary>
        /// Collects every Level in the document into the out list and returns how many there are,
        /// so the count always equals levels.Count.
        /// </summary>
        public static int Getinfo_Level(Document document, out List<Level> levels)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int count = 0;
            FilteredElementCollector collector = new FilteredElementCollector(document);
            IList<Element> levelElements = collector.OfClass(typeof(Level)).ToElements();
            levels = new List<Level>();
            foreach (Element elem in levelElements)
            {
                Level level = elem as Level;
                if (level != null)
                {
                    count++;
                    sb.Append("\nLevel Name: " + level.Name);
                    sb.Append("\n\tElevation: " + level.Elevation.ToString());
                    sb.Append("\n\tProject Elevation: " + level.ProjectElevation.ToString());

                    levels.Add(level);
                }
            }
            sb.Append("\n\n There are " + count.ToString() + " levels in the document!");
            return count;
        }
        /// <summary>
        /// Maps a Russian parameter name to a unit label. The name is first turned into a canonical
        /// name, then looked up in the switch. A name that matches nothing gives an empty string.
        /// </summary>
        public static string GetUnit(string parameter)
        {
            // Fragments leave out the first letter, so both "Длина" and "длина..." match; the
            // Contains test itself is case-sensitive. Checks run in order and a later match
            // overwrites an earlier one. So "Длина наличника" becomes "Длина" and gets мм, and a
            // name holding both "лина" and "бъ" ends as "Объем".
            if (parameter.Contains("лина"))
            {
                parameter = "Длина";
            }
            if (parameter.Contains("ирина"))
            {
                parameter = "Ширина";
            }
            if (parameter.Contains("олщина"))
            {
                parameter = "Толщина";
            }
            if (parameter.Contains("ысота"))
            {
                parameter = "Высота";
            }
            if (parameter.Contains("олщина"))
            {
                parameter = "Толщина";
            }
            if (parameter.Contains("лощад"))
            {
                parameter = "Площадь";
            }
            if (parameter.Contains("бъ"))
            {
                parameter = "Объем";
            }
            // Names about mass per unit length are kept as they are. So "Масса на единицу длины"
            // reaches its own case below and gets кг/м, not кг. "длины" does not contain "лина",
            // so the length rewrite above leaves it alone too.
            if (parameter.Contains("асса") && !parameter.Contains("на единицу длины"))
            {
                parameter = "Масса";
            }
            if (parameter.Contains("оличество"))
            {
                parameter = "Количество";
            }
            if (parameter.Contains("лубина"))
            {
                parameter = "Глубина";
            }
            if (parameter.Contains("ощность"))
            {
                parameter = "Мощность";
            }
            if (parameter.Contains("авление"))
            {
                parameter = "Давление";
            }
            string unit = string.Empty;
            // Many of these specific cases, such as "Площадь стен", are rewritten to the base name
            // first and so land on the same unit. Names with no fragment, such as "Внутренний
            // диаметр", "Ток" or "Напряжение", must match a case exactly.
            switch (parameter)
            {
                case ("Диаметр"):
                case ("Глубина"):
                case ("Толщина"):
                case ("Внутренний диаметр"):
                case ("Внешний диаметр"):
                case ("Длина наличника"):
                case ("Периметр"):
                case ("Длина"):
                case ("Длина плинтуса"):
                case ("Толщина стенки"):
                case ("Ширина"):
                case ("Высота"):
                case ("Высота от опорной площадки"):
                case ("Высота проема"):
                case ("Толщина изоляции"):
                    unit = "мм";
                    break;
                case ("Площадь"):
                case ("Площадь остекления"):
                case ("Площадь полотна"):
                case ("Площадь брутто"):
                case ("Площадь проема"):
                case ("Площадь нетто"):
                case ("Площадь конструкций опалубки"):
                case ("Площадь стен брутто"):
                case ("Площадь поверхности"):
                case ("Площадь стен"):
                    unit = "м2";
                    break;
                case ("Масса"):
                case ("Масса арматуры"):
                case ("Масса 1 м"):
                    unit = "кг";
                    break;
                case ("Давление"):
                    unit = "Па";
                    break;
                case ("Мощность"):
                    unit = "Вт";
                    break;
                case ("Количество"):
                case ("Количество отверстий"):
                    unit = "шт";
                    break;
                case ("Объем"):
                case ("Объем арматуры"):
                case ("Объем изоляции"):
                case ("Предполагаемый объем арматуры"):
                    unit = "м3";
                    break;
                case ("ADSK_Масса на единицу длины"):
                case ("Масса на единицу длины"):
                    unit = "кг/м";
                    break;
                case ("Ток"):
                    unit = "А";
                    break;
                case ("Напряжение"):
                    unit = "В";
                    break;
            }
            return unit;
        }
        /// <summary>
        /// Returns the names of the element's non-paint materials, each followed by ";", for
        /// example "A;B;". If the element reports no material ids, the text of a "материал"
        /// parameter is used instead, as long as it passes uslovie and holds a material id.
        /// </summary>
        public static string Get_material_Elem(Document doc, Element elem)
        {
            Element mat = null;
            string props = string.Empty;
            // GetMaterialIds(false) returns only materials from geometry and parameters, leaving
            // out painted materials.
            var mats = elem.GetMaterialIds(false);
            if (mats.Count != 0)
            {
                foreach (ElementId id in mats)
                {
                    mat = doc.GetElement(id);
                    if (mat != null)
                    {
                        props = props + mat.Name + ";";
                    }
                }
            }
            else
            {
                // Fallback for elements without geometry materials. The display string is
                // preferred, with AsString used when that is null.
                Parameter param = Select_Parameter(elem, "материал");
                if (uslovie(param))
                    if (param.AsElementId().IntegerValue != -1)
                    {
                        props = param.AsValueString() ?? param.AsString();
                    }
            }
            return props;
        }
        /// <summary>
        /// Keeps only numeric characters, dots and commas, so "Ø12,5 мм" gives "12,5".
        /// Char.IsNumber also accepts other Unicode numerals such as '²', which are kept too. A
        /// null input gives an empty string.
        /// </summary>
        public static string Only_Digital(string str)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (str != null)
            {
                foreach (var c in str)
                {
                    if (Char.IsNumber(c) || c.ToString() == "." || c.ToString() == ",")
                    {
                        sb.Append(c);
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Like Only_Digital, but each comma is replaced by sep. With sep ".", "1,5 м" gives "1.5".
        /// </summary>
        public static string Only_Digital(string str, string sep)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (str != null)
            {
                foreach (var c in str)
                {
                    if (Char.IsNumber(c) || c.ToString() == ".")
                    {
                        sb.Append(c);
                    }
                    if (c.ToString() == ",")
                    {
                        sb.Append(sep);
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns the first run of digits, dots and commas, so "d12мм, 3шт" gives "12". A letter
        /// or punctuation mark ends the run only after it has started. Spaces and symbols such as
        /// '+' do not end it, so "12 34" gives "1234". Dots and commas are tested first, so they
        /// are kept even though they count as punctuation.
        /// </summary>
        public static string GetFirstDigital(string str)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (str != null)
            {
                foreach (var c in str)
                {
                    if (Char.IsNumber(c) || c.ToString() == "." || c.ToString() == ",")
                    {
                        sb.Append(c);
                    }
                    else if (Char.IsLetter(c) || Char.IsPunctuation(c))
                    {
                        // Leading letters and punctuation before the first digit are skipped
                        // instead of ending the scan.
                        if (sb.Length > 0)
                        {
                            break;
                        }
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Keeps only letters, dropping digits, spaces and punctuation. A null input gives an empty
        /// string.
        /// </summary>
        public static string Only_Text(string str)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (str != null)
            {
                foreach (var c in str)
                {
                    if (Char.IsLetter(c))
                    {
                        sb.Append(c);
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Parses a number written with either '.' or the given separator. For example "2.5" with
        /// ',' becomes "2,5" and parses to 2.5.
        /// </summary>
        public static double ConvertToDoubleSeparator(string str, char separator, NumberFormatInfo format)
        {
            format.NumberDecimalSeparator = separator.ToString();
            return Convert.ToDouble(str.Replace('.', separator), format);
        }
        /// <summary>
        /// True when every character is a digit or one of . , ( ) -, with at most one dot and at
        /// most one comma. "(-1,5)" passes, while "1.2.3" and "12a" fail. An empty string passes.
        /// </summary>
        public static bool Has_Only_Digital(string str)
        {
            foreach (var c in str)
            {
                if (!Char.IsNumber(c) && c.ToString() != "." && c.ToString() != "," && c.ToString() != "(" && c.ToString() != ")" && c.ToString() != "-")
                {
                    return false;
                }
            }
            // Counted separately, so "1.5,2" with one of each still passes.
            int CountDot = str.Count(c => c.ToString() == ".");
            int CountComma = str.Count(c => c.ToString() == ",");
            if (CountDot > 1 || CountComma > 1)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same test as Has_Only_Digital, but with '*' as the only extra character allowed. "2*3,5"
        /// passes, "(2)" fails and an empty string passes.
        /// </summary>
        public static bool Has_Only_DigitalStar(string str)
        {
            foreach (var c in str)
            {
                if (!Char.IsNumber(c) && c.ToString() != "." && c.ToString() != "," && c.ToString() != "*")
                {
                    return false;
                }
            }
            int CountDot = str.Count(c => c.ToString() == ".");
            int CountComma = str.Count(c => c.ToString() == ",");
            if (CountDot > 1 || CountComma > 1)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// True when the text holds a '-' directly followed by a digit anywhere, as in "-2000011",
        /// the form of negative built-in category ids.
        /// </summary>
        public static bool IsFormatCategoryId(string str)
        {
            try
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape("-") + "[0-9]");
                return r.Match(str).Success;
            }
            catch (Exception)
            {
                // Any regex failure, such as a null input, is rethrown as a general Exception with
                // this message.
                throw new Exception("Ошибка определения формата строки");
            }
        }
        /// <summary>
        /// True when the text holds at least one digit anywhere, so "abc1" passes.
        /// </summary>
        public static bool IsFormatIdElement(string str)
        {
            try
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("[0-9]");
                return r.Match(str).Success;
            }
            catch (Exception)
            {
                throw new Exception("Ошибка определения формата строки");
            }
        }
        /// <summary>
        /// Scans every Part instance in the document and returns true when a part's first source
        /// element has this id as its host. A new collector is built on each call.
        /// </summary>
        public static bool HasParts(Document doc, ElementId id)
        {
            ElementFilter f = new ElementCategoryFilter(BuiltInCategory.OST_Parts);
            var arr = new FilteredElementCollector(doc).WherePasses(f).WhereElementIsNotElementType();
            foreach (var p in arr)
            {
                var pp = p as Part;
                if (pp != null)
                {
                    // Only the first source id of each part is compared.
                    var pid = pp.GetSourceElementIds().First().HostElementId;
                    if (pid == id)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same test over a collector the caller supplies, so many elements can be checked against
        /// one part collection.
        /// </summary>
        public static bool HasParts(FilteredElementCollector coll, Element elem)
        {
            foreach (var p in coll)
            {
                var pp = p as Part;
                if (pp != null)
                {
                    var pid = pp.GetSourceElementIds().First().HostElementId;
                    if (pid == elem.Id)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Reads the shared parameter with this fixed GUID from the instance. get_Parameter returns
        /// null when the element lacks it.
        /// </summary>
        public static Parameter GetParameterSOLMEREN(Element elem)
        {
            Guid SOLMEREN = new Guid("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
            return elem.get_Parameter(SOLMEREN);
        }
        /// <summary>
        /// Same lookup for the cost shared parameter, by its own GUID.
        /// </summary>
        public static Parameter GetParameterCost(Element elem)
        {
            Guid costGuid = new Guid("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");
            return elem.get_Parameter(costGuid);
        }
        /// <summary>
        /// Returns the SOLMEREN text for an element. Stacked walls and stacked-wall members are
        /// read through SOLMERENStackedWall first. Every element then falls back to
        /// SOLMERENForDataStorage. An empty string means neither source had a value.
        /// </summary>
        public static string GetStringParameterSOLMEREN(Element element)
        {
            string value;

            // A stacked wall is cast to Wall, since Revit represents stacked walls with the Wall
            // class.
            if (SetSOLMERENMain.GetBuiltInCategory(element.Category) == BuiltInCategory.OST_StackedWalls)
            {
                SOLMERENStackedWall setSOLMEREN = new SOLMERENStackedWall();
                Wall wall = element as Wall;
                string value1 = setSOLMEREN.GetTextSOLMEREN(wall);
                if (!string.IsNullOrEmpty(value1))
                {
                    return value1;
                }
            }

            if (SetSOLMERENMain.GetBuiltInCategory(element.Category) == BuiltInCategory.OST_Walls)
            {
                SOLMERENStackedWall setSOLMEREN = new SOLMERENStackedWall();
                Wall wall = element as Wall;
                // An ordinary wall uses the stacked-wall reader only when it belongs to a stacked
                // wall.
                if (wall != null && wall.IsStackedWallMember)
                {
                    string value2 = setSOLMEREN.GetTextSOLMEREN(wall);

                    if (!string.IsNullOrEmpty(value2))
                    {
                        return value2;
                    }
                }
            }

            // Final source for all elements, also reached when a wall reader returned nothing.
            SOLMERENForDataStorage setSOLMEREN1 = new SOLMERENForDataStorage();
            value = setSOLMEREN1.GetTextSOLMEREN(element);
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }

            return string.Empty;
        }
        /// <summary>
        /// Returns the cost text. It takes the same stacked-wall routing as
        /// GetStringParameterSOLMEREN and then reads the cost shared parameter.
        /// </summary>
        public static string GetStringCost(Element element)
        {
            Guid costGuid = new Guid("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");

            if (SetSOLMERENMain.GetBuiltInCategory(element.Category) == BuiltInCategory.OST_StackedWalls)
            {
                SOLMERENStackedWall setSOLMEREN = new SOLMERENStackedWall();
                Wall wall = element as Wall;
                string value1 = setSOLMEREN.GetTextSOLMEREN(wall);
                if (!string.IsNullOrEmpty(value1))
                {
                    return value1;
                }
            }

            if (SetSOLMERENMain.GetBuiltInCategory(element.Category) == BuiltInCategory.OST_Walls)
            {
                SOLMERENStackedWall setSOLMEREN = new SOLMERENStackedWall();
                Wall wall = element as Wall;
                if (wall != null && wall.IsStackedWallMember)
                {
                    string value2 = setSOLMEREN.GetTextSOLMEREN(wall);

                    if (!string.IsNullOrEmpty(value2))
                    {
                        return value2;
                    }
                }
            }

            // The formatted display string is preferred. Only when it is empty is a non-zero raw
            // double returned, formatted with the current culture.
            Parameter param = element.get_Parameter(costGuid);
            if (param != null && !string.IsNullOrEmpty(param.AsValueString()))
            {
                return param.AsValueString();
            }
            else if (param != null && param.AsDouble() != 0)
            {
                return param.AsDouble().ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns the WBS text, read first from WBSForDataStorage and then from the shared
        /// parameter with the fixed GUID. The shared parameter's AsString may be null; an empty
        /// string is returned only when that parameter is absent.
        /// </summary>
        public static string GetStringParameterWBS(Element element)
        {
            WBSForDataStorage setWBS = new WBSForDataStorage();

            string value = setWBS.GetTextWBS(element);
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }

            Guid MyParameterGuid = new Guid("be5a2704-1510-40b2-a346-8e3ddb9dc2dc");
            Parameter el = element.get_Parameter(MyParameterGuid);
            if (el != null)
            {
                return el.AsString();
            }

            return string.Empty;
        }
        /// <summary>
        /// Removes the segment between "*#" and the next '#' once the value has been normalized.
        /// For example "A*#12345#B" becomes "A*##B". A segment of two characters or fewer is kept,
        /// so "A*#12#B" stays as it is. Null or empty input gives an empty string.
        /// </summary>
        public static string GetStringStorageWithoutIDElement(string value)
        {
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // value is reassigned here, so the catch below returns the normalized text
                    // rather than the raw input.
                    value = CheckStringSOLMERENCorrectFormat(value);
                    // Without "*#", startIndex is -1, the Substring length is negative and it
                    // throws. The catch then returns the normalized value unchanged.
                    int startIndex = value.IndexOf("*#");
                    int endIndex = value.IndexOf('#', startIndex + 2);
                    string result = value.Substring(startIndex + 2, endIndex - startIndex - 2);

                    if (result.Length > 2)
                    {
                        // Replace removes every occurrence of the segment text, not only the one
                        // between the markers.
                        value = value.Replace(result, string.Empty);
                    }
                    return value;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception)
            {
                return value;
            }
        }
        /// <summary>
        /// True when the instance or its type has a parameter named "SOLMEREN" or "АВС". Parameters
        /// whose definition cannot be read are skipped.
        /// </summary>
        public static bool HasParameter(Element elem)
        {
            bool check = false;
            Document doc = elem.Document;
            ParameterSet parameters = elem.Parameters;
            ParameterSet allSameAsOneQueriedParameterSet = new ParameterSet();
            ParameterSet typeparameter = new ParameterSet();
            ElementId elemTypeId = elem.GetTypeId();

            // ElementId.ToString gives the integer value, so "-1" means there is no type element
            // to merge.
            if (elemTypeId.ToString() != "-1")
            {
                Element type = doc.GetElement(elemTypeId);
                typeparameter = type.Parameters;
            }
            foreach (Parameter parameter in parameters)
            {
                allSameAsOneQueriedParameterSet.Insert(parameter);
            }
            foreach (Parameter parameter in typeparameter)
            {
                allSameAsOneQueriedParameterSet.Insert(parameter);
            }
            foreach (Parameter parameter in allSameAsOneQueriedParameterSet)
            {
                try
                {
                    if (parameter.Definition.Name == "SOLMEREN" || parameter.Definition.Name == "АВС")
                    {
                        check = true;
                    }
                }
                catch (Exception)
                {
                }
            }

            return check;
        }
        public static bool HasParameterWBS(Element elem)
        {
            bool check = false;
            Document doc = elem.Document;
            ParameterSet parameters = elem.Parameters;
            ParameterSet allSameAsOneQueriedParameterSet = new ParameterSet();
            ParameterSet typeparameter = new ParameterSet();
            ElementId elemTypeId = elem.GetTypeId();

            if (elemTypeId.ToString() != "-1")
            {
                Element type = doc.GetElement(elemTypeId);
                typeparameter = type.Parameters;
            }
            foreach (Parameter parameter in parameters)
            {
                allSameAsOneQueriedParameterSet.Insert(parameter);
            }
            foreach (Parameter parameter in typeparameter)
            {
                allSameAsOneQueriedParameterSet.Insert(parameter);
            }
            return check;
        }
        /// <summary>
        /// Starts from the ids that GetAllElementsIDActiveView returns for the active view. It then
        /// adds ids from every printable plan view, so view templates are left out. Only non-type
        /// elements whose category IsCategorySOLMEREN accepts are added, and only when not already
        /// in the list.
        /// </summary>
        public static IEnumerable<ElementId> GetElementsIDFromAllPlans(Document doc)
        {
            var elemensAll = GetAllElementsIDActiveView(doc).ToList();
            ElementMulticlassFilter viewTypeFilter = new ElementMulticlassFilter(new List<Type> { typeof(ViewPlan) });
            foreach (View views in new FilteredElementCollector(doc).WherePasses(viewTypeFilter).Cast<View>().Where(v => v.CanBePrinted))
            {
                try
                {
                    // A view whose query throws is skipped, and the ids gathered so far are kept.
                    var elems = new FilteredElementCollector(doc, views.Id).WhereElementIsNotElementType().ToElementIds().Where(e => doc.GetElement(e).Category != null && CategoriesSOLMEREN.IsCategorySOLMEREN(doc.GetElement(e).Category) && !elemensAll.Contains(e));
                    elemensAll.AddRange(elems);
                }
                catch (Exception) { }
            }

            return elemensAll;
        }
        /// <summary>
        /// Returns ids in the active view that ExistSOLMEREN accepts and whose category
        /// IsCategorySOLMEREN accepts. It also adds every assembly in the document that
        /// ExistSOLMEREN accepts and that is visible in the view's temporary hide/isolate mode.
        /// </summary>
        public static IEnumerable<ElementId> GetAllElementsActiveViewWithSOLMEREN(Document doc)
        {
            View view = doc.ActiveView;
            // ExistSOLMEREN is evaluated before the null-category test, so it also receives
            // elements without a category.
            List<ElementId> elemInView = new FilteredElementCollector(doc, view.Id).ToElementIds().Where(e => ExistSOLMEREN(doc.GetElement(e)) && doc.GetElement(e).Category != null && CategoriesSOLMEREN.IsCategorySOLMEREN(SetSOLMERENMain.GetBuiltInCategory(doc.GetElement(e).Category))).ToList();
            ElementClassFilter assemblyFilter = new ElementClassFilter(typeof(AssemblyInstance));
            FilteredElementCollector collector = new FilteredElementCollector(doc);

            foreach (Element e in collector.WherePasses(assemblyFilter).ToElements())
            {
                // Assemblies are collected from the whole document and filtered by visibility in
                // the active view.
                if (view.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate, e.Id) && ExistSOLMEREN(e))
                    elemInView.Add(e.Id);
            }

            return elemInView;
        }
        /// <summary>
        /// Same collection as GetAllElementsActiveViewWithSOLMEREN, with ExistWBS deciding which
        /// elements and assemblies are kept.
        /// </summary>
        public static IEnumerable<ElementId> GetAllElementsActiveViewWithWBS(Document doc)
        {
            View view = doc.ActiveView;
            List<ElementId> elemInView = new FilteredElementCollector(doc, view.Id).ToElementIds().Where(e => ExistWBS(doc.GetElement(e)) && doc.GetElement(e).Category != null && CategoriesSOLMEREN.IsCategorySOLMEREN(SetSOLMERENMain.GetBuiltInCategory(doc.GetElement(e).Category))).ToList();
            ElementClassFilter assemblyFilter = new ElementClassFilter(typeof(AssemblyInstance));
            FilteredElementCollector collector = new FilteredElementCollector(doc);

            foreach (Element e in collector.WherePasses(assemblyFilter).ToElements())
            {
                if (view.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate, e.Id) && ExistWBS(e))
                    elemInView.Add(e.Id);
            }

            return elemInView;
        }
    }
}
