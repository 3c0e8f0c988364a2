/*
 * Keeps one text value, one hidden flag and one parameter string on each Revit element, each in
 * its own extensible-storage schema, and wraps a native library call that returns text. Each
 * storage class has a lookup-or-create getter for its schema, which every setter and getter calls
 * first, so the schema exists before any entity is built from it. Writers fill an entity and
 * attach it with SetEntity, which replaces any earlier entity of that schema on the element.
 * Writes go through a sub-transaction or need the caller's open transaction. Readers return a
 * default when nothing is stored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using Autodesk.Revit.DB;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace SOLMEREN
{
    class WBSConnector
    {

        /// <summary>
        /// Both string arguments are passed as wide strings, and the native side writes its result
        /// through OutputP as a pointer to a string.
        /// </summary>
        [DllImport("solmeren_kb_connector.dll", EntryPoint = "SOLMEREN_GET_WBS_BIM_PARAM", CharSet = CharSet.Unicode)]
        public static extern int SOLMEREN_GET_WBS_BIM_PARAM([MarshalAs(UnmanagedType.LPWStr)] string path, [MarshalAs(UnmanagedType.LPWStr)] string InputParam, int InputeType, [MarshalAs(UnmanagedType.SysUInt)] out System.IntPtr OutputP);
        /// <summary>
        /// Builds "number work name" from text of the form "N'…обоснование?X'…название?Y'", where ?
        /// is any one character: N is everything before the first apostrophe, X and Y run up to the
        /// next apostrophe after each keyword.
        /// </summary>
        public static string GetMaterialTextPosition(string val)
        {
            // If the text has no apostrophe, IndexOf gives -1 and Substring(0, -1) throws
            // ArgumentOutOfRangeException.
            int posF = val.IndexOf("'");
            string posN = val.Substring(0, posF);

            // The keyword search is done on a lower-cased copy, so any casing matches, but the
            // positions are then used on the original string.
            posF = val.ToLower().IndexOf("обоснование");
            int posL = val.IndexOf("'", posF);
            // The offset 12 skips the 11 letters of "обоснование" plus one separator: in
            // "обоснование=ABC'" the result is "ABC".
            string nameRabot = val.Substring(posF + 12, posL - posF - 12);

            posF = val.ToLower().IndexOf("название");
            posL = val.IndexOf("'", posF);
            // The offset 9 skips the 8 letters of "название" plus one separator, as above.
            string nameMaterialPosition = val.Substring(posF + 9, posL - posF - 9);

            return posN + " " + nameRabot + " " + nameMaterialPosition;

        }

        /// <summary>
        /// Returns the native error code unchanged, and val holds the text the native call wrote.
        /// </summary>
        public static int SOLMERENForm(Document doc, string solmerenAllString, out string val)
        {
            System.IntPtr st;
            // CodeBase is a file URI. GetDirectoryName turns it into "file:\C:\…", and
            // Substring(6) strips the six-character "file:\" prefix, so the native side gets the
            // add-in's folder with a trailing backslash.
            int errCode = SOLMEREN_GET_WBS_BIM_PARAM(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6) + "\\", solmerenAllString, 2, out st);
            // PtrToStringAuto reads the pointer as a null-terminated Unicode string on Windows.
            val = Marshal.PtrToStringAuto(st);
            
            return errCode;

        }
    }


    /// <summary>
    /// Stores one "WBS" string per element.
    /// </summary>
    class WBSForDataStorage
    {
        /// <summary>
        /// Stored data is found only by this id, so data written under one id can't be read under
        /// another.
        /// </summary>
        System.Guid schemaId = new System.Guid("B09117CD-BB06-47AC-88E0-717D5412F934");


        /// <summary>
        /// Schema.Lookup returns the schema if it is already registered in the session. Otherwise
        /// Finish builds and registers one with a single string field "WBS".
        /// </summary>
        public Schema GetWBS()
        {

            Schema schema = Schema.Lookup(schemaId);
            if (schema != null)
            {
                return schema;
            }


            SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
            schemaBuilder.SetSchemaName("WBS").AddSimpleField("WBS", typeof(string));
            return schemaBuilder.Finish();


        }



        public bool StoreWBS(Element elem, string dataToStore)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
            using SubTransaction transaction = new SubTransaction(elem.Document);
            // A sub-transaction can start only inside a transaction the caller has already opened
            // on the document.
            transaction.Start();


            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);

            Schema schema = GetWBS();

            Entity schemaEntity = new Entity(GetWBS());

            Field field = schema.GetField("WBS");

            schemaEntity.Set<string>(field, dataToStore);
            // Replaces any earlier WBS entity on the element.
            elem.SetEntity(schemaEntity);

            Entity readEntity = elem.GetEntity(schema);
            readEntity.Get<string>(schema.GetField("WBS"));
            // Returns true only when the commit reports Committed.
            if (transaction.Commit() == TransactionStatus.Committed)
            {
                return true;
            }
            return false;
        }   
        
        /// <summary>
        /// Writes the same entity as StoreWBS with no sub-transaction, so the caller must be inside
        /// an open transaction. The result is true when the value read back is non-null.
        /// </summary>
        public bool StoreSOLMERENWithoutTrans(Element elem, string dataToStore)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);



            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);

            Schema schema = GetWBS();

            Entity schemaEntity = new Entity(GetWBS());

            Field field = schema.GetField("WBS");

            schemaEntity.Set<string>(field, dataToStore);
            elem.SetEntity(schemaEntity);

            Entity readEntity = elem.GetEntity(schema);
            string readValue = readEntity.Get<string>(schema.GetField("WBS"));
            if (readValue != null)
            {
                return true;
            }
            return false;
        }



        /// <summary>
        /// Gives every element in the list the same value inside one sub-transaction, which is
        /// committed once. An empty list throws from First().
        /// </summary>
        public bool StoreWBSForList(IList<Element> elemList, string dataToStore)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
            using SubTransaction transaction = new SubTransaction(elemList.First().Document);
            transaction.Start();


            foreach (var elem in elemList)
            {
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);

                Schema schema = GetWBS();

                Entity schemaEntity = new Entity(GetWBS());

                Field field = schema.GetField("WBS");

                schemaEntity.Set<string>(field, dataToStore);
                elem.SetEntity(schemaEntity);

                Entity readEntity = elem.GetEntity(schema);
                readEntity.Get<string>(schema.GetField("WBS"));
            }
            if (transaction.Commit() == TransactionStatus.Committed)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as the element-list overload, but it looks up each id in doc.
        /// </summary>
        public bool StoreWBSForList(Document doc, IList<ElementId> elemIdList, string dataToStore)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
            using SubTransaction transaction = new SubTransaction(doc);
            transaction.Start();


            foreach (var elemId in elemIdList)
            {
                // GetElement returns null for an id with no element, and SetEntity on it then
                // throws.
                Element elem = doc.GetElement(elemId);
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);

                Schema schema = GetWBS();

                Entity schemaEntity = new Entity(GetWBS());

                Field field = schema.GetField("WBS");

                schemaEntity.Set<string>(field, dataToStore);
                elem.SetEntity(schemaEntity);

                Entity readEntity = elem.GetEntity(schema);
                readEntity.Get<string>(schema.GetField("WBS"));
            }
            if (transaction.Commit() == TransactionStatus.Committed)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns an empty string when the element has no WBS entity or when any step throws, so
        /// the caller can't tell these cases apart from an empty stored value.
        /// </summary>
        public string GetTextWBS(Element elem)
        {
            string result =  string.Empty;
            try
            {

                Schema schema = null;
                Entity schemaEntity = null;

                schema = GetWBS();
                schemaEntity = elem.GetEntity(schema);

                // GetEntity returns an entity that is not valid, instead of null, when none is
                // stored.
                if (!schemaEntity.IsValid())
                    return string.Empty;
                result = schemaEntity.Get<string>(schema.GetField("WBS"));

            }
            catch (System.Exception)
            {
                return string.Empty;
            }
            return result;
        }

    }


    //класс, для хранения и считывания
    // - true - значит, что объект скрыт в подсчетах  
    // - false - значит, что объект НЕ скрыт в подсчетах  
    class HiddenElementsWBS
    {
        /// <summary>
        /// Separate from the WBS schema id, so the two kinds of data never overwrite each other.
        /// </summary>
        System.Guid schemaId = new System.Guid("B88787CD-BB06-47AC-88E0-717D5412F956");

        /// <summary>
        /// Looks up the schema, or builds one with a single bool field "ElementsHidden", in the
        /// same way as GetWBS.
        /// </summary>
        public Schema GetSOLMEREN()
        {

            Schema schema = Schema.Lookup(schemaId);
            if (schema != null)
            {
                return schema;
            }


            SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
            schemaBuilder.SetSchemaName("ElementsHidden").AddSimpleField("ElementsHidden", typeof(bool));
            return schemaBuilder.Finish();


        }



        /// <summary>
        /// Uses no transaction of its own. Any exception, such as writing outside a transaction,
        /// makes it return false.
        /// </summary>
        public bool SetIsHide(Element elem, bool dataToStore)
        {
            try
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);


                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);

                Schema schema = GetSOLMEREN();

                Entity schemaEntity = new Entity(GetSOLMEREN());

                Field field = schema.GetField("ElementsHidden");

                schemaEntity.Set<bool>(field, dataToStore);
                elem.SetEntity(schemaEntity);

                Entity readEntity = elem.GetEntity(schema);
                readEntity.Get<bool>(schema.GetField("ElementsHidden"));

                return true;
            }
            catch (System.Exception)
            {

                return false;
            }
        }


        /// <summary>
        /// One entity is built once and attached to every element.
        /// </summary>
        public bool SetIsHide(Document doc, IList<ElementId> elems, bool dataToStore)
        {
            try
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
               

                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);

                Schema schema = GetSOLMEREN();

                Entity schemaEntity = new Entity(GetSOLMEREN());

                Field field = schema.GetField("ElementsHidden");

                schemaEntity.Set<bool>(field, dataToStore);
                // An exception partway through leaves the elements before it updated and returns
                // false.
                foreach (var elemId in elems)
                {
                    var elem = doc.GetElement(elemId);
                    elem.SetEntity(schemaEntity);

                    Entity readEntity = elem.GetEntity(schema);
                    readEntity.Get<bool>(schema.GetField("ElementsHidden"));

                }

                return true;
            }
            catch (System.Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Returns false when no flag is stored or reading throws, so an element that was never
        /// marked counts as not hidden.
        /// </summary>
        public bool GetIsHidden(Element elem)
        {
            bool result = false;
            try
            {

                Schema schema = null;
                Entity schemaEntity = null;

                schema = GetSOLMEREN();
                schemaEntity = elem.GetEntity(schema);

                if (!schemaEntity.IsValid())
                    return false;
                result = schemaEntity.Get<bool>(schema.GetField("ElementsHidden"));

            }
            catch (System.Exception)
            {
                return false;
            }
            return result;
        }
    }



    /// <summary>
    /// Holds one "parameters" string per element in its own schema.
    /// </summary>
    class StorageCollectedParameterWBS
    {
        System.Guid schemaId = new System.Guid("A27041CD-BB06-47AC-88E0-717D5412F956");

        /// <summary>
        /// Private, unlike the other classes' getters. It looks up or builds a schema whose single
        /// string field is "parameters".
        /// </summary>
        private Schema GetSOLMEREN()
        {

            Schema schema = Schema.Lookup(schemaId);
            if (schema != null)
            {
                return schema;
            }


            SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
            schemaBuilder.SetSchemaName("CollectParameters").AddSimpleField("parameters", typeof(string));
            return schemaBuilder.Finish();


        }



        /// <summary>
        /// Needs the caller's open transaction. It returns false if any step throws.
        /// </summary>
        public bool Set(Element elem, string dataToStore)
        {
            try
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);


                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);

                Schema schema = GetSOLMEREN();

                Entity schemaEntity = new Entity(GetSOLMEREN());

                Field field = schema.GetField("parameters");

                schemaEntity.Set<string>(field, dataToStore);
                elem.SetEntity(schemaEntity);

                Entity readEntity = elem.GetEntity(schema);
                readEntity.Get<string>(schema.GetField("parameters"));

                return true;
            }
            catch (System.Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Returns an empty string when nothing is stored or reading throws.
        /// </summary>
        public string Get(Element elem)
        {
            string result = string.Empty;
            try
            {

                Schema schema = null;
                Entity schemaEntity = null;

                schema = GetSOLMEREN();
                schemaEntity = elem.GetEntity(schema);

                if (!schemaEntity.IsValid())
                    return result;
                result = schemaEntity.Get<string>(schema.GetField("parameters"));

            }
            catch (System.Exception)
            {
                return result;
            }
            return result;
        }
    }


    /// <summary>
    /// A two-way choice, Yes or Cancel.
    /// </summary>
    public enum DialogRes
    {
        Yes, Cancel
    }
}
