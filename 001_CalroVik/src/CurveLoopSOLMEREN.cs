/*
 * Tests whether a point lies inside a closed contour of curves by flattening everything onto the
 * plane of the face and counting how many edges a ray from the point crosses.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace SOLMEREN
{
    public static class CurveLoopSOLMEREN
    {
        // лежит ли точка внутри контура из кривых на плоскости грани (луч вдоль оси плоскости пересекает контур нечетное число раз)
        public static bool IsPointInsidePanel(List<Curve> curves, XYZ point, Face face)
        {
            XYZ n = face.ComputeNormal(new UV(0.5, 0.5));
            // The coordinate along the largest component of the face normal is dropped. This keeps
            // vertical faces from collapsing into a line; a wall facing X, for example, is
            // projected onto (Y, Z).
            Func<XYZ, UV> onPlane = Math.Abs(n.Z) >= Math.Abs(n.X) && Math.Abs(n.Z) >= Math.Abs(n.Y) ? (Func<XYZ, UV>)(p => new UV(p.X, p.Y))
                : Math.Abs(n.Y) >= Math.Abs(n.X) ? (Func<XYZ, UV>)(p => new UV(p.X, p.Z)) : (p => new UV(p.Y, p.Z));
            UV pt = onPlane(point);
            bool inside = false;
            foreach (Curve curve in curves)
            {
                IList<XYZ> points = curve.Tessellate();
                for (int i = 1; i < points.Count; i++)
                {
                    UV a = onPlane(points[i - 1]), b = onPlane(points[i]);
                    if ((a.V > pt.V) != (b.V > pt.V) && pt.U < a.U + (pt.V - a.V) * (b.U - a.U) / (b.V - a.V))
                        inside = !inside;
                }
            }
            return inside;
        }
    }
}
