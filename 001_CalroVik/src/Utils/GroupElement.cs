/*
 * Wraps Revit reinforcement elements (fabric sheets, free rebar and rebar placed by a rebar
 * system) into small records holding name, id, type, shape, host and group membership. Each
 * wrapper constructor casts the given Element to its concrete class, so passing another kind of
 * element throws InvalidCastException. ElementGroup then copies any of the three wrappers into one
 * common record without the host.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace SOLMEREN
{
    public class ElementGroup
    {
        public ElementId id;
        /// <summary>
        /// Integer value of the element's GroupId; an element outside any model group has
        /// InvalidElementId here, whose integer value is -1.
        /// </summary>
        public int memberGroup;
        public ElementId typeId;
        public ElementId shapeId;
        public string name;
        public ElementGroup(FabricSheetHost el )
        {
            name = el.name;
            id = el.id;
            memberGroup = el.memberGroup;
            typeId = el.typeId;
            shapeId = el.shape;
        }
        public ElementGroup(RebarHost el)
        {
            name = el.name;
            id = el.id;
            memberGroup = el.memberGroup;
            typeId = el.typeId;
            shapeId = el.shape;
        }
        public ElementGroup(RebarSystemHost el)
        {
            name = el.name;
            id = el.id;
            memberGroup = el.memberGroup;
            typeId = el.typeId;
            shapeId = el.shape;
        }
    }
    public class FabricSheetHost
    {
        public FabricSheet sheet;
        public ElementId hostId;
        public int memberGroup;
        public ElementId id;
        public ElementId typeId;
        public string name;
        /// <summary>
        /// The constructor never sets shape, so fabric sheets keep this -1 id, the value of
        /// InvalidElementId, and ElementGroup can copy it like the other hosts' shapes.
        /// </summary>
        public ElementId shape= new ElementId(-1);
        public  FabricSheetHost(Element el)
        {
            name = el.Name;
            typeId = el.GetTypeId();
            // Direct cast; throws InvalidCastException unless el is a FabricSheet.
            sheet = (FabricSheet)el;
            hostId = sheet.HostId;
            id = el.Id;
            memberGroup = el.GroupId.IntegerValue;
        }
    }
    public class RebarHost
    {
        public Rebar rebar;
        public ElementId hostId;
        public int memberGroup;
        public ElementId id;
        public ElementId typeId;
        public string name;
        public ElementId shape;
        public RebarHost(Element el)
        {
            name = el.Name;
            id=el.Id;
            rebar = (Rebar)el;
            hostId = rebar.GetHostId();
            memberGroup = el.GroupId.IntegerValue;
            typeId = el.GetTypeId();
            shape=rebar.GetShapeId();
        }
    }
    public class RebarSystemHost
    {
        public RebarInSystem rebarSystem;
        public ElementId hostId;
        public int memberGroup;
        public ElementId id;
        public ElementId typeId;
        public string name;
        public ElementId shape;
        public RebarSystemHost(Element el)
        {
            name = el.Name;
            id = el.Id;
            rebarSystem = (RebarInSystem)el;
            hostId = rebarSystem.GetHostId();
            typeId = el.GetTypeId();
            memberGroup = el.GroupId.IntegerValue;
            // RebarInSystem exposes its shape as a property, unlike Rebar's GetShapeId call.
            shape = rebarSystem.RebarShapeId;
        }
    }
}
