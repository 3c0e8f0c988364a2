/*
 * Computes a polygon's plan area from Revit points with the shoelace formula, ignoring Z and
 * converting square feet to square metres. Points are copied into a linked list, then each
 * consecutive pair and the closing last-to-first pair add a cross product.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace SOLMEREN
{
    public class PointXY
    {
        public double X { get; set; }
        public double Y { get; set; }
        public PointXY(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public class AreaXYZ
    {
        /// <summary>
        /// Вычисление площади полигона в плане по списку координат в футах, результат в м²
        /// </summary>
        /// <param name="xyzIn"></param>
        /// <returns></returns>
        public double GetAreaXYZ(List<XYZ> xyzIn)
        {

            LinkedList<PointXY> xy = new LinkedList<PointXY>();

            foreach (var i in xyzIn)
            {
                xy.AddLast(new PointXY(i.X, i.Y));
            }

            double area = 0;

            LinkedListNode<PointXY> pt = xy.First;
            // Stopping one short keeps pt.Next non-null and leaves pt on the last node for the
            // closing term.
            for (int i = 0; i < xy.Count - 1; i++)
            {
                area += (pt.Value.X * pt.Next.Value.Y)
                                        - (pt.Value.Y * pt.Next.Value.X);
                pt = pt.Next;
            }
            // pt is null only for empty input, which gives area 0.
            if (pt != null)
            {
                area += (pt.Value.X * xy.First.Value.Y)
                                        - (pt.Value.Y * xy.First.Value.X);
            }
            // Abs makes the result independent of winding direction.
            area = Math.Abs(area) / 2;
            // A 1 ft square gives 1 × 0.3048² ≈ 0.0929 m².
            return area * 0.3048 * 0.3048;
            
        }   
    }
}
