/*
 * Imports values for the "АВС" parameter from a text file, matching each line's key to element
 * types or rebar configurations and writing the value to matching elements inside one transaction.
 * Execute hands files starting with "Экземпляр" to SetById. Otherwise it resolves each "id?value"
 * line through Class1 or WriteTypesFile, limits it to the selection when there is one, intersects
 * it with elements on sheets or in the active view and writes through DuplicateSOLMEREN. Failures
 * gather into one text the user may save. Static events let an open NavigatorForm follow each
 * batch, and the other helpers parse the same format, write per element with group handling, and
 * read a binding's categories.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI.Selection;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using static Autodesk.Revit.DB.UnitTypeId;
namespace SOLMEREN
{
[Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
[Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
  public class SetSOLMERENFromFile : IExternalCommand
    {
       
        Guid newGuid = new Guid("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");

        

        /// <summary>
        /// Stays true for the rest of the Revit session once the user agrees in
        /// SetDataElementStorage to ungroup, so later groups are ungrouped without asking again.
        /// </summary>
        public static bool ungroupYes = false;



        public static object Environrment { get; private set; }

       
        
        /// <summary>
        /// Returns Cancelled when no file is chosen or an exception escapes. Otherwise it returns
        /// Succeeded even if some lines failed; those failures are only reported.
        /// </summary>
        public Result Execute(
            Autodesk.Revit.UI.ExternalCommandData commandData,
            ref string message,
            Autodesk.Revit.DB.ElementSet elements)
        { 
            try
            {
                UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Document doc = uidoc.Document;

                

                    OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "Текстовый файл|*.txt";
                ofd.ShowDialog();

                // The dialog result is not checked; a cancelled dialog leaves FileName empty,
                // which the test below treats as cancel before any transaction starts.
                string filePath = ofd.FileName;
                StringBuilder sb_fail = new StringBuilder();


                if (string.IsNullOrEmpty(filePath) || string.IsNullOrWhiteSpace(filePath))
                {
                    return Autodesk.Revit.UI.Result.Cancelled;
                }       List<ElementId> listWithAddedSOLMEREN = new List<ElementId>();
                List<ElementId> listSucsessed = new List<ElementId>();
                // When elements are selected, every line's candidates are limited to them; with an
                // empty selection the whole document is searched.
                ICollection<ElementId> selectedIds = commandData.Application.ActiveUIDocument.Selection.GetElementIds();
                // The main window handle lets PropSOLMEREN.SetStatusText show progress in Revit
                // while the loop runs.
                IntPtr h = Process.GetCurrentProcess().MainWindowHandle;
                int count = 0;
                using Transaction t = new Transaction(doc, "Импорт свойств");
                t.Start();
                int countAdded = 0;

                using StreamReader reader = new StreamReader(filePath, Encoding.Default);
                // The first line picks the format. After "Экземпляр", the reader, already past
                // that line, goes to SetById.setSOLMERENByID, which fills sb_fail itself.
                string firstStr = reader.ReadLine();
                if (firstStr == "Экземпляр")
                {
                    // A null result adds nothing to the list.
                    List<ElementId> set = SetById.setSOLMERENByID(reader, commandData, out sb_fail);
                    if (set != null)
                    {
                        listWithAddedSOLMEREN.AddRange(set);
                    }
                }           else
                {
                    TaskDialog taskDialog = new TaskDialog("Диалог");
                    taskDialog.TitleAutoPrefix = false;
                    taskDialog.Title = "АВС";
                    taskDialog.AllowCancellation = true;
                    taskDialog.MainContent = "Импорт свойств только на видимые элементы?";
                    taskDialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                    // Yes limits candidates to elements of the active view and silences "not
                    // found" reports; No takes elements from all sheets.
                    TaskDialogResult tResult = taskDialog.Show();

                    IEnumerable<ElementId> idWhereCanBeSOLMEREN = null;
                    bool onlyVisible = false;
                    if (tResult == TaskDialogResult.No)
                    {
                        ExportAlias exportAlias = new ExportAlias();
                        idWhereCanBeSOLMEREN = exportAlias.GetElementsIdsFromAllSheetsPlan(doc);
                    }
                    else if (tResult == TaskDialogResult.Yes)
                    {
                        onlyVisible = true;
                        idWhereCanBeSOLMEREN = Class1.GetAllElementsIDActiveView(doc);
                    }
                    // A second reader starts again at the top, so the first line is read here too;
                    // a "Тип" line is skipped.
                    using (StreamReader sr = new StreamReader(filePath, Encoding.Default))
                   
                        {
                            while (sr.EndOfStream != true)
                            {
                            

                                // Progress is shown and the message loop pumped on every other
                                // line, when count is 0, 2, 4 and so on.
                                if (count % 2 == 0)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                    PropSOLMEREN.SetStatusText(h, "Обработано " + count.ToString() + " строк.");
                                }
                                count++;
                                string s = sr.ReadLine();
                                if (s == "Тип")
                                {
                                    continue;
                                }
                                if (s.Contains("?\n?"))
                                {
                                    s = s.Replace("?\n?", "?");
                                }
                                // The line is split at the first '?': "789?A?B" gives id "789" and
                                // value "A?B". A line without '?' is reported as a format error.
                                int index = s.IndexOf('?');


                                if (index == -1)
                                {
                                    sb_fail.Append("\nНеправильный формат строки:\n" + s);
                                    continue;
                                }


                                
                                List<ElementId> testListAllWithSameID = null;
                                string id = s.Substring(0, index);
                                string solmeren = s.Substring(index + 1);


                                try
                                {
                                    // An exception here or in any later step for this line is
                                    // caught at the end and, unless onlyVisible, reported with the
                                    // raw id and value.
                                    string solmerenChecked = Class1.CheckStringSOLMERENCorrectFormat(solmeren);

                                    // A '*' marks a rebar key of two or three parts, type*category
                                    // or type*category*shape. For example, "311*7*512" splits into
                                    // 311, 7 and 512.
                                    if (id.Contains('*'))
                                    {
                                        string[] parametersOfRebar = id.Split('*');
                                        int idElement = -1;
                                        // -1 marks a part that is absent or not digits only;
                                        // idShape stays -1 for two-part keys.
                                        int idPreCategoryParent = -1;
                                        int idShape = -1;


                                        string idString = parametersOfRebar[0];
                                        string categoryString = parametersOfRebar[1];
                                        string shapeString = string.Empty;
                                        if (Class1.Has_Only_Digital(idString))
                                        {
                                            idElement = Convert.ToInt32(idString);
                                        }
                                        if (Class1.Has_Only_Digital(categoryString))
                                        {
                                            idPreCategoryParent = Convert.ToInt32(categoryString);
                                        }
                                        if (parametersOfRebar.Count() > 2)
                                        {
                                            shapeString = parametersOfRebar[2];
                                            if (Class1.Has_Only_Digital(shapeString))
                                            {
                                                idShape = Convert.ToInt32(shapeString);
                                            }
                                        }

                                    // The type and category parts must pass Class1's format
                                    // checks; the shape part is not checked here.
                                    if ((!Class1.IsFormatIdElement(idString) || !Class1.IsFormatCategoryId(categoryString)))
                                        {
                                            sb_fail.Append("\n" + id + " :  Неправильный формат строки");
                                            continue;
                                        }




                                        if (selectedIds.Count == 0)
                                        {
                                            testListAllWithSameID = Class1.GetRebarListTypeShapeCategoryHost(doc, idElement, idPreCategoryParent, idShape);
                                        }
                                        else
                                        {
                                            testListAllWithSameID = Class1.GetRebarListTypeShapeCategoryHost(doc, idElement, idPreCategoryParent, idShape, selectedIds);
                                        }


                                        // When no rebar matches and onlyVisible is false, the
                                        // report names the type, the parent category and, if
                                        // given, the shape, using their names from the document.
                                        if (!(onlyVisible == true || testListAllWithSameID.Count != 0))
                                    {
                                        BuiltInCategory builtInCategory = (BuiltInCategory)idPreCategoryParent;

                                        string catNAme = Category.GetCategory(doc, builtInCategory).Name;
                                        string name1 = " Не найдено арматуры типа: " + idElement.ToString() + "(" + " " + doc.GetElement(new ElementId(idElement)).Name + " )";
                                        string name2 = " ,подходящих по категории родительского элемента: " + catNAme;


                                        if (idShape != -1)
                                        {

                                            string name3 = " и по форме арматуры: " + idShape.ToString() + "(" + " " + doc.GetElement(new ElementId(idShape)).Name + " )";
                                            sb_fail.Append("\n" + name1 + name2 + name3);

                                        }
                                        else
                                        {
                                            sb_fail.Append("\n" + name1 + name2);
                                        }


                                        continue;
                                    }

                                }
                                    else
                                    {
                                        // A key without '*' must be digits only and is taken as a
                                        // type id; SelectElementAsType returns that type's
                                        // elements, from the selection when there is one.
                                        if (Class1.Has_Only_Digital(id))
                                        {
                                            if (selectedIds.Count != 0)
                                            {
                                                testListAllWithSameID = WriteTypesFile.SelectElementAsType(doc, selectedIds, new ElementId(Convert.ToInt32(id)));
                                            }
                                            else
                                            {
                                                testListAllWithSameID = WriteTypesFile.SelectElementAsType(doc, new ElementId(Convert.ToInt32(id)));
                                            }


                                        }
                                        else
                                        {
                                            sb_fail.Append("\n" + id + " :  Неправильный формат строки");
                                            continue;
                                        }

                                    }



                                    // With no matching elements the line is skipped; in
                                    // active-view mode this is not reported.
                                    if (testListAllWithSameID.Count() == 0)
                                    {



                                        if (!(onlyVisible == true))
                                        {
                                            sb_fail.Append("\n Элементов с Id типа= " + id + " не найдено");
                                        }




                                        continue;
                                    }
                                  

                                    // A new DuplicateSOLMEREN is made for each line from its
                                    // checked value.
                                    DuplicateSOLMEREN dup = new DuplicateSOLMEREN(solmerenChecked, commandData);
                                    bool needForce = false; ;
                                    StringBuilder stringBuilder = new StringBuilder();
                                    // A '!' anywhere in the checked value turns on forced writing
                                    // in CheckElementWithoutTransaction.
                                    if (solmerenChecked.Contains("!"))
                                    {

                                        needForce = true;
                                    }
                                    // Only candidates that are also in the sheet or view set are
                                    // written; an empty intersection skips the line without a
                                    // report.
                                    var listCommonIds = testListAllWithSameID.Intersect(idWhereCanBeSOLMEREN).ToList();

                                    if (listCommonIds.Count() == 0)
                                    {
                                        continue;
                                    }
                                    ElementId firstIdFromAllList = listCommonIds.First();
                                    string stringError = string.Empty;
                                 
                                      
                                        // The first common element's category picks the path:
                                        // stacked walls go through the stacked-wall routine, and
                                        // everything else goes through
                                        // CheckElementWithoutTransaction. Both run inside the open
                                        // transaction.
                                        if (SetSOLMERENMain.GetBuiltInCategory(doc.GetElement(firstIdFromAllList).Category) == BuiltInCategory.OST_StackedWalls)
                                        {
                                            List<ElementId> fromStackWall = DuplicateSOLMEREN.ChekParameterForStackedWallForImportByType(commandData, solmerenChecked, listCommonIds, out stringError);
                                            listWithAddedSOLMEREN.AddRange(fromStackWall);
                                            listSucsessed = fromStackWall;


                                            sb_fail.Append(stringError);
                                        }
                                        else
                                        {
                                            // The returned text holds this line's failures; the
                                            // out list holds the elements it wrote.
                                            string s_fail = dup.CheckElementWithoutTransaction(commandData, listCommonIds, out listSucsessed, out stringBuilder, needForce).ToString();

                                            if (!string.IsNullOrEmpty(s_fail))
                                            {


                                                sb_fail.Append(s_fail);
                                            }



                                            // listSucsessed holds only this line's result, so the
                                            // events below receive just the elements changed by
                                            // this line.
                                            if (listSucsessed != null)
                                            {
                                                listWithAddedSOLMEREN.AddRange(listSucsessed);
                                            }
                                        }

                                    // Structure subscribers get this line's ids and checked value
                                    // first, then the cost event gets the same ids.
                                    if (NavigatorForm.formCreate)
                                    {
                                        SetToStructure.Invoke(listSucsessed, solmerenChecked, doc);

                                        onCountCost.Invoke(listSucsessed, doc);

                                    }

                                }
                                    
                              


                                catch (Exception)
                                {
                                    

                                    if (!(onlyVisible == true))
                            {
                                sb_fail.Append("\n" + id + "  " + solmeren);
                            }
                            
                                }
                            }
                    }
                    }

                // All lines are committed together, so earlier successes stay even when later
                // lines fail.
                t.Commit();
                
                // countAdded counts ids added across all lines, so an element written by two lines
                // is counted twice.
                countAdded = listWithAddedSOLMEREN.Count;

                // The failure text is offered for saving only; Yes writes it with
                // Class1.SaveTextToFile.
                if (!string.IsNullOrEmpty(sb_fail.ToString()))
                {
                    DialogResult dr = System.Windows.Forms.MessageBox.Show("Не получилось установить свойство АВС для некоторых элементов." +
"\nСохранить информацию о элементах в  файле?", "АВС", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr == DialogResult.Yes)
                    {
                        Class1.SaveTextToFile(sb_fail.ToString());
                        sb_fail.Clear();
                    }
                    else
                    {
                        // Whichever button is chosen, the failure text is cleared, and the count
                        // message follows either way.
                        if (dr == DialogResult.No)
                        {
                            sb_fail.Clear();
                        }
                    }
                }


                System.Windows.Forms.MessageBox.Show("Установлено значение АВС для  " + countAdded.ToString() + " элементов");
                // All written elements become the selection.
                uidoc.Selection.SetElementIds(listWithAddedSOLMEREN);
                listWithAddedSOLMEREN.Clear();
                
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            catch (Exception)
            {
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            return Autodesk.Revit.UI.Result.Succeeded;

            

           
        }


        /// <summary>
        /// These events are static, so handlers are shared by all instances and stay attached until
        /// removed; they are invoked directly.
        /// </summary>
        public delegate void ForStructure(List<ElementId> list, string valueSOLMEREN, Document doc);
        public static event ForStructure SetToStructure;
        public delegate void MethodContainer(List<ElementId> list, Document doc);
        public  static event MethodContainer onCountCost;

        /// <summary>
        /// Applies the same value to every element in listEl, in list order, through
        /// ToNewFormat.SetSOLMERENNewFormat.
        /// </summary>
        public void SetFromOldFormat(ExternalCommandData cData, string val, List<Element> listEl)
        {
            foreach(Element el in listEl)
            {
                ToNewFormat.SetSOLMERENNewFormat(cData, el, val);
            }
        }


        /// <summary>
        /// Returns true only when each non-empty '?'-separated part contains one of the markers
        /// "*0", "*1" to "*4" or either "*C" form. For "a*1?b", the part "b" has none, so the
        /// result is false; an empty string gives true.
        /// </summary>
        private static bool isNewFormat(string s)
        {
            foreach (string part in s.Split('?'))
            {
                if (!string.IsNullOrEmpty(part) && !part.Contains("*0") && !part.Contains("*C") && !part.Contains("*С") && !part.Contains("*1") && !part.Contains("*2") && !part.Contains("*3") && !part.Contains("*4"))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Writes solmeren to each element of listEl in its own transaction and returns the error
        /// text, or null when the user chooses to leave. listSucsessed gets the ids where both
        /// writes worked. listEl must not be empty, since its first element supplies the document
        /// and the parameter check.
        /// </summary>
        static string SetDataElementStorage(ExternalCommandData cData, List<Element> listEl, string solmeren, out List<ElementId> listSucsessed)
        {
            Guid newGuid = new Guid("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
            InstanceBinding instanceBinding = null;
            Autodesk.Revit.DB.Definition myDefinition = null;

            
            SetSOLMERENMain setSOLMERENMain = new SetSOLMERENMain();
            StringBuilder sb = new StringBuilder();
            listSucsessed = new List<ElementId>();



            // Two forms of the value are used: solmerenText, kept through SOLMERENForDataStorage,
            // and the GetStringForSetElement form, written to the parameter and passed to the
            // events.
            solmeren = Class1.CheckStringSOLMERENCorrectFormat(solmeren);
            string solmerenWoBeginEndAndConsistHostParam = SetSOLMERENMain.GetStringForSetElement(solmeren);
            string id = string.Empty;
            int startInd = solmeren.IndexOf("*#");
            int endInd = -1;

            // A "*#...#" segment holds an id to replace per element. In "X*#1234#Y", startInd is 1
            // and the closing '#' is at 7, so id is "1234"; only ids longer than three characters
            // are replaced below.
            if (startInd != -1)
            {
                endInd = solmeren.IndexOf('#', startInd + 2);
                if (endInd != -1)
                {
                    id = solmeren.Substring(startInd + 2, endInd - startInd - 2);
                }

            }
            string solmerenText = string.Empty;




            Autodesk.Revit.DB.Element element = listEl.First();
            Autodesk.Revit.DB.Document doc = listEl.First().Document;


            // The parameter is looked up by GUID on the first element only; if missing, it is
            // created and bound through SetSOLMERENMain before this method's transaction starts.
            if (element.get_Parameter(newGuid) == null)
            {

                myDefinition = setSOLMERENMain.InsertPropertySOLMEREN(element, cData, out instanceBinding);

                if (myDefinition == null)
                {

                    sb.Append("\n" + element.Id);
                    sb.Append("  Не установлен параметр АВС");
                    return sb.ToString();


                }
                setSOLMERENMain.InsertParametrSOLMERENTransaction(myDefinition, instanceBinding, doc);
            }

            using (Transaction t = new Transaction(doc, "Импорт значения АВС"))
            {
                t.Start();
                foreach (Element elem in listEl)
                {


                    ElementId groupId = elem.GroupId;

                    // A GroupId of -1 means no group. Without earlier consent the user is asked
                    // first. Yes ungroups and remembers the choice, and the same element
                    // continues. No then offers to leave, which returns null, or to skip just this
                    // element.
                    if (groupId.IntegerValue != -1)
                    {

                        if (ungroupYes == false)
                        {

                            DialogResult dr = MessageBox.Show("Для назначения свойства АВС необходимо разгруппировать группы","АВС", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                            if (dr == DialogResult.Yes)
                            {
                                ungroupYes = true;
                                Group group = doc.GetElement(groupId) as Group;
                                group.UngroupMembers();

                            }
                            else
                            {
                                if (dr == DialogResult.No)
                                {
                                    DialogResult resExit = MessageBox.Show("Выйти из режима импорта данных?", "АВС", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                    if (resExit == DialogResult.Yes)
                                    {
                                        return null;
                                    }
                                    else
                                    {
                                        if (resExit == DialogResult.No)
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }

                        }

                        else
                        {
                            Group group = doc.GetElement(groupId) as Group;
                            group.UngroupMembers();
                        }
                    }

                    // solmerenText is rebuilt for each element with the embedded id replaced by
                    // that element's own id.
                    try
                    {
                        if (!string.IsNullOrEmpty(id) && id.Length > 3)
                        {
                            solmerenText = solmeren.Replace(id, elem.Id.ToString());
                        }
                        else
                        {
                            solmerenText = solmeren;
                        }
                        Parameter parameter = Class1.GetParameterSOLMEREN(elem);

                        Guid guidCost = new Guid("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");
                        Parameter parameterCost = elem.get_Parameter(guidCost);



                        SOLMERENForDataStorage solmeRenForDataStorage = new SOLMERENForDataStorage();
                        bool isStored = solmeRenForDataStorage.StoreSOLMEREN(elem, solmerenText);
                        // Both writes must succeed before the element is listed and its cost
                        // parameter, when present, reset to 0. An exception adds the element id to
                        // the error text and skips the events.
                        bool isSet = parameter.Set(solmerenWoBeginEndAndConsistHostParam);
                        if (isStored && isSet)
                        {
                            listSucsessed.Add(elem.Id);
                            if (parameterCost != null)
                            {
                                parameterCost.Set(0);
                            }
                        }
                    }

                    catch (Exception)
                    {
                        

                        sb.Append("\n" + elem.Id);
                        sb.Append("  Не записано свойство АВС");
                        continue;
                    }

                    // Events fire per element, while the transaction is still open.
                    if (NavigatorForm.formCreate)

                    {
                        List<ElementId> singleElemList = new List<ElementId> { elem.Id };
                        onCountCost.Invoke(singleElemList, doc);
                        SetToStructure.Invoke(singleElemList, solmerenWoBeginEndAndConsistHostParam, doc);
                        
                    }

                }

                // Set just before Commit so failure messages are cleared if the commit ends in a
                // rollback.
                FailureHandlingOptions failOpt = t.GetFailureHandlingOptions();
                failOpt.SetClearAfterRollback(true);
                t.SetFailureHandlingOptions(failOpt);

                t.Commit();



            }
            return sb.ToString();
        }




        /// <summary>
        /// Parses a whole file of "id?value" lines into a map sorted by id. The text is read at
        /// once, and "?\n?" is joined first, so "12?\n?abc" becomes "12?abc". Each value keeps its
        /// '?', so "12?abc" gives key 12 and value "?abc". A line without '?' returns null and
        /// drops all earlier lines. Lines with an empty id are skipped, and a non-numeric or
        /// repeated id sends the line to sb.
        /// </summary>
        public static SortedDictionary<int, string> ReadSOLMERENFromFile(string nameFile, out StringBuilder sb)
        {
            SortedDictionary<int, string> result = new SortedDictionary<int, string>();
            sb = new StringBuilder();

            using (StreamReader reader = new StreamReader(nameFile, Encoding.Default))
            {
                while (reader.EndOfStream != true)
                {
                   string input = reader.ReadToEnd().Trim();

                    if (input.Contains("?\n?"))
                    {
                        input = input.Replace("?\n?", "?");
                    }

                    string[] st = input.Split('\n');

                    foreach (string s in st)
                    {

                        try
                        {
                            int index = s.IndexOf('?');
                            if (index == -1)
                            {
                                
                                return null;
                            }
                            char[] id = new char[index];
                            char[] solmeren = new char[s.Count() - index];
                            s.CopyTo(0, id, 0, index);
                            s.CopyTo(index, solmeren, 0, (s.Count() - index));

                            if (!string.IsNullOrEmpty(new string(id)))
                            {
                                result.Add(Convert.ToInt32(new string(id)), new string( solmeren));
                                
                            }

                        }
                        catch (Exception) 
                        {
                            sb.Append("\n");
                            sb.Append(s);
                        }


                    }


                }
               

            }
            return result;
        }






        /// <summary>
        /// Walks every parameter binding of the document and returns the categories of the binding
        /// whose definition is named "АВС".
        /// </summary>
        static CategorySet CreateCSBinding(UIApplication uiApp, Document doc)
        {
            string appPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6).Replace("\\", "/");
            string commandPath = appPath + "/SharedParams.txt";


            DefinitionBindingMapIterator iter = doc.ParameterBindings.ForwardIterator();
            ElementBinding eleBinding = null;
            CategorySet myCatSet = uiApp.Application.Create.NewCategorySet();
            iter.Reset();
            List<string> forms = new List<string>();
            while (iter.MoveNext())
            {
                Definition def = iter.Key;
                eleBinding = (iter.Current as ElementBinding);
               
                // A later match overwrites an earlier one, so the last such binding wins; with
                // none, the new empty set from above is returned.
                if (def.Name.Equals("АВС"))
                {
                   
                    myCatSet = eleBinding.Categories;
                }

            }

            return myCatSet;

        }



    }
}
