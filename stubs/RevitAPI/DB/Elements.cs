// Stand-in for Autodesk Revit's API: the element classes the add-in casts to, with what the model file gives them.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public partial class ElementType : Element
    {
        public string FamilyName => (string)Data["FamilyName"] ?? Name;
    }
    public partial class FamilySymbol : ElementType { public Family Family => new Family { Name = FamilyName }; }
    public partial class Family { public string Name { get; internal set; } }
    public partial class HostObjAttributes : ElementType { public CompoundStructure GetCompoundStructure() => Layers().Count == 0 ? null : new CompoundStructure(Layers()); }
    public partial class WallType : HostObjAttributes { public double Width => Layers().Sum(l => l.Width); }
    public partial class FloorType : HostObjAttributes { }
    public partial class RoofType : HostObjAttributes { }

    public partial class HostObject : Element
    {
        /// <summary>
        /// All four flags are ignored here: the result is every family instance or opening whose
        /// HostId is this element, whereas Revit includes or leaves out rectangular openings,
        /// shadows, embedded walls and shared inserts as the flags ask.
        /// </summary>
        public IList<ElementId> FindInserts(bool addRectOpenings, bool includeShadows, bool includeEmbeddedWalls, bool includeSharedEmbeddedInserts) =>
            Document.Elements.Values.Where(e => e.Ref("HostId") == Id && (e is FamilyInstance || e is Opening)).Select(e => e.Id).ToList();
    }
    public partial class Wall : HostObject
    {
        public WallType WallType => Document.GetElement(GetTypeId()) as WallType;
        public double Width => WallType?.Width ?? 0;
        public bool IsStackedWallMember => Data["StackedWallOwnerId"] != null;
        public ElementId StackedWallOwnerId => Ref("StackedWallOwnerId");
        public IList<ElementId> GetStackedWallMemberIds() => Document.Elements.Values.Where(e => e.Ref("StackedWallOwnerId") == Id).Select(e => e.Id).ToList();
    }
    public partial class Floor : HostObject { public FloorType FloorType => Document.GetElement(GetTypeId()) as FloorType; }
    public partial class Ceiling : HostObject { }
    public partial class RoofBase : HostObject { public RoofType RoofType => Document.GetElement(GetTypeId()) as RoofType; }
    public partial class FootPrintRoof : RoofBase { }
    public partial class ExtrusionRoof : RoofBase { }
    public partial class FaceWall : HostObject { }
    public partial class Opening : Element { public Element Host => Document.GetElement(Ref("HostId")); }
    public partial class FamilyInstance : Element
    {
        public FamilySymbol Symbol => Document.GetElement(GetTypeId()) as FamilySymbol;
        public Element Host => Document.GetElement(Ref("HostId"));
        /// <summary>
        /// Always NonStructural in this stub, whereas Revit reports the instance's actual
        /// structural type, such as Beam or Column.
        /// </summary>
        public Structure.StructuralType StructuralType => Structure.StructuralType.NonStructural;
    }
    public partial class Level : Element { public double Elevation => ((double?)Data["Elevation"] ?? 0) / 304.8; }
    public partial class Material : Element { public string MaterialClass => (string)Data["MaterialClass"] ?? ""; }
    public partial class Group : Element { public IList<ElementId> GetMemberIds() => Document.Elements.Values.Where(e => e.GroupId == Id).Select(e => e.Id).ToList(); }
    public partial class AssemblyInstance : Element { public ICollection<ElementId> GetMemberIds() => Document.Elements.Values.Where(e => e.AssemblyInstanceId == Id).Select(e => e.Id).ToList(); }
    public partial class Part : Element
    {
        public ICollection<LinkElementId> GetSourceElementIds() => Refs("SourceIds").Select(i => new LinkElementId(i)).ToList();
    }
    public partial class LinkElementId { internal LinkElementId(ElementId id) { HostElementId = id; } public ElementId HostElementId { get; } }

    public partial class View : Element
    {
        internal HashSet<long> Hidden => new HashSet<long>((Data["HiddenIds"] as JArray)?.Select(v => (long)v) ?? Enumerable.Empty<long>());
        void SetHidden(IEnumerable<long> ids) { Document.CheckModifiable(); Data["HiddenIds"] = new JArray(ids.Distinct().OrderBy(i => i)); }
        public void HideElements(ICollection<ElementId> ids) => SetHidden(Hidden.Concat(ids.Select(i => i.Value)));
        public void UnhideElements(ICollection<ElementId> ids) { var h = Hidden; h.ExceptWith(ids.Select(i => i.Value)); SetHidden(h); }
        /// <summary>
        /// Always false here, whereas Revit returns true for a view that is a view template.
        /// </summary>
        public bool IsTemplate => false;
    }
    public partial class ViewPlan : View { }
    public partial class ViewSheet : View { }
    public enum TemporaryViewMode { RevealHiddenElements, TemporaryHideIsolate, WorksharingDisplay, RevealConstraints }

    public partial class CompoundStructure
    {
        readonly List<CompoundStructureLayer> layers;
        internal CompoundStructure(List<CompoundStructureLayer> l) { layers = l; }
        public IList<CompoundStructureLayer> GetLayers() => layers;
    }
    // model file: "Layers": [{"Width": mm, "MaterialId": id, "Function": "Structure"}]
    public partial class CompoundStructureLayer
    {
        internal CompoundStructureLayer(int index, JObject o)
        {
            LayerId = index;
            Width = ((double?)o["Width"] ?? 0) / 304.8;
            MaterialId = new ElementId((long?)o["MaterialId"] ?? -1);
            Function = o["Function"] == null ? MaterialFunctionAssignment.Structure : (MaterialFunctionAssignment)Enum.Parse(typeof(MaterialFunctionAssignment), (string)o["Function"]);
        }
        public int LayerId { get; }
        public double Width { get; set; }
        public ElementId MaterialId { get; set; }
        public MaterialFunctionAssignment Function { get; set; }
    }
    public enum MaterialFunctionAssignment { None, Structure, Substrate, Insulation, Finish1, Finish2, Membrane, StructuralDeck }
}

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Room : SpatialElement { public string Number => (string)Data["Number"] ?? ""; }
    public partial class Stairs : Element
    {
        public ICollection<ElementId> GetStairsRuns() => Document.Elements.Values.OfType<StairsRun>().Where(r => r.Ref("StairsId") == Id).Select(r => r.Id).ToList();
        public ICollection<ElementId> GetStairsLandings() => Document.Elements.Values.OfType<StairsLanding>().Where(r => r.Ref("StairsId") == Id).Select(r => r.Id).ToList();
        public int ActualRisersNumber => (int?)Data["Risers"] ?? 0;
        public int ActualTreadsNumber => (int?)Data["Treads"] ?? 0;
        public double ActualRiserHeight => ((double?)Data["RiserHeight"] ?? 0) / 304.8;
        public double ActualTreadDepth => ((double?)Data["TreadDepth"] ?? 0) / 304.8;
        public double Height => ((double?)Data["Height"] ?? 0) / 304.8;
    }
    public partial class StairsRun : Element
    {
        public Stairs GetStairs() => Document.GetElement(Ref("StairsId")) as Stairs;
        public double ActualRunWidth => ((double?)Data["Width"] ?? 0) / 304.8;
        public int ActualRisersNumber => (int?)Data["Risers"] ?? 0;
        public int ActualTreadsNumber => (int?)Data["Treads"] ?? 0;
        public double Height => ((double?)Data["Height"] ?? 0) / 304.8;
        /// <summary>
        /// Fixed at zero in this stub, whereas Revit gives the run's actual base elevation.
        /// </summary>
        public double BaseElevation => 0;
    }
    public partial class StairsLanding : Element
    {
        public Stairs GetStairs() => Document.GetElement(Ref("StairsId")) as Stairs;
        public double Thickness => ((double?)Data["Thickness"] ?? 0) / 304.8;
        /// <summary>
        /// Fixed at zero here, whereas Revit gives the landing's actual base elevation.
        /// </summary>
        public double BaseElevation => 0;
    }
    public partial class StairsRunType : ElementType { public double StructuralDepth => ((double?)Data["StructuralDepth"] ?? 0) / 304.8; }
    public partial class StairsLandingType : ElementType { public double Thickness => ((double?)Data["Thickness"] ?? 0) / 304.8; }
}

