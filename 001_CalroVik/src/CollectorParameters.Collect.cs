namespace SOLMEREN {
    using System.Text;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    internal partial class CollectorParameters {
        // строки "Имя=значение" элемента для еLod (isExport - выгрузка, иначе назначение); они же в CollectedParameters
        public string CollectParametersForSOLMEREN(ExternalCommandData cData, Element elem, bool isMulty, string st_param, bool isExport) {
            string parameters = Class1.CollectParametersForSOLMEREN(cData, elem, isMulty, st_param, isExport ? Class1.Action.export : Class1.Action.set);
            CollectedParameters = new StringBuilder(parameters);
            return parameters;
        }
    }
}
