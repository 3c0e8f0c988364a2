/*
 * Gathers reinforcement elements of a Revit document by host, type, shape and host category, reads
 * the host and shape of a single bar, refills a text parameter, and measures openings and where
 * they sit in walls. Most rebar selectors build class collectors over the whole document and test
 * each element against keys taken from a picked element or passed in as integers, then merge the
 * lists with LINQ Union. CheckStringSOLMERENCorrectFormat calls HasIdMarker to decide whether a
 * segment needs a marker appended or a star inserted. The opening helpers read size parameters, a
 * stored settings text, or wall areas measured inside a rolled-back transaction, and the
 * bounding-box tests use X and Z extents and never Y.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Document = Autodesk.Revit.DB.Document;
using View = Autodesk.Revit.DB.View;

namespace SOLMEREN
{


    public partial class Class1
    {
        /// <summary>
        /// Выбирает всю арматуру того же типа с одинаковой хостовой плитой и возвращает ее id
        /// </summary>
        /// <param name="elem">Элемент арматуры</param>
        /// <param name="hostId">id элемента хоста-плиты</param>
        /// <returns>Список id арматуры</returns>
        /// 

        public static List<ElementId> GetAllRebarListElementHost(Element elem, out ElementId hostId)
        {
            // Only elements whose runtime type is exactly RebarInSystem or Rebar are accepted; any
            // other element, FabricSheet included, gives a null list and a null hostId.
            ElementId hostElementId = null;
            Rebar rebar = null;
            RebarInSystem rebarSystem = null;

            if (elem.GetType() == typeof(RebarInSystem))
            {
                rebarSystem = elem as RebarInSystem;
                hostElementId = rebarSystem.GetHostId();


            }
            else if (elem.GetType() == typeof(Rebar))
            {
                rebar = elem as Rebar;
                hostElementId = rebar.GetHostId();
            }
            else
            {
                hostId = null;
                return null;
            }

            Document doc = elem.Document;


            List<ElementId> elIds = new List<ElementId>();

            // The picked element's type id is the second key; the picked element passes both the
            // host and the type test, so it is always in the result.
            var typeElem = elem.GetTypeId();
            ElementClassFilter rebarFilter = new ElementClassFilter(typeof(Rebar));
            ElementClassFilter rebarSysFilter = new ElementClassFilter(typeof(RebarInSystem));

            FilteredElementCollector collector1 = new FilteredElementCollector(doc);
            FilteredElementCollector collectorSys = new FilteredElementCollector(doc);

            // Both collectors cover the whole document, so every bar instance is fetched and then
            // tested one by one in the Where predicates below.
            var rebars = collector1.WherePasses(rebarFilter).WhereElementIsNotElementType().ToElementIds();
            var rebarSys = collectorSys.WherePasses(rebarSysFilter).WhereElementIsNotElementType().ToElementIds();

            // ElementId equality compares integer values, so a bar matches when its host id and
            // type id equal the picked element's; both queries are deferred until ToList below.
            var rebarHostsList = rebars.Where(elId => doc.GetElement(elId) as Rebar != null && (doc.GetElement(elId) as Rebar).GetHostId() == hostElementId && doc.GetElement(elId).GetTypeId() == typeElem);
            var rebarSysHostsList = rebarSys.Where(elId => doc.GetElement(elId) as RebarInSystem != null && (doc.GetElement(elId) as RebarInSystem).GetHostId() == hostElementId && doc.GetElement(elId).GetTypeId() == typeElem);

            // Union drops duplicate ids; a Rebar and a RebarInSystem never share an id, so in
            // practice this joins the two lists.
            var allList = rebarHostsList.Union(rebarSysHostsList).ToList();

            // hostId is only set here on the success path; the early return above sets it to null.
            hostId = hostElementId;


            return allList;


        }


        /// <summary>
        /// Like GetAllRebarListElementHost, but a bar must also share the picked element's shape
        /// id; a non-rebar element gives null.
        /// </summary>
        public static List<ElementId> GetRebarListTypeShapeElementHost(Element elem)
        {
            ElementId hostElementId = null;
            ElementId shapeId = null;
            Rebar rebar = null;
            RebarInSystem rebarSystem = null;

            if (elem.GetType() == typeof(RebarInSystem))
            {
                rebarSystem = elem as RebarInSystem;
                hostElementId = rebarSystem.GetHostId();
                // RebarInSystem exposes its shape through the RebarShapeId property, while Rebar
                // uses GetShapeId(); both feed the same shapeId key.
                shapeId = rebarSystem.RebarShapeId;

            }
            else if (elem.GetType() == typeof(Rebar))
            {
                rebar = elem as Rebar;
                hostElementId = rebar.GetHostId();
                shapeId = rebar.GetShapeId();
            }
            else
            {

                return null;
            }

            Document doc = elem.Document;

            var hostCategory = doc.GetElement(hostElementId).Category;



            var typeElem = elem.GetTypeId();
            ElementClassFilter rebarFilter = new ElementClassFilter(typeof(Rebar));
            ElementClassFilter rebarSysFilter = new ElementClassFilter(typeof(RebarInSystem));

            FilteredElementCollector collector1 = new FilteredElementCollector(doc);
            FilteredElementCollector collectorSys = new FilteredElementCollector(doc);

            var rebars = collector1.WherePasses(rebarFilter).WhereElementIsNotElementType().ToElementIds();
            var rebarSys = collectorSys.WherePasses(rebarSysFilter).WhereElementIsNotElementType().ToElementIds();

            // A bar is kept only when host, type and shape all match: if the picked bar has host
            // 500, type 20 and shape 31, a bar with 500/20/31 is kept and one with shape 32 is
            // dropped.
            var rebarHostsList = rebars.Where(elId => doc.GetElement(elId) as Rebar != null &&
            (doc.GetElement(elId) as Rebar).GetHostId() == hostElementId
            && doc.GetElement(elId).GetTypeId() == typeElem
            && (doc.GetElement(elId) as Rebar).GetShapeId() == shapeId);

            var rebarSysHostsList = rebarSys.Where(elId => doc.GetElement(elId) as RebarInSystem != null &&
            (doc.GetElement(elId) as RebarInSystem).GetHostId() == hostElementId
            && doc.GetElement(elId).GetTypeId() == typeElem
            && (doc.GetElement(elId) as RebarInSystem).RebarShapeId == shapeId);


            return rebarHostsList.Union(rebarSysHostsList).ToList();




        }

        /// <summary>
        /// Parses a key of the form "type/shape" and returns every Rebar and RebarInSystem in the
        /// project whose type id and shape id integer values equal those numbers, whatever their
        /// host.
        /// </summary>
        public static List<ElementId> GetRebarListTypeShapeElementProject(Document doc, string id)
        {

            int typeI = 0;
            int shapeI = 0;

            // The key must contain '/'; the text before it is the type part and the text after it
            // is the shape part.
            var indexOf = id.IndexOf('/');

            var typeString = id.Substring(0, indexOf);

            // A part that fails Has_Only_Digital leaves its number at 0, so the filter then looks
            // for id value 0. Trace: "123/45" gives indexOf 3, typeString "123" and shapeString
            // "45", so typeI is 123 and shapeI is 45.
            if (Has_Only_Digital(typeString))
            {
                typeI = Convert.ToInt32(typeString);

            }

            var shapeString = id.Substring(indexOf + 1, id.Length - indexOf - 1);
            if (Has_Only_Digital(shapeString))
            {
                shapeI = Convert.ToInt32(shapeString);

            }

            ElementClassFilter rebarFilter = new ElementClassFilter(typeof(Rebar));
            ElementClassFilter rebarSysFilter = new ElementClassFilter(typeof(RebarInSystem));

            FilteredElementCollector collector1 = new FilteredElementCollector(doc);
            FilteredElementCollector collectorSys = new FilteredElementCollector(doc);

            var rebars = collector1.WherePasses(rebarFilter).WhereElementIsNotElementType().ToElementIds();
            var rebarSys = collectorSys.WherePasses(rebarSysFilter).WhereElementIsNotElementType().ToElementIds();


            // The parsed ints are compared with IntegerValue, and there is no host condition,
            // unlike the element-host variants above.
            var rebarHostsList = rebars.Where(elId => doc.GetElement(elId) as Rebar != null && doc.GetElement(elId).GetTypeId().IntegerValue == typeI && (doc.GetElement(elId) as Rebar).GetShapeId().IntegerValue == shapeI);
            var rebarSysHostsList = rebarSys.Where(elId => doc.GetElement(elId) as RebarInSystem != null && doc.GetElement(elId).GetTypeId().IntegerValue == typeI && (doc.GetElement(elId) as RebarInSystem).RebarShapeId.IntegerValue == shapeI);

            return rebarHostsList.Union(rebarSysHostsList).ToList();



        }



        /// <summary>
        /// Выбираем всю арматуру, имеющую хост определенной категории
        /// </summary>
        /// <param name="doc">Тукущий документ</param>
        /// <param name="categoryId">Категория для отбора</param>
        /// <returns></returns>
        /// 
        public static List<ElementId> GetRebarListTypeShapeCategoryHost(Document doc, int typeElem, int categoryId, int shapeId, IEnumerable<ElementId> elementIds)
        {



            // hostShape and hostCategory are overwritten by the out call for each candidate, so
            // the -1 start values only matter before the loop.
            List<ElementId> resultId = new List<ElementId>();
            ElementId hostShape = new ElementId(-1);

            ElementId hostCategory = new ElementId(-1);



            // Only the ids passed in are examined, not the whole document; the type test runs
            // first, so the host lookup runs only for elements of the wanted type.
            foreach (var elId in elementIds)
            {


                var elem = doc.GetElement(elId);

                var typeElement = elem.GetTypeId();


                if (typeElem == typeElement.IntegerValue)
                {
                    // GetTypeIdShapeCategoryHostRebars fills the shape id and host category id,
                    // and both must equal the requested ints: for typeElem 20, a bar whose out
                    // values are category 7 and shape 31 is kept for (7, 31) but not for (7, 32).
                    GetTypeIdShapeCategoryHostRebars(elem, out hostShape, out hostCategory);
                    if (hostCategory.IntegerValue == categoryId && hostShape.IntegerValue == shapeId)
                    {
                        resultId.Add(elId);
                    }
                }



            }

            return resultId;


        }



        /// <summary>
        /// This overload scans the whole document instead of a given list, and unlike the other
        /// selectors it also takes FabricSheet instances.
        /// </summary>
        public static List<ElementId> GetRebarListTypeShapeCategoryHost(Document doc, int typeElem, int categoryId, int shapeId)
        {


            ElementClassFilter rebarFilter = new ElementClassFilter(typeof(Rebar));
            ElementClassFilter rebarSysFilter = new ElementClassFilter(typeof(RebarInSystem));
            ElementClassFilter fabricSheetFilter = new ElementClassFilter(typeof(FabricSheet));


            FilteredElementCollector collector1 = new FilteredElementCollector(doc);
            FilteredElementCollector collectorSys = new FilteredElementCollector(doc);
            FilteredElementCollector collectorFabric = new FilteredElementCollector(doc);

            var rebars = collector1.WherePasses(rebarFilter).WhereElementIsNotElementType();
            var rebarSys = collectorSys.WherePasses(rebarSysFilter).WhereElementIsNotElementType();
            var rebarFabric = collectorFabric.WherePasses(fabricSheetFilter).WhereElementIsNotElementType();

            // Union merges the Element sequences from the three collectors, so each element
            // reaches the loop once and its own Id goes into the result.
            var allRebarList = rebars.Union(rebarSys).Union(rebarFabric);

            List<ElementId> resultId = new List<ElementId>();
            ElementId hostShape = new ElementId(-1);

            ElementId hostCategory = new ElementId(-1);



            foreach (var rebar in allRebarList)
            {

                var typeElement = rebar.GetTypeId();

                if (typeElem == typeElement.IntegerValue)
                {
                    GetTypeIdShapeCategoryHostRebars(rebar, out hostShape, out hostCategory);
                    if (hostCategory.IntegerValue == categoryId && hostShape.IntegerValue == shapeId)
                    {
                        resultId.Add(rebar.Id);
                    }
                }



            }

            return resultId;


        }




        /// <summary>
        /// Возвращает id фигуры арматуры при выборе
        /// </summary>
        /// <param name="elem">Элемент выбора</param>
        /// <returns></returns>
        /// 

        public static ElementId GetShapeRebarAndSystaemRebar(Element elem)
        {
            // Returns null for any element that is not exactly a Rebar or RebarInSystem,
            // FabricSheet included, so callers must check for null.
            ElementId shapeId = null;

            if (elem.GetType() == typeof(RebarInSystem))
            {



                shapeId = (elem as RebarInSystem).RebarShapeId;


            }
            else if (elem.GetType() == typeof(Rebar))
            {

                shapeId = (elem as Rebar).GetShapeId();
            }



            return shapeId;
        }

        /// <summary>
        /// Возвращает элемент, в котором расположена арматура
        /// </summary>
        /// <param name="elemPick">Арматура</param>
        /// <returns>Элемент, в котором расположена арматура или null</returns>

        public static Element GetHostRebar(Element elemPick)
        {
            // Handles Rebar, FabricSheet and RebarInSystem by exact runtime type; FabricSheet
            // gives its host through the HostId property, while the two bar classes use
            // GetHostId().
            Document doc = elemPick.Document;



            if (elemPick.GetType() == typeof(Rebar))
            {


                var elHost = doc.GetElement((elemPick as Rebar).GetHostId());

                if (elHost != null)
                {
                    return elHost;
                }


            }
            else if (elemPick.GetType() == typeof(FabricSheet))
            {
                var elHost = doc.GetElement((elemPick as FabricSheet).HostId);

                if (elHost != null)
                {
                    return elHost;
                }
            }
            else if (elemPick.GetType() == typeof(RebarInSystem))
            {

                var elHost = doc.GetElement((elemPick as RebarInSystem).GetHostId());

                if (elHost != null)
                {
                    return elHost;
                }

            }



            // Reached for any other element type and when the host id does not resolve to an
            // element in the document.
            return null;
        }


        /// <summary>
        /// For each category from GetAllCategorySOLMERENFromDocument, refills the parameter found
        /// by guidSOLMEREN from text kept by SOLMERENForDataStorage.
        /// </summary>
        public static void CheckAndSetPropertySOLMEREN(Document doc)
        {


            Guid guidSOLMEREN = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");


            List<Category> categoryes = GetAllCategorySOLMERENFromDocument(doc);

            // Categories are handled in order of their names.
            categoryes.Sort(new Comparison<Category>((Category v1, Category v2) => v1.Name.CompareTo(v2.Name)));

            StringBuilder stringBuilder = new StringBuilder();

            var solmerenDataStorage = new SOLMERENForDataStorage();

            foreach (var category in categoryes)
            {
                ElementCategoryFilter elementCategoryFilter = new ElementCategoryFilter(category.Id);
                FilteredElementCollector collector = new FilteredElementCollector(doc);

                // The query is deferred: Count, First and the foreach below each run the Where
                // filter again and call GetTextSOLMEREN per element each time, while ToElements
                // runs once when the query is built.
                var result = (from element in collector.WherePasses(elementCategoryFilter).WhereElementIsNotElementType().ToElements()
                              where !string.IsNullOrEmpty(solmerenDataStorage.GetTextSOLMEREN(element))
                              select element);


                if (result.Count() != 0)
                {
                    var firstEl = result.First();

                    if (!string.IsNullOrEmpty(solmerenDataStorage.GetTextSOLMEREN(firstEl)))
                    {

                        // The first element decides for the whole category: if its parameter is
                        // missing or already holds text, no element of that category is written.
                        var param = firstEl.get_Parameter(guidSOLMEREN);

                        if (param != null && string.IsNullOrEmpty(param.AsString()))
                        {


                            foreach (var vel in result)
                            {
                                var text = solmerenDataStorage.GetTextSOLMEREN(vel);

                                // The stored text goes through
                                // SetSOLMERENMain.GetStringForSetElement before it is written.
                                var textToSet = SetSOLMERENMain.GetStringForSetElement(text);

                                var paramSet = vel.get_Parameter(guidSOLMEREN);
                                // Each element is written in its own transaction, so the method
                                // must run where no other transaction is open, and earlier writes
                                // stay committed if a later one fails.
                                Transaction transaction = new Transaction(doc, "Восстановление свойста АВС");
                                transaction.Start();
                                paramSet.Set(textToSet);
                                transaction.Commit();


                            }

                            stringBuilder.Append("\n" + category.Name);
                            stringBuilder.Append("  " + firstEl.Id);
                        }









                    }


                }
            }



        }



        /// <summary>
        /// Выявляет неправильные строки
        /// </summary>
        /// <param name="data">строка для проверки</param>
        /// <returns>строка с исправленной АВС строкой</returns>
        public static string CheckStringSOLMERENCorrectFormat(string data)
        {
            // Splits on '?', drops empty segments and puts '?' before each kept segment, so "a??b"
            // becomes "?a?b" before any marker handling.
            StringBuilder result = new StringBuilder();
            var splitData = data.Split('?');
            foreach (var str in splitData)
            {
                if (!String.IsNullOrEmpty(str))
                {
                    string nextStr = string.Empty;
                    // A segment without '#' gets the full marker appended, and the '*' is added
                    // only if the segment does not already end in one: "abc" and "abc*" both
                    // become "abc*#0000000#@".
                    if (!str.Contains("#"))
                    {
                        if (str.Last() != '*')
                        {
                            nextStr = str + "*#0000000#@";
                        }
                        else
                        {
                            nextStr = str + "#0000000#@";
                        }

                    }
                    else if (!HasIdMarker(str))
                    {
                        // Here the segment has '#' but no "*#digits#@" or "*#arm_digits#@" marker,
                        // so a '*' is put before the "#digits#@" part: "abc#12#@" becomes
                        // "abc*#12#@".
                        var repStr = string.Empty;
                        try
                        {
                            repStr = Regex.Escape("#") + "[0-9]+" + Regex.Escape("#@");
                            Regex regex = new Regex(repStr);
                            var match = regex.Match(str);
                            var s1 = "*" + match;
                            // Regex.Replace puts "*" plus the first match's text in place of every
                            // match; if nothing matches, the match text is empty and the segment
                            // comes back unchanged.
                            nextStr = Regex.Replace(str, repStr, s1);
                        }
                        catch (Exception)
                        {

                            // If the regex work throws, the segment is kept as it was.
                            nextStr = str;
                        }


                    }
                    else
                    {
                        // Segments that already carry a marker pass through unchanged.
                        nextStr = str;
                    }

                    result.Append("?");
                    result.Append(nextStr);
                }
            }
            return result.ToString();

        }



        /// <summary>
        /// Выявляет несоотвествующие по формату строки
        /// </summary>
        /// <param name="data">Строка для проверки</param>
        /// <returns>True - строка соответсвует формату, False - строка не соответствует формату</returns>
        /// 
        private static bool HasIdMarker(string data)
        {
            try
            {
                // A marker is "*#", then digits or "arm_" and digits, then "#@", found anywhere in
                // the string: "x*#15#@" and "x*#arm_3#@" pass, and "x#15#@" does not.
                var reg = Regex.Escape("*#") + "[0-9]+" + Regex.Escape("#@");
                var reg2 = Regex.Escape("*#") + "arm_[0-9]+" + Regex.Escape("#@");
                Regex regex = new Regex(reg);
                Regex regex1 = new Regex(reg2);
                var match = regex.Match(data);
                var match1 = regex1.Match(data);
                return (match.Success || match1.Success) ? true : false;

            }
            catch (Exception)
            {
                // A regex failure is rethrown as a general Exception and reaches the caller, since
                // CheckStringSOLMERENCorrectFormat calls HasIdMarker outside its try block.
                throw new Exception("Ошибка определения формата строки");
            }

        }

        /// <summary>
        /// Returns the larger area built from the approximate and actual size parameters, and gives
        /// the smaller one through square.
        /// </summary>
        private static double GetAreaWindowDoorMinMax(FamilyInstance elem, out double square)
        {
            var paramHeight = Select_Parameter(elem, "примерная высота");
            var paramWidth = Select_Parameter(elem, "примерная ширина");
            var paramHeightFact = Select_Parameter(elem, "высота");
            var paramWidthFact = Select_Parameter(elem, "ширина");

            square = 0;
            double height = 0, width1 = 0, heightFact = 0, widthFact = 0;
            // Each size stays 0 unless uslovie accepts its parameter, and a 0 carries into the min
            // product: with only the actual sizes found, square is 0.
            if (uslovie(paramHeight))
            {
                height = paramHeight.AsDouble();
            }
            if (uslovie(paramWidth))
            {
                width1 = paramWidth.AsDouble();
            }
            if (uslovie(paramWidthFact))
            {
                widthFact = paramWidthFact.AsDouble();
            }
            if (uslovie(paramHeightFact))
            {
                heightFact = paramHeightFact.AsDouble();
            }

            // Max and min are taken per dimension, not per pair: height 2, actual height 2.1,
            // width 1 and actual width 0.9 give 2.1 × 1 = 2.1 returned and 2 × 0.9 = 1.8 in
            // square, each rounded to six decimals.
            var resultMax = Math.Round((Math.Max(height, heightFact) * Math.Max(width1, widthFact)), 6);

            square = Math.Round((Math.Min(height, heightFact) * Math.Min(width1, widthFact)), 6);

            return resultMax;
        }


        /// <summary>
        /// Reads the same four parameters as GetAreaWindowDoorMinMax, but the result depends only
        /// on the larger of the two widths.
        /// </summary>
        private static double GetLengthWindowMinMax(FamilyInstance elem)
        {
            var paramHeight = Select_Parameter(elem, "примерная высота");
            var paramWidth = Select_Parameter(elem, "примерная ширина");
            var paramHeightFact = Select_Parameter(elem, "высота");
            var paramWidthFact = Select_Parameter(elem, "ширина");


            double height = 0, width1 = 0, heightFact = 0, widthFact = 0;
            if (uslovie(paramHeight))
            {
                height = paramHeight.AsDouble();
            }
            if (uslovie(paramWidth))
            {
                width1 = paramWidth.AsDouble();
            }
            if (uslovie(paramWidthFact))
            {
                widthFact = paramWidthFact.AsDouble();
            }
            if (uslovie(paramHeightFact))
            {
                heightFact = paramHeightFact.AsDouble();
            }

            // The larger width is multiplied by 304.8 and rounded to two decimals: a width of 1.5
            // gives 457.2.
            return Math.Round(Math.Max(width1, widthFact) * 304.8, 2);
        }


        /// <summary>
        /// Measures the opening as the rise in computed wall area when the element is removed.
        /// </summary>
        private static double GetAreaWindowDoorFromWall(FamilyInstance elem)
        {
            var doc = elem.Document;
            // Walls and face walls are kept when their FindInserts list contains the element; both
            // collectors scan every instance of their class.
            var hostWalls = new FilteredElementCollector(doc).OfClass(typeof(Wall)).Where(x => FindWindowDoorInWall(x, elem));
            var hostFaceWalls = new FilteredElementCollector(doc).OfClass(typeof(FaceWall)).Where(x => FindWindowDoorInWall(x, elem));

            double areaBefore = 0;
            double areaAfter = 0;

            var walls = hostWalls.Union(hostFaceWalls).ToList();

            foreach (var wall in walls)
            {

                areaBefore += wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            }

            // The deletion runs inside a transaction that is always rolled back, so the model is
            // left as it was; starting it requires that no other transaction is open.
            Transaction transaction = new Transaction(doc, "Площадь проема");
            transaction.Start();

            doc.Delete(elem.Id);
            // Regenerate makes HOST_AREA_COMPUTED reflect the walls without the insert before the
            // areas are read again.
            doc.Regenerate();



            foreach (var wall in walls)
            {
                areaAfter += wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            }

            transaction.RollBack();




            // Walls summing 20 before and 22.5 after the deletion give an opening area of 2.5, in
            // the document's internal area units.
            return areaAfter - areaBefore;

        }
        /// <summary>
        /// A wall or face wall matches when FindInserts, with all four flags true, lists the
        /// element; any other element gives false.
        /// </summary>
        private static bool FindWindowDoorInWall(Element wallElement, FamilyInstance elem)
        {
            Wall wall = wallElement as Wall;
            if (wall != null)
            {
                return wall.FindInserts(true, true, true, true).Contains(elem.Id);
            }

            FaceWall faceWall = wallElement as FaceWall;
            return faceWall != null && faceWall.FindInserts(true, true, true, true).Contains(elem.Id);
        }
        /// <summary>
        /// Looks up the element's type id in the text read by SettingsDataStorage, where entries
        /// are split by '&gt;' and each entry holds an id, a '*', then the area value.
        /// </summary>
        private static double GetAreaOpeningFromDataStorage(Element elem)
        {
            try
            {

                SettingsDataStorage settingsDataStorage = new SettingsDataStorage(elem.Document);

                var id = elem.GetTypeId().ToString();
                var textData = settingsDataStorage.Read();

                // -1 means no value on every failure path: empty storage, no matching entry, or
                // any exception.
                if (string.IsNullOrEmpty(textData)) return -1;

                foreach (var item in textData.Split(new char[] { '>' }))
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        var indexOf = item.IndexOf('*');

                        // Text "101*2.5>202*3" with type id 202 gives entries "101*2.5" and
                        // "202*3"; the second matches and 3 is returned. An entry without '*'
                        // makes Substring throw, and the catch turns that into -1.
                        var readId = item.Substring(0, indexOf).Trim();

                        if (readId.Trim() == id.Trim())
                        {
                            return Convert.ToDouble(item.Substring(indexOf + 1));

                        }


                    }
                }

                return -1;
            }
            catch (Exception)
            {

                return -1;
            }
        }
        /// <summary>
        /// Compares the axis-aligned bounding boxes of the host's and the element's geometry in X
        /// and Z only, so an element that sticks out in Y still counts as inside.
        /// </summary>
        public static bool isInHost(Element elem)
        {

            // The element must be a FamilyInstance with a host for the geometry calls below.
            var hostElem = (elem as FamilyInstance).Host;


            var op = new Options();
            var geoHost = hostElem.get_Geometry(op);
            var HostMin = geoHost.GetBoundingBox().Min;
            var HostMax = geoHost.GetBoundingBox().Max;


            var opFamily = new Options();
            var geo = elem.get_Geometry(opFamily);
            var boxMin = geo.GetBoundingBox().Min;
            var boxMax = geo.GetBoundingBox().Max;





            // Edges may touch: equal X or Z limits still give true.
            if (HostMax.X >= boxMax.X && HostMin.X <= boxMin.X && HostMax.Z >= boxMax.Z && HostMin.Z <= boxMin.Z)
            {
                return true;
            }
            else
            {
                return false;
            }


        }

        /// <summary>
        /// Overlap test rather than containment: false only when the two boxes are apart in X or in
        /// Z, and boxes that just touch count as overlapping; wall X 0..10 with element X 9..12
        /// gives true.
        /// </summary>
        public static bool isContainHost(Element elem, Wall hostW)
        {

            var op = new Options();
            var geo = hostW.get_Geometry(op);
            var boxMin = geo.GetBoundingBox().Min;
            var boxMax = geo.GetBoundingBox().Max;

            var opFamily = new Options();
            var geoFamily = elem.get_Geometry(opFamily);
            var boxFamMin = geoFamily.GetBoundingBox().Min;
            var boxFamMax = geoFamily.GetBoundingBox().Max;



            if (boxMax.X < boxFamMin.X || boxMin.X > boxFamMax.X || boxMax.Z < boxFamMin.Z || boxMin.Z > boxFamMax.Z)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// True when the lowest Z of the element's box lies strictly between the bottom and top Z
        /// of the wall's box, with X and Y ignored: for wall Z 0..3, an element bottom at 0 gives
        /// false and at 1 gives true.
        /// </summary>
        public static bool isContainHostBottom(Element elem, Wall hostW)
        {
            var op = new Options();
            var geo = hostW.get_Geometry(op);
            var boxMin = geo.GetBoundingBox().Min;
            var boxMax = geo.GetBoundingBox().Max;
            var opFamily = new Options();
            var boxFamMin = elem.get_Geometry(opFamily).GetBoundingBox().Min;
            if (boxMax.Z > boxFamMin.Z && boxMin.Z < boxFamMin.Z)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
