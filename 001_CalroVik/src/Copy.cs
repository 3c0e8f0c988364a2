using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace SOLMEREN
{
    /// <summary>
    /// Окно выбора элементов для дублирования свойства (как окно команды CopyProperty):
    /// элементы того же типа, по всей категории или по всему семейству, в виде или во всем проекте
    /// </summary>
    public class Copy : System.Windows.Forms.Form
    {
        /// <summary>
        /// Stays true unless the "Да" button runs SelectElements. Callers read the results from
        /// these public fields after the form closes.
        /// </summary>
        public bool endCopy = true;
        public List<ElementId> targetIds = new List<ElementId>();
        public bool withChecked;
        public bool withPaint;
        /// <summary>
        /// Stored as text and includes the source element, so it is always one more than the number
        /// of matches. For example, 4 matches give "5".
        /// </summary>
        public string AllElemCount = "0";

        public CheckBox checkBox1 = new CheckBox(), checkBox2 = new CheckBox(), checkBox3 = new CheckBox(), checkBox7 = new CheckBox();
        public Button button1 = new Button(), button2 = new Button();
        private readonly Element elem;

        public Copy(Element elem)
        {
            this.elem = elem;
            AddCheckBox(checkBox1, "checkBox1", "Включая скрытые элементы", 0);
            AddCheckBox(checkBox2, "checkBox2", "Дублировать по всей категории", 1);
            AddCheckBox(checkBox3, "checkBox3", "Дублировать по всему семейству", 2);
            AddCheckBox(checkBox7, "checkBox7", "Дублировать свойство АВС для краски", 3);
            List<ElementId> paintIds;
            checkBox7.Visible = SOLMEREN.Paint.IsPainted(elem, out paintIds) != 0;
            if (elem is Autodesk.Revit.DB.Architecture.Room)
            {
                checkBox3.Visible = false;
            }
            // For elements where MayBeMulty is true, and for stacked walls, only the same-type
            // match is offered. The category and family options are hidden.
            if (Class1.MayBeMulty(elem) || SetSOLMERENMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_StackedWalls)
            {
                checkBox2.Visible = false;
                checkBox3.Visible = false;
            }
            // These handlers make the category and family scopes exclusive: checking one clears
            // the other.
            checkBox2.CheckedChanged += (s, e) => { if (checkBox2.Checked) checkBox3.Checked = false; };
            checkBox3.CheckedChanged += (s, e) => { if (checkBox3.Checked) checkBox2.Checked = false; };

            button1.Name = "button1";
            button1.Text = "Да";
            button1.Location = new System.Drawing.Point(220, 130);
            button1.Click += (s, e) => { SelectElements(); Close(); };
            button2.Name = "button2";
            button2.Text = "Отмена";
            button2.Location = new System.Drawing.Point(320, 130);
            button2.Click += (s, e) => Close();
            Controls.Add(button1);
            Controls.Add(button2);
            Name = "Copy";
            Text = "SOLMEREN";
            TopMost = true;
            ClientSize = new System.Drawing.Size(420, 165);
        }

        private void AddCheckBox(CheckBox checkBox, string name, string text, int row)
        {
            checkBox.Name = name;
            checkBox.Text = text;
            checkBox.Size = new System.Drawing.Size(320, 25);
            // Rows start at y=10 and are 28 px apart. For example, row 3 sits at y=94.
            checkBox.Location = new System.Drawing.Point(10, 10 + row * 28);
            Controls.Add(checkBox);
        }

        // Отбор элементов для дублирования, как в CopyProperty
        private void SelectElements()
        {
            Document doc = elem.Document;
            // Without the hidden-elements option, only elements in the active view are collected.
            FilteredElementCollector collector = checkBox1.Checked ? new FilteredElementCollector(doc) : new FilteredElementCollector(doc, doc.ActiveView.Id);
            List<Element> elementsDuble = collector.WherePasses(new ElementCategoryFilter(elem.Category.Id)).WhereElementIsNotElementType()
                .Where(e => e.Id != elem.Id).ToList();
            // A hidden checkbox counts as unchecked, even if it was checked before it was hidden.
            bool byFamily = checkBox3.Visible && checkBox3.Checked;
            bool byCategory = checkBox2.Visible && checkBox2.Checked;
            withPaint = checkBox7.Visible && checkBox7.Checked;
            // Set when a scope wider than the type, or the paint option, was chosen.
            withChecked = byFamily || byCategory || withPaint;
            List<Element> listForCheck;
            if (byFamily)
            {
                string nameFam = Class1.Show_Name_Family_Full(elem);
                listForCheck = elementsDuble.Where(e => Class1.Show_Name_Family_Full(e) == nameFam).ToList();
            }
            else if (byCategory)
            {
                listForCheck = elementsDuble;
            }
            else
            {
                // Default scope: elements of the same type as the source.
                listForCheck = elementsDuble.Where(e => e.GetTypeId() == elem.GetTypeId()).ToList();
            }
            targetIds = listForCheck.Select(e => e.Id).ToList();
            AllElemCount = (listForCheck.Count + 1).ToString();
            endCopy = false;
        }
    }
}
