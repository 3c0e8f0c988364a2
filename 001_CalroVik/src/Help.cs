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
    /// Manual transaction mode means Revit opens no transaction, and none is needed because the
    /// document is never edited.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Help : IExternalCommand
    {
        /// <summary>
        /// Native entry point with Unicode string marshalling; its library is loaded only when the
        /// method is first called.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("solmeren_kb_connector.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern void SOLMEREN_BIM_HELP_OPEN_WEB();

        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            // Process.Start passes the address to the shell, which opens it in the default
            // browser.
            System.Diagnostics.Process.Start("http://help.docs-portal.example/bim-manual/");

            return Result.Succeeded;
        }
    }
}
