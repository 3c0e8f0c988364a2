using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Назначение кода вида работ выбранному элементу (окно видов работ АВС)
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class AddWBS : IExternalCommand
    {
        /// <summary>
        /// Every refusal or empty input returns Cancelled without changing the model.
        /// </summary>
        public Result Execute(
            ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var setWBSMain = new SetWBSMain();
            var uiDocument = commandData.Application.ActiveUIDocument;
            var document = uiDocument.Document;
            var element = setWBSMain.SelectElement(commandData.Application);
            try
            {
                if (element == null)
                    return Result.Cancelled;

                var builtInCategory = SetWBSMain.GetBuiltInCategory(element.Category);

                if (!CategoriesSOLMEREN.IsCategorySOLMEREN(builtInCategory))
                {
                    MessageBox.Show("Невозможно назначить код вида работ категории " +
                        element.Category.Name, "SOLMEREN");
                    return Result.Cancelled;
                }

                // The match is on the localized category name. If WBSWallStacked returns false,
                // the stacked wall goes on through the general path below.
                if (element.Category.Name == "Составные стены")
                    if (SetWBSMain.WBSWallStacked(commandData, element))
                    {
                        uiDocument.Selection.SetElementIds(new List<ElementId> { element.Id });
                        return Result.Succeeded;
                    }

                // Elements of this category are cast to MultistoryStairs and replaced by the
                // element at StandardStairsId. The parameter check, the write and the final
                // selection all use that replacement.
                if ((long)builtInCategory == -2000980L)
                    element = document.GetElement((element as MultistoryStairs).StandardStairsId);

                // The shared parameter is bound in its own transaction before the value is
                // written. This happens only when the element lacks the parameter and its category
                // allows bound parameters.
                if (element.get_Parameter(new Guid("be5a2704-1510-40b2-a346-8e3ddb9dc2dc")) == null &&
                    element.Category.AllowsBoundParameters)
                {
                    var definition = setWBSMain.InsertPropertyWBS(element, commandData, out var newBinding);
                    if (definition == null)
                        return Result.Cancelled;
                    if (setWBSMain.InsertParametrWBSTransaction(definition, newBinding, document) !=
                        TransactionStatus.Committed)
                    {
                        MessageBox.Show("Невозможно назначить код вида работ категории " +
                            element.Category.Name, "SOLMEREN");
                        return Result.Cancelled;
                    }
                }

                var input = setWBSMain.GetWBSStringForInsert(element, commandData, out var output);
                if (input == null || output == null)
                    return Result.Cancelled;

                // "-1" means nothing is written, but the element is still selected and the command
                // reports success.
                if (input != "-1")
                    setWBSMain.setWBSTransaction(element, input, output);

                uiDocument.Selection.SetElementIds(new List<ElementId> { element.Id });
                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                MessageBox.Show("Невозможно назначить код вида работ категории " +
                    element.Category.Name, "SOLMEREN");
                return Result.Cancelled;
            }
            catch (Exception)
            {
                return Result.Cancelled;
            }
        }
    }
}
