// Stand-in for Autodesk Revit's API: extensible storage (schemas by GUID, entities kept on elements and saved with
// the model file) and DataStorage elements.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public, Vendor, Application }

    public partial class Schema
    {
        static readonly Dictionary<Guid, Schema> registry = new Dictionary<Guid, Schema>();
        internal readonly Dictionary<string, Field> Fields = new Dictionary<string, Field>();
        public Guid GUID { get; internal set; }
        public string SchemaName { get; internal set; }
        public bool IsValidObject => true;
        public static Schema Lookup(Guid guid) => registry.TryGetValue(guid, out var s) ? s : null;
        internal static Schema Register(Schema s) { registry[s.GUID] = s; return s; }
        public Field GetField(string name) => Fields.TryGetValue(name, out var f) ? f : null;
    }

    public partial class Field
    {
        public string FieldName { get; internal set; }
        public Type ValueType { get; internal set; }
        public Schema Schema { get; internal set; }
        public bool IsValidObject => true;
    }

    public partial class FieldBuilder
    {
        internal Field Field;
        /// <summary>
        /// The documentation text is ignored here; Revit keeps it with the field.
        /// </summary>
        public FieldBuilder SetDocumentation(string d) => this;
    }

    public partial class SchemaBuilder
    {
        readonly Schema schema;
        public SchemaBuilder(Guid guid) { schema = new Schema { GUID = guid }; }
        /// <summary>
        /// The access level is ignored here, so every caller can read the entities, while Revit
        /// enforces it against other add-ins.
        /// </summary>
        public SchemaBuilder SetReadAccessLevel(AccessLevel a) => this;
        public SchemaBuilder SetDocumentation(string d) => this;
        public SchemaBuilder SetSchemaName(string name) { schema.SchemaName = name; return this; }
        public FieldBuilder AddSimpleField(string name, Type type) => Add(name, type);
        FieldBuilder Add(string name, Type type)
        {
            var f = new Field { FieldName = name, ValueType = type, Schema = schema };
            schema.Fields[name] = f;
            return new FieldBuilder { Field = f };
        }
        public Schema Finish()
        {
            if (Schema.Lookup(schema.GUID) != null)
                throw new Exceptions.ArgumentException("A Schema with this GUID already exists in memory.");
            return Schema.Register(schema);
        }
    }

    public partial class Entity
    {
        readonly Dictionary<string, JToken> values = new Dictionary<string, JToken>();
        internal Guid SchemaGUID;
        public Entity() { }
        public Entity(Schema schema) { SchemaGUID = schema.GUID; }
        public Entity(Guid guid) { SchemaGUID = guid; }
        public Entity(Entity other) { SchemaGUID = other.SchemaGUID; foreach (var kv in other.values) values[kv.Key] = kv.Value.DeepClone(); }
        public Schema Schema => Schema.Lookup(SchemaGUID);
        public bool IsValid() => SchemaGUID != Guid.Empty;
        public bool IsValidObject => true;
        public T Get<T>(string field) => values.TryGetValue(field, out var v) && v.Type != JTokenType.Null ? Convert<T>(v) : default;
        public T Get<T>(Field field) => Get<T>(field.FieldName);
        /// <summary>
        /// The unit is ignored and the value comes back as stored, whereas Revit converts a double
        /// field from internal units to the given unit.
        /// </summary>
        public T Get<T>(string field, ForgeTypeId unit) => Get<T>(field);
        public T Get<T>(Field field, ForgeTypeId unit) => Get<T>(field.FieldName);
        public void Set<T>(string field, T value)
        {
            if (Schema != null && Schema.GetField(field) == null) throw new Exceptions.ArgumentException("There is no field named " + field + " in the schema.");
            // Unlike Revit, which throws when the value's type does not match the field's
            // ValueType, this stub stores any value.
            values[field] = value is ElementId id ? new JValue(id.Value) : value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }
        public void Set<T>(Field field, T value) => Set(field.FieldName, value);
        /// <summary>
        /// The unit is ignored on writing too.
        /// </summary>
        public void Set<T>(string field, T value, ForgeTypeId unit) => Set(field, value);
        public void Set<T>(Field field, T value, ForgeTypeId unit) => Set(field.FieldName, value);
        public void Clear(string field) => values.Remove(field);
        static T Convert<T>(JToken v) => typeof(T) == typeof(ElementId) ? (T)(object)new ElementId((long)v) : v.ToObject<T>();
        internal JObject ToJson() => new JObject { ["Schema"] = SchemaGUID.ToString(), ["Fields"] = new JObject(values.Select(kv => new JProperty(kv.Key, kv.Value))) };
        internal static Entity FromJson(JObject o)
        {
            var e = new Entity(Guid.Parse((string)o["Schema"]));
            foreach (var p in ((JObject)o["Fields"]).Properties()) e.values[p.Name] = p.Value;
            return e;
        }
    }

    public partial class DataStorage : Element
    {
        public static DataStorage Create(Document doc) => (DataStorage)doc.Add(new DataStorage());
    }
}
