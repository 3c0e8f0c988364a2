/*
 * Copies the coded value string of one picked Revit element onto a set of target elements,
 * rewriting the element ids embedded in it so each copy points at its new owner. Execute picks the
 * source and requires it to pass Class1.ExistWBS. It then lets the Copy dialog choose targets and
 * options and hands off to SetWBSCopy, which asks for confirmation and takes one of three paths:
 * parameter-checked copying, plain copying, or the stacked-wall path in DuplicateForStackedWall.
 * The value is a '?'-separated list of segments; ParametersForDoplicate splits the source's value
 * into ParametersExample objects that carry the parameter names each segment needs. With the paint
 * option, GetCheckedSOLMERENPaint drops segments tied to materials the target is not painted with
 * and keeps the target's own earlier paint segments. Per-element problems are gathered as text and
 * offered for saving to a file, and on success the updated targets and the source end up selected.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SOLMEREN
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for this command; the copying paths
    /// start and commit their own, except CheckElementWithoutTransaction, which starts none.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]

    class DuplicateWB : IExternalCommand
    {
        /// <summary>
        /// A source in this category takes the two-argument ParametersForDoplicate constructor,
        /// which leaves wbsElementExample empty, and targets in it are written through
        /// setWBSOnlyDataStorageWithoutTranz in the Element-list overload.
        /// </summary>
        private const BuiltInCategory DataStorageOnlyCategory = (BuiltInCategory)(-2000980);
        /// <summary>
        /// A source in this category gets no ParametersForDoplicate at all; SetWBSCopy sends it to
        /// DuplicateForStackedWall whatever the check option says.
        /// </summary>
        private const BuiltInCategory StackedWallCategory = (BuiltInCategory)(-2003500);
        /// <summary>
        /// Together with OST_Rebar, targets in this category get their binding written as
        /// '*#arm_&lt;id&gt;#@' in CheckElementWithoutTransaction.
        /// </summary>
        private const BuiltInCategory ReinforcementCategory = BuiltInCategory.OST_FabricReinforcement;

        /// <summary>
        /// Returns Cancelled when nothing is picked and Failed when the source has no usable Код
        /// вида работ value. It returns Succeeded without copying when the Copy dialog sets
        /// endCopy; otherwise the result follows SetWBSCopy.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SetWBSMain setWBSMain = new SetWBSMain();
            UIApplication uiapp = commandData.Application;
            Element oneEl = setWBSMain.SelectElement(uiapp);
            if (oneEl == null)
            {
                return Result.Cancelled;
            }

            // The source must pass ExistWBS; otherwise a message names the missing Код вида работ
            // parameter and the command fails before the Copy dialog opens.
            if (!Class1.ExistWBS(oneEl))
            {
                MessageBox.Show("У элемента отсутствует корректно заполненный" + Environment.NewLine + "параметр Код вида работ", "SOLMEREN");
                return Result.Failed;

            }

            Copy dial = new Copy(oneEl);
            // ShowDialog is modal, so targetIds, withChecked, withPaint and AllElemCount are read
            // only after the user closes the Copy dialog.
            dial.ShowDialog();
            if (dial.endCopy)
            {
                return Result.Succeeded;
            }

            // SetWBSCopy returns false only when the chosen path hands back no element list; a
            // declined confirmation still counts as success.
            if (SetWBSCopy(commandData, oneEl, dial.targetIds, dial.withChecked, dial.withPaint, dial.AllElemCount))
            {
                return Result.Succeeded;
            }

            return Result.Failed;
        }

        /// <summary>
        /// Wraps one copy pass in confirmation and reporting. It builds the source's example (or
        /// none for stacked walls), asks Yes/No, runs one path, offers to save the collected
        /// errors, then reports how many targets changed and selects them together with the source.
        /// allElemCount is only shown in messages.
        /// </summary>
        public static bool SetWBSCopy(ExternalCommandData commandData, Element elem, List<ElementId> targetIds, bool withChecked, bool withPaint, string allElemCount)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            // bc decides the route: the data-storage-only category gets the category constructor,
            // the stacked-wall category gets no example, and every other category uses the
            // single-argument constructor.
            BuiltInCategory bc = SetSOLMERENMain.GetBuiltInCategory(elem.Category);
            List<ElementId> elemCopy = new List<ElementId>();
            StringBuilder strException = new StringBuilder();
            string str = string.Empty;
            ParametersForDoplicate exampleWBS = null;
            // Rooms are labelled by their number in the prompt, other elements by their name.
            if (elem.GetType() == typeof(Room))
            {
                str = elem.get_Parameter(BuiltInParameter.ROOM_NUMBER).AsString();
            }
            else
            {
                str = elem.Name;
            }
            TaskDialog D1 = new TaskDialog("Диалог");
            if (bc == DataStorageOnlyCategory)
            {
                exampleWBS = new ParametersForDoplicate(elem, DataStorageOnlyCategory);

            }
            else if (bc != StackedWallCategory)
            {
                exampleWBS = new ParametersForDoplicate(elem);
            }
            D1.TitleAutoPrefix = false;
            D1.Title = "АВС";
            D1.AllowCancellation = true;
            // The prompt shows how many targets were chosen out of allElemCount, plus the source's
            // full family name and the label from above; for 12 targets out of "45" it reads 'для
            // 12 элементов ... из 45.'
            D1.MainContent = "Установить значение АВС для  " + targetIds.Count.ToString() + " элементов " + "\" " + Class1.Show_Name_Family_Full(elem) + " " + str + "\"" + "  из " + allElemCount + ".";
            D1.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
            // Any answer other than Yes, including cancelling the dialog, skips copying and
            // returns true.
            if (D1.Show() == TaskDialogResult.Yes)
            {
                // The parameter-checked path runs only for non-stacked sources with the check
                // option on. With the option off, stacked walls go to DuplicateForStackedWall and
                // every other source goes to the plain ElementId overload.
                if (withChecked && bc != StackedWallCategory)
                {
                    strException.Append(exampleWBS.SetWBSWithCheckElementTransaction(commandData, targetIds, out elemCopy, withPaint));
                }
                else
                {
                    if (SetSOLMERENMain.GetBuiltInCategory(elem.Category) == StackedWallCategory)
                    {
                        string msg = string.Empty;
                        msg = DuplicateForStackedWall((Wall)elem, commandData, targetIds, out elemCopy);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            strException.Append("\n" + msg);
                        }
                    }
                    else
                    {
                        strException.Append(exampleWBS.SetWBSWithoutCheckWithTransaction(commandData, targetIds, out elemCopy, withPaint));
                    }
                }
                // Per-element problems from every path land in strException; when there are any,
                // the user can write them to a file through Class1.SaveTextToFile before the
                // summary appears.
                if (strException.Length != 0)
                {
                    TaskDialog dExep = new TaskDialog("АВС");
                    dExep.TitleAutoPrefix = false;
                    dExep.Title = "АВС";
                    dExep.AllowCancellation = true;
                    dExep.MainContent = "У некоторых элементов отсутствуют параметры для назначения свойства АВС." + Environment.NewLine + Environment.NewLine + "Cохранить информацию в файл?";
                    dExep.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                    TaskDialogResult result = dExep.Show();
                    if (result == TaskDialogResult.Yes)
                    {
                        Class1.SaveTextToFile(strException.ToString());
                    }
                    if (result == TaskDialogResult.No)
                    {
                        dExep.Dispose();
                    }
                }
                // elemCopy is null only when a copy method hit an exception outside its per-target
                // try, for example while starting or committing its transaction; that case is
                // reported as finding no suitable elements and returns false.
                if (elemCopy == null)
                {
                    MessageBox.Show("Элементы, подходящие для дублирования не найдены", "SOLMEREN");
                    return false;
                }
                // count covers only targets whose write reported success, so it can be smaller
                // than targetIds.Count when segments were rejected or targets failed.
                int count = elemCopy.Count;

                MessageBox.Show("Установлено значение АВС для  " + count.ToString() + " элементов " + "\" " + Class1.Show_Name_Family_Full(elem) + " " + elem.Name + "\"" + "  из " + allElemCount + ".");
                // The source id is added after counting, so the selection shows the source with
                // the updated targets without inflating the reported number.
                elemCopy.Add(elem.Id);
                uidoc.Selection.SetElementIds(elemCopy);
            }
            else
            {
                return true;
            }

            return true;
        }

        /// <summary>
        /// Copies the source wall's stored text, read through WBSForDataStorage, to each target
        /// inside one transaction and rewrites each segment's '#...#' reference. Ids of typed
        /// elements are mapped to the target, or to the member of its stack with the same type;
        /// segments without a reference are bound to the target. A target that throws is logged
        /// with its id and skipped, and the returned text is empty when none failed.
        /// </summary>
        public static string DuplicateForStackedWall(Wall wall, ExternalCommandData cData, List<ElementId> walls, out List<ElementId> elemCopy)
        {
            elemCopy = new List<ElementId>();
            Document doc = wall.Document;
            WBSForDataStorage catWBS = new WBSForDataStorage();
            string tekstWBS = catWBS.GetTextWBS(wall);
            // Segments are separated by '?'; empty pieces, such as the one before a leading '?',
            // are ignored below.
            string[] array = tekstWBS.Split('?');
            string ExceptionDuplicateForStacked = string.Empty;
            // One transaction covers all targets, and per-target exceptions are caught inside the
            // loop, so one bad target does not undo the others.
            Transaction tr = new Transaction(doc, "Дублирование");
            tr.Start();
            foreach (var item in walls)
            {
                Element el = doc.GetElement(item);
                try
                {
                    string value = string.Empty;
                    // value is rebuilt from scratch for each target, and every kept segment is
                    // prefixed with '?'.
                    foreach (string v1 in array)
                    {
                        if (!string.IsNullOrEmpty(v1))
                        {
                            string str = v1;
                            string st1 = string.Empty;
                            // i1 and i2 are the first two '#' in the segment, and the text between
                            // them is the reference to rewrite; if either is missing, the segment
                            // takes the unbound branch, where '*@' becomes '*#<target id>#@'.
                            int i1 = str.IndexOf('#');
                            int i2 = str.IndexOf('#', i1 + 1);
                            if (i1 != -1 && i2 != -1)
                            {

                                string wallIdOldElemStr = str.Substring(i1 + 1, i2 - i1 - 1);
                                string only = Class1.Only_Digital(wallIdOldElemStr);
                                // checkElemet is the type of the element the old reference points
                                // at; it is null when the digits do not parse as an int or no
                                // element has that id.
                                ElementId checkElemet = int.TryParse(only, out int idOld) ? doc.GetElement(new ElementId(idOld))?.GetTypeId() : null;
                                // Only references with more than three digits and no '.' or '!'
                                // are treated as element ids; anything else, such as a '!'
                                // material reference, is copied unchanged. For example, segment
                                // 'X*#123456#@' yields '123456', six digits, so it is remapped.
                                if (only.Length > 3 && !wallIdOldElemStr.Contains('.') && !wallIdOldElemStr.Contains('!'))
                                {
                                    // When the type matches the target's, the reference becomes
                                    // the target's own id; Replace swaps every occurrence of the
                                    // old id text in the segment.
                                    if (checkElemet == el.GetTypeId())
                                    {
                                        st1 = str.Replace(wallIdOldElemStr, item.ToString());
                                    }
                                    else
                                    {
                                        // проверяем стены в стеке. если типы совподают, то связываем со стеной в стеке
                                        foreach (var id in ((Wall)el).GetStackedWallMemberIds())
                                        {
                                            // If no stack member has the referenced type, st1
                                            // stays empty and the segment is dropped for this
                                            // target; if several match, the last one wins, since
                                            // each match rebuilds st1 from the original segment. A
                                            // target that is not a Wall throws at the cast, and
                                            // the catch logs it.
                                            if (doc.GetElement(id).GetTypeId() == checkElemet)
                                            {
                                                st1 = str.Replace(wallIdOldElemStr, id.ToString());
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    st1 = str;
                                }
                            }
                            else
                            {
                                //без привязки к стене типа
                                st1 = str.Replace("*@", "*#" + el.Id.ToString() + "#@");
                            }
                            // Empty results are skipped, so dropped segments leave no stray '?' in
                            // the value.
                            if (!string.IsNullOrEmpty(st1))
                            {
                                value = value + "?" + st1;
                            }
                        }

                    }
                    // StoreWBS decides success; only targets it accepts go into elemCopy.
                    if (catWBS.StoreWBS(el, value))
                    {
                        elemCopy.Add(el.Id);
                    }

                }
                catch (Exception ex)
                {
                    // The report gets one line per failed target, with the exception message
                    // placed right after the id.
                    ExceptionDuplicateForStacked = ExceptionDuplicateForStacked + "\nНе установлено свойство для элемента= " + el.Id.ToString() + ex.Message;
                    continue;

                }
            }
            tr.Commit();
            return ExceptionDuplicateForStacked;
        }

        public void SetSOLMERENToListElements(ExternalCommandData cD, StringBuilder sbSOLMEREN, List<ElementId> list)
        {
        }

        /// <summary>
        /// Filters a '?'-separated value for one element. A segment whose '!'…'#' part names a
        /// material the element is not painted with is removed and reported in Err; then paint
        /// segments from the element's existing value whose material id text does not occur in the
        /// filtered value are appended back. Example: '?A*!55#@' on an element painted with 55
        /// stays, and an old segment 'B*!77#@' is added, giving '?A*!55#@?B*!77#@'.
        /// </summary>
        public static string GetCheckedSOLMERENPaint(Element elem, string val, out string Err)
        {
            StringBuilder strSOLMEREN = new StringBuilder();
            Err = string.Empty;
            string[] array = val.Split('?');
            List<ElementId> elemids = new List<ElementId>();
            // elemids receives the ids of the materials the element is painted with, and each '!'
            // reference is tested against this list.
            Paint.IsPainted(elem, out elemids);
            foreach (string v1 in array)
            {
                if (!string.IsNullOrEmpty(v1))
                {
                    if (v1.Contains('!')) //значит это краска должна быть связана с материалом
                    {
                        strSOLMEREN.Append("  " + v1);
                        int re = v1.IndexOf("!");
                        int re2 = v1.IndexOf('#', re + 1);
                        if (re != -1 && re2 != -1)//получаем материал краской
                        {
                            long va = -1;
                            ElementId idChecking = new ElementId(-1); //в АВС много букв, которые тоже полуают ElementId, поэтому присваиваем -1
                            va = idChecking.Value;
                            string checkId = v1.Substring(re + 1, re2 - re - 1);
                            // Only an all-digit reference yields a real id; otherwise va stays -1
                            // and the segment counts as having no identifiable material.
                            if (Class1.Has_Only_Digital(checkId))
                            {
                                idChecking = new ElementId(Convert.ToInt32(checkId));
                                va = idChecking.Value;
                            }
                            if (va == -1 || !elemids.Contains(idChecking))
                            {
                                StringBuilder sbMatId = new StringBuilder();
                                string nameForStringAbsence = "Материал не определен";
                                // The name is looked up only for a numeric reference; a
                                // non-numeric one keeps the text 'Материал не определен'.
                                if (va != -1)
                                {
                                    nameForStringAbsence = elem.Document.GetElement(idChecking).Name;

                                }
                                sbMatId.Append(Environment.NewLine);
                                sbMatId.Append(elem.Id?.ToString() + ":");
                                sbMatId.Append("У элемента отсутствует материал " + nameForStringAbsence + " в инструменте 'Краска'");
                                // The search includes the leading '?', so a segment is removed
                                // only if a '?' precedes it, and Remove cuts v1.Length + 1
                                // characters: the separator plus the segment. Err is assigned, not
                                // appended, so it keeps only the message for the last removed
                                // segment.
                                int resultIndex = val.IndexOf("?" + v1);
                                if (resultIndex != -1)
                                {
                                    val = val.Remove(resultIndex, v1.Length + 1);  //удаляем полностью модель краски из АВС
                                }
                                Err = sbMatId.ToString();

                            }
                        }

                    }
                }
            }
            string strToAdd = val;
            // strABCOOLD is the value the element already holds; when it is empty, nothing is
            // appended and the filtered value is returned as is.
            string strABCOOLD = Class1.GetStringParameterSOLMEREN(elem);
            if (!string.IsNullOrEmpty(strABCOOLD))
            {
                string[] array2 = strABCOOLD.Split(new char[]{'?'});
                foreach (string v in array2)
                {
                    if (!string.IsNullOrEmpty(v))
                    {
                        if (v.Contains('!')) //значит это краска должна быть связана с материалом
                        {
                            int re = v.IndexOf("!");
                            int re2 = v.IndexOf('#', re + 1);
                            if (re != -1 && re2 != -1)//получаем материал краской
                            {
                               string checkId = v.Substring(re + 1, re2 - re - 1);
                                // The test is a substring search over the whole filtered value,
                                // not a comparison with each segment's id.
                                if (!val.Contains(checkId)) //такого материала нет
                                {
                                    strToAdd= strToAdd+"?"+ v; //добавляем строчку со старым ID
                                }
                            }

                        }
                    }
                }

            }
            return strToAdd;
        }

        /// <summary>
        /// Holds the source element's value, split into ParametersExample entries, together with
        /// the routines that write it to targets. val is the source's raw '?'-separated value, and
        /// wbsElementExample is the companion text handed to the setters with the rewritten value.
        /// </summary>
        public class ParametersForDoplicate
        {
            public Element elem;
            /// <summary>
            /// Holds one entry per non-empty segment of val, in order; each entry's index counts
            /// only those non-empty segments.
            /// </summary>
            public List<ParametersExample> parametersExample { get; set; }

            public List<string> wbsElement { get; set; }
            /// <summary>
            /// The paint branch of the ElementId overload overwrites this field for each target, so
            /// after that call it holds text derived from the last processed target.
            /// </summary>
            public string wbsElementExample { get; set; }
            public List<string> listStairs { get; set; }

            public ExternalCommandData cData { get; set; }
            /// <summary>
            /// The source's value as read by Class1.GetStringParameterWBS; the plain copy paths
            /// start from it for every target.
            /// </summary>
            public string val { get; set; }

            /// <summary>
            /// Reads the companion text from the shared parameter with this GUID, so the source
            /// must carry that parameter, and then splits the value on '?' into examples.
            /// </summary>
            public ParametersForDoplicate(Element elem)
            {
                Guid gProprtyWbs = Guid.Parse("be5a2704-1510-40b2-a346-8e3ddb9dc2dc");
                wbsElementExample = elem.get_Parameter(gProprtyWbs).AsString();
                parametersExample = new List<ParametersExample>();
                this.elem = elem;
                char del = "?".ToCharArray()[0];
                val = Class1.GetStringParameterWBS(this.elem);
                string[] Exempl = val.Split(del);
                // wbsCount advances only for kept segments; for example, '?a??b' yields a with
                // index 0 and b with index 1.
                int wbsCount = 0;
                //добавляем пример параметров из , не различая слои или цельный элемент
                foreach (var item in Exempl)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        ParametersExample param = new ParametersExample(item, wbsCount);
                        parametersExample.Add(param);
                        wbsCount++;
                    }
                }


            }
            /// <summary>
            /// Performs the same split as the other constructor but leaves wbsElementExample empty
            /// instead of reading the GUID parameter; bc is not read. SetWBSCopy uses it for the
            /// data-storage-only category.
            /// </summary>
            public ParametersForDoplicate(Element elem, BuiltInCategory bc)
            {
                wbsElementExample = string.Empty;
                parametersExample = new List<ParametersExample>();
                this.elem = elem;
                char del = "?".ToCharArray()[0];
                val = Class1.GetStringParameterWBS(this.elem);
                string[] Exempl = val.Split(del);
                int wbsCount = 0;
                //добавляем пример параметров из , не различая слои или цельный элемент
                foreach (var item in Exempl)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        ParametersExample param = new ParametersExample(item, wbsCount);
                        parametersExample.Add(param);
                        wbsCount++;
                    }
                }
            }

            /// <summary>
            /// Checked copy in one transaction. For each target it collects the target's parameter
            /// text and keeps a source segment only if every parameter name the segment needs has a
            /// non-empty value there (or, with paint on, if the target is painted with the
            /// segment's material). It binds unreferenced segments to the target, retargets the
            /// first '#...#' id and writes the result. list holds the targets whose write
            /// succeeded, or null if the transaction itself failed.
            /// </summary>
            public StringBuilder SetWBSWithCheckElementTransaction(ExternalCommandData cD, List<ElementId> listEl, out List<ElementId> list, bool paint)
            {

                Document doc = cD.Application.ActiveUIDocument.Document;
                Transaction tr = new Transaction(doc, "Дублировать WBS");
                StringBuilder exceptStr = new StringBuilder();
                List<ElementId> elemId = new List<ElementId>();
                tr.Start();
                try
                {
                    foreach (var item in listEl)
                    {
                        try
                        {
                            Element el = doc.GetElement(item);
                            string seachstr = string.Empty;
                            string stoForbEdit = wbsElementExample;
                            StringBuilder param = new StringBuilder();
                            // seachstr is the target's parameters as text and is searched below
                            // for 'name=value' lines; an empty result leaves nothing to check
                            // against, so the target is reported and skipped.
                            seachstr = CollectParam(cD, el, Class1.Action.copy);
                            if (string.IsNullOrEmpty(seachstr))
                            {
                                exceptStr.Append("\n" + el.Id?.ToString() + ": нет параметров");
                                continue;
                            }
                            foreach (ParametersExample item2 in this.parametersExample)
                            {
                                string valEach = item2.valEach;
                                // With paint on, a segment carrying a '!material#' reference
                                // bypasses the parameter check: it is kept verbatim when the
                                // target is painted with that material and dropped with a message
                                // otherwise. Segments without such a reference fall through to the
                                // normal check.
                                if (paint)
                                {
                                    List<ElementId> elems = new List<ElementId>();
                                    Paint.IsPainted(el, out elems);
                                    if (valEach.Contains('!')) //значит это краска должна быть связана с материалом
                                    {
                                        int re = valEach.IndexOf("!");
                                        int re2 = valEach.IndexOf('#', re + 1);
                                        if (re != -1 && re2 != -1)//получаем материал краской
                                        {
                                            string checkId = valEach.Substring(re + 1, re2 - re - 1);
                                            // A non-numeric reference becomes id -1, which is
                                            // never among the painted materials, so the segment is
                                            // dropped; the message says 'Материал не определен'
                                            // when no element has the id.
                                            ElementId defIdMatColor = new ElementId(int.TryParse(checkId, out int idMatColor) ? idMatColor : -1);
                                            if (!elems.Contains(defIdMatColor))
                                            {
                                                Element red = doc.GetElement(defIdMatColor);
                                                string nameApp = red?.Name ?? "Материал не определен";
                                                exceptStr.Append(Environment.NewLine);
                                                exceptStr.Append(el.Id?.ToString() + ":");
                                                exceptStr.Append("У элемента отсутствует материал " + nameApp + " в инструменте 'Краска'");
                                                continue;
                                            }
                                            else
                                            {
                                                param.Append("?" + item2.valEach);
                                                continue;
                                            }

                                        }
                                    }
                                    
                                }
                                if (!string.IsNullOrEmpty(valEach))
                                {
                                    bool checking = true;
                                    foreach (string parameter in item2.Params)
                                    {
                                        try
                                        {
                                            // A parameter passes only when some line starts with
                                            // 'name=' and no line is just 'name=' followed by a
                                            // newline. Prefixing '\n' to seachstr lets the first
                                            // line match, and the leading '\n' in the pattern
                                            // keeps a name from matching the tail of a longer one.
                                            if (!("\n" + seachstr).Contains("\n" + parameter + "=")
                                                    | ("\n" + seachstr).Contains("\n" + parameter + "=\n")
                                                )
                                            {
                                                exceptStr.Append(Environment.NewLine);
                                                exceptStr.Append(el.Id?.ToString() + ":");
                                                exceptStr.Append(Environment.NewLine);
                                                exceptStr.Append(valEach);
                                                exceptStr.Append(":");
                                                exceptStr.Append(Environment.NewLine);
                                                exceptStr.Append(parameter);
                                                // Once any parameter fails, this segment is not
                                                // copied to this target, and the failing parameter
                                                // is listed under the segment in the report.
                                                checking = false;
                                                string[] array = new string[1000];
                                                if (wbsElementExample.Contains('\n'))
                                                {
                                                    array = wbsElementExample.Split('\n');
                                                }
                                                else if (wbsElementExample.Contains('?'))
                                                {
                                                    array = wbsElementExample.Split('?');
                                                }
                                                string valParCategory = array[item2.index];
                                                if (!string.IsNullOrEmpty(valParCategory))
                                                {    //не будет null если доп параметр пустой

                                                    int leng = valParCategory.Trim().Length;
                                                    if (leng == stoForbEdit.Trim().Length)
                                                    {
                                                        stoForbEdit = string.Empty;
                                                        break;
                                                    }
                                                    int indexCh = stoForbEdit.IndexOf(valParCategory);
                                                    stoForbEdit = stoForbEdit.Remove(indexCh, leng);
                                                }

                                            }
                                        }
                                        catch (Exception)
                                        {
                                            exceptStr.Append("\n" + el.Id?.ToString() + "нет параметра:" + item2?.ToString());
                                        }
                                    }
                                    // A segment with no '#' is bound to this target by appending
                                    // '*#<id>#@', unless it already ends in '*' or '@', in which
                                    // case it is not copied. Segments that already have a '#'
                                    // reference are copied as they are and retargeted below.
                                    if (checking)
                                    {
                                        string va = item2.valEach;

                                        if (!(va.Contains('#')))
                                        {
                                            if (!((va.Last() == '*') || (va.Last() == '@')))
                                            {
                                                param.Append("?");
                                                param.Append(va);
                                                param.Append("*#");
                                                param.Append(el.Id);
                                                param.Append("#@");

                                            }
                                        }
                                        else
                                        {
                                            param.Append("?" + item2.valEach);
                                        }
                                    }

                                }

                            }
                            // str is empty when no segment survived; nothing is then written for
                            // this target and it is not counted.
                            string str = param.ToString();

                            if (!string.IsNullOrEmpty(str))
                            {
                                if (str.Contains("?\n"))
                                {
                                    str = str.Replace("?\n", "\n");
                                }
                                // Only the first '#...#' pair is inspected, but Replace rewrites
                                // every occurrence of its text in the string:
                                // '?A*#12345#@?B*#12345#@' on target 678 becomes
                                // '?A*#678#@?B*#678#@'. Texts of two characters or fewer, or
                                // containing '.' or '!', are left alone; with no pair, each '*@'
                                // becomes '*#<id>#@'.
                                int index = str.IndexOf('#');
                                int index2 = str.IndexOf('#', index + 1);
                                if (index != -1 && index2 != -1)
                                {

                                    string wallIdOldElemStr = str.Substring(index + 1, index2 - index - 1);
                                    if (wallIdOldElemStr.Length > 2 && !wallIdOldElemStr.Contains('.') && !wallIdOldElemStr.Contains('!'))
                                    {
                                        str = str.Replace(wallIdOldElemStr, el.Id.ToString());
                                    }
                                }
                                else
                                {
                                    str = str.Replace("*@", "*#" + el.Id.ToString() + "#@");
                                }
                                SetWBSMain set = new SetWBSMain();
                                // GetStringForSetElement derives the companion text from the
                                // rewritten value; both go to setWBSWithoutTransaction, and a true
                                // result counts the target.
                                string reststr3 = SetWBSMain.GetStringForSetElement(str);
                                if (set.setWBSWithoutTransaction(el, reststr3, str))
                                {
                                    elemId.Add(el.Id);
                                }

                            }
                        }
                        catch (Exception)
                        {
                            // Any exception for one target records just its id, and the loop moves
                            // on to the next target.
                            exceptStr.Append("\n" + item.ToString());
                            continue;
                        }
                    }
                    tr.Commit();
                }
                catch (Exception)
                {
                    // Reaching this catch means the transaction itself failed; list becomes null,
                    // which SetWBSCopy reports as no suitable elements.
                    list = null;
                    return exceptStr;
                }
                list = elemId;
                return exceptStr;
            }

            /// <summary>
            /// Plain copy without parameter checks for already resolved elements. Each target gets
            /// val with its first '#...#' reference (longer than two characters and without '.')
            /// replaced by its own id, or '*@' bound to it when no pair exists. Data-storage-only
            /// targets go through setWBSOnlyDataStorageWithoutTranz; the others go through
            /// setWBSWithoutTransaction with the source's companion text.
            /// </summary>
            public StringBuilder SetWBSWithoutCheckWithTransaction(ExternalCommandData cD, IEnumerable<Element> listEl, out List<ElementId> list)
            {
                StringBuilder exceptStr = new StringBuilder();
                List<ElementId> elemId = new List<ElementId>();
                Document doc = cD.Application.ActiveUIDocument.Document;
                SetWBSMain wbs = new SetWBSMain();
                try
                {
                    Transaction tr = new Transaction(doc, "Дублирование WBS");
                    tr.Start();
                    foreach (var item in listEl)
                    {
                        try
                        {
                            // Each target starts from the unmodified source value, so one target's
                            // rewrite never carries over into the next.
                            string reststr3 = this.val;
                            if (reststr3.Contains("?\n"))
                            {
                                reststr3 = reststr3.Replace("?\n", "\n");
                            }
                            int index = reststr3.IndexOf('#');
                            int index2 = reststr3.IndexOf('#', index + 1);

                            if (index != -1 && index2 != -1)
                            {

                                string wallIdOldElemStr = reststr3.Substring(index + 1, index2 - index - 1);
                                if (wallIdOldElemStr.Length > 2 && !wallIdOldElemStr.Contains('.'))
                                {
                                    reststr3 = reststr3.Replace(wallIdOldElemStr, item.Id?.ToString());
                                }

                            }
                            else
                            {
                                reststr3 = reststr3.Replace("*@", "*#" + item.Id?.ToString() + "#@");
                            }
                            bool check = false;
                            // Routing is by the target's own category, not the source's, so one
                            // run can use both setters.
                            if (SetSOLMERENMain.GetBuiltInCategory(item.Category) == DataStorageOnlyCategory)
                            {
                                check = wbs.setWBSOnlyDataStorageWithoutTranz(item, reststr3);
                            }
                            else
                            {
                                check = wbs.setWBSWithoutTransaction(item, this.wbsElementExample, reststr3);
                            }
                            if (check)
                            {
                                elemId.Add(item.Id);
                            }

                        }
                        catch (Exception)
                        {
                            exceptStr.Append("\n" + item.ToString());
                        }

                    }
                    tr.Commit();
                }
                catch (Exception)
                {
                    list = null;
                    return exceptStr;
                }
                list = elemId;
                return exceptStr;
            }

            /// <summary>
            /// Plain copy that SetWBSCopy uses when the check option is off. Every target gets the
            /// source's full value, optionally filtered by GetCheckedSOLMERENPaint, with its first
            /// '#...#' reference retargeted as in the other paths. Parameter presence is not
            /// checked, so success depends on setWBSWithoutTransaction alone.
            /// </summary>
            public StringBuilder SetWBSWithoutCheckWithTransaction(ExternalCommandData cD, IEnumerable<ElementId> listElId, out List<ElementId> list, bool paint)
            {
                StringBuilder exceptStr = new StringBuilder();
                List<ElementId> elemId = new List<ElementId>();
                Document doc = cD.Application.ActiveUIDocument.Document;
                SetWBSMain wbs = new SetWBSMain();
                try
                {
                    Transaction tr = new Transaction(doc, "Дублирование WBS");
                    tr.Start();
                    foreach (var item in listElId)
                    {
                        Element elemOne = doc.GetElement(item);
                        try
                        {
                            string reststr3 = this.val;
                            // With paint on, the value is filtered against this target's painted
                            // materials and wbsElementExample is recomputed from the filtered
                            // value, so the companion text passed below matches it; the target's
                            // paint message is added to the report.
                            if (paint)
                            {
                                string Err = string.Empty;
                                reststr3 = DuplicateWB.GetCheckedSOLMERENPaint(elemOne, reststr3, out Err);
                                wbsElementExample = SetWBSMain.GetStringForSetElement(reststr3);
                                exceptStr.Append(Err);
                            }
                            int index = reststr3.IndexOf('#');
                            int index2 = reststr3.IndexOf('#', index + 1);
                            if (index != -1 && index2 != -1)
                            {

                                string wallIdOldElemStr = reststr3.Substring(index + 1, index2 - index - 1);
                                // For example, value '?A*#12345#@' on target 678 becomes
                                // '?A*#678#@'; a first pair that holds a '!' material reference is
                                // never replaced.
                                if (wallIdOldElemStr.Length > 2 && !wallIdOldElemStr.Contains('.') && !wallIdOldElemStr.Contains('!'))
                                {
                                    reststr3 = reststr3.Replace(wallIdOldElemStr, elemOne.Id?.ToString());
                                }
                            }
                            else
                            {
                                reststr3 = reststr3.Replace("*@", "*#" + elemOne.Id?.ToString() + "#@");
                            }
                            if (wbs.setWBSWithoutTransaction(elemOne, this.wbsElementExample, reststr3))
                            {
                                elemId.Add(elemOne.Id);
                            }

                        }
                        catch (Exception)
                        {
                            exceptStr.Append("\n" + item.ToString());
                        }

                    }
                    tr.Commit();
                }
                catch (Exception)
                {
                    list = null;
                    return exceptStr;
                }
                list = elemId;
                return exceptStr;
            }







            /// <summary>
            /// Checked copy like SetWBSWithCheckElementTransaction, but it writes through
            /// SetSOLMERENMain and opens no transaction, so the document changes it triggers rely
            /// on one the caller has open. A target with no collected parameters stops the whole
            /// run, reinforcement targets get 'arm_'-prefixed bindings, and paint filtering runs on
            /// the assembled string. A target lacking the property first has it bound to its
            /// category, and failure there throws.
            /// </summary>
            public StringBuilder CheckElementWithoutTransaction(ExternalCommandData cD, List<ElementId> listElId, out List<ElementId> list, out StringBuilder strSOLMEREN, bool paint)
            {
                strSOLMEREN = null;
                StringBuilder exceptStr = new StringBuilder();
                List<ElementId> elemId = new List<ElementId>();
                Document doc = cD.Application.ActiveUIDocument.Document;
                try
                {
                    foreach (var item in listElId)
                    {
                        try
                        {
                            Element el = doc.GetElement(item);
                            string seachstr = string.Empty;
                            string stoForbEdit = wbsElementExample;
                            StringBuilder param = new StringBuilder();
                            seachstr = CollectParam(cD, el, Class1.Action.copy);
                            // Unlike the transactional version, an empty parameter text ends the
                            // run for all remaining targets, with list set to null, instead of
                            // skipping just this one.
                            if (string.IsNullOrEmpty(seachstr))
                            {
                                list = null;
                                return exceptStr.Append(el.Id?.ToString() + ": нет параметров");
                            }
                            foreach (ParametersExample item2 in this.parametersExample)
                            {
                                if (!string.IsNullOrEmpty(item2.valEach))
                                {
                                    bool checking = true;
                                    foreach (string parameter in item2.Params)
                                    {
                                        try
                                        {


                                            // Here 'name=' is searched anywhere in the text, not
                                            // only at a line start, and the parameter fails if
                                            // 'name=' directly followed by a newline occurs
                                            // anywhere.
                                            if (!("\n" + seachstr).Contains(parameter + "=")
                                                    | ("\n" + seachstr).Contains("\n" + parameter + "=\n")
                                                    | ("\n" + seachstr).Contains(parameter + "=\n")
                                                )
                                            {
                                                exceptStr.Append(Environment.NewLine);
                                                exceptStr.Append(el.Id?.ToString() + ":");
                                                exceptStr.Append(Environment.NewLine);
                                                exceptStr.Append(item2.valEach);
                                                exceptStr.Append(":");
                                                exceptStr.Append(Environment.NewLine);
                                                exceptStr.Append(parameter);
                                                checking = false;
                                                string[] array = new string[1000];
                                                if (wbsElementExample.Contains('\n'))
                                                {
                                                    array = wbsElementExample.Split('\n');
                                                }
                                                else if (wbsElementExample.Contains('?'))
                                                {
                                                    array = wbsElementExample.Split('?');
                                                }
                                                string valParCategory = array[item2.index];
                                                if (!string.IsNullOrEmpty(valParCategory))
                                                {    //не будет null если доп параметр пустой

                                                    int leng = valParCategory.Trim().Length;
                                                    if (leng == stoForbEdit.Trim().Length)
                                                    {
                                                        stoForbEdit = string.Empty;
                                                        break;
                                                    }
                                                    int indexCh = stoForbEdit.IndexOf(valParCategory);
                                                    stoForbEdit = stoForbEdit.Remove(indexCh, leng);
                                                }

                                            }
                                        }
                                        catch (Exception)
                                        {
                                            exceptStr.Append("\n" + el.Id?.ToString() + " нет параметра:" + parameter);
                                        }
                                    }
                                    if (checking)
                                    {
                                        string va = item2.valEach;

                                        if (!(va.Contains('#')))
                                        {
                                            if (!((va.Last() == '*') || (va.Last() == '@')))
                                            {
                                                param.Append("?");
                                                param.Append(va);
                                                // Rebar and fabric reinforcement targets get 'arm_'
                                                // before their id, producing '?A*#arm_678#@' instead
                                                // of '?A*#678#@'.
                                                if (SetSOLMERENMain.GetBuiltInCategory(el.Category) == BuiltInCategory.OST_Rebar || SetSOLMERENMain.GetBuiltInCategory(el.Category) == ReinforcementCategory)
                                                {
                                                    //свойства связанные со значением в АРМ
                                                    param.Append("*#");
                                                    param.Append("arm_");
                                                    param.Append(el.Id);
                                                    param.Append("#@");
                                                }
                                                else
                                                {
                                                    param.Append("*#");
                                                    param.Append(el.Id);
                                                    param.Append("#@");
                                                }

                                            }
                                        }
                                        else
                                        {
                                            param.Append("?" + item2.valEach);
                                        }
                                    }

                                }
                            }
                            string str = param.ToString();
                            // Paint filtering is applied here to the assembled value after the
                            // parameter checks, not segment by segment inside the loop.
                            if (paint)
                            {
                                string Err = string.Empty;
                                str = DuplicateWB.GetCheckedSOLMERENPaint(el, str, out Err);
                                exceptStr.Append(Err);
                            }
                            if (!(String.IsNullOrEmpty(str)))
                            {
                                int index = str.IndexOf('#');
                                int index2 = str.IndexOf('#', index + 1);
                                if (index != -1 && index2 != -1)
                                {

                                    string wallIdOldElemStr = str.Substring(index + 1, index2 - index - 1);
                                    if (wallIdOldElemStr.Length > 2 && !wallIdOldElemStr.Contains('.') && !wallIdOldElemStr.Contains('!'))
                                    {
                                        // When an 'arm_' tag is present, the replacement keeps the
                                        // prefix: a first pair holding 'arm_999' on target 678
                                        // becomes 'arm_678'.
                                        if (str.Contains("arm_")) //делаем замену на оригинальный ID если используем свойства из armatura
                                        {

                                            str = str.Replace(wallIdOldElemStr, "arm_" + el.Id.ToString());

                                        }
                                        else
                                        {
                                            str = str.Replace(wallIdOldElemStr, el.Id.ToString());
                                        }

                                    }
                                }
                                else
                                {
                                    str = str.Replace("*@", "*#" + el.Id.ToString() + "#@");
                                }

                                SetSOLMERENMain set = new SetSOLMERENMain();
                                string reststr3 = SetSOLMERENMain.GetStringForSetElement(str);
                                // When Class1.HasParameter reports that the target lacks the
                                // property, it is bound first: InsertPropertySOLMEREN supplies the
                                // definition and binding, and InsertParametrABCforTrans applies
                                // them to the document. Either failure throws, and the per-target
                                // catch turns that into a logged id.
                                if (!Class1.HasParameter(el))
                                {
                                    SetSOLMERENMain setSOLMEREN = new SetSOLMERENMain();
                                    UIApplication app = cData.Application;
                                    Definition definition = null;
                                    InstanceBinding binding = null;
                                    string progress = string.Empty;
                                    definition = setSOLMEREN.InsertPropertySOLMEREN(el, cData, out binding);
                                    if (definition == null)
                                    {
                                        throw new Exception("Невозможно назначить свойство категории" + el.Category.Name);
                                    }
                                    if (!setSOLMEREN.InsertParametrABCforTrans(definition, binding, el.Document))
                                    {
                                        throw new Exception("Свойсто АВС не может быть назначено категории " + el.Category.Name);
                                    }
                                }
                                // Only a true result from setSOLMERENWithoutTransaction counts the
                                // target; both the value and its derived companion text are
                                // passed.
                                if (set.setSOLMERENWithoutTransaction(el, reststr3, str))
                                {
                                    elemId.Add(item);
                                }

                            }
                        }
                        catch (Exception)
                        {
                            exceptStr.Append("\n" + item.ToString());
                            continue;
                        }

                    }
                }
                catch (Exception)
                {
                    list = null;
                    return exceptStr;
                }
                list = elemId;
                return exceptStr;
            }

            /// <summary>
            /// Returns the element's parameters as text for the 'name=value' searches in the
            /// checked paths, with every '*' removed. Layered elements are read through their first
            /// compound-structure layer, other elements directly, in both cases with the "высота"
            /// argument.
            /// </summary>
            private string CollectParam(ExternalCommandData cD, Element el, Class1.Action act)
            {
                string select = "высота";
                // IsMultiLayers also returns the layers, and only the first one is used.
                if (SetSOLMERENMain.IsMultiLayers(el.Document, el, out IList<CompoundStructureLayer> layers))
                {
                    return Class1.CollectParametersForSOLMEREN_multy(cD, el, layers.First(), "20", select, act).Replace("*", "").Replace("*", "");
                }
                else
                {
                    return Class1.CollectParametersForSOLMEREN(cD, el, false, select, act).Replace("*", "");
                }
            }

        }

        /// <summary>
        /// One segment of the source value and the parameter names it depends on; index is its
        /// position among the non-empty segments. Names come from each apostrophe-separated piece,
        /// cut at the first '*'. What follows 'RVT' plus one more character is kept, without a
        /// trailing '.&lt;digit&gt;' part. A piece without 'RVT' adds no name, so a segment with an
        /// empty Params passes every check.
        /// </summary>
        public class ParametersExample
        {
            public string valEach;
            public int index;
            public List<string> Params { get; private set; }
            public ParametersExample(string valEach, int i)
            {
                index = i;
                Params = new List<string>();
                this.valEach = valEach;
                char del2 = "'".ToCharArray()[0];
                string[] ar = valEach.Split(del2);
                foreach (var item in ar)
                {
                    string itemHead = item;
                    int indexAfter = item.IndexOf('*');
                    if (indexAfter != -1)
                    {
                        itemHead = item.Substring(0, indexAfter);
                    }
                    int indexRVT = itemHead.IndexOf("RVT");
                    if (indexRVT != -1)
                    {
                        // indexRVT + 4 skips 'RVT' and the one character after it. For example,
                        // 'RVT:Area.2*x' is first cut to 'RVT:Area.2' and then becomes 'Area.2'.
                        string paramName = itemHead.Remove(0, indexRVT + 4);
                        int lastIndex = paramName.LastIndexOf(".");
                        // Only a '.' followed by a digit counts as a numeric suffix, and the name
                        // is then cut from the last '.' onward, so 'Area.2' becomes 'Area'.
                        if (lastIndex != -1 && char.IsDigit(paramName.ElementAt(lastIndex + 1)))//если параметр в форме числа с плавающей точкой
                        {
                            paramName = paramName.Remove(lastIndex, paramName.Length - lastIndex);
                        }
                        int indexEndStr2 = paramName.LastIndexOf("*");
                        if (indexEndStr2 != -1)
                        {
                            paramName = paramName.Remove(indexEndStr2);
                        }
                        Params.Add(paramName);
                    }
                }

            }
        }
    }
}
