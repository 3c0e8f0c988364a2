/*
 * Hides, in the active view, the elements whose ids are listed in the estimate section of an XML
 * string kept in the document, and records which ids were hidden. SmetHide supplies an
 * extensible-storage schema with one string field, and SmetHideDataStorage reads and writes that
 * field on a DataStorage element. HideSmetElements works inside one manual transaction. It reads
 * the XML through AdnSettingsDataStorageHelper, turns each linked id into an element, adds
 * assembly members, hides the collected ids and passes them to DataLastElementsHide as one joined
 * string. A temporary file beside the add-in assembly is created first and removed in the finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Structure;



namespace SOLMEREN
{
    public static class SmetHide
    {
        
        /// <summary>
        /// Schema.Lookup finds the schema only by this exact GUID, so a different value would not
        /// find entities written under this one.
        /// </summary>
        private static readonly Guid schemaId = new Guid("B00707CD-BB06-47bC-88E0-705D0911F962");
        

        
        /// <summary>
        /// Returns the schema already registered in the Revit session under schemaId, or builds and
        /// registers it on first use with one string field named "smetElemen". Write and Read use
        /// that same field name, so the names must stay in step.
        /// </summary>
        public static Schema GetSchema()
        {
           

            Schema schema = Schema.Lookup(schemaId);
            if (schema != null)
            {
                return schema;
            }

            var schemaBuilder = new SchemaBuilder(schemaId);
            schemaBuilder.SetSchemaName("SmetShem")
                .AddSimpleField("smetElemen", typeof(string));

            return schemaBuilder.Finish();
        }
    }
    
/// <summary>
/// Keeps one string per document in a DataStorage element that carries an entity of the SmetHide
/// schema.
/// </summary>
internal class SmetHideDataStorage
{
    #region Поля и конструктор

    private readonly Document _document;

    public SmetHideDataStorage(Document document)
    {
        _document = document;
    }

    #endregion

    #region Методы

    /// <summary>
    /// Stores listId on the storage element found or created by GetDataStorage; a new entity of the
    /// same schema takes the place of the previous one, so only the latest string is kept. Creating
    /// a DataStorage changes the document, so an open transaction is needed.
    /// </summary>
    public void Write(string listId)
    {
        DataStorage dataStorage = GetDataStorage(true);

        Entity entity = new Entity(SmetHide.GetSchema());

        entity.Set("smetElemen", listId);

        dataStorage.SetEntity(entity);
    }

    /// <summary>
    /// Returns the stored string, or an empty string when no storage element or entity of the
    /// schema exists, so an unset value and a stored empty one look the same to callers.
    /// </summary>
    public string Read()
    {
        var dataStorage = GetDataStorage();

        if (dataStorage == null) 
        {
            return string.Empty;
        }

        var entity = dataStorage.GetEntity(SmetHide.GetSchema());

        if (entity == null) 
        {
            return string.Empty;
        }

        return entity.Get<string>("smetElemen");
    }

    //Если хранилище данных не найдено и его нужно создать, Revit автоматически запишет схему в хранилище данных
    private DataStorage GetDataStorage(bool createIfNotExists = false)
    {
        // Scans every DataStorage element and returns the first with a valid entity of the schema.
        // When none has one, it returns null, or, with createIfNotExists, a new empty DataStorage
        // that Write then fills.
        var allStorages = new FilteredElementCollector(_document)
                                .OfClass(typeof(DataStorage))
                                .OfType<DataStorage>()
                                .ToList();

        foreach (DataStorage storage in allStorages)
        {
            Entity entity = storage.GetEntity(SmetHide.GetSchema());
            if (entity != null && entity.IsValid()) 
            {
                return storage;
            }
        }

        if (!createIfNotExists) 
        {
            return null;
        }

        return DataStorage.Create(_document);
    }

        #endregion
    }


    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class HideSmetElements : IExternalCommand
    {
        /// <summary>
        /// Reads the stored XML, gathers ids to hide, hides them, records them and reports; returns
        /// Cancelled when nothing is hidden or an exception escapes.
        /// </summary>
        public Result Execute(
             Autodesk.Revit.UI.ExternalCommandData commandData,
             ref string message,
             Autodesk.Revit.DB.ElementSet elements)
        {
            
            UIDocument uidoc = commandData.Application.ActiveUIDocument;

            Document doc = uidoc.Document;

            string filePath = null;
           
                // CodeBase is a URI string, so the start of its directory is cut off to get a
                // file-system path; the file is created empty when missing.
                filePath = (System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6)) + "/tempSOLMEREN.rcfr";

                if (!File.Exists(filePath))
                {
                    File.Create(filePath).Close();
                }

            




            Autodesk.Revit.DB.View view = doc.ActiveView;


            StringBuilder sbSOLMEREN = new StringBuilder();





            Transaction t = new Transaction(doc, "Скрыть элементы");
            t.Start();
            try
            {
                //CREATING XML DOCUMENT


                XmlTextWriter writer = new XmlTextWriter(filePath, null);

                //CREATING ROOT ELEMENT Project and its wttributes

                writer.WriteStartDocument();
                writer.WriteStartElement("SOLMEREN_Recomposer_Document");
                writer.WriteEndElement();
                writer.Close();
                writer.Dispose();
                XmlDocument docXml = new XmlDocument();
                docXml.Load(filePath);


                //Adding attribute name

                XmlAttribute newAttribute1 = docXml.CreateAttribute("ProjectName");
                XmlAttribute newAttribute2 = docXml.CreateAttribute("version");
                newAttribute1.Value = "Autodesk Revit";
                newAttribute2.Value = "2.00.14";

                XmlNode newNode = docXml.CreateElement("SOLMEREN_Recomposer");
                docXml.DocumentElement.AppendChild(newNode);

                //Creating attributes for scopeElement

                newNode.Attributes.Append(newAttribute1);
                newNode.Attributes.Append(newAttribute2);

                XmlNode newNode1 = docXml.CreateElement("SourceInformation");
                docXml.DocumentElement.AppendChild(newNode1);

                List<ElementId> toHideId = new List<ElementId>();


                AdnSettingsDataStorageHelper dataStorage = new AdnSettingsDataStorageHelper(doc);

                // The XML is read as a root whose first "EstimateInformation" child holds "Item"
                // elements, each with a "Links" child whose children carry an element id in a
                // "Value" attribute. An empty string goes straight to the nothing-found message.
                string xml = dataStorage.Read();
                if (!string.IsNullOrEmpty(xml))
                {
                    XmlDocument docXml2 = new XmlDocument();
                    docXml2.LoadXml(xml);

                    IEnumerable<XmlNode> nodes = docXml2.DocumentElement.ChildNodes.Cast<XmlNode>().Where((x) => x.Name.Equals("EstimateInformation"));

                    HiddenElements hiddenElements = new HiddenElements();
                    if (nodes.Count() != 0)
                    {
                        // Only the first EstimateInformation node and, per Item, only the first
                        // Links node are read.
                        foreach (XmlNode node in nodes.First().Cast<XmlNode>().Where((x) => x.Name.Equals("Item")))
                        {
                            IEnumerable<XmlNode> nodesLinks = node.ChildNodes.Cast<XmlNode>().Where((x) => x.Name.Equals("Links"));

                            if (nodesLinks.Count() != 0)
                            {
                                foreach (XmlNode innerNode in nodesLinks.First().ChildNodes)
                                {

                                    // A failure on one link, such as a missing attribute, a
                                    // non-numeric id or a missing element, is swallowed so the
                                    // remaining links are still processed.
                                    try
                                {
                                    string id = innerNode.Attributes.GetNamedItem("Value").Value;
                                    bool isFormatYes = false;

                                    // Ids that are not digits only are cut at the first '+':
                                    // "1234+5" becomes "1234". Without a '+', Substring throws and
                                    // the catch skips the link.
                                    if (!Class1.Has_Only_Digital(id))
                                    {
                                        int ind = id.IndexOf("+");
                                        id = id.Substring(0, ind);
                                    }

                                    ElementId elId = new ElementId(Convert.ToInt32(id));
                                    Element el = doc.GetElement(elId);
                                    BuiltInCategory _builtInCategory = SetSOLMERENMain.GetBuiltInCategory(el.Category);



                                    if (el != null && isFormatYes)
                                    {

                                        if (CategoriesSOLMEREN.IsCategorySOLMEREN(_builtInCategory) && _builtInCategory != BuiltInCategory.OST_FabricReinforcement && _builtInCategory != BuiltInCategory.OST_Rebar && !sbSOLMEREN.ToString().Contains(id))
                                        {
                                            sbSOLMEREN.Append("\n" + id);
                                        }
                                    }

                                    // Only elements that can be hidden in the active view are
                                    // used; for an assembly instance each member id is queued as
                                    // well.
                                    if (el.CanBeHidden(view))
                                    {
                                        if (SetSOLMERENMain.IsAssembly(doc, el))
                                        {
                                            AssemblyInstance ase = el as AssemblyInstance;
                                            ICollection<ElementId> memberIds = ase.GetMemberIds();
                                            foreach (ElementId id2 in memberIds)
                                            {
                                                toHideId.Add(id2);
                                            }

                                        }


                                        // SetIsHide runs for every hideable element, but the id is
                                        // queued only when it reports success and the element is
                                        // not already hidden in the view.
                                        bool result = hiddenElements.SetIsHide(el, true);
                                        if (!el.IsHidden(view) && result)
                                        {
                                            toHideId.Add(elId);
                                        }
                                }
                                }

                                catch (Exception) { }



                            }
                            }
                        }
                    }
                }
                    


                // With nothing to hide, the unchanged transaction is still committed and the
                // command returns Cancelled.
                if (toHideId.Count() == 0)
                {
                    MessageBox.Show("Элементы, отнесенные к сметной структуре, не найдены.", "SOLMEREN");
                   

                    t.Commit();
                    return Autodesk.Revit.UI.Result.Cancelled;

                }





                // The queued ids are hidden, then joined with ", ", for example "101, 205", and
                // handed to DataLastElementsHide.
                view.HideElements(toHideId);
                var toHide = new DataLastElementsHide(doc);

                toHide.WriteListHide(string.Join(", ", toHideId));
                // When sbSOLMEREN holds ids, the user may save them, one per line, through
                // Class1.SaveTextToFile; a failed save only shows a message.
                if (!string.IsNullOrEmpty(sbSOLMEREN.ToString()))
                {

                    DialogResult dr = System.Windows.Forms.MessageBox.Show("Элементы, у которых возможно были отнесены к сметной структуре не все слои, тоже скрыты." +
                                    "\nСохранить в файл их Id?", "АВС", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr == DialogResult.Yes)
                    {
                        try
                        {
                            Class1.SaveTextToFile(sbSOLMEREN.ToString());
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Файл с невыгруженными элементами не записан", "SOLMEREN");
                        }
                       
                    }

                    if (dr == DialogResult.No)
                    {
                        sbSOLMEREN.Clear();
                    }
                }

                t.Commit();

            
            
                


            }

            catch (Exception)
            {

                // An exception still commits the changes made so far rather than rolling them
                // back, and the command reports Cancelled.
                t.Commit();
                return Autodesk.Revit.UI.Result.Cancelled;
            }
            finally
            {
                // The temporary file is removed on every exit path, including the early Cancelled
                // return.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }

       
    }






}
