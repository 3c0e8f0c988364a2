/*
 * Clears the WBS value from Revit elements as an external command. It first builds a list of
 * element ids from one of three sources: the current selection, a single picked element, or every
 * id returned by ForCsv.GetAllElementsIdViewWithWBS. In each case it keeps only elements whose
 * value is non-empty. Stacked walls expand to their member walls, and members of a stacked wall
 * are read and written through WBSForDataStorage instead of the parameter. After the user confirms
 * the count, one transaction blanks the value on each listed element and collects the names of
 * elements whose parameter is read-only, which the user can then save to a file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using Document = Autodesk.Revit.DB.Document;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;
using Wall = Autodesk.Revit.DB.Wall;


namespace SOLMEREN {
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for this command, so the clearing
    /// step must start and commit its own Transaction before it changes anything.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class DeleteWBS : IExternalCommand {
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        static extern int SetWindowText(IntPtr hWnd, string lpString);
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
        /// <summary>
        /// Any exception escaping the body, including the one Revit raises when the user aborts the
        /// pick prompt, ends the command with Result.Cancelled. The normal paths return Succeeded,
        /// except the Cancel button of the first dialog.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
            try {
                UIApplication uiapp = commandData.Application;
                UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Document doc = uidoc.Document;
                Reference refer = null;
                Selection selected = uiapp.ActiveUIDocument.Selection;
                ICollection<ElementId> selectedElementsIds = selected.GetElementIds();
                // Collects the ids to clear. An id can appear twice: if a stacked wall and one of
                // its members are both selected, the member is added once by the stacked-wall loop
                // and once on its own, and the later count includes both.
                List<ElementId> allElements = new List<ElementId>();
                List<ElementId> clearSolmeren = new List<ElementId>();
                if (selectedElementsIds.Count != 0) {
                    foreach (ElementId i in selectedElementsIds) {
                        Element element = doc.GetElement(i);
                        // For a stacked wall, the wall itself is kept only if its value is
                        // non-empty, and then each member wall with a non-empty value is added.
                        // The continue skips the generic check below, so the stacked wall is not
                        // added a second time.
                        if (SetWBSMain.GetBuiltInCategory(element.Category) == BuiltInCategory.OST_StackedWalls) {
                            Wall wall = element as Wall;
                            if (!string.IsNullOrEmpty(ForCsv.GetStringParameterWBS(wall))) {
                                allElements.Add(wall.Id);
                            }
                            ICollection<ElementId> stackedElements = wall.GetStackedWallMemberIds();
                            foreach (ElementId element1 in stackedElements) {
                                if (!string.IsNullOrEmpty(ForCsv.GetStringParameterWBS(doc.GetElement(element1)))) {
                                    allElements.Add(element1);
                                }
                            }
                            continue;
                        }
                        else if (SetWBSMain.GetBuiltInCategory(element.Category) == BuiltInCategory.OST_Walls) {
                            Wall wall = element as Wall;
                            // A member of a stacked wall is tested through
                            // WBSForDataStorage.GetTextWBS rather than the parameter. If that text
                            // is empty, or the wall is not a member, control falls through to the
                            // generic parameter check.
                            if (wall != null && wall.IsStackedWallMember) {
                                if (!string.IsNullOrEmpty(new WBSForDataStorage().GetTextWBS(wall))) {
                                    allElements.Add(wall.Id);
                                    continue;
                                }
                            }
                        }
                        SetWBSMain.GetBuiltInCategory(element.Category);
                        // Any other element is kept when its parameter string is non-empty. For
                        // non-topography elements the status bar shows the running count, so the
                        // third kept element shows 3.
                        if (!string.IsNullOrEmpty(ForCsv.GetStringParameterWBS(element))) {
                            if (SetWBSMain.GetBuiltInCategory(element.Category) == BuiltInCategory.OST_Topography) {
                                allElements.Add(i);
                            }
                            else {
                                allElements.Add(i);
                                PropSOLMEREN.SetStatusText(Process.GetCurrentProcess().MainWindowHandle, "Выбрано " + allElements.Count().ToString() + " элементов");
                            }
                        }
                    }
                }
                else if (selectedElementsIds.Count == 0) {
                    // With nothing selected, the dialog offers three choices: Yes clears every
                    // project element, No lets the user pick one element, and Cancel ends the
                    // command.
                    TaskDialogResult result = new TaskDialog("Диалог") {
                        TitleAutoPrefix = false,
                        Title = "АВС",
                        AllowCancellation = true,
                        MainContent = "Очистить значение параметра Код вида работ у всех элементов проекта?",
                        CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No | TaskDialogCommonButtons.Cancel
                    }.Show();
                    if (result == TaskDialogResult.No) {
                        // PickObject throws Autodesk.Revit.Exceptions.OperationCanceledException
                        // when the user presses Escape; the outer catch turns that into
                        // Result.Cancelled.
                        refer = selected.PickObject(ObjectType.Element, "Выберите элемент");
                        Element element = doc.GetElement(refer);

                        if (SetWBSMain.GetBuiltInCategory(element.Category) == BuiltInCategory.OST_StackedWalls) {
                            Wall wall = element as Wall;

                            if (!string.IsNullOrEmpty(ForCsv.GetStringParameterWBS(wall))) {
                                allElements.Add(wall.Id);
                            }
                            ICollection<ElementId> stackedElements = wall.GetStackedWallMemberIds();

                            foreach (ElementId element1 in stackedElements) {
                                if (!string.IsNullOrEmpty(ForCsv.GetStringParameterWBS(doc.GetElement(element1)))) {
                                    allElements.Add(element1);
                                }
                            }
                        }
                        else if (SetWBSMain.GetBuiltInCategory(element.Category) == BuiltInCategory.OST_Walls && element as Wall is { IsStackedWallMember: true } wall) {
                            if (!string.IsNullOrEmpty(new WBSForDataStorage().GetTextWBS(wall))) {
                                allElements.Add(wall.Id);
                            }
                            else if (!string.IsNullOrEmpty(ForCsv.GetStringParameterWBS(wall))) {
                                allElements.Add(wall.Id);
                            }
                        }
                        else if (!string.IsNullOrEmpty(ForCsv.GetStringParameterWBS(element))) {
                            allElements.Add(element.Id);
                        }
                        // A picked element without a value ends the command here with its own
                        // message, so the project-wide empty message below is not shown.
                        if (allElements.Count == 0) {
                            TaskDialog.Show("SOLMEREN", "У выбранных элементов отсутствует заполненный параметр АВС");
                            return Result.Succeeded;
                        }

                    }
                    else if (result == TaskDialogResult.Yes) {
                        // Replaces the list with every id the helper returns. If it returns none,
                        // the empty check below reports it and stops.
                        allElements = ForCsv.GetAllElementsIdViewWithWBS(doc).ToList();

                    }
                    else if (result == TaskDialogResult.Cancel) {
                        return Result.Cancelled;
                    }
                }
                List<Element> elementWithReadOnlyPar = new List<Element>();
                string text = string.Empty;
                string textClear = string.Empty;
                TaskDialog taskDialog = new TaskDialog("Диалог") {
                    TitleAutoPrefix = false,
                    Title = "АВС",
                    AllowCancellation = true
                };
                // Reached from both the selection path and the dialog paths, so an empty list from
                // any source stops before a transaction is opened.
                if (allElements.Count == 0) {
                    System.Windows.Forms.MessageBox.Show("В проекте нет элементов с заполненным свойством Код вида работ", "SOLMEREN");

                    return Result.Succeeded;
                }
                // The message shows the list size, duplicates included. Selecting a stacked wall
                // with two valued members and a valued wall of its own gives 3.
                taskDialog.MainContent = "Будет очищенно значение параметра Код вида работ у " + allElements.Count.ToString() + " элементов";
                taskDialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.Cancel;
                TaskDialogResult taskDialogResult = taskDialog.Show();
                if (taskDialogResult == TaskDialogResult.Cancel) {
                    return Result.Succeeded;
                }
                else if (taskDialogResult == TaskDialogResult.Yes) {
                    // All changes go into one transaction, so they form a single undo step and are
                    // committed only after the loop and the bulk store have run.
                    Transaction deleteWbsPar = new Transaction(doc, "Очистить значение параметра Код вида работ");
                    deleteWbsPar.Start();
                    foreach (ElementId i in allElements) {
                        // Each element has its own try, so an exception on one element (for
                        // example, if ForCsv.GetParameterWBS yields null) is swallowed and the
                        // loop moves on to the next id.
                        try {
                            Element element = doc.GetElement(i);
                            WBSForDataStorage wbsForDataStorage = new WBSForDataStorage();
                            // The stacked wall's own value and each valued member's value are
                            // blanked through StoreWBS rather than through a parameter, and the
                            // continue skips the read-only check.
                            if (SetWBSMain.GetBuiltInCategory(element.Category) == BuiltInCategory.OST_StackedWalls) {
                                Wall wall = element as Wall;
                                if(!string.IsNullOrEmpty(ForCsv.GetStringParameterWBS(wall))) {
                                    wbsForDataStorage.StoreWBS(wall, string.Empty);
                                }
                                ICollection<ElementId> stackedElements = wall.GetStackedWallMemberIds();

                                foreach (ElementId element1 in stackedElements) {
                                    if (!string.IsNullOrEmpty(ForCsv.GetStringParameterWBS(doc.GetElement(element1)))) {
                                        wbsForDataStorage.StoreWBS(doc.GetElement(element1) as Wall, string.Empty);
                                    }
                                }
                                continue;
                            }
                            else {
                                Element element2 = doc.GetElement(i);
                                Parameter parameter = ForCsv.GetParameterWBS(element2);

                                // A stacked-wall member is cleared only through the storage, and
                                // the continue skips the parameter handling below.
                                if (SetWBSMain.GetBuiltInCategory(element.Category) == BuiltInCategory.OST_Walls) {
                                    Wall wall = element as Wall;
                                    if (wall.IsStackedWallMember) {
                                        wbsForDataStorage.StoreWBS(wall, string.Empty);
                                        continue;
                                    }
                                }

                                // A read-only parameter cannot be set, so the element is recorded
                                // and its name appended on a new tab-indented line for the report.
                                if (parameter.IsReadOnly) {
                                    elementWithReadOnlyPar.Add(element2);
                                    textClear = textClear + "\n\t" + element2.Name;
                                }
                                else if (!parameter.IsReadOnly && parameter.Set(text)) {
                                    clearSolmeren.Add(i);
                                }
                            }

                        }
                        catch (Exception) {
                        }
                    }
                    WBSForDataStorage wbsForDataStorage1 = new WBSForDataStorage();
                    // After the per-element loop, StoreWBSForList runs once over the whole id list
                    // with an empty string, inside the same transaction and before the commit.
                    wbsForDataStorage1.StoreWBSForList(doc, allElements, string.Empty);
                    deleteWbsPar.Commit();
                }
                // A non-empty textClear means at least one read-only parameter was found. The user
                // may write the collected names out through ForCsv.SaveTextToFile, and the command
                // returns without changing the selection.
                if (!string.IsNullOrEmpty(textClear)) {
                    taskDialogResult = new TaskDialog("АВС") {
                        Title = "АВС",
                        TitleAutoPrefix = false,
                        AllowCancellation = true,
                        MainContent = "У некоторых элементов не был очищен параметр Код вида работ. Сохранить сведения об этих элементах?",
                        CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No
                    }.Show();
                    if (taskDialogResult == TaskDialogResult.Yes) {
                        ForCsv.SaveTextToFile(textClear);
                    }
                    return Result.Succeeded;
                }
                // Otherwise the processed ids become the active selection, so the user can see
                // which elements were cleared.
                uiapp.ActiveUIDocument.Selection.SetElementIds(allElements);
                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException) {
                return Result.Cancelled;
            }
            catch (Exception) {
                return Result.Cancelled;
            }
        }
    }
}
