/*
 * Dialog listing the member walls of a stacked wall, in the order GetStackedWallMemberIds returns
 * them. When "Назначить" is clicked, the selected member gets an АВС string from
 * SetSOLMERENMain.GetSOLMERENStringForInsert, and that string is stored in the member wall through
 * SOLMERENStackedWall. The close button is bound as CancelButton.
 */
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Назначение параметра АВС по отдельности каждой стене, входящей в составную стену
    /// </summary>
    public class SOLMERENStackedWallForm : System.Windows.Forms.Form
    {
        public ListBox listBox1 = new ListBox();
        public Button button1 = new Button(), button2 = new Button();
        private readonly Wall stackedWall;
        private readonly ExternalCommandData commandData;

        public SOLMERENStackedWallForm(Wall stackedWall, ExternalCommandData commandData)
        {
            this.stackedWall = stackedWall;
            this.commandData = commandData;
            // List items follow the order of the member ids. SetSOLMERENMember maps the selected
            // index back by calling GetStackedWallMemberIds again, so both calls must return the
            // same order.
            foreach (ElementId id in stackedWall.GetStackedWallMemberIds())
            {
                Element member = stackedWall.Document.GetElement(id);
                listBox1.Items.Add(id + " " + Class1.Show_Name_Family_Full(member) + " " + member.Name);
            }
            listBox1.Name = "listBox1";
            listBox1.Location = new System.Drawing.Point(10, 10);
            listBox1.Size = new System.Drawing.Size(380, 200);
            button1.Name = "button1";
            button1.Text = "Назначить";
            button1.Location = new System.Drawing.Point(220, 220);
            button1.Click += (s, e) => SetSOLMERENMember();
            button2.Name = "button2";
            button2.Text = "Закрыть";
            // DialogResult.Cancel closes the form when it is shown modally; CancelButton also maps
            // the Esc key to this button.
            button2.DialogResult = DialogResult.Cancel;
            button2.Location = new System.Drawing.Point(310, 220);
            Controls.Add(listBox1);
            Controls.Add(button1);
            Controls.Add(button2);
            CancelButton = button2;
            Name = "SOLMERENStackedWallForm";
            Text = "АВС для составной стены";
            ClientSize = new System.Drawing.Size(400, 255);
        }

        // Значение АВС для выбранной в списке стены: из окна АВС, хранится в стене (SOLMERENStackedWall)
        private void SetSOLMERENMember()
        {
            if (listBox1.SelectedIndex < 0)
            {
                MessageBox.Show("Выберите стену из списка", "SOLMEREN");
                return;
            }
            // SelectedIndex of -1 is rejected above, so the index here is always valid for the
            // member list.
            Wall member = stackedWall.Document.GetElement(stackedWall.GetStackedWallMemberIds()[listBox1.SelectedIndex]) as Wall;
            string valStorage;
            bool isSetRebar;
            string s = new SetSOLMERENMain().GetSOLMERENStringForInsert(member, commandData, out valStorage, out isSetRebar);
            // Both null and "-1" mean that no value was produced; "-1" is the result documented
            // for a category that cannot be processed.
            if (s == null || s == "-1")
            {
                MessageBox.Show("Значение АВС не установлено", "SOLMEREN");
                return;
            }
            new SOLMERENStackedWall().StoreDataInWall(member, s);
        }
    }
}
