/*
 * Builds the JSON text that describes one Revit element: a top-level ElementJson with attributes,
 * a material, an estimate string and an ordered array of parts. Plain elements go through GetJson.
 * Layered elements go through GetJsonMulty, which adds one part per compound-structure layer.
 * Stairs go through GetJsonStairs and its private landing and run builders, and stacked walls go
 * through GetJsonStackedWall, which reuses the out-parameter overloads of GetJson and GetJsonMulty
 * for each member wall. The builders rewrite the '?'-separated estimate string so its "*#…#"
 * markers point at the current element or part, and rebar and paint parts come from RebarParts and
 * Paint. Rebar groups are left in public fields for the caller to read after a call.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace SOLMEREN
{
    /// <summary>
    /// Instance state is only the public lists below. GetJson and GetJsonMulty overwrite the rebar
    /// groups only when they actually include rebars, so a call without rebars leaves the previous
    /// element's groups in place.
    /// </summary>
    public class Json
    {
        public List<RebarJSON> rebarList;
        /// <summary>
        /// Rebar groups by type and shape, copied from RebarParts.listRebarTypeShape by the last
        /// GetJson or GetJsonMulty call that included rebars.
        /// </summary>
        public List<GroupRebar> groupRebars;
        /// <summary>
        /// Rebar groups copied from RebarParts.listRebar under the same condition as groupRebars.
        /// </summary>
        public List<GroupRebar> groupRebarsParameter;
        /// <summary>
        /// Set by the first GetJson overload whenever RebarParts returns a non-null list, even when
        /// withRebar is false.
        /// </summary>
        public List<ElementId> listRebarArea;

        /// <summary>
        /// Returns the serialized ElementJson for an element treated as one piece, or null if any
        /// step throws. The parameters dictionary supplies the attributes, withRebar decides
        /// whether rebar parts are appended, and lastSolmeren is the '?'-separated estimate string,
        /// rewritten so its id markers name this element. Parts are laid out with rebars first and
        /// then one part per painted material.
        /// </summary>
        public string GetJson(Element elem, Dictionary<string, string> parameters, bool withRebar, string lastSolmeren)
        {
            try
            {
                ElementId elem_id = elem.Id;
                Document doc = elem.Document;
                ElementJson ej = new ElementJson();
                // The display name joins GetName's text, the element name and the id, with a
                // double space before "ID=".
                ej.Name = GetName(elem) + " " + elem.Name  + "  ID=" + elem_id;

                List<ElementId> areas;
                // IsPainted returns the count used to size the paint slots and fills areas with
                // the painted material ids. The paint loop below writes one part per id in areas,
                // so that count and the list are expected to agree.
                int painting = Paint.IsPainted(elem, out areas);
                int maxRebar = 0;
                // RebarParts is built even when withRebar is false, because listRebarArea is taken
                // from it in every case.
                RebarParts obj = new RebarParts(elem);
                if (obj.listRebarArea != null)
                {
                    listRebarArea = obj.listRebarArea;
                }
                if (withRebar)
                {
                    maxRebar = obj.countRebar;
                }
                // Slots 0..maxRebar-1 take the rebar parts and the remaining slots take painted
                // materials. For example, 3 rebars and 2 painted materials give 5 slots, with
                // paint at indices 3 and 4.
                Parts_[] part = new Parts_[maxRebar + painting];


                string materialId = string.Empty;
                string material_name = string.Empty;
                // A single material gives both id and name. Several materials give only a name,
                // and only for windows and pipe fittings. Every other case, including a single id
                // of -1, falls through to the adsk_материал parameter below.
                ICollection<ElementId> materialIds = elem.GetMaterialIds(false);
                if (materialIds.Count == 1)
                {
                    ElementId idm = materialIds.First();
                    // An id of -1 marks no material, so the name and id stay empty here.
                    if (idm != null && idm.Value != -1)
                    {
                        materialId = idm.ToString();
                        material_name = elem.Document.GetElement(idm).Name;
                    }
                }
                else if (materialIds.Count > 1)
                {
                    // The category is compared as the integer value of the BuiltInCategory
                    // returned by SetSOLMERENMain.GetBuiltInCategory.
                    int categoryId = (int)SetSOLMERENMain.GetBuiltInCategory(elem.Category);

                    // Если это окна
                    if (categoryId == (int)BuiltInCategory.OST_Windows)
                    {
                        // For windows the names of all valid materials are joined with ';' in
                        // collection order, so a glass and a frame material give "Glass;Frame".
                        // The id stays empty.
                        foreach (ElementId item in materialIds)
                        {
                            if (item.Value != -1)
                            {
                                string matName = elem.Document.GetElement(item).Name;

                                if (!string.IsNullOrEmpty(matName))
                                {
                                    if (material_name == string.Empty)
                                    {
                                        material_name = matName;
                                    }
                                    else
                                    {
                                        material_name += ";" + matName;
                                    }
                                }
                            }
                        }
                    }

                    // Если это соединительные детали трубопроводов
                    if (categoryId == (int)BuiltInCategory.OST_PipeFitting)
                    {
                        // For pipe fittings, only the last id in the material collection names the
                        // material.
                        ElementId rootMaterial = materialIds.Last();
                        material_name = elem.Document.GetElement(rootMaterial).Name;
                    }
                }

                // Если все таки не нашлось материала, возможно материал назначен через параметр конструкции
                if (string.IsNullOrEmpty(material_name) && elem.get_Parameter(BuiltInParameter.LAYER_FUNCTION) != null)
                {
                    ElementId matParamStructId = elem.get_Parameter(BuiltInParameter.LAYER_FUNCTION).AsElementId();
                }


                // Если все таки не нашлось материала, возможно материал назначен через параметр ADSK_Материал
                if (string.IsNullOrEmpty(material_name))
                {
                    // This default text is used when Class1.Select_Parameter1 returns null. If the
                    // parameter exists but its value string is empty, material_name stays empty.
                    string tmpAdskMaterial = "Материал не выбран";
                    Parameter param = Class1.Select_Parameter1(elem, "adsk_материал");
                    if (param != null)
                    {
                        tmpAdskMaterial = param.AsValueString();
                    }
                    if(!string.IsNullOrEmpty(tmpAdskMaterial))
                    {
                        material_name = tmpAdskMaterial;
                    }
                }
                // materialId is filled only in the single-material case; otherwise the material id
                // serializes as an empty string.
                ej.Material = new MaterialEl() { Name = material_name, ID = materialId };








                // The estimate string is split on '?', blank segments are dropped, and each kept
                // segment is re-emitted with a leading '?'. Segments containing '!' are paint
                // entries and pass through unchanged.
                string solmerenString = string.Empty;
                if (string.IsNullOrEmpty(lastSolmeren))
                    lastSolmeren = string.Empty;
                string[] tmpSolmeren = lastSolmeren.Split('?');
                foreach (string item in tmpSolmeren)
                {
                    // IsNullOrWhiteSpace already covers null and empty, so segments made only of
                    // spaces are dropped as well.
                    if (!string.IsNullOrEmpty(item) && !string.IsNullOrWhiteSpace(item))
                    {
                        if (item.Contains("!"))
                        {
                            // Это краска
                            solmerenString += "?" + item;
                            continue;
                        }
                        string tmpS = item;
                        // The test is on the whole incoming string, not the segment. Once any '#'
                        // appears anywhere, every non-paint segment goes through the
                        // marker-replacement branch.
                        if (lastSolmeren.Contains("#"))
                        {
                            // The id marker is the text between "*#" and the next '#'. With
                            // element 890, "a*#4567#@" gives preId "4567" and becomes "a*#890#@".
                            // A segment that also contains "arm_" would get "arm_890" instead.
                            int indStartElementId = tmpS.IndexOf("*#");
                            int indEndElementId = tmpS.IndexOf('#', indStartElementId + 2);
                            if (indStartElementId != -1 && indEndElementId != -1)
                            {
                                string preId = tmpS.Substring(indStartElementId + 2, indEndElementId - indStartElementId - 2);
                                // Ids of one or two characters, or ids with a dot, keep their
                                // value. This covers layer indexes such as "0" and part numbers
                                // such as "1.1".
                                if (preId.Length > 2 && !preId.Contains("."))
                                {
                                    if (tmpS.Contains("arm_"))
                                    {
                                        // Replace acts on every occurrence of preId in the
                                        // segment, not only the one inside the marker.
                                        tmpS = tmpS.Replace(preId, "arm_" + elem_id.ToString());
                                    }
                                    else
                                    {
                                        tmpS = tmpS.Replace(preId, elem_id.ToString());
                                    }
                                }
                            }
                            else
                            {
                                // Without a complete marker, the "*@" terminator is expanded to
                                // carry the element id, so "a*@" becomes "a*#890#@".
                                tmpS = tmpS.Replace("*@", "*#" + elem_id.ToString() + "#@");
                            }
                            solmerenString += "?" + tmpS;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(item) && !string.IsNullOrWhiteSpace(item))
                            {
                                // When the string has no '#' at all, each segment gets a marker
                                // appended. For element 890, "?a?b" becomes "?a*#890#@?b*#890#@".
                                solmerenString += "?" + tmpS + "*#" + elem_id.ToString() + "#@";
                            }
                            
                        }
                    }
                }
                // From here on lastSolmeren holds the rewritten string; rebar text may still be
                // appended to it below.
                lastSolmeren = solmerenString;

                ej.ID = elem_id.ToString();// элемента; тип string
                ej.Type = elem.Category.Name; //тип элемента; тип string


                // Values are normalized in three ways. A '.' becomes ',' unless
                // Class1.isParameterException accepts the lowercase key, "***" becomes '=', and a
                // unit from Class1.GetUnit is attached only when the trimmed value passes
                // Class1.Has_Only_Digital. An empty dictionary leaves Attributes null.
                int countParam = parameters.Count();
                if (countParam != 0)
                {
                    ej.Attributes = new Attribut[countParam];
                    for (int i = 0; i < countParam; i++)
                    {
                        string unit = string.Empty;
                        // Keys and values are taken in the dictionary's enumeration order, which
                        // becomes the attribute order in the output.
                        string key = parameters.ElementAt(i).Key;
                        string value = parameters.ElementAt(i).Value;
                        if (!Class1.isParameterException(key.ToLower()))
                        {
                            value = value.Replace(".", ",");
                        }
                        value = value.Replace("***", "=");
                        if (Class1.Has_Only_Digital(value.Trim()))
                        {
                            unit = Class1.GetUnit(key);
                        }
                        // The stored value is trimmed, unlike the other overloads, which store it
                        // as collected.
                        ej.Attributes[i] = new Attribut() { Name = key, Value = value.Trim(), Unit = unit };
                    }
                }

                // i_ continues across the rebar and paint loops, so paint parts follow the rebars
                // in the same array.
                int i_ = 0;
                ej.Type = elem.Category.Name;
                if (maxRebar != 0)
                {
                    foreach (Parts_ p in obj.JsonRebars)
                    {
                        part[i_] = p;
                        i_++;
                    }
                    // The rebar estimate text from RebarParts is appended after the rewritten
                    // segments without any marker rewriting.
                    lastSolmeren += obj.valSOLMERENString;
                    groupRebars = obj.listRebarTypeShape;
                    groupRebarsParameter = obj.listRebar;
                }
                if (painting != 0)
                {
                    // Each painted material becomes one part. Its id is '!' plus the material id,
                    // the same '!' that marks paint segments in the estimate string. Net and gross
                    // areas are taken from Paint as returned, labelled м2, and formatted with the
                    // current culture.
                    foreach (ElementId i in areas)
                    {
                        double area = Paint.GetAreaPaint(elem, i);
                        double area_brutto = Paint.GetAreaPaintBrutto(elem, i);
                        Parts_ p = new Parts_();
                        p.Name = "Краска: " + doc.GetElement(i).Name;
                        p.ID = "!" + i.ToString();
                        p.Type = elem.Category.Name;

                        // The material ID of every paint part is the fixed text "1"; only the name
                        // identifies the paint.
                        p.Material = new MaterialEl() { Name = doc.GetElement(i).Name, ID = "1" }; // Название материала, установленного в конструкции 
                        p.Attributes = new Attribut[2];
                        p.Attributes[0] = new Attribut() { Name = "Площадь", Value = area.ToString(), Unit = "м2" };
                        p.Attributes[1] = new Attribut() { Name = "Площадь брутто", Value = area_brutto.ToString(), Unit = "м2" };
                        part[i_] = p;
                        i_++;
                    }
                }

                // TrimStart removes only leading whitespace, so the result still begins with '?'
                // whenever any segment was kept.
                ej.EstimateProperties = lastSolmeren.TrimStart();
                ej.Parts = part;
                // Newtonsoft's JsonConvert serializes here, whereas the layered, stair and
                // stacked-wall builders use JavaScriptSerializer.
                return JsonConvert.SerializeObject(ej);
            }
            catch (Exception)
            {
                // Any exception collapses to null, so callers must treat null as failure.
                // listRebarArea may already have been updated before the failure.
                return null;
            }
        }

        /// <summary>
        /// Fills el instead of serializing. It returns "1" on success, or null with el set to null
        /// on failure. It uses the element name as the material name with the first material id,
        /// and adds no rebar, paint or parts. Values keep their dots and their untrimmed text.
        /// </summary>
        public string GetJson(Element elem, Dictionary<string, string> parameters, out ElementJson el, string lastSolmeren)
        {
            try
            {
                el = new ElementJson();
                el.Name = Class1.Show_Name_Family_Full(elem) + "  ID=" + elem.Id;
                string materialId = string.Empty;
                if (elem.GetMaterialIds(false).Count > 0)
                {
                    // The first id in GetMaterialIds' collection order becomes the material id; an
                    // element without materials gets an empty id.
                    materialId = elem.GetMaterialIds(false).First().ToString();
                }
                el.Material = new MaterialEl() { Name = elem.Name, ID = materialId };
                string solmerenString = string.Empty;
                if (string.IsNullOrEmpty(lastSolmeren))
                    lastSolmeren = string.Empty;
                // The estimate string is rewritten only when it has no '#'; each segment then gets
                // "*#<id>#@" appended. Otherwise the string is stored exactly as passed, paint
                // segments included.
                if (!lastSolmeren.Contains("#"))
                {
                    string[] tmpSolmeren = lastSolmeren.Split('?');
                    foreach (string item in tmpSolmeren)
                    {
                        if (!string.IsNullOrEmpty(item) && !string.IsNullOrWhiteSpace(item))
                        {
                            solmerenString += "?" + item + "*#" + elem.Id.ToString() + "#@";
                        }
                    }
                    lastSolmeren = solmerenString;
                }
                el.EstimateProperties = lastSolmeren;

                el.ID = elem.Id.ToString();// элемента; тип string
                el.Type = elem.Category.Name; //тип элемента; тип string

                int countParam = parameters.Count();
                if (countParam != 0)
                {
                    el.Attributes = new Attribut[countParam];
                    for (int i = 0; i < countParam; i++)
                    {
                        string valID = parameters.ElementAt(i).Value;
                        valID = valID.Replace("***", "=");
                        string key = parameters.ElementAt(i).Key;
                        string unit = string.Empty;
                        if (Class1.Has_Only_Digital(valID))
                        {
                            unit = Class1.GetUnit(key);
                        }
                        el.Attributes[i] = new Attribut() { Name = key, Value = valID, Unit = unit };
                    }
                }
                // The return value is only a success flag; the data travels back through el.
                return "1";
            }
            catch (Exception)
            {
                el = null;
                return null;
            }
        }

        /// <summary>
        /// Serializes an element with a compound structure. It emits one part per layer in CSL,
        /// then rebar parts when withRebar is set, then one part per painted material. Element
        /// attributes come from Class1.CollectParametersForSOLMEREN with "высота". Layer attributes
        /// come from CollectParametersForSOLMEREN_multy with the layer's depth. Returns null on any
        /// exception.
        /// </summary>
        public string GetJsonMulty(Element elem, IList<CompoundStructureLayer> CSL, ExternalCommandData cData, bool withRebar, string solmerenParam)
        {
            try
            {
                Document doc = elem.Document;


                Dictionary<string, string> baze_data_dictionary_param = Class1.GetDictionaryParameters(Class1.CollectParametersForSOLMEREN(cData, elem, true, "высота", Class1.Action.set));

                int maxRebar = 0;
                RebarParts obj = new RebarParts(elem);
                // A constructed object is never null, so only withRebar decides whether rebars are
                // included. This overload does not update listRebarArea.
                if (obj != null && withRebar)
                {
                    maxRebar = obj.countRebar;
                }
                List<ElementId> areas;
                int painting = Paint.IsPainted(elem, out areas);


                int countParam = baze_data_dictionary_param.Count();
                ElementJson ej = new ElementJson();
                // Layer parts occupy indices 0..CSL.Count-1, so a layer's part ID equals its
                // index. For example, 3 layers, 2 rebars and 1 paint give layers at 0–2, rebars at
                // 3–4 and paint at 5.
                Parts_[] part = new Parts_[CSL.Count() + maxRebar + painting];
                if (countParam != 0)
                {   // собираем параметры материала конструкции
                    ej.Attributes = new Attribut[countParam];
                    for (int i = 0; i < countParam; i++)
                    {
                        string valID = baze_data_dictionary_param.ElementAt(i).Value;
                        valID = valID.Replace("***", "=");
                        string key = baze_data_dictionary_param.ElementAt(i).Key;
                        string unit = string.Empty;
                        if (Class1.Has_Only_Digital(valID))
                        {
                            unit = Class1.GetUnit(key);
                        }
                        ej.Attributes[i] = new Attribut() { Name = key, Value = valID, Unit = Class1.GetUnit(key) };
                    }
                }

                ElementId elem_id = elem.Id;
                ej.ID = elem_id.ToString();// элемента; тип string
                // The top-level material carries only the first material id, or "-1" when there is
                // none. Its name is left empty because each layer reports its own material.
                ICollection<ElementId> materialIds = elem.GetMaterialIds(false);
                if (materialIds.Count != 0)
                {
                    ej.Material = new MaterialEl() { Name = string.Empty, ID = elem.GetMaterialIds(false).First().ToString() }; // название Material 
                }
                else
                {
                    ej.Material = new MaterialEl() { Name = string.Empty, ID = "-1" };
                }

                // The display name uses Class1.Show_Name_Family_Full rather than GetName, so rooms
                // get no name or number suffix here.
                ej.Name = Class1.Show_Name_Family_Full(elem) + "  ID=" + elem_id;


                string SOLMEREN = string.Empty;  // строка параметров с сервера
                if (!string.IsNullOrEmpty(solmerenParam))
                {
                    SOLMEREN = solmerenParam;
                }
                string solmerenString = string.Empty;
                // This is the same segment rewrite as in GetJson. Paint segments are kept, markers
                // longer than two characters are retargeted to this element, "*@" is expanded when
                // a segment has no marker, and "*#<id>#@" is appended when the string has no '#'.
                string[] mass = SOLMEREN.Split('?');
                foreach (string item in mass)
                {
                    if (!string.IsNullOrEmpty(item) && !string.IsNullOrWhiteSpace(item))
                    {
                        if (item.Contains("!"))
                        {
                            // Это краска
                            solmerenString = solmerenString + "?" + item;
                            continue;
                        }
                        string tmp = item;
                        if (!SOLMEREN.Contains("#"))
                        {
                            if (!string.IsNullOrEmpty(item) && !string.IsNullOrWhiteSpace(item))
                            {
                                solmerenString = solmerenString + "?" + tmp + "*#" + elem_id.ToString() + "#@";
                            }
                        }
                        else
                        {
                            int indStartElementId = tmp.IndexOf("*#");
                            int indEndElementId = tmp.IndexOf('#', indStartElementId + 2);

                            if (indStartElementId != -1 && indEndElementId != -1)
                            {
                                string preId = tmp.Substring(indStartElementId + 2, indEndElementId - indStartElementId - 2);
                                if (preId.Length > 2 && !preId.Contains("."))
                                {
                                    if (tmp.Contains("arm_"))
                                    {
                                        tmp = tmp.Replace(preId, "arm_" + elem_id.ToString());
                                    }
                                    else
                                    {
                                        tmp = tmp.Replace(preId, elem_id.ToString());
                                    }
                                }
                            }
                            else
                            {
                                tmp = tmp.Replace("*@", "*#" + elem_id.ToString() + "#@");
                            }
                            solmerenString = solmerenString + "?" + tmp;

                        }
                    }

                }
                SOLMEREN = solmerenString;




                // num is both the layer index and the array slot, and it keeps counting through
                // the rebar and paint loops.
                int num = 0;
                foreach (CompoundStructureLayer cs in CSL)
                {
                    ElementId mid = cs.MaterialId;
                    string matName = string.Empty;
                    // A material id whose text is "-1" means the layer has no material. Its part
                    // gets the name "Не назначено" and the material ID "-1".
                    if (mid.ToString() == "-1") // неопознанная ошибка
                    {
                        matName = "Не назначено";
                    }
                    else
                    {
                        matName = doc.GetElement(mid).Name;
                    }

                    // Adds the '*' prefix to the layer's marker. With num 0, "?x#0#@" becomes
                    // "?x*#0#@". If the text "*#0" already appears anywhere, nothing is replaced.
                    if (SOLMEREN.Contains("*#" + num.ToString())) // проверка на дурака
                    {
                    }
                    else
                    {
                        SOLMEREN = SOLMEREN.Replace("#" + num + "#", "*#" + num + "#");
                    }
                    string strBDId = string.Empty;   // база Id
                    // CompoundStructureLayer.Width is in Revit's internal feet; multiplying by
                    // 304.8 gives millimetres, rounded to one decimal. For example, 0.5 ft gives
                    // 152.4, written "152.4 мм" with the current culture's decimal separator.
                    string depth = Math.Round(cs.Width * 304.8, 1) + " мм"; // Глубина конструкции в мм
                    // Attributes are collected separately for each layer, with that layer and its
                    // depth string passed in.
                    Dictionary<string, string> data_dictionary_for_Company = Class1.GetDictionaryParameters(Class1.CollectParametersForSOLMEREN_multy(cData, elem, cs, depth, String.Empty, Class1.Action.set));
                    int CountParamForComp = data_dictionary_for_Company.Count();
                    Parts_ p = new Parts_();
                    // Layers are named and identified by their zero-based index, e.g. "Слой 0"
                    // with ID "0".
                    p.Name = "Слой " + num.ToString();// Название слоя
                    p.ID = num.ToString();
                    p.Type = elem.Category.Name;

                    if (mid.IntegerValue == -1)
                    {
                        strBDId = "-1";
                    }
                    else
                    {
                        strBDId = mid.ToString();
                    }
                    p.Material = new MaterialEl() { Name = matName, ID = strBDId }; // Название материала, установленного в конструкции 


                    // mid = id материала слоя 
                    p.Attributes = new Attribut[CountParamForComp];
                    for (int i = 0; i < CountParamForComp; i++)
                    {
                        string valID = data_dictionary_for_Company.ElementAt(i).Value;
                        string key = data_dictionary_for_Company.ElementAt(i).Key;
                        if (!Class1.isParameterException(key.ToLower()))
                        {
                            // The same '.'-to-',' rule as the element attributes in GetJson,
                            // applied before the "***" replacement.
                            valID = valID.Replace(".", ",");
                        }
                        valID = valID.Replace("***", "=");

                        string unit = string.Empty;


                        string tmp_value = valID;
                        // A value may carry a suffix after "&*". Only the text before it is
                        // checked for digits, while the full value is stored, so "12,5&*x" is
                        // checked as "12,5".
                        int ind = valID.IndexOf("&*");
                        if (ind != -1)
                        {
                            tmp_value = valID.Substring(0, ind);
                        }

                        if (Class1.Has_Only_Digital(tmp_value))
                        {
                            unit = Class1.GetUnit(key);
                        }
                        p.Attributes[i] = new Attribut() { Name = key, Value = valID, Unit = unit };
                    }
                    // Parts are written at the layer index, so CSL's enumeration order fixes the
                    // layer numbering.
                    part[num] = p;
                    num++;
                }


                ej.Type = elem.Category.Name;
                if (maxRebar != 0)
                {
                    foreach (Parts_ p in obj.JsonRebars)
                    {
                        part[num] = p;
                        num++;
                    }
                    // Rebar estimate text is appended after the layer markers are fixed, so the
                    // marker replacement above never touches it.
                    SOLMEREN = SOLMEREN + obj.valSOLMERENString;
                    groupRebars = obj.listRebarTypeShape;
                    groupRebarsParameter = obj.listRebar;
                }
                if (painting != 0)
                {
                    foreach (ElementId i in areas)
                    {
                        double area = Paint.GetAreaPaint(elem, i);
                        double area_brutto = Paint.GetAreaPaintBrutto(elem, i);
                        Parts_ p = new Parts_();
                        p.Name = "Краска: " + doc.GetElement(i).Name;
                        // Paint IDs are '!' plus the material id, as in GetJson, and each paint
                        // part again gets the fixed material ID "1".
                        p.ID = "!" + i;
                        p.Type = elem.Category.Name;

                        p.Material = new MaterialEl() { Name = doc.GetElement(i).Name, ID = "1" }; // Название материала, установленного в конструкции 
                        p.Attributes = new Attribut[2];
                        p.Attributes[0] = new Attribut() { Name = "Площадь", Value = area.ToString(), Unit = "м2" };
                        p.Attributes[1] = new Attribut() { Name = "Площадь брутто", Value = area_brutto.ToString(), Unit = "м2" };
                        part[num] = p;
                        num++;
                    }
                }



                // Trim removes only surrounding whitespace; a leading '?' stays.
                ej.EstimateProperties = SOLMEREN.Trim();// строка параметров;
                ej.Parts = part;
                JavaScriptSerializer ser = new JavaScriptSerializer();
                return ser.Serialize(ej);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the layered description of one stacked-wall member into el and also returns it
        /// serialized. It emits layers only, with no rebars or paint. n prefixes each layer id,
        /// followed by the layer index in two digits: n 1 and layer 3 give ID "103" and name "Слой
        /// 103". There is no outer try/catch, so exceptions reach the caller.
        /// </summary>
        public string GetJsonMulty(Element elem, IList<CompoundStructureLayer> CSL, ExternalCommandData cData, out ElementJson el, int n, string solmerenParam)
        {
            Document doc = elem.Document;
            // The element-level attributes are collected the same way as in the other GetJsonMulty
            // overload.
            Dictionary<string, string> baze_data_dictionary_param = Class1.GetDictionaryParameters(Class1.CollectParametersForSOLMEREN(cData, elem, true, "высота", Class1.Action.set));
            el = new ElementJson();
            int countParam = baze_data_dictionary_param.Count();
            if (countParam != 0)
            {   // собираем параметры материала конструкции
                el.Attributes = new Attribut[countParam];
                for (int i = 0; i < countParam; i++)
                {
                    string valID = baze_data_dictionary_param.ElementAt(i).Value;
                    valID = valID.Replace("***", "=");
                    string key = baze_data_dictionary_param.ElementAt(i).Key;
                    string unit = string.Empty;
                    if (Class1.Has_Only_Digital(valID))
                    {
                        unit = Class1.GetUnit(key);
                    }
                    el.Attributes[i] = new Attribut() { Name = key, Value = valID, Unit = unit };
                }
            }
            el.ID = elem.Id.ToString();
            // FirstOrDefault yields null for an element without materials, and the
            // null-conditional chain then falls back to "-1". The material name is the element
            // name.
            el.Material = new MaterialEl() { Name = elem.Name, ID = elem.GetMaterialIds(false).FirstOrDefault()?.ToString() ?? "-1" };

            el.Name = Class1.Show_Name_Family_Full(elem) + "  ID=" + elem.Id;
            string SOLMEREN = string.Empty;
            if (!string.IsNullOrEmpty(solmerenParam))
            {
                SOLMEREN = solmerenParam;
            }
            // Only layers are stored, so the array length equals CSL.Count.
            Parts_[] part = new Parts_[CSL.Count()];

            int num = 0;
            foreach (CompoundStructureLayer cs in CSL)
            {
                // Adds '*' to a "#<num>#" marker unless "*#<num>#" is already present. The
                // estimate string is otherwise not rewritten and is stored as passed.
                if (!SOLMEREN.Contains("*#" + num.ToString() + "#"))
                {
                    SOLMEREN = SOLMEREN.Replace("#" + num.ToString() + "#", "*#" + num.ToString() + "#");
                }


                ElementId mid = cs.MaterialId;
                string matName = string.Empty;
                string strBDId = string.Empty;   // база Id
                // Depth is not rounded here. 0.5 ft still yields "152.4 мм", but widths with long
                // fractions keep every digit of the double's string form.
                string depth = (cs.Width * 304.8).ToString() + " мм"; // Глубина конструкции в мм
                Dictionary<string, string> data_dictionary_for_Company = Class1.GetDictionaryParameters(Class1.CollectParametersForSOLMEREN_multy(cData, elem, cs, depth, String.Empty, Class1.Action.set));
                int CountParamForComp = data_dictionary_for_Company.Count();

                Parts_ p = new Parts_();
                p.Name = "Слой " + n.ToString() + num.ToString("00");// Название слоя
                p.ID = n.ToString() + num.ToString("00");
                p.Type = elem.Category.Name;
                // A missing material gives the name "-", rather than the "Не назначено" used by
                // the other layered overload.
                if (mid.IntegerValue == -1)
                {
                    matName = "-";
                    strBDId = "-1";
                }
                else
                {
                    matName = doc.GetElement(mid).Name;
                    strBDId = mid.ToString();
                }
                p.Material = new MaterialEl() { Name = matName, ID = strBDId }; // Название материала, установленного в конструкции 


                p.Attributes = new Attribut[CountParamForComp];
                // An exception inside the attribute loop is swallowed. Attributes not yet written
                // remain null, and the part is still added.
                try
                {
                    for (int i = 0; i < CountParamForComp; i++)
                    {
                        string valID = data_dictionary_for_Company.ElementAt(i).Value;
                        string key = data_dictionary_for_Company.ElementAt(i).Key;

                        string unit = string.Empty;
                        if (Class1.Has_Only_Digital(valID))
                        {
                            unit = Class1.GetUnit(key);
                        }
                        p.Attributes[i] = new Attribut() { Name = key, Value = valID, Unit = unit };
                    }
                }
                catch (Exception)
                {
                }

                part[num] = p;
                num++;
            }
            el.EstimateProperties = SOLMEREN;
            el.Parts = part;
            // Type here ends with the element id, e.g. "<category>  ID=123", unlike the builders
            // that store only the category name.
            el.Type = elem.Category.Name + "  ID=" + elem.Id;
            JavaScriptSerializer ser = new JavaScriptSerializer();
            return ser.Serialize(el);
        }

        /// <summary>
        /// Serializes a stair as up to two parts: the landing (ID "1") built from the first landing
        /// and the run (ID "2") built from the first run. The landing and run counts are passed to
        /// the part builders. Returns null on any exception, including when elem is not a Stairs:
        /// the cast then gives null and the first call on it throws.
        /// </summary>
        public string GetJsonStairs(Element elem, ExternalCommandData cData, string solmerenParam)
        {
            try
            {
                Document doc = elem.Document;

                // Element attributes are gathered once for the whole stair; the landing and run
                // collect their own attributes later.
                Dictionary<string, string> baze_data_dictionary_param = Class1.GetDictionaryParameters(Class1.CollectParametersForSOLMEREN(cData, elem, true, "высота", Class1.Action.set)); // Параметры 
                Stairs staircase = elem as Stairs;
                ElementJson ej = new ElementJson();
                int countParam = baze_data_dictionary_param.Count();
                if (countParam != 0)
                {   // собираем параметры сборки; 
                    ej.Attributes = new Attribut[countParam];
                    for (int i = 0; i < countParam; i++)
                    {
                        string valID = baze_data_dictionary_param.ElementAt(i).Value;
                        valID = valID.Replace("***", "=");
                        string key = baze_data_dictionary_param.ElementAt(i).Key;
                        string unit = string.Empty;
                        if (Class1.Has_Only_Digital(valID))
                        {
                            unit = Class1.GetUnit(key);
                        }
                        ej.Attributes[i] = new Attribut() { Name = key, Value = valID, Unit = unit };
                    }
                }

                ElementId elem_id = elem.Id;
                ej.ID = elem_id.ToString();// элемента; тип string
                string materialId = string.Empty;


                if (elem.GetMaterialIds(false).Count > 0)
                {
                    materialId = elem.GetMaterialIds(false).First().ToString();
                }
                else
                {
                    materialId = "-1";
                }
                // The material entry carries the stair's name and its first material id, or "-1"
                // when it has no materials.
                ej.Material = new MaterialEl() { Name = elem.Name, ID = materialId }; // название Material 

                ej.Name = Class1.Show_Name_Family_Full(elem) + "  ID=" + elem_id;

                string SOLMEREN = string.Empty;  // строка параметров с сервера
                if (!string.IsNullOrEmpty(solmerenParam))
                {
                    SOLMEREN = solmerenParam;
                }
                string solmerenString = string.Empty;
                string[] mass = SOLMEREN.Split('?');
                foreach (string item in mass)
                {
                    if (!string.IsNullOrEmpty(item) && !string.IsNullOrWhiteSpace(item))
                    {
                        string tmp = item;
                        // This is the same segment rewrite as in GetJson, except that paint
                        // segments get no pass-through here.
                        if (!SOLMEREN.Contains("#"))
                        {
                            if (!string.IsNullOrEmpty(item) && !string.IsNullOrWhiteSpace(item))
                            {
                                solmerenString = solmerenString + "?" + tmp + "*#" + elem_id.ToString() + "#@";
                            }
                        }
                        else
                        {
                            int indStartElementId = tmp.IndexOf("*#");
                            int indEndElementId = tmp.IndexOf('#', indStartElementId + 2);

                            if (indStartElementId != -1 && indEndElementId != -1)
                            {
                                string preId = tmp.Substring(indStartElementId + 2, indEndElementId - indStartElementId - 2);
                                if (preId.Length > 2 && !preId.Contains("."))
                                {
                                    if (tmp.Contains("arm_"))
                                    {
                                        tmp = tmp.Replace(preId, "arm_" + elem_id.ToString());
                                    }
                                    else
                                    {
                                        tmp = tmp.Replace(preId, elem_id.ToString());
                                    }
                                }
                            }
                            else
                            {
                                tmp = tmp.Replace("*@", "*#" + elem_id.ToString() + "#@");
                            }
                            solmerenString = solmerenString + "?" + tmp;

                        }
                    }

                }
                SOLMEREN = solmerenString;

                Parts_[] resultPart = null;
                ICollection<ElementId> landingsElementIds = staircase.GetStairsLandings();
                string idLP = "1";
                StairsLanding landingElement = null;
                bool isLandingElement = false;
                // Only the first landing is described. The landing count travels to
                // GetPartsLandingForStairs, which scales the volume by it.
                if (landingsElementIds.Count() > 0)
                {
                    landingElement = (StairsLanding)doc.GetElement(landingsElementIds.First());
                    isLandingElement = true;

                    // Adds '*' to a "#1#" marker unless the text "*#1" is already present.
                    if (SOLMEREN.Contains("*#" + idLP)) // проверка на дурака
                    {
                    }
                    else
                    {
                        SOLMEREN = SOLMEREN.Replace("#" + idLP + "#", "*#" + idLP + "#");
                    }
                }

                ICollection<ElementId> runsElementIds = staircase.GetStairsRuns();
                string idRP = "2";
                StairsRun runElement = null;
                bool isRunElement = false;
                if (runsElementIds.Count() > 0)
                {
                    runElement = (StairsRun)doc.GetElement(runsElementIds.First());
                    Element stairsRunType = doc.GetElement(runElement.GetTypeId());
                    // The run type's structural material id; -1 means the run has no monolithic
                    // structure.
                    ElementId structure = stairsRunType.get_Parameter(BuiltInParameter.STAIRS_RUN_STRUCTURAL_USAGE_PARAM).AsElementId();
                    bool isNotExistStepLine = false;
                    // PropSOLMEREN.is21 selects which Class1 getter reads the two type parameters,
                    // and both results are compared with the text "0".
                    if (PropSOLMEREN.is21)
                    {
                        isNotExistStepLine = Class1.GetValueFromBuiltinParameter(stairsRunType, BuiltInParameter.STAIRS_RUN_ZERO_RISER_HGT_PARAM) == "0"
                      && Class1.GetValueFromBuiltinParameter(stairsRunType, BuiltInParameter.STAIRS_RUN_ZERO_TREAD_DEP_PARAM) == "0";
                    }
                    else
                    {
                        isNotExistStepLine = Class1.GetValueFromBuiltinParameter18(stairsRunType, BuiltInParameter.STAIRS_RUN_ZERO_RISER_HGT_PARAM) == "0"
                      && Class1.GetValueFromBuiltinParameter18(stairsRunType, BuiltInParameter.STAIRS_RUN_ZERO_TREAD_DEP_PARAM) == "0";
                    }


                    // A run is left out only when it has no structural material and both
                    // parameters read "0". The single & evaluates both boolean sides, which gives
                    // the same result as && here.
                    if (structure.IntegerValue == -1 & isNotExistStepLine == true)
                    {
                        isRunElement = false;
                    }
                    else
                    {
                        isRunElement = true;
                        // Adds '*' to a "#2#" marker unless the text "*#2" is already present.
                        if (SOLMEREN.Contains("*#" + idRP)) // проверка на дурака
                        {
                        }
                        else
                        {
                            SOLMEREN = SOLMEREN.Replace("#" + idRP + "#", "*#" + idRP + "#");
                        }
                    }
                }
                // The order is landing first, then run. resultPart stays null when neither
                // applies, and Parts then serializes as null.
                if (isLandingElement && isRunElement)
                {
                    resultPart = new Parts_[2];
                    // runElement is also passed to the landing builder, because the landing's
                    // tread sub-part can be described from the run type.
                    resultPart[0] = GetPartsLandingForStairs(cData, landingElement, runElement, landingsElementIds.Count());
                    resultPart[1] = GetPartsRunForStairs(cData, runElement, elem, runsElementIds.Count());
                }
                else if (isLandingElement)
                {
                    resultPart = new Parts_[1];
                    resultPart[0] = GetPartsLandingForStairs(cData, landingElement, runElement, landingsElementIds.Count());
                }
                else if (isRunElement)
                {
                    resultPart = new Parts_[1];
                    resultPart[0] = GetPartsRunForStairs(cData, runElement, elem, runsElementIds.Count());
                }

                // TrimStart keeps the leading '?' of the rewritten string and removes only leading
                // whitespace.
                ej.EstimateProperties = SOLMEREN.TrimStart();// строка параметров;
                ej.Parts = resultPart;
                ej.Type = elem.Category.Name;
                JavaScriptSerializer ser = new JavaScriptSerializer();
                return ser.Serialize(ej);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Serializes a stacked wall with one part per member wall, in GetStackedWallMemberIds
        /// order. A layered member becomes a part whose sub-parts are its layers, built by the out
        /// overload of GetJsonMulty. Any other member gets a flat part from the out overload of
        /// GetJson. Exceptions are not caught, so a non-Wall elem throws at the cast's first use.
        /// </summary>
        public string GetJsonStackedWall(Element elem, ExternalCommandData cData, string solmerenParam)
        {
            IList<ElementId> stackedWallMemberIds = (elem as Wall).GetStackedWallMemberIds();
            Document doc = elem.Document;
            Dictionary<string, string> baze_data_dictionary_param = Class1.GetDictionaryParameters(Class1.CollectParametersForSOLMEREN(cData, elem, true, "высота", Class1.Action.set));

            ElementJson ej = new ElementJson();
            int countParam = baze_data_dictionary_param.Count();
            if (countParam != 0)
            {   // собираем параметры материала конструкции
                ej.Attributes = new Attribut[countParam];
                for (int i = 0; i < countParam; i++)
                {
                    string valID = baze_data_dictionary_param.ElementAt(i).Value;
                    valID = valID.Replace("***", "=");
                    string key = baze_data_dictionary_param.ElementAt(i).Key;
                    string unit = string.Empty;
                    if (Class1.Has_Only_Digital(valID))
                    {
                        unit = Class1.GetUnit(key);
                    }
                    ej.Attributes[i] = new Attribut() { Name = key, Value = valID, Unit = unit };
                }
            }

            ej.ID = elem.Id.ToString();// элемента; тип string

            // The material entry uses the element name and the wall's own id, not a material id.
            ej.Material = new MaterialEl() { Name = elem.Name, ID = elem.Id.ToString() }; // название Material 

            ej.Name = Class1.Show_Name_Family_Full(elem) + "  ID=" + elem.Id;

            string SOLMEREN = string.Empty;  // строка параметров с сервера
            if (!string.IsNullOrEmpty(solmerenParam))
            {
                SOLMEREN = solmerenParam;
            }
            // There is one slot per member, filled in member order by num.
            Parts_[] part = new Parts_[stackedWallMemberIds.Count()];

            ElementJson el = null;
            ElementJson el2 = null;

            int num = 0;
            foreach (ElementId stackedWallId in stackedWallMemberIds)
            {
                Element memberWall = doc.GetElement(stackedWallId);

                // For each member, a "#<member id>#" marker in the estimate string gets its '*'
                // prefix unless "*#<member id>" already appears.
                if (!SOLMEREN.Contains("*#" + stackedWallId.ToString() + ""))
                {
                    SOLMEREN = SOLMEREN.Replace("#" + stackedWallId.ToString() + "#", "*#" + stackedWallId.ToString() + "#");
                }

                IList<CompoundStructureLayer> CSL;
                // SetSOLMERENMain.IsMultiLayers decides the branch and hands out the member's
                // layers in CSL.
                if (SetSOLMERENMain.IsMultiLayers(doc, memberWall, out CSL))
                {
                    Parts_ p = new Parts_();


                    // n = num + 1 makes the first member's layer ids start with "1" and the
                    // second's with "2", e.g. "100" and "200". The data is read back from el.
                    GetJsonMulty(memberWall, CSL, cData, out el, num + 1, SOLMEREN);
                    p.Attributes = el.Attributes;
                    p.ID = el.ID;
                    p.Material = el.Material;
                    p.Name = el.Name;
                    p.Type = el.Type;
                    // The member's layer parts become this part's sub-parts, which gives the JSON
                    // a wall → member → layer nesting.
                    p.Parts = el.Parts;
                    part[num] = p;
                    num++;

                }
                else
                {
                    string ST = Class1.CollectParametersForSOLMEREN(cData, memberWall, false, string.Empty, Class1.Action.set);       // строка параметров сборки
                    // A "-1" result from the collector aborts the whole wall with null, and
                    // members already built are discarded.
                    if (ST == "-1")
                    {
                        return null;
                    }
                    Json js = new Json();
                    // A fresh Json instance is used, and the estimate string is read from the
                    // stacked wall (elem), not from the member.
                    js.GetJson(memberWall, Class1.GetDictionaryParameters(ST), out el2, Class1.GetStringParameterSOLMEREN(elem));
                    Parts_ p = new Parts_();
                    p.Attributes = el2.Attributes;
                    p.ID = el2.ID;
                    p.Material = el2.Material;
                    p.Name = el2.Name;
                    p.Type = el2.Type;
                    part[num] = p;
                    num++;
                }

            }


            ej.EstimateProperties = SOLMEREN;// строка параметров; 

            StringBuilder sB = new StringBuilder();
            // Collects the second member's attribute names and values, one per indented line. A
            // missing second member, or one without attributes, yields no lines.
            foreach (var p in part.ElementAtOrDefault(1)?.Attributes ?? new Attribut[0])
            {
                sB.Append("\n");
                sB.Append("    " + p.Name + " " + p.Value);
            }

            ej.Parts = part;
            ej.Type = elem.Category.Name + "  ID=" + elem.Id;
            JavaScriptSerializer ser = new JavaScriptSerializer();
            return ser.Serialize(ej);
        }


        /// <summary>
        /// Builds part "1" for a landing. Its attributes come from the landing's own collected
        /// parameters, with "Объем" multiplied by countLanding. It then adds sub-part "1.1" for the
        /// monolithic material and, depending on the type settings, sub-part "1.2" for the tread.
        /// </summary>
        private Parts_ GetPartsLandingForStairs(ExternalCommandData cData, StairsLanding landingElement, StairsRun runElement, int countLanding)
        {

            ElementId stairsTypeId = null;
            Parts_ partLanding = new Parts_();
            Document doc = landingElement.Document;
            Element landingType = doc.GetElement(landingElement.GetTypeId());
            string materialNameLanding = string.Empty;
            string initSOLMERENLanding = Class1.CollectParametersForSOLMEREN(cData, landingElement, false, string.Empty, Class1.Action.set);
            partLanding.Name = "Площадка " + landingElement.Name;
            partLanding.ID = "1";
            partLanding.Type = landingElement.Category.Name;
            string materialIdLanding = string.Empty;
            ICollection<ElementId> materialIds = landingElement.GetMaterialIds(false);
            if (materialIds.Count > 0)
            {
                materialIdLanding = materialIds.First().ToString();
            }
            else
            {
                materialIdLanding = "-1";
            }
            // materialNameLanding is still empty here, so the landing part carries only the first
            // material id or "-1".
            partLanding.Material = new MaterialEl() { Name = materialNameLanding, ID = materialIdLanding };

            Dictionary<string, string> baz_data_dict_param_landing = Class1.GetDictionaryParameters(initSOLMERENLanding);
            int countParamLanding = baz_data_dict_param_landing.Count();

            partLanding.Attributes = new Attribut[countParamLanding];
            for (int c = 0; c < countParamLanding; c++)
            {
                string valID = baz_data_dict_param_landing.ElementAt(c).Value;
                string key = baz_data_dict_param_landing.ElementAt(c).Key;
                string value = string.Empty;
                if (key == "Объем")
                {
                    value = (Convert.ToDouble(Class1.Only_Digital(valID)) * countLanding).ToString();
                }
                else
                {
                    value = valID;
                }

                // The same '.'-to-',' rule as in GetJson, applied after scaling so the product is
                // converted too.
                if (!Class1.isParameterException(key.ToLower()))
                {
                    value = value.Replace(".", ",");
                }

                partLanding.Attributes[c] = new Attribut() { Name = key, Value = value, Unit = Class1.GetUnit(key) };
            }


            List<Parts_> compositeLanding = new List<Parts_>();
            string materialName = string.Empty;
            // The structural material name is used only when the type's
            // STAIRS_STRUCT_MATERIAL_PARAM holds a real id rather than -1.
            if (landingType.get_Parameter(BuiltInParameter.STAIRS_STRUCT_MATERIAL_PARAM).AsElementId().IntegerValue != -1)
            {
                materialName = landingType.get_Parameter(BuiltInParameter.STAIRS_STRUCT_MATERIAL_PARAM).AsValueString();
            }


            Parts_ partLanding1 = new Parts_();

            partLanding1.Name = "Монолитный материал";
            partLanding1.Material = new MaterialEl() { Name = materialName, ID = materialIdLanding };
            partLanding1.ID = "1.1";
            partLanding1.Type = "Монолитный материал";

            // The "1.1" block of Class1.GetParametersStairsLanding supplies the monolithic
            // sub-part's attributes.
            Dictionary<string, string> invalParamLanding1 = Class1.GetDictionaryParameters(Class1.GetParametersStairsLanding(landingElement, "1.1", out stairsTypeId));
            int count11 = invalParamLanding1.Count();

            partLanding1.Attributes = new Attribut[count11];
            for (int n = 0; n < count11; n++)
            {
                string valID = invalParamLanding1.ElementAt(n).Value;
                string key = invalParamLanding1.ElementAt(n).Key;
                partLanding1.Attributes[n] = new Attribut() { Name = key, Value = valID, Unit = Class1.GetUnit(key) };
            }
            compositeLanding.Add(partLanding1);



            // The tread sub-part is built only when the landing's type is a StairsLandingType.
            StairsLandingType stairsType = doc.GetElement(landingElement.GetTypeId()) as StairsLandingType;
            if (stairsType != null)
            {
                Parameter TreadExistsParameter = stairsType.get_Parameter(BuiltInParameter.STAIRS_LANDING_TREAD_GEOM_PARAM);
                Parameter structureParameter = stairsType.get_Parameter(BuiltInParameter.STAIRS_RUN_ZERO_RISER_HGT_PARAM);
                StairsRunType type1 = doc.GetElement(runElement.GetTypeId()) as StairsRunType;
                Parameter structureRunParameter = type1.get_Parameter(BuiltInParameter.STAIRS_RUN_ZERO_RISER_HGT_PARAM);
                // When the landing type's STAIRS_LANDING_TREAD_GEOM_PARAM equals 1, the tread is
                // taken from the run. This requires the run type's STAIRS_RUN_ZERO_RISER_HGT_PARAM
                // to read 1, and the run's "2.3" block and tread material are then used.
                if (TreadExistsParameter != null && TreadExistsParameter.AsInteger() == 1)
                {

                    if (structureRunParameter != null && structureRunParameter.AsInteger() == 1)
                    {
                        Parts_ partLanding2 = new Parts_();
                        Parameter materialProseduParameter = type1.get_Parameter(BuiltInParameter.STAIRS_TREAD_STRUCT_MATERIAL_PARAM);
                        string materialNameProsedu = string.Empty;
                        if (materialProseduParameter.AsElementId().IntegerValue != -1)
                        {
                            materialNameProsedu = materialProseduParameter.AsValueString();

                        }


                        Dictionary<string, string> invalParamLanding2 = Class1.GetDictionaryParameters(Class1.GetParametersStairsRun(runElement, "2.3", out stairsTypeId));
                        int count12 = invalParamLanding2.Count();

                        partLanding2.Attributes = new Attribut[count12];

                        for (int n = 0; n < count12; n++)
                        {
                            string valID = invalParamLanding2.ElementAt(n).Value;
                            string key = invalParamLanding2.ElementAt(n).Key;
                            partLanding2.Attributes[n] = new Attribut() { Name = key, Value = valID, Unit = Class1.GetUnit(key) };
                        }

                        partLanding2.Name = "Проступь";
                        // Both tread variants reuse the landing's first material id, with the
                        // tread material's name when one is set.
                        partLanding2.Material = new MaterialEl() { Name = materialNameProsedu, ID = materialIdLanding };
                        partLanding2.ID = "1.2";
                        partLanding2.Type = "Проступь";
                        compositeLanding.Add(partLanding2);
                    }
                }
                else
                {
                    // Otherwise the landing type decides on its own: its
                    // STAIRS_RUN_ZERO_RISER_HGT_PARAM must read 1, and the landing's "1.2" block
                    // and tread material are used.
                    if (structureParameter != null && structureParameter.AsInteger() == 1)
                    {
                        string materialNameProsedu = string.Empty;
                        Parameter materialProseduParameter = landingType.get_Parameter(BuiltInParameter.STAIRS_TREAD_STRUCT_MATERIAL_PARAM);
                        if (materialProseduParameter.AsElementId().IntegerValue != -1)
                        {
                            materialNameProsedu = materialProseduParameter.AsValueString();
                        }

                        Parameter IsTreadPresentParameter = landingType.get_Parameter(BuiltInParameter.STAIRS_LANDING_TREAD_PRESENT_PARAM);
                        string IsTreadPresent = IsTreadPresentParameter.AsValueString();


                        Parts_ partLanding2 = new Parts_();
                        partLanding2.Name = "Проступь";
                        partLanding2.Material = new MaterialEl() { Name = materialNameProsedu, ID = materialIdLanding };
                        partLanding2.ID = "1.2";
                        partLanding2.Type = "Проступь";



                        Dictionary<string, string> invalParamLanding2 = Class1.GetDictionaryParameters(Class1.GetParametersStairsLanding(landingElement, "1.2", out stairsTypeId));
                        int count12 = invalParamLanding2.Count();

                        partLanding2.Attributes = new Attribut[count12];

                        for (int n = 0; n < count12; n++)
                        {
                            string valID = invalParamLanding2.ElementAt(n).Value;
                            string key = invalParamLanding2.ElementAt(n).Key;
                            partLanding2.Attributes[n] = new Attribut() { Name = key, Value = valID, Unit = Class1.GetUnit(key) };
                        }
                        compositeLanding.Add(partLanding2);
                    }
                }
            }
            // Sub-parts keep the order in which they were added, so "1.1" always comes first.
            partLanding.Parts = compositeLanding.ToArray();
            return partLanding;
        }






        /// <summary>
        /// Builds part "2" for a run from the run's collected parameters. It then adds sub-parts in
        /// the order "2.1" (monolithic material), "2.2" (Подступенок) and "2.3" (Проступь), each
        /// only when its type parameter indicates the piece exists. Attribute values are copied as
        /// collected, without comma conversion.
        /// </summary>
        private Parts_ GetPartsRunForStairs(ExternalCommandData cData, StairsRun runElement, Element elem, int countRun)
        {
            ElementId stairsTypeId = null;
            Parts_ partRun = new Parts_();
            Document doc = elem.Document;
            Element runType = doc.GetElement(runElement.GetTypeId());
            string initSOLMEREN = Class1.CollectParametersForSOLMEREN(cData, runElement, false, string.Empty, Class1.Action.set);
            partRun.Name = "Марш " + runElement.Name;
            partRun.ID = "2";
            partRun.Type = runElement.Category.Name;


            string materialIdRun = string.Empty;
            ICollection<ElementId> materialIds = runElement.GetMaterialIds(false);
            if (materialIds.Count > 0)
            {
                materialIdRun = materialIds.First().ToString();
            }
            else
            {
                materialIdRun = "-1";
            }

            // The run part carries the run's first material id, or "-1", with an empty name.
            partRun.Material = new MaterialEl() { Name = string.Empty, ID = materialIdRun };

            Dictionary<string, string> baze_data_dict_param_run = Class1.GetDictionaryParameters(initSOLMEREN);
            int countParamRun = baze_data_dict_param_run.Count();
            partRun.Attributes = new Attribut[countParamRun];
            for (int c = 0; c < countParamRun; c++)
            {
                string key = baze_data_dict_param_run.ElementAt(c).Key;
                string valID = baze_data_dict_param_run.ElementAt(c).Value;
                partRun.Attributes[c] = new Attribut() { Name = key, Value = valID, Unit = Class1.GetUnit(key) };
            }


            List<Parts_> pRun = new List<Parts_>();
            Parameter structureParameter = runType.get_Parameter(BuiltInParameter.STAIRS_RUN_STRUCTURAL_USAGE_PARAM);
            string materialNameMain = string.Empty;


            // A structural material id of -1 means no monolithic sub-part; otherwise the
            // parameter's value string names the material.
            if (structureParameter.AsElementId().IntegerValue != -1)
            {
                materialNameMain = structureParameter.AsValueString();
                Parameter stairsStructThickness = runType.get_Parameter(BuiltInParameter.STAIRS_RUN_STRUCT_THICKNESS);
                string structThicknessMain = string.Empty;
                if (stairsStructThickness != null)
                {
                    structThicknessMain = stairsStructThickness.AsValueString();
                }

                Parts_ partRun1 = new Parts_();

                partRun1.Name = "Монолитный материал";

                partRun1.Material = new MaterialEl() { Name = materialNameMain, ID = materialIdRun };
                partRun1.ID = "2.1";
                partRun1.Type = "Монолитный материал";

                Dictionary<string, string> invalParamRun1 = Class1.GetDictionaryParameters(Class1.GetParametersStairsRun(runElement, "2.1", out stairsTypeId));
                int count21 = invalParamRun1.Count();
                partRun1.Attributes = new Attribut[count21];
                for (int n = 0; n < count21; n++)
                {
                    string valID = invalParamRun1.ElementAt(n).Value;
                    string key = invalParamRun1.ElementAt(n).Key;
                    partRun1.Attributes[n] = new Attribut() { Name = key, Value = valID, Unit = Class1.GetUnit(key) };
                }
                pRun.Add(partRun1);
            }

            bool isTreadPresent;
            // The tread-depth flag is read through the getter that matches PropSOLMEREN.is21, and
            // the "2.2" part is added when it reads anything but "0".
            if (PropSOLMEREN.is21)
            {
                isTreadPresent = Class1.GetValueFromBuiltinParameter(runType, BuiltInParameter.STAIRS_RUN_ZERO_TREAD_DEP_PARAM) != "0";
            }
            else
            {
                isTreadPresent = Class1.GetValueFromBuiltinParameter18(runType, BuiltInParameter.STAIRS_RUN_ZERO_TREAD_DEP_PARAM) != "0";
            }


            if (isTreadPresent)
            {
                Parameter stepThickness = runType.get_Parameter(BuiltInParameter.STAIRS_RUN_TREAD_DEPTH);
                string stepThicknessv = string.Empty;
                if (stepThickness.AsElementId().IntegerValue != -1)
                {
                    stepThicknessv = stepThickness.AsValueString();
                }

                Dictionary<string, string> invalParamRun2 = Class1.GetDictionaryParameters(Class1.GetParametersStairsRun(runElement, "2.2", out stairsTypeId));
                int count22 = invalParamRun2.Count();


                Parts_ partRun2 = new Parts_();
                partRun2.Attributes = new Attribut[count22];
                for (int n = 0; n < count22; n++)
                {
                    string valID = invalParamRun2.ElementAt(n).Value;
                    string key = invalParamRun2.ElementAt(n).Key;
                    partRun2.Attributes[n] = new Attribut() { Name = key, Value = valID, Unit = Class1.GetUnit(key) };
                }

                partRun2.Name = "Подступенок";
                // The material name here is the value string of STAIRS_RUN_TREAD_DEPTH, kept only
                // when AsElementId does not return -1.
                partRun2.Material = new MaterialEl() { Name = stepThicknessv, ID = materialIdRun };
                partRun2.ID = "2.2";
                partRun2.Type = "Подступенок";

                pRun.Add(partRun2);
            }

            // The "2.3" part depends on STAIRS_RUN_ZERO_RISER_HGT_PARAM, read with
            // Class1.GetValueFromBuiltinParameter whatever the value of PropSOLMEREN.is21.
            if (Class1.GetValueFromBuiltinParameter(runType, BuiltInParameter.STAIRS_RUN_ZERO_RISER_HGT_PARAM) != "0")
            {
                Parameter riserThickness = runType.get_Parameter(BuiltInParameter.STAIRS_TREAD_STRUCT_MATERIAL_PARAM);
                string riserThicknessv = string.Empty;
                if (riserThickness.AsElementId().IntegerValue != -1)
                {
                    riserThicknessv = riserThickness.AsValueString();
                }

                Dictionary<string, string> invalParamRun3 = Class1.GetDictionaryParameters(Class1.GetParametersStairsRun(runElement, "2.3", out stairsTypeId));
                int count23 = invalParamRun3.Count();
                Parts_ partRun3 = new Parts_();
                partRun3.Attributes = new Attribut[count23];
                for (int n = 0; n < count23; n++)
                {
                    string valID = invalParamRun3.ElementAt(n).Value;
                    string key = invalParamRun3.ElementAt(n).Key;
                    partRun3.Attributes[n] = new Attribut() { Name = key, Value = valID, Unit = Class1.GetUnit(key) };
                }
                partRun3.Name = "Проступь";
                // The material name is the value string of the run type's
                // STAIRS_TREAD_STRUCT_MATERIAL_PARAM, or empty when that id is -1.
                partRun3.Material = new MaterialEl() { Name = riserThicknessv, ID = materialIdRun };
                partRun3.ID = "2.3";
                partRun3.Type = "Проступь";



                pRun.Add(partRun3);
            }

            // Sub-parts keep the order in which they were added, and an absent piece leaves no
            // gap, so "2.3" can sit at index 0.
            partRun.Parts = pRun.ToArray();
            return partRun;
        }

        /// <summary>
        /// Returns Class1.Show_Name_Family_Full for the element, followed by the room name and
        /// number when the runtime type is exactly Room.
        /// </summary>
        private string GetName(Element elem)
        {
            if (elem.GetType() == typeof(Autodesk.Revit.DB.Architecture.Room))
            {
                Autodesk.Revit.DB.Architecture.Room room = elem as Autodesk.Revit.DB.Architecture.Room;
                return Class1.Show_Name_Family_Full(elem) + " " + room.Name + " " + room.Number;
            }
            else
            {
                return Class1.Show_Name_Family_Full(elem);
            }

        }


    }
}
