// Stand-in for Autodesk Revit's API: geometry only as far as the add-in reads it, built from an element's box.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class XYZ
    {
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; } public double Y { get; } public double Z { get; }
        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double k) => new XYZ(a.X * k, a.Y * k, a.Z * k);
        public static XYZ operator /(XYZ a, double k) => new XYZ(a.X / k, a.Y / k, a.Z / k);
        public XYZ Add(XYZ o) => this + o;
        public XYZ Multiply(double k) => this * k;
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() => this / GetLength();
        public double DistanceTo(XYZ o) => (this - o).GetLength();
        public bool IsAlmostEqualTo(XYZ o) => DistanceTo(o) < 1e-9;
        public bool IsAlmostEqualTo(XYZ o, double tol) => DistanceTo(o) < tol;
        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public partial class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public bool Enabled { get; set; } = true;
        public Transform Transform { get; set; } = Transform.Identity;
    }

    public partial class Transform
    {
        public static Transform Identity => new Transform();
        public XYZ Origin { get; set; } = XYZ.Zero;
        /// <summary>
        /// The transform here holds only a translation: OfPoint adds Origin and nothing else,
        /// whereas a Revit Transform also carries BasisX, BasisY and BasisZ and applies rotation
        /// and scaling.
        /// </summary>
        public XYZ OfPoint(XYZ p) => p + Origin;
        public Transform Inverse => new Transform { Origin = XYZ.Zero - Origin };
    }

    public partial class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public View View { get; set; }
    }

    public abstract partial class GeometryObject { }

    public partial class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        readonly List<GeometryObject> items = new List<GeometryObject>();
        internal GeometryElement(params GeometryObject[] objs) { items.AddRange(objs); }
        /// <summary>
        /// Returns the same object and ignores the transform, whereas Revit returns a transformed
        /// copy of the geometry.
        /// </summary>
        public GeometryElement GetTransformed(Transform t) => this;
        public IEnumerator<GeometryObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public partial class GeometryInstance : GeometryObject
    {
        /// <summary>
        /// Always empty here, whereas Revit returns the instance's geometry placed in model
        /// coordinates.
        /// </summary>
        public GeometryElement GetInstanceGeometry() => new GeometryElement();
        /// <summary>
        /// Always empty here, whereas Revit returns the symbol's geometry in the family's own
        /// coordinates.
        /// </summary>
        public GeometryElement GetSymbolGeometry() => new GeometryElement();
    }

    public partial class Solid : GeometryObject
    {
        public double Volume { get; internal set; }
        public double SurfaceArea { get; internal set; }
        public FaceArray Faces { get; } = new FaceArray();
        public EdgeArray Edges { get; } = new EdgeArray();
        internal static Solid Box(BoundingBoxXYZ b)
        {
            var d = b.Max - b.Min;
            var s = new Solid { Volume = d.X * d.Y * d.Z, SurfaceArea = 2 * (d.X * d.Y + d.Y * d.Z + d.X * d.Z), Corners = { b.Min, b.Max } };
            foreach (var (n, area) in new[] { (XYZ.BasisZ, d.X * d.Y), (XYZ.BasisZ * -1, d.X * d.Y), (XYZ.BasisX, d.Y * d.Z), (XYZ.BasisX * -1, d.Y * d.Z), (XYZ.BasisY, d.X * d.Z), (XYZ.BasisY * -1, d.X * d.Z) })
                s.Faces.Append(new PlanarFace { FaceNormal = n, Area = area });
            return s;
        }
    }

    public abstract partial class Face : GeometryObject
    {
        public double Area { get; internal set; }
        public EdgeArrayArray EdgeLoops { get; } = new EdgeArrayArray();
        /// <summary>
        /// The uv argument is ignored: a planar face returns its stored normal and any other face
        /// returns BasisZ, whereas Revit computes the normal at that point on the face.
        /// </summary>
        public XYZ ComputeNormal(UV uv) => (this as PlanarFace)?.FaceNormal ?? XYZ.BasisZ;
    }
    public partial class PlanarFace : Face { public XYZ FaceNormal { get; internal set; } = XYZ.BasisZ; public XYZ Origin { get; internal set; } = XYZ.Zero; }
    public partial class UV { public UV(double u, double v) { U = u; V = v; } public double U { get; } public double V { get; } }

    public partial class Edge : GeometryObject
    {
        internal Curve curve;
        public Curve AsCurve() => curve;
        public double ApproximateLength => curve?.Length ?? 0;
        public IList<XYZ> Tessellate() => new List<XYZ> { curve.GetEndPoint(0), curve.GetEndPoint(1) };
    }

    public abstract partial class Curve : GeometryObject
    {
        protected XYZ a, b;
        public double Length => a.DistanceTo(b);
        public XYZ GetEndPoint(int i) => i == 0 ? a : b;
        public IList<XYZ> Tessellate() => new List<XYZ> { a, b };
        /// <summary>
        /// Always true in this stub, whereas Revit curves can be unbound, and then this is false.
        /// </summary>
        public bool IsBound => true;
    }
    public partial class Line : Curve
    {
        public static Line CreateBound(XYZ p, XYZ q) => new Line { a = p, b = q };
        public XYZ Origin => a;
    }

    public partial class ApiArray<T> : IEnumerable<T>
    {
        readonly List<T> items = new List<T>();
        public void Append(T t) => items.Add(t);
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public T get_Item(int i) => items[i];
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
    public partial class FaceArray : ApiArray<Face> { }
    public partial class EdgeArray : ApiArray<Edge> { }
    public partial class EdgeArrayArray : ApiArray<EdgeArray> { }
    public partial class CurveArray : ApiArray<Curve> { }

    public abstract partial class Location { }
    public partial class LocationCurve : Location { internal LocationCurve(Curve c) { Curve = c; } public Curve Curve { get; } }
}

namespace Autodesk.Revit.DB
{
    public partial class Point : GeometryObject { public XYZ Coord { get; internal set; } = XYZ.Zero; }
}
namespace Autodesk.Revit.DB.Mechanical { public class Duct : Element { } }
namespace Autodesk.Revit.DB.Plumbing { public class Pipe : Element { } }
namespace Autodesk.Revit.DB.Electrical { public class Wire : Element { } }
namespace Autodesk.Revit.DB.Analysis { public class EnergyAnalysisDetailModel : Element { } }
