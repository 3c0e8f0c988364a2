/*
 * Imports cost values from an XML file with the .rcfx extension into a shared currency parameter
 * on Revit elements, and clears that value on request. CostExecute has Cost pick and parse the
 * file into a dictionary of element-id text to summed cost. Inside one transaction it writes each
 * value through SetCostElements, which first binds the shared parameter from SharedParams.txt
 * beside the add-in assembly when an element lacks it. CostClearExecute passes the current
 * selection to Cost.ClearCost, which gathers elements with a filled cost, treats stacked walls and
 * their members through SOLMERENStackedWall, confirms with dialogs and then blanks or zeros the
 * values. A Cost instance holds per-element state (el, cost, cData, def, binding) that
 * SetCostElements fills before InsertPropertyCost, InsertParametrCostTransaction and
 * setValueCostTransaction read it, so those calls must keep that order.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Globalization;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.Attributes;
using System.Xml;

#endregion

namespace SOLMEREN
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for the command, so Execute starts
    /// and commits its own.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
    class CostExecute : IExternalCommand
    {
        /// <summary>
        /// Handlers receive the ids that received a value and the document they belong to.
        /// </summary>
        public delegate void MethodContainer(List<ElementId> list, Document doc);

        /// <summary>
        /// Raised only after a successful commit and only while NavigatorForm.formCreate is true;
        /// being static, subscriptions outlive a single command run.
        /// </summary>
        public static event MethodContainer onCount;



        /// <summary>
        /// File choice and parsing run before any transaction starts, so an empty file name ends
        /// the command with Failed and leaves the model untouched. Each parsed entry is then
        /// written inside one transaction, failures are gathered into a report, and on commit the
        /// written elements are selected.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            // This instance lives for the whole run: OpenReadFileRFCX fills its tempNode and
            // sbError, which the loop and the report below read.
            Cost cost = new Cost(doc);
            List<ElementId> ids = new List<ElementId>();

            // Returns false only when no file name was chosen. Exceptions from parsing the XML are
            // not caught here and leave Execute.
            if (cost.OpenReadFileRFCX() == false)
            {
                System.Windows.Forms.MessageBox.Show("Файл импорта стоимости не найден");
                return Result.Failed;
            }

            // Collects ids whose write threw an exception, and later the parse errors from
            // cost.sbError.
            StringBuilder sbError = new StringBuilder();

            // One transaction spans every element, so the parameter bindings and all values are
            // committed or rolled back together. setValueCostTransaction opens its subtransactions
            // inside it.
            using (Transaction t = new Transaction(doc, "Установка значения сметной стоимости АВС"))
            {
                t.Start();
                
                // Keys are the BIM_ID texts from the file and values are the costs already summed
                // per id.
                foreach (KeyValuePair<string,double> keyValuePair in cost.tempNode)
                {
                    string h = keyValuePair.Key;

                    // The key must be the integer text of an element id, e.g. "123456" becomes
                    // ElementId 123456.
                    ElementId id = new ElementId(Convert.ToInt32(h));

                    // Ids from the file that do not exist in this document are skipped without
                    // being counted or reported.
                    if (doc.GetElement(id) != null)
                    {
                        string docName = cost.doc.Title;

                        try
                        {
                            cost.cost = keyValuePair.Value;
                            // Only elements whose parameter Set returned true are counted and
                            // later selected. A false result is dropped silently, while an
                            // exception puts the id into the report.
                            if (cost.SetCostElements(id, commandData, keyValuePair.Value) == true)
                            {
                                ids.Add(id);
                            }
                        }
                        catch (Exception)
                        {
                            sbError.Append("\n" + h);
                        }
                    }
                }
                // Appended after the per-element failures, so the report lists write failures
                // first and XML items that could not be read after them.
                sbError.Append(cost.sbError);

                // The report prompt appears while the transaction is still open, before Commit.
                if (sbError.ToString() != String.Empty)
                {
                    DialogResult dialogResult = MessageBox.Show("Не удалось установить значение сметной стоимости АВС для некоторых элементов .\nСохранить информацию в текстовом файле?", "Сметная стоимость АВС", MessageBoxButtons.YesNo,MessageBoxIcon.Warning);

                    if (dialogResult == System.Windows.Forms.DialogResult.Yes)
                    {
                        try
                        {
                            // If saving the report fails, the user sees a message and the import
                            // still goes on to commit.
                            Class1.SaveTextToFile(sbError.ToString());
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Файл не записан", "SOLMEREN");
                        }
                    }
                }

                // SetClearAfterRollback(true) clears failure messages if Revit rolls the
                // transaction back, rather than leaving them to be shown.
                FailureHandlingOptions failOpt = t.GetFailureHandlingOptions();
                t.SetFailureHandlingOptions(failOpt.SetClearAfterRollback(true));

                if (t.Commit() == TransactionStatus.Committed)
                {
                    System.Windows.Forms.MessageBox.Show("Установлено значение сметной стоимости АВС для  " + ids.Count().ToString() + " элементов");
                    // Selecting the written elements shows the user which elements received a
                    // value.
                    uidoc.Selection.SetElementIds(ids);
                    if (NavigatorForm.formCreate)
                    {
                        onCount.Invoke(ids, doc); 
                    }
                    return Result.Succeeded;
                 
                 
                }
                else
                {
                    return Result.Failed;
                }
            }
 
         }

        /// <summary>
        /// Returns one element: the current selection when it holds exactly one id, otherwise one
        /// the user picks. Pressing Esc during a pick gives null, so callers must handle null.
        /// </summary>
        public Element SelectElement(UIApplication uiApp)
        {
            try
            {
                Document doc = uiApp.ActiveUIDocument.Document;
                Selection sel = uiApp.ActiveUIDocument.Selection;
                ICollection<ElementId> selectedId = uiApp.ActiveUIDocument.Selection.GetElementIds();

                List<ElementId> iDs = new List<ElementId>();
                List<Element> elementsReinforck = new List<Element>();

                // With nothing selected, the user is asked to pick one element.
                if (selectedId.Count == 0)
                {
                    Reference curElemInstReference = sel.PickObject(ObjectType.Element, "Выберите элемент.");



                    selectedId.Add((doc.GetElement(curElemInstReference).Id));
                }
                else if (selectedId.Count > 1)
                {
                    // With several elements selected, the user is warned and the picked element
                    // replaces the whole selection list.
                    MessageBox.Show("Необходимо выбрать один элемент", "SOLMEREN");
                    Reference curElemInstReference = sel.PickObject(ObjectType.Element, "Выберите элемент.");
                    selectedId.Clear();

                    selectedId.Add((doc.GetElement(curElemInstReference).Id));


                }

                return doc.GetElement(selectedId.First());
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // PickObject throws OperationCanceledException when the user presses Esc; it is
                // mapped to null here.
                return null;
            }
        }

    }
    /// <summary>
    /// Clears the cost of the selected elements through Cost.ClearCost. Any exception, including a
    /// cancelled pick, ends the command with Failed.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
    class CostClearExecute : IExternalCommand
    {

        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            try
            {
                UIApplication uiApp = commandData.Application;
                UIDocument uiDoc = uiApp.ActiveUIDocument;
                Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
                Document doc = uiDoc.Document;
                ICollection<ElementId> ids = uiDoc.Selection.GetElementIds();
                // ClearCost returns false when the first dialog is cancelled, when some values
                // could not be cleared, or when notifying the navigator throws.
                if (ids != null && Cost.ClearCost(uiApp, ids.ToList()))
                {
                    return Result.Succeeded;
                }
                else
                {
                    return Result.Failed;
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Failed;
            }
            catch (Exception)
            {
                return Result.Failed;
            }
        }

    }

    /// <summary>
    /// Holds the state of one import (file text, parsed costs, errors) and of the element being
    /// written (el, cost, cData, def, binding). It also has the static clearing routine.
    /// </summary>
    class Cost
    {
        public string fname = null;
        public string line = null;
        public double cost;
        public static event MethodContainer onCount;
        public List<ElementId> ids;
        public Element el;
        public Document doc;
        /// <summary>
        /// Same GUID as in stringSharedParams, so get_Parameter(guidCost) finds the parameter once
        /// it is bound from the shared file.
        /// </summary>
        private Guid guidCost = System.Guid.Parse("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");
        /// <summary>
        /// Group name under which the definition is looked up in SharedParams.txt.
        /// </summary>
        private const string kSharedParamsGroupSOLMEREN = "SOLMEREN_Parameters";
        /// <summary>
        /// Parameter name. It is also used to find the existing binding by name in the document's
        /// ParameterBindings.
        /// </summary>
        private const string kSharedParams = "Сметная стоимость АВС";
        /// <summary>
        /// Tab-separated line in Revit shared-parameter file format. It is appended when the group
        /// exists but lacks the definition, and its GUID and name must match the two values above.
        /// </summary>
        private const string stringSharedParams = "PARAM\tbe5a7083-0811-40b2-a346-8e3ddb9aa2aa\tСметная стоимость АВС\tCurrency\t\t1\t1\t\t1";


        /// <summary>
        /// Built by InsertPropertyCost; it is null when the shared file is missing or the element's
        /// category cannot be resolved.
        /// </summary>
        public InstanceBinding binding;
        public ExternalCommandData cData;
        public Definition def;
        /// <summary>
        /// Filled by GetCostFromFile: element-id text mapped to the summed cost of all its items.
        /// </summary>
        public Dictionary<string, double> tempNode;

        public StringBuilder sbError;

        /// <summary>
        /// This is a different delegate type from CostExecute.MethodContainer with the same
        /// signature, so Cost.onCount and CostExecute.onCount are separate events that need
        /// separate subscriptions.
        /// </summary>
        public delegate void MethodContainer(List<ElementId> list, Document doc);

        public Cost(Document doc)
        {
            this.doc = doc;
        }

        /// <summary>
        /// Two ways in. A non-empty selection is filtered to elements with a filled cost. An empty
        /// one asks: Yes takes every element Class1 reports with a cost, No picks one element,
        /// Cancel returns false. After a count confirmation, one transaction clears the values.
        /// Returns true when there was nothing to clear or clearing finished without errors.
        /// </summary>
        public static bool ClearCost(UIApplication uiApp, List<ElementId> ja) //обработка удаления параметра стоимости у выбранных элементов
        {

            // iDs is the list that is confirmed, cleared, passed to onCount and finally selected.
            List<ElementId> iDs = new List<ElementId>();
            List<ElementId> iDs2 = new List<ElementId>();

            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            Selection sel = uiDoc.Selection;

            // Same GUID as the guidCost field, repeated because a static method cannot reach
            // instance fields.
            Guid guidCost = System.Guid.Parse("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");

            Reference curElemInstReference = null;

            #region есть ли элементы из выделенного
            if (ja.Count != 0)
            {
                foreach (ElementId id in ja)
                {
                    Element elementClear = doc.GetElement(id);
                    // A stacked wall and each of its members are checked separately, and continue
                    // skips the generic check below for them.
                    if (SetSOLMERENMain.GetBuiltInCategory(elementClear.Category) == (BuiltInCategory.OST_StackedWalls))
                    {
                        Wall wall = elementClear as Wall;

                        if (wall != null)
                        {
                            if (!string.IsNullOrEmpty(Class1.GetStringParameterSOLMEREN(wall)))
                            {
                                // GroupId -1 means the wall is not in a group. Only ungrouped
                                // walls enter iDs, the list the clearing loop works through.
                                if (wall.GroupId.IntegerValue == -1) iDs.Add(wall.Id);
                                else iDs2.Add(wall.Id);
                            }

                        }

                        // Each member is tested by its own value but sorted by the parent stacked
                        // wall's GroupId.
                        foreach (ElementId it in wall.GetStackedWallMemberIds())
                        {
                            if (!string.IsNullOrEmpty(Class1.GetStringParameterSOLMEREN(doc.GetElement(it))))
                            {
                                if (wall.GroupId.IntegerValue == -1) iDs.Add(it);
                                else iDs2.Add(it);
                            }
                        }
                        continue;
                    }
                    else if (SetSOLMERENMain.GetBuiltInCategory(elementClear.Category) == BuiltInCategory.OST_Walls)
                    {
                        Wall wall = elementClear as Wall;

                        if (wall != null && wall.IsStackedWallMember)
                        {
                            // A member whose stored text is filled is taken and skips the generic
                            // check. A member with empty text falls through to
                            // Class1.GetStringCost.
                            if (!string.IsNullOrEmpty(new SOLMERENStackedWall().GetTextSOLMEREN(wall)))//если несоставная, то этот параметр не работает
                            {
                                if (wall.GroupId.IntegerValue == -1) iDs.Add(wall.Id);
                                else iDs2.Add(wall.Id);
                                continue;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(Class1.GetStringCost(elementClear)))
                    {
                        // Both branches add the id the same way, once, so generic models get no
                        // separate handling.
                        if (SetSOLMERENMain.GetBuiltInCategory(elementClear.Category) == BuiltInCategory.OST_GenericModel)
                        {
                            if (!iDs.Contains(id)) iDs.Add(id);
                        }
                        else
                            if (!iDs.Contains(id)) iDs.Add(id);
                    }
                }
            }
            #endregion

            #region колличество выделенных элементов ==0
            else if (ja.Count == 0)
            {

                // Closing the dialog counts as Cancel because AllowCancellation is set.
                TaskDialogResult tResult = new TaskDialog("Диалог") { TitleAutoPrefix = false, Title = "АВС", AllowCancellation = true, MainContent = "Очистить значение параметра Сметной стоимиости у всех элементов проекта?", CommonButtons = TaskDialogCommonButtons.Cancel | TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No }.Show();
                if (tResult == TaskDialogResult.No)
                {
                    // Pressing Esc here throws OperationCanceledException out of ClearCost, and
                    // CostClearExecute catches it.
                    curElemInstReference = sel.PickObject(ObjectType.Element, "Выберите элемент");
                    Element elementClear = doc.GetElement(curElemInstReference);

                    // Unlike the selection branch, a picked stacked wall and its members are
                    // tested with Class1.GetStringCost.
                    if (SetSOLMERENMain.GetBuiltInCategory(elementClear.Category) == (BuiltInCategory.OST_StackedWalls))
                    {
                        Wall wall = elementClear as Wall;

                        if (!string.IsNullOrEmpty(Class1.GetStringCost(wall)))
                        {
                            iDs.Add(wall.Id);
                        }

                        foreach (ElementId it in wall.GetStackedWallMemberIds())
                        {
                            if (!string.IsNullOrEmpty(Class1.GetStringCost(doc.GetElement(it))))
                            {
                                iDs.Add(it);
                            }
                        }
                    }
                    else if (SetSOLMERENMain.GetBuiltInCategory(elementClear.Category) == BuiltInCategory.OST_Walls && (elementClear as Wall).IsStackedWallMember) // так как у составной стены нет параметра, он появляется только при обработке каждой стены составной
                    {
                        Wall wall = elementClear as Wall;

                        if (!string.IsNullOrEmpty(new SOLMERENStackedWall().GetTextSOLMEREN(wall)))//если несоставная, то этот параметр не работает
                        {
                            iDs.Add(wall.Id);
                        }
                        iDs.Add(wall.Id);
                    }
                    else if (!string.IsNullOrEmpty(Class1.GetStringCost(elementClear)))
                    {

                        iDs.Add(elementClear.Id);
                    }

                    // When the picked element holds no cost, the user is told and true is
                    // returned, so the command reports success.
                    if (iDs.Count == 0)
                    {
                        TaskDialog.Show("SOLMEREN", "У выбранных элементов отсутствует заполненный параметр Сметной стоимиости");
                        return true;
                    }

                }
                else if (tResult == TaskDialogResult.Yes)
                {
                    // Yes takes every id Class1 returns, with no further per-element filtering
                    // here.
                    iDs = Class1.GetAllElementsIdViewWithCost(doc).ToList();
                }
                else if (tResult == TaskDialogResult.Cancel)
                {
                    return false;
                }
            }
            #endregion

            List<Element> readOnlyElement = new List<Element>();
            string errorClear = string.Empty;

            TaskDialog taskDialogClear = new TaskDialog("Диалог");
            taskDialogClear.TitleAutoPrefix = false;
            taskDialogClear.Title = "АВС";
            taskDialogClear.AllowCancellation = true;

            // An empty list from either path ends with a message and true, without opening a
            // transaction.
            if (iDs.Count == 0)
            {
              
                 System.Windows.Forms.MessageBox.Show("Отсутствуют элементы с заполненным параметром Сметной Стоимости АВС", "SOLMEREN");
                return true;
            }
            taskDialogClear.MainContent = "Будет очищенно значение параметра  Сметной Стоимости АВС у " + iDs.Count.ToString() + " элементов";

            taskDialogClear.CommonButtons = TaskDialogCommonButtons.Cancel | TaskDialogCommonButtons.Yes;

            TaskDialogResult tInfoFamilyClear = taskDialogClear.Show();

            // Cancelling the count confirmation returns true and changes nothing.
            if (tInfoFamilyClear == TaskDialogResult.Cancel)
            {
                return true;
            }
            #region Очистка                
            else if (tInfoFamilyClear == TaskDialogResult.Yes)
            {
                

                {

                    // Each element is handled in its own try, so a failure skips only that element
                    // and the transaction still reaches Commit.
                    Transaction transactionClear = new Transaction(doc, "Очистить значение параметра  Сметной Стоимости АВС");
                    transactionClear.Start();

                    foreach (ElementId id in iDs)
                    {
                        try
                        {
                            Element el = doc.GetElement(id);
                        

                            SOLMERENStackedWall solmerenStackedWall = new SOLMERENStackedWall();
                            // The parameter is read by GUID before the category checks; the wall
                            // branches below do not use it.
                            Parameter param = el.get_Parameter(guidCost);
                            // For a stacked wall, the wall and each filled member get an empty
                            // string through StoreDataInWall instead of a parameter write.
                            if (SetSOLMERENMain.GetBuiltInCategory(el.Category) == BuiltInCategory.OST_StackedWalls)
                            {
                                Wall wall = el as Wall;

                                if (wall != null && !string.IsNullOrEmpty(Class1.GetStringCost(wall)))
                                {
                                    solmerenStackedWall.StoreDataInWall(wall, string.Empty);
                                }

                                foreach (ElementId it in wall.GetStackedWallMemberIds())
                                {
                                    if (!string.IsNullOrEmpty(Class1.GetStringCost(doc.GetElement(it))))
                                    {
                                        solmerenStackedWall.StoreDataInWall(doc.GetElement(it) as Wall, string.Empty);
                                    }
                                }
                                continue;
                            }

                            // Members of a stacked wall are cleared through their stored text, not
                            // through the shared parameter.
                            if (SetSOLMERENMain.GetBuiltInCategory(el.Category) == BuiltInCategory.OST_Walls)
                            {
                                Wall wall = el as Wall;

                                if (wall != null && wall.IsStackedWallMember) // так как у составной стены нет параметра, он появляется только при обработке каждой стены составной
                                {
                                    solmerenStackedWall.StoreDataInWall(wall, string.Empty);

                                    continue;
                                }
                            }

                            // Read-only parameters are listed by element name in errorClear, which
                            // later makes ClearCost return false and offer to save the list.
                            if (param.IsReadOnly)
                            {
                                readOnlyElement.Add(el);
                                errorClear += "\n\t" + el.Name;
                            }
                            else if (!(param.IsReadOnly))
                            {
                                InternalDefinition paramVari = param.Definition as InternalDefinition;
                                // True when the definition's VariesAcrossGroups does not fit this
                                // element. For example, a grouped element with VariesAcrossGroups
                                // false switches it to true so this instance can hold its own
                                // value. An ungrouped element with it true turns it off for the
                                // whole definition.
                                if ((el.GroupId.IntegerValue != -1 && !paramVari.VariesAcrossGroups) || (el.GroupId.IntegerValue == -1 && paramVari.VariesAcrossGroups))
                                {
                                    if (paramVari != null)
                                    {
                                        if (el.GroupId.IntegerValue != -1)
                                            paramVari.SetAllowVaryBetweenGroups(doc, true);
                                        else paramVari.SetAllowVaryBetweenGroups(doc, false);
                                    }
                                }


                                // Clearing writes zero rather than removing the value, so a
                                // cleared element shows 0.
                                param.Set(0);
                            }
                           
                        }
                      

                        catch (Exception)
                        {

                            continue;
                        }
                    }
                    transactionClear.Commit();

                    try
                    {
                        if (NavigatorForm.formCreate)
                        {
                            // Raises Cost.onCount with every id in the list, including those
                            // skipped by an exception or found read-only. If a handler throws,
                            // ClearCost returns false after the commit.
                            onCount.Invoke(iDs, doc);
                        }
                          
                    }
                    catch (Exception)
                    {
                        return false;
                    }

                }

            }
            #endregion

            #region заполнение-обработка для элементов с которых не удалось очистить       
            // errorClear is filled only by the clearing loop. Any text here returns false whatever
            // the user answers, and the selection is left unchanged.
            if (!string.IsNullOrEmpty(errorClear))
            {
                TaskDialog taskDialogError = new TaskDialog("АВС");
                taskDialogError.Title = "АВС";
                taskDialogError.TitleAutoPrefix = false;
                taskDialogError.AllowCancellation = true;
                taskDialogError.MainContent = "У некоторых элементов не был очищен параметр Сметной стоимиости АВС. Сохранить сведения об этих элементах?";
                taskDialogError.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;

                TaskDialogResult tErrorResult = taskDialogError.Show();

                if (tErrorResult == TaskDialogResult.Yes)
                {
                    Class1.SaveTextToFile(errorClear);
                }
                return false;
            }
            #endregion
            // Selects every listed id so the user sees which elements were processed.
            uiApp.ActiveUIDocument.Selection.SetElementIds(iDs);
            return true;
        }

        /// <summary>
        /// Lets the user choose an .rcfx file, reads it whole as UTF-8 into line, and parses it
        /// with GetCostFromFile. Returns false only for an empty or blank name, as when the dialog
        /// is closed without a choice.
        /// </summary>
        public bool OpenReadFileRFCX() //открытие и проверка на корректность файла импорта
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "Текстовый файл|*.rcfx";
            dialog.ShowDialog();
            fname = dialog.FileName; //записываем имя открываемого файла
            StringBuilder strBuild = new StringBuilder();
            // A cancelled dialog leaves FileName empty, which ends here.
            if (string.IsNullOrEmpty(fname) | string.IsNullOrWhiteSpace(fname)) return false;
            if (File.Exists(fname))
            {
                using (StreamReader reader = new StreamReader(fname, Encoding.UTF8))
                {
                    while (!reader.EndOfStream)
                    {
                        // ReadToEnd consumes the whole stream, so the loop body runs once.
                        line = reader.ReadToEnd(); //записываем данные из файла в переменную line
                    }
                }
            }
            // Parsing errors such as malformed XML are not caught here and reach the caller.
            GetCostFromFile(line);
            return true;
        }

        /// <summary>
        /// Expects a root element with SourceInformation children whose children hold Item
        /// elements. Each Item with LevelType "5" gives a BIM_ID, an EstimLink and a Volume. The
        /// item's cost is computed from the EstimateInformation section and summed per BIM_ID.
        /// tempNode and sbError are replaced on each call.
        /// </summary>
        public void GetCostFromFile(string line)
        {

            StringBuilder sbLocal = new StringBuilder();

            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            doc.XmlResolver = null;
            doc.LoadXml(line);
            XmlElement node = doc.DocumentElement;

            System.Globalization.NumberFormatInfo format = new NumberFormatInfo();
            // The first character of the current culture's currency decimal separator, e.g. ','
            // under ru-RU. It is passed on for parsing every Volume and Cost value.
            char separator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0];

            XmlNodeList nodelist = node.SelectNodes("SourceInformation");

            Dictionary<string, double> temp = new Dictionary<string, double>();

            foreach (XmlNode not1 in nodelist)
            {

                foreach (XmlNode secon in not1)
                {
                    foreach (XmlNode thir in secon.SelectNodes("Item"))
                    {
                        XmlAttributeCollection attrCol = thir.Attributes;
                        // Items with any other LevelType are ignored.
                        if (attrCol.GetNamedItem("LevelType").Value == "5") //работаем только с ресурсом
                        {
                            // BIM_ID is read before the try so the error message can name the
                            // element.
                            string IdInfo = attrCol.GetNamedItem("BIM_ID").Value;

                            try
                            {
                                double tempPrice = 0;

                                // A missing attribute or a value that cannot be converted lands in
                                // the catch below; the item is reported and adds nothing.
                                string EstimLink = attrCol.GetNamedItem("EstimLink").Value;
                                double VolumeItem = Class1.ConvertToDoubleSeparator(attrCol.GetNamedItem("Volume").Value, separator, format);

                                tempPrice = GetCostFromEstimateInformation(doc, EstimLink, VolumeItem, separator);

                                // Costs of items sharing a BIM_ID are summed, e.g. items of 150
                                // and 250 for "1001" leave 400 under that key.
                                if (temp.ContainsKey(IdInfo))
                                {
                                    double tempStr;
                                    temp.TryGetValue(IdInfo, out tempStr);
                                    tempStr += tempPrice;
                                    temp.Remove(IdInfo);
                                    temp.Add(IdInfo, tempStr);

                                }
                                else
                                {
                                    temp.Add(IdInfo, tempPrice);
                                }
                            }
                            catch (Exception)
                            {
                                sbLocal.Append("\nОшибка в  XML-документе  на элементе " + IdInfo);
                            }
                        }
                    }
                }
            }
            this.sbError = sbLocal;
            this.tempNode = temp;
        }

        /// <summary>
        /// Scans every child of each EstimateInformation element for an ID equal to estimLink and
        /// returns the item's share of that estimate's cost. For example, estimate Volume 10 and
        /// Cost 5000 with item Volume 2 gives 2 / 10 × 5000 = 1000. Returns 0 when no entry
        /// matches.
        /// </summary>
        private double GetCostFromEstimateInformation(XmlDocument docX, string estimLink, double volumeItem, char separator)
        {
            XmlNodeList nodelist = docX.DocumentElement.SelectNodes("EstimateInformation");

            foreach (XmlNode not in nodelist)
            {
                foreach (XmlNode attr in not.ChildNodes)
                {
                    XmlAttributeCollection attrCol = attr.Attributes;
                    if (attrCol.GetNamedItem("ID").Value == estimLink)
                    {
                        double volumeEstimate = Class1.ConvertToDoubleSeparator(attrCol.GetNamedItem("Volume").Value, separator, new NumberFormatInfo());

                        double tempInt = 0f;

                        // When either volume is zero there is no division, and the search goes on
                        // to later entries with the same ID.
                        if ((volumeEstimate != 0) && (volumeItem != 0))
                        {
                            double coefficient = volumeItem / volumeEstimate;

                            double costEstimate = Class1.ConvertToDoubleSeparator(attrCol.GetNamedItem("Cost").Value, separator, new NumberFormatInfo());
                            tempInt = coefficient * costEstimate;
                            return tempInt;
                        }
                    }

                }
            }

            return 0.0;
        }

        /// <summary>
        /// Stores val, cData and the element. Builds and inserts a binding only when the element
        /// lacks the parameter, then writes the value and returns the result of that write. The
        /// element is fetched from the active document in cData, not from this.doc.
        /// </summary>
        public bool SetCostElements(ElementId id, ExternalCommandData cData, double val)
        {
            Document doc = cData.Application.ActiveUIDocument.Document;

            this.cost = val;
            this.cData = cData;
            el = doc.GetElement(id);

            // Presence is checked by GUID, so elements whose category is already bound skip the
            // binding step.
            if (el.get_Parameter(guidCost) == null)
            {
                InsertPropertyCost();
                InsertParametrCostTransaction();
            }

            return setValueCostTransaction();
        }

        /// <summary>
        /// Finds SharedParams.txt beside the add-in assembly and loads the cost definition into
        /// def, appending it to the file if missing. It then makes an instance binding covering the
        /// categories already bound under kSharedParams plus this element's category. On any
        /// failure binding is left null.
        /// </summary>
        public void InsertPropertyCost()
        {
            UIApplication uiApp = cData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;

            doc = uiDoc.Document;

            string sharedParametersPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6).Replace("\\", "/") + "/SharedParams.txt";

            if (!File.Exists(sharedParametersPath)) //проверка на наличие файла с параметрами в каталоге плагина
            {
                TaskDialog.Show("SOLMEREN", "Не найден файл 'SharedParams.txt");
                binding = null;
                def = null;

                return;
            }

            DefinitionBindingMapIterator iterator = doc.ParameterBindings.ForwardIterator();
            ElementBinding elementBind = null;

            CategorySet categoryCompStruct = uiApp.Application.Create.NewCategorySet();
            iterator.Reset();

            List<string> declaredParameter = new List<string>();

            // Keeps the categories of the existing binding with the same name, so the new binding
            // extends it rather than replacing it. If several definitions share the name, the last
            // one iterated wins.
            while (iterator.MoveNext())
            {
                Definition temp_def = iterator.Key;
                elementBind = (ElementBinding)iterator.Current;

                if (temp_def.Name.Equals(kSharedParams))
                {
                    categoryCompStruct = elementBind.Categories;
                }
            }

            // This changes the application's shared-parameter file setting for the session; the
            // OpenSharedParameterFile calls below read this file.
            doc.Application.SharedParametersFilename = sharedParametersPath;

            DefinitionGroup dg = doc.Application.OpenSharedParameterFile().Groups[kSharedParamsGroupSOLMEREN];

            def = dg.Definitions[kSharedParams];

            // When the group lacks the definition, the PARAM line is appended and the file
            // reopened to obtain it.
            if (def == null)
            {
                using (StreamWriter stream = new StreamWriter(sharedParametersPath, true))
                {
                    stream.WriteLine(stringSharedParams);
                }
                def = doc.Application.OpenSharedParameterFile().Groups[kSharedParamsGroupSOLMEREN].Definitions[kSharedParams];
            }


            ElementId type = el.GetTypeId();

            try
            {
                Category cat = null;
                try
                {
                    // Elevation markers are bound by their own category.
                    if (SetSOLMERENMain.GetBuiltInCategory(el.Category) == BuiltInCategory.OST_Elev)
                    {
                        cat = el.Category; //Для марок видов категория элемента, а не категории материала
                    }
                    else
                    {
                        var catElement = SetSOLMERENMain.GetBuiltInCategory(el.Category);

                        // Stacked walls are bound through the Walls category.
                        if (catElement == BuiltInCategory.OST_StackedWalls)
                        {
                            catElement = BuiltInCategory.OST_Walls;
                        }
                        CategorySet catSetPipe = uiApp.Application.Create.NewCategorySet();

                        cat = uiApp.ActiveUIDocument.Document.Settings.Categories[catElement];
                    }
                }
                catch (Exception)
                {
                    binding = null;
                    return;
                }
                if (cat == null)
                {
                    binding = null;
                }

                // The element's category is added to the categories collected above before the
                // binding is created.
                categoryCompStruct.Insert(cat);
                binding = doc.Application.Create.NewInstanceBinding(categoryCompStruct);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                binding = null;
            }
            catch (Exception)
            {
                binding = null;
            }
        }

        /// <summary>
        /// Insert adds a new binding and returns false when the definition is already bound;
        /// ReInsert then replaces that binding with the widened category set. Any exception gives
        /// false.
        /// </summary>
        public bool InsertParametrCostTransaction()
        {
            BindingMap map = doc.ParameterBindings;
            try
            {
                if (map.Insert(def, binding))
                {
                    return true;
                }
                if (map.ReInsert(def, binding))
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Finds the bound definition by name to get its InternalDefinition and adjusts
        /// VariesAcrossGroups in a SubTransaction when needed. It then writes cost and returns
        /// Set's result, or false on an exception. A SubTransaction needs an open transaction, so
        /// this runs only inside CostExecute's transaction.
        /// </summary>
        public bool setValueCostTransaction()
        {
            try
            {
                Document doc = el.Document;

                // The parameter is fetched first because SetCostElements has already bound it by
                // this point.
                Parameter param = el.get_Parameter(guidCost);

                SOLMERENForDataStorage solmeRenForData = new SOLMERENForDataStorage();

                BindingMap elementParams = doc.ParameterBindings;
                Definition group_paramCost = null;

                StringBuilder strBuild = new StringBuilder();

                DefinitionBindingMapIterator iteratorParams = elementParams.ForwardIterator();

                iteratorParams.Reset();
                while (iteratorParams.MoveNext())
                {
                    Definition temp_def = iteratorParams.Key;
                    ElementBinding elementBind = (ElementBinding)iteratorParams.Current;

                    if (temp_def.Name.Equals(kSharedParams))
                    {
                        group_paramCost = temp_def;

                        elementBind = (ElementBinding)iteratorParams.Current;
                    }
                }
                InternalDefinition paramVari = group_paramCost as InternalDefinition;

                // Same group rule as in ClearCost: the definition is switched to fit this element
                // before the write.
                if ((el.GroupId.IntegerValue != -1 && !paramVari.VariesAcrossGroups) || (el.GroupId.IntegerValue == -1 && paramVari.VariesAcrossGroups))
                {
                    SubTransaction t = new SubTransaction(doc);
                    {
                        t.Start();
                        if (paramVari != null)
                        {
                            if (el.GroupId.IntegerValue != -1)
                                paramVari.SetAllowVaryBetweenGroups(doc, true);
                            else paramVari.SetAllowVaryBetweenGroups(doc, false);
                        }
                        t.Commit();
                    }
                }
                // A cost equal to -1 is not written and yields false.
                if (cost != -1)
                {
                    return param.Set(cost);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }



    }

    public class CreateElements
    {
        /// <summary>
        /// Copies the element inside the active document and returns the first new id. CopyElement
        /// treats the XYZ as a translation, not a target point. It must run inside an open
        /// transaction.
        /// </summary>
        public static ElementId ColumnCopy(Element elem)
        {

            Document doc = elem.Document;
            // The crop box extents are in the view's own coordinates.
            BoundingBoxXYZ boxZ = doc.ActiveView.CropBox;

            XYZ max = boxZ.Max;
            XYZ min = boxZ.Min;

            // Offset vector: X is the crop box minimum plus 10 internal units (feet); Y and Z are
            // the box midpoints.
            XYZ origanal = new XYZ(min.X + 10, (max.Y + min.Y) / 2, (max.Z + min.Z) / 2);

            List<ElementId> ids = new List<ElementId>();


            ICollection<ElementId> idCopy = ElementTransformUtils.CopyElement(doc, elem.Id, origanal);

            return idCopy.First();
        }

    }
}
