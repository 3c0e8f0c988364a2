using System.Windows.Forms;

namespace SOLMEREN
{
    /// <summary>
    /// Диалоговое окно SOLMEREN с кнопками "ОК" и "Отмена"
    /// </summary>
    public class DialogForm : Form
    {
        public Button buttonOk = new Button(), buttonCancel = new Button();

        public DialogForm()
        {
            buttonOk.Name = "buttonOk";
            buttonOk.Text = "ОК";
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.Location = new System.Drawing.Point(110, 40);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Text = "Отмена";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(200, 40);
            Controls.Add(buttonOk);
            Controls.Add(buttonCancel);
            // Enter presses buttonOk and Esc presses buttonCancel. Each button has its
            // DialogResult set, so ShowDialog closes and returns OK or Cancel without any click
            // handlers.
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            Name = "DialogForm";
            Text = "SOLMEREN";
            ClientSize = new System.Drawing.Size(290, 80);
        }
    }
}
