/*
 * Gathers the UI application, active UI document, application services object, database document
 * and current selection from the Revit command data, then reports success; any exception thrown
 * along the way becomes a failed result.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Windows.Forms;
using elemType = System.UInt16;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.Attributes;
using System.Windows;
using Element = Autodesk.Revit.DB.Element;

namespace SOLMEREN
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for this command, so any model
    /// change must go inside a transaction the command starts itself.
    /// </summary>
    [Regeneration(RegenerationOption.Manual), Transaction(TransactionMode.Manual)]
    class SetSOLMEREN
    {
        /// <summary>
        /// Имя группы параметров SOLMEREN
        /// </summary>
        private const string kSharedParamsGroupSOLMEREN = "SOLMEREN_Parameters";
        private const string kSharedParams = "FENRENO";

        /// <summary>
        /// Метод для команды Revit
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                UIApplication app = commandData.Application;
                UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Autodesk.Revit.ApplicationServices.Application application = commandData.Application.Application;
                Document doc = uidoc.Document;
                Selection sel = app.ActiveUIDocument.Selection;
                return Result.Succeeded;
            }
            catch (Exception)
            {
                // The exception is discarded and message is left unset, so Revit receives only the
                // Failed status.
                return Result.Failed;
            }
        }

    }
}
