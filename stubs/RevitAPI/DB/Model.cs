// Stand-in for Autodesk Revit's API (RevitAPI.dll): the model part. Revit itself can't be had, so this keeps a
// model in memory (elements, parameters, storage), loaded from and saved to a JSON model file (see README).
// Only the members the add-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public partial class ElementId : IComparable<ElementId>, IEquatable<ElementId>
    {
        public ElementId(int id) { Value = id; }
        public ElementId(long id) { Value = id; }
        public ElementId(BuiltInCategory c) { Value = (int)c; }
        public ElementId(BuiltInParameter p) { Value = (int)p; }
        public long Value { get; }
        public int IntegerValue => (int)Value;
        public static ElementId InvalidElementId => new ElementId(-1);
        public int CompareTo(ElementId other) => Value.CompareTo(other?.Value ?? long.MinValue);
        public bool Equals(ElementId other) => other is object && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public partial class Element : IDisposable
    {
        internal JObject Data = new JObject();
        internal readonly List<Parameter> Params = new List<Parameter>();
        internal readonly Dictionary<Guid, Entity> Entities = new Dictionary<Guid, Entity>();
        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; }
        public virtual string Name { get => (string)Data["Name"] ?? ""; set => Data["Name"] = value; }
        public string UniqueId => (string)Data["UniqueId"] ?? "6f3b2e1a-0000-4000-8000-" + Id.Value.ToString("x12");
        public Category Category => Data["Category"] == null ? null : Category.Of(Document, (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), (string)Data["Category"]));
        public ElementId LevelId => Ref("LevelId");
        public ElementId GroupId => Ref("GroupId");
        public ElementId AssemblyInstanceId => Ref("AssemblyId");
        public bool IsValidObject => Document?.Elements.ContainsKey(Id.Value) == true;
        public Location Location => Data["Location"] is JArray a ? new LocationCurve(Line.CreateBound(new XYZ((double)a[0], (double)a[1], (double)a[2]) / 304.8, new XYZ((double)a[3], (double)a[4], (double)a[5]) / 304.8)) : null;
        internal ElementId Ref(string key) => Data[key] == null ? ElementId.InvalidElementId : new ElementId((long)Data[key]);
        internal IEnumerable<ElementId> Refs(string key) => (Data[key] as JArray)?.Select(v => new ElementId((long)v)) ?? Enumerable.Empty<ElementId>();
        public ElementId GetTypeId() => Ref("TypeId");
        public ParameterSet Parameters { get { var s = new ParameterSet(); foreach (var p in Params) s.Insert(p); return s; } }
        public Parameter LookupParameter(string name) => Params.FirstOrDefault(p => p.Definition.Name == name);
        public Parameter get_Parameter(BuiltInParameter bip) => Params.FirstOrDefault(p => p.BuiltIn == bip) ?? BuiltInValue(bip);
        public Parameter get_Parameter(Guid guid) => Params.FirstOrDefault(p => p.Guid == guid);
        public Parameter get_Parameter(Definition d) => Params.FirstOrDefault(p => p.Definition.Name == d.Name);
        // parameters Revit derives from the element itself
        Parameter BuiltInValue(BuiltInParameter bip)
        {
            switch (bip)
            {
                case BuiltInParameter.ID_PARAM: return Parameter.Derived(this, bip, "Id", StorageType.ElementId, Id);
                case BuiltInParameter.IFC_GUID: return Parameter.Derived(this, bip, "IfcGUID", StorageType.String, UniqueId);
                case BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM: return Parameter.Derived(this, bip, "Семейство и типоразмер", StorageType.ElementId, GetTypeId());
                case BuiltInParameter.HOST_ID_PARAM: return Data["HostId"] == null ? null : Parameter.Derived(this, bip, "Основа", StorageType.ElementId, Ref("HostId"));
                case BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM: return Parameter.Derived(this, bip, "Семейство", StorageType.String, (string)Data["FamilyName"] ?? Name);
                default: return null;
            }
        }
        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) =>
            Refs(returnPaintMaterials ? "PaintMaterialIds" : "MaterialIds").Concat(returnPaintMaterials ? Enumerable.Empty<ElementId>() : Layers().Select(l => l.MaterialId)).Distinct().ToList();
        public double GetMaterialVolume(ElementId materialId) =>
            (double?)(Data["MaterialVolumes"] as JObject)?[materialId.ToString()] / UnitUtils.CubicFoot ?? 0;
        public double GetMaterialArea(ElementId materialId, bool usePaintMaterial) =>
            (double?)(Data[usePaintMaterial ? "PaintAreas" : "MaterialAreas"] as JObject)?[materialId.ToString()] / UnitUtils.SquareFoot ?? 0;
        /// <summary>
        /// The view is ignored and the model box is always returned, whereas Revit gives a
        /// view-specific box when a view is passed.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => Data["Box"] is JArray a
            ? new BoundingBoxXYZ { Min = new XYZ((double)a[0], (double)a[1], (double)a[2]) / 304.8, Max = new XYZ((double)a[3], (double)a[4], (double)a[5]) / 304.8 }
            : null;
        /// <summary>
        /// The options are ignored, and the result is at most a single box solid built from the
        /// element's bounding box, whereas Revit returns the element's real geometry as the options
        /// select it.
        /// </summary>
        public GeometryElement get_Geometry(Options options) => get_BoundingBox(null) is BoundingBoxXYZ b ? new GeometryElement(Solid.Box(b)) : new GeometryElement();
        internal List<CompoundStructureLayer> Layers() =>
            (Data["Layers"] as JArray ?? (Document?.GetElement(GetTypeId())?.Data["Layers"] as JArray))?.Select((l, i) => new CompoundStructureLayer(i, (JObject)l)).ToList() ?? new List<CompoundStructureLayer>();
        public Entity GetEntity(Schema schema) => Entities.TryGetValue(schema.GUID, out var e) ? e : new Entity();
        public void SetEntity(Entity entity) { Document.CheckModifiable(); Entities[entity.Schema.GUID] = entity; }
        /// <summary>
        /// Always true here, whereas Revit returns false for elements that cannot be hidden in the
        /// given view.
        /// </summary>
        public bool CanBeHidden(View view) => true;
        public bool IsHidden(View view) => view.Hidden.Contains(Id.Value);
        public void Dispose() { }
    }

    public partial class Document : IDisposable
    {
        internal readonly SortedDictionary<long, Element> Elements = new SortedDictionary<long, Element>();
        internal Transaction OpenTransaction;
        internal int SubDepth;
        public string Title { get; set; } = "Проект";
        public string PathName { get; set; } = "";
        public Autodesk.Revit.ApplicationServices.Application Application { get; internal set; }
        public BindingMap ParameterBindings { get; }
        public Document() { ParameterBindings = new BindingMap(this); }
        public View ActiveView => GetElement(ActiveViewId) as View;
        public ElementId ActiveViewId { get; set; } = ElementId.InvalidElementId;
        public bool IsModifiable => OpenTransaction != null;
        /// <summary>
        /// Always false in this stub, whereas Revit returns true for a document opened read-only.
        /// </summary>
        public bool IsReadOnly => false;
        public Settings Settings => new Settings(this);
        public Element GetElement(ElementId id) => id != null && Elements.TryGetValue(id.Value, out var e) ? e : null;
        public Element GetElement(string uniqueId) => Elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);
        internal void CheckModifiable()
        {
            if (OpenTransaction == null)
                throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
        }
        public ICollection<ElementId> Delete(ElementId id)
        {
            CheckModifiable();
            var gone = new List<ElementId>();
            if (Elements.Remove(id.Value)) gone.Add(id);
            foreach (var d in Elements.Values.Where(e => e.Ref("HostId") == id).Select(e => e.Id).ToList()) gone.AddRange(Delete(d));
            return gone;
        }
        public ICollection<ElementId> Delete(ICollection<ElementId> ids) => ids.SelectMany(Delete).ToList();
        /// <summary>
        /// Does nothing here, whereas Revit regenerates the model so that values derived from
        /// modified elements are brought up to date.
        /// </summary>
        public void Regenerate() { }
        public void Dispose() { }
        internal long NextId() => (Elements.Count == 0 ? 0 : Elements.Keys.Max()) + 1;
        internal Element Add(Element e)
        {
            CheckModifiable();
            e.Document = this;
            e.Id = e.Id ?? new ElementId(NextId());
            Elements[e.Id.Value] = e;
            return e;
        }

        // The model file of the stand-in: {"Title", "PathName", "ActiveViewId", "Elements": [...]}; see README.
        public static Document Load(string file)
        {
            var doc = new Document();
            doc.Read(JObject.Parse(File.ReadAllText(file)));
            return doc;
        }
        public void Save(string file) => File.WriteAllText(file, Write().ToString());

        internal void Read(JObject json)
        {
            var old = new Dictionary<long, Element>(Elements);   // a roll-back keeps the element objects the code holds
            Elements.Clear();
            Title = (string)json["Title"] ?? Title;
            PathName = (string)json["PathName"] ?? PathName;
            ActiveViewId = new ElementId((long?)json["ActiveViewId"] ?? -1);
            foreach (JObject o in json["Elements"] ?? new JArray())
            {
                var type = typeof(Element).Assembly.GetTypes().FirstOrDefault(t => t.Name == ((string)o["Class"] ?? "Element") && typeof(Element).IsAssignableFrom(t))
                           ?? throw new InvalidDataException("unknown element class " + o["Class"]);
                var e = old.TryGetValue((long)o["Id"], out var was) && was.GetType() == type ? was : (Element)Activator.CreateInstance(type, true);
                var held = e.Params.ToList();   // and the parameter objects it holds
                e.Params.Clear(); e.Entities.Clear();
                e.Document = this;
                e.Id = new ElementId((long)o["Id"]);
                e.Data = (JObject)o.DeepClone();
                foreach (JObject p in (e.Data["Parameters"] as JArray) ?? new JArray())
                {
                    var fresh = Parameter.FromJson(e, p);
                    var same = held.FirstOrDefault(h => h.Definition.Name == fresh.Definition.Name && h.Guid == fresh.Guid && h.BuiltIn == fresh.BuiltIn);
                    if (same != null) { same.Raw = fresh.Raw; held.Remove(same); }
                    e.Params.Add(same ?? fresh);
                }
                foreach (JObject en in (e.Data["Entities"] as JArray) ?? new JArray()) { var x = Entity.FromJson(en); e.Entities[x.SchemaGUID] = x; }
                e.Data.Remove("Parameters"); e.Data.Remove("Entities");
                Elements[e.Id.Value] = e;
            }
        }
        internal JObject Write()
        {
            var arr = new JArray();
            foreach (var e in Elements.Values)
            {
                var o = (JObject)e.Data.DeepClone();
                o["Id"] = e.Id.Value;
                o["Class"] = e.GetType().Name;
                if (e.Params.Count > 0) o["Parameters"] = new JArray(e.Params.Select(p => p.ToJson()));
                if (e.Entities.Count > 0) o["Entities"] = new JArray(e.Entities.Values.Select(x => x.ToJson()));
                arr.Add(o);
            }
            return new JObject { ["Title"] = Title, ["PathName"] = PathName, ["ActiveViewId"] = ActiveViewId.Value, ["Elements"] = arr };
        }
    }

    public partial class Settings
    {
        readonly Document doc;
        internal Settings(Document d) { doc = d; }
        public Categories Categories => new Categories(doc);
    }

    public partial class Categories : IEnumerable<Category>
    {
        readonly Document doc;
        internal Categories(Document d) { doc = d; }
        public Category get_Item(BuiltInCategory c) => Category.Of(doc, c);
        public IEnumerator<Category> GetEnumerator() => Enum.GetValues(typeof(BuiltInCategory)).Cast<BuiltInCategory>().Where(c => c != BuiltInCategory.INVALID).Select(c => Category.Of(doc, c)).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Category
    {
        public static Category Of(Document doc, BuiltInCategory c) => new Category { Id = new ElementId((int)c), BuiltInCategory = c, Document = doc };
        public static Category GetCategory(Document doc, BuiltInCategory c) => Of(doc, c);
        public static Category GetCategory(Document doc, ElementId id) => Of(doc, (BuiltInCategory)id.IntegerValue);
        internal Document Document;
        public ElementId Id { get; private set; }
        public BuiltInCategory BuiltInCategory { get; private set; }
        /// <summary>
        /// A category missing from the Names table falls back to its enum name without the prefix,
        /// whereas Revit always returns a proper display name.
        /// </summary>
        public string Name => Categories.Names.TryGetValue(BuiltInCategory, out var n) ? n : BuiltInCategory.ToString().Replace("OST_", "");
        /// <summary>
        /// Always true here, whereas Revit returns false for categories that cannot take bound
        /// project or shared parameters.
        /// </summary>
        public bool AllowsBoundParameters => true;
        public override bool Equals(object obj) => obj is Category c && c.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
    }

}
