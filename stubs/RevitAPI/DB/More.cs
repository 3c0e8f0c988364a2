// Stand-in for Autodesk Revit's API: the remaining types and members the add-in names (rooms, parts, walls and floors
// created from curves, transforms, label texts, parameter rules), kept plain.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        public Element GetElement(Reference r) => GetElement(r.ElementId);
    }
    public partial class Element
    {
        /// <summary>
        /// The version GUID here comes only from the element id, so it stays the same after edits;
        /// in Revit it changes each time the element is modified.
        /// </summary>
        public Guid VersionGuid => new Guid((int)Id.Value, 0, 0, new byte[8]);
    }
    public partial class InternalDefinition
    {
        public bool VariesAcrossGroups { get; private set; }
        public void SetAllowVaryBetweenGroups(Document doc, bool allow) { doc.CheckModifiable(); VariesAcrossGroups = allow; }
    }
    public class ParameterElement : Element { }
    // model file: a structural asset's "Density" in kg/m3
    public class PropertySetElement : Element { public StructuralAsset GetStructuralAsset() => new StructuralAsset { Density = ((double?)Data["Density"] ?? 0) * UnitUtils.CubicFoot }; }
    public class StructuralAsset { public double Density { get; set; } }
    public partial class Material { public ElementId StructuralAssetId => Ref("StructuralAssetId"); }
    public partial class Level { public double ProjectElevation => Elevation; }
    public partial class Part { public PartMaker PartMaker => Document.Elements.Values.OfType<PartMaker>().FirstOrDefault(m => m.Refs("PartIds").Contains(Id)); }
    public class PartMaker : Element { }
    public partial class Group { public ICollection<ElementId> UngroupMembers() { Document.CheckModifiable(); var m = GetMemberIds(); foreach (var id in m) Document.GetElement(id).Data.Remove("GroupId"); Document.Elements.Remove(Id.Value); return m; } }
    public partial class FamilyInstance
    {
        public Room Room => Document.GetElement(Ref("RoomId")) as Room;
        public Room ToRoom => Document.GetElement(Ref("ToRoomId")) as Room;
        public Room FromRoom => Document.GetElement(Ref("FromRoomId")) as Room;
    }
    public class WallFoundation : Element { }
    public partial class CompoundStructure { public int StructuralMaterialIndex => layers.FindIndex(l => l.Function == MaterialFunctionAssignment.Structure); }
    public partial class View
    {
        public bool CanBePrinted => !IsTemplate;
        /// <summary>
        /// Every call returns a new default box that is unrelated to the view, while Revit returns
        /// the view's actual crop box.
        /// </summary>
        public BoundingBoxXYZ CropBox => new BoundingBoxXYZ();
        public bool IsElementVisibleInTemporaryViewMode(TemporaryViewMode mode, ElementId id) =>
            mode == TemporaryViewMode.RevealHiddenElements || !Hidden.Contains(id.Value);
    }
    public partial class ViewSheet { public ISet<ElementId> GetAllPlacedViews() => new HashSet<ElementId>(Refs("PlacedViewIds")); }
    public class ElementMulticlassFilter : ElementQuickFilter
    {
        readonly IList<Type> types;
        public ElementMulticlassFilter(IList<Type> t) { types = t; }
        internal override bool Pass(Element e) => types.Any(t => t.IsInstanceOfType(e));
    }
    public partial class FilteredElementCollector { public FilteredElementCollector WhereElementIsViewIndependent() => Where(e => e.Data["ViewId"] == null); }
    public static class ParameterFilterRuleFactory
    {
        public static FilterRule CreateEqualsRule(ElementId parameterId, ElementId value) => new EqualsRule(parameterId, value);
        class EqualsRule : FilterRule
        {
            readonly ElementId param, value;
            internal EqualsRule(ElementId p, ElementId v) { param = p; value = v; }
            internal override bool Pass(Element e) => e.get_Parameter((BuiltInParameter)param.IntegerValue)?.AsElementId() == value;
        }
    }
    public static class LabelUtils
    {
        public static string GetLabelFor(BuiltInParameterGroup g) => g == BuiltInParameterGroup.PG_MATERIALS ? "Материалы и отделка" : "Данные";
        /// <summary>
        /// Returns the enum member's name, while Revit returns the localized user-interface label
        /// of the parameter.
        /// </summary>
        public static string GetLabelFor(BuiltInParameter p) => p.ToString();
    }
    public static class ElementTransformUtils
    {
        /// <summary>
        /// The translation argument is ignored, so the copy keeps the source's data and position,
        /// while Revit moves the copy by that vector.
        /// </summary>
        public static ICollection<ElementId> CopyElement(Document doc, ElementId id, XYZ translation)
        {
            var src = doc.GetElement(id);
            var copy = (Element)Activator.CreateInstance(src.GetType(), true);
            copy.Data = (JObject)src.Data.DeepClone();
            foreach (var p in src.Params) copy.Params.Add(Parameter.FromJson(copy, p.ToJson()));
            return new List<ElementId> { doc.Add(copy).Id };
        }
    }
    public partial class Transform
    {
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
        public double Determinant => BasisX.DotProduct(BasisY.CrossProduct(BasisZ));
        public bool IsConformal => Math.Abs(BasisX.DotProduct(BasisY)) < 1e-9 && Math.Abs(BasisY.DotProduct(BasisZ)) < 1e-9 && Math.Abs(BasisX.DotProduct(BasisZ)) < 1e-9;
        /// <summary>
        /// The origins are added and the bases of right are taken as they are, which is not a
        /// matrix product; Revit composes the two transforms fully.
        /// </summary>
        public Transform Multiply(Transform right) => new Transform { Origin = Origin + right.Origin, BasisX = right.BasisX, BasisY = right.BasisY, BasisZ = right.BasisZ };
    }
    public partial class GeometryElement
    {
        public BoundingBoxXYZ GetBoundingBox()
        {
            var pts = this.OfType<Solid>().SelectMany(s => s.Corners).ToList();
            if (pts.Count == 0) return new BoundingBoxXYZ { Min = new XYZ(1, 1, 1), Max = XYZ.Zero };
            return new BoundingBoxXYZ { Min = new XYZ(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z)), Max = new XYZ(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z)) };
        }
    }
    public partial class Solid { internal List<XYZ> Corners = new List<XYZ>(); }
    public partial class GeometryInstance { public GeometryElement SymbolGeometry => GetSymbolGeometry(); }
    public partial class Curve { public bool IsCyclic => false; }
    public partial class Location { public bool Move(XYZ translation) => true; }
    public partial class PlanarFace { public IList<CurveLoop> GetEdgesAsCurveLoops() => EdgeLoops.Select(a => CurveLoop.Create(a.Select(e => e.AsCurve()).ToList())).ToList(); }
    public class CurveLoop : List<Curve>
    {
        public static CurveLoop Create(IList<Curve> curves) { var l = new CurveLoop(); l.AddRange(curves); return l; }
        public double GetExactLength() => this.Sum(c => c.Length);
    }
    public partial class Wall
    {
        /// <summary>
        /// The profile and structural arguments are ignored and the wall carries no data, while
        /// Revit builds the wall from the profile curves.
        /// </summary>
        public static Wall Create(Document doc, IList<Curve> profile, bool structural) => (Wall)doc.Add(new Wall());
    }
    public partial class Floor
    {
        /// <summary>
        /// The profile loops are ignored and only the type and level are stored, while Revit shapes
        /// the floor from them.
        /// </summary>
        public static Floor Create(Document doc, IList<CurveLoop> profile, ElementId typeId, ElementId levelId)
        {
            var f = new Floor();
            f.Data["TypeId"] = typeId.Value; f.Data["LevelId"] = levelId.Value;
            return (Floor)doc.Add(f);
        }
    }
    public static partial class SpecTypeId
    {
        public static ForgeTypeId ReinforcementVolume { get; } = new ForgeTypeId("autodesk.spec.aec.structural:reinforcementVolume-2.0.0");
        public static ForgeTypeId PipingMass { get; } = new ForgeTypeId("autodesk.spec.aec.piping:mass-2.0.0");
        public static ForgeTypeId MassPerUnitLength { get; } = new ForgeTypeId("autodesk.spec.aec.structural:massPerUnitLength-2.0.0");
        public static ForgeTypeId MassPerUnitArea { get; } = new ForgeTypeId("autodesk.spec.aec.structural:massPerUnitArea-2.0.0");
    }

    // rooms: boundary faces from the model file's "Boundaries": [{"HostId": id, "Area": m2}]
    public class SpatialElementBoundaryOptions { public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; } }
    public enum SpatialElementBoundaryLocation { Finish, Center, CoreBoundary, CoreCenter }
    public enum SubfaceType { Top, Bottom, Side }
    public class SpatialElementGeometryCalculator
    {
        /// <summary>
        /// The document and boundary options are ignored, so Finish, Center and core locations all
        /// give the same faces, while Revit computes room geometry at the chosen boundary location.
        /// </summary>
        public SpatialElementGeometryCalculator(Document doc, SpatialElementBoundaryOptions o) { }
        public SpatialElementGeometryResults CalculateSpatialElementGeometry(SpatialElement room) => new SpatialElementGeometryResults(room);
    }
    public class SpatialElementGeometryResults
    {
        readonly Solid solid = new Solid();
        readonly Dictionary<Face, SpatialElementBoundarySubface> info = new Dictionary<Face, SpatialElementBoundarySubface>();
        /// <summary>
        /// Every face gets the normal BasisX and the subface type Side, so floors and ceilings
        /// never appear as Top or Bottom, unlike in Revit.
        /// </summary>
        internal SpatialElementGeometryResults(SpatialElement room)
        {
            foreach (JObject b in (room.Data["Boundaries"] as JArray) ?? new JArray())
            {
                var f = new PlanarFace { Area = (double)b["Area"] / UnitUtils.SquareFoot, FaceNormal = XYZ.BasisX };
                solid.Faces.Append(f);
                info[f] = new SpatialElementBoundarySubface { SubfaceType = SubfaceType.Side, SpatialBoundaryElement = new LinkElementId(new ElementId((long)b["HostId"])), face = f };
            }
        }
        public Solid GetGeometry() => solid;
        public IList<SpatialElementBoundarySubface> GetBoundaryFaceInfo(Face f) => info.TryGetValue(f, out var s) ? new List<SpatialElementBoundarySubface> { s } : new List<SpatialElementBoundarySubface>();
    }
    public class SpatialElementBoundarySubface
    {
        internal Face face;
        public SubfaceType SubfaceType { get; internal set; }
        public LinkElementId SpatialBoundaryElement { get; internal set; }
        public Face GetSubface() => face;
    }
    public partial class Categories { [System.Runtime.CompilerServices.IndexerName("Entry")] public Category this[BuiltInCategory c] => get_Item(c); }
    public partial class DefinitionGroups { [System.Runtime.CompilerServices.IndexerName("Entry")] public DefinitionGroup this[string name] => get_Item(name); }
    public partial class Definitions { [System.Runtime.CompilerServices.IndexerName("Entry")] public Definition this[string name] => get_Item(name); }
    public partial class ApiArray<T> { [System.Runtime.CompilerServices.IndexerName("Entry")] public T this[int i] => get_Item(i); }
    public abstract class DefinitionBindingMap { public abstract DefinitionBindingMapIterator ForwardIterator(); }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class MultistoryStairs : Element { public ElementId StandardStairsId => Ref("StandardStairsId"); }
}

namespace Autodesk.Revit.DB.Structure
{
    public class RebarBendData { public double BarNominalDiameter { get; internal set; } }
    public partial class Rebar { public RebarBendData GetBendData() => new RebarBendData { BarNominalDiameter = (Document.GetElement(GetTypeId()) as RebarBarType)?.BarDiameter ?? 0 }; }
    public partial class RebarInSystem { public RebarBendData GetBendData() => new RebarBendData { BarNominalDiameter = (Document.GetElement(GetTypeId()) as RebarBarType)?.BarDiameter ?? 0 }; }
    public class FabricWireType : ElementType { public double WireDiameter => ((double?)Data["Diameter"] ?? 0) / 304.8; }
    public partial class FabricSheetType { public ElementId MajorDirectionWireType => Ref("MajorWireTypeId"); }
}

namespace Autodesk.Revit.Exceptions
{
    public class InvalidObjectException : InvalidOperationException { public InvalidObjectException(string m) : base(m) { } }
}

namespace Autodesk.Revit.UI
{
    public partial class TaskDialog : IDisposable
    {
        public bool TitleAutoPrefix { get; set; } = true;
        public void Dispose() { }
    }
}
