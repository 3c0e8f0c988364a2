// Revit API
using System.Diagnostics;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;

namespace SOLMEREN
{
    /// <summary>
    /// No transaction is opened because the command never changes the model.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ToYouTube : IExternalCommand
    {
        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            // If Process.Start fails, it throws here, so the return below is never reached.
            Process.Start("https://www.youtube.com/watch?v=gLzeIBq-rZM");

            // Success is reported as soon as the browser launch returns, without waiting for the
            // page to load.
            return Result.Succeeded;
        }
    }
}
