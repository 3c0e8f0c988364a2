// Stand-in for Autodesk Revit's API: parameters, definitions, shared-parameter bindings and units.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public enum StorageType { None, Integer, Double, String, ElementId }

    public partial class Parameter
    {
        internal Element Owner;
        internal BuiltInParameter BuiltIn = BuiltInParameter.INVALID;
        internal Guid? Guid;
        internal object Raw;          // string, double (internal units), int or ElementId
        internal ForgeTypeId Unit;    // display unit of a double
        internal bool IsDerived;
        public Definition Definition { get; internal set; }
        public StorageType StorageType { get; internal set; }
        public bool IsReadOnly { get; internal set; }
        public bool IsShared => Guid.HasValue;
        public System.Guid GUID => Guid ?? throw new InvalidOperationException("not a shared parameter");
        public bool HasValue => Raw != null && !(Raw is string s && s.Length == 0 && false);
        /// <summary>
        /// Parameters that are not built in get a number between 1000000 and 1999999 from a hash of
        /// the name, and string hashes can differ between runs on .NET Core; in Revit such
        /// parameters carry their ParameterElement's id.
        /// </summary>
        public ElementId Id => new ElementId(BuiltIn != BuiltInParameter.INVALID ? (int)BuiltIn : Math.Abs((Definition?.Name ?? "").GetHashCode() % 1000000) + 1000000);
        public Element Element => Owner;

        internal static Parameter Derived(Element owner, BuiltInParameter bip, string name, StorageType st, object value) =>
            new Parameter { Owner = owner, BuiltIn = bip, Definition = new InternalDefinition(name, bip), StorageType = st, Raw = value, IsReadOnly = true, IsDerived = true };

        public string AsString() => StorageType == StorageType.String ? (string)Raw : null;
        public double AsDouble() => Raw is double d ? d : Raw is int i ? i : 0;
        public int AsInteger() => Raw is int i ? i : Raw is double d ? (int)d : 0;
        public ElementId AsElementId() => Raw as ElementId ?? ElementId.InvalidElementId;
        public string AsValueString()
        {
            switch (StorageType)
            {
                // The number is formatted with "0.###" in the current culture plus a fixed symbol,
                // while Revit formats it with the document's unit settings.
                case StorageType.Double: return UnitUtils.ConvertFromInternalUnits(AsDouble(), Unit ?? UnitTypeId.General).ToString("0.###", CultureInfo.CurrentCulture) + UnitUtils.Suffix(Unit);
                case StorageType.Integer: return AsInteger().ToString();
                case StorageType.ElementId: return Owner?.Document?.GetElement(AsElementId())?.Name ?? AsElementId().ToString();
                default: return (string)Raw;
            }
        }
        bool Put(object v)
        {
            if (IsReadOnly) throw new Exceptions.InvalidOperationException("The parameter is read-only.");
            Owner?.Document?.CheckModifiable();
            Raw = v;
            return true;
        }
        public bool Set(string value) => StorageType == StorageType.String && Put(value);
        public bool Set(double value) => StorageType == StorageType.Double ? Put(value) : StorageType == StorageType.Integer && Put((int)value);
        public bool Set(int value) => StorageType == StorageType.Integer ? Put(value) : StorageType == StorageType.Double && Put((double)value);
        public bool Set(ElementId value) => StorageType == StorageType.ElementId && Put(value);

        // model file: {"Name", "Guid"?, "BuiltIn"?, "StorageType"?, "Value", "Unit"? ("mm", "m2", "m3", "kg" …), "ReadOnly"?}
        internal static Parameter FromJson(Element owner, JObject o)
        {
            var p = new Parameter { Owner = owner, IsReadOnly = (bool?)o["ReadOnly"] ?? false };
            var name = (string)o["Name"];
            if (o["BuiltIn"] != null) p.BuiltIn = (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), (string)o["BuiltIn"]);
            if (o["Guid"] != null) p.Guid = System.Guid.Parse((string)o["Guid"]);
            var v = o["Value"];
            p.StorageType = o["StorageType"] != null ? (StorageType)Enum.Parse(typeof(StorageType), (string)o["StorageType"])
                : v?.Type == JTokenType.Integer && o["Unit"] == null ? StorageType.Integer
                : v?.Type == JTokenType.Integer || v?.Type == JTokenType.Float ? StorageType.Double : StorageType.String;
            p.Unit = o["Unit"] == null ? null : UnitTypeId.FromSymbol((string)o["Unit"]);
            // in a document every parameter, a bound shared one too, has an internal definition
            p.Definition = new InternalDefinition(name, p.BuiltIn) { DataType = p.Unit?.Spec ?? (p.StorageType == StorageType.Double ? SpecTypeId.Number : SpecTypeId.String.Text) };
            p.Raw = v == null || v.Type == JTokenType.Null ? (p.StorageType == StorageType.String ? null : (object)null)
                : p.StorageType == StorageType.Double ? UnitUtils.ConvertToInternalUnits((double)v, p.Unit ?? UnitTypeId.General)
                : p.StorageType == StorageType.Integer ? (int)v
                : p.StorageType == StorageType.ElementId ? new ElementId((long)v) : (object)(string)v;
            return p;
        }
        internal JObject ToJson()
        {
            var o = new JObject { ["Name"] = Definition.Name };
            if (Guid.HasValue) o["Guid"] = Guid.Value.ToString();
            if (BuiltIn != BuiltInParameter.INVALID) o["BuiltIn"] = BuiltIn.ToString();
            o["StorageType"] = StorageType.ToString();
            o["Value"] = Raw == null ? JValue.CreateNull()
                : StorageType == StorageType.Double ? new JValue(Math.Round(UnitUtils.ConvertFromInternalUnits(AsDouble(), Unit ?? UnitTypeId.General), 9))
                : StorageType == StorageType.ElementId ? new JValue(AsElementId().Value) : new JValue(Raw);
            if (Unit != null) o["Unit"] = Unit.Symbol;
            if (IsReadOnly) o["ReadOnly"] = true;
            return o;
        }
    }

    public partial class ParameterSet : IEnumerable<Parameter>
    {
        readonly List<Parameter> items = new List<Parameter>();
        public bool Insert(Parameter p) { items.Add(p); return true; }
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public IEnumerator<Parameter> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public abstract partial class Definition
    {
        public string Name { get; protected set; }
        internal ForgeTypeId DataType = SpecTypeId.String.Text;
        public ForgeTypeId GetDataType() => DataType;
        /// <summary>
        /// Always reports the Data group, while Revit returns the group that the definition was
        /// actually placed in.
        /// </summary>
        public ForgeTypeId GetGroupTypeId() => GroupTypeId.Data;
        public BuiltInParameterGroup ParameterGroup => BuiltInParameterGroup.PG_DATA;
    }

    public partial class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, BuiltInParameter bip) { Name = name; BuiltInParameter = bip; }
        public BuiltInParameter BuiltInParameter { get; }
        /// <summary>
        /// For definitions that are not built in this gives the INVALID value's id, unlike
        /// Parameter.Id, and unlike Revit, where such definitions carry their parameter element's
        /// id.
        /// </summary>
        public ElementId Id => new ElementId((int)BuiltInParameter);
    }

    public partial class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, Guid guid, ForgeTypeId type) { Name = name; GUID = guid; DataType = type; }
        public Guid GUID { get; }
        public DefinitionGroup OwnerGroup { get; internal set; }
    }

    public abstract partial class Binding { public CategorySet Categories { get; set; } }
    public partial class InstanceBinding : ElementBinding { public InstanceBinding() { } public InstanceBinding(CategorySet c) { Categories = c; } }
    public partial class TypeBinding : ElementBinding { public TypeBinding() { } public TypeBinding(CategorySet c) { Categories = c; } }
    public abstract partial class ElementBinding : Binding { }

    public partial class CategorySet : IEnumerable<Category>
    {
        readonly List<Category> items = new List<Category>();
        public bool Insert(Category c) { if (items.Contains(c)) return false; items.Add(c); return true; }
        public bool Contains(Category c) => items.Contains(c);
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public IEnumerator<Category> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    // The document's shared-parameter bindings: binding a definition to categories adds the parameter to their elements.
    public partial class BindingMap : DefinitionBindingMap, IEnumerable
    {
        readonly Document doc;
        internal BindingMap(Document d) { doc = d; }
        /// <summary>
        /// The bindings are rebuilt on each call from the elements that carry shared parameters, so
        /// non-shared project parameters and bindings that matched no element are missing. Each
        /// binding comes back as an InstanceBinding covering the categories of those elements,
        /// whatever binding type was inserted, while Revit keeps the bindings that were stored.
        /// </summary>
        IEnumerable<(Definition def, Binding b)> Bound()
        {
            var seen = new HashSet<string>();
            foreach (var e in doc.Elements.Values)
                foreach (var p in e.Params.Where(p => p.IsShared && seen.Add(p.Definition.Name)))
                {
                    var cats = new CategorySet();
                    foreach (var c in doc.Elements.Values.Where(x => x.get_Parameter(p.GUID) != null && x.Category != null).Select(x => x.Category)) cats.Insert(c);
                    yield return (p.Definition, new InstanceBinding(cats));
                }
        }
        public bool Contains(Definition d) => Bound().Any(x => x.def.Name == d.Name);
        public Binding get_Item(Definition d) => Bound().FirstOrDefault(x => x.def.Name == d.Name).b;
        public bool Insert(Definition d, Binding b) => Insert(d, b, BuiltInParameterGroup.PG_DATA);
        /// <summary>
        /// The group argument is ignored in this and the overloads below it, while Revit places the
        /// parameter in that group.
        /// </summary>
        public bool Insert(Definition d, Binding b, BuiltInParameterGroup g) => Bind(d, b, false);
        public bool Insert(Definition d, Binding b, ForgeTypeId g) => Bind(d, b, false);
        public bool ReInsert(Definition d, Binding b) => Bind(d, b, true);
        public bool ReInsert(Definition d, Binding b, BuiltInParameterGroup g) => Bind(d, b, true);
        public bool ReInsert(Definition d, Binding b, ForgeTypeId g) => Bind(d, b, true);
        /// <summary>
        /// Only elements that exist now get the parameter, with no value, and a re-insert never
        /// takes it off categories that were dropped. In Revit the binding also applies to later
        /// elements and replaces the old category set.
        /// </summary>
        bool Bind(Definition d, Binding b, bool re)
        {
            doc.CheckModifiable();
            if (!re && Contains(d)) return false;
            var ext = d as ExternalDefinition;
            var cats = new HashSet<BuiltInCategory>(b.Categories.Select(c => c.BuiltInCategory));
            bool types = b is TypeBinding;
            foreach (var e in doc.Elements.Values.Where(e => e.Category != null && cats.Contains(e.Category.BuiltInCategory) && (e is ElementType) == types))
                if (e.Params.All(p => p.Definition.Name != d.Name))
                    e.Params.Add(new Parameter
                    {
                        Owner = e, Definition = new InternalDefinition(d.Name, BuiltInParameter.INVALID) { DataType = d.GetDataType() }, Guid = ext?.GUID,
                        StorageType = d.GetDataType() == SpecTypeId.String.Text ? StorageType.String : d.GetDataType() == SpecTypeId.Int.Integer ? StorageType.Integer : StorageType.Double
                    });
            return true;
        }
        public IEnumerator GetEnumerator() => Bound().Select(x => x.b).GetEnumerator();
        public override DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(Bound().ToList());
    }

    public partial class DefinitionBindingMapIterator
    {
        readonly List<(Definition def, Binding b)> items; int i = -1;
        internal DefinitionBindingMapIterator(List<(Definition, Binding)> l) { items = l; }
        public bool MoveNext() => ++i < items.Count;
        public void Reset() => i = -1;
        public Definition Key => items[i].def;
        public object Current => items[i].b;
    }

    // Shared-parameter file (Revit's text format: *GROUP/GROUP lines and *PARAM/PARAM lines, tab-separated)
    public partial class DefinitionFile
    {
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
        public string Filename { get; internal set; }
        internal static DefinitionFile Read(string path)
        {
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path)) return null;
            var f = new DefinitionFile { Filename = path };
            var groups = new Dictionary<string, DefinitionGroup>();
            foreach (var line in System.IO.File.ReadAllLines(path))
            {
                var c = line.Split('\t');
                if (c[0] == "GROUP" && c.Length > 2) { var g = new DefinitionGroup(c[2]); groups[c[1]] = g; f.Groups.Add(g); }
                else if (c[0] == "PARAM" && c.Length > 5 && groups.TryGetValue(c[5], out var g))
                {
                    // Any type other than text, integer or currency becomes Number, so length,
                    // area and similar types lose their spec, while Revit keeps them. PARAM lines
                    // whose group id is not defined on an earlier GROUP line are skipped.
                    var type = c[3] == "TEXT" ? SpecTypeId.String.Text : c[3] == "INTEGER" ? SpecTypeId.Int.Integer : c[3] == "CURRENCY" || c[3] == "Currency" ? SpecTypeId.Currency : SpecTypeId.Number;
                    g.Definitions.Add(new ExternalDefinition(c[2], Guid.Parse(c[1]), type) { OwnerGroup = g });
                }
            }
            return f;
        }
    }

    public partial class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        readonly List<DefinitionGroup> items = new List<DefinitionGroup>();
        internal void Add(DefinitionGroup g) => items.Add(g);
        public DefinitionGroup get_Item(string name) => items.FirstOrDefault(g => g.Name == name);
        public int Size => items.Count;
        public IEnumerator<DefinitionGroup> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public partial class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; }
        public string Name { get; }
        public Definitions Definitions { get; } = new Definitions();
    }

    public partial class Definitions : IEnumerable<Definition>
    {
        readonly List<Definition> items = new List<Definition>();
        internal void Add(Definition d) => items.Add(d);
        public Definition get_Item(string name) => items.FirstOrDefault(d => d.Name == name);
        public int Size => items.Count;
        public IEnumerator<Definition> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public partial class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId(string typeId) { TypeId = typeId; }
        internal ForgeTypeId(string typeId, string symbol, double perFoot, ForgeTypeId spec = null) { TypeId = typeId; Symbol = symbol; Factor = perFoot; Spec = spec; }
        public string TypeId { get; }
        internal string Symbol; internal double Factor = 1; internal ForgeTypeId Spec;
        public bool Empty() => string.IsNullOrEmpty(TypeId);
        public bool Equals(ForgeTypeId o) => o is object && o.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId?.GetHashCode() ?? 0;
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
        public override string ToString() => TypeId;
    }

    public static partial class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Area { get; } = new ForgeTypeId("autodesk.spec.aec:area-2.0.0");
        public static ForgeTypeId Volume { get; } = new ForgeTypeId("autodesk.spec.aec:volume-2.0.0");
        public static ForgeTypeId Number { get; } = new ForgeTypeId("autodesk.spec:spec.float64-2.0.0");
        public static ForgeTypeId Currency { get; } = new ForgeTypeId("autodesk.spec.aec:currency-2.0.0");
        public static ForgeTypeId Mass { get; } = new ForgeTypeId("autodesk.spec.aec.structural:mass-2.0.0");
        public static class String { public static ForgeTypeId Text { get; } = new ForgeTypeId("autodesk.spec:spec.string-2.0.0"); }
        public static class Int { public static ForgeTypeId Integer { get; } = new ForgeTypeId("autodesk.spec:spec.int64-2.0.0"); }
        public static class Boolean { public static ForgeTypeId YesNo { get; } = new ForgeTypeId("autodesk.spec:spec.bool-1.0.0"); }
    }

    public static partial class GroupTypeId
    {
        public static ForgeTypeId Data { get; } = new ForgeTypeId("autodesk.parameter.group:data-1.0.0");
    }

    public static partial class UnitTypeId
    {
        public static ForgeTypeId General { get; } = new ForgeTypeId("autodesk.unit.unit:general-1.0.1", "", 1);
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("autodesk.unit.unit:millimeters-1.0.1", "mm", 304.8, SpecTypeId.Length);
        public static ForgeTypeId SquareMeters { get; } = new ForgeTypeId("autodesk.unit.unit:squareMeters-1.0.1", "m2", 0.09290304, SpecTypeId.Area);
        public static ForgeTypeId CubicMeters { get; } = new ForgeTypeId("autodesk.unit.unit:cubicMeters-1.0.1", "m3", 0.028316846592, SpecTypeId.Volume);
        public static ForgeTypeId Kilograms { get; } = new ForgeTypeId("autodesk.unit.unit:kilograms-1.0.0", "kg", 1, SpecTypeId.Mass);
        internal static ForgeTypeId FromSymbol(string s) =>
            typeof(UnitTypeId).GetProperties().Select(p => (ForgeTypeId)p.GetValue(null)).FirstOrDefault(u => u.Symbol == s)
            ?? throw new FormatException("unknown unit " + s);
    }

    public static partial class UnitUtils
    {
        internal const double SquareFoot = 0.09290304, CubicFoot = 0.028316846592;
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unit) => value * (unit?.Factor ?? 1);
        public static double ConvertToInternalUnits(double value, ForgeTypeId unit) => value / (unit?.Factor ?? 1);
        internal static string Suffix(ForgeTypeId unit) =>
            unit == null || string.IsNullOrEmpty(unit.Symbol) ? "" : " " + unit.Symbol.Replace("m2", "м²").Replace("m3", "м³").Replace("mm", "мм").Replace("kg", "кг");
    }
}
