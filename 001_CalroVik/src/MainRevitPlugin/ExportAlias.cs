/*
 * Exports Revit elements that carry SOLMEREN estimate text to an XML file picked in a native save
 * dialog, and can hide them afterwards. Execute takes elements from the selection or, after a
 * dialog, from the active view or from all sheet views and printable plans, keeping those that
 * ExistSOLMERENForRecompositor accepts. It then turns each '?'-separated code in their text into
 * Item rows through Class1. Walls marked "брутто" or "опалубки" go to GetBruttoWall, which
 * measures them with inserts deleted in a rolled-back transaction and calls GetItemWalls. Items,
 * Elm_ID, elemensIDSetted and Err are shared state, and Execute must set doc and commandData
 * before the wall methods run.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Autodesk.Revit.Exceptions;
using Autodesk.Revit.Attributes;
using System.Data;

namespace SOLMEREN
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for this command. The code starts
    /// its own: the rolled-back "Temp" one in GetBruttoWall and the "Скрыть" one that hides
    /// elements.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    internal class ExportAlias : IExternalCommand
    {
        /// <summary>
        /// Set at the start of Execute and read later by GetItemWalls and GetBruttoWall, so those
        /// methods only work after Execute has stored it.
        /// </summary>
        ExternalCommandData commandData;
        /// <summary>
        /// Active document, used by the Class1 helpers, the wall measurement transaction and the
        /// hide transaction.
        /// </summary>
        Document doc;

        /// <summary>
        /// User parameter names from Class1.GetListUresParams, loaded once per run. An entry may
        /// carry a "{сумма}" marker, which the export loop strips, or a "{примечание}" marker,
        /// which it acts on.
        /// </summary>
        string[] parameters;
        /// <summary>
        /// Every exported row: first those from the main loop, then those from the deferred walls.
        /// WriteXmlFile writes each one as an Item element.
        /// </summary>
        List<Item> Items = new List<Item>();
        /// <summary>
        /// IDs of fully processed elements. Regular elements are added at the end of their loop
        /// pass and deferred walls inside GetBruttoWall. An empty list triggers the "nothing
        /// exported" message; otherwise these are the IDs hidden on request.
        /// </summary>
        List<ElementId> Elm_ID = new List<ElementId>();
        /// <summary>
        /// Filled as a side effect of ExistSOLMERENForRecompositor with elements whose text is
        /// exactly "@@@". They are never exported but are added to the hide list, and the same ID
        /// can appear more than once if the element is checked repeatedly.
        /// </summary>
        List<ElementId> elemensIDSetted = new List<ElementId>();
        /// <summary>
        /// Failure log. Each entry starts on a new line with an element ID, sometimes followed by
        /// the message Class1 returned. If it is non-empty at the end, the user may save it to a
        /// text file.
        /// </summary>
        StringBuilder Err = new StringBuilder();

        /// <summary>
        /// Native save dialog from solmeren_kb_connector.dll. Execute passes "rcfr", treats a false
        /// result as cancellation and reads the returned pointer as the target path.
        /// </summary>
        [DllImport("solmeren_kb_connector.dll", CharSet = CharSet.Unicode)]
        public static extern bool SOLMEREN_SHOW_SAVE_DIALOG(
           [MarshalAs(UnmanagedType.LPWStr)]
        string lpString,
           [MarshalAs(UnmanagedType.SysUInt)]
        out IntPtr OutputP
       );

        /// <summary>
        /// Runs the whole export: choose elements, confirm, ask for a path, build rows, write the
        /// XML, optionally hide, then report errors and timing. Any exception reaching the outer
        /// catch, including Revit's OperationCanceledException, returns Result.Cancelled without a
        /// message. Answering No at a dialog returns Succeeded.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute
                (ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                this.commandData = commandData;
                UIApplication uiApp = commandData.Application;
                // Stored in the field so the deferred-wall methods work on the same document.
                this.doc = uiApp.ActiveUIDocument.Document;
                // Captured now; the hide step at the end uses this view, the one active when the
                // command started.
                View acView = doc.ActiveView;
                List<Level> _Levels = new List<Level>();
                Class1.Getinfo_Level(doc, out _Levels);

                // With a selection, only selected elements that ExistSOLMERENForRecompositor
                // accepts are kept. This path applies no category filter, and "@@@" elements are
                // noted in elemensIDSetted.
                ICollection<ElementId> selIdss = uiApp.ActiveUIDocument.Selection.GetElementIds();
                IList<ElementId> newElement = new List<ElementId>();
                IEnumerable<ElementId> selectList;
                List<BruttoWall> bruttoWalls = new List<BruttoWall>();
                if (selIdss.Count != 0)
                {
                    foreach (ElementId idd in selIdss)
                    {
                        Element selEl = doc.GetElement(idd);
                        
                        if (ExistSOLMERENForRecompositor(selEl))
                            newElement.Add(selEl.Id);
                    }
                }
                // Without a selection, the user is asked whether to export everything. The
                // verification checkbox switches from the active view
                // (GetAllElementsActiveViewWithSOLMEREN) to all sheet views and printable plans
                // (GetElementsIDFromAllPlansForRecompos).
                if (selIdss.Count == 0)
                {
                    TaskDialog taskDialogAll = new TaskDialog("Диалог");
                    taskDialogAll.TitleAutoPrefix = false;
                    taskDialogAll.Title = "АВС";
                    taskDialogAll.AllowCancellation = true;
                    taskDialogAll.VerificationText = "Выгрузить все элементы, включая видимые не только на 3d виде";
                    taskDialogAll.MainContent = "Экспорт в АВС-Рекомпозитор всех элементов проекта";
                    taskDialogAll.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;

                    TaskDialogResult resultAll = taskDialogAll.Show();

                    Boolean allViewsChecked = taskDialogAll.WasVerificationChecked();
                    selectList = new List<ElementId>();
                    // No ends the command as Succeeded with nothing written. Cancel, possible
                    // because AllowCancellation is true, ends it as Cancelled.
                    if (resultAll == TaskDialogResult.No)
                    {
                        return Result.Succeeded;
                    }
                    else if (resultAll == TaskDialogResult.Yes)
                    {
                        // Any exception while collecting ends the command as Cancelled without a
                        // message.
                        try
                        {
                            if (allViewsChecked)
                                selectList = GetElementsIDFromAllPlansForRecompos(this.doc);
                            else
                                selectList = GetAllElementsActiveViewWithSOLMEREN(doc);
                        }
                        catch (Exception)
                        {
                            return Result.Cancelled;
                        }

                    }
                    else if (resultAll == TaskDialogResult.Cancel)
                    {
                        return Result.Cancelled;
                    }
                    taskDialogAll.Dispose();
                    // Distinct drops repeated IDs. For example, an assembly instance in the active
                    // view can be found by the view collector and again by the assembly loop, and
                    // it appears once after this.
                    newElement = selectList.Distinct().ToList();
                }
                // Reached when nothing qualifies on either path; the command still reports
                // Succeeded.
                if (newElement.Count() == 0)
                {
                    System.Windows.Forms.MessageBox.Show("Нет видимых элементов с корректно заполненным параметром АВС", "АВС");
                    return Result.Succeeded;
                }

                // c drives both the messages and the progress step. Class1.GetStringEnd receives
                // the count as text, and its result is appended to "элемент".
                int c = newElement.Count();
                string str = c.ToString();
                System.Windows.Forms.MessageBox.Show("Будет выгружено: " + str + " элемент" + Class1.GetStringEnd(str), "Сметная система АВС");

                string pathToExpRcfr = string.Empty;
                // Second confirmation; its checkbox decides whether exported elements are hidden
                // at the end. Only No stops here, and any other result continues to the save
                // dialog.
                TaskDialog taskDialog = new TaskDialog("Диалог");
                taskDialog.TitleAutoPrefix = false;
                taskDialog.Title = "АВС";
                taskDialog.AllowCancellation = true;
                taskDialog.VerificationText = "Скрыть элементы после выгрузки";
                taskDialog.MainContent = "Будет выгружено: " + str + " элемент" + Class1.GetStringEnd(str);
                taskDialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;

                TaskDialogResult result = taskDialog.Show();
                Boolean verifiedChecked = taskDialog.WasVerificationChecked();

                if (result == TaskDialogResult.No)
                {
                    return Result.Succeeded;
                }
                taskDialog.Dispose();
                IntPtr intPtr;
                var res = SOLMEREN_SHOW_SAVE_DIALOG("rcfr", out intPtr);
                
                if (!res)
                {
                    return Result.Cancelled;
                }
                // The pointer is read with Marshal.PtrToStringAuto, which reads a Unicode string
                // on Windows. An empty or whitespace path ends the command as Succeeded without
                // writing a file.
                pathToExpRcfr = Marshal.PtrToStringAuto(intPtr);
                if (string.IsNullOrEmpty(pathToExpRcfr) | string.IsNullOrWhiteSpace(pathToExpRcfr))
                {
                    return Result.Succeeded;
                }

                // Timing starts after the dialogs, so the final figure covers processing, writing,
                // hiding and the error-log prompt. It is shown in whole seconds by integer
                // division, e.g. 2750 ms gives 2.
                Stopwatch stw = Stopwatch.StartNew();
                double count = 0;
                double count2 = 0;
                // The Revit main window handle lets PropSOLMEREN.SetStatusText show progress in
                // the status bar while the loop runs.
                var mainWindowHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                PropSOLMEREN.SetStatusText(mainWindowHandle, "Будет обработано:" + str + " элемент" + Class1.GetStringEnd(str) + ". Дождитесь окончания процесса.");

                parameters = Class1.GetListUresParams(doc);

                string errElemId;
                Element el = null;
                IList<CompoundStructureLayer> multiLayers;

                string paramUser;

                // ar is the extra argument passed to Class1.CollectParametersForSOLMEREN. It is
                // reset to "высота" for each element and switched to "1" by the category checks
                // below.
                string ar = "высота";
                // Per-element pass. Any exception inside logs the ID in Err and moves on to the
                // next element; such an element is not added to Elm_ID and so is never hidden.
                foreach (ElementId idE in newElement)
                {
                    // Per-element values are reset so nothing carries over from the previous
                    // element.
                    errElemId = string.Empty;
                    paramUser = string.Empty;
                    ar = "высота";
                    el = null;

                    try
                    {
                        el = doc.GetElement(idE);
                        SetSOLMERENMain.IsMultiLayers(doc, el, out multiLayers);
                        // The element's estimate text. The parts after each '?' are the codes
                        // resolved below; the part before the first '?' is skipped.
                        string ABCrevit = Class1.GetStringParameterSOLMEREN(el);

                        var bic = SetSOLMERENMain.GetBuiltInCategory(el.Category);
                        // Walls whose text contains "брутто" or "опалубки" (case-sensitive) are
                        // only queued here. GetBruttoWall builds their rows after the loop and
                        // adds them to Elm_ID. Nothing else in this pass runs for them, including
                        // the progress count.
                        if (bic == BuiltInCategory.OST_Walls)
                        {
                            if (ABCrevit.Contains("брутто") || ABCrevit.Contains("опалубки"))
                            {
                                BruttoWall bw = new BruttoWall();
                                bw.estimate = ABCrevit;
                                bw.el = el;
                                bruttoWalls.Add(bw);

                                continue;
                            }
                        }
                        // Category checks that choose ar. Floors with "опалубки" or "арматуры",
                        // windows and doors with "площадь проема" in any case, and structural
                        // foundations or columns with "арматуры" all get "1". Everything else
                        // keeps "высота".
                        if (bic == BuiltInCategory.OST_Floors)
                        {
                            if (ABCrevit.Contains("опалубки") || ABCrevit.Contains("арматуры"))
                                ar = "1";
                        }
                        else if (bic == BuiltInCategory.OST_Windows || bic == BuiltInCategory.OST_Doors)
                        {
                            if (ABCrevit.ToLower().Contains("площадь проема"))
                                ar = "1";
                        }
                        if (bic == BuiltInCategory.OST_StructuralFoundation || bic == BuiltInCategory.OST_StructuralColumns)
                        {
                            if (ABCrevit.Contains("арматуры"))
                                ar = "1";
                        }
                        // If collecting parameters throws, the element is skipped silently, with
                        // no Err entry and no Elm_ID entry.
                        try
                        {
                            paramUser = Class1.CollectParametersForSOLMEREN(commandData, el, false, ar, Class1.Action.export);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        // userParameterForExport becomes the UserParams attribute. paramsAdd is
                        // appended to paramUser so that alias resolution can see the matched user
                        // parameters.
                        string userParameterForExport = string.Empty;
                        string paramsAdd = string.Empty;
                        // For each configured name, a "{сумма}" marker is removed before matching.
                        // If the element text contains the name (case-insensitive), its value is
                        // appended to paramsAdd.
                        foreach (string par in parameters)
                        {
                            string valParam = string.Empty;
                            string param = par;
                            if (param.Contains("{сумма}"))
                                param = param.Replace("{сумма}", string.Empty).Trim();
                            if (ABCrevit.ToLower().Contains(param.ToLower().Trim()))
                            {
                                valParam = Class1.GetUserParameterForExport(el, param, paramUser);
                                paramsAdd += valParam;
                            }
                            // Entries marked "{примечание}" (detected in any case on the raw
                            // entry) also feed userParameterForExport, separated by '||'. Example:
                            // for "Марка {примечание}" the element text normally lacks that full
                            // string, so valParam is empty. The marker is stripped to give
                            // "Марка", which is looked up again, and if that yields nothing,
                            // "Марка=нет значения||" is appended.
                            if (par.ToLower().Contains("{примечание}"))
                            {
                                // Only the spellings "{примечание}" and "{Примечание}" are
                                // removed; any other casing stays in the name used for the lookup.
                                param = param.Replace("{примечание}", string.Empty).Trim();
                                param = param.Replace("{Примечание}", string.Empty).Trim();
                                if (!string.IsNullOrEmpty(valParam))
                                {
                                    userParameterForExport = userParameterForExport + valParam + "||";
                                }
                                else
                                {
                                    string textOfaddParams = Class1.GetUserParameterForExport(el, param, paramUser).Trim();
                                    if (!string.IsNullOrEmpty(textOfaddParams))
                                    {
                                        userParameterForExport = userParameterForExport.Trim() + textOfaddParams + "||";
                                    }
                                    else
                                        userParameterForExport = userParameterForExport.Trim() + param + "=нет значения||";
                                }
                            }

                        }

                        // Drops the trailing "||": "A=1||B=нет значения||" becomes "A=1||B=нет
                        // значения".
                        if (!string.IsNullOrEmpty(userParameterForExport))
                            userParameterForExport = userParameterForExport.Substring(0, userParameterForExport.Length - 2);

                        paramUser = paramUser + paramsAdd;
                        // An element with no text is dropped here, after its parameters were
                        // built. It is neither logged nor added to Elm_ID.
                        if (string.IsNullOrEmpty(ABCrevit))
                            continue;
                        string name = el.Name;
                        string id = el.Id.ToString();
                        string bimUid = el.UniqueId;
                        string ifc_guid = string.Empty;
                        // IFC GUID from the built-in parameter, else from a parameter named
                        // "IfcGuid". The attribute is empty when neither exists.
                        Parameter paramGuid = el.get_Parameter(BuiltInParameter.IFC_GUID);
                        if (paramGuid == null) paramGuid = el.LookupParameter("IfcGuid");
                        if (paramGuid != null)
                            ifc_guid = paramGuid.AsString();
                        string layerName = string.Empty;
                        string addressValue = string.Empty;
                        // Example: "x?A*1?B*2" splits into "x", "A*1" and "B*2". The loop handles
                        // "A*1" and "B*2", each producing at most one Item.
                        string[] ks = ABCrevit.Split('?');

                        for (int i = 1; i < ks.Count(); i++)
                        {

                            // Masks "#ПОПРАВКА" as "ППОПРАВКА" and "#)" as "UU" before resolution,
                            // so their '#' cannot be taken for the "#@" layer marker or the '#'
                            // searched for below. The masks are reversed when Code and Aliases are
                            // stored.
                            string code = ks[i].Replace("#ПОПРАВКА", "ППОПРАВКА").Replace("#)", "UU");
                            // Resolved text for this code, built by Class1 from the element and
                            // paramUser. An empty result means failure: the element ID and
                            // errElemId go into Err, and only this code is skipped.
                            string comment = Class1.GetValueParameterFromRevitAlias(commandData, el, code, out errElemId, paramUser);
                            if (string.IsNullOrEmpty(comment))
                            {
                                this.Err.Append("\n" + idE + "  " + errElemId);
                                continue;
                            }
                            Item item = new Item();
                            string mtrl = string.Empty;
                            // Material is the text after the first '$' in the resolved text, e.g.
                            // "...$Бетон" gives "Бетон". Without a '$', Class1.Get_material_Elem
                            // supplies it.
                            int materialIndex = comment.IndexOf('$');
                            if (materialIndex != -1)
                            {
                                mtrl = comment.Substring(materialIndex + 1);
                            }
                            else
                            {
                                mtrl = Class1.Get_material_Elem(doc, el);
                            }
                            // A null or empty material is stored as an empty string.
                            if (string.IsNullOrEmpty(mtrl))
                            {
                                item.Matherial = string.Empty;
                            }
                            else
                            {
                                item.Matherial = mtrl;
                            }

                            // The layer number is the text between the last '#' before "#@" and
                            // "#@". Example: "К1 2#3#@x" gives "3", and the text is cut back to
                            // "К1 2", removing everything from that '#' on. Values shorter than 4
                            // characters or containing '!' are kept; others become "-1". If no '#'
                            // precedes "#@", NumberLayer stays unset.
                            int numLayerIndex = comment.IndexOf("#@");
                            if (numLayerIndex != -1)
                            {
                                int numLayerIndex1 = comment.LastIndexOf("#", numLayerIndex - 1);
                                if (numLayerIndex1 != -1)
                                {
                                    string numLayer = comment.Substring(numLayerIndex1 + 1, numLayerIndex - numLayerIndex1 - 1);

                                    comment = comment.Remove(numLayerIndex1);
                                    if (numLayer.Length < 4 | numLayer.Contains("!"))
                                        item.NumberLayer = numLayer;
                                    else
                                        item.NumberLayer = "-1";
                                }

                            }
                            else
                                item.NumberLayer = "-1";

                            // A '$' still present is cut off together with the character right
                            // before it, e.g. "Код $Бетон" leaves "Код".
                            if (comment.Contains("$"))
                            {
                                materialIndex = comment.IndexOf('$');
                                comment = comment.Substring(0, materialIndex - 1);
                            }

                            // Code is the resolved text, trimmed, with the masks restored.
                            item.Code = comment.Replace("UU", "#)").Replace("ППОПРАВКА", "#ПОПРАВКА").Trim();
                            // Aliases is the code up to and including its first '*', e.g.
                            // "A12*rest" gives "A12*". With no '*', IndexOf returns -1 and Aliases
                            // is empty.
                            item.Aliases = code.Substring(0, code.IndexOf('*') + 1).Replace("UU", "#)").Replace("ППОПРАВКА", "#ПОПРАВКА").Trim();
                            item.Id = id;
                            item.ShortName = name;
                            // Every row gets LevelType "5".
                            item.LevelType = "5";
                            // Address and LayerName come from GetAdressLayerName and are
                            // recomputed for every code of the same element.
                            GetAdressLayerName(el, out layerName, out addressValue);
                            item.Address = addressValue;
                            item.LayerName = layerName;
                            item.FullName = GetNameFull(el);
                            item.BIM_UID = bimUid;
                            item.IFC_Guid = ifc_guid;
                            item.UserParams = userParameterForExport;
                            Items.Add(item);
                        }
                        

                        // Progress updates every step elements, where c / 10 is integer division.
                        // Example: c = 25 gives step 2, so the status shows 0 %, 8 %, 16 % … as
                        // count reaches 0, 2, 4 …
                        double step = c / 10;
                        if (count == count2)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            PropSOLMEREN.SetStatusText(mainWindowHandle, "Обработано " + Math.Round(count2 / newElement.Count() * 100).ToString() + " %.");
                            count2 += Math.Round(step);
                        }
                        count++;

                        // Reached only when no exception occurred. An element whose codes partly
                        // failed still counts as processed here.
                        Elm_ID.Add(idE);
                    }
                    catch (Exception)
                    {
                        Err.Append("\n" + idE.ToString());
                    }

                }


                // Deferred walls are measured now, in their own temporary transaction, and their
                // rows are appended after all the others.
                List<Item> itemsBruttoWalls = new List<Item>();
                GetBruttoWall(bruttoWalls, out itemsBruttoWalls);
                Items.AddRange(itemsBruttoWalls);

                // DataListCount is the number of candidate elements, not of rows. An element can
                // yield several rows or none, and deferred walls are included.
                Data data = new Data();
                data.Items = Items;
                // Source is the full document path; for a document that was never saved, Revit
                // returns an empty PathName.
                data.Source = this.doc.PathName;

                // Fixed values: Name "Здание", InputType "2" and an empty SyncName.
                data.Name = "Здание";
                data.DataListCount = newElement.Count.ToString();
                data.InputType = "2";
                data.SyncName = string.Empty;

                SourceInformation sourceInformation = new SourceInformation();
                sourceInformation.data = data;

                // ProjectName is the part after the last backslash, e.g. "folder\house.rvt" gives
                // "house.rvt". With no backslash, LastIndexOf gives -1 and the whole path is kept.
                string pathName = doc.PathName;
                int n = pathName.LastIndexOf("\\");
                string fileName = pathName.Substring(n + 1);
                SOLMEREN_Recomposer solmeren_Recomposer = new SOLMEREN_Recomposer();
                solmeren_Recomposer.ProjectName = fileName;
                solmeren_Recomposer.version = VersionRevit.GetVersion();


                SOLMEREN_Recomposer_Document solmeren_Recomposer_document = new SOLMEREN_Recomposer_Document();
                solmeren_Recomposer_document.solmeren_Recomposer = solmeren_Recomposer;
                solmeren_Recomposer_document.sourceInformation = sourceInformation;



                // A failure while writing or hiding returns Cancelled, but the finally block still
                // offers to save the error log first.
                try
                {
                    
                    WriteXmlFile(pathToExpRcfr, solmeren_Recomposer_document, doc);

                    // Elm_ID is empty only when no regular element finished its pass and no
                    // deferred wall was measured; the file has already been written at this point.
                    if (Elm_ID.Count == 0)
                    {
                        System.Windows.Forms.MessageBox.Show("Не удалось выгрузить ни один объект", "SOLMEREN");

                    }
                    else if (verifiedChecked && Elm_ID.Count != 0)
                    {
                        // Hiding runs only when the second dialog's checkbox was ticked and
                        // something was processed. The "@@@" elements collected earlier are hidden
                        // together with the exported ones.
                        Elm_ID.AddRange(elemensIDSetted);
                        // Hiding edits the view, so it needs this transaction. An exception inside
                        // is reported, but the transaction is still committed with whatever
                        // changed. A non-Committed status shows a message and calls RollBack.
                        Transaction trans = new Transaction(doc, "Скрыть");
                        trans.Start();
                        try
                        {
                            // quaGood counts the IDs actually passed to HideElements, including
                            // group members.
                            int quaGood = HideElementsInView(doc, acView, Elm_ID).Count;
                            if (quaGood == 0)
                            {
                                System.Windows.Forms.MessageBox.Show("Нет элементов для скрытия после выгрузки", "SOLMEREN");
                            }
                        }
                        catch (Exception eaa)
                        {
                            System.Windows.Forms.MessageBox.Show("Не удалось скрыть обработанные элементы " + eaa.Message, "SOLMEREN");
                        }
                        var tr = trans.Commit();
                        if (tr != TransactionStatus.Committed)
                        {
                            System.Windows.Forms.MessageBox.Show("Не удалось скрыть обработанные элементы", "SOLMEREN");
                            trans.RollBack();
                        }

                    }

                }
                catch (InvalidObjectException)
                {
                    return Result.Cancelled;
                }
                catch (Exception)
                {
                    return Result.Cancelled;
                }
                finally
                {
                    // Runs after a successful write and also after the Cancelled returns above. A
                    // non-empty log prompts the user. Yes saves it through Class1.SaveTextToFile,
                    // and a failed save only shows a message.
                    string strringErr = Err.ToString();
                    if (strringErr != string.Empty)
                    {
                        System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.MessageBox.Show("Не удалось выгрузить некоторые элементы.\nСохранить информацию о невыгруженных элементах в текстовом файле?", "АВС Экспорт", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        if (dialogResult == System.Windows.Forms.DialogResult.Yes)
                        {
                            try
                            {
                                Class1.SaveTextToFile(strringErr);
                            }
                            catch (Exception)
                            {
                                System.Windows.Forms.MessageBox.Show("Файл с невыгруженными элементами не записан", "SOLMEREN");
                            }

                        }
                        if (dialogResult == System.Windows.Forms.DialogResult.No)
                            strringErr = string.Empty;
                    }
                }

                stw.Stop();

                // The summary counts candidate elements, not rows or successes.
                System.Windows.Forms.MessageBox.Show(string.Format("Обработано {0} элементов модели за {1} секунд", newElement.Count.ToString(), (stw.ElapsedMilliseconds / 1000).ToString()), "SOLMEREN");

                newElement.Clear();



            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (Exception)
            {
                return Result.Cancelled;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Gathers element IDs from Class1.GetAllElementsActiveViewWithSOLMEREN, from every view
        /// placed on any sheet and from every printable plan view, keeping elements in SOLMEREN
        /// categories. Unlike GetElementsIDFromAllPlansForRecompos, it does not check the element's
        /// text. The List.Contains test keeps each ID once.
        /// </summary>
        public IEnumerable<ElementId> GetElementsIdsFromAllSheetsPlan(Document doc)
        {
            // Starts from Class1's active-view list, which is a different method from this class's
            // GetAllElementsActiveViewWithSOLMEREN.
            List<ElementId> selectList = Class1.GetAllElementsActiveViewWithSOLMEREN(doc).ToList();
            FilteredElementCollector instanceFilter = new FilteredElementCollector(doc);
            ICollection<Element> collection2 = instanceFilter.OfClass(typeof(ViewSheet)).ToElements();
            foreach (ViewSheet viewSheet in collection2.Cast<ViewSheet>())
            {
                var views = viewSheet.GetAllPlacedViews();
                foreach (ElementId viewId in views)
                {
                    // A view whose collection throws is skipped, and the remaining views are still
                    // processed.
                    try
                    {
                        // Non-type elements of the placed view, filtered by category through
                        // SetSOLMERENMain.GetBuiltInCategory.
                        foreach (Element elit in new FilteredElementCollector(doc, viewId).WhereElementIsNotElementType().Where(v => (CategoriesSOLMEREN.IsCategorySOLMEREN(SetSOLMERENMain.GetBuiltInCategory(v.Category))) == true))
                        {
                            ElementId idel = elit.Id;
                            if (!selectList.Contains(idel))
                                selectList.Add(idel);
                        }
                    }
                    catch (Exception)
                    { }
                }
            }

            //----вид с чертежами
            ElementMulticlassFilter filterPlan = new ElementMulticlassFilter(new List<Type> { typeof(ViewPlan) });
            // Plan views with CanBePrinted true. Their elements are checked by passing the
            // Category directly to IsCategorySOLMEREN.
            List<View> listPlan = new FilteredElementCollector(doc).WherePasses(filterPlan).Cast<View>().Where(v => v.CanBePrinted).ToList();
            foreach (Autodesk.Revit.DB.View orgView in listPlan)
            {
                try
                {
                    var selList = new FilteredElementCollector(doc, orgView.Id).WhereElementIsNotElementType().ToElementIds();
                    foreach (ElementId idEl in selList)
                    {
                        if (CategoriesSOLMEREN.IsCategorySOLMEREN(doc.GetElement(idEl).Category))
                        {
                            if (!selectList.Contains(idEl))
                                selectList.Add(idEl);

                        }
                    }

                }
                catch (Exception)
                { }
            }

            return selectList;
        }
        /// <summary>
        /// Same sources as GetElementsIdsFromAllSheetsPlan, but each newly found element must also
        /// pass ExistSOLMERENForRecompositor, which records "@@@" elements in elemensIDSetted. IDs
        /// from Class1's active-view list are taken as they are.
        /// </summary>
        public IEnumerable<ElementId> GetElementsIDFromAllPlansForRecompos(Document doc)
        {
            List<ElementId> selectList = Class1.GetAllElementsActiveViewWithSOLMEREN(doc).ToList();
            FilteredElementCollector instanceFilter = new FilteredElementCollector(doc);
            ICollection<Element> collection2 = instanceFilter.OfClass(typeof(ViewSheet)).ToElements();
            foreach (ViewSheet viewSheet in collection2.Cast<ViewSheet>())
            {
                var views = viewSheet.GetAllPlacedViews();
                foreach (ElementId viewId in views)
                {
                    try
                    {
                        foreach (Element elit in new FilteredElementCollector(doc, viewId).WhereElementIsNotElementType().Where(v => (CategoriesSOLMEREN.IsCategorySOLMEREN(SetSOLMERENMain.GetBuiltInCategory(v.Category))) == true))
                        {
                            ElementId idel = elit.Id;
                            // An element rejected by ExistSOLMERENForRecompositor is not added, so
                            // it is checked again in every further view that shows it. Each check
                            // can add its ID to elemensIDSetted again.
                            if (!selectList.Contains(idel))
                            {
                                if (ExistSOLMERENForRecompositor(elit))
                                    selectList.Add(idel);
                            }
                        }
                    }
                    catch (Exception)
                    { }
                }
            }

            //----вид с чертежами
            ElementMulticlassFilter filterPlan = new ElementMulticlassFilter(new List<Type> { typeof(ViewPlan) });
            List<View> listPlan = new FilteredElementCollector(doc).WherePasses(filterPlan).Cast<View>().Where(v => v.CanBePrinted).ToList();
            foreach (Autodesk.Revit.DB.View orgView in listPlan)
            {
                // Plan views whose collection throws are skipped.
                try
                {
                    var selList = new FilteredElementCollector(doc, orgView.Id).WhereElementIsNotElementType().ToElementIds();
                    foreach (ElementId idEl in selList)
                    {
                        Element el = doc.GetElement(idEl);
                        if (CategoriesSOLMEREN.IsCategorySOLMEREN(el.Category))
                        {
                            if (!selectList.Contains(idEl))
                            {
                                if (ExistSOLMERENForRecompositor(el))
                                    selectList.Add(idEl);
                            }
                        }
                    }

                }
                catch (Exception){ }
            }

            return selectList;
        }

        /// <summary>
        /// Returns IDs from the active view whose element has text, a non-null category and a
        /// SOLMEREN category. It adds every assembly instance in the document that the view shows
        /// under temporary hide/isolate and that Class1.ExistSOLMEREN accepts.
        /// </summary>
        public IEnumerable<ElementId> GetAllElementsActiveViewWithSOLMEREN(Document doc)
        {
            View acView = doc.ActiveView;
            // ExistSOLMERENForRecompositor runs first in the condition, so "@@@" elements are
            // recorded even when the category test would reject them.
            List<ElementId> selectList2 = new FilteredElementCollector(doc, acView.Id).ToElementIds().Where(e => ExistSOLMERENForRecompositor(doc.GetElement(e)) == true &&
            doc.GetElement(e).Category != null && CategoriesSOLMEREN.IsCategorySOLMEREN(SetSOLMERENMain.GetBuiltInCategory(doc.GetElement(e).Category)) == true).ToList();
            ElementClassFilter filterAssembly = new ElementClassFilter(typeof(AssemblyInstance));
            FilteredElementCollector filters = new FilteredElementCollector(doc);
            var assembklyInstances = filters.WherePasses(filterAssembly).ToElements();

            foreach (Element syborki in assembklyInstances)
            {
                // Assemblies are checked with Class1.ExistSOLMEREN rather than
                // ExistSOLMERENForRecompositor, so no "@@@" recording happens for them. They may
                // repeat IDs already found, and Execute removes the duplicates.
                if (acView.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate, syborki.Id))
                {
                    if (Class1.ExistSOLMEREN(syborki))
                        selectList2.Add(syborki.Id);
                }
                
            }
            return selectList2;
        }

        /// <summary>
        /// Hides the given elements in acView and returns the IDs hidden. Elements that can be
        /// hidden directly are taken when HiddenElements.SetIsHide returns true. Model groups that
        /// cannot be hidden contribute those of their members in SOLMEREN categories that pass the
        /// same tests. All IDs are hidden in one HideElements call, which needs an open
        /// transaction, and the list is stored through DataLastElementsHide; nothing is hidden or
        /// stored for an empty result.
        /// </summary>
        public static List<ElementId> HideElementsInView(Document doc, View acView, IEnumerable<ElementId> Elm_ID)
        {
            HiddenElements hide = new HiddenElements();
            List<ElementId> HideElements = new List<ElementId>();
            foreach (ElementId idHidE in Elm_ID)
            {

                Element elo = doc.GetElement(idHidE);
                if (elo.CanBeHidden(acView))
                {
                    if (hide.SetIsHide(doc.GetElement(idHidE), true))
                        HideElements.Add(idHidE);
                }
                else if (elo.Category.Id.IntegerValue == (int)BuiltInCategory.OST_IOSModelGroups)
                {
                    // An element in the OST_IOSModelGroups category is cast to Group, and its
                    // members are tried one by one.
                    Group gr = (Group)elo;
                    ICollection<ElementId> ids = gr.GetMemberIds();
                    foreach (ElementId id_elem in ids)
                    {

                        Element element = doc.GetElement(id_elem);
                        // Members without a category are skipped.
                        if (element.Category != null)
                        {
                            if (CategoriesSOLMEREN.IsCategorySOLMEREN(element.Category))
                                if (element.CanBeHidden(acView))
                                {
                                    if (hide.SetIsHide(element, true))
                                        HideElements.Add(id_elem);
                                }
                        }

                    }
                }
            }
            if (HideElements.Count != 0)
            {
                acView.HideElements(HideElements);
                DataLastElementsHide dataHide = new DataLastElementsHide(doc);
                // Stored as IDs joined with ", ", e.g. "101, 205".
                dataHide.WriteListHide(string.Join(", ", HideElements));
            }
            return HideElements;
        }

        /// <summary>
        /// Returns true when the element's text from SOLMERENForDataStorage is neither blank nor
        /// exactly "@@@". Blank text returns false. "@@@" also returns false and adds the ID to
        /// elemensIDSetted, so every call can change the hide list.
        /// </summary>
        public bool ExistSOLMERENForRecompositor(Element el)
        {
            SOLMERENForDataStorage solmerenFD = new SOLMERENForDataStorage();
            string param = solmerenFD.GetTextSOLMEREN(el);
            
            if (string.IsNullOrEmpty(param) || string.IsNullOrWhiteSpace(param))
            {
                return false;
            }
            else if (param == "@@@")
            {
                elemensIDSetted.Add(el.Id);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds the XML tree. The root SOLMEREN_Recomposer_Document has a SOLMEREN_Recomposer
        /// child (ProjectName, version) and a SourceInformation child holding Data, which carries
        /// data's attributes and one Item child with 13 attributes per row. Stored
        /// EstimateInformation nodes are appended to the root last, and then the file is saved.
        /// </summary>
        static void WriteXmlFile(string filename, SOLMEREN_Recomposer_Document solmeren_Recomposer_document, Document doc)
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlDeclaration xmldecl;
            // The declaration carries version 1.0 only; encoding and standalone are omitted
            // because null is passed for them.
            xmldecl = xmlDocument.CreateXmlDeclaration("1.0", null, null);
            xmlDocument.AppendChild(xmldecl);
            XmlElement SOLMEREN_Recomposer_Documents = xmlDocument.CreateElement("SOLMEREN_Recomposer_Document");

            XmlElement SOLMEREN_Recomposer = xmlDocument.CreateElement("SOLMEREN_Recomposer");


            XmlAttribute attrProjectName = xmlDocument.CreateAttribute("ProjectName");
            attrProjectName.InnerText = solmeren_Recomposer_document.solmeren_Recomposer.ProjectName;
            SOLMEREN_Recomposer.Attributes.Append(attrProjectName);

            XmlAttribute attrVersion = xmlDocument.CreateAttribute("version");
            attrVersion.InnerText = solmeren_Recomposer_document.solmeren_Recomposer.version;
            SOLMEREN_Recomposer.Attributes.Append(attrVersion);
            SOLMEREN_Recomposer_Documents.AppendChild(SOLMEREN_Recomposer);

            XmlElement Data = xmlDocument.CreateElement("Data");

            XmlAttribute attrSource = xmlDocument.CreateAttribute("Source");
            attrSource.InnerText = solmeren_Recomposer_document.sourceInformation.data.Source;
            Data.Attributes.Append(attrSource);

            XmlAttribute attrDataListCount = xmlDocument.CreateAttribute("DataListCount");
            attrDataListCount.InnerText = solmeren_Recomposer_document.sourceInformation.data.DataListCount;
            Data.Attributes.Append(attrDataListCount);


            XmlAttribute attrName = xmlDocument.CreateAttribute("Name");
            attrName.InnerText = solmeren_Recomposer_document.sourceInformation.data.Name;
            Data.Attributes.Append(attrName);

            XmlAttribute attrInputType = xmlDocument.CreateAttribute("InputType");
            attrInputType.InnerText = solmeren_Recomposer_document.sourceInformation.data.InputType;
            Data.Attributes.Append(attrInputType);

            XmlAttribute attrSyncName = xmlDocument.CreateAttribute("SyncName");
            attrSyncName.InnerText = solmeren_Recomposer_document.sourceInformation.data.SyncName;
            Data.Attributes.Append(attrSyncName);

            // Attribute names match the Item properties, except that Id is written as "ID" and
            // IFC_Guid as "IFC_GUID". Attribute order follows the code below.
            foreach (var item in solmeren_Recomposer_document.sourceInformation.data.Items)
            {
                XmlElement Item = xmlDocument.CreateElement("Item");

                XmlAttribute attrAliases = xmlDocument.CreateAttribute("Aliases");
                attrAliases.InnerText = item.Aliases;
                Item.Attributes.Append(attrAliases);


                XmlAttribute attrCode = xmlDocument.CreateAttribute("Code");
                attrCode.InnerText = item.Code;
                Item.Attributes.Append(attrCode);

                XmlAttribute attrFullName = xmlDocument.CreateAttribute("FullName");
                attrFullName.InnerText = item.FullName;
                Item.Attributes.Append(attrFullName);

                XmlAttribute attrShortName = xmlDocument.CreateAttribute("ShortName");
                attrShortName.InnerText = item.ShortName;
                Item.Attributes.Append(attrShortName);

                XmlAttribute attrLevelType = xmlDocument.CreateAttribute("LevelType");
                attrLevelType.InnerText = item.LevelType;
                Item.Attributes.Append(attrLevelType);

                XmlAttribute attrLayerName = xmlDocument.CreateAttribute("LayerName");
                attrLayerName.InnerText = item.LayerName;
                Item.Attributes.Append(attrLayerName);

                XmlAttribute attrAddress = xmlDocument.CreateAttribute("Address");
                attrAddress.InnerText = item.Address;
                Item.Attributes.Append(attrAddress);

                XmlAttribute attrMatherial = xmlDocument.CreateAttribute("Matherial");
                attrMatherial.InnerText = item.Matherial;
                Item.Attributes.Append(attrMatherial);

                XmlAttribute attrID = xmlDocument.CreateAttribute("ID");
                attrID.InnerText = item.Id;
                Item.Attributes.Append(attrID);

                XmlAttribute attrBIM_UID = xmlDocument.CreateAttribute("BIM_UID");
                attrBIM_UID.InnerText = item.BIM_UID;
                Item.Attributes.Append(attrBIM_UID);

                XmlAttribute attrNumberLayer = xmlDocument.CreateAttribute("NumberLayer");
                attrNumberLayer.InnerText = item.NumberLayer;
                Item.Attributes.Append(attrNumberLayer);

                XmlAttribute attrIfc_GUID = xmlDocument.CreateAttribute("IFC_GUID");
                attrIfc_GUID.InnerText = item.IFC_Guid;
                Item.Attributes.Append(attrIfc_GUID);

                XmlAttribute attrUserParams = xmlDocument.CreateAttribute("UserParams");
                attrUserParams.InnerText = item.UserParams;
                Item.Attributes.Append(attrUserParams);

                Data.AppendChild(Item);
            }
            
            // SourceInformation is attached after SOLMEREN_Recomposer, so it becomes the root's
            // second child.
            XmlElement sourceInformation = xmlDocument.CreateElement("SourceInformation");
            sourceInformation.AppendChild(Data);
            SOLMEREN_Recomposer_Documents.AppendChild(sourceInformation);
            xmlDocument.AppendChild(SOLMEREN_Recomposer_Documents);

            // Estimate data is read from the document through AdnSettingsDataStorageHelper; an
            // empty result adds nothing.
            AdnSettingsDataStorageHelper adnSettingsDataStorageHelper = new AdnSettingsDataStorageHelper(doc);
            string dataEstimate = adnSettingsDataStorageHelper.Read();
            if (!string.IsNullOrEmpty(dataEstimate))
            {
                XmlDocument xmlEstimate = new XmlDocument();
                // LoadXml throws on text that is not well-formed. The exception leaves this method
                // before Save, so no file is written and Execute returns Cancelled.
                xmlEstimate.LoadXml(dataEstimate);

                // Only direct children of the stored root named exactly "EstimateInformation" are
                // copied. ImportNode with true brings their whole subtrees into this document.
                foreach (var itemEstimate in xmlEstimate.DocumentElement.ChildNodes)
                {
                    if (itemEstimate is XmlNode xml)
                        if (xml.Name.Equals("EstimateInformation"))
                        {
                            XmlNode importedNode = xmlDocument.ImportNode(xml, true);
                            xmlDocument.DocumentElement.AppendChild(importedNode);
                        }
                }

            }

            // Save replaces any existing file at the path.
            xmlDocument.Save(filename);


            
        }


        /// <summary>
        /// Builds LayerName (the level name) and Address (the level followed by
        /// "\category\family\name"). The name part comes from the element itself. For rebar and
        /// fabric reinforcement, the level is then looked up on the host returned by
        /// Class1.GetHostRebar, when there is one.
        /// </summary>
        private static void GetAdressLayerName(Element elm, out string layerName, out string addressVal)
        {
            StringBuilder nameSb = new StringBuilder();
            string nameValue = "\\" + elm.Category.Name + "\\" + Class1.Show_Name_Family_Full(elm) + "\\" + elm.Name;
            var bic = SetSOLMERENMain.GetBuiltInCategory(elm.Category);
            if (bic == BuiltInCategory.OST_FabricReinforcement || bic == BuiltInCategory.OST_Rebar)
            {
                Element hostRebar = Class1.GetHostRebar(elm);

                if (hostRebar != null)
                    elm = hostRebar;
            }
            Level level = Class1.GetLevelInformation(elm);
            string levelName = string.Empty;
            // Level fallback order: Class1.GetLevelInformation, then the value text of a "базовый
            // уровень" parameter, then the host family instance's level or its "базовый уровень"
            // value. An element that is not a hosted family instance gets "нет уровня". A hosted
            // one whose host yields nothing gets an empty name.
            if (level == null)
            {
                if (Class1.Select_Parameter(elm, "базовый уровень") != null)
                {
                    levelName = Class1.Select_Parameter(elm, "базовый уровень").AsValueString();
                }
                else
                {
                    FamilyInstance family = elm as FamilyInstance;
                    if (family != null && family.Host != null)
                    {
                        Level level2 = Class1.GetLevelInformation(family.Host);

                        if (level2 != null)
                        {
                            levelName = level2.Name;
                        }
                        else
                        {
                            if (Class1.Select_Parameter(family.Host, "базовый уровень") != null)
                            {
                                levelName = Class1.Select_Parameter(family.Host, "базовый уровень").AsValueString();
                            }
                        }
                    }
                    else
                    {
                        levelName = "нет уровня";
                    }
                }

                layerName = levelName;
            }
            else
            {
                layerName = level.Name;
            }
            // Example: level "L1", category "Стены", family text F and name "N" give the Address
            // "L1\Стены\F\N".
            nameSb.Append(layerName);
            nameSb.Append(nameValue);
            addressVal = nameSb.ToString();
        }

        /// <summary>
        /// FullName is the category name, then the Class1.Show_Name_Family_Full output with no
        /// separator, then a space and the element name, e.g. "Стены" + "F" + " N" gives "СтеныF
        /// N".
        /// </summary>
        static string GetNameFull(Element elm)
        {
            StringBuilder nameSb = new StringBuilder();
            nameSb.Append(elm.Category.Name);
            nameSb.Append(Class1.Show_Name_Family_Full(elm));
            nameSb.Append(" " + elm.Name);
            return nameSb.ToString();
        }
        /// <summary>
        /// Rewrites the newline-separated key=value text inf for a single layer of width LayerWidth
        /// and returns it. Floors and roofs get the new thickness and a volume computed from area;
        /// ceilings get only the volume; walls get thickness, base area, and gross and net volumes.
        /// Each value is read from just after "key=" up to the next "\n". Computed zeros are
        /// written as empty values.
        /// </summary>
        public static string GetParameterJustMulty(Element elem, string LayerWidth, string inf)
        {
            var bic = SetSOLMERENMain.GetBuiltInCategory(elem.Category);
            if (bic == BuiltInCategory.OST_Floors || bic == BuiltInCategory.OST_Roofs)
            {
                double Area = 0;
                // In this branch, "Толщина=", "Площадь=" and "Объем=" must all be present and
                // followed by "\n"; otherwise IndexOf gives -1 and Substring throws.
                int plIndx = inf.IndexOf("Толщина=");
                int enlineIndx = inf.IndexOf("\n", plIndx);
                var str1 = inf.Substring(plIndx + 8, enlineIndx - plIndx - 8);

                // Replace swaps every occurrence of the old "Толщина=value" text, not only the one
                // found.
                inf = inf.Replace("Толщина=" + str1, "Толщина=" + LayerWidth);
                plIndx = inf.IndexOf("Площадь=");
                enlineIndx = inf.IndexOf("\n", plIndx);
                var str = inf.Substring(plIndx + 8, enlineIndx - plIndx - 8);
                if (!string.IsNullOrEmpty(str))
                {
                    bool bResult = Class1.Has_Only_Digital(str);
                    if (bResult)
                    {
                        Area = Convert.ToDouble(str);
                    }
                }
                else
                    Area = 0;

                // Volume is area × width / 1000, rounded to 6 places; e.g. Площадь=12.5 and
                // LayerWidth "200" give Объем=2.5. In this branch, LayerWidth is converted without
                // a digit check.
                double ValueOb = Math.Round(Area * Convert.ToDouble(LayerWidth) / 1000, 6);
                plIndx = inf.IndexOf("Объем=");
                enlineIndx = inf.IndexOf("\n", plIndx);
                str = inf.Substring(plIndx + 6, enlineIndx - plIndx - 6);
                if (ValueOb != 0)
                    inf = inf.Replace("Объем=" + str, "Объем=" + ValueOb.ToString());
                else
                    inf = inf.Replace("Объем=" + str, "Объем=");

            }
            // Ceilings get the same area and volume steps, without changing Толщина.
            if (bic == BuiltInCategory.OST_Ceilings)
            {
                double Area = 0;
                int plIndx = inf.IndexOf("Площадь=");
                int enlineIndx = inf.IndexOf("\n", plIndx);
                var str = inf.Substring(plIndx + 8, enlineIndx - plIndx - 8);
                if (!string.IsNullOrEmpty(str))
                {
                    bool bResult = Class1.Has_Only_Digital(str);
                    if (bResult)
                    {
                        Area = Convert.ToDouble(str);
                    }
                }
                else
                    Area = 0;

                double ValueOb = Math.Round(Area * Convert.ToDouble(LayerWidth) / 1000, 6);
                plIndx = inf.IndexOf("Объем=");
                enlineIndx = inf.IndexOf("\n", plIndx);
                str = inf.Substring(plIndx + 6, enlineIndx - plIndx - 6);
                if (ValueOb != 0)
                    inf = inf.Replace("Объем=" + str, "Объем=" + ValueOb.ToString());
                else
                    inf = inf.Replace("Объем=" + str, "Объем=");

            }
            // Walls: every key is optional here and is handled only when found, but a found key
            // must still end with "\n". "Площадь брутто=" does not contain "Площадь=", so the two
            // area lookups do not collide; the same holds for "Объем брутто=" and "Объем=".
            if (bic == BuiltInCategory.OST_Walls)
            {



                double areaGross = 0;
                double areaNet = 0;
                double len = 0;
                string str = string.Empty;
                int GrossAreaIndex = inf.IndexOf("Площадь брутто=");
                int GrossAreaIndex1;
                if (GrossAreaIndex != -1)
                {
                    GrossAreaIndex1 = inf.IndexOf("\n", GrossAreaIndex);
                    str = inf.Substring(GrossAreaIndex + 15, GrossAreaIndex1 - GrossAreaIndex - 15);
                    if (!string.IsNullOrEmpty(str))
                    {
                        bool bResult = Class1.Has_Only_Digital(str);
                        if (bResult)
                        {
                            areaGross = Convert.ToDouble(str);
                        }
                    }
                    else
                        areaGross = 0;

                }

                GrossAreaIndex = inf.IndexOf("Площадь=");
                if (GrossAreaIndex != -1)
                {
                    GrossAreaIndex1 = inf.IndexOf("\n", GrossAreaIndex);
                    str = inf.Substring(GrossAreaIndex + 8, GrossAreaIndex1 - GrossAreaIndex - 8);

                    if (!string.IsNullOrEmpty(str))
                    {
                        bool bResult = Class1.Has_Only_Digital(str);
                        if (bResult)
                        {
                            areaNet = Convert.ToDouble(str);
                        }
                    }
                    else
                        areaNet = 0;

                }

                GrossAreaIndex = inf.IndexOf("Длина=");
                if (GrossAreaIndex != -1)
                {
                    GrossAreaIndex1 = inf.IndexOf("\n", GrossAreaIndex);
                    str = inf.Substring(GrossAreaIndex + 6, GrossAreaIndex1 - GrossAreaIndex - 6);
                    if (!string.IsNullOrEmpty(str))
                    {
                        bool bResult = Class1.Has_Only_Digital(str);
                        if (bResult)
                        {
                            len = Convert.ToDouble(str);
                        }
                    }
                    else
                        len = 0;
                }

                GrossAreaIndex = inf.IndexOf("Толщина=");
                if (GrossAreaIndex != -1)
                {
                    GrossAreaIndex1 = inf.IndexOf("\n", GrossAreaIndex);
                    str = inf.Substring(GrossAreaIndex + 8, GrossAreaIndex1 - GrossAreaIndex - 8);
                    inf = inf.Replace("Толщина=" + str, "Толщина=" + LayerWidth);

                }

                //--------------Расчет брутто
                double width = 0;
                double baseArea = 0;
                // width is used only when LayerWidth passes Has_Only_Digital. Otherwise it stays
                // 0, and the base area and both volumes become empty.
                if (Class1.Has_Only_Digital(LayerWidth))
                {
                    width = Convert.ToDouble(LayerWidth);
                }
                // Base area is width × length / 1,000,000; e.g. width 200 and Длина=5000 give 1.
                if (len != 0 && width != 0)
                    baseArea = Math.Round(width * len / 1000 / 1000, 6);


                GrossAreaIndex = inf.IndexOf("Площадь основания=");
                if (GrossAreaIndex != -1)
                {
                    GrossAreaIndex1 = inf.IndexOf("\n", GrossAreaIndex);
                    str = inf.Substring(GrossAreaIndex + 18, GrossAreaIndex1 - GrossAreaIndex - 18);
                    if (baseArea != 0)
                        inf = inf.Replace("Площадь основания=" + str, "Площадь основания=" + baseArea.ToString());
                    else
                        inf = inf.Replace("Площадь основания=" + str, "Площадь основания=");
                }
                // Gross volume is Площадь брутто × width / 1000; e.g. 10 and 200 give 2.
                double volumeGrossActual = 0;
                if (areaGross != 0 && width != 0)
                    volumeGrossActual = Math.Round(areaGross * width / 1000, 6);
                GrossAreaIndex = inf.IndexOf("Объем брутто=");
                if (GrossAreaIndex != -1)
                {
                    GrossAreaIndex1 = inf.IndexOf("\n", GrossAreaIndex);
                    str = inf.Substring(GrossAreaIndex + 13, GrossAreaIndex1 - GrossAreaIndex - 13);
                    if (volumeGrossActual != 0)
                        inf = inf.Replace("Объем брутто=" + str, "Объем брутто=" + volumeGrossActual.ToString());
                    else
                        inf = inf.Replace("Объем брутто=" + str, "Объем брутто=");
                }
                // Net volume comes from Площадь, e.g. 8 and 200 give 1.6. A zero result writes an
                // empty Объем.
                double volumeNetActual = 0;
                if (width != 0)
                    volumeNetActual = Math.Round(areaNet * width / 1000, 6);
                GrossAreaIndex = inf.IndexOf("Объем=");
                if (GrossAreaIndex != -1)
                {
                    GrossAreaIndex1 = inf.IndexOf("\n", GrossAreaIndex);
                    str = inf.Substring(GrossAreaIndex + 6, GrossAreaIndex1 - GrossAreaIndex - 6);
                    if (volumeNetActual != 0)
                        inf = inf.Replace("Объем=" + str, "Объем=" + volumeNetActual.ToString());
                    else
                        inf = inf.Replace("Объем=" + str, "Объем=");
                }

            }
            return inf;
        }
        /// <summary>
        /// Builds the rows for one deferred wall after GetBruttoWall has filled its gross and net
        /// values. Those values come in Revit's internal feet-based units and are converted to
        /// square and cubic metres with 0.3048 factors. Extra key=value lines go in front of the
        /// collected parameters so alias resolution can use them, and the same code parsing as in
        /// Execute follows. Exceptions are not caught here.
        /// </summary>
        public void GetItemWalls(BruttoWall wall, out List<Item> itemOut)
        {
            double areaCoefficient = 0.3048 * 0.3048;
            double volumeCoefficient = 0.3048 * 0.3048 * 0.3048;
            string errElemId = string.Empty;
            string paramUser = string.Empty;
            string userParameterForExport = string.Empty;
            string layerName = string.Empty;
            string addressValue = string.Empty;
            string mtrl = string.Empty;
            List<Item> items = new List<Item>();


            Element el = wall.el;
            IList<CompoundStructureLayer> multiLayers;
            SetSOLMERENMain.IsMultiLayers(doc, el, out multiLayers);
            string ABCrevit = wall.estimate;

            // Openings area is (gross − net) × 0.09290304; e.g. 100 and 90 square feet give
            // 0.929030.
            double openingsArea = Math.Round((wall.areaGross - wall.areaNet) * areaCoefficient, 6);
            paramUser = Class1.CollectParametersForSOLMEREN(commandData, el, false, "высота", Class1.Action.export);
            // Each line is prepended, so the final order is reversed: Наличие проемов, Площадь
            // проемов, Количество проемов, Площадь конструкций опалубки, Объем брутто, Площадь
            // брутто, then the collected parameters.
            paramUser = "Площадь брутто=" + Math.Round(wall.areaGross * areaCoefficient, 6) + "\n" + paramUser;
            paramUser = "Объем брутто=" + Math.Round(wall.volumeGross * volumeCoefficient, 6) + "\n" + paramUser;
            // Formwork area is twice the gross area in square metres.
            paramUser = "Площадь конструкций опалубки=" + Math.Round(wall.areaGross * areaCoefficient * 2, 6) + "\n" + paramUser;
            paramUser = "Количество проемов=" + wall.countOpening.ToString() + "\n" + paramUser;
            paramUser = "Площадь проемов=" + openingsArea.ToString() + "\n" + paramUser;
            // Openings count as present when their area exceeds 0.000001 square metres.
            if(openingsArea>0.000001)
                paramUser = "Наличие проемов=Да" + "\n" + paramUser;
            else
                paramUser = "Наличие проемов=Нет" + "\n" + paramUser;


            // Same '?' split and per-code handling as in Execute; failures go to Err with the
            // wall's ID.
            string[] strArr = ABCrevit.Split('?');

            for (int i = 1; i < strArr.Count(); i++)
            {
                string code = strArr[i].Replace("#ПОПРАВКА", "ППОПРАВКА").Replace("#)", "UU");
                string comment = Class1.GetValueParameterFromRevitAlias(commandData, el, code, out errElemId, paramUser);
                if (string.IsNullOrEmpty(comment))
                {
                    Err.Append("\n" + el.Id + "  " + errElemId);
                    continue;
                }
                Item item = new Item();


                int materialIndex = comment.IndexOf('$');
                if (materialIndex != -1)
                {
                    mtrl = comment.Substring(materialIndex + 1);
                }
                else
                {
                    mtrl = Class1.Get_material_Elem(doc, el);
                }
                if (string.IsNullOrEmpty(mtrl))
                {
                    item.Matherial = string.Empty;
                }
                else
                {
                    item.Matherial = mtrl;
                }

                int numLayerIndex = comment.IndexOf("#@");
                if (numLayerIndex != -1)
                {
                    int numLayerIndex1 = comment.LastIndexOf("#", numLayerIndex - 1);
                    if (numLayerIndex1 != -1)
                    {
                        string numLayer = comment.Substring(numLayerIndex1 + 1, numLayerIndex - numLayerIndex1 - 1);

                        comment = comment.Remove(numLayerIndex1);
                        if (numLayer.Length < 4 | numLayer.Contains("!"))
                            item.NumberLayer = numLayer;
                        else
                            item.NumberLayer = "-1";
                    }

                }
                else
                    item.NumberLayer = "-1";

                if (comment.Contains("$"))
                {
                    materialIndex = comment.IndexOf('$');
                    comment = comment.Substring(0, materialIndex - 1);
                }

                item.Code = comment.Replace("UU", "#)").Replace("ППОПРАВКА", "#ПОПРАВКА").Trim();
                item.Aliases = code.Substring(0, code.IndexOf('*') + 1).Replace("UU", "#)").Replace("ППОПРАВКА", "#ПОПРАВКА").Trim();
                string name = el.Name;
                string id = el.Id.ToString();
                string bimUid = el.UniqueId;
                string ifc_guid = string.Empty;
                Parameter paramGuid = el.get_Parameter(BuiltInParameter.IFC_GUID);
                if (paramGuid == null) paramGuid = el.LookupParameter("IfcGuid");
                if (paramGuid != null)
                    ifc_guid = paramGuid.AsString();
                item.Id = id;
                item.ShortName = name;
                item.LevelType = "5";
                GetAdressLayerName(el, out layerName, out addressValue);
                item.Address = addressValue;
                item.LayerName = layerName;
                item.FullName = GetNameFull(el);
                item.BIM_UID = bimUid;
                item.IFC_Guid = ifc_guid;
                // UserParams stays the empty string set at the top of this method.
                item.UserParams = userParameterForExport;
                items.Add(item);
            }
            itemOut = items;

        }
        /// <summary>
        /// Measures deferred walls and returns their rows. It first reads net area, net volume and
        /// each wall's inserts. Inside a transaction it then deletes all collected inserts
        /// together, regenerates the document and reads the same parameters again as gross values;
        /// GetItemWalls builds the rows, and the wall is added to Elm_ID. The transaction is always
        /// rolled back, so the deletions never stay in the model. On failure it returns false with
        /// the rows built so far.
        /// </summary>
        bool GetBruttoWall(List<BruttoWall> walls, out List<Item> itemsBruttoWalls)
        {
            
            List<ElementId> IDelTemp = new List<ElementId>();
            List<BruttoWall> objectsB = new List<BruttoWall>();
            List<Item>  itemsB= new List<Item>();
            foreach (var wall in walls)
            {
                // This pass is outside the try, so a wall lacking these parameters or not being a
                // HostObject throws to Execute, which then returns Cancelled.
                double areaNet = wall.el.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                double volumeNet = wall.el.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble();
                // FindInserts with all flags true gathers openings, shadows, embedded walls and
                // shared embedded inserts; their count becomes countOpening.
                IList<ElementId> insertIds = ((HostObject)wall.el).FindInserts(true, true, true, true);
                IDelTemp.AddRange(insertIds);
                wall.volumeNet = volumeNet;
                wall.areaNet = areaNet;
                wall.countOpening = insertIds.Count();
                objectsB.Add(wall);
            }


            Transaction transactions = new Transaction(doc);
            try
            {
                transactions.Start("Temp");
                // All inserts of all walls are removed in one call before any gross value is read,
                // so every wall is measured without any of them.
                doc.Delete(IDelTemp);

                doc.Regenerate();

                foreach (var wall in objectsB)
                {
                    List<Item> items = new List<Item>();

                    double valueGross = wall.el.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                    double volumeGross = wall.el.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble();
                    wall.volumeGross = volumeGross;
                    wall.areaGross = valueGross;

                    GetItemWalls(wall, out items);
                    itemsB.AddRange(items);
                    Elm_ID.Add(wall.el.Id);
                }
                // SetClearAfterRollback(true) clears failures posted during the transaction once
                // it is rolled back.
                FailureHandlingOptions failOpt = transactions.GetFailureHandlingOptions();
                transactions.SetFailureHandlingOptions(failOpt.SetClearAfterRollback(true));
                // Rolling back restores the deleted inserts.
                transactions.RollBack();
                itemsBruttoWalls = itemsB;
                return true;
            }
            catch (Exception)
            {
                // On failure the transaction is rolled back, and each wall not yet in Elm_ID is
                // logged in Err. Walls processed before the failure keep their rows.
                transactions.RollBack();
                foreach (var wall in objectsB.Where(w => !Elm_ID.Contains(w.el.Id)))
                    Err.Append("\n" + wall.el.Id.ToString());
                itemsBruttoWalls = itemsB;
                return false;

            }
        }

        /// <summary>
        /// One exported row per resolved code. WriteXmlFile writes each property as an attribute of
        /// an Item element.
        /// </summary>
        public class Item
        {
            public string Aliases { get; set; }
            public string Code { get; set; }
            public string FullName { get; set; }
            public string ShortName { get; set; }
            public string LevelType { get; set; }
            public string LayerName { get; set; }
            public string Address { get; set; }
            /// <summary>
            /// Spelled Matherial both here and in the XML attribute name.
            /// </summary>
            public string Matherial { get; set; }
            /// <summary>
            /// Holds "-1" when no usable layer marker was found.
            /// </summary>
            public string NumberLayer { get; set; }
            public string Id { get; set; }
            public string BIM_UID { get; set; }
            public string IFC_Guid { get; set; }

            /// <summary>
            /// '||'-joined name=value pairs from the "{примечание}" parameters; empty for deferred
            /// walls.
            /// </summary>
            public string UserParams { get; set; }

        }

        /// <summary>
        /// Attributes and rows of the Data element.
        /// </summary>
        public class Data
        {
            public string Source { get; set; }
            /// <summary>
            /// Count of candidate elements, as text, not the number of Items.
            /// </summary>
            public string DataListCount { get; set; }
            public string Name { get; set; }
            public string InputType { get; set; }
            public string SyncName { get; set; }
            /// <summary>
            /// Starts empty; Execute replaces it with the shared Items list.
            /// </summary>
            public List<Item> Items { get; set; } = new List<Item>();
        }

        /// <summary>
        /// Wraps Data and is written as the SourceInformation element.
        /// </summary>
        public class SourceInformation
        {
            public Data data { get; set; }

        }

        /// <summary>
        /// Row container, initialised empty. The EstimateInformation elements in the output are
        /// copied from the document's stored XML by WriteXmlFile.
        /// </summary>
        public class EstimateInformation
        {
            public List<Item> Items { get; set; } = new List<Item>();
        }

        /// <summary>
        /// Values for the SOLMEREN_Recomposer element: the model's file name and the result of
        /// VersionRevit.GetVersion.
        /// </summary>
        public class SOLMEREN_Recomposer
        {
                
            public string ProjectName { get; set; }
            public string version { get; set; }
        }

        /// <summary>
        /// Root object handed to WriteXmlFile. Its solmeren_Recomposer and sourceInformation must
        /// both be set, since the writer dereferences both.
        /// </summary>
        public class SOLMEREN_Recomposer_Document
        {
            public SOLMEREN_Recomposer solmeren_Recomposer { get; set; }
            public EstimateInformation estimateInformation { get; set; }
            public SourceInformation sourceInformation { get; set; }
        }
    }
}
