/*
 * Defines a Revit external command that runs with manual transactions and regeneration. At present
 * its Execute only shows a message box and reports success. The document-closing handler marks the
 * navigator form as closed by the document, then closes it. Request holds two integers and copies
 * one into the other atomically.
 */
#region Namespaces

using System.Diagnostics;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using ElementId = Autodesk.Revit.DB.ElementId;
using VCRevitRibbonUtil;

#endregion

namespace SOLMEREN
{
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class NavigatorElements : IExternalCommand
    {
        #region Constants and shared fields/properties

        private static WindowHandle hwndRevit;
        Process process;
        public NavigatorForm navigatorForm;
        public delegate void FormCreated();
        public static event FormCreated FormOpen;
        private const string kSharedParamsGroupSOLMEREN = "SOLMEREN_Parameters";
        private const string kSharedParams = "FENRENO";

        #endregion

        #region Execution
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            MessageBox.Show("Функция находится в разработке");
            return Result.Succeeded;
        }

        private void Doc_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            // Set before Close so the form can tell this closing apart from one the user started.
            navigatorForm.formCloseFromDoc = true;
            navigatorForm.Close();
        }
        #endregion
    }

    #region Class Request
    /// <summary>
    /// This class exposes a thread-safe programming interface for the 
    /// external thread to interact with.
    /// </summary>
    public class Request
    {
        int m_request;
        int request;
        public void Make()
        {
            // Interlocked.Exchange stores request into m_request as one atomic step, so another
            // thread never sees a half-written value.
            System.Threading.Interlocked.Exchange(ref m_request, request);
        }
    }
    #endregion
}
