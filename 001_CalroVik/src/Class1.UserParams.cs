using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Analysis;
using System.Xml.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB.Plumbing;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SOLMEREN
{
    public partial class Class1
    {
        public enum Action
        {
            export, set, copy, arm
        }

        public static int GetNumberOpeningCeilingFloor(Element elem, out double areaOpening)
        {
            int count = 0;
            areaOpening = 0;
            try
            {
                Autodesk.Revit.DB.Options op_fine = new Options();
                var v = elem.get_Geometry(op_fine);
                foreach (GeometryObject gObj in v)
                {
                    Solid solid = gObj as Solid;
                    if (null != solid)
                    {
                        Face f0 = null;
                        double maxArea = 0;
                        double curentArea = 0;
                        foreach (Face f in solid.Faces)
                        {
                            curentArea = f.Area;
                            if (curentArea > maxArea)
                            {
                                maxArea = curentArea;
                                f0 = f;
                            }
                        }
                        if (f0 == null)
                        {
                            return -1;
                        }
                        EdgeArrayArray ed_ar = f0.EdgeLoops;

                        int countloop = ed_ar.Size;

                        List<Curve>[] curve = new List<Curve>[countloop];
                        XYZ[] loopPoints = new XYZ[countloop];
                        for (int loop = 0; loop < countloop; loop++)
                        {
                            EdgeArray edar = ed_ar[loop];
                            System.Collections.Generic.List<Curve> crs = new System.Collections.Generic.List<Curve>();
                            foreach(var o in edar)
                            {
                                Edge edge = o as Edge;
                                Curve c = edge.AsCurve();
                                crs.Add(c);
                            }
                            curve[loop] = crs;
                            loopPoints[loop] = edar.get_Item(0).AsCurve().GetEndPoint(1);
                        }
                        for (int otherloop = 0; otherloop < countloop; otherloop++)
                        {
                            for (int currentloop = 0; currentloop < countloop; currentloop++)
                            {
                                if (currentloop == otherloop)
                                    continue;
                                if (CurveLoopSOLMEREN.IsPointInsidePanel(curve[currentloop], loopPoints[otherloop], f0))
                                {
                                    List<Curve> itCrs = curve[otherloop];
                                    List<XYZ> itPoints = new List<XYZ>();
                                    foreach (Curve itCrvs in itCrs)
                                    {
                                        itPoints.AddRange(itCrvs.Tessellate());

                                    }
                                    AreaXYZ aXyz = new AreaXYZ();
                                    aXyz.GetAreaXYZ(itPoints);
                                    count++;
                                    areaOpening = areaOpening + aXyz.GetAreaXYZ(itPoints);
                                }
                            }
                        }
                        break;
                    }
                }
                return count;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public static string GetParameterForSplitFromFile(Document doc)
        {
            string mainPath = string.Empty;
            string str = string.Empty;
            mainPath = System.IO.Path.GetDirectoryName(
                System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase)
                .Substring(6).Replace(@"\", @"/") + @"/UserParams.txt";
            UserParamsStorage up = new UserParamsStorage(doc);
            string savingPath = up.Read();
            if (!String.IsNullOrEmpty(savingPath) && File.Exists(savingPath))
            {
                mainPath = savingPath;
            }
            if (File.Exists(mainPath))
            {
                using (StreamReader outputFile = new StreamReader(mainPath, System.Text.Encoding.UTF8))
                {
                    while (!outputFile.EndOfStream)
                    {
                        str = outputFile.ReadToEnd();
                    }
                }
            }
            else
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(mainPath, FileMode.Create))
                {
                    StreamWriter st = new StreamWriter(fs, System.Text.Encoding.UTF8);
                    st.WriteLine("\n");
                    st.Close();
                    fs.Close();
                    fs.Dispose();
                }
            }
            char m = '\n';
            string parameter = string.Empty;
            if (!String.IsNullOrEmpty(str))
                foreach (string value in str.Split(m))
                {
                    string s = value.Trim();
                    if (s.Contains("{делить}"))
                    {
                        return s.Replace("{делить}", "").Replace("{сумма}", "").Trim();
                    }
                }
            return parameter;
        }
        public static string[] GetListUresParams(Document doc)
        {
            string str = string.Empty;
            UserParamsStorage up = new UserParamsStorage(doc);
            string mainPath = up.Read();
            if (!File.Exists(mainPath))
            {
                mainPath = System.IO.Path.GetDirectoryName(
                System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase)
                .Substring(6).Replace(@"\", @"/") + @"/UserParams.txt"; 
            }
            if (File.Exists(mainPath))
            {
                using (StreamReader outputFile = new StreamReader(mainPath, System.Text.Encoding.UTF8))
                {
                    while (!outputFile.EndOfStream)
                    {
                        str = outputFile.ReadToEnd();
                    }
                }
            }
            else
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(mainPath, FileMode.Create))
                {
                    StreamWriter st = new StreamWriter(fs, System.Text.Encoding.UTF8);
                    st.WriteLine("\n");
                    st.Close();
                    fs.Close();
                    fs.Dispose();
                }
            }
            char m = '\n';
            if (!String.IsNullOrEmpty(str))
                return str.Split(m);
            return new string[0];
        }
        public static string GetUserParameterForExport(Element elem, string p, string sb_exist)
        {
            string s = string.Empty;
            try
            {
                string parameterName = p.Trim();
                if (parameterName.Contains("{делить}"))
                {
                    parameterName = parameterName.Replace("{делить}", "").Trim();
                }
                if (parameterName.Contains("{сумма}"))
                {
                    parameterName = parameterName.Replace("{сумма}", "").Trim();
                }
                if (sb_exist.Contains(parameterName + "="))
                {
                    return string.Empty;
                }
                else if (string.IsNullOrEmpty(p) || string.IsNullOrWhiteSpace(p))
                {
                    return string.Empty;
                }
                else
                {
                    if (Select_Parameter1(elem, parameterName.ToLower()) == null)
                    {
                        return string.Empty;
                    }
                    s = System.Environment.NewLine + parameterName + "=";
                    Parameter parameter = Select_Parameter(elem, parameterName.ToLower());
                    if (parameter == null)
                    {
                        return string.Empty;
                    }
                    string value = string.Empty;
                    if (parameter.StorageType == StorageType.Double)
                    {
                        double d = FootToMetresForUserParams(parameter, false);
                        if (d == -1)
                        {
                            value = parameter.AsValueString() != null ? parameter.AsValueString() : parameter.AsString();
                            value = GetFirstDigital(value);
                        }
                        else
                        {
                            value = Math.Round(d, 6).ToString();
                        }
                    }
                    else
                    {
                        value = parameter.AsValueString() != null ? parameter.AsValueString() : parameter.AsString();
                        value = value.Replace("=", "***");
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (value != "0")
                        {
                            int indexnn = value.IndexOf('\n');
                            if (indexnn != -1)
                            {
                                value = value.Remove(indexnn);
                            }
                            s = s + value;
                        }
                    }
                    return s;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        public static StringBuilder GetUserParameterFromFile(Element elem, string sb_exist, Action act)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                string valueStr = string.Empty;
                string str = string.Empty;
                UserParamsStorage up = new UserParamsStorage(elem.Document);
                string mainPath = up.Read();
                if (string.IsNullOrEmpty(mainPath))
                {
                    mainPath = System.IO.Path.GetDirectoryName(
                      System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase)
                      .Substring(6).Replace(@"\", @"/") + @"/UserParams.txt";
                }
                if (File.Exists(mainPath))
                {
                    using (StreamReader outputFile = new StreamReader(mainPath, System.Text.Encoding.UTF8))
                    {
                        while (!outputFile.EndOfStream)
                        {
                            str = outputFile.ReadToEnd();
                        }
                    }
                }
                else
                {
                    using (System.IO.FileStream fs = new System.IO.FileStream(mainPath, FileMode.Create))
                    {
                        StreamWriter st = new StreamWriter(fs, System.Text.Encoding.UTF8);
                        st.WriteLine("\n");
                        st.Close();
                        fs.Close();
                        fs.Dispose();
                    }
                }
                char m = '\n';
                if (!String.IsNullOrEmpty(str))
                    foreach (string value in str.Split(m))
                    {
                        string s = value.Trim();
                        if (s.ToLower().Contains("{делить}"))
                        {
                            s = s.Replace("{делить}", "").Trim();
                            s = s.Replace("{Делить}", "").Trim();
                        }
                        if (s.ToLower().Contains("{сумма}"))
                        {
                            s = s.Replace("{сумма}", "").Trim();
                            s = s.Replace("{Сумма}", "").Trim();
                        }
                         if (s.ToLower().Contains("{примечание}"))
                         {
                             s = s.Replace("{примечание}", "").Trim();
                             s = s.Replace("{Примечание}", "").Trim();
                         }
                        if (!sb_exist.Contains(s + "=") && !string.IsNullOrEmpty(s) && !string.IsNullOrWhiteSpace(s))
                        {
                            try
                            {
                                if (Select_Parameter1(elem, s.ToLower()) == null)
                                {
                                    continue;
                                }
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                            sb.Append(System.Environment.NewLine);
                            sb.Append(s);
                            sb.Append("=");
                            Parameter parameter = Select_Parameter(elem, s.ToLower());
                            if (parameter != null)
                            {
                                if (parameter.StorageType == StorageType.Double)
                                {
                                    double d = 0;
                                    try
                                    {
                                        d = FootToMetresForUserParams(parameter, false);
                                    }
                                    catch (Exception)
                                    { 
                                    }
                                    if (d == -1)
                                    {
                                        valueStr = parameter.AsValueString() != null ? parameter.AsValueString() : parameter.AsString();
                                        if (act == Action.export)
                                            valueStr = GetFirstDigital(valueStr);
                                    }
                                    else
                                    {
                                        valueStr = Math.Round(d, 6).ToString();
                                    }
                                    valueStr = Only_Digital(valueStr);
                                }
                                else
                                {
                                    valueStr = parameter.AsValueString() != null ? parameter.AsValueString() : parameter.AsString();
                                }
                                if (!string.IsNullOrEmpty(valueStr))
                                {
                                    if (valueStr != "0")
                                    {
                                        if (!isParameterException(s.ToLower()) && Has_Only_Digital(valueStr))
                                        {
                                            valueStr = valueStr.Replace(".", ",");
                                        }
                                        valueStr = valueStr.Replace(@"=", "***").Replace("\n", " ");
                                        sb.Append(valueStr);
                                    }
                                }
                            }
                        }
                    }
                return sb;
            }
            catch (Exception)
            {
                return sb;
            }
        }
        public static StringBuilder GetUserParameterRebarsFromFile(Document doc, GroupRebar groupRebar, string sb_exist, Action act)
        {
            string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            Element elem = doc.GetElement(groupRebar.firstId);
            StringBuilder sb = new StringBuilder();
            try
            {
                string str = string.Empty;
                 UserParamsStorage up = new UserParamsStorage(doc);
                string mainPath = up.Read();
                if (string.IsNullOrEmpty(mainPath))
                {
                    mainPath = System.IO.Path.GetDirectoryName(
                      System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase)
                      .Substring(6).Replace(@"\", @"/") + @"/UserParams.txt";
                }
                if (File.Exists(mainPath))
                {
                    using (StreamReader outputFile = new StreamReader(mainPath, System.Text.Encoding.UTF8))
                    {
                        while (!outputFile.EndOfStream)
                        {
                            str = outputFile.ReadToEnd();
                        }
                    }
                }
                else
                {
                    using (System.IO.FileStream fs = new System.IO.FileStream(mainPath, FileMode.Create))
                    {
                        StreamWriter st = new StreamWriter(fs, System.Text.Encoding.UTF8);
                        st.WriteLine("\n");
                        st.Close();
                        fs.Close();
                        fs.Dispose();
                    }
                }
                char m = '\n';
                if (!String.IsNullOrEmpty(str))
                    foreach (string value in str.Split(m))
                    {
                        string s = value.Trim();
                        if (s.Contains("{делить}"))
                        {
                            s = s.Replace("{делить}", "").Trim();
                        }
                        bool reverse_np = false;
                        if (s.ToLower().Contains("{сумма}"))
                        {
                            s = s.Replace("{сумма}", "").Trim();
                            s = s.Replace("{Сумма}", "").Trim();
                            reverse_np = true;
                        }
                        if (s.ToLower().Contains("{примечание}"))
                        {
                            s = s.Replace("{примечание}", "").Trim();
                        }
                        if (!sb_exist.Contains(s + "=") && !string.IsNullOrEmpty(s) && !string.IsNullOrWhiteSpace(s))
                        {
                            if (Select_Parameter1(elem, s.ToLower()) == null)
                            {
                                continue;
                            }
                            sb.Append(System.Environment.NewLine);
                            sb.Append(s);
                            sb.Append("=");
                            sb_exist = sb_exist + s + "=";
                            string valueStr = string.Empty;
                            string prevValue = string.Empty;
                            double valueNP = 0;
                            ElementId firstElementID = groupRebar.listId.First();
                            elem = doc.GetElement(firstElementID);
                            for (int i=0; i < groupRebar.listId.Count(); i++)
                            {
                                elem = doc.GetElement(groupRebar.listId.ElementAt(i));
                                Parameter parameter = Select_Parameter(elem, s.ToLower());
                                if (parameter == null)
                                {
                                    break;
                                }
                                if (parameter.StorageType == StorageType.Double)
                                {
                                    double d = 0;
                                    try
                                    {
                                        d = FootToMetresForUserParams(parameter, false);
                                    }
                                    catch (Exception)
                                    { 
                                    }
                                    if (d == 0 || d == -1)
                                    {
                                        valueStr = parameter.AsValueString() != null ? parameter.AsValueString() : parameter.AsString();
                                        if (reverse_np)
                                        {
                                            valueNP += Convert.ToDouble(Only_Digital(valueStr, decimalSeparator));
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (reverse_np)
                                        {
                                            valueNP += d;
                                            continue;
                                        }
                                        else
                                        {
                                            valueStr = Math.Round(d, 6).ToString();
                                        }
                                    }
                                }
                                else
                                {
                                    valueStr = parameter.AsValueString() != null ? parameter.AsValueString() : parameter.AsString();
                                }
                                if (!string.IsNullOrEmpty(valueStr))
                                {
                                    if (valueStr != "0")
                                    {
                                        int indexnn = valueStr.IndexOf('\n');
                                        if (indexnn != -1)
                                        {
                                            valueStr = valueStr.Remove(indexnn);
                                        }
                                        valueStr = valueStr.Replace(".", ",");
                                    }
                                }
                                if (i == 0)
                                {
                                    prevValue = valueStr;
                                }
                                else if (valueStr != prevValue)
                                {
                                    valueStr = "варианты";
                                    break;
                                }
                                
                            }
                            if (valueNP != 0)
                            {
                                valueStr = Math.Round(valueNP, 6).ToString();
                                valueStr = valueStr.Replace(".", ",");
                            }
                            sb.Append(valueStr);
                        }
                    }
                return sb;
            }
            catch (Exception)
            {
                return sb;
            }
        }
        /// <summary>
        /// Получее материал для объекта
        /// </summary>
        /// <param name="el">объект</param>
        /// <returns>Решено сделать строку</returns>
        public static string GetParametersMaterials(Element el)
        {
            int count = 0;
            string materialsValue = string.Empty;
            foreach (Parameter p in el.Parameters)
            {
                try
                {
#if R2018 || R2019 || R2020 || R2021 || R2022 || R2023 || R2024 || R2025 || R2026
                    if (p.Definition.GetGroupTypeId() == GroupTypeId.Materials)
#else
                    if (p.Definition.ParameterGroup == BuiltInParameterGroup.PG_MATERIALS)
#endif
                    {
                        string materialValue = p.AsValueString();
                        if (!String.IsNullOrEmpty(materialValue) && count == 0)
                        {
                            materialsValue = materialValue;
                        }
                        else if (!String.IsNullOrEmpty(materialValue))
                        {
                            materialsValue = materialsValue + ";" + materialValue;
                        }

                        if (!string.IsNullOrEmpty(materialsValue))
                            count++;
                    }
                }
                catch (Exception)
                {
                }
            }
            if (String.IsNullOrEmpty(materialsValue))
            {
                Element eltype = el.Document.GetElement(el.GetTypeId());
                if (eltype != null)
                {
                    ParameterSet psType = eltype.Parameters;
                    count = 0;
                    materialsValue = String.Empty;
                    if (psType != null)
                    {
                        foreach (Parameter p in psType)
                        {
                            try
                            {
#if R2018 || R2019 || R2020 || R2021 || R2022 || R2023 || R2024 || R2025 || R2026
                    if (p.Definition.GetGroupTypeId() == GroupTypeId.Materials)
#else
                                if (p.Definition.ParameterGroup == BuiltInParameterGroup.PG_MATERIALS)
#endif
                                {
                                    string materialValue = p.AsValueString();
                                    if (!String.IsNullOrEmpty(materialValue) && count == 0)
                                    {
                                        materialsValue = materialValue;
                                    }
                                    else if (!String.IsNullOrEmpty(materialValue))
                                    {
                                        materialsValue = materialsValue + ";" + materialValue;
                                    }

                                    if (!string.IsNullOrEmpty(materialsValue))
                                        count++;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            return materialsValue;
        }

        public static void ReplaceCoeffInEstimatePropertyDouble(string[] lines, string coeff, out string valueCoeff)
        {
            string parameter = "";
            valueCoeff = "";
            bool conditionMet = false;
            string rule = "t";
            int i = 0;
            while (true)
            {
                string value = "";
                char j = coeff[i];
                if (j == '|' || j == '&' || j == '~')
                {
                    if (parameter != string.Empty)
                    {
                        int index = parameter.IndexOf("\n");
                        if (index > 0)
                        {
                            parameter = parameter.Replace("\n", "");
                        }
                        string parameterName = SubSimbol(parameter);
                        for (int br = 0; br < lines.Count(); br++)
                        {
                            string it = lines[br];
                            if (!string.IsNullOrEmpty(it) && !string.IsNullOrWhiteSpace(it))
                            {
                                if (it.Contains(parameterName + "="))
                                {
                                    int indexEqual = it.IndexOf("=");
                                    int lenghtEqual = it.Length - indexEqual - 1;
                                    value = it.Substring(indexEqual + 1, lenghtEqual);
                                }
                            }
                        }
                        if (rule == "t")
                        {
                            conditionMet = ParserCoeff(parameter, value);
                        }
                        if (rule == "|")
                        {
                            conditionMet = conditionMet || ParserCoeff(parameter, value);
                        }
                        if (rule == "&")
                        {
                            conditionMet = conditionMet && ParserCoeff(parameter, value);
                        }
                        rule = j.ToString();
                        parameter = string.Empty;
                    }    
                    if (j == '~')
                    {
                        if (conditionMet == true)
                        {
                            int start = coeff.IndexOf('~', i - 1);
                            int end = coeff.Length;
                            int endIndex = coeff.IndexOf(':', start);
                            if (endIndex > 0)
                            {
                                end = endIndex;
                            }
                            valueCoeff = coeff.Substring(start + 1, end - start - 1);
                            return;
                        }
                    }
                    i = i + 1;
                }
                else
                {
                    if (j == ':')
                    {
                        parameter = string.Empty;
                        rule = "t";
                        i = i + 1;
                    }
                    else
                    {
                        parameter = parameter + j;
                        i = i + 1;
                        if (i >= coeff.Length)
                        {
                            break;
                        }
                    }
                }
            }
        }
        public static string SubSimbol(string str)
        {
            Regex regexSimbol = new Regex("[=><!]");

            Match matchSimbol = regexSimbol.Match(str);
            if (matchSimbol == null)
                return "-1";
            int countSimbol;
            countSimbol = 0;
            countSimbol = str.IndexOf(matchSimbol.Value);
            if (countSimbol > 0)
            {
                str = str.Trim().Substring(0, countSimbol);
            }
            return str;
        }
        public static string SubSimbolBool(string str)
        {
            Regex regexSimbol = new Regex("[&|]");

            Match matchSimbol = regexSimbol.Match(str);
            if (matchSimbol == null)
                return "-1";
            int countSimbol;
            countSimbol = 0;
            countSimbol = str.IndexOf(matchSimbol.Value);
            if (countSimbol > 0)
            {
                str = str.Trim().Substring(0, countSimbol);
            }
            return str;
        }
        public static bool ParserCoeff(string conditionString, string checkedValueS)
        {
            int indexSignal;
            string conditionValue;
            double numConditionValue, numCheckedValue;
            if (string.IsNullOrEmpty(checkedValueS))
                return false;
            if ((indexSignal = conditionString.IndexOf(">=")) > -1)
            {
                conditionValue = conditionString.Substring(indexSignal + 2, conditionString.Length - indexSignal - 2);
                numConditionValue = Convert.ToDouble(conditionValue);
                numCheckedValue = Convert.ToDouble(checkedValueS);
                if (numCheckedValue > numConditionValue || numCheckedValue == numConditionValue)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if ((indexSignal = conditionString.IndexOf("<=")) > -1)
            {
                conditionValue = conditionString.Substring(indexSignal + 2, conditionString.Length - indexSignal - 2);
                numConditionValue = Convert.ToDouble(conditionValue);
                numCheckedValue = Convert.ToDouble(checkedValueS);
                if (numCheckedValue < numConditionValue || numCheckedValue == numConditionValue)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if ((indexSignal = conditionString.IndexOf("!=")) > -1)
            {
                conditionValue = conditionString.Substring(indexSignal + 2, conditionString.Length - indexSignal - 2);
                numConditionValue = Convert.ToDouble(conditionValue);
                numCheckedValue = Convert.ToDouble(checkedValueS);
                if (numCheckedValue != numConditionValue)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if ((indexSignal = conditionString.IndexOf("=")) > -1)
            {
                conditionValue = conditionString.Substring(indexSignal + 1, conditionString.Length - indexSignal - 1);
                if (checkedValueS == conditionValue)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if ((indexSignal = conditionString.IndexOf(">")) > -1)
            {
                conditionValue = conditionString.Substring(indexSignal + 1, conditionString.Length - indexSignal - 1);
                numConditionValue = Convert.ToDouble(conditionValue);
                numCheckedValue = Convert.ToDouble(checkedValueS);
                if (numCheckedValue > numConditionValue)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if ((indexSignal = conditionString.IndexOf("<")) > -1)
            {
                conditionValue = conditionString.Substring(indexSignal + 1, conditionString.Length - indexSignal - 1);
                numConditionValue = Convert.ToDouble(conditionValue);
                numCheckedValue = Convert.ToDouble(checkedValueS);
                if (numCheckedValue < numConditionValue)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Получить плотность материала, если масса пустая и перевод в мм^3 в кг
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static double GetMassFromDensity(Element elem)
        {
            double mass = 0;
            try
            {
                Element matEl = null;
                ElementId materialId = elem.GetMaterialIds(false).First();
                Document doc = elem.Document;
                if (materialId != null)
                {
                    matEl = doc.GetElement(materialId);
                }
                if (matEl != null)
                {
                    Material mat = matEl as Material;
                    if (mat != null)
                    {
                        ElementId densityId = mat.StructuralAssetId;
                        if (densityId != null)
                        {
                            matEl = doc.GetElement(densityId);
                            if (matEl != null)
                            {
                                PropertySetElement density = matEl as PropertySetElement;
                                if (density != null)
                                {
                                    double densityInMeters = density.GetStructuralAsset().Density / (Math.Pow(0.3048, 3));
                                    double vol = elem.GetMaterialVolume(materialId) * (Math.Pow(0.3048, 3));
                                    if (vol != 0)
                                    {
                                        mass = Math.Round(densityInMeters * vol, 6);
                                        vol = Math.Round(vol, 6);
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (mass == 0)
                {
                    Parameter p = null;
                    try
                    {
                        p = Select_Parameter1(elem, "adsk_материал");
                    }
                    catch (Exception)
                    { 
                    }
                    if (p != null)
                    {
                        ElementId materialId = p.AsElementId();
                        Element matEl = elem.Document.GetElement(materialId);

                        if (matEl != null)
                        {
                            Material mat = matEl as Material;
                            if (mat != null)
                            {
                                ElementId densityId = mat.StructuralAssetId;
                                if (densityId != null)
                                {
                                    matEl = elem.Document.GetElement(densityId);
                                    if (matEl != null)
                                    {
                                        PropertySetElement density = matEl as PropertySetElement;
                                        if (density != null)
                                        {
                                            double densityInMeters = density.GetStructuralAsset().Density / (Math.Pow(0.3048, 3));
                                            double vol = elem.GetMaterialVolume(materialId) * (Math.Pow(0.3048, 3));
                                            mass = Math.Round(densityInMeters * vol, 6);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return mass;
        }
        public static double GetMassFromDensity(Element elem, CompoundStructureLayer csl)
        {
            double mass = 0;
            try
            {
                Element matEl = null;
                ElementId materialId = csl.MaterialId;
                Document doc = elem.Document;
                if (materialId != null)
                {
                    matEl = doc.GetElement(materialId);
                }
                if (matEl != null)
                {
                    Material mat = matEl as Material;
                    if (mat != null)
                    {
                        ElementId densityId = mat.StructuralAssetId;
                        if (densityId != null)
                        {
                            matEl = doc.GetElement(densityId);
                            if (matEl != null)
                            {
                                PropertySetElement density = matEl as PropertySetElement;
                                if (density != null)
                                {
                                    double densityInMeters = density.GetStructuralAsset().Density / (Math.Pow(0.3048, 3));
                                    double vol = elem.GetMaterialVolume(materialId) * (Math.Pow(0.3048, 3));
                                    if (vol != 0)
                                    {
                                        mass = Math.Round(densityInMeters * vol, 6);
                                        vol = Math.Round(vol, 6);
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
            return mass;
        }
    }
}
