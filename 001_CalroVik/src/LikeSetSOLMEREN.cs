using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace SOLMEREN
{
    /// <summary>
    /// Отметка элементов как назначенных (не требуют осмечивания): значение "@@@" в хранилище "SOLMEREN"
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class LikeSetSOLMEREN : IExternalCommand
    {
        /// <summary>
        /// SetForCopy and SetForImport both write this value, so both paths leave the same mark.
        /// </summary>
        private const string likeSetValue = "@@@";

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            try
            {
                // A preselection is used as is. The pick prompt appears only when nothing was
                // selected beforehand.
                List<Element> elems = uidoc.Selection.GetElementIds().Select(id => doc.GetElement(id)).ToList();
                if (elems.Count == 0)
                {
                    // Pressing Esc while picking throws OperationCanceledException, which the
                    // catch below turns into Result.Cancelled.
                    elems = uidoc.Selection.PickObjects(ObjectType.Element, "Выберите элементы").Select(r => doc.GetElement(r)).ToList();
                }
                SetForCopy(commandData, elems);
                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
        }

        /// <summary>
        /// Отметка элементов как назначенных, каждый в своей транзакции (вне открытой транзакции)
        /// </summary>
        public void SetForCopy(ExternalCommandData cData, List<Element> elems)
        {
            SetSOLMERENMain setSOLMERENMain = new SetSOLMERENMain();
            List<ElementId> marked = new List<ElementId>();
            foreach (Element elem in elems)
            {
                // Each element gets its own transaction, so one failure does not undo the others.
                // Only the committed ones are collected.
                if (setSOLMERENMain.setSOLMERENOnlyDataStorage(elem, likeSetValue) == TransactionStatus.Committed)
                {
                    marked.Add(elem.Id);
                }
            }
            // The selection is replaced by the marked elements, so an empty result clears it.
            cData.Application.ActiveUIDocument.Selection.SetElementIds(marked);
        }

        /// <summary>
        /// Отметка элементов как назначенных внутри уже открытой транзакции импорта
        /// </summary>
        public void SetForImport(ExternalCommandData cData, List<ElementId> ids)
        {
            Document doc = cData.Application.ActiveUIDocument.Document;
            SetSOLMERENMain setSOLMERENMain = new SetSOLMERENMain();
            foreach (ElementId id in ids)
            {
                // No transaction is started here, so the caller must already have one open.
                setSOLMERENMain.setSOLMERENOnlyDataStorageWithoutTranz(doc.GetElement(id), likeSetValue);
            }
        }
    }
}
