/*
 * Fills calculation templates with Revit element data. A template holds markers of the form
 * RVT_<name>. Each method takes a block of name=value lines for the element, splits it at '\n' and
 * at the first '=', and puts each value in place of its marker. The wall and assembly methods can
 * first choose a compound-structure layer from an id written between two '#' marks. The stairs
 * path builds its lines per stairs part and hands them to ReplaceStringSOLMERENParameters. The
 * result is the filled template, or an empty string with a message in Err.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System.Windows.Forms;
using elemType = System.UInt16;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.Attributes;
using System.Collections.Generic;
using Autodesk.Revit.DB.ExtensibleStorage;
using Microsoft.Win32;
namespace SOLMEREN
{
    /// <summary>
    /// Класс работы с параметрами
    /// </summary>
    class ParametersFromRevit
    {
        /// <summary>
        /// Метод получения параметров для сборок с одним материалом
        /// </summary>
        public static string Get_Value_Parameter_From_Revit_Sborka_Multi(ExternalCommandData cData, Element elm, string sub_str, out String Err, out ElementId materialID,string infParam)
        {
            // Read up front only so it can go into the error text when markers are still
            // unresolved after the last line.
            string paramValue = Class1.GetStringParameterSOLMEREN(elm);
            IList<CompoundStructureLayer> layers;
            // The layers list filled here is searched below by LayerId.
            SetSOLMERENMain.IsMultiLayers(elm.Document, elm, out layers);
            string StrWidth = "";
            string strlayerID = "";

            int IDInt = 0;
            string ErrLayers = "";
            materialID = new ElementId(-1);

            CompoundStructureLayer layer;
            string sub_str_work = sub_str;
            // A layer is chosen only when the template carries a tag such as "#3#": the text
            // between the first two '#' marks is parsed as the layer id.
            int pos = sub_str.IndexOf("#");
            if (pos != -1)
            {
                strlayerID = sub_str.Substring(pos + 1); 
                int loc_pos = strlayerID.IndexOf("#");
                strlayerID = strlayerID.Remove(loc_pos);
                IDInt = Convert.ToInt32(strlayerID);
                // Takes the first layer whose LayerId equals the parsed id.
                layer = layers.Where(x => x.LayerId.Equals(IDInt)).First();
                materialID = layer.MaterialId;
                // Revit stores lengths in feet, and 304.8 turns them into millimetres. For
                // example, a 0.5 ft layer gives "152.4". The number is formatted with the current
                // culture.
                StrWidth = (layer.Width * 304.8).ToString();
            }
            //для сборок из нескольких материалов
            string str = ExportAlias.GetParameterJustMulty(elm, StrWidth, infParam);
            char ch = '\n';
            string[] StrIdent = str.Split(ch);
            int intCount = StrIdent.Count();
            string StrParameter = string.Empty;
            string StrValue = string.Empty;
            //сканирует входную строку на предмет наличия необходимых параметров. если параметры не найдены то их значения уходят в результат ***
            for (int i = 0; i < intCount; i++)
            {
                if (!string.IsNullOrEmpty(StrIdent[i]))
                {
                    string strToScan = StrIdent[i];
                    // A template without any "RVT_" marker leaves the loop at the first non-empty
                    // line and is returned unchanged, with an empty Err.
                    if (!sub_str_work.Contains("RVT_"))
                    {
                        break;
                    }

                    int position = strToScan.IndexOf("=");
                    if (position != -1)
                    {
                        // Only the first '=' splits the line, so a value may itself contain '='.
                        StrParameter = strToScan.Remove(position);
                        StrValue = strToScan.Remove(0, position + 1);
                        // Values of the "код изделия" parameter keep their dots. Every other value
                        // has '.' turned into ',', so "1.25" becomes "1,25".
                        if (StrParameter.ToLower() != "код изделия")
                            StrValue = StrValue.Replace(".", ",");
                        StrValue = StrValue.Replace("***", "=");

                        // Lines whose name the original template never mentions are skipped. On
                        // the last line the loop ends instead, so the final unresolved-marker
                        // check below is not reached for that line.
                        if (i < intCount - 1
                            && !sub_str.Contains("RVT_" + StrParameter))
                            continue;

                        if (i == intCount - 1 && !sub_str.Contains("RVT_" + StrParameter))
                            break;

                        // A referenced parameter with an empty value stops the whole method and
                        // returns the family name and element id in Err.
                        if (string.IsNullOrEmpty(StrValue))
                        {
                            Err = "\r\n" + Class1.Show_Name_Family_Full(elm) + " ID=" + elm.Id + " отсутствует параметр " + StrParameter;
                            return string.Empty;
                        }

                        string strParamsProperty = string.Empty;
                        int startIndex = 0;
                        string paramProperty = string.Empty;
                        if (sub_str_work.Contains("RVT_" + StrParameter))
                        {
                            // Handles markers with a bracketed property such as "RVT_Длина.[K]'".
                            // The loop runs while any such marker is still in the working string.
                            while (sub_str_work.Contains("RVT_" + StrParameter + ".["))
                            {
                                if ((startIndex = sub_str_work.IndexOf("RVT_" + StrParameter + ".[", startIndex)) > 0)
                                {
                                    // Index lands on the '.' after the name. The substring runs
                                    // from the next character up to the closing quote. For
                                    // "RVT_Длина.[K]'" this gives "[K]".
                                    int Index = startIndex + ("RVT_" + StrParameter + ".").Length - 1;
                                    int endIndex = sub_str_work.IndexOf("'", Index);
                                    strParamsProperty = sub_str_work.Substring(Index + 1, endIndex - Index - 1);
                                }
                                // A purely numeric bracket content is left as it is; anything else
                                // is looked up.
                                if (!Class1.Has_Only_Digital(strParamsProperty))
                                {
                                    string strWork = sub_str_work;
                                    int indxParamProp = strWork.IndexOf('[');
                                    int indxdParamPropEnd = strWork.IndexOf(']');
                                    if (indxParamProp > -1)
                                    {
                                        // Strips the brackets, so "[K]" becomes "K". The lookup
                                        // then searches the same name=value lines for it.
                                        strParamsProperty = strParamsProperty.Substring(1, strParamsProperty.Length - 2);
                                        Class1.ReplaceCoeffInEstimatePropertyDouble(StrIdent, strParamsProperty, out paramProperty);
                                        string sub = string.Empty;
                                        // The cut point is the first '[' in the whole working
                                        // string. With an empty or non-numeric result, one more
                                        // character before '[' is dropped, which removes the '.'.
                                        // A numeric result keeps the '.', so "Длина.[K]" becomes
                                        // "Длина.5" when K gives "5".
                                        if (paramProperty == string.Empty)
                                        {
                                            sub = strWork.Substring(0, indxParamProp - 1);
                                        }
                                        else if (Class1.Has_Only_Digital(paramProperty))
                                        {
                                            sub = strWork.Substring(0, indxParamProp);
                                        }
                                        else
                                        {
                                            sub = strWork.Substring(0, indxParamProp - 1);
                                        }
                                        // Everything after the first ']' is kept, and the bracket
                                        // text is replaced by the looked-up property.
                                        string subEnd = strWork.Substring(indxdParamPropEnd + 1, sub_str_work.Length - indxdParamPropEnd - 1);
                                        strWork = sub + paramProperty + subEnd;
                                        sub_str_work = strWork;
                                    }
                                }
                                // Moves the search start past the current match before the loop
                                // condition is tested again.
                                startIndex += 3;
                            }
                            // The name followed by a quote, an asterisk or a dot is replaced
                            // first. A last plain replacement then catches every other occurrence.
                            // Values are trimmed before insertion.
                            sub_str_work = sub_str_work.Replace("RVT_" + StrParameter + "'", StrValue.Trim() + "'");
                            sub_str_work = sub_str_work.Replace("RVT_" + StrParameter + "*", StrValue.Trim() + "*");
                            sub_str_work = sub_str_work.Replace("RVT_" + StrParameter + ".", StrValue.Trim() + ".");
                            sub_str_work = sub_str_work.Replace("RVT_" + StrParameter, StrValue.Trim());
                        }
                        // After the last line, any remaining "RVT" means the template references a
                        // parameter the element does not supply, so the result is rejected.
                        if (i == (intCount - 1) && (sub_str_work.Contains("RVT")))
                        {
                            Err = "\r\n" + Class1.Show_Name_Family_Full(elm)
                                  + " ID= " + elm.Id + "  " + paramValue;
                            return string.Empty;
                        }
                    }
                }
            }
            // ErrLayers is never filled, so a successful fill always returns an empty Err.
            Err = ErrLayers;
            return sub_str_work;
        }


        /// <summary>
        /// Метод получения параметров для сборок Revit из нескольких материалов (Навесная стена для витражей)
        /// </summary>
        public static string Get_Value_Parameter_From_Revit_StackedWall(ExternalCommandData cData, Element elm, string sub_str, string stParam, out String Err, out ElementId materialID)
        {
            IList<CompoundStructureLayer> layers;
            SetSOLMERENMain.IsMultiLayers(elm.Document, elm, out layers);
            string StrWidth = "";
            string strlayerID = "";
            int IDInt = 0;
            string ErrLayers = "";
            materialID = new ElementId(-1);

            CompoundStructureLayer layer;
            string sub_str_work = sub_str;
            int pos = sub_str.IndexOf("#");
            if (pos != -1)
            {
                
                strlayerID = sub_str.Substring(pos + 1);
                int loc_pos = strlayerID.IndexOf("#");
                strlayerID = strlayerID.Remove(loc_pos);
                IDInt = Convert.ToInt32(strlayerID);
                layer = layers.Where(x => x.LayerId.Equals(IDInt)).First();
                materialID = layer.MaterialId;
                StrWidth = (layer.Width * 304.8).ToString();
            }
            //для сборок из нескольких материалов
            string str = Class1.CollectParametersForSOLMEREN_multy(cData, elm, layers.First(), StrWidth, stParam, Class1.Action.export).Replace("*", "");
            char ch = '\n';
            string[] StrIdent = str.Split(ch);
            string[] StrParameter = new string[StrIdent.Count()];
            string[] StrValue = new string[StrIdent.Count()];
            //сканирует входную строку на предмет наличия необходимых параметров. если параметры не найдены то их значения уходят в результат ***
            int intCount = StrIdent.Count();
            // The index is 1-based here, so i - 1 addresses the arrays. The arrays are sized to
            // the number of split lines.
            for (int i = 1; i <= intCount; i++)
            {
                int position = StrIdent[i - 1].IndexOf("=");
                if (position != -1)
                {
                    StrParameter[i - 1] = StrIdent[i - 1].Remove(position);
                    if (i < intCount
                        && !sub_str.Contains("RVT_" + StrParameter[i - 1]))
                        continue;

                    if (i == intCount && !sub_str.Contains("RVT_" + StrParameter[i - 1]))
                        break;
                    // The value is extracted only after the name is known to be referenced in the
                    // template.
                    StrValue[i - 1] = StrIdent[i - 1].Remove(0, position + 1);
                    if (StrParameter[i - 1].ToLower() != "код изделия")
                        StrValue[i - 1] = StrValue[i - 1].Replace(".", ",");
                    StrValue[i - 1] = StrValue[i - 1].Replace("***", "=");

                    if (!string.IsNullOrEmpty(StrValue[i - 1]))
                    {
                        sub_str_work = sub_str_work.Replace("RVT_" + StrParameter[i - 1] + "'", StrValue[i - 1].Trim() + "'");
                        sub_str_work = sub_str_work.Replace("RVT_" + StrParameter[i - 1] + "*", StrValue[i - 1].Trim() + "*");
                        sub_str_work = sub_str_work.Replace("RVT_" + StrParameter[i - 1] + ".", StrValue[i - 1].Trim() + ".");
                        sub_str_work = sub_str_work.Replace("RVT_" + StrParameter[i - 1], StrValue[i - 1].Trim());
                    }
                    else
                    {
                        Err = "\r\n" + Class1.Show_Name_Family_Full(elm) + " ID=" + elm.Id + " отсутствует параметр " + StrParameter[i - 1];
                        return string.Empty;
                    }

                    // After each substitution, everything from the first '#' on is cut off, so the
                    // layer tag never reaches the result.
                    pos = sub_str_work.IndexOf("#");
                    if (pos != -1)
                        sub_str_work = sub_str_work.Remove(pos);
                    // The error quotes the original template rather than the partly filled one.
                    if (i == StrIdent.Count() && (sub_str_work.Contains("RVT")))
                     {
                         Err = "\r\n" + Class1.Show_Name_Family_Full(elm)
                                + " ID= " + elm.Id + "  " + sub_str;
                         return string.Empty;
                     }
                    /* итоговая строка является готовым к записи результатом работы и возвращается в калькуляцию */
                    if (!sub_str_work.Contains("RVT"))
                        break;
                }
            }
            Err = ErrLayers;
            return sub_str_work;
        }

        /// <summary>
        /// Метод получения параметров для Сборка
        /// </summary>
        public static string Get_Value_Parameter_From_Revit_Sborka_Elem(ExternalCommandData cData, Element elm, string sub_str, string[] paramLines, out String Err)
        {
            string idPaint = string.Empty;
            Err = string.Empty;
            // A '!' marks a paint reference. partsM points at the '#' of "*#", and idPaint is the
            // text from there to the last '#'. For "'*#7!42#" that is "7!42".
            if (sub_str.Contains('!'))
            {
                var partsM = sub_str.IndexOf("*#") + 1;
                var lastHesh = sub_str.LastIndexOf('#');
                if (partsM != -1 && lastHesh != -1)
                {
                    idPaint = sub_str.Substring(partsM + 1, lastHesh - partsM - 1);
                }

                if (idPaint.Contains('!'))
                {
                    // The paint path handles the template fully and returns its own result and
                    // Err.
                    return Get_Value_Parameter_From_Revit_Paint(elm, sub_str, idPaint, out Err);
                }
            }
            /* замена строк на значение параметров и их возврат в основную функцию */
            string StrParameter = string.Empty, StrValue = string.Empty;
            int Count;
            Count = paramLines.Count();

            for (int i = 0; i < Count; i++)
            {
                string item = paramLines[i];
                // Blank or whitespace-only lines are skipped before any parsing.
                if (string.IsNullOrEmpty(paramLines[i]) || string.IsNullOrWhiteSpace(paramLines[i])) continue;

                int position = item.IndexOf("=");
                if (position != -1)
                {
                    StrParameter = item.Remove(position);
                    StrValue = item.Remove(0, position + 1);
                    if (StrParameter.ToLower() != "код изделия")
                        StrValue = StrValue.Replace(".", ",");
                    StrValue = StrValue.Replace("***", "=");
                    if (!string.IsNullOrEmpty(StrValue))
                    {
                        string strParamsProperty = string.Empty;
                        int startIndex = 0;
                        string paramProperty = string.Empty;
                        // The marker handling matches the multi-layer method, but it works
                        // directly on sub_str. Only the quote, asterisk and dot forms are
                        // replaced, with no bare replacement afterwards.
                        if (sub_str.Contains("RVT_" + StrParameter))
                        {
                            while (sub_str.Contains("RVT_" + StrParameter + ".["))
                            {
                                if ((startIndex = sub_str.IndexOf("RVT_" + StrParameter + ".[", startIndex)) > 0)
                                {
                                    int Index = startIndex + ("RVT_" + StrParameter + ".").Length - 1;
                                    int endIndex = sub_str.IndexOf("'", Index);
                                    strParamsProperty = sub_str.Substring(Index + 1, endIndex - Index - 1);
                                }
                                if (!Class1.Has_Only_Digital(strParamsProperty))
                                {
                                    string strWork = sub_str;
                                    int indxParamProp = strWork.IndexOf('[');
                                    int indxdParamPropEnd = strWork.IndexOf(']');
                                    if (indxParamProp > -1)
                                    {
                                        strParamsProperty = strParamsProperty.Substring(1, strParamsProperty.Length - 2);
                                        Class1.ReplaceCoeffInEstimatePropertyDouble(paramLines, strParamsProperty, out paramProperty);
                                        string sub = string.Empty;
                                        if (paramProperty == string.Empty)
                                        {
                                            sub = strWork.Substring(0, indxParamProp - 1);
                                        }
                                        else if (Class1.Has_Only_Digital(paramProperty))
                                        {
                                            sub = strWork.Substring(0, indxParamProp);
                                        }
                                        else
                                        {
                                            sub = strWork.Substring(0, indxParamProp - 1);
                                        }
                                        string subEnd = strWork.Substring(indxdParamPropEnd + 1, sub_str.Length - indxdParamPropEnd - 1);
                                        strWork = sub + paramProperty + subEnd;
                                        sub_str = strWork;
                                    }
                                }
                                startIndex += 3;
                            }
                            sub_str = sub_str.Replace("RVT_" + StrParameter + "'", StrValue.Trim() + "'");
                            sub_str = sub_str.Replace("RVT_" + StrParameter + "*", StrValue.Trim() + "*");
                            sub_str = sub_str.Replace("RVT_" + StrParameter + ".", StrValue.Trim() + ".");
                        }
                    }
                    // Only once the last line has been read is a leftover marker turned into an
                    // error.
                    if (i == Count - 1)
                    {
                        if (sub_str.Contains("RVT"))
                        {
                            // The offset 4 skips "RVT_", and the name runs up to the next quote.
                            // For "'RVT_Длина'" the message names "Длина".
                            string strRVT = sub_str.Substring(sub_str.IndexOf("RVT") + 4);
                            strRVT = strRVT.Substring(0, strRVT.IndexOf("'"));
                            Err = Err + "\nОтсутствует параметр: " + strRVT;
                            return string.Empty;
                        }
                    }
                    if (!sub_str.Contains("RVT"))
                        break;
                }
            }
            return sub_str;
        }

        /// <summary>
        /// Функция получения данных по лестницам
        /// </summary>
        public static string Get_Value_Parameter_From_Revit_Stairs(ExternalCommandData cData, Element elm, string subString, string idPartStairs, out String Err, out string MatId)
        {
            // The stairs part is turned into name=value lines first. Those lines are then
            // substituted into the template.
            string strParams = GetParametersStairs(cData, elm, idPartStairs, out Err, out MatId);
            return ReplaceStringSOLMERENParameters(subString, strParams, out Err);
        }

        public static string Get_Value_Parameter_From_Revit_Paint(Element elm, string subString, string id, out string Err)
        {
            try
            {
                Err = string.Empty;
                // The text after '!' is parsed as the element id of the paint. For "7!42" that id
                // is 42. An id without '!' leaves the template untouched.
                int indx = id.IndexOf('!');
                string areaBrutto = string.Empty;
                string areaNetto = string.Empty;
                if (indx != -1)
                {
                    //получение параметров краски из сборок
                    ElementId elmId = new ElementId(Convert.ToInt32(id.Substring(indx + 1)));

                    // The gross-area marker must be replaced before "RVT_Площадь", because the
                    // shorter marker is a prefix of it and would otherwise consume its first part.
                    if (subString.Contains("брутто"))
                    {
                        areaBrutto = Paint.GetAreaPaintBrutto(elm, elmId).ToString();
                        subString = subString.Replace( "RVT_Площадь брутто", areaBrutto);
                    }

                    areaNetto = Paint.GetAreaPaint(elm, elmId).ToString();
                    subString = subString.Replace("RVT_Площадь", areaNetto);
                }
                return subString;
            }
            catch (Exception)
            {
                Err = elm.Id + " Не получены необходимые параметры краски";
                return string.Empty;
            }
        }

        /// <summary>
        /// Функция очистки строки от шаблонов замены значения
        /// </summary>
        public static string ReplaceStringSOLMERENParameters(string sub_str, string inf, out String Err)
        {
            Err = string.Empty;
            string sub_str_work = sub_str;
            char ch = '\n';
            string[] StrIdent = inf.Split(ch);
            string[] StrParameter = new string[StrIdent.Count()];
            string[] StrValue = new string[StrIdent.Count()];
            int intCount = StrIdent.Count();
            // Same scan as the stacked-wall method, but values are inserted without trimming.
            for (int i = 1; i <= intCount; i++)
            {
                int position = StrIdent[i - 1].IndexOf("=");
                if (position != -1)
                {
                    StrParameter[i - 1] = StrIdent[i - 1].Substring(0, position);
                    if (i < intCount
                        && !sub_str_work.Contains("RVT_" + StrParameter[i - 1]))
                        continue;

                    if (i == intCount && !sub_str_work.Contains("RVT_" + StrParameter[i - 1]))
                        break;
                    StrValue[i - 1] = StrIdent[i - 1].Substring(position + 1);
                    if (StrParameter[i - 1].ToLower() != "код изделия")
                        StrValue[i - 1] = StrValue[i - 1].Replace(".", ",");
                    StrValue[i - 1] = StrValue[i - 1].Replace("***", "=");
                    if (!string.IsNullOrEmpty(StrValue[i - 1]))
                    {
                        sub_str_work = sub_str_work.Replace("RVT_" + StrParameter[i - 1] + "'", StrValue[i - 1] + "'");
                        sub_str_work = sub_str_work.Replace("RVT_" + StrParameter[i - 1] + "*", StrValue[i - 1] + "*");
                        sub_str_work = sub_str_work.Replace("RVT_" + StrParameter[i - 1] + ".", StrValue[i - 1] + ".");
                        sub_str_work = sub_str_work.Replace("RVT_" + StrParameter[i - 1], StrValue[i - 1]);

                        // Text from the first '#' on is dropped after every successful
                        // substitution.
                        int pos = sub_str_work.IndexOf("#");
                        if (pos != -1)
                            sub_str_work = sub_str_work.Substring(0, pos);
                        /* заключительные действия */
                        if (i == StrIdent.Count() - 1 && sub_str_work.Contains("RVT"))
                        {
                            // The missing name is taken from the original template: the text after
                            // "RVT_" up to the next quote.
                            string strRVT = sub_str.Substring(sub_str.IndexOf("RVT") + 4);
                            strRVT = strRVT.Substring(0, strRVT.IndexOf("'"));
                            Err = "\nОтсутствует параметр: " + strRVT;
                            return string.Empty;
                        }
                        if (!sub_str_work.Contains("RVT"))
                            break;
                    }
                }
            }
            return sub_str_work;
        }

        /// <summary>
        /// Метод получения строки с параметрами для лестниц
        /// </summary>
        public static string GetParametersStairs(ExternalCommandData cData, Element elm, string idPartStairs, out String Err, out string MatId)
        {
            ElementId materialId = null;
            MatId = string.Empty;
            Document doc = elm.Document;
            Stairs _stairs = elm as Stairs;
            Err = string.Empty;
            // Any element that is not a Stairs returns null with a message in Err.
            if (_stairs == null)
            {
                Err = "Элемент не принадлежит классу Stairs";
                return null;
            }
            string res = string.Empty;
            /* пользователь выбрал лестницу полностью */
            if (idPartStairs.Length > 3)
            {
                res = Class1.CollectParametersForSOLMEREN(cData, elm, false, "Высота", Class1.Action.export).Replace("*","");
            }
            /* пользователь выбрал конструкцию лестницы */
            else if (idPartStairs == "1")
            {
                // Only the first landing or run is used in the "1" and "2" branches.
                ICollection<ElementId> ids = _stairs.GetStairsLandings();
                if (ids.Count > 0)
                {
                    ElementId id = ids.First();
                    Element elm_part = doc.GetElement(id);
                    res = Class1.CollectParametersForSOLMEREN(cData, elm_part, false, "Высота", Class1.Action.export).Replace("*", "");
                }

            }
            /* пользователь выбрал часть выступов ступеней для забега лестницы */
            else if (idPartStairs == "2")
            {
                ICollection<ElementId> ids = _stairs.GetStairsRuns();
                if (ids.Count > 0)
                {
                    ElementId id = ids.First();
                    Element elm_part = doc.GetElement(id);
                    // This branch keeps the '*' characters in the collected lines; every other
                    // collecting branch strips them.
                    res = Class1.CollectParametersForSOLMEREN(cData, elm_part, false, "Высота", Class1.Action.export);
                }
            }
            /* пользователь выбрал часть конструкции лестницы */
            else if (idPartStairs.Contains("1."))
            {
                ICollection<ElementId> ids = _stairs.GetStairsLandings();
                if (ids.Count > 0)
                {
                    ElementId id = ids.First();
                    var landing = doc.GetElement(id) as StairsLanding;
                    // Only the part branches set materialId, through the Landing and Run helpers.
                    res = Class1.GetParametersStairsLanding(landing, idPartStairs, out materialId);
                }
            }

            /* пользователь выбрал часть конструкции лестницы */
            else if (idPartStairs.Contains("2."))
            {
                ICollection<ElementId> ids = _stairs.GetStairsRuns();
                if (ids.Count > 0)
                {
                    ElementId id = ids.First();
                    var run = doc.GetElement(id) as StairsRun;
                    res = Class1.GetParametersStairsRun(run, idPartStairs, out materialId);
                }
            }

            // The material name is looked up only when a part branch returned a real id, meaning
            // not null and not -1. Otherwise MatId stays empty.
            if (materialId != null && materialId.IntegerValue != -1)
            {
                MatId = doc.GetElement(materialId).Name;
            }

            return res;
        }
    }
}
