/*
 * Reads lines of the form "id?value" from a stream and returns the ids of elements whose values
 * pass the import checks. The ids in scope come from the current selection. When nothing is
 * selected, the user chooses between the active view (Yes) and all sheets (No). Values of "@@@"
 * are collected and passed in one batch to LikeSetSOLMEREN after the loop. Stacked walls go
 * through their own check, and every other element goes through DuplicateSOLMEREN, which raises
 * the two static events while NavigatorForm.formCreate is set. Per-line problems are gathered in
 * sbError instead of stopping the import. A second method pulls RVT parameter names out of a value
 * line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;
using System.Diagnostics;

namespace SOLMEREN
{
    class SetById
    {
        /// <summary>
        /// Compared with the category value from SetSOLMERENMain.GetBuiltInCategory, cast to long,
        /// to send stacked walls to their own parameter check.
        /// </summary>
        private const long StackedWallCategoryId = -2003500;

        /// <summary>
        /// Subscribers receive a one-element list, the normalized value and the document, and only
        /// while NavigatorForm.formCreate is true.
        /// </summary>
        public delegate void ForStructure(List<ElementId> list, string valueSOLMEREN, Document doc);
        public static event ForStructure SetToStructure;

        /// <summary>
        /// Raised immediately after SetToStructure with the same kind of one-element list.
        /// </summary>
        public delegate void MethodContainer(List<ElementId> list, Document doc);
        public static event MethodContainer onCountCost;


        /// <summary>
        /// Returns the accepted ids: regular matches first, in file order, then every "@@@" id. The
        /// reader is consumed to its end, and sbError collects the per-line messages.
        /// </summary>
        public static List<ElementId> setSOLMERENByID(System.IO.StreamReader reader,
                                                                                    ExternalCommandData cData,
                                                                                    out StringBuilder sbError)

        {
            // Получаем Id выбранных элементов.
            IEnumerable<ElementId> setOfId = null;

            List<ElementId> setWithutLikeSOLMEREN = new List<ElementId>();
            setOfId = cData.Application.ActiveUIDocument.Selection.GetElementIds();
            sbError = new StringBuilder();


            Autodesk.Revit.DB.Document curDoc = cData.Application.ActiveUIDocument.Document;
            List<ElementId> resultList = new List<ElementId>();
            int countTemp = 0;

            // Получения главного окна Revit для отображения в прогрессбаре статуса работы плагина
            IntPtr mWindow = Process.GetCurrentProcess().MainWindowHandle;

            List<ElementId> listLikeSet = new List<ElementId>();
            // With nothing selected the user picks the scope; if the dialog is cancelled, setOfId
            // stays empty, so no line matches and the result is empty.
            if (setOfId.Count() == 0)
            {
                TaskDialog taskDialog = new TaskDialog("Диалог")
                {
                    TitleAutoPrefix = false,
                    Title = "АВС",
                    AllowCancellation = true,
                    MainContent = "Импорт свойств только на видимые элементы?",
                    CommonButtons = (TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No)
                };
                TaskDialogResult tdRes = taskDialog.Show();

                if (tdRes == TaskDialogResult.No)
                {
                    ExportAlias ea = new ExportAlias();

                setOfId = ea.GetElementsIdsFromAllSheetsPlan(curDoc);

                }
                else if (tdRes == TaskDialogResult.Yes)
                {

                    setOfId = Class1.GetAllElementsIDActiveView(curDoc);
                }

            }

            while (!reader.EndOfStream)
            {

                if (countTemp % 9 == 0)
                {
                    System.Windows.Forms.Application.DoEvents();
                    SOLMEREN.PropSOLMEREN.SetStatusText(mWindow, "Обработано " + countTemp.ToString() + " строк.");
                }
                countTemp++;
                string readLine = reader.ReadLine();

                //В результате скрипта при выгрузке получались странные перенос строки
                if (readLine.Contains("?\n?"))
                {
                    readLine = readLine.Replace("?\n?", "?");
                }
                // Only the first '?' separates id from value, so "15?a?b" gives id "15" and value
                // "a?b".
                int index = readLine.IndexOf('?');

                if (index == -1)
                {
                    sbError.Append("\nНеправильный формат строки:\n" + readLine);
                    continue;
                }

                string elementId = readLine.Substring(0, index);
                int intId;
                // The id is trimmed before parsing; a non-numeric id is reported and its line
                // skipped.
                if (!int.TryParse(elementId.Trim(), out intId))
                {
                    sbError.Append("\n" + elementId + " :  Неправильный формат");
                    continue;
                }
                ElementId elId = new ElementId(intId);
                // Ids outside the chosen scope are skipped silently, without any error entry.
                if (setOfId.Contains<ElementId>(elId))
                {
                    // The untouched value is kept so the catch block can report it.
                    string rawValueSOLMEREN = readLine.Substring(index + 1);
                    string valueSOLMEREN = rawValueSOLMEREN;

                    try
                    {


                        // An exact "@@@" value bypasses normalization, the checks and the events;
                        // these ids are handled together after the loop.
                        if(valueSOLMEREN == "@@@")
                        {
                            listLikeSet.Add(elId);
                            continue;
                        }

                        valueSOLMEREN = Class1.CheckStringSOLMERENCorrectFormat(valueSOLMEREN);

                        // This check uses the untrimmed id text, unlike the parse above.
                        if (!Class1.Has_Only_Digital(elementId))
                        {
                            sbError.Append("\n" + elementId + " :  Неправильный формат");
                            continue;
                        }

                        //Проверка параметров типа и параметров экземпляра на корректность. 
                        //Если что то не так, то заполняется sbError строкой
                        DuplicateSOLMEREN dSOLMEREN = new DuplicateSOLMEREN(valueSOLMEREN, cData);
                        bool importValueForNULLParametrs = false;

                        StringBuilder sbNotTypeParametr = new StringBuilder();
                        // This is tested on the normalized value, so the marker must survive
                        // CheckStringSOLMERENCorrectFormat.
                        if (valueSOLMEREN.Contains("!"))
                        {
                            importValueForNULLParametrs = true; ///Это нужно, для того, чтобы при импорте параметров игнорировать отсутствующие параметры
                    }

                    Element el = curDoc.GetElement(elId);
                    string stackedWallError = string.Empty;

                    // Определяем категорию
                    if ((long)SOLMEREN.SetSOLMERENMain.GetBuiltInCategory(el.Category) == StackedWallCategoryId)
                    {
                        bool isStored = DuplicateSOLMEREN.ChekParameterForStackedWallForImportById(cData, el as Wall, valueSOLMEREN, out stackedWallError);
                        if (isStored)
                        {
                            resultList.Add(elId);
                        }
                        sbError.Append(stackedWallError);
                        continue;


                    }


                    // A non-empty returned text rejects the element.
                    string errorBuffer = dSOLMEREN.CheckElementWithoutTransaction(cData,
                                                                                                                    new List<ElementId>() { elId },
                                                                                                                    out setWithutLikeSOLMEREN,
                                                                                                                    out sbNotTypeParametr,
                                                                                                                    importValueForNULLParametrs).ToString();

                    // The events fire before errorBuffer is examined, so they also run for
                    // elements that are then rejected.
                    if (NavigatorForm.formCreate)
                    {
                        SetToStructure(new List<ElementId>() { elId }, valueSOLMEREN, curDoc);
                        onCountCost(new List<ElementId>() { elId }, curDoc);
                    }

                    if (!string.IsNullOrEmpty(errorBuffer))
                    {
                        sbError.Append(errorBuffer);
                        continue;
                            }

                            resultList.Add(elId);
                        }
                        catch (Exception e)
                    {
                        // The exception text is discarded; the message names only the id and the
                        // raw value.
                        sbError.Append("\n" + elementId + "  " + rawValueSOLMEREN);
                        continue;
                    }
                }
            }
            // Runs once, after the whole stream is read, even when the list is empty.
            LikeSetSOLMEREN lsSOLMEREN = new LikeSetSOLMEREN();
            lsSOLMEREN.SetForImport(cData, listLikeSet);
            resultList.AddRange(listLikeSet);
            return resultList;
        }

        //метод возвращает список параметров из SOLMEREN. При совместном использовании с классом Class1 метод возвращает
        //список имен RVT (полей База калссифкаций строительной информации)
        public static List<string> GetParamFromLineSOLMEREN(string lineSOLMEREN)
        {
            // The line is split on apostrophes, and from each piece containing "RVT" the text from
            // four characters past its start is kept; pieces without it are ignored. Example:
            // "x'RVT:Width.2" gives "Width".
            List<string> list = new List<string>();

            char[] charSep = "'".ToCharArray();
            string[] strParam = lineSOLMEREN.Split(charSep);

            foreach (string chItem in strParam)
            {
                string str = chItem;
                // Everything from the first '*' on is dropped before searching for "RVT".
                int indexStarStr = chItem.IndexOf('*'); // Эта подстрока стала появляться в строках возникающих при скрипте
                if (indexStarStr != -1)
                {
                    str = chItem.Substring(0, indexStarStr);
                }

                int index = str.IndexOf("RVT"); // Знак подстроки, после которого идет значения RVT-Параметра
                // The length check keeps Remove in range; a piece ending exactly four characters
                // after "RVT" yields an empty name, which is still added.
                if (index != -1 && str.Length >= index + 4)
                {
                    string strValue = str.Remove(0, index + 4);
                    int indexDot = strValue.LastIndexOf(".");
                    if (indexDot != -1) // Удаляем запись о числе в параметре - строковом - например Конструкция.S
                    {
                        // Only a dot followed by a digit starts a suffix to drop: "Width.2"
                        // becomes "Width", while "A.b" is kept.
                        if (char.IsDigit(strValue.ElementAt(indexDot + 1)))
                        {
                            strValue = strValue.Remove(indexDot, strValue.Length - indexDot);
                        }
                    }

                    int indexStar = strValue.LastIndexOf("*");
                    if (indexStar != -1) // Удаляем * в параметре сценария
                    {
                        strValue = strValue.Remove(indexStar);
                    }

                    list.Add(strValue);
                    continue;
                }


            }
            return list;

        }
    }

}
