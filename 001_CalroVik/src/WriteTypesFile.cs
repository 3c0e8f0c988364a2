/*
 * Writes elements' АВС values to a text file, one element or one type per line, under a header
 * "Тип" or "Экземпляр". The elements come from the current selection, or from all non-type
 * elements when nothing is selected. In type mode the first element met for each type (or rebar
 * type, host category and shape) supplies the value. The SelectElementAsType overloads go the
 * other way and find the instances of a type among given ids or in the whole document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Экспорт сметных свойств в текстовый файл, который читает SetSOLMERENFromFile:
    /// первая строка "Тип" (строки typeId?АВС, для арматуры typeId*категорияХоста[*формаId]?АВС)
    /// или "Экземпляр" (строки elementId?АВС)
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class WriteTypesFile : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            TaskDialog taskDialog = new TaskDialog("Диалог");
            taskDialog.TitleAutoPrefix = false;
            taskDialog.Title = "АВС";
            taskDialog.AllowCancellation = true;
            taskDialog.MainContent = "Экспортировать сметные свойства по типам элементов?\nДа - по типам, Нет - по экземплярам";
            taskDialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
            TaskDialogResult tResult = taskDialog.Show();
            // Closing the dialog with Esc or the close box gives neither Yes nor No, and the
            // command returns Cancelled.
            if (tResult != TaskDialogResult.Yes && tResult != TaskDialogResult.No)
            {
                return Result.Cancelled;
            }
            bool byType = tResult == TaskDialogResult.Yes;

            ICollection<ElementId> ids = uidoc.Selection.GetElementIds();
            if (ids.Count == 0)
            {
                ids = new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElementIds();
            }

            List<string> lines = new List<string>();
            HashSet<string> typesWritten = new HashSet<string>();
            foreach (ElementId id in ids)
            {
                Element el = doc.GetElement(id);
                // "\r" is removed first so that a CRLF becomes a single '?'. For example,
                // "\nA=1\r\nB=2" becomes "?A=1?B=2", and the line is later written as
                // "123?A=1?B=2".
                string solmeren = Class1.GetStringParameterSOLMEREN(el).Replace("\r", "").Replace('\n', '?');
                // Values marked "@@@" are exported per instance but skipped per type.
                if (string.IsNullOrEmpty(solmeren) || (byType && solmeren == "@@@"))
                {
                    continue;
                }
                string code = el.Id.ToString();
                if (byType)
                {
                    code = el.GetTypeId().ToString();
                    if (el is Rebar || el is RebarInSystem || el is FabricSheet)
                    {
                        Class1.GetTypeIdShapeCategoryHostRebars(el, out ElementId shapeId, out ElementId categoryHostId);
                        // For example, "512*-2000032" for a plain rebar type, or
                        // "512*-2000032*7001" when the shape id is not -1.
                        code += "*" + categoryHostId + (shapeId.IntegerValue != -1 ? "*" + shapeId : "");
                    }
                    // HashSet.Add returns false for a key already written, so only the first
                    // element of each type supplies the value.
                    if (!typesWritten.Add(code))
                    {
                        continue;
                    }
                }
                lines.Add(code + "?" + solmeren.TrimStart('?'));
            }

            // When there is nothing to write, the command still returns Succeeded and no file
            // dialog opens.
            if (lines.Count == 0)
            {
                TaskDialog.Show("АВС", "Нет элементов с заполненным свойством АВС");
                return Result.Succeeded;
            }

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Текстовый файл|*.txt";
            // The dialog result is ignored; an empty FileName, as left by Cancel, is what stops
            // the export.
            sfd.ShowDialog();
            string filePath = sfd.FileName;
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return Result.Cancelled;
            }

            // The header is inserted only after the empty check, so Count - 1 below is the number
            // of data lines.
            lines.Insert(0, byType ? "Тип" : "Экземпляр");
            Class1.SaveTextToFilePath(filePath, string.Join(Environment.NewLine, lines));
            TaskDialog.Show("АВС", "Экспортировано сметных свойств: " + (lines.Count - 1));
            return Result.Succeeded;
        }

        /// <summary>
        /// Экземпляры типа typeId среди ids
        /// </summary>
        public static List<ElementId> SelectElementAsType(Document doc, ICollection<ElementId> ids, ElementId typeId)
        {
            // Ids whose element no longer exists give null through ?. and never equal typeId.
            return ids.Where(id => typeId.Equals(doc.GetElement(id)?.GetTypeId())).ToList();
        }

        /// <summary>
        /// Все экземпляры типа typeId в документе
        /// </summary>
        public static List<ElementId> SelectElementAsType(Document doc, ElementId typeId)
        {
            // Same as the overload above, with every non-type element in the document as
            // candidates.
            return SelectElementAsType(doc, new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElementIds(), typeId);
        }
    }
}
