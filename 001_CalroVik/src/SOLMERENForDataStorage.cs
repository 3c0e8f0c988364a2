/*
 * Keeps one string per Revit element in extensible storage, under a fixed-GUID schema whose single
 * string field is named "SOLMEREN", and reads it back. GetSOLMEREN returns the registered schema
 * or builds it on first use, and every store and read method goes through it. The store methods
 * differ only in scope and in transaction handling: they work on one element or many, either
 * inside their own SubTransaction or relying on a transaction the caller already has open. A write
 * replaces any earlier entity of this schema on the element, so each element holds at most one
 * value.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SOLMEREN
{
     class SOLMERENForDataStorage
    {
        /// <summary>
        /// Once Finish has registered the schema, Lookup finds it, so the builder branch runs only
        /// while no schema with this GUID is present. The field name used here must match every
        /// GetField call below.
        /// </summary>
        public Schema GetSOLMEREN()
        {
            var schema = Schema.Lookup(schemaId);

            if (schema != null) { return schema; }
            else
            {
                var schemaBuilder = new SchemaBuilder(schemaId);
                schemaBuilder.SetSchemaName("SOLMEREN").AddSimpleField("SOLMEREN", typeof(string));
                return schemaBuilder.Finish();
            }
        }

        /// <summary>
        /// Stored entities are found by this GUID, so changing it leaves data written under the old
        /// value unreadable by this class.
        /// </summary>
        private Guid schemaId = new Guid("B77287CD-BB06-47AC-88E0-717D5412F934");

        /// <summary>
        /// Сохранение Абц в элемент 
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="dataToStore"></param>
        /// <returns></returns>
        public bool StoreSOLMEREN(Element elem, string dataToStore)
        {
            var schemaBuilder = new SchemaBuilder(schemaId);
            SubTransaction tr = new SubTransaction(elem.Document);
            tr.Start();

            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            var schema = GetSOLMEREN();
            Entity entity = new Entity(GetSOLMEREN());
            var field = schema.GetField("SOLMEREN");

            entity.Set<string>(field, dataToStore);
            elem.SetEntity(entity);

            var retreivedEntity = elem.GetEntity(schema);
            var returned = retreivedEntity.Get<string>(schema.GetField("SOLMEREN"));

            if (tr.Commit() == TransactionStatus.Committed)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Writes without a transaction of its own, so the caller must have one open. Success here
        /// means only that the value read back after SetEntity is non-null.
        /// </summary>
        public bool StoreSOLMERENWithoutTrans(Element elem, string dataToStore)
        {
            var schemaBuilder = new SchemaBuilder(schemaId);

            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            var schema = GetSOLMEREN();
            Entity entity = new Entity(GetSOLMEREN());
            var field = schema.GetField("SOLMEREN");

            entity.Set<string>(field, dataToStore);
            elem.SetEntity(entity);

            var retreivedEntity = elem.GetEntity(schema);
            var returned = retreivedEntity.Get<string>(schema.GetField("SOLMEREN"));

            if (returned != null)
            {
                return true;
            }
            else
            {
                return false;
            }

        }



        /// <summary>
        /// Сохранение Абц в элемент 
        /// </summary>
        /// <param name="elemList"></param>
        /// <param name="dataToStore"></param>
        /// <returns></returns>
        public bool StoreSOLMERENForList(IList<Element> elemList, string dataToStore)
        {
            var schemaBuilder = new SchemaBuilder(schemaId);

            SubTransaction tr = new SubTransaction(elemList.First().Document);
            tr.Start();

            foreach (var elem in elemList)
            {

            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            var schema = GetSOLMEREN();
            Entity entity = new Entity(GetSOLMEREN());
            var field = schema.GetField("SOLMEREN");

            entity.Set<string>(field, dataToStore);
            elem.SetEntity(entity);

            var retreivedEntity = elem.GetEntity(schema);
            var returned = retreivedEntity.Get<string>(schema.GetField("SOLMEREN"));

            }

            if (tr.Commit() == TransactionStatus.Committed)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Сохранение Абц в элемент 
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="elemIdList"></param>
        /// <param name="dataToStore"></param>
        /// <returns></returns>
        public bool StoreSOLMERENForList(Document doc, IList<ElementId> elemIdList, string dataToStore)
        {
            var schemaBuilder = new SchemaBuilder(schemaId);

            SubTransaction tr = new SubTransaction(doc);
            tr.Start();

            foreach (var elemId in elemIdList)
            {

                var elem = doc.GetElement(elemId);

                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                var schema = GetSOLMEREN();
                Entity entity = new Entity(GetSOLMEREN());
                var field = schema.GetField("SOLMEREN");

                entity.Set<string>(field, dataToStore);
                elem.SetEntity(entity);

                var retreivedEntity = elem.GetEntity(schema);
                var returned = retreivedEntity.Get<string>(schema.GetField("SOLMEREN"));

            }

            if (tr.Commit() == TransactionStatus.Committed)
            {
                return true;
            }
            else
            {
                return false;
            }

        }


        /// <summary>
        /// Получение Абц из элемента
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public string GetTextSOLMEREN(Element elem)
        {
            string s = string.Empty;

            try
            {
                Schema schema = null;
                Entity entity = null;

                schema = GetSOLMEREN();

                entity = elem.GetEntity(schema);
                // GetEntity gives an invalid entity rather than null when nothing is stored, so
                // validity is checked before the field is read.
                if (!entity.IsValid())
                {
                    return string.Empty;
                }

                s = entity.Get<string>(schema.GetField("SOLMEREN"));

            }
            catch (Exception)
            {
                return string.Empty;
            }

            return s;
        }

    }
}
