using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Окно ввода кода для поиска элементов
    /// </summary>
    public class FindCodeForm : DialogForm
    {
        /// <summary>
        /// Public, so Execute can read the entered code after the dialog closes.
        /// </summary>
        public TextBox textBoxCode = new TextBox();

        public FindCodeForm(string caption)
        {
            Label label1 = new Label();
            label1.Text = caption;
            label1.Location = new System.Drawing.Point(10, 10);
            label1.Size = new System.Drawing.Size(270, 15);
            textBoxCode.Name = "textBoxCode";
            textBoxCode.Location = new System.Drawing.Point(10, 30);
            textBoxCode.Size = new System.Drawing.Size(270, 20);
            buttonOk.Top = buttonCancel.Top = 60;
            Name = "FindCodeForm";
            ClientSize = new System.Drawing.Size(290, 95);
            Controls.AddRange(new Control[] { label1, textBoxCode });
            ActiveControl = textBoxCode;
        }
    }

    /// <summary>
    /// Поиск: спрашивает код и выделяет элементы, которые его несут
    /// </summary>
    public abstract class FindExecute : IExternalCommand
    {
        protected abstract string Caption { get; }

        protected abstract IEnumerable<ElementId> Find(Document doc, string code);

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            string code;
            using (FindCodeForm form = new FindCodeForm(Caption))
            {
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return Result.Cancelled;
                }
                code = form.textBoxCode.Text.Trim();
            }

            // An empty code skips the search. The selection is then cleared and the not-found
            // message shown.
            List<ElementId> ids = new List<ElementId>();
            try
            {
                if (code != string.Empty)
                {
                    // ToList forces lazy queries to run inside the try, so their exceptions are
                    // also reported as Failed. A null result from Find counts as no match.
                    ids = (Find(uidoc.Document, code) ?? ids).ToList();
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Result.Failed;
            }

            // Replaces the current selection, and clears it when nothing is found.
            uidoc.Selection.SetElementIds(ids);
            if (ids.Count == 0)
            {
                TaskDialog.Show("АВС", "Элементы с кодом \"" + code + "\" не найдены");
            }
            return Result.Succeeded;
        }

        /// <summary> Элемент по числовому коду или null </summary>
        protected static Element GetElement(Document doc, string code)
        {
            // Non-numeric text and unknown Ids both give null.
            return long.TryParse(code, out long id) ? doc.GetElement(new ElementId(id)) : null;
        }
    }

    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class FindElementExecute : FindExecute
    {
        protected override string Caption => "Код элемента";

        protected override IEnumerable<ElementId> Find(Document doc, string code)
        {
            return GetElement(doc, code) is Element el ? new[] { el.Id } : null;
        }
    }

    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class FindTypeExecute : FindExecute
    {
        protected override string Caption => "Код типа (для арматуры можно код типа/код формы)";

        protected override IEnumerable<ElementId> Find(Document doc, string code)
        {
            // A slash marks a "type/shape" pair for rebar.
            if (code.Contains('/'))
            {
                return Class1.GetRebarListTypeShapeElementProject(doc, code);
            }
            return GetElement(doc, code) is Element type ? WriteTypesFile.SelectElementAsType(doc, type.Id) : null;
        }
    }

    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class FindShapeExecute : FindExecute
    {
        protected override string Caption => "Код формы арматуры";

        protected override IEnumerable<ElementId> Find(Document doc, string code)
        {
            ElementId shapeId = GetElement(doc, code)?.Id;
            // Scans every non-type element in the document and keeps those whose rebar shape Id
            // equals the entered element's Id.
            return shapeId == null ? null : new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElements()
                .Where(el => shapeId.Equals(Class1.GetShapeRebars(el))).Select(el => el.Id);
        }
    }

    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class FindHostExecute : FindExecute
    {
        protected override string Caption => "Код родительского элемента";

        protected override IEnumerable<ElementId> Find(Document doc, string code)
        {
            return GetElement(doc, code) is Element host ? Class1.GetRebarList(host) : null;
        }
    }

    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class FindIFCGuidExecute : FindExecute
    {
        protected override string Caption => "IFC GUID";

        protected override IEnumerable<ElementId> Find(Document doc, string code)
        {
            // Uses the built-in IFC GUID parameter, falling back to a parameter named "IfcGuid".
            // The match is exact and case-sensitive.
            return new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElements()
                .Where(el => (el.get_Parameter(BuiltInParameter.IFC_GUID) ?? el.LookupParameter("IfcGuid"))?.AsString() == code)
                .Select(el => el.Id);
        }
    }
}