namespace Autodesk.Revit.DB
{
    public partial class SpatialElement : Element
    {
        public double Area => ((double?)Data["Area"] ?? 0) / UnitUtils.SquareFoot;
        public double Perimeter => ((double?)Data["Perimeter"] ?? 0) / 304.8;
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
    public partial class Rebar : Element
    {
        public ElementId GetHostId() => Ref("HostId");
        public ElementId GetShapeId() => Ref("ShapeId");
        public int NumberOfBarPositions => (int?)Data["Quantity"] ?? 1;
        public int Quantity => (int?)Data["Quantity"] ?? 1;
        public double TotalLength => ((double?)Data["TotalLength"] ?? 0) / 304.8;
        public double Volume => ((double?)Data["Volume"] ?? 0) / UnitUtils.CubicFoot;
    }
    public partial class RebarInSystem : Element
    {
        public ElementId GetHostId() => Ref("HostId");
        public ElementId SystemId => Ref("SystemId");
        public ElementId RebarShapeId => Ref("ShapeId");
        public int Quantity => (int?)Data["Quantity"] ?? 1;
        public int NumberOfBarPositions => Quantity;
        public double TotalLength => ((double?)Data["TotalLength"] ?? 0) / 304.8;
        public double Volume => ((double?)Data["Volume"] ?? 0) / UnitUtils.CubicFoot;
    }
    public partial class FabricSheet : Element
    {
        public ElementId HostId => Ref("HostId");
    }
    public partial class FabricSheetType : ElementType { }
    public partial class RebarBarType : ElementType { public double BarDiameter => ((double?)Data["Diameter"] ?? 0) / 304.8; }
    public partial class RebarShape : ElementType { }
    public partial class RebarHostData
    {
        readonly Element host;
        RebarHostData(Element h) { host = h; }
        /// <summary>
        /// Always returns an object here, even for an element that cannot host rebar, whereas Revit
        /// returns null for such an element.
        /// </summary>
        public static RebarHostData GetRebarHostData(Element host) => new RebarHostData(host);
        public IList<Rebar> GetRebarsInHost() => host.Document.Elements.Values.OfType<Rebar>().Where(r => r.GetHostId() == host.Id).ToList();
    }
}
