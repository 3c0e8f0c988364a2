// Part of the Revit stand-in (stubs/RevitAPI), added for the host program (stubs/RevitHost): opening a model file.
namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        // Revit's Application.OpenDocumentFile: here the stand-in's JSON model file, the document owned by this application.
        public Autodesk.Revit.DB.Document OpenDocumentFile(string modelPath)
        {
            var doc = Autodesk.Revit.DB.Document.Load(modelPath);
            doc.Application = this;
            return doc;
        }
    }
}
