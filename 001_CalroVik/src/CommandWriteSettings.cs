using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Назначить раздел: выбранные элементы относятся к разделу сметной структуры, выбранному пользователем
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandWriteSettings : IExternalCommand
    {
        /// <summary>
        /// Links the selected elements to a chosen section. SET_LINK_BY_PARENT_ID returns the
        /// rebuilt structure XML as a string pointer, and that XML is then stored back in the
        /// document.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            ICollection<ElementId> ids = uidoc.Selection.GetElementIds();
            // This check comes before the structure is read, so an empty selection never opens the
            // dialog.
            if (ids.Count == 0)
            {
                MessageBox.Show("Выберите элементы, которые нужно отнести к разделу сметной структуры.", "АВС");
                return Result.Cancelled;
            }
            string xml = SmetStructureForm.ReadStructure(doc);
            if (xml == null)
            {
                return Result.Cancelled;
            }
            XmlDocument docXml = new XmlDocument();
            docXml.LoadXml(xml);
            using SmetStructureForm form = new SmetStructureForm(docXml, doc, "Назначить раздел");
            if (form.ShowDialog() != DialogResult.OK || form.Section == null)
            {
                return Result.Cancelled;
            }
            IntPtr outputXml;
            // Element ids are joined with ';' (for example "101;205"). The section is passed by
            // its ID attribute, which is null when the node has no such attribute.
            if (!PropSOLMEREN.SET_LINK_BY_PARENT_ID(string.Join(";", ids), form.Section.Attributes.GetNamedItem("ID")?.Value, xml, out outputXml))
            {
                MessageBox.Show("Не удалось отнести элементы к разделу сметной структуры.", "АВС");
                return Result.Failed;
            }
            // The document is written only after the link call succeeds, so a failed call leaves
            // the stored structure as it was.
            using (Transaction t = new Transaction(doc, "Изменение сметной структуры"))
            {
                t.Start();
                new AdnSettingsDataStorageHelper(doc).Write(Marshal.PtrToStringAuto(outputXml));
                t.Commit();
            }
            return Result.Succeeded;
        }
    }
}
