/*
 * Copies a marked-up string value from a sample element onto other elements, rewriting its
 * embedded element id for each target. Constructors read the sample string and, in most overloads,
 * split it on '?' into ParametersExample segments whose apostrophe-separated pieces name the
 * parameters each segment needs. The CheckElement methods keep only the segments whose parameters
 * are present and non-empty in each target's collected "name=value" text. The
 * DuplicateWithoutCheck methods copy the whole string. Both then swap the "*#id#" marker for the
 * target id and write through SetSOLMERENMain. GetCheckedSOLMERENPaint filters '!' material
 * segments by painted materials, and two static methods check and store strings on stacked walls.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static SOLMEREN.PropSOLMEREN;

namespace SOLMEREN
{
    #region Дублирование
    /// <summary>
    /// Дублирование значения на другие элементы 
    /// </summary>
    public class DuplicateSOLMEREN
    {
        #region Поля и свойства
        /// <summary>
        /// The sample element the string was read from. The element-based constructors set it; the
        /// string and stairs overloads leave it null.
        /// </summary>
        public Element elem;
        /// <summary>
        /// The non-empty '?' segments of the sample, in order. The CheckElement methods iterate
        /// this list, so it must be filled, and the bool and stairs overloads do not fill it.
        /// </summary>
        public List<ParametersExample> parametersExample { get; set; }
        public List<string> solmerenElement { get; set; }
        /// <summary>
        /// The sample string, read from the GUID parameter or passed in. The Check methods cut
        /// failing segments from a local copy of it. The DuplicateWithoutCheck methods pass it as
        /// the second argument of setSOLMERENWithoutTransaction, and their paint overload
        /// overwrites it for each element.
        /// </summary>
        public string solmerenElementExample { get; set; }
        /// <summary>
        /// Filled only by the stairs overload: every '?' piece of the stair's value, empty pieces
        /// included.
        /// </summary>
        public List<string> listStairs { get; set; }
        /// <summary>
        /// Used when a target's category lacks the parameter and it has to be inserted. Only the
        /// string and stairs constructors set it.
        /// </summary>
        public ExternalCommandData cData { get; set; }
        /// <summary>
        /// The value returned by Class1.GetStringParameterSOLMEREN for elem. The
        /// DuplicateWithoutCheck methods copy from this rather than from solmerenElementExample.
        /// The string and stairs overloads leave it unset.
        /// </summary>
        public string val { get; set; }
        private Definition defSOLMEREN { get; set; }


        #endregion
        #region Конструкторы
        /// <summary>
        /// Конструктор класса DuplicateSOLMEREN
        /// </summary>
        /// <param name="elem">Элемент</param>
        public DuplicateSOLMEREN(Element elem)
        {

            // The shared parameter is looked up by GUID. If elem lacks it, get_Parameter returns
            // null and the next line throws.
            Guid paramGuid = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");

            defSOLMEREN = elem.get_Parameter(paramGuid).Definition;

            solmerenElementExample = elem.get_Parameter(paramGuid).AsString();

            this.parametersExample = new List<ParametersExample>();
            this.elem = elem;

            // Segments are separated by '?'. Empty pieces, such as the one before a leading '?',
            // are dropped.
            char separator = '?';
            //Если есть парметры в аннотации
            val = Class1.GetStringParameterSOLMEREN(this.elem);
            var parseVal = val.Split(separator);
            int indexStart = 0;
            foreach (var valEach in parseVal)
            {
                if (!string.IsNullOrEmpty(valEach))
                {
                    var parametersExample = new ParametersExample(valEach, indexStart);
                    this.parametersExample.Add(parametersExample);
                    // indexStart counts kept segments only. For "?A??B" the split gives four
                    // pieces, yet A gets index 0 and B gets index 1.
                    indexStart++;
                }
            }
        }
        /// <summary>
        /// Конструктор класса DuplicateSOLMEREN
        /// </summary>
        /// <param name="elem">Элемент</param>
        public DuplicateSOLMEREN(Element elem, int a)
        {
            // Parses exactly like the first constructor, but does not read the GUID parameter, so
            // solmerenElementExample and defSOLMEREN stay null.
            this.parametersExample = new List<ParametersExample>();
            this.elem = elem;

            char separator = '?';
            //Если есть парметры в аннотации
            val = Class1.GetStringParameterSOLMEREN(this.elem);
            var parseVal = val.Split(separator);
            int indexStart = 0;
            foreach (var valEach in parseVal)
            {
                if (!string.IsNullOrEmpty(valEach))
                {
                    var parametersExample = new ParametersExample(valEach, indexStart);
                    this.parametersExample.Add(parametersExample);
                    indexStart++;
                }
            }
        }
        /// <summary>
        /// Конструктор класса DuplicateSOLMEREN
        /// </summary>
        /// <param name="elem">Элемент</param>
        /// <param name="bc">Категория</param>
        public DuplicateSOLMEREN(Element elem, BuiltInCategory bc)
        {
            // Starts solmerenElementExample as an empty string rather than null. Parsing then
            // matches the first constructor.
            this.solmerenElementExample = string.Empty;
            this.parametersExample = new List<ParametersExample>();
            this.elem = elem;

            char separator = '?';
            //Если есть парметры в аннотации
            val = Class1.GetStringParameterSOLMEREN(this.elem);
            var parseVal = val.Split(separator);
            int indexStart = 0;
            foreach (var valEach in parseVal)
            {
                if (!string.IsNullOrEmpty(valEach))
                {
                    var parametersExample = new ParametersExample(valEach, indexStart);
                    this.parametersExample.Add(parametersExample);
                    indexStart++;
                }
            }

        }

        /// <summary>
        /// Конструктор класса для арматуры
        /// </summary>
        /// <param name="elem">Элемент</param>
        public DuplicateSOLMEREN(Element elem, bool isArm)
        {
            // Reinforcement overload. It reads the sample string, its definition and val, but
            // builds no segment list. parametersExample stays null, so only the
            // DuplicateWithoutCheck methods, which work from val, suit such an instance.
            Guid paramGuid = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
            this.solmerenElementExample = elem.get_Parameter(paramGuid).AsString();
            this.defSOLMEREN = elem.get_Parameter(paramGuid).Definition;
            this.elem = elem;
            this.val = Class1.GetStringParameterSOLMEREN(this.elem);
        }

        /// <summary>
        /// Конструктор класса, если абц из примера
        /// </summary>
        /// <param name="solmerenElementExample">АВС из примера</param>
        /// <param name="cData">Внешняя команда</param>
        public DuplicateSOLMEREN(string solmerenElementExample, ExternalCommandData cData)
        {
            // The segments come from the given string itself. The local val declared below shadows
            // the field, so this.val and elem stay null.
            this.solmerenElementExample = solmerenElementExample;
            this.parametersExample = new List<ParametersExample>();
            char separator = '?';
            //Если есть парметры в аннотации
            string val = solmerenElementExample;
            this.cData = cData;
            string[] parseVal = val.Split(separator);
            int indexStart = 0;
            foreach (var valEach in parseVal)
            {
                if (!string.IsNullOrEmpty(valEach))
                {
                    ParametersExample parametersExample = new ParametersExample(valEach, indexStart);
                    this.parametersExample.Add(parametersExample);
                    indexStart++;
                }
            }

        }

        /// <summary>
        /// Конструктор класса для лестницы
        /// </summary>
        /// <param name="stair">Лестница</param>
        /// <param name="cData">Внешняя команда</param>
        public DuplicateSOLMEREN(Autodesk.Revit.DB.Architecture.Stairs stair, ExternalCommandData cData)
        {
            // Reads the sample from the stair's GUID parameter and keeps every piece in
            // listStairs, empty ones included. A stair without that parameter makes this read
            // throw.
            Guid paramGuid = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
            this.solmerenElementExample = stair.get_Parameter(paramGuid).AsString();
            char separator = '?';
            //Если есть парметры в аннотации
            string val = solmerenElementExample;
            this.cData = cData;
            this.listStairs = val.Split(separator).ToList();


        }
        #endregion
        #region Методы


        /// <summary>
        /// Copies the sample onto each element of listEl inside one transaction, keeping per
        /// element only the segments whose parameters it has. It returns the accumulated messages,
        /// and in list the ids written with success through setSOLMERENWithoutTransaction. If
        /// anything escapes the per-element catch, including Commit itself, list is null and the
        /// transaction is not committed.
        /// </summary>
        public StringBuilder CheckElement(ExternalCommandData cD, List<Element> listEl, out List<ElementId> list, bool paint)
        {
            // Targets are taken to live in the active UI document.
            Document doc = cD.Application.ActiveUIDocument.Document;

            // One transaction covers the whole loop. It is committed only after every element has
            // been tried.
            Transaction TransactionSetSOLMEREN = new Transaction(doc, "Дублировать");
            StringBuilder err = new StringBuilder();
            List<ElementId> list_ = new List<ElementId>();

            TransactionSetSOLMEREN.Start();
            // The host process window handle, passed to PropSOLMEREN.SetStatusText for progress
            // messages.
            IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
            // indexStatus is the next processed-element count at which progress is shown.
            // indexStatus2 counts the elements processed so far.
            double indexStatus = 0;
            double indexStatus2 = 0;
            double count = listEl.Count();
            try
            {
                foreach (var EachElement in listEl)
                {
                    double onePercent;
                    try
                    {
                        string param = string.Empty;
                        string solmerenStr = this.solmerenElementExample;

                        StringBuilder solmerenStringBuilder = new StringBuilder();


                        // param holds newline-separated "name=value" lines for the element. An
                        // empty result leaves nothing to check against, so the element is reported
                        // and skipped.
                        param = CollectParam(cD, EachElement, Class1.Action.copy);
                        if (string.IsNullOrEmpty(param))
                        {
                            err.Append("\n" + EachElement.Id.ToString() + ": нет параметров");
                            continue;
                        }

                        // Segments carrying '!' are skipped unless paint is set. With paint, a '!'
                        // segment is copied verbatim only if its material is painted on the
                        // element. Every other segment is kept only if all its parameters are
                        // present.
                        foreach (var eachParamEx in this.parametersExample)
                        {
                            var valEach = eachParamEx.valEach;


                            //Если вдруг на слоях которые не рисуют
                            if (!valEach.Contains('!') || paint)
                            {
                                bool isParams0 = true;
                                if (paint)
                                {
                                    List<ElementId> paintIds = new List<ElementId>();
                                    // The element's painted material ids. They are compared with
                                    // the id written after '!' in the segment.
                                    Paint.IsPainted(EachElement, out paintIds);
                                    if (valEach.Contains('!'))
                                    {
                                        var index1 = valEach.IndexOf("!");
                                        // The material id is the text between '!' and the next
                                        // '#', so "X!12345#..." yields "12345". Non-numeric text
                                        // makes Convert.ToInt32 throw, which lands in the
                                        // per-element catch.
                                        var index2 = valEach.IndexOf('#', index1 + 1);

                                        if (index1 != -1 && index2 != -1)
                                        {
                                            ElementId IdMaterialP = new ElementId(Convert.ToInt32(valEach.Substring(index1 + 1, index2 - index1 - 1)));
                                            if (!paintIds.Contains(IdMaterialP))
                                            {
                                                var nameMat = doc.GetElement(IdMaterialP).Name;
                                                err.Append(Environment.NewLine);
                                                err.Append(EachElement.Id?.ToString() + ":");
                                                err.Append("У элемента отсутствует материал " + nameMat + " в инструменте 'Краска'");
                                                // Either way the continue skips the parameter check.
                                                // An unpainted material drops only this segment; a
                                                // painted one keeps it with its existing marker.
                                                continue;
                                            }
                                            else
                                            {
                                                solmerenStringBuilder.Append("?" + eachParamEx.valEach);
                                                continue;
                                            }

                                        }
                                    }

                                }
                                if (!string.IsNullOrEmpty(valEach))
                                {
                                    isParams0 = true;
                                    foreach (string _params in eachParamEx.Params)
                                    {
                                        try
                                        {
                                            // Prefixing "\n" lets the first line match "\nname=".
                                            // A parameter counts as missing when no line starts
                                            // with "name=", or when its line is "name=" followed
                                            // by a newline. For "A=1\nB=\n", A is present and B is
                                            // missing.
                                            if (!("\n" + param).Contains("\n" + _params + "=") || ("\n" + param).Contains("\n" + _params + "=\n"))
                                            {
                                                err.Append(Environment.NewLine);
                                                err.Append(EachElement.Id?.ToString() + ":");
                                                err.Append(Environment.NewLine);
                                                err.Append(valEach);
                                                err.Append(":");
                                                err.Append(Environment.NewLine);
                                                err.Append(_params);
                                                isParams0 = false;

                                                // The failing segment is found again in the sample
                                                // by splitting on newlines if there are any, else on
                                                // '?'. With neither separator, the array keeps 1000
                                                // null slots, foundstr is null and nothing is cut.
                                                string[] arrVal = new string[1000];
                                                if (this.solmerenElementExample.Contains('\n'))
                                                {
                                                    arrVal = this.solmerenElementExample.Split('\n');
                                                }
                                                else if (this.solmerenElementExample.Contains('?'))
                                                    arrVal = this.solmerenElementExample.Split('?');
                                                string foundstr = arrVal[eachParamEx.index];

                                                if (!string.IsNullOrEmpty(foundstr))
                                                {
                                                    int len = foundstr.Trim().Length;
                                                    // When the segment spans the whole trimmed sample,
                                                    // the local copy becomes empty and the loop over
                                                    // this segment's parameters stops. Otherwise the
                                                    // segment's text is removed at its first occurrence
                                                    // in solmerenStr.
                                                    if (len == solmerenStr.Trim().Length)
                                                    {
                                                        solmerenStr = string.Empty;
                                                        break;
                                                    }

                                                    int i1 = solmerenStr.IndexOf(foundstr);
                                                    solmerenStr = solmerenStr.Remove(i1, len);
                                                }
                                            }
                                        }
                                        catch (Exception exc1)
                                        {
                                            // A thrown lookup, such as an index beyond arrVal, is
                                            // reported with the parameter name, and the remaining
                                            // parameters are still checked.
                                            err.Append("\n" + EachElement.Id?.ToString() + " нет параметра: " + _params);
                                        }
                                    }

                                    //Если инчего не отсутствует
                                    if (isParams0)
                                    {
                                        // A segment without '#' has no id marker yet. Unless it
                                        // ends in '*' or '@', "*#<id>#@" is appended, with "arm_"
                                        // before the id for rebar and fabric reinforcement.
                                        // Example: "P'RVT:H" on element 501 becomes
                                        // "?P'RVT:H*#501#@". Such a segment ending in '*' or '@'
                                        // adds nothing. A segment with '#' is copied as-is, and
                                        // its id is replaced further down.
                                        if (!valEach.Contains('#'))
                                        {
                                            if (valEach.Last() != '*' && valEach.Last() != '@')
                                            {
                                                solmerenStringBuilder.Append("?");
                                                solmerenStringBuilder.Append(valEach);

                                                if (SetSOLMERENMain.GetBuiltInCategory(EachElement.Category) == BuiltInCategory.OST_Rebar || SetSOLMERENMain.GetBuiltInCategory(EachElement.Category) == BuiltInCategory.OST_FabricReinforcement)
                                                {
                                                    solmerenStringBuilder.Append("*#");
                                                    solmerenStringBuilder.Append("arm_");
                                                    solmerenStringBuilder.Append(EachElement.Id);
                                                    solmerenStringBuilder.Append("#@");
                                                }
                                                else
                                                {
                                                    solmerenStringBuilder.Append("*#");
                                                    solmerenStringBuilder.Append(EachElement.Id);
                                                    solmerenStringBuilder.Append("#@");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            solmerenStringBuilder.Append("?" + eachParamEx.valEach);
                                        }
                                    }
                                }
                            }
                        }
                        // No kept segments means nothing to write. The element is skipped without
                        // a message.
                        if (solmerenStringBuilder.Length == 0)
                            continue;
                        string solmerenString = solmerenStringBuilder.ToString();

                        // Drops a '?' that ends up directly before a newline, so newline-joined
                        // segments keep no stray separator.
                        if (solmerenString.Contains("?\n"))
                        {
                            solmerenString = solmerenString.Replace("?\n", "\n");
                        }

                        // Only the first "*#...#" marker is parsed. If its text is longer than two
                        // characters and has no '.' or '!', every occurrence of it is replaced by
                        // this element's id, keeping "arm_" when the string has it. Example:
                        // "?A*#12345#@?B*#12345#@" on element 678 becomes "?A*#678#@?B*#678#@".
                        // Without such a marker, each "*@" becomes "*#<id>#@".
                        var index_P = solmerenString.IndexOf("*#");
                        var index1_P = solmerenString.IndexOf('#', index_P + 2);

                        if (index_P != -1 && index1_P != -1)
                        {
                            var elIdStr_ = solmerenString.Substring(index_P + 2, index1_P - index_P - 2);
                            if (elIdStr_.Length > 2 && !elIdStr_.Contains('.') && !elIdStr_.Contains('!'))
                            {
                                if (solmerenString.Contains("arm_"))
                                {
                                    solmerenString = solmerenString.Replace(elIdStr_, "arm_" + EachElement.Id.ToString());
                                }
                                else
                                    solmerenString = solmerenString.Replace(elIdStr_, EachElement.Id.ToString());
                            }
                        }
                        else
                            solmerenString = solmerenString.Replace("*@", "*#" + EachElement.Id.ToString() + "#@");



                        SetSOLMERENMain setSolmerenMain = new SetSOLMERENMain();
                        // The required string is derived from the rewritten value and passed to
                        // the setter together with it.
                        string solmerenToRequired = SetSOLMERENMain.GetStringForSetElement(solmerenString);

                        // If the element has no such parameter, it is first bound through
                        // InsertPropertySOLMEREN and InsertParametrSOLMERENTransaction. Either
                        // failure throws, and the catch below records only the element id.
                        bool hasParameter = Class1.HasParameter(EachElement);

                        SetSOLMERENMain dSOLMERENClassC = new SetSOLMERENMain();
                        //Если параметра нет назначаем всем одновременно одинаковый по имени
                        if (!hasParameter)
                        {
                            UIApplication uIA = cData.Application;
                            Definition definSOLMEREN00 = null;
                            InstanceBinding instanceBindingSOLMEREN00 = null;

                            definSOLMEREN00 = dSOLMERENClassC.InsertPropertySOLMEREN(EachElement, cData, out instanceBindingSOLMEREN00);
                            if (definSOLMEREN00 == null)
                            {
                                throw new Exception("Невозможно назначить свойство категории" + EachElement.Category.Name);

                            }

                            var transStatus = dSOLMERENClassC.InsertParametrSOLMERENTransaction(definSOLMEREN00, instanceBindingSOLMEREN00, EachElement.Document);
                            if (transStatus != TransactionStatus.Committed)
                            {
                                throw new Exception("Свойсто АВС не может быть назначено категории " + EachElement.Category.Name);
                            }
                        }


                        bool success = false;

                        // The category with numeric value -2000980 is written through
                        // setSOLMERENOnlyDataStorage. success stays false, so these elements never
                        // enter the returned list.
                        if ((long)SetSOLMERENMain.GetBuiltInCategory(EachElement.Category) == -2000980)
                        {
                            setSolmerenMain.setSOLMERENOnlyDataStorage(EachElement, solmerenString);
                        }
                        else
                        {
                            success = setSolmerenMain.setSOLMERENWithoutTransaction(EachElement, solmerenToRequired, solmerenString);

                            if (success)
                            {
                                list_.Add(EachElement.Id);
                            }
                        }
                    }
                    catch (Exception exc1)
                    {
                        // Any exception for this element, including the messages thrown above, is
                        // reduced to its id on a new line, and the loop continues.
                        err.Append("\n" + EachElement.Id?.ToString());
                    }

                    //Отрисовка проценты
                    onePercent = count / 10.0;
                    if (indexStatus2 == indexStatus)
                    {
                        Application.DoEvents();
                        PropSOLMEREN.SetStatusText(mainWindowHandle, "Дублирование на основные элементы " + Math.Round((indexStatus / count) * 100) + " %.");
                        indexStatus = indexStatus + Math.Round(onePercent);
                    }
                    // The continue statements above jump past this block, so skipped elements are
                    // not counted toward progress.
                    indexStatus2 = indexStatus2 + 1;
                }

                TransactionSetSOLMEREN.Commit();
            }
            catch (Exception exc)
            {
                list = null;
                return err;
            }
            list = list_;
            return err;
        }
        /// <summary>
        /// Copies val to every element, rewriting only the id marker and checking no parameters. It
        /// opens no transaction of its own. list holds the ids whose write reported success, and it
        /// is null if anything outside the per-element catch throws, such as a null val.
        /// </summary>
        public StringBuilder DuplicateWithoutCheck(ExternalCommandData cD, List<Element> listEl, out List<ElementId> list)
        {

            Document doc = cD.Application.ActiveUIDocument.Document;

            IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;

            StringBuilder err = new StringBuilder();
            List<ElementId> list_ = new List<ElementId>();
            SetSOLMERENMain setSOLMERENMain = new SetSOLMERENMain();
            //Для торговых ворот
            string elId = string.Empty;
            bool b = false;
            try
            {
                PropSOLMEREN.SetStatusText(mainWindowHandle, "Дублирование на арматуру");
                // Works on a local copy, so the field keeps its original text.
                string val = this.val;

                if (val.Contains("?\n"))
                {
                    val = val.Replace("?\n", "\n");
                }
                // The marker is parsed once before the loop. b records whether its text is longer
                // than two characters and has no '.'. Each element then gets that same text
                // replaced by its own id; when b is false, "*@" is expanded instead.
                var index = val.IndexOf("*#");
                var index1 = val.IndexOf('#', index + 2);

                if (index != -1 && index1 != -1)
                {
                    elId = val.Substring(index + 2, index1 - index - 2);
                    if (elId.Length > 2 && !elId.Contains('.'))
                    {
                        b = true;
                    }
                }
                for (int i = 0; i < listEl.Count; i++)
                {
                    Element EachElement = listEl[i];
                    // Every element starts from the same prepared string, so replacements from one
                    // element never carry into the next.
                    string valElement = val;
                    try
                    {
                        if (b)
                        {
                            if (valElement.Contains("arm_"))
                            {
                                valElement = valElement.Replace(elId, "arm_" + EachElement.Id.ToString());
                            }
                            else

                                valElement = valElement.Replace(elId, EachElement.Id.ToString());
                        }
                        else
                        {
                            valElement = valElement.Replace("*@", "*#" + EachElement.Id.ToString() + "#@");
                        }

                        bool success = false;

                        // Here the data-storage write for category value -2000980 returns a
                        // result, which counts toward the list like any other write.
                        if ((long)SetSOLMERENMain.GetBuiltInCategory(EachElement.Category) == -2000980)
                        {
                            success = setSOLMERENMain.setSOLMERENOnlyDataStorageWithoutTranz(EachElement, valElement);
                        }
                        else
                        {
                            success = setSOLMERENMain.setSOLMERENWithoutTransaction(EachElement, solmerenElementExample, valElement);
                        }

                        //Определяем успешность дублирования 

                        if (success)
                        {
                            list_.Add(EachElement.Id);
                        }
                    }
                    catch (Exception exc1)
                    {
                        // Failures are logged with the element's ToString text rather than its id.
                        err.Append("\n" + EachElement.ToString());
                    }
                }

            }
            catch (Exception exc)
            {

                list = null;
                return err;
            }
            list = list_;
            return err;
        }


        /// <summary>
        /// The same copying as DuplicateWithoutCheck, aimed at ElementGroup entries. It writes
        /// through the setSOLMERENWithoutTransaction overload that takes the group and the
        /// document, and it lists the group's id.
        /// </summary>
        public StringBuilder DuplicateWithoutCheckArm(ExternalCommandData cD, List<ElementGroup> listElId, out List<ElementId> list)
        {

            Document doc = cD.Application.ActiveUIDocument.Document;
            IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;

            StringBuilder err = new StringBuilder();
            List<ElementId> list_ = new List<ElementId>();
            SetSOLMERENMain setSOLMERENMain = new SetSOLMERENMain();
            //Для торговых ворот
            string elId = string.Empty;
            bool b = false;
            try
            {
                PropSOLMEREN.SetStatusText(mainWindowHandle, "Дублирование на арматуру");
                string val = this.val;
                if (val.Contains("?\n"))
                {
                    val = val.Replace("?\n", "\n");
                }
                foreach (ElementGroup elId2 in listElId)
                {
                    try
                    {
                        var index = val.IndexOf("*#");
                        var index1 = val.IndexOf('#', index + 2);

                        if (index != -1 && index1 != -1)
                        {
                            elId = val.Substring(index + 2, index1 - index - 2);
                            if (elId.Length > 2 && !elId.Contains('.'))
                            {
                                b = true;

                            }
                        }
                        if (b)
                        {
                            if (val.Contains("arm_"))
                            {
                                val = val.Replace(elId, "arm_" + elId2.id.ToString());
                            }
                            else
                                val = val.Replace(elId, elId2.id.ToString());
                        }
                        else
                        {
                            val = val.Replace("*@", "*#" + elId2.id.ToString() + "#@");

                        }

                        //Определяем успешность дублирования 

                        if (setSOLMERENMain.setSOLMERENWithoutTransaction(elId2, solmerenElementExample, val, doc))
                        {
                            list_.Add(elId2.id);
                        }
                    }
                    catch (Exception exc1)
                    {
                        err.Append("\n" + elId2.ToString());
                    }
                }

            }
            catch (Exception exc)
            {

                list = null;
                return err;
            }
            list = list_;
            return err;
        }

        /// <summary>
        /// Copies val to each element inside one "Дублирование" transaction, first filtering
        /// material segments per element. list is null if Commit, or anything outside the
        /// per-element catch, throws.
        /// </summary>
        public StringBuilder DuplicateWithoutCheck(ExternalCommandData cD, IEnumerable<Element> listElId, out List<ElementId> list, bool paint)
        {


            StringBuilder err = new StringBuilder();
            List<ElementId> list_ = new List<ElementId>();
            Document doc = cD.Application.ActiveUIDocument.Document;
            SetSOLMERENMain setSOLMERENMain = new SetSOLMERENMain();
            try
            {

                Transaction Transaction = new Transaction(doc, "Дублирование");
                Transaction.Start();
                foreach (var el in listElId)
                {
                    try
                    {
                        string val = this.val;
                        // With '!' segments present, GetCheckedSOLMERENPaint drops them (paint
                        // false) or keeps only the painted ones, and appends the element's own
                        // material segments.
                        if (val.Contains('!'))
                        {
                            string err_ = string.Empty;

                            val = DuplicateSOLMEREN.GetCheckedSOLMERENPaint(el, val, out err_, paint);
                            // The field is overwritten for every such element, so the required
                            // string passed below matches this element's filtered value.
                            this.solmerenElementExample = SetSOLMERENMain.GetStringForSetElement(val);
                            err.Append(err_);
                        }
                        // Same marker rule as in CheckElement: the first "*#...#" text is replaced
                        // when it is longer than two characters and has neither '.' nor '!'.
                        // Otherwise "*@" is expanded.
                        var index = val.IndexOf("*#");
                        var index1 = val.IndexOf('#', index + 2);
                        if (index != -1 && index1 != -1)
                        {

                            var elId_ = val.Substring(index + 2, index1 - index - 2);

                            if (elId_.Length > 2 && !elId_.Contains('.') && !elId_.Contains('!'))
                            {
                                if (val.Contains("arm_"))
                                {
                                    val = val.Replace(elId_, "arm_" + el.Id.ToString());
                                }
                                else
                                {
                                    val = val.Replace(elId_, el.Id.ToString());
                                }
                            }
                        }
                        else
                            val = val.Replace("*@", "*#" + el.Id.ToString() + "#@");

                        bool success = false;
                        //Для данных 
                        if ((long)SetSOLMERENMain.GetBuiltInCategory(el.Category) == -2000980)
                        {
                            success = setSOLMERENMain.setSOLMERENOnlyDataStorageWithoutTranz(el, val);

                        }
                        else
                        {
                            success = setSOLMERENMain.setSOLMERENWithoutTransaction(el, solmerenElementExample, val);

                        }

                        if (success)
                        {
                            list_.Add(el.Id);
                        }
                    }
                    catch (Exception exc1)
                    {
                        // The element id is recorded and the rest of the list is still processed
                        // within the open transaction.
                        err.Append("\n" + el.Id?.ToString());
                    }
                }

                Transaction.Commit();
            }
            catch
            {
                list = null;
                return err;
            }
            list = list_;
            return err;
        }

        /// <summary>
        /// Для абц из примера
        /// </summary>
        /// <param name="cD"></param>
        /// <param name="listElId"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public StringBuilder CheckElementWithoutTransaction(ExternalCommandData cD, List<ElementId> listElId, out List<ElementId> list, out StringBuilder strSOLMEREN, bool paint)
        {
            // Runs the same per-element parameter check as CheckElement, but over ids, with no
            // transaction, no progress text and no paint handling inside the segment loop.
            // Material segments are settled afterwards by GetCheckedSOLMERENPaint on the assembled
            // string. strSOLMEREN is always returned as null.
            strSOLMEREN = null;
            Document doc = cD.Application.ActiveUIDocument.Document;

            StringBuilder err = new StringBuilder();
            List<ElementId> list_ = new List<ElementId>();
            try
            {
                foreach (var elId in listElId)
                {
                    try
                    {
                        // An id missing from the document gives null. The element then fails
                        // inside this try and is logged by id.
                        Element EachElement = doc.GetElement(elId);
                        string param = string.Empty;
                        string solmerenStr = this.solmerenElementExample;
                        StringBuilder solmerenStringBuilder = new StringBuilder();

                        param = CollectParam(cD, EachElement, Class1.Action.copy);
                        if (string.IsNullOrEmpty(param))
                        {
                            err.Append("\n" + EachElement.Id.ToString() + ": нет параметров");
                            continue;
                        }

                        foreach (var eachParamEx in this.parametersExample)
                        {
                            if (!string.IsNullOrEmpty(eachParamEx.valEach))
                            {
                                bool isParams0 = true;
                                foreach (string _params in eachParamEx.Params)
                                {
                                    try
                                    {

                                        // Same presence rule as CheckElement, except that the
                                        // first test trims the parameter name.
                                        string sp = "\n" + param;
                                        bool a = sp.Contains("\n" + _params.Trim() + "=");
                                        bool b = sp.Contains("\n" + _params + "=\n");
                                        if (!a || b)
                                        {
                                            err.Append(Environment.NewLine);
                                            err.Append(EachElement.Id?.ToString() + ":");
                                            err.Append(Environment.NewLine);
                                            err.Append(eachParamEx.valEach);
                                            err.Append(":");
                                            err.Append(Environment.NewLine);
                                            err.Append(_params);
                                            isParams0 = false;

                                            // Locates the failing segment in the sample exactly as
                                            // CheckElement does and cuts it from the local copy.
                                            string[] arrVal = new string[1000];
                                            if (this.solmerenElementExample.Contains('\n'))
                                            {
                                                arrVal = this.solmerenElementExample.Split('\n');
                                            }
                                            else if (this.solmerenElementExample.Contains('?'))
                                                arrVal = this.solmerenElementExample.Split('?');
                                            string foundstr = arrVal[eachParamEx.index];




                                            if (!string.IsNullOrEmpty(foundstr))
                                            {
                                                int len = foundstr.Trim().Length;
                                                if (len == solmerenStr.Trim().Length)
                                                {
                                                    solmerenStr = string.Empty;
                                                    break;
                                                }

                                                int i1 = solmerenStr.IndexOf(foundstr);
                                                solmerenStr = solmerenStr.Remove(i1, len);
                                            }
                                        }
                                    }
                                    catch (Exception exc1)
                                    {
                                        err.Append("\n" + EachElement.Id?.ToString() + " нет параметра: " + _params);

                                    }
                                }

                                //Если инчего не отсутствует
                                if (isParams0)
                                {
                                    // Kept segments get a "*#<id>#@" marker (with "arm_" for
                                    // reinforcement) unless they already contain '#' or end in '*'
                                    // or '@'.
                                    string val = eachParamEx.valEach;
                                    if (!val.Contains('#'))
                                    {
                                        if (val.Last() != '*' && val.Last() != '@')
                                        {
                                            solmerenStringBuilder.Append("?");
                                            solmerenStringBuilder.Append(val);

                                            if (SetSOLMERENMain.GetBuiltInCategory(EachElement.Category) == BuiltInCategory.OST_Rebar || SetSOLMERENMain.GetBuiltInCategory(EachElement.Category) == BuiltInCategory.OST_FabricReinforcement)
                                            {
                                                solmerenStringBuilder.Append("*#");
                                                solmerenStringBuilder.Append("arm_");
                                                solmerenStringBuilder.Append(EachElement.Id);
                                                solmerenStringBuilder.Append("#@");
                                            }
                                            else
                                            {
                                                solmerenStringBuilder.Append("*#");
                                                solmerenStringBuilder.Append(EachElement.Id);
                                                solmerenStringBuilder.Append("#@");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        solmerenStringBuilder.Append("?" + eachParamEx.valEach);
                                    }
                                }
                            }
                        }

                        string abcstring = solmerenStringBuilder.ToString();


                        string err_ = string.Empty;

                        // Even an empty result goes through this call, which can append the
                        // element's own '!' segments. An element with no kept segments may
                        // therefore still be written with just those.
                        abcstring = GetCheckedSOLMERENPaint(EachElement, abcstring, out err_, paint);


                        err.Append(err_);




                        // An empty string at this point means nothing is written and no message is
                        // added.
                        if (!string.IsNullOrEmpty(abcstring))
                        {
                            var index_P = abcstring.IndexOf("*#");
                            var index1_P = abcstring.IndexOf('#', index_P + 2);

                            if (index_P != -1 && index1_P != -1)
                            {
                                var elIdStr_ = abcstring.Substring(index_P + 2, index1_P - index_P - 2);
                                if (elIdStr_.Length > 2 && !elIdStr_.Contains('.') && !elIdStr_.Contains('!'))
                                {
                                    if (abcstring.Contains("arm_"))
                                    {
                                        abcstring = abcstring.Replace(elIdStr_, "arm_" + EachElement.Id.ToString());
                                    }
                                    else
                                        abcstring = abcstring.Replace(elIdStr_, EachElement.Id.ToString());
                                }
                            }
                            else
                                abcstring = abcstring.Replace("*@", "*#" + EachElement.Id.ToString() + "#@");


                            SetSOLMERENMain setSolmerenMain = new SetSOLMERENMain();
                            string solmerenToRequired = SetSOLMERENMain.GetStringForSetElement(abcstring);


                            // Binds the parameter when the category lacks it. Here the insertion
                            // reports failure as false, which is turned into an exception and
                            // logged as the id.
                            if (!Class1.HasParameter(EachElement))
                            {
                                SetSOLMERENMain dSOLMERENClassC = new SetSOLMERENMain();
                                Definition definSOLMEREN00 = null;
                                InstanceBinding instanceBindingSOLMEREN00 = null;
                                definSOLMEREN00 = dSOLMERENClassC.InsertPropertySOLMEREN(EachElement, cData, out instanceBindingSOLMEREN00);
                                if (definSOLMEREN00 == null)
                                {
                                    throw new Exception("Невозможно назначить свойство категории" + EachElement.Category.Name);

                                }
                                if (!dSOLMERENClassC.InsertParametrABCforTrans(definSOLMEREN00, instanceBindingSOLMEREN00, EachElement.Document))
                                {
                                    throw new Exception("Свойсто АВС не может быть назначено категории " + EachElement.Category.Name);
                                }
                            }



                            if (setSolmerenMain.setSOLMERENWithoutTransaction(EachElement, solmerenToRequired, abcstring))
                            {
                                list_.Add(elId);
                            }

                        }
                    }
                    catch (Exception exc1)
                    {
                        err.Append("\n" + elId?.ToString());
                        continue;
                    }
                }

            }
            catch (Exception exc)
            {

                list = null;
                return err;
            }
            list = list_;
            return err;


        }
        #endregion
        #region Приватные методы
        /// <summary>
        /// Multi-layer elements are collected for their first layer through
        /// CollectParametersForSOLMEREN_multy. Other elements go through
        /// CollectParametersForSOLMEREN. Every '*' is stripped from the returned text before the
        /// presence tests read it.
        /// </summary>
        private string CollectParam(ExternalCommandData cD, Element el, Class1.Action act)
        {
            string heights = "высота";

            if (SetSOLMERENMain.IsMultiLayers(el.Document, el, out var clay))
            {
                return Class1.CollectParametersForSOLMEREN_multy(cD, el,
                            clay.First(), "20", heights, act).Replace("*", "").Replace("*", "");
            }
            else
                return Class1.CollectParametersForSOLMEREN(cD, el, false, heights, act).Replace("*", "");
        }
        /// <summary>
        /// Проверка абц на рисуемость 
        /// </summary>
        /// <param name="elem">элемент</param>
        /// <param name="val">введенная строка</param>
        /// <param name="Err">выходная строка</param>
        /// <param name="selectpPaint">селект</param>
        public static string GetCheckedSOLMERENPaint(Element elem, string val, out string Err, bool selectpPaint)
        {
            // Filters val's '!' material segments for elem. With selectpPaint false, every such
            // segment is removed. With it true, only segments whose material id is unpainted, or
            // rejected by Class1.Has_Only_Digital, are removed. The element's own current '!'
            // segments are then appended when val does not mention their id. Err holds at most one
            // message, the one for the last dropped segment.
            Err = string.Empty;

            var stringEach = val.Split('?');

            List<ElementId> paintIds = new List<ElementId>();
            Paint.IsPainted(elem, out paintIds);

            foreach (string eachStr in stringEach)
            {

                if (!string.IsNullOrEmpty(eachStr) && eachStr.Contains('!'))
                {

                    // A segment is found as "?"+segment, so a leading piece with no '?' before it
                    // cannot be removed. Removal takes the '?' too, hence Length + 1. Example: in
                    // "?A?B!7#x" the segment "B!7#x" sits at index 2, and removing 6 characters
                    // leaves "?A".
                    int num0 = val.IndexOf("?" + eachStr);


                    if (!selectpPaint)
                    {

                        if (num0 != -1)
                        {
                            val = val.Remove(num0, eachStr.Length + 1);
                            continue;
                        }


                    }
                    else
                    {


                        var index1 = eachStr.IndexOf("!");
                        var index2 = eachStr.IndexOf('#', index1 + 1);

                        if (index1 != -1 && index2 != -1)
                        {
                            // The id stays -1 when the text fails Class1.Has_Only_Digital. Such a
                            // segment is dropped like an unpainted one, and the message shows a
                            // placeholder name.
                            ElementId IdMaterialP = new ElementId(-1);
                            var strid_p = eachStr.Substring(index1 + 1, index2 - index1 - 1);
                            if (Class1.Has_Only_Digital(strid_p))
                            {
                                IdMaterialP = new ElementId(Convert.ToInt32(strid_p));
                            }

                            if (IdMaterialP.IntegerValue == -1 || !paintIds.Contains(IdMaterialP))
                            {
                                string nameMat = "Материал не определен";
                                StringBuilder er2 = new StringBuilder();
                                if (IdMaterialP.IntegerValue != -1)
                                    nameMat = elem.Document.GetElement(IdMaterialP).Name;
                                er2.Append(Environment.NewLine);
                                er2.Append(elem.Id + ":");
                                er2.Append("У элемента отсутствует материал " + nameMat + " в инструменте 'Краска'");

                                if (num0 != -1)
                                {
                                    val = val.Remove(num0, eachStr.Length + 1);
                                }
                                Err = er2.ToString();
                                continue;
                            }
                        }
                    }

                }
            }

            // From here val is the filtered string. val2 adds back material segments already
            // present on the element.
            string val2 = val;

            string elString = Class1.GetStringParameterSOLMEREN(elem);

            if (!string.IsNullOrEmpty(elString))
            {
                foreach (string s in elString.Split('?'))
                {
                    if (!string.IsNullOrEmpty(s) && s.Contains("!"))
                    {
                        var i1 = s.IndexOf("!");
                        var i2 = s.IndexOf('#', i1 + 1);
                        if (i1 != -1 && i2 != -1)
                        {
                            string mult = s.Substring(i1 + 1, i2 - i1 - 1);
                            // A plain substring test against the whole filtered val. For an
                            // element segment "C!77#...", it is appended unless "77" appears
                            // anywhere in val.
                            if (!val.Contains(mult))
                            {
                                val2 = val2 + "?" + s;
                            }
                        }
                    }
                }
            }
            return val2;
        }
        /// <summary>
        /// Главное назначение параметра 
        /// </summary>
        /// <param name="cD">Внешняя команда</param>
        /// <param name="wallSt">Составная стена</param>
        /// <param name="val">Значение</param>
        /// <param name="error">Ошибки</param>
        /// <returns></returns>
        public static bool ChekParameterForStackedWallForImportById(ExternalCommandData cD, Wall wallSt, string val, out string error)
        {

            // Checks each '?' segment of val against the stacked-wall member its marker names. It
            // stores the passing segments, unchanged and '?'-joined, on the wall through
            // SOLMERENForDataStorage. It returns true only when something was stored. error
            // collects format errors and missing parameters.
            StringBuilder err = new StringBuilder();
            Element el = null;
            Document doc = wallSt.Document;
            string elId = string.Empty;
            string resultVal = string.Empty;

            // Unlike the constructors, empty pieces still consume an index i.
            string[] params_ = val.Split('?');

            var listId = wallSt.GetStackedWallMemberIds();

            int i = 0;
            foreach (string eachParamSolmeren in params_)//перебираем весь список парметров
            {
                var parametersExample = new ParametersExample(eachParamSolmeren, i);
                i++;

                if (!eachParamSolmeren.Equals(string.Empty))
                {
                    // The id text runs from after the first "*#" to the last '#' of the segment. A
                    // segment lacking either is reported as a format error and skipped.
                    var firstind = eachParamSolmeren.IndexOf("*#");
                    var lastind = eachParamSolmeren.LastIndexOf('#');
                    if (firstind != -1 && lastind != -1)
                    {
                        elId = eachParamSolmeren.Substring(firstind + 2, lastind - firstind - 2);
                    }
                    else
                    {
                        err.Append(Environment.NewLine);
                        err.Append(wallSt.Id?.ToString() + ":");
                        err.Append("Неправильный формат строки:\n");
                        err.Append(eachParamSolmeren);
                        continue;
                    }
                    string elemDigit = Class1.Only_Digital(elId);
                    string param = string.Empty;
                    // Text longer than three characters is read as an element id. Otherwise its
                    // first character is a 1-based position in GetStackedWallMemberIds order. If
                    // Class1.Only_Digital returns "2", the second member is checked. A position
                    // beyond the member count throws out of the method.
                    if (elemDigit.Length > 3)
                    {
                        el = doc.GetElement(new ElementId(Convert.ToInt32(elemDigit)));
                        param = Class1.CollectParametersForSOLMEREN(cD, el, false, "высота", Class1.Action.copy).Replace("*", "");
                    }
                    else
                    {

                        int layer = Convert.ToInt32(elemDigit.First().ToString());
                        var o = listId.ElementAt(layer - 1);
                        el = doc.GetElement(o);


                        // Members selected by position are collected with the _multy collector,
                        // passing no layer.
                        param = Class1.CollectParametersForSOLMEREN_multy(cD, el, null, "100", "высота", Class1.Action.copy).Replace("*", "");
                    }




                    bool isParams0 = true;
                    foreach (string _params in parametersExample.Params)
                    {
                        // Same presence rule as CheckElement, but the first missing parameter ends
                        // the check of this segment.
                        if (!("\n" + param).Contains("\n" + _params + "=") || ("\n" + param).Contains("\n" + _params + "=\n"))
                        {
                            err.Append(Environment.NewLine);
                            err.Append(el.Id?.ToString() + ":");
                            err.Append(Environment.NewLine);
                            err.Append(parametersExample.valEach);
                            err.Append(":");
                            err.Append(Environment.NewLine);
                            err.Append(_params);
                            isParams0 = false;
                            break;
                        }
                    }
                    if (isParams0)
                    {
                        // A passing segment is appended unchanged, so its original marker is what
                        // gets stored.
                        resultVal = resultVal + "?" + eachParamSolmeren;
                    }
                }
            }
            error = err.ToString();

            SOLMERENForDataStorage solmerenData = new SOLMERENForDataStorage();
            if (!string.IsNullOrEmpty(resultVal))
            {


                // Nothing is stored when no segment passed, and the result is then false.
                if (solmerenData.StoreSOLMEREN(wallSt, resultVal))
                {
                    return true;
                }
            }




            return false;
        }
        /// <summary>
        /// Главное назначение параметра 
        /// </summary>
        /// <param name="cD">Внешняя команда</param>
        /// <param name="val">Значение</param>
        /// <param name="listElements">Список элементов</param>
        /// <param name="error">Ошибки</param>
        /// <returns>ИД измененных элементов</returns>
        public static List<ElementId> ChekParameterForStackedWallForImportByType(ExternalCommandData cD, string val, List<ElementId> listElements, out string error)
        {

            // For every wall in listElements, checks each segment of val against the member it
            // names and stores the passing segments on that wall. Segments naming a type id get
            // that id replaced by the matching member's id. It returns the walls stored. error
            // accumulates across all walls. There is no per-wall catch, so an id that is not a
            // wall, or a failing lookup, aborts the whole method.
            StringBuilder err = new StringBuilder();
            Element el = null;
            Document doc = cD.Application.ActiveUIDocument.Document;
            List<ElementId> listIdsResult = new List<ElementId>();
            string elId = string.Empty;

            string[] params_ = val.Split('?');



            int i = 0;
            // Segments are parsed once, empty ones included, and reused for every wall.
            List<ParametersExample> paramsEx = new List<ParametersExample>();
            foreach (string eachParamSolmeren in params_)//перебираем весь список парметров
            {
                var parametersExample = new ParametersExample(eachParamSolmeren, i);
                paramsEx.Add(parametersExample);
                i++;
            }
            //Перебираем примеры абс
            foreach (ElementId elId2 in listElements)
            {
                // Reset for each wall, so every wall stores only its own passing segments.
                string resultValEach = string.Empty;
                var wallSt = doc.GetElement(elId2) as Wall;
                var listId = wallSt.GetStackedWallMemberIds();

                foreach (ParametersExample eachParamSolmeren in paramsEx)
                {
                    var solmerenElPar = eachParamSolmeren.valEach;

                    if (!solmerenElPar.Equals(string.Empty))
                    {
                        var firstind = solmerenElPar.IndexOf("*#");
                        var lastind = solmerenElPar.LastIndexOf('#');
                        if (firstind != -1 && lastind != -1)
                        {
                            elId = solmerenElPar.Substring(firstind + 2, lastind - firstind - 2);
                        }
                        else
                        {
                            err.Append(Environment.NewLine);
                            err.Append(elId2?.ToString() + ":");
                            err.Append("Неправильный формат строки:\n");
                            err.Append(solmerenElPar);
                            continue;
                        }
                        string elemDigit = Class1.Only_Digital(elId);
                        string param = string.Empty;
                        string resultValEach1 = string.Empty;
                        // Text longer than three characters is a type id. If it is the wall's own
                        // type, the wall itself is checked under its own id. Otherwise the first
                        // member of that type is used. If no member matches, the loop leaves el
                        // and originalSliceId on the last member.
                        if (elemDigit.Length > 3)
                        {
                            ElementId idSlice = new ElementId(Convert.ToInt32(elemDigit));
                            ElementId originalSliceId = new ElementId(-1);
                            if (wallSt.GetTypeId() == idSlice)
                            {
                                el = wallSt;
                                originalSliceId = elId2;
                            }
                            else
                                foreach (var elSlice in listId)
                                {
                                    originalSliceId = elSlice;
                                    el = doc.GetElement(elSlice);
                                    if (doc.GetElement(elSlice).GetTypeId() == idSlice)
                                    {
                                        break;
                                    }
                                }




                            param = Class1.CollectParametersForSOLMEREN(cD, el, false, "высота", Class1.Action.copy).Replace("*", "");

                            // Only the "#type#" form is rewritten. Example: "...*#4567#@" where
                            // the member of type 4567 has id 8910 becomes "...*#8910#@".
                            resultValEach1 = solmerenElPar.Replace("#" + elemDigit + "#", "#" + originalSliceId + "#");




                        }
                        else
                        {

                            // Short text is a 1-based member position, and the segment is kept as
                            // written.
                            int layer = Convert.ToInt32(elemDigit.First().ToString());
                            var o = listId.ElementAt(layer - 1);
                            el = doc.GetElement(o);


                            param = Class1.CollectParametersForSOLMEREN_multy(cD, el, null, "100", "высота", Class1.Action.copy).Replace("*", "");
                            resultValEach1 = solmerenElPar;

                        }




                        bool isParams0 = true;
                        foreach (string _params in eachParamSolmeren.Params)
                        {
                            // The first missing or empty parameter reports the member and segment
                            // and drops the segment for this wall.
                            if (!("\n" + param).Contains("\n" + _params + "=") || ("\n" + param).Contains("\n" + _params + "=\n"))
                            {
                                err.Append(Environment.NewLine);
                                err.Append(el.Id?.ToString() + ":");
                                err.Append(Environment.NewLine);
                                err.Append(eachParamSolmeren.valEach);
                                err.Append(":");
                                err.Append(Environment.NewLine);
                                err.Append(_params);
                                isParams0 = false;
                                break;
                            }
                        }
                        if (isParams0)
                        {
                            resultValEach = resultValEach + "?" + resultValEach1;
                        }
                    }
                }
                SOLMERENForDataStorage solmerenData = new SOLMERENForDataStorage();
                if (!string.IsNullOrEmpty(resultValEach))
                {
                    // Only walls whose store reports success are returned.
                    if (solmerenData.StoreSOLMEREN(wallSt, resultValEach))
                    {
                        listIdsResult.Add(wallSt.Id);
                    }

                }
            }

            error = err.ToString();
            return listIdsResult;

        }
        #endregion
        #region Вспомогательные классы
        /// <summary>
        /// Примеры параметров 
        /// </summary>
        public class ParametersExample
        {
            //Строки параметров включая search
            public string valEach;
            //индекс
            public int index;
            //Главный параметр к которому привязаны остальные
            public List<string> Params { get; private set; }
            //Конструктор
            public ParametersExample(string valEach, int i)
            {
                // Parses one segment. valEach is the raw text, index is its position among the
                // kept segments, and Params holds one name for each apostrophe-separated piece
                // containing "RVT". Example: the piece "RVT:H.1*x" gives "H", and "RVT:Area.m2"
                // keeps "Area.m2".
                this.index = i;
                this.Params = new List<string>();
                this.valEach = valEach;
                char[] separator = "'".ToCharArray();
                foreach (string param1 in valEach.Split(separator))
                {
                    var strParam = param1;
                    // Everything from the first '*' onward is cut before the name is looked for.
                    var indSearch = param1.IndexOf('*');
                    if (indSearch != -1)
                    {
                        strParam = param1.Substring(0, indSearch);
                    }

                    int index0 = strParam.IndexOf("RVT");
                    // The name starts one character after "RVT". Pieces without "RVT" add nothing,
                    // so a segment may end up with no Params and then always passes the presence
                    // checks.
                    if (index0 != -1 && strParam.Length >= index0 + 4)
                    {
                        string parameterEach = strParam.Remove(0, index0 + 4);
                        if (parameterEach.Contains("."))
                        {
                            // Repeatedly removes from the last '.' to the end while the character
                            // after it is a digit, '-' or '['. It stops at any other character.
                            // Example: "W.2.[1]" becomes "W.2" and then "W".
                            while (parameterEach.Contains("."))
                            {
                                int last = parameterEach.LastIndexOf(".");
                                if (last != -1)
                                {
                                    char charAfter = parameterEach.ElementAt(last + 1);

                                    //и если ниже символы остальные цифры, то удаляем до конца
                                    if (!Char.IsDigit(charAfter) && charAfter != '-' && charAfter != '[')
                                        break;
                                    //расчленяем на элементы 
                                    parameterEach = parameterEach.Remove(last, parameterEach.Length - last);
                                }
                            }

                        }

                        //удаляем до конца если что - то есть
                        int indRemove = parameterEach.LastIndexOf("*");
                        if (indRemove != -1)
                        {
                            parameterEach = parameterEach.Remove(indRemove);
                        }

                        // Names are added in piece order. Duplicates are kept, and each one is
                        // checked again.
                        this.Params.Add(parameterEach);
                    }

                }


            }
        }

        #endregion
    }

    #endregion

}
