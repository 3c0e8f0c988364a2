/*
 * Shows a DialogForm modally and disposes of it once the user closes it; nothing is returned.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;

namespace SOLMEREN
{
    public class ShowDialog
    {
        /// <summary>
        /// Вызов диалогового окна
        /// </summary>
        public static void Show()
        {
            using (DialogForm df = new DialogForm())
            {
                df.ShowDialog();
            }
        }
    }
}
