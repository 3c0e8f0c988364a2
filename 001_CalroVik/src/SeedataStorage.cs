/*
 * Lets the user pick one element and shows in a single TaskDialog what the add-in keeps for it:
 * its stored estimate text, hidden flag, work code and collected parameters.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Показывает, что хранится в хранилищах выбранного элемента
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class SeedataStorage : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Element el = new CostExecute().SelectElement(commandData.Application);
            // Null means the pick gave no element, and then no dialog is shown.
            if (el == null)
            {
                return Result.Cancelled;
            }

            // Each part comes from a separate helper; the hidden line shows да or нет from the
            // GetIsHidden flag.
            string text = "Элемент: " + el.Id + " " + el.Name
                + "\nАВС: " + new SOLMERENForDataStorage().GetTextSOLMEREN(el)
                + "\nСкрыт: " + (new HiddenElements().GetIsHidden(el) ? "да" : "нет")
                + "\nКод вида работ: " + Class1.GetStringParameterWBS(el)
                + "\nСобранные параметры:\n" + new StorageCollectedParameter().Get(el);
            TaskDialog.Show("АВС", text);
            return Result.Succeeded;
        }
    }
}
