using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Exceptions;

namespace SOLMEREN
{
    /// <summary>
    /// Stores one string field, "listRebar", on elements under a fixed schema GUID. Changing the
    /// GUID would make data stored earlier unreachable through this class.
    /// </summary>
    public class RebarStorage
    {
        private Guid schemaId = new Guid("B54287CD-BB06-47AC-88E0-717D5412F934"); // This id must be unique id
        public Schema GetSOLMEREN()
        {
            // Lookup returns the schema already registered in this session, so a new schema is
            // built only when it is missing.
            Schema schema = Schema.Lookup(schemaId);
            if (schema != null)
            {
                return schema;
            }
            else
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);

                // This field name must match every GetField("listRebar") call in this class.
                schemaBuilder.SetSchemaName("listRebar").AddSimpleField("listRebar", typeof(string));

                // Finish building the schema
                schema = schemaBuilder.Finish();

                return schema;
            }
        }
        public bool StoreRebars(Element elem, string dataToStore)
        {
            try
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
                using Transaction tx = new Transaction(elem.Document, "Добавление арматуры");
                // This is a full Transaction, so it cannot start while another transaction is
                // open. Any failure, including that one, is caught and gives false.
                tx.Start();
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                Schema schema = GetSOLMEREN();

                // Create an instance of the new ExtensibleStorage.Entity class
                Entity entity = new Entity(GetSOLMEREN());

                // Get the field from the schema we're using
                Field myShapingField = schema.GetField("listRebar");

                // Write it into the data storage
                entity.Set<string>(myShapingField, dataToStore);

                // Assign the filled entity to the element
                elem.SetEntity(entity);

                // Read back the stored value
                Entity retrievedEntity = elem.GetEntity(schema);
                retrievedEntity.Get<string>(schema.GetField("listRebar"));
                if (tx.Commit() == TransactionStatus.Committed)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Runs in a SubTransaction, so the caller must have a transaction open. Every element gets
        /// the same string, and all are committed together. There is no try here, so exceptions
        /// reach the caller, and an empty list fails at First().
        /// </summary>
        public bool StoreSOLMERENForList(IList<Element> elemList, string dataToStore)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
            SubTransaction tx = new SubTransaction(elemList.First().Document);
            tx.Start();
            foreach (var elem in elemList)
            {
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                Schema schema = GetSOLMEREN();

                // Create an instance of the new ExtensibleStorage.Entity class
                Entity entity = new Entity(GetSOLMEREN());
                

                // Get the field from the schema we're using
                Field myShapingField = schema.GetField("listRebar");

                // Write it into the data storage
                entity.Set<string>(myShapingField, dataToStore);

                // Assign the filled entity to the element

                elem.SetEntity(entity);

                // Read back the stored value
                Entity retrievedEntity = elem.GetEntity(schema);
                retrievedEntity.Get<string>(schema.GetField("listRebar"));
            }
            if (tx.Commit() == TransactionStatus.Committed)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Works like the element overload but takes ids, so each id must resolve to an element in
        /// doc.
        /// </summary>
        public bool StoreSOLMERENForList(Document doc, IList<ElementId> elemIdList, string dataToStore)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
            SubTransaction tx = new SubTransaction(doc);
            tx.Start();
            foreach (var elemId in elemIdList)
            {
                Element elem = doc.GetElement(elemId);
                    
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                Schema schema = GetSOLMEREN();

                // Create an instance of the new ExtensibleStorage.Entity class
                Entity entity = new Entity(GetSOLMEREN());


                // Get the field from the schema we're using
                Field myShapingField = schema.GetField("listRebar");

                // Write it into the data storage
                entity.Set<string>(myShapingField, dataToStore);

                // Assign the filled entity to the element

                elem.SetEntity(entity);

                // Read back the stored value
                Entity retrievedEntity = elem.GetEntity(schema);
                retrievedEntity.Get<string>(schema.GetField("listRebar"));
            }
            if (tx.Commit() == TransactionStatus.Committed)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string when the element has no entity of this schema or when reading
        /// fails.
        /// </summary>
        public string GetlistRebars(Element elem)
        {
            string result = string.Empty;
            try
            {
                Schema schema = null;
                Entity entity = null;
                schema = this.GetSOLMEREN();
 
                entity = elem.GetEntity(schema);
                // An element without this entity returns an invalid Entity rather than null, which
                // is why IsValid is checked.
                if (!entity.IsValid())
                {
                    return string.Empty;
                }
                result = entity.Get<string>(schema.GetField("listRebar"));
                
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
            return result;
        }
    }
}
