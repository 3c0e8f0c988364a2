/*
 * Keeps a single string value in extensible storage on walls under a schema with a fixed GUID. The
 * schema is looked up first and built only when missing, with one string field. Writing happens
 * inside its own transaction; reading yields an empty string when no valid entity exists or an
 * exception occurs. A static helper opens the stacked-wall form modally.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    public static class SOLMERENForStackedWall
    {
        public static void SetSOLMERENStackedWall(Wall stackedWall, ExternalCommandData commandData)
        {
            new SOLMERENStackedWallForm(stackedWall, commandData).ShowDialog();
        }
    }

    internal class SOLMERENStackedWall
    {
        private Guid schemaId = new Guid("B66287CD-BB06-47AC-88E0-717D5412F934");

        public Schema GetSOLMEREN()
        {
            // Reusing an existing schema avoids building a second one with the same GUID.
            var schema = Schema.Lookup(schemaId);
            if (schema != null) return schema;

            var builder = new SchemaBuilder(schemaId);
            builder.SetSchemaName("SOLMEREN")
                .AddSimpleField("SOLMEREN", typeof(string));
            return builder.Finish();
        }

        /// <summary>
        /// Opens and commits its own transaction, so it must not be called while another
        /// transaction is open on the document.
        /// </summary>
        public void StoreDataInWall(Wall wall, string dataToStore)
        {
            var builder = new SchemaBuilder(schemaId);

            var doc = wall.Document;
            var trans = new Transaction(doc, "Сохранение настроек");
            trans.Start();
            builder.SetReadAccessLevel(AccessLevel.Public);

            var schema = GetSOLMEREN();

            var entity = new Entity(GetSOLMEREN());

            var dataField = schema.GetField("SOLMEREN");

            entity.Set(dataField, dataToStore);

            wall.SetEntity(entity);

            trans.Commit();
        }


        public string GetTextSOLMEREN(Wall wall)
        {
            var dataFromStore = string.Empty;
            try
            {
                Schema schema = null;
                Entity entity = null;

                schema = GetSOLMEREN();
                entity = wall.GetEntity(schema);
                // Walls that never stored data return an invalid entity, which maps to an empty
                // string.
                if (!entity.IsValid())
                    return string.Empty;
                dataFromStore = entity.Get<string>(schema.GetField("SOLMEREN"));
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return dataFromStore;
        }
    }
}
