/*
 * Works out the АВС parameter text for a picked Revit element and writes it to the element, and to
 * the rebars it hosts, together with a raw copy kept through SOLMERENForDataStorage. SelectElement
 * yields the element, and InsertPropertySOLMEREN followed by InsertParametrSOLMERENTransaction or
 * InsertParametrABCforTrans binds the shared parameter to its category. GetSOLMERENStringForInsert
 * then builds JSON through Json, sends it to ABCKBConnector.SOLMERENForm, writes the "arm_"
 * segments to rebars and returns the display text. The setSOLMEREN* methods write that text; names
 * with "Transaction" open their own transaction, while the "Without" variants need one already
 * open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Reflection;
using VCRevitRibbonUtil;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Attributes;
using System.Text;



namespace SOLMEREN
{
    /// <summary>
    /// Instance state is only the two list fields. The static helpers and setters often create a
    /// fresh SetSOLMERENMain, so nothing carries between calls except the static SetToStructure
    /// event.
    /// </summary>
    internal class SetSOLMERENMain
    {
        /// <summary>
        /// Group in the shared parameters file from which InsertPropertySOLMEREN takes the
        /// definition named kSharedParams.
        /// </summary>
        private const string kSharedParamsGroupSOLMEREN = "SOLMEREN_Parameters";
        /// <summary>
        /// Parameter name compared against binding-map definitions throughout this class, and also
        /// used as the stacked-wall dialog title. string.Equals is ordinal, so case and script must
        /// match exactly.
        /// </summary>
        private const string kSharedParams = "АВС";
        /// <summary>
        /// Raw category value that InsertPropertySOLMEREN treats as walls, replacing it with
        /// OST_Walls before it looks up the document category.
        /// </summary>
        private const BuiltInCategory kCategoryAsWalls = (BuiltInCategory)(-2003500);

        private List<string> LayersName = new List<string>();
        /// <summary>
        /// Ids of rebars that the instance SetParamRabar wrote successfully, accumulated per
        /// instance across calls.
        /// </summary>
        private List<ElementId> listSettedSOLMEREN = new List<ElementId>();

        #region P.Invoke
      
        /// <summary>
        /// Метод  P/Invoke, который  используется для трансляции строки через DLL "SOLMEREN_KB_CONNECTOR"
        /// </summary>
        /// <param name="path">Путь к папке с DLL. Без него работать не будет :) </param>
        /// <param name="InputParam">Строка АВС</param>
        /// <param name="OutputP">Выход функции</param>
        /// <returns></returns>  
        [DllImport("solmeren_kb_connector.dll", CharSet = CharSet.Unicode)]
        public static extern bool SOLMEREN_TRANSLATE_PARAM([MarshalAs(UnmanagedType.LPWStr)]string path, 
                                                      [MarshalAs(UnmanagedType.LPWStr)]string InputParam, 
                                                      [MarshalAs(UnmanagedType.SysUInt)]out IntPtr OutputP);
        /// <summary>
        ///  Метод  P/Invoke, который  используется для назначения статуса в формах TaskDialog
        /// </summary>
        /// <param name="hWnd">Указатель на окно</param>
        /// <param name="text">Строка, которая будет записана в статус-бар</param>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int SetWindowText(IntPtr hWnd, string lpString);
        /// <summary>
        /// Finds a child window of hwndParent by class and title, starting after hwndChildAfter
        /// (IntPtr.Zero starts at the first child), and returns IntPtr.Zero when none matches.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
        /// <summary>
        /// Метод  P/Invoke, который  используется для назначения статуса в формах TaskDialog
        /// </summary>
        /// <param name="mainWindow">Указатель на окно, в котором будет добавлен текст</param>
        /// <param name="text">Строка, которая будет записана в статус-бар</param>
        /// 
        public static void SetStatusText(IntPtr mainWindow, string text)
        {
            // Looks for the first direct child of class msctls_statusbar32 whose title equals the
            // empty string passed here.
            IntPtr m_TimerTextHandle = FindWindowEx(mainWindow, IntPtr.Zero, "msctls_statusbar32", "");
            // When no such child exists the call does nothing, so windows without a status bar
            // raise no error.
            if (m_TimerTextHandle != IntPtr.Zero)
            {
                SetWindowText(m_TimerTextHandle, text);
            }
        }
        #endregion
        /// <summary>
        /// Метод для ручного выбора элемента модели,
        /// a также проверит, был ли выбран элемент ранее.
        /// </summary>
        /// <param name="uiApp">Ссылка на объект UIApplication</param>
        /// <returns>Выбранный элемент</returns>
        public Element SelectElement(UIApplication uiApp)
        {
            // A pick the user cancels ends in the catch with null; other exceptions are not caught
            // and reach the caller.
            try
            {
                Document doc = uiApp.ActiveUIDocument.Document;
          
                Selection sel = uiApp.ActiveUIDocument.Selection;

                ICollection<ElementId> selection = uiApp.ActiveUIDocument.Selection.GetElementIds();

  
                // The count of pre-selected elements decides the prompt. Exactly one is used as
                // is, while zero or more than one leads to PickObject.
                switch (selection.Count)
                {
                    case 0:
                        {
                            // The picked reference's element id becomes the only entry, so First()
                            // below returns it.
                            Reference selRef = sel.PickObject(ObjectType.Element, "Выберите элемент.");
                            selection.Add(doc.GetElement(selRef).Id);
                            break;
                        }
                    case 1:
                        {
                            break;
                        }
                    // With several elements selected the user is warned and must pick again. The
                    // collection is cleared so that First() returns the picked element and not an
                    // earlier one.
                    default:
                        {
                            MessageBox.Show("Необходимо выбрать один элемент", "SOLMEREN");
                            Reference selRef = sel.PickObject(ObjectType.Element, "Выберите элемент.");
                            selection.Clear();
                            selection.Add(doc.GetElement(selRef).Id);
                            break;
                        }
                }
                // In every branch that reaches here the collection holds the element to return.
                return doc.GetElement(selection.First());
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return null;
            }
        }
        /// <summary>
        /// Метод установки в элементе модели параметра общего пользования АВС.
        /// </summary>
        /// <param name="elemPick">Элемент</param>
        ///<param name="cData"> Переменная команды</param>
        ///<param name="binding"> Параметр привязки типа элемента(или категории)</param>

        /// <returns>Определение параметра</returns>
        public Definition InsertPropertySOLMEREN(Element elemPick, ExternalCommandData cData, out InstanceBinding binding)
        {
            UIApplication uiapp = cData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Document doc = uidoc.Document;
            Selection sel = uiapp.ActiveUIDocument.Selection;
            Autodesk.Revit.DB.View view = doc.ActiveView;

            // The shared parameters file is expected beside this assembly. CodeBase is a file URI;
            // after GetDirectoryName the first six characters (the "file:\" prefix) are cut, and
            // backslashes become forward slashes before SharedParams.txt is appended.
            string nameExecutable = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
            string sfpath = Path.GetDirectoryName(nameExecutable).Substring(6).Replace("\\", "/") + "/SharedParams.txt";

            // Without the file, the method stops before changing the application's
            // shared-parameter setting and returns null with a null binding.
            if (!File.Exists(sfpath))
            {
                TaskDialog.Show("SOLMEREN", "Не найден файл 'SharedParams.txt");
                binding = null; return null;
            }

            // Walks all bindings. When a definition named kSharedParams is already bound, its
            // category set is reused so the new binding extends it instead of replacing it. If
            // several match, the last one's categories win; if none match, the empty set from
            // NewCategorySet is used.
            DefinitionBindingMapIterator iterator = doc.ParameterBindings.ForwardIterator();
            ElementBinding elementBinding = null;
            CategorySet categories = uiapp.Application.Create.NewCategorySet();

            iterator.Reset();

            while (iterator.MoveNext())
            {
                Definition definition = iterator.Key;
                elementBinding = (ElementBinding)iterator.Current;

                if (definition.Name.Equals(kSharedParams))
                {
                    categories = elementBinding.Categories;
                }
            }
            // This sets the shared parameters file for the whole Revit application session, not
            // only for this document.
            doc.Application.SharedParametersFilename = sfpath;
            // This method only prepares the definition and binding. Binding happens later in
            // InsertParametrSOLMERENTransaction or InsertParametrABCforTrans.
            Definition definitionToReturn = doc.Application.OpenSharedParameterFile().Groups.get_Item(kSharedParamsGroupSOLMEREN).Definitions.get_Item(kSharedParams);

            ElementId id = elemPick.GetTypeId();
            Type elType = elemPick.GetType();

            try
            {
                Category category = null;
                try
                {
                    // Model groups keep their own Category object. Every other category is
                    // resolved through the document's category settings by built-in id, with
                    // kCategoryAsWalls mapped to OST_Walls first.
                    if (GetBuiltInCategory(elemPick.Category) == BuiltInCategory.OST_IOSModelGroups)
                    {
                        category = elemPick.Category;
                    }
                    else
                    {
                        BuiltInCategory catElemPick = GetBuiltInCategory(elemPick.Category);
                        if (catElemPick == kCategoryAsWalls)
                        {
                            catElemPick = BuiltInCategory.OST_Walls;
                        }

                        // If this lookup throws, the inner catch reports the element and returns
                        // null; if it yields null, the check below does the same.
                        category = uiapp.ActiveUIDocument.Document.Settings.Categories.get_Item(catElemPick);

                    }
                }
                catch (System.Exception)
                {
                    // The message names the category when one was resolved, otherwise the element
                    // id.
                    if (category != null)
                    {
                        MessageBox.Show("Невозможно назначить свойство АВС категории " + category, "SOLMEREN");
                    }
                    else
                    {
                        MessageBox.Show("Невозможно назначить свойство АВС категории элемента " + elemPick.Id.ToString(), "SOLMEREN");
                    }
                    binding = null;
                    return null;
                }

                if (category == null)
                {
                    MessageBox.Show("Невозможно назначить свойство АВС категории элемента " + elemPick.Id.ToString(), "SOLMEREN");
                    binding = null;
                    return null;
                }
                // Adds the element's category to the reused or new set; a category already present
                // leaves the set unchanged.
                categories.Insert(category);
                // The instance binding covers every category in the set, so categories bound
                // earlier stay bound when the binding is later re-inserted.
                binding = app.Create.NewInstanceBinding(categories);

                return definitionToReturn;
            }
            // null if cancelled
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                binding = null;
                return null;
            }
            catch (System.Exception ex)
            {
                binding = null;
                return null;
            }
        }
        /// <summary>
        /// Метод получения строки для АВС-записи
        /// </summary>
        /// <param name="elemPick">Элемент модели</param>
        /// <param name="cData">Переменная команды</param>
        /// <param name="valStorage">Строка  в DataStorage</param>
        /// <param name="isSetRebar">Установлена ли строка для общих пользования на арматуру</param>
        /// <returns>Строка  в формате String</returns>
        /// 
   
        public string GetSOLMERENStringForInsert(Element elemPick, ExternalCommandData cData, out string valStorage, out bool isSetRebar)
        {
            // Returns the display text for the parameter, with valStorage set to the raw text for
            // DataStorage. It returns "-1" when the connector reports failure, or in the
            // multi-layer case when the category cannot take bound parameters. Fabric categories
            // with no connector output get an empty string. Cancel, error or empty JSON give null.
            isSetRebar = false;
            
            try
            {
                UIDocument uidoc = cData.Application.ActiveUIDocument;

                IList<CompoundStructureLayer> CSLL = null;
                Document doc = elemPick.Document;
                
                string SOLMERENStrVal = string.Empty;


                // Current value of the parameter; a value in the old format is recognised by the
                // "RVT_" marker.
                Parameter p = Class1.GetParameterSOLMEREN(elemPick);
                if (p != null)
                {
                    SOLMERENStrVal = p.AsString();
                }
                
                if (string.IsNullOrEmpty(SOLMERENStrVal))
                {
                    SOLMERENStrVal = string.Empty;
                }

                // Меняем формат 
                if (!string.IsNullOrEmpty(SOLMERENStrVal) && SOLMERENStrVal.Contains("RVT_"))
                {
                    string solmerenStingNewFormat = string.Empty;
                    string strABCsetToForShare = string.Empty;
                    try
                    {
                       
                        solmerenStingNewFormat = ToNewFormat.SetNewFormat(cData, elemPick).Trim();
                        strABCsetToForShare = GetStringForSetElement(solmerenStingNewFormat);
                    }
                    catch (Exception)
                    {
                        solmerenStingNewFormat = string.Empty;
                        strABCsetToForShare = string.Empty;
                    }
                    if (!string.IsNullOrEmpty(solmerenStingNewFormat))
                    {
                        SOLMERENForDataStorage cfds = new SOLMERENForDataStorage();
                        // Transactions are opened here and again at the end, so no transaction may
                        // be active in the document when this method is called; otherwise Start
                        // throws and the outer catch returns null.
                        Transaction trans = new Transaction(doc, "Смена формата строки АВС");
                        trans.Start();
                        p.Set(strABCsetToForShare);
                        cfds.StoreSOLMEREN(elemPick, solmerenStingNewFormat);
                        trans.Commit();
                        SOLMERENStrVal = strABCsetToForShare;
                    }
                }
                // Проверяем, составная ли система:
                bool isMultiLayers = IsMultiLayers(doc, elemPick, out CSLL);
                string SOLMERENDataStorage = string.Empty;
                valStorage = string.Empty;
                string messSOLMEREN = string.Empty;
                string rebarData = string.Empty;

                if (isMultiLayers)
                {
                    string jsonString = string.Empty;
                    StringBuilder forCurve = new StringBuilder();
                    var jsonClass = new Json();
                    
                    // A failure while building the JSON is swallowed; jsonString stays empty and
                    // the method falls back to the current parameter value below.
                    try
                    {
                        jsonString = jsonClass.GetJsonMulty(elemPick, CSLL, cData, true, Class1.GetStringParameterSOLMEREN(elemPick));
                    }
                    catch (System.Exception ex)
                    { }
                    
                    // Rebar groups from groupRebarsParameter take priority; groupRebars is used
                    // only when that list is missing or empty. Both lists, and listRebarArea, are
                    // read from jsonClass after the JSON call.
                    List<GroupRebar> listRebarsParameter = jsonClass.groupRebarsParameter;
                    if (listRebarsParameter == null || jsonClass.groupRebarsParameter.Count == 0)
                        listRebarsParameter = jsonClass.groupRebars;

                    // Every id of every rebar group, then every area id, is appended as ";id". For
                    // ids 5 and 7 the result is ";5;7", which goes to the connector as rebarData.
                    if (listRebarsParameter != null && listRebarsParameter.Count != 0)
                    {
                        foreach (var item in listRebarsParameter)
                        {
                            foreach (var elemId in item.listId)
                            {
                                forCurve.Append(";" + elemId);
                            }
                        }
                    }
                    List<ElementId> listElIds = jsonClass.listRebarArea;
                    if (listElIds != null)
                    {
                        foreach (ElementId elId in listElIds)
                        {
                            forCurve.Append(";" + elId);
                        }
                    }
               
                    if (forCurve.Length != 0)
                    {
                        rebarData = forCurve.ToString();
                    }
                    
                    if (!String.IsNullOrEmpty(jsonString))
                    {

                        // A connector result of -1 aborts with "-1". On success,
                        // SOLMERENDataStorage holds the raw '?'-separated text and messSOLMEREN
                        // any text to save in the document settings.
                        if (ABCKBConnector.SOLMERENForm(doc, jsonString.Trim(), rebarData, out SOLMERENDataStorage, out messSOLMEREN) == -1)
                        {
                            return "-1";
                        }
                        valStorage = SOLMERENDataStorage;
                        // For fabric categories an empty connector result means there is nothing
                        // to assign; the empty string is returned before any settings are saved.
                        if (CategoriesSOLMEREN.IsCategoryContainFabric(elemPick.Category) && string.IsNullOrEmpty(SOLMERENDataStorage))
                        {
                            return string.Empty;
                        }
                        // Segments tagged "arm_" belong to rebars. They are removed from
                        // valStorage and written to the rebars in a separate transaction;
                        // isSetRebar reports whether that commit succeeded.
                        if (SOLMERENDataStorage.Contains("arm_"))
                        {
                            Dictionary<ElementId, string> dictRebarSOLMEREN = new Dictionary<ElementId, string>();
                            valStorage = GetStringElementWithRebar(elemPick, SOLMERENDataStorage, out dictRebarSOLMEREN);

                            var set = SetSOLMERENRebarINElement(cData, dictRebarSOLMEREN, listRebarsParameter, jsonClass.listRebarArea);
                            if (set)
                            {
                                isSetRebar = true;
                            }
                            else
                            {
                                MessageBox.Show("Не установлено свойство АВС для арматур типа " + elemPick.GetTypeId().ToString());
                            }
                        }
                        // Categories that cannot take bound parameters get "-1".
                        // setSOLMERENTransaction reads this as: store DataStorage only and leave
                        // the parameter untouched.
                        if (elemPick.Category.AllowsBoundParameters)
                        {
                            SOLMERENDataStorage = GetStringForSetElement(valStorage);
                        }
                        else
                        {
                            SOLMERENDataStorage = "-1";
                        }                  
                        
                    }
                    else
                    {
                        // With no JSON, the current stored value and the parameter text are handed
                        // back unchanged, and the settings save at the end is skipped.
                        valStorage = Class1.GetStringParameterSOLMEREN(elemPick);
                        return SOLMERENStrVal;
                    }
              }
                else if ( elemPick.GetType() == typeof(Stairs))
                {
                    var jsonStairsClass = new Json();
                    string jsonStairsString = jsonStairsClass.GetJsonStairs(elemPick, cData, Class1.GetStringParameterSOLMEREN(elemPick));
                    if (!String.IsNullOrEmpty(jsonStairsString))
                    {
                       // On connector failure the stairs keep their existing values, instead of
                       // the "-1" the other branches return.
                       if (ABCKBConnector.SOLMERENForm(doc, jsonStairsString, String.Empty, out SOLMERENDataStorage, out messSOLMEREN) == -1)
                        {
                            valStorage = Class1.GetStringParameterSOLMEREN(elemPick);
                            SOLMERENDataStorage = SOLMERENStrVal;
                        }
                        else
                        {
                            valStorage = SOLMERENDataStorage;
                            SOLMERENDataStorage = GetStringForSetElement(valStorage);
                        }

                    }
                    else
                    {
                        // Empty stairs JSON gives null for both outputs.
                        valStorage = null;
                        return null;
                    }
                }
                else if (!isMultiLayers)
                {
                    // All other elements: parameters are collected into a string and turned into a
                    // dictionary for the JSON builder. A "-1" from the collector, or an exception,
                    // returns null.
                    string stringElement = "";
                    try
                    {
                        stringElement = Class1.CollectParametersForSOLMEREN(cData, elemPick, false, string.Empty, Class1.Action.@set);
                    }
                    catch (System.Exception ex)
                    {
                        return null;
                    }
                    if (stringElement == "-1")
                    {
                        return null;
                    }
                    var jsonClass = new Json();

                    Dictionary<string, string> dictionaryParameters = Class1.GetDictionaryParameters(stringElement);
                    string solmerenForSecondPart = Class1.GetStringParameterSOLMEREN(elemPick);
                    string jsonString = jsonClass.GetJson(elemPick, dictionaryParameters, true, solmerenForSecondPart);

                    List<GroupRebar> listRebarsParameter = jsonClass.groupRebarsParameter;
                    if (listRebarsParameter == null || jsonClass.groupRebarsParameter.Count == 0)
                        listRebarsParameter = jsonClass.groupRebars;

                    StringBuilder forCurve = new StringBuilder();
                    if (listRebarsParameter != null && listRebarsParameter.Count != 0)
                    {
                        foreach (var item in listRebarsParameter)
                        {
                            foreach (var elemId in item.listId)
                            {
                                forCurve.Append(";" + elemId);
                            }
                        }
                    }

                    List<ElementId> listElIds = jsonClass.listRebarArea;
                    if (listElIds != null)
                    {                       
                        foreach (ElementId elId in listElIds)
                        {
                            forCurve.Append(";" + elId);
                        }
                    }
                    if (!String.IsNullOrEmpty(jsonString))
                    {

                        // Same rebar id list and connector call as the multi-layer path. Here the
                        // id string is passed even when it is empty.
                        if (ABCKBConnector.SOLMERENForm(doc, jsonString, forCurve.ToString(), out SOLMERENDataStorage, out messSOLMEREN) == -1)
                        {
                            return "-1";
                        }
                        
                        // Fabric areas keep the whole connector output. Every other category has
                        // its "arm_" segments split off and written to rebars; with no such
                        // segment the dictionary is empty, and all groups and fabric sheets are
                        // then cleared with empty values.
                        if (GetBuiltInCategory(elemPick.Category) == BuiltInCategory.OST_FabricAreas)
                        {
                            valStorage = SOLMERENDataStorage; 
                        }
                        else
                        {
 
                            Dictionary<ElementId, string> dictRebarSOLMEREN = new Dictionary<ElementId, string>();
                            valStorage = GetStringElementWithRebar(elemPick, SOLMERENDataStorage, out dictRebarSOLMEREN);

                            StringBuilder tt = new StringBuilder();
                            foreach (KeyValuePair<ElementId, string> item in dictRebarSOLMEREN)
                            {
                                tt.Append("\n" + item.Key?.ToString() + "  " + item.Value);
                            }
                            var set1 = SetSOLMERENRebarINElement(cData, dictRebarSOLMEREN, listRebarsParameter, jsonClass.listRebarArea);
                            if (set1)
                            {
                                isSetRebar = true;
                            }
                            else
                            {
                                MessageBox.Show("Не установлено свойство АВС для арматур элемента типа " + elemPick.GetTypeId().ToString());
                            }
                        }
                        // When the category neither allows bound parameters nor already has the
                        // parameter, SOLMERENDataStorage keeps the raw connector output and is
                        // returned as is.
                        if (elemPick.Category.AllowsBoundParameters)
                        {
                            SOLMERENDataStorage = GetStringForSetElement(valStorage);
                        }
                        else if (Class1.GetParameterSOLMEREN(elemPick) != null)
                        {
                            SOLMERENDataStorage = GetStringForSetElement(valStorage);
                        }

                    }
                    else
                    {
                        valStorage = null;
                        return null;
                    }
                }
              
                // RebarSOLMEREN is constructed only after rebar values were committed.
                if (isSetRebar)
                {
                    new RebarSOLMEREN(elemPick);
                }
                // Connector messages are saved through AdnSettingsDataStorageHelper in their own
                // transaction; an empty message still opens and commits an empty transaction.
                AdnSettingsDataStorageHelper settings = new AdnSettingsDataStorageHelper(doc);
                using (Transaction tranz = new Transaction(doc, "Сохранение настроек"))
                {
                    tranz.Start();
                    if (!string.IsNullOrEmpty(messSOLMEREN))
                    {
                        settings.Write(messSOLMEREN);
                    }
                    tranz.Commit();
                }
                return SOLMERENDataStorage;
            }
            // null if cancelled
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                valStorage = null;
                return null;
            }
            catch (ExceptionSOLMEREN ex)
            {
                valStorage = null;
                return null;
            }
            catch (Exception ex)
            {
                valStorage = null;
                return null;
            }
        }
        /// <summary>
        /// Метод выполнения транзакции для установки параметра для элемента модели
        /// Первый из двух методов, необходим для того, чтобы не подгружать параметр АВС много раз, 
        /// если происходит назначение для большого кол-ва элементов
        /// </summary>
        /// <param name="def">Параметр</param>
        /// <param name="binding">Значение привязки типа элемена/категории</param>
        /// <param name="doc">Документ</param>
        /// <returns>Статус транзакции</returns>
        public TransactionStatus InsertParametrSOLMERENTransaction(Definition def, InstanceBinding binding, Document doc)
        {
            // Insert returns false when the definition is already bound, and ReInsert then
            // replaces the old binding with the new category set. If both fail, or anything
            // throws, Error is returned without Commit, and disposing the started transaction
            // rolls it back.
            using (Transaction t = new Transaction(doc, "Установление значения АВС"))
            {
                BindingMap map = doc.ParameterBindings;
                try
                {
                    t.Start();
                    if (map.Insert(def, binding))
                    {
                        return t.Commit();
                    }
                    else
                    {
                        if (map.ReInsert(def, binding))
                        {
                            return t.Commit();
                        }
                        else
                        {
                            return TransactionStatus.Error;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    return TransactionStatus.Error;
                }
            }
        }
        /// <summary>
        /// Метод вставки параметра АВС , без своей транзакции
        /// </summary>
        /// <param name="def">Определение параметра</param>
        /// <param name="binding">Привязка к категории</param>
        /// <param name="doc">Документ</param>
        /// <returns>Статус операции Result</returns>
        public bool InsertParametrABCforTrans(Definition def, InstanceBinding binding, Document doc)
        {

            // Same Insert-then-ReInsert rule as the transactional version, but the caller must
            // already have a transaction open, so many elements can be bound inside one
            // transaction.
            BindingMap map = doc.ParameterBindings;
            try
            {
                if (map.Insert(def, binding))
                {
                    return true;
                }
                else
                {
                    if (map.ReInsert(def, binding))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                return false;
            }

        }
        /// <summary>
        /// Метод выполнения транзакции для установки значения параметра АВС элементу модели
        /// </summary>
        /// <param name="elemPick">Элемент модели</param>
        /// <param name="val">Строка для установки</param>
        /// <param name="valStorage">Строка для установки DD</param>
        /// <returns>Статус транзакции</returns>
        public TransactionStatus setSOLMERENTransaction(Element elemPick, string val, string valStorage)    
        {
            try
            {
                Document doc = elemPick.Document;
                Parameter parameterSOLMEREN = Class1.GetParameterSOLMEREN(elemPick);

                SOLMERENForDataStorage cfds = new SOLMERENForDataStorage();
                // Параметр, свойство без привязки к категории SOLMEREN
                Definition definition = null;
           

                // Finds the bound definition named kSharedParams. If none exists, intDef below is
                // null and the group-variance step is skipped.
                DefinitionBindingMapIterator iterator = doc.ParameterBindings.ForwardIterator();

                iterator.Reset();
                while (iterator.MoveNext())
                {
                    Definition currDefinition = iterator.Key;
                    ElementBinding currElementBinding = (ElementBinding)iterator.Current;
                    if (currDefinition.Name.Equals(kSharedParams))
                    {
                        definition = currDefinition;
                        currElementBinding = (ElementBinding)iterator.Current;
                      
                    }
                }
              
             
                // The value is written to the parameter found by this GUID, not by name; the
                // parameter found by guidCost is reset alongside it.
                Guid guid = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
                Guid guidCost = Guid.Parse("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");
                using (Transaction transaction = new Transaction(doc, "Установка значения АВС"))
                {
                    transaction.Start();
                    Autodesk.Revit.DB.InternalDefinition intDef = definition as Autodesk.Revit.DB.InternalDefinition;
                    // A grouped element (GroupId not -1) needs the definition to vary across
                    // groups, and an ungrouped one needs it not to. Only a mismatch calls
                    // SetAllowVaryBetweenGroups, and a null intDef makes both comparisons false.
                    if (elemPick.GroupId.IntegerValue != -1 && intDef?.VariesAcrossGroups == false
                        || elemPick.GroupId.IntegerValue == -1 && intDef?.VariesAcrossGroups == true)
                    {

                        // The variance change runs in a SubTransaction nested inside the open
                        // transaction.
                        SubTransaction subtrans = new SubTransaction(doc);
                        subtrans.Start();
                        if (intDef != null)
                        {
                            if (elemPick.GroupId.IntegerValue != -1)
                            {
                                intDef.SetAllowVaryBetweenGroups(doc, true);
                            }
                            else
                            {
                                intDef.SetAllowVaryBetweenGroups(doc, false);
                            }
                        }
                        subtrans.Commit();
                    }

                    Parameter parameterCost = elemPick.get_Parameter(guidCost);
                    // DataStorage is written first and regardless of val, so a "-1" from
                    // GetSOLMERENStringForInsert still stores the raw text.
                    cfds.StoreSOLMEREN(elemPick, valStorage);
                    // The parameter is written only for values other than "-1", and guidCost is
                    // reset to 0 only when that write succeeds.
                    if (val != "-1")
                    {
                        // An element without the GUID parameter throws here. The outer catch turns
                        // that into Error, and the disposed transaction rolls back, including the
                        // DataStorage write.
                        if (elemPick.get_Parameter(guid).Set(val))
                        {
                            if (parameterCost != null)
                            {
                                parameterCost.Set(0);
                            }
                        }
                    }
                                    
                    // Failures raised during commit are cleared if the transaction ends up rolled
                    // back.
                    FailureHandlingOptions failOpt = transaction.GetFailureHandlingOptions();
                    transaction.SetFailureHandlingOptions(failOpt.SetClearAfterRollback(true));
                    return transaction.Commit();
                }
            }
            catch (System.Exception ex)
            {
                return TransactionStatus.Error;
            }
        }
        /// <summary>
        /// Метод для установления значения параметра только в DataStorage (для мутных категорий)
        /// </summary>
        /// <param name="elemPick">Срелемент модели</param>
        /// <param name="valStorage">Строка АВС для установки</param>
        /// <returns>Статус транзакции</returns>
        public TransactionStatus setSOLMERENOnlyDataStorage(Element elemPick, string valStorage)
        {
            try
            {
                // The transaction is committed whether or not the store succeeded. The returned
                // status reflects isStored, not the result of Commit.
                Transaction transaction = new Transaction(elemPick.Document, "Установка значения АВС");
                transaction.Start();
                SOLMERENForDataStorage cfds = new SOLMERENForDataStorage();
                bool isStored = cfds.StoreSOLMEREN(elemPick, valStorage);
                transaction.Commit();
                if (isStored)
                {
                    return TransactionStatus.Committed;
                }
                else
                {
                    return TransactionStatus.Error;
                }
            
            }
            catch (System.Exception ex)
            {
                return TransactionStatus.Error;
            }
        }
        /// <summary>
        /// Метод для установления значения параметра только в DataStorage (для мутных категорий)
        /// Экземпляры мутных категорий приходится назначать, оборачивая все парам в СВОИ транзакции
        /// </summary>
        /// <param name="elemPick">Элемент модели</param>
        /// <param name="valStorage">Строка АВС для установки</param>
        /// <returns>Статус транзакции</returns>
        public TransactionStatus setSOLMERENOnlyDataStorageForCategory(Element elemPick, string valStorage)
        {
            try
            {
                // Same steps as setSOLMERENOnlyDataStorage, but an exception is shown to the user
                // before Error is returned.
                Transaction transaction = new Transaction(elemPick.Document,"Мутные категории");
                transaction.Start();
                SOLMERENForDataStorage cfds = new SOLMERENForDataStorage();
                bool isStored = cfds.StoreSOLMEREN(elemPick, valStorage);
                transaction.Commit();
                if (isStored)
                {
                    return TransactionStatus.Committed;
                }
                else
                {
                    return TransactionStatus.Error;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("ex=" + ex.Message);
                return TransactionStatus.Error;
            }
        }
        /// <summary>
        /// Метод для установления значения параметра только в DataStorage (без транзакции)
        /// </summary>
        /// <param name="elemPick">Элемент модели</param>
        /// <param name="valStorage">Строка АВС для установки</param>
        /// <returns>Статус транзакции</returns>
        public bool setSOLMERENOnlyDataStorageWithoutTranz(Element elemPick, string valStorage)
        {
            try
            {
                // Needs a transaction already open; the result is StoreSOLMEREN's own success
                // flag, and any exception gives false.
                Document doc = elemPick.Document;
   
                SOLMERENForDataStorage cfds = new SOLMERENForDataStorage();
                if (cfds.StoreSOLMEREN(elemPick, valStorage))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                return false;
            }

        }
        /// <summary>
        /// Метод для ручного установления значения параметра (без транзакции)
        /// </summary>
        /// <param name="elemPick">Элемент модели</param>
        /// <param name="valStorage">Строка АВС для установки</param>
        /// <returns>Статус транзакции</returns>
        public bool setSOLMERENWithoutTransaction(Element elemPick, string val, string valStorage)
        {
            try
            {
                Document doc = elemPick.Document;
                
                SOLMERENForDataStorage cfds = new SOLMERENForDataStorage();
                // Параметр, свойство без привязки к категории
                Definition definition = null;
         
                Guid guidCost = Guid.Parse("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");

                // Definition lookup and group-variance adjustment match setSOLMERENTransaction,
                // but SetAllowVaryBetweenGroups is called directly in the caller's transaction.
                DefinitionBindingMapIterator iterator = doc.ParameterBindings.ForwardIterator();
                iterator.Reset();

                while (iterator.MoveNext())
                {

                    Definition currDefinition = iterator.Key;
                    ElementBinding currElementBinding = (ElementBinding)iterator.Current;
                    if (currDefinition.Name.Equals(kSharedParams))
                    {
                        definition = currDefinition;
                        currElementBinding = (ElementBinding)iterator.Current;
                     
                    }    
                }

               
                InternalDefinition intDef = definition as InternalDefinition;

                if (elemPick.GroupId.IntegerValue != -1 && intDef?.VariesAcrossGroups == false
                        || elemPick.GroupId.IntegerValue == -1 && intDef?.VariesAcrossGroups == true)
                {

                    if (intDef != null)
                    {
                        if (elemPick.GroupId.IntegerValue != -1)
                        {
                            intDef.SetAllowVaryBetweenGroups(doc, true);
                        }
                        else
                        {
                            intDef.SetAllowVaryBetweenGroups(doc, false);
                        }
                    }
                }

                Guid guid = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
                Parameter p = elemPick.get_Parameter(guid);
                // DataStorage is written before the parameter. If the element lacks the GUID
                // parameter, p is null, Set throws, and false is returned after the storage write
                // has already happened. That write is undone only if the caller rolls back. There
                // is no "-1" check here.
                bool isStored = cfds.StoreSOLMERENWithoutTrans(elemPick, valStorage);
                bool isSet = p.Set(val);
                // guidCost is set to 0 whether or not the main write succeeded, unlike in
                // setSOLMERENTransaction.
                Parameter parameterCost = elemPick.get_Parameter(guidCost);
                if (parameterCost != null)
                {
                    parameterCost.Set(0);
                }
                return isStored && isSet;
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Метод для ручного установления значения параметра (без транзакции) для группы
        /// </summary>
        /// <param name="elemPick">Элемент модели</param>
        /// <param name="val">Строка АВС для установки</param>
        /// <param name="valStorage">Строка АВС для установки DS</param>
        /// <returns>Статус транзакции</returns>
        public bool setSOLMERENWithoutTransaction(ElementGroup elemPick, string val, string valStorage, Document doc)
        {
            try
            {
               
                SOLMERENForDataStorage cfds = new SOLMERENForDataStorage();

                Guid guid = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
                Guid guidCost = Guid.Parse("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");

                // The element is resolved in the given document from the id field of elemPick; no
                // group-variance handling is done in this overload.
                Element elem = doc.GetElement(elemPick.id);
                Parameter p = elem.get_Parameter(guid);
                bool isStored = cfds.StoreSOLMERENWithoutTrans(elem, valStorage);
                bool isSet = p.Set(val);
                Parameter parameterCost = elem.get_Parameter(guidCost);
                if (parameterCost != null)
                {
                    parameterCost.Set(0);
                }
                return isStored && isSet;
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Метод для ручного установления значения параметра (без транзакции) т.е в транзакция - была создана выше для всех элементов
        /// </summary>
        /// <param name="elemPick"> Элемент модели</param>
        /// <param name="val">Строка АВС для установки</param>
        /// <param name="valStorage">Строка АВС для установки DS</param>
        /// <param name="internalDef">Определение параметра</param>
        /// <returns></returns>
        public bool setSOLMERENRebarWithoutTransaction(Element elemPick, string val, string valStorage, InternalDefinition internalDef)
        {
            try
            {
                Guid guidCost = Guid.Parse("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");

                Document doc = elemPick.Document;

                // The parameter comes from Class1.GetParameterSOLMEREN rather than the GUID
                // lookup. A null result throws at Set and returns false after DataStorage was
                // written.
                Parameter parameterSOLMEREN = Class1.GetParameterSOLMEREN(elemPick);

                SOLMERENForDataStorage cfds = new SOLMERENForDataStorage();
                bool isStored = cfds.StoreSOLMERENWithoutTrans(elemPick, valStorage); // Устанавливает Data storage без вызова транзакции
                bool isSet = parameterSOLMEREN.Set(val);
                Parameter parameterCost = elemPick.get_Parameter(guidCost);
                if (parameterCost != null)
                {
                    parameterCost.Set(0);
                }
                return isStored && isSet;
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Метод проверки, записана ли строка АВС новым форматом
        /// </summary>
        /// <param name="str">Строка АВС</param>
        /// <returns>true, если строка в новом формате</returns>
        private static bool isNewFormat(string str)
        {
            // True when '*' is followed anywhere by a digit 0 to 4: "a*3b" counts as new format,
            // while "a*5b" and "a*b" do not. A null str throws.
            return str.Contains("*0") || str.Contains("*1") || str.Contains("*2") || str.Contains("*3") || str.Contains("*4");
        }

        #region Своя реализация SOLMEREN for Stacked Wall
      
        /// <summary>
        /// Raised by both SetParamRabar overloads and by SetEmptyForRebars with the written element
        /// id, the display text and the document, only while NavigatorForm.formCreate is true.
        /// </summary>
        public static event ForStructure SetToStructure;
        public delegate void ForStructure(List<ElementId> list, string valueSOLMEREN, Document doc);
        public delegate void MethodContainer();

        #endregion

        #region Составная стена - вызывается без кнопки АВС
        /// <summary>
        /// Метод установки параметра АВС для слоистой стены по предыдущей реализации 
        /// (необходимо понимать, хотим ли мы по всему слою устанавливать параметр АВС) 
        /// </summary>
        /// <param name="cData"></param>
        /// <param name="elem"></param>
        public static void SOLMERENWallStackedOld(ExternalCommandData cData, Element elem)
        {
           
            // Cancel, or closing the dialog, does nothing. No computes one value for the whole
            // wall and stores it through StoreDataInWall, and Yes hands the wall to
            // SOLMERENForStackedWall.
            Wall wall = elem as Wall;

            SOLMERENStackedWall stackedWall = new SOLMERENStackedWall();
            var setSOLMERENMain = new SetSOLMERENMain();
            string s = string.Empty;
            string valStorage = string.Empty;
            // По всему слою или по отдельности?
            var dialog = new TaskDialog("Диалог");
            dialog.TitleAutoPrefix = false;
            dialog.Title = kSharedParams;
            dialog.AllowCancellation = true;
            dialog.MainContent = @"Назначить параметр АВС для составной стены по всем составляющим?";
            dialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No | TaskDialogCommonButtons.Cancel;
            var tDialogResult = dialog.Show();
            if (tDialogResult == TaskDialogResult.No)
            {
                bool isSetRebar;
                // Only s is stored. A null s from a failed computation is passed on as is, and
                // valStorage and isSetRebar are not used further here.
                s = setSOLMERENMain.GetSOLMERENStringForInsert(elem, cData, out valStorage, out isSetRebar);
                stackedWall.StoreDataInWall(wall, s);
            }
            else if (tDialogResult == TaskDialogResult.Yes)
            {
                SOLMERENForStackedWall.SetSOLMERENStackedWall(wall, cData);
            }
        }

        /// <summary>
        /// Returns true only when the DataStorage transaction commits. Empty JSON, or any exception
        /// before Commit, leaves transStatus Uninitialized and gives false.
        /// </summary>
        public static bool SOLMERENWallStacked(ExternalCommandData cData, Element elem)
        {
            
            string solmerenString = string.Empty;
            string solmerenStringForDS =string.Empty;
            string messSOLMEREN = string.Empty;
            TransactionStatus transStatus = TransactionStatus.Uninitialized;
            
            Json jsonClass = new Json();

            string jsonString = jsonClass.GetJsonStackedWall(elem, cData, Class1.GetStringParameterSOLMEREN(elem));
            
            if (!string.IsNullOrEmpty(jsonString))
            {
                try
                {
                    // On connector failure the wall's current stored value is written back
                    // instead.
                    if (ABCKBConnector.SOLMERENForm(elem.Document, jsonString, string.Empty, out solmerenString, out messSOLMEREN) == -1)
                    {
                        solmerenStringForDS = Class1.GetStringParameterSOLMEREN(elem);
                    }
                    else
                    {
                        solmerenStringForDS = solmerenString;
                    }
                    SOLMERENForDataStorage cfds = new SOLMERENForDataStorage();
                    using (Transaction transaction = new Transaction(elem.Document, "Установление значения АВС"))
                    {
                        transaction.Start();
                        // The DataStorage value and any connector message are written in the same
                        // transaction, so they commit or roll back together.
                        cfds.StoreSOLMEREN(elem, solmerenStringForDS);
                    AdnSettingsDataStorageHelper settings = new AdnSettingsDataStorageHelper(elem.Document);
                    if (!string.IsNullOrEmpty(messSOLMEREN))
                    {
                        settings.Write(messSOLMEREN);
                    }
                        transStatus = transaction.Commit();
                    }
                }
                catch (System.Exception ex)
                {
                    return transStatus == TransactionStatus.Committed;
                }
            }
            else
            {
                solmerenStringForDS = null;
                return transStatus == TransactionStatus.Committed;
            }
            return transStatus == TransactionStatus.Committed;
        }

        #endregion 

        #region Доп методы
        /// <summary>
        /// Метод проверки на состав графической системы (из стен/перекрытий и т.п)
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="elem">Элемент модели</param>
        /// <param name="CSSL">Общий список Слоев для элемента</param>
        /// <returns></returns>
        public static bool IsMultiLayers(Autodesk.Revit.DB.Document doc, Element elem, out IList<CompoundStructureLayer> CSSL)
        {
            

            CSSL = new List<CompoundStructureLayer>();

            // Only these five categories can have compound layers; anything else returns false
            // with an empty CSSL.
            if (GetBuiltInCategory(elem.Category) != BuiltInCategory.OST_Floors 
                && GetBuiltInCategory(elem.Category) != BuiltInCategory.OST_Walls 
                && GetBuiltInCategory(elem.Category) != BuiltInCategory.OST_Ceilings 
                && GetBuiltInCategory(elem.Category) != BuiltInCategory.OST_Roofs
                && GetBuiltInCategory(elem.Category) != BuiltInCategory.OST_StructuralFoundation)
            {
                return false;
            }

            Type tFloor = typeof(Floor);
            Type tWall = typeof(Wall);
            Type tFaceWall = typeof(FaceWall);
            Type tFootPrintRoof = typeof(FootPrintRoof);
            Type tRoofBase = typeof(RoofBase);
            bool isMultiLayers = false;

            // Получаем компоненты структуры пола
            if (elem.GetType() == tFloor)
            {
                try
                {
                    FloorType ft = (elem as Floor).FloorType;
                    // GetCompoundStructure returns null for types without layers. The resulting
                    // NullReferenceException is taken as "not multi-layer".
                    CSSL = ft.GetCompoundStructure().GetLayers();
                }
                catch (System.NullReferenceException ex)
                {
                    return false;
                }
            }
            else if (elem.GetType() == typeof(WallFoundation))
            {
                try
                {
                    elem.GetType();
                    ElementId elTypeId = elem.GetTypeId();
                    // WallFoundation, Ceiling and ExtrusionRoof read their layers from the type
                    // element cast to HostObjAttributes. A type that is not a host type also ends
                    // in NullReferenceException and false.
                    HostObjAttributes hostObjAttributes = doc.GetElement(elTypeId) as ElementType as HostObjAttributes;
                    CSSL = hostObjAttributes.GetCompoundStructure().GetLayers();

                }
                catch (System.NullReferenceException ex)
                {
                    return false;
                }
            }
            else if (elem.GetType() == typeof(Ceiling))
            {
                try
                {
                    elem.GetType();
                    ElementId elTypeId = elem.GetTypeId();
                    HostObjAttributes hostObjAttributes = doc.GetElement(elTypeId) as ElementType as HostObjAttributes;
                    CSSL = hostObjAttributes.GetCompoundStructure().GetLayers();
                }
                catch (System.NullReferenceException ex)
                {
                    return false;
                }
            }
            else if (elem.GetType() == typeof(ExtrusionRoof))
            {
                try
                {
                    elem.GetType();
                    ElementId elTypeId = elem.GetTypeId();
                    HostObjAttributes hostObjAttributes = doc.GetElement(elTypeId) as ElementType as HostObjAttributes;
                    CSSL = hostObjAttributes.GetCompoundStructure().GetLayers();
                }
                catch (System.NullReferenceException ex)
                {
                    return false;
                }
            }
            // Получаем компоненты структуры стены
            else if (elem.GetType() == tWall)
            {
                WallType wt = (elem as Wall).WallType;
                try
                {
                    CSSL = wt.GetCompoundStructure().GetLayers();
                }
                catch (System.NullReferenceException ex)
                {
                    return false;
                }
            }
            else if (elem.GetType() == tFaceWall)
            {
                ElementId elId = elem.GetTypeId();
                Element eltype = doc.GetElement(elId);
                WallType wt = eltype as WallType;
                try
                {
                    CSSL = wt.GetCompoundStructure().GetLayers();
                }
                catch (System.NullReferenceException ex)
                {
                    return false;
                }
            }
            // Получаем компоненты структуры крыши
            else if (elem.GetType() == tFootPrintRoof || elem.GetType() == tRoofBase)
            {
                try
                {
                    // FootPrintRoof and plain RoofBase read their layers through RoofType.
                    RoofType rt = (elem as RoofBase).RoofType;
                    CSSL = rt.GetCompoundStructure().GetLayers();
                }
                catch (System.NullReferenceException ex)
                {
                    return false;
                }
            }
            // More than one layer means multi-layer: a 3-layer wall returns true, and a
            // single-layer floor returns false though CSSL still holds its one layer.
            if (CSSL.Count > 1)
            {
                isMultiLayers = true;
            }
            return isMultiLayers;
        }
        /// <summary>
        /// Метод проверки может ли данный элемент содержать несколько слоев?
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static bool MayBeMulty(Element elem)
        {
            // Same five-category test as IsMultiLayers without reading any layers, so a
            // single-layer wall still returns true.
            BuiltInCategory catId = GetBuiltInCategory(elem.Category);
            if (catId == BuiltInCategory.OST_Floors || catId == BuiltInCategory.OST_Walls || catId == BuiltInCategory.OST_Ceilings || catId == BuiltInCategory.OST_Roofs || catId == BuiltInCategory.OST_StructuralFoundation)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Метод проверки объекта(Element) на принадлежность к группе(AssemblyInstance)
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="elem">Elem</param>
        /// <returns></returns>
        public static bool IsAssembly(Autodesk.Revit.DB.Document doc, Element elem)
        {
            bool isAssembly = false;
            Type tAssembly = typeof(AssemblyInstance);
            // Exact type check: only AssemblyInstance itself counts, not any derived type.
            if (elem.GetType() == tAssembly)
            {
                isAssembly = true;
            }
            return isAssembly;
        }
        /// <summary>
        /// Метод, возвращающий BuiltinCategory элемента
        /// </summary>
        /// <param name="category">Категория объекта</param>
        /// <returns>BuiltInCategory</returns>
        public static BuiltInCategory GetBuiltInCategory(Category category)
        {

            try
            {
                // A null category throws inside the try and maps to INVALID, so callers can pass
                // elem.Category without checking it.
                return category.BuiltInCategory;
            }
            catch (System.Exception ex)
            {
                return BuiltInCategory.INVALID;
            }

        }
        /// <summary>
        /// Метод поиска определений по имени
        /// </summary>
        /// <param name="bindingMap">BindingMap</param>
        /// <param name="name">Имя</param>
        /// <returns></returns>
        public IEnumerable<Definition> GetDefinitionsByName(BindingMap bindingMap, string name)
        {
            // An iterator: the binding map is walked lazily as the caller enumerates, yielding
            // every definition with an exactly equal name, so duplicates all appear.
            DefinitionBindingMapIterator iterator = bindingMap.ForwardIterator();
            while (iterator.MoveNext())
            {
                Definition def = iterator.Key;
                if (def.Name.Equals(name))
                {
                    yield return def;
                }
            }

        }
        /// <summary>
        /// Метод определения строки АВС новым форматом
        /// </summary>
        /// <param name="data">Строка АВС</param>
        /// <returns>Строка АВС</returns>
        public static string GetStringNewFormat(string data)
        {
            String Result = string.Empty;
            string nameExecutable = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
            // The native library gets the assembly's folder, derived as in InsertPropertySOLMEREN
            // but kept with backslashes and ending in one.
            string path = Path.GetDirectoryName(nameExecutable).Substring(6);
            path += "\\";
            try
            {
                IntPtr OutputString;
                // A false return from the native call, or any exception such as the DLL failing to
                // load, gives null.
                if (!SOLMEREN_TRANSLATE_PARAM(path, data, out OutputString))
                {
                    return null;
                }
                if (Result == null)
                {
                    return null;
                }
                // The output pointer is read as a null-terminated string; under the Auto setting
                // on Windows that is UTF-16.
                Result = Marshal.PtrToStringAuto(OutputString);
                return Result;

            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Формирует строку АВС для установки элементу модели 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetStringForSetElement(string data)
        {
            // Turns raw '?'-separated connector text into multi-line display text, one line
            // starting with "\n" per segment. Empty or all-blank input returns an empty string. A
            // malformed segment throws ExceptionSOLMEREN, which GetSOLMERENStringForInsert
            // catches.
            string res = string.Empty;
            string[] ss = data.Split(new char[] { '?' });
            string strNameParam = string.Empty;
            foreach (var item in ss)
            {
                if (!string.IsNullOrEmpty(item) && !string.IsNullOrWhiteSpace(item))
                {
                    // A segment must contain '#' or end in '@' or '*'; otherwise the whole
                    // conversion stops.
                    if (!item.Contains('#') && item.Last() != '@' && item.Last() != '*')
                    {
                        throw new ExceptionSOLMEREN("Строка для назначения свойста АВС имеет неверный формат: не указан Id элемента или отсутствует символ @");
                    }
                    int tableIndex = item.IndexOf("Таблица");
                    int asterix = item.IndexOf('*');
                    int lastAsterix = item.LastIndexOf('*');
                    int asteriskIndex = item.IndexOf("*#");
                    int lastDiezIndex = item.LastIndexOf('#');
                    // First matching rule picks the name. A case-insensitive "обоснование" segment
                    // defers to ABCKBConnector.GetMaterialTextPosition. A segment starting with
                    // Cyrillic or Latin 'C' takes the text between its first and last '*', or
                    // after a single '*' up to the next '#'. "Таблица" takes text from that word
                    // to the last '*'. Any other segment needs two '*'.
                    if (item.ToLower().Contains("обоснование"))
                    {
                        strNameParam = ABCKBConnector.GetMaterialTextPosition(item);

                    }
                    else if (item.First() == 'С' || item.First() == 'C')
                    {
                        if (asterix != -1 && lastAsterix != -1 && asterix != lastAsterix)
                        {
                            strNameParam = item.Substring(asterix + 1, lastAsterix - asterix - 1);
                        }
                        else if (asterix != -1)
                        {
                            strNameParam = item.Substring(asterix + 1);
                            int diez = strNameParam.IndexOf('#');
                            if (diez != -1)
                            {
                                strNameParam = strNameParam.Substring(0, diez);
                            }
                        }
                        else
                        {
                            throw new ExceptionSOLMEREN("Строка для назначения свойста АВС имеет неверный формат");
                        }
                    }
                    else if (tableIndex != -1)
                    {
                        // The last '*' must come after "Таблица"; with no '*', the length turns
                        // negative and Substring throws.
                        strNameParam = item.Substring(tableIndex, lastAsterix - tableIndex);
                    }
                    else if (asterix != -1 && lastAsterix != -1 && asterix != lastAsterix)
                    {
                        strNameParam = item.Substring(asterix + 1, lastAsterix - asterix - 1);
                    }
                    else
                    {
                        throw new ExceptionSOLMEREN("Строка для назначения свойства АВС имеет неверный формат");
                    }
                    string layer = string.Empty;
                    // The layer code lies between "*#" and the last '#'. For "P*abc*#12#", the '*'
                    // positions 1 and 5 give the name "abc", and "*#" at 5 with the last '#' at 9
                    // gives Substring(7, 2) = "12". A segment with neither gets "000000", and one
                    // with '#' but no "*#" throws.
                    if (asteriskIndex != -1 && lastDiezIndex != -1 && asteriskIndex != lastDiezIndex)
                    {
                        layer = item.Substring(asteriskIndex + 2, lastDiezIndex - asteriskIndex - 2);
                    }
                    else if (asteriskIndex == -1 && lastDiezIndex == -1)
                    {
                        layer = "000000";
                    }
                    else
                    {
                        throw new ExceptionSOLMEREN("Строка для назначения свойста АВС имеет неверный формат");
                    }
                    // Codes of up to three characters produce a "Cлой" line ("P*abc*#12#" gives
                    // "\nCлой 12= abc"). A code containing '!' produces a "Краска=" line. Any
                    // other code, including the default "000000", gives just the name, so "P*abc*"
                    // yields "\nabc".
                    if (layer.Count() <= 3)
                    {
                        res += "\nCлой " + layer + "= " + strNameParam;
                    }

                    else if (layer.Contains('!'))
                    {

                        res += "\nКраска=" + strNameParam;
                    }
                    else
                    {
                        res += "\n" + strNameParam;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Метод формирует строку для установки параметра АВС в элементе и строки для установки арматурах, арматуры имеют 
        /// специальный идентификатор  #arm_(Id стержня) и содержат все симоволы '?* 
        /// </summary>
        /// <param name="host">Элемент</param>
        /// <param name="data">Строка для установки DS</param>
        /// <param name="dictRebarSOLMEREN">Для установки арматурам</param>
        /// <returns>Строка для установки DS</returns>
        public static string GetStringElementWithRebar(Element host, string data, out Dictionary<ElementId, string> dictRebarSOLMEREN)
        {
            // Moves every segment containing "arm_" out of data and into the dictionary, keyed by
            // the rebar id found between "arm_" and the segment's last '#'.
            string[] solmerenStringsNew = data.Split(new char[] { '?' });
            Dictionary<ElementId, string> resDict = new Dictionary<ElementId, string>();
            foreach (var item in solmerenStringsNew)
            {
                if (!string.IsNullOrEmpty(item) && !string.IsNullOrWhiteSpace(item))
                {
                    if (item.Contains("arm_"))
                    {
                        // Each rebar segment is removed together with its leading '?', so it must
                        // be preceded by one in data; a rebar segment at the very start without
                        // '?' gives index -1 and Remove throws.
                        int itemIndex = data.IndexOf("?" + item);
                        data = data.Remove(itemIndex, item.Length + 1);

                        int rebarFrom = item.IndexOf("arm_");
                        int rebarTo = item.LastIndexOf('#');
                        // For "?a*x*#1#?b#arm_42#", the segment "b#arm_42#" yields id 42 via
                        // Substring(6, 2). The dictionary gets {42: "?b#arm_42#"}, and "?a*x*#1#"
                        // is returned. A non-numeric id makes Convert.ToInt32 throw.
                        ElementId idRebar = new ElementId(Convert.ToInt32(item.Substring(rebarFrom + 4, rebarTo - rebarFrom - 4)));
                       
                        // Several segments for the same rebar are joined in order, each keeping
                        // its '?' prefix, so the value stays in the raw format
                        // GetStringForSetElement accepts.
                        if (resDict.ContainsKey(idRebar))
                        {
                            string addedValueInDictionary = string.Empty;
                            resDict.TryGetValue(idRebar, out addedValueInDictionary);
                            resDict.Remove(idRebar);
                            resDict.Add(idRebar, addedValueInDictionary + "?" + item);
                        }
                        else
                        {
                            resDict.Add(idRebar, "?" + item);
                        }
                    }
                }
            }
            dictRebarSOLMEREN = resDict;
            return data;
        }
        public static bool SetSOLMERENRebarINElement(ExternalCommandData cData, Dictionary<ElementId,string> dict, ElementId hostId)
        {
            try
            {
                // All writes run in one transaction opened here, so the caller must not hold one.
                // Any exception returns false, and the transaction, disposed uncommitted, rolls
                // back every write made so far.
                Document doc = cData.Application.ActiveUIDocument.Document;
                using Transaction transaction = new Transaction(doc, "Установить значение всем арматурам");
                transaction.Start();
                foreach (var item in dict)
                {
                    var id = item.Key;
                    var elRebar = doc.GetElement(id);
                    // Fabric areas take the value directly. Other keys are expanded to the ids
                    // from Class1.GetRebarListTypeShapeElementHost, each getting a copy with
                    // "#arm_<key>#" replaced by its own id: key 42 with rebars 42 and 43 gives
                    // values carrying #arm_42# and #arm_43#.
                    if (GetBuiltInCategory(doc.GetElement(item.Key).Category) == BuiltInCategory.OST_FabricAreas)
                    {
                        SetParamRabar(cData, doc.GetElement(item.Key), item.Value);
                    }
                    else
                    {
                        List<ElementId> listIdRebar = Class1.GetRebarListTypeShapeElementHost(elRebar);

                        // A null list skips the key without writing anything.
                        if (listIdRebar != null)
                        {
                            var forChange = "#arm_" + item.Key.ToString() + "#";
                            foreach (var item2 in listIdRebar)
                            {

                                var elRebarChanged = doc.GetElement(item2);
                                var valueSOLMERENChanged = "#arm_" + item2 + "#";
                                var s = item.Value.Replace(forChange, valueSOLMERENChanged);
                                SetParamRabar(cData, elRebarChanged, s);
                            }

                        }
                    }
                }
                if (transaction.Commit() == TransactionStatus.Committed)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }
        public bool SetSOLMERENRebarINElement(ExternalCommandData cData, Dictionary<ElementId, string> dict, List<GroupRebar> listRebar, List<ElementId> fabricSheets)
        {
            try
            {
                Document doc = cData.Application.ActiveUIDocument.Document;
                using Transaction transaction = new Transaction(doc, "Установить значение всем арматурам");
                transaction.Start();
                // Every fabric sheet is written. Sheets with an entry in dict get it; the rest, or
                // all of them when dict is null, are cleared with an empty string, so stale values
                // from earlier runs do not survive.
                if (fabricSheets != null)
                {
                    foreach (var item in fabricSheets)// Сетки
                    {
                        var elRebar = doc.GetElement(item);
      
                        if (dict == null || !dict.ContainsKey(item))
                        {

                            SetParamRabar(cData, elRebar, string.Empty);
                        }
                        else
                        {
                            string solmerenRebar = string.Empty;
                            dict.TryGetValue(item, out solmerenRebar);
                            SetParamRabar(cData, elRebar, solmerenRebar);
                        }
                    }
                }
                if(listRebar != null)
                {
                    // Each GroupRebar is keyed by its firstId. A group with no entry has all
                    // members cleared. A group with an entry gets that text copied to each member,
                    // with "#arm_firstId#" swapped for the member's own id.
                    foreach (GroupRebar gr in listRebar) // По группам (отдельные системы армирования)
                    {
                        ElementId firstIdGroup = gr.firstId;
                        // Once groups exist, dict must not be null; a null dict throws here and
                        // the method returns false.
                        if (!dict.ContainsKey(firstIdGroup))
                        {
                            foreach (var idInGroup in gr.listId)
                            {
                                Element newelRebarInGroup = doc.GetElement(idInGroup);
                                SetParamRabar(cData, newelRebarInGroup, string.Empty);

                            }
                            continue;
                        }
                        // Only the entry whose key equals firstIdGroup does any work; the loop
                        // scans every entry for each group.
                        foreach (var idRebarArm in dict)
                        {
                            var forChangeDefault = "#arm_" + idRebarArm.Key.ToString() + "#";
                            Guid pSOLMERENGuid = new Guid("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
                            Element elInGroup = doc.GetElement(firstIdGroup);
                            var pSOLMERENEl = elInGroup.get_Parameter(pSOLMERENGuid);

                            if (firstIdGroup == idRebarArm.Key)
                            {
                                string valSOLMERENForSet = idRebarArm.Value;
                                string solmerenStringForSet = string.Empty;
                                string valSOLMERENForDS = string.Empty;
                                string valForChange = string.Empty;
                                if (pSOLMERENEl != null)
                                {
                                    solmerenStringForSet = pSOLMERENEl.AsString();
                                }
                                if (string.IsNullOrEmpty(solmerenStringForSet))
                                {
                                    solmerenStringForSet = string.Empty;
                                }
                                // A null value keeps the first element's current parameter text as
                                // raw text, with empty display text. An empty value clears both.
                                // Anything else is parsed for display by GetStringForSetElement.
                                valForChange = valSOLMERENForSet;
                                if (valForChange == null)
                                {
                                    valForChange = solmerenStringForSet;
                                }
                                else if (valForChange == string.Empty)
                                {
                                    valSOLMERENForDS = string.Empty;
                                }
                                else
                                {
                                    valSOLMERENForDS = GetStringForSetElement(valForChange);
                                }

                                Definition definition = null;
                                DefinitionBindingMapIterator iterator = doc.ParameterBindings.ForwardIterator();

                                iterator.Reset();
                                while (iterator.MoveNext())
                                {
                                    Definition currDefinition = iterator.Key;
                                    ElementBinding currElementBinding = (ElementBinding)iterator.Current;
                                    if (currDefinition.Name.Equals(kSharedParams))
                                    {
                                        definition = currDefinition;
                                        currElementBinding = (ElementBinding)iterator.Current;
                                    }
                                }

                                InternalDefinition intDef = definition as InternalDefinition;
                                InstanceBinding binding = new InstanceBinding();
                                // When the first element lacks the parameter, it is bound to that
                                // element's category inside this transaction. A failed bind is
                                // reported, but the writes still go ahead.
                                if (!Class1.HasParameter(elInGroup))
                                {
                                    Definition def = InsertPropertySOLMEREN(elInGroup, cData, out binding);

                                    if (def != null && !InsertParametrABCforTrans(def, binding, elInGroup.Document))
                                    {
                                        MessageBox.Show("Свойсто АВС не может быть назначено категории " + elInGroup.Category.Name, "SOLMEREN");
                                    }
           
                                }
                                // Same group-variance rule as setSOLMERENTransaction, applied to
                                // the first element of the group.
                                if (elInGroup.GroupId.IntegerValue != -1 && intDef?.VariesAcrossGroups == false
                                        || elInGroup.GroupId.IntegerValue == -1 && intDef?.VariesAcrossGroups == true)
                                {

                                    if (intDef != null)
                                    {
                                        if (elInGroup.GroupId.IntegerValue != -1)
                                        {
                                            intDef.SetAllowVaryBetweenGroups(doc, true);
                                        }
                                        else
                                        {
                                            intDef.SetAllowVaryBetweenGroups(doc, false);
                                        }
                                    }
                                }

                                foreach (var idInGroup in gr.listId)
                                {
                                    Element newelRebarInGroup = doc.GetElement(idInGroup);
                                    var valueSOLMERENChanged = "#arm_" + idInGroup.ToString() + "#";
                                    string s = valForChange.Replace(forChangeDefault, valueSOLMERENChanged);

                                    // Each member receives the parsed display text as val and its
                                    // own raw text as valStorage. The instance overload records
                                    // the ids it wrote successfully in listSettedSOLMEREN.
                                    this.SetParamRabar(cData, newelRebarInGroup, valSOLMERENForDS, s, intDef);
                                }
                            }
                        }
                    }
                }
              
               
                // Returns true only when Commit reports Committed.
                if (transaction.Commit() == TransactionStatus.Committed)
                {   
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
              
                return false;
                
            }
        }
        /// <summary>
        /// Метод установки параметра АВС (актуальный)
        /// </summary>
        /// <param name="cData"></param>
        /// <param name="dict"></param>
        /// <returns></returns>
        public static bool SetSOLMERENRebarINElementNew(ExternalCommandData cData, Dictionary<ElementId, string> dict)
        {
            try
            {
                // Same expansion as the static SetSOLMERENRebarINElement with a host id. Fabric
                // areas get their value as is, and other keys are copied to each rebar returned
                // for them with the marker rewritten, all in one transaction opened here.
                Document doc = cData.Application.ActiveUIDocument.Document;
                using Transaction transaction = new Transaction(doc, "Установить значение всем арматурам");
                transaction.Start();
             
                foreach (var item in dict)
                {
                    var id = item.Key;
                    var elRebar = doc.GetElement(id);
                    if (GetBuiltInCategory(doc.GetElement(item.Key).Category) == BuiltInCategory.OST_FabricAreas)
                    {
                        SetParamRabar(cData, elRebar, item.Value);
                    }
                    else
                    {
                        List<ElementId> listIdRebar = Class1.GetRebarListTypeShapeElementHost(elRebar);

                        if (listIdRebar != null)
                        {
                            var forChange = "#arm_" + item.Key.ToString() + "#";
                            foreach (var item2 in listIdRebar)
                            {

                                var elRebarChanged = doc.GetElement(item2);
                                var valueSOLMERENChanged = "#arm_" + item2 + "#";
                                var s = item.Value.Replace(forChange, valueSOLMERENChanged);

                                SetParamRabar(cData, elRebarChanged, s);


                            }

                        }
                  
                    }
                }
                if (transaction.Commit() == TransactionStatus.Committed)
                {

                    return true;

                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
              
                return false;
                
            }
        }
    

        private static void SetParamRabar(ExternalCommandData cData, Element elemPick, string value)
        {
            Guid guidSOLMEREN = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
            InstanceBinding binding = new InstanceBinding();
            SetSOLMERENMain setSOLMERENMain = new SetSOLMERENMain();
            // Runs inside the caller's transaction: it binds the shared parameter when missing,
            // derives display and raw text, writes both, and notifies listeners.
            bool hasParam = Class1.HasParameter(elemPick);
            string solmerenStringForSet = string.Empty;
            string valSOLMERENForDS = string.Empty;
            string valForChange = string.Empty;
            // The current value is read before any binding, so an element that did not yet have
            // the parameter gives empty text here.
            Parameter pSOLMERENEl = elemPick.get_Parameter(guidSOLMEREN);
            if (pSOLMERENEl != null)
            {
                solmerenStringForSet = pSOLMERENEl.AsString();
            }
            if (!hasParam)
            {
                Definition def = setSOLMERENMain.InsertPropertySOLMEREN(elemPick, cData, out binding);

                if (def != null && !setSOLMERENMain.InsertParametrABCforTrans(def, binding, elemPick.Document))
                {
                    MessageBox.Show("Свойсто АВС не может быть назначено категории " + elemPick.Category.Name, "SOLMEREN");
                }
            }
            if (string.IsNullOrEmpty(solmerenStringForSet))
            {
                solmerenStringForSet = string.Empty;
            }
            // A null value keeps the current parameter text as raw text with empty display, so the
            // parameter is cleared while DataStorage keeps the old value. An empty value clears
            // both. Otherwise GetStringForSetElement builds the display text and throws
            // ExceptionSOLMEREN on malformed input, which ends the caller's loop.
            valForChange = value;
            if (valForChange == null)
            {
                valForChange = solmerenStringForSet;
            }
            else if (valForChange == string.Empty)
            {
                valSOLMERENForDS = string.Empty;
            }
            else
            {
                valSOLMERENForDS = GetStringForSetElement(valForChange);
            }

            // The boolean result is ignored, so one failed write does not stop the remaining
            // rebars.
            setSOLMERENMain.setSOLMERENWithoutTransaction(elemPick, valSOLMERENForDS, valForChange);
            if (NavigatorForm.formCreate)
            {
                SetToStructure(new List<ElementId> { elemPick.Id }, valSOLMERENForDS, elemPick.Document);
            }
        }
        private void SetParamRabar(ExternalCommandData cData, Element elemPick, string val, string valStorage, InternalDefinition internalDef)
        {
            SetSOLMERENMain setSOLMERENMain = new SetSOLMERENMain();
            // The write runs on a fresh instance, but the id goes into this instance's
            // listSettedSOLMEREN, and only when both the DataStorage and parameter writes
            // succeeded.
            if (setSOLMERENMain.setSOLMERENRebarWithoutTransaction(elemPick, val, valStorage, internalDef))
            {
                this.listSettedSOLMEREN.Add(elemPick.Id);
            }
            if (NavigatorForm.formCreate)
            {
                SetToStructure(new List<ElementId> { elemPick.Id }, val, elemPick.Document);
            }
        }
        /// <summary>
        /// Определяет арматурные стержни в элементе и удаляет данное свойство для них (на случай, если осталосдь после предыдущих установок)
        /// </summary>
        /// <param name="elemPick"></param>
        internal static void SetEmptyForRebars(Element elemPick)
        {
            Document doc = elemPick.Document;
            RebarStorage rs = new RebarStorage();

            // RebarStorage supplies the ids as lines of integer text; when there is nothing to
            // clear, the method returns before opening a transaction.
            string strRebar = rs.GetlistRebars(elemPick);
            if (string.IsNullOrEmpty(strRebar)) { return; }
            Transaction transaction = new Transaction(doc, "Установить значение АВС");
            transaction.Start();
            SetSOLMERENMain setSOLMERENMain = new SetSOLMERENMain();
            // Each id is cleared by writing empty text to both the parameter and DataStorage
            // within one transaction.
            foreach (var item in strRebar.Split(new char[] { '\n' }))
            {
                try
                {
                    if (string.IsNullOrEmpty(item))
                    {
                        continue;
                    }
                    ElementId id = new ElementId(Convert.ToInt32(item));
                    setSOLMERENMain.setSOLMERENWithoutTransaction(doc.GetElement(id), string.Empty, string.Empty);
                    if (NavigatorForm.formCreate)
                    {
                        SetToStructure(new List<ElementId> { id }, string.Empty, doc);
                    }
                    
                }
                catch (Exception ex)
                {
                    // A non-numeric line, or any exception while notifying, rolls back every clear
                    // made so far and leaves the method without committing.
                    transaction.RollBack();
                    return;
                }
            }
            // Reached only when every line was processed without an exception escaping to the
            // catch above.
            transaction.Commit();

        }

        #endregion

    }
}
