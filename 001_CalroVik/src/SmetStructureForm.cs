/*
 * Shows the estimate structure XML as a two-level tree. Each Item under the root's children
 * becomes a section node. Each Links/Item under that section becomes a child node, labelled with
 * its Value and, when the value's leading number is an element id in the document, with the
 * element's category and name. Selecting any node makes its section current, and Section and
 * SectionElements read that choice once the dialog closes. ReadStructure is the static entry point
 * that fetches the structure text from the document's DataStorage.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.DB;

namespace SOLMEREN
{
    /// <summary>
    /// Окно сметной структуры: разделы (EstimateInformation/Item) и отнесенные к ним элементы (Links/Item)
    /// </summary>
    internal class SmetStructureForm : System.Windows.Forms.Form
    {
        TreeView treeView1 = new TreeView();
        Button buttonOK = new Button(), buttonCancel = new Button();
        TreeNode sectionNode;

        public SmetStructureForm(XmlDocument docXml, Document doc, string title)
        {
            foreach (XmlNode item in docXml.DocumentElement.SelectNodes("*/Item"))
            {
                // Name takes precedence over ID; with neither attribute the node text is empty.
                XmlNode name = item.Attributes.GetNamedItem("Name") ?? item.Attributes.GetNamedItem("ID");
                TreeNode node = treeView1.Nodes.Add(name == null ? string.Empty : name.Value);
                node.Tag = item;
                foreach (XmlNode link in item.SelectNodes("Links/Item"))
                {
                    string value = link.Attributes.GetNamedItem("Value").Value;
                    int id;
                    // Only the part before the first '+' is taken as an id, so "1030+2" looks up
                    // element 1030. A non-numeric value leaves el null, and the node then shows
                    // the raw value with a null Tag.
                    Element el = int.TryParse(value.Split('+')[0], out id) ? doc.GetElement(new ElementId(id)) : null;
                    node.Nodes.Add(el == null ? value : value + " " + el.Category?.Name + ": " + el.Name).Tag = el?.Id;
                }
            }
            treeView1.Name = "treeView1";
            treeView1.Dock = DockStyle.Fill;
            treeView1.HideSelection = false;
            // A click on a link node selects its parent section, so only two tree levels are
            // handled.
            treeView1.AfterSelect += (s, e) => sectionNode = e.Node.Parent ?? e.Node;
            buttonOK.Name = "buttonOK";
            buttonOK.Text = "OK";
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Dock = DockStyle.Right;
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Text = "Отмена";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Dock = DockStyle.Right;
            System.Windows.Forms.Panel panel1 = new System.Windows.Forms.Panel();
            panel1.Name = "panel1";
            panel1.Height = 30;
            panel1.Dock = DockStyle.Bottom;
            panel1.Controls.Add(buttonOK);
            panel1.Controls.Add(buttonCancel);
            Controls.Add(treeView1);
            Controls.Add(panel1);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(450, 500);
            Name = "SmetStructureForm";
            Text = title;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
        }

        /// <summary> Выбранный раздел (для выбранного элемента - его раздел) </summary>
        public XmlNode Section => sectionNode?.Tag as XmlNode;

        /// <summary> Элементы модели, отнесенные к выбранному разделу </summary>
        public List<ElementId> SectionElements => sectionNode == null ? new List<ElementId>()
            : sectionNode.Nodes.Cast<TreeNode>().Select(n => n.Tag).OfType<ElementId>().ToList();

        /// <summary> Сметная структура документа; null, если ее нет (с сообщением) </summary>
        public static string ReadStructure(Document doc)
        {
            // Read gives an empty string when no DataStorage carries this schema, so null and
            // empty both mean there is no structure.
            string xml = new AdnSettingsDataStorageHelper(doc).Read();
            if (string.IsNullOrEmpty(xml))
            {
                MessageBox.Show("В документе нет сметной структуры.", "АВС");
                return null;
            }
            return xml;
        }
    }
}
