/*
 * Reads the parameters of one Revit element and shows them, one per line, in the navigator form's
 * list box, inside Revit's external event handling. ExternalCollectParameter takes a handler and
 * its ExternalEvent and copies the element and command data onto the handler. MakeRequest then
 * raises the event, and Revit later calls the handler's Execute on its own thread. Execute
 * collects the text, fills navigatorForm.listBox1 and selects the element. The handler's
 * navigatorForm must be set before the event fires, because Execute reads it without a null check.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using System.Windows.Forms;
using SOLMEREN;

namespace SOLMEREN
{
    /// <summary>
    /// Pairs a handler with the ExternalEvent that runs it, so UI code can start a collection
    /// without holding a Revit API context.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    public class ExternalCollectParameter
    {
        public ExternalEventCollect m_Handler { get; set; }
        public ExternalEvent m_ExEvent { get; set; }
        public Element elem { get; set; }
        public ExternalCommandData cD { get; set; }
        public string inf { get; set; }
        public NavigatorForm navigatorForm { get; set; }

        /// <summary>
        /// ExternalCollectParameter
        /// </summary>
        /// <param name="obj">ElementExternalEventCollect</param>
        public ExternalCollectParameter(ElementExternalEventCollect obj)
        {
            // The element and command data are written onto the handler here, which is the only
            // place this code sets them before Execute reads them.
            m_Handler = obj.m_Handler;
            m_ExEvent = obj.m_ExEvent;
            m_Handler.elem = obj.elem;
            m_Handler.cD = obj.cD;
            this.elem = obj.elem;
            this.cD = obj.cD;
        }

        /// <summary>
        /// MakeRequest
        /// </summary>
        public void MakeRequest()
        {
            // The request is marked before Raise, so the handler can see it when Revit calls
            // Execute later.
            m_Handler.Request.Make();
            m_ExEvent.Raise();
        }
    }

    /// <summary>
    /// Handler that Revit calls through ExternalEvent.Raise; it keeps the last UIApplication,
    /// document and UI document it was given in fields.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    public class ExternalEventCollect : IExternalEventHandler
    {
        public ListBox listbox1;
        Autodesk.Revit.UI.UIApplication uiapp;
        Autodesk.Revit.DB.Document doc;
        Autodesk.Revit.UI.UIDocument uidoc;
        public ExternalCommandData cD { get; set; }
        public Element elem { get; set; }
        public string inf { get; private set; }
        public NavigatorForm navigatorForm { get; set; }
        public List<ElementId> listId { get; set; }
        private Request m_request = new Request();

        /// <summary>
        /// Main External
        /// </summary>
        /// <param name="uiapp">Revit</param>
        public void Execute(Autodesk.Revit.UI.UIApplication uiapp)
        {
            // Returns without doing anything when no document is open, so the element is never
            // read in that case.
            this.uiapp = uiapp;
            uidoc = this.uiapp.ActiveUIDocument;
            doc = uidoc?.Document;


            if (uidoc == null)
            {
                return;
            }

            // The collected text holds one parameter per line; empty pieces, including the one
            // after a trailing newline, are skipped below.
            string strRes = Collect(elem, cD);
            char[] arr = { '\n' };
            string[] arrString = strRes.Split(arr);

            navigatorForm.listBox1.DrawMode = DrawMode.OwnerDrawVariable;
            // Row height follows the font, e.g. a 9 pt font gives an ItemHeight of 16; sizes such
            // as 8.25 are rounded to an integer first.
            int valueFont = Convert.ToInt32(navigatorForm.listBox1.Font.SizeInPoints);
            navigatorForm.listBox1.ItemHeight = valueFont + 7;

            foreach (string s in arrString)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    // Every "***" in the collected text becomes "=" before the line is shown.
                    string news = s.Replace("***", "=");
                    navigatorForm.listBox1.Items.Add(news);
                }
            }
            // Selects the inspected element in the model so it is highlighted next to the listed
            // parameters.
            uiapp.ActiveUIDocument.Selection.SetElementIds(new List<ElementId>() { elem.Id });
        }

        /// <summary>
        /// GetName
        /// </summary>
        /// <returns>Внешнее событие</returns>
        public string GetName()
        {
            return "Внешнее событие";
        }

        public string Collect(Element elem, ExternalCommandData c)
        {
            // Uses the handler's cD property, not the parameter c, and removes every "&*" from the
            // result.
            return Class1.CollectParametersForSOLMEREN(cD, elem, false, "d", Class1.Action.set).Replace("&*", "");
        }

        /// <summary>
        /// Request
        /// </summary>
        public Request Request
        {
            get
            {
                return m_request;
            }
        }
    }
}
