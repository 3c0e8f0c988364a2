/*
 * Keeps two more per-element values in Revit extensible storage, each under its own fixed-GUID
 * schema: a boolean "ElementsHidden" flag in HiddenElements and a "parameters" string in
 * StorageCollectedParameter. Each class builds its schema on first use through its own GetSOLMEREN
 * and reads or writes a single field through it. None of these methods opens a transaction, so
 * writes need one the caller has already opened. Every method turns any exception into a default
 * result instead of passing it on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace SOLMEREN
{
    class HiddenElements
    {
        /// <summary>
        /// This getter is public, unlike the private one in StorageCollectedParameter. The field
        /// type is bool, so reads and writes must use Get&lt;bool&gt; and Set&lt;bool&gt;.
        /// </summary>
        public Schema GetSOLMEREN()
        {
            var schema = Schema.Lookup(schemaId);

            if (schema != null) { return schema; }
            else
            {
                var schemaBuilder = new SchemaBuilder(schemaId);
                schemaBuilder.SetSchemaName("ElementsHidden").AddSimpleField("ElementsHidden", typeof(bool));
                return schemaBuilder.Finish();
            }
        }

        /// <summary>
        /// This GUID differs from the other schema GUIDs, so the hidden flag is stored beside the
        /// other values on an element, not over them.
        /// </summary>
        private Guid schemaId = new Guid("B88787CD-BB06-47AC-88E0-717D5412F956");

        /// <summary>
        /// Returns false if the write throws, for instance when no transaction is open. True means
        /// only that no exception occurred.
        /// </summary>
        public bool SetIsHide(Element elem, bool dataToStore)
        {
            try
            {
                var schemaBuilder = new SchemaBuilder(schemaId);

                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                var schema = GetSOLMEREN();
                Entity entity = new Entity(GetSOLMEREN());
                var field = schema.GetField("ElementsHidden");

                entity.Set<bool>(field, dataToStore);
                elem.SetEntity(entity);

                var retreivedEntity = elem.GetEntity(schema);
                var returned = retreivedEntity.Get<bool>(schema.GetField("ElementsHidden"));
                return true;
            }
            catch (Exception)
            {

                return false;
            }

        }

        /// <summary>
        /// Builds one entity and sets it on each element in turn. If an element fails, the earlier
        /// elements keep the new flag and the method returns false.
        /// </summary>
        public bool SetIsHide(Document doc, IList<ElementId> elems, bool dataToStore)
        {
            try
            {
                var schemaBuilder = new SchemaBuilder(schemaId);

                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                var schema = GetSOLMEREN();
                Entity entity = new Entity(GetSOLMEREN());
                var field = schema.GetField("ElementsHidden");

                entity.Set<bool>(field, dataToStore);
                foreach (var elemId in elems)
                {
                    var elem = doc.GetElement(elemId);
                    elem.SetEntity(entity);

                    var retreivedEntity = elem.GetEntity(schema);
                    var returned = retreivedEntity.Get<bool>(schema.GetField("ElementsHidden"));
                }

                return true;
            }
            catch (Exception)
            {

                return false;
            }

        }

        /// <summary>
        /// An element with no stored entity, or a read that throws, counts as not hidden.
        /// </summary>
        public bool GetIsHidden(Element elem)
        {
            bool s = false;

            try
            {
                Schema schema = null;
                Entity entity = null;

                schema = GetSOLMEREN();

                entity = elem.GetEntity(schema);
                if (!entity.IsValid())
                {
                    return false;
                }

                s = entity.Get<bool>(schema.GetField("ElementsHidden"));

            }
            catch (Exception)
            {
                return false;
            }

            return s;
        }
    }

    class StorageCollectedParameter
    {
        /// <summary>
        /// Private, so the schema is reached only through this class's Set and Get.
        /// </summary>
        private Schema GetSOLMEREN()
        {
            var schema = Schema.Lookup(schemaId);

            if (schema != null) { return schema; }
            else
            {
                var schemaBuilder = new SchemaBuilder(schemaId);
                schemaBuilder.SetSchemaName("CollectParameters").AddSimpleField("parameters", typeof(string));
                return schemaBuilder.Finish();
            }
        }

        private Guid schemaId = new Guid("A27041CD-BB06-47AC-88E0-717D5412F956");

        /// <summary>
        /// Stores the whole string as given. False reports that an exception was thrown; true
        /// reports only that none was.
        /// </summary>
        public bool Set(Element elem, string dataToStore)
        {
            try
            {
                var schemaBuilder = new SchemaBuilder(schemaId);

                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                var schema = GetSOLMEREN();
                Entity entity = new Entity(GetSOLMEREN());
                var field = schema.GetField("parameters");

                entity.Set<string>(field, dataToStore);
                elem.SetEntity(entity);

                var retreivedEntity = elem.GetEntity(schema);
                var returned = retreivedEntity.Get<string>(schema.GetField("parameters"));
                return true;
            }
            catch (Exception)
            {

                return false;
            }

        }

        /// <summary>
        /// Returns an empty string both when no entity is stored and when the read throws.
        /// </summary>
        public string Get(Element elem)
        {
            string s = string.Empty;

            try
            {
                Schema schema = null;
                Entity entity = null;

                schema = GetSOLMEREN();

                entity = elem.GetEntity(schema);
                if (!entity.IsValid())
                {
                    return s;
                }

                s = entity.Get<string>(schema.GetField("parameters"));

            }
            catch (Exception)
            {
                return s;
            }

            return s;
        }

    }
}
