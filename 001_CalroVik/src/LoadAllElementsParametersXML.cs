using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Экспорт еLod: элементы активного вида по категориям, семействам и типам с их параметрами в XML
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class LoadAllElementsParametersXML : IExternalCommand
    {
        /// <summary>
        /// This is false for the еLod export. The _All subclass overrides it to true, and the value
        /// goes straight to CreateXML.
        /// </summary>
        protected virtual bool isAll => false;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "XML|*.xml";
            // The dialog result is not checked. A cancelled dialog leaves FileName empty, which
            // the next check turns into Cancelled.
            sfd.ShowDialog();
            string pathXml = sfd.FileName;
            if (string.IsNullOrWhiteSpace(pathXml))
            {
                return Result.Cancelled;
            }

            string count = new ELOD().CreateXML(commandData, pathXml, isAll).ToString();
            TaskDialog.Show("АВС", "Выгружено: " + count + " элемент" + Class1.GetStringEnd(count));
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Экспорт данных для Рекомпозитора без сметного свойства: параметры всех элементов и их АВС
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class LoadAllElementsParametersXML_All : LoadAllElementsParametersXML
    {
        /// <summary>
        /// This uses the same dialog and message as the base command; only CreateXML receives true.
        /// </summary>
        protected override bool isAll => true;
    }
}
