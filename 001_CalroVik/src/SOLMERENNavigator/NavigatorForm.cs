/*
 * Windows Forms window that lists element ids with their assigned АВС values and their cost text.
 * While it is loaded, it subscribes InsertFromCopy and InsertCost to static events of several
 * command classes. On close it unsubscribes the same handlers, so a closed form no longer receives
 * entries from those events. The static formCreate flag records whether a form is currently
 * listening.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace SOLMEREN
{
    /// <summary>
    /// Немодальное окно "Структура проекта": пока оно открыто (formCreate), получает от команд
    /// назначенные значения АВС и стоимость элементов и показывает их в списке.
    /// </summary>
    public class NavigatorForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// This flag is shared by all instances: it becomes true on Load and false on close. With
        /// two forms open, closing one sets it to false while the other is still subscribed.
        /// </summary>
        public static bool formCreate;
        public bool formCloseFromDoc;
        public ListBox listBox1 = new ListBox();

        public NavigatorForm()
        {
            listBox1.Name = "listBox1";
            listBox1.Dock = DockStyle.Fill;
            Controls.Add(listBox1);
            Name = "NavigatorForm";
            Text = "Структура проекта";
            ClientSize = new System.Drawing.Size(400, 500);
            // Subscribing on Load rather than in the constructor means a form that is built but
            // never shown stays detached from the events.
            Load += (s, e) => Listen(true);
            FormClosed += (s, e) => Listen(false);
        }

        private void Listen(bool on)
        {
            formCreate = on;
            if (on)
            {
                PropSOLMEREN.SetToStructure += InsertFromCopy;
                PropSOLMEREN.onCount += InsertCost;
                SetSOLMERENMain.SetToStructure += InsertFromCopy;
                // CopyProperty.onCount is bound to InsertFromCopy, not InsertCost, so its delegate
                // must carry the list, value and document arguments.
                CopyProperty.onCount += InsertFromCopy;
                CopyProperty.onCountCost += InsertCost;
                SetById.SetToStructure += InsertFromCopy;
                SetById.onCountCost += InsertCost;
                SetSOLMERENFromFile.SetToStructure += InsertFromCopy;
                SetSOLMERENFromFile.onCountCost += InsertCost;
                CostExecute.onCount += InsertCost;
                Cost.onCount += InsertCost;
            }
            else
            {
                PropSOLMEREN.SetToStructure -= InsertFromCopy;
                PropSOLMEREN.onCount -= InsertCost;
                SetSOLMERENMain.SetToStructure -= InsertFromCopy;
                CopyProperty.onCount -= InsertFromCopy;
                CopyProperty.onCountCost -= InsertCost;
                SetById.SetToStructure -= InsertFromCopy;
                SetById.onCountCost -= InsertCost;
                SetSOLMERENFromFile.SetToStructure -= InsertFromCopy;
                SetSOLMERENFromFile.onCountCost -= InsertCost;
                CostExecute.onCount -= InsertCost;
                Cost.onCount -= InsertCost;
            }
        }

        /// <summary>
        /// Элементы, которым назначено значение АВС
        /// </summary>
        public void InsertFromCopy(List<ElementId> list, string valueSOLMEREN, Document doc)
        {
            foreach (ElementId id in list)
            {
                listBox1.Items.Add(id + " = " + valueSOLMEREN);
            }
        }

        /// <summary>
        /// Стоимость элементов
        /// </summary>
        public void InsertCost(List<ElementId> list, Document doc)
        {
            foreach (ElementId id in list)
            {
                // The cost is read from the element at the moment the event arrives, through
                // Class1.GetStringCost.
                listBox1.Items.Add(id + ": стоимость " + Class1.GetStringCost(doc.GetElement(id)));
            }
        }
    }
}
