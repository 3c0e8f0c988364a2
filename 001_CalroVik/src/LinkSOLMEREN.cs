// Revit API
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

namespace SOLMEREN
{
    /// <summary>
    /// Manual transaction mode leaves transactions to the command, and this command opens none.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class LinkSOLMEREN : IExternalCommand
    {
        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            Help.SOLMEREN_BIM_HELP_OPEN_WEB();

            // Succeeded is returned whatever the help call does, unless it throws.
            return Result.Succeeded;
        }
    }
}
