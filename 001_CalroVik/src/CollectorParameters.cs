/*
 * Measures Revit elements for a parameter collector: wall and floor areas, room wall surfaces,
 * element height and line-aligned bounding boxes, with internal square feet converted to square
 * metres. Most area methods read HOST_AREA_COMPUTED, temporarily delete inserts or openings,
 * regenerate, read the area again and roll back, so the difference is the area those elements cut
 * out and the model is left unchanged. WallInRoom drives this per room by summing side boundary
 * subfaces per host and calling CalculateWallOpeningArea for each one. CreateFloor rebuilds a
 * floor from its top face through CopyFloor, GetTopFace and GetCurveArrayFromEdgeArary. Methods
 * that open a Transaction need no transaction open in the document, while those using a
 * SubTransaction need the caller to already hold one.
 */
namespace SOLMEREN {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Remoting.Lifetime;
    using System.Text;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;

    internal partial class CollectorParameters {
        public StringBuilder CollectedParameters { get; private set; }

        /// <summary>
        /// Delegates the conversion to Class1.FootToMetresMM with true as the second argument, so
        /// what the flag selects is decided by that method.
        /// </summary>
        public static double FootToMetres(Parameter param) {
            return Class1.FootToMetresMM(param, true);


        }

        public static double FootToMetres1(Parameter param) {
            if (param.AsDouble() == 0d)
                return 0d;
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the built-in parameter as a raw double in internal units, or 0 when the element
        /// lacks it, so a caller cannot tell a missing parameter from a zero value.
        /// </summary>
        static double GetBuiltinfParameter(Element elem, BuiltInParameter bP) {
            Parameter p = elem.get_Parameter(bP);
            double area = 0;
            if (p != null) { area = p.AsDouble(); }
            return area;
        }

        /// <summary>
        /// Prefers the display string with units from AsValueString and falls back to the stored
        /// string when that is null, then passes the text to Class1.Only_Digital.
        /// </summary>
        public static string GetValueMassa(Parameter massa) {
            return Class1.Only_Digital(massa.AsValueString() ?? massa.AsString());
        }

        /// <summary>
        /// Returns the vertical extent of the element's solids in millimetres by tessellating every
        /// edge and multiplying the Z spread in feet by 304.8; for example, vertices from Z 0 to Z
        /// 10 ft give 3048. Each solid with edges overwrites deltaZ, so the result comes from the
        /// last such solid, and it is 0 when none has edges.
        /// </summary>
        public static double DeltaZ(Application app, Document doc, Element elem) {
            Options geomOptions = app.Create.NewGeometryOptions();
            if (geomOptions != null) {
                geomOptions.ComputeReferences = true;
            }

            double deltaZ = 0;

            Options opt = new Options();

            GeometryElement geomElem = elem.get_Geometry(opt);
            foreach (GeometryObject GeomObj in geomElem) {
                // Option 1 - Element is of type Wall, Floor, Roof, Ceiling Base, etc.
                Solid geomSolidtoEdit = GeomObj as Solid;
                if (null != geomSolidtoEdit) {
                    // The lists are created fresh for each solid, so one solid's vertices never
                    // mix into another's extent.
                    var lz = new List<double>();
                    var lx = new List<double>();
                    var ly = new List<double>();
                    foreach (Edge e in geomSolidtoEdit.Edges) {
                        // Tessellate returns points along curved edges as well as their ends, so
                        // an arched edge contributes the height of its interior points too.
                        IList<XYZ> verts = e.Tessellate();
                        foreach (XYZ v in verts) {
                            lz.Add(v.Z);
                            ly.Add(v.Y);
                            lx.Add(v.X);
                        }
                    }

                    if (lz.Count != 0)
                        deltaZ = Math.Abs(lz.Max() - lz.Min()) * 304.8;
                    if (lx.Count != 0) {
                        Math.Abs(lx.Max() - lx.Min());
                    }

                    if (ly.Count != 0) {
                        Math.Abs(ly.Max() - ly.Min());
                    }

                    if (lz.Count == 0)
                        continue;
                    lz.Clear();
                    lx.Clear();
                    ly.Clear();
                }
            }

            return deltaZ;
        }

        /// <summary>
        /// 0.092903 is the square of 0.3048 m per foot; for example, 100 sq ft times 0.092903 is
        /// 9.2903, which rounds to 9.29.
        /// </summary>
        public static double sqFootToSquareM(double sqFoot) {
            return Math.Round(sqFoot * 0.092903, 2);
        }

        /// <summary>
        /// Returns the room's net wall surface in square metres, which is the summed side boundary
        /// area minus the openings that belong to this room, and passes the gross sum out in
        /// sq_All. It returns 0 for a null room and -1 when any step throws, including the
        /// Transaction that CalculateWallOpeningArea starts, so no transaction may be open when it
        /// is called.
        /// </summary>
        public static double WallInRoom(Document doc, Room room, out double sq_All) {
            String text = string.Empty;
            sq_All = 0;
            double sq_Opening = 0d;
            SpatialElementBoundaryOptions op = new SpatialElementBoundaryOptions();
            // Finish measures boundaries at the finish faces of the bounding elements, and that is
            // the surface whose subface areas are summed below.
            op.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish;
            if (room != null) {
                try {
                    // Вычисляем геометрию границ помещения
                    SpatialElementGeometryResults results = new SpatialElementGeometryCalculator(doc, op)
                        .CalculateSpatialElementGeometry(room);

                    // Получаем геометрию помещения и обработаем ее грани
                    Dictionary<string, double> s = new Dictionary<string, double>();
                    // Areas are accumulated per host UniqueId because one wall can bound the room
                    // with several faces; for example, 40 and 15 sq ft from the same wall become a
                    // single entry of 55.
                    foreach (Face currentFace in results.GetGeometry().Faces) {
                        foreach (SpatialElementBoundarySubface sesbs in results.GetBoundaryFaceInfo(currentFace)) {
                            // Only side subfaces are kept, so top and bottom subfaces are left out
                            // of the wall sum.
                            if (sesbs.SubfaceType == SubfaceType.Side) {
                                HostObject wallorFloorHost = doc.GetElement(sesbs.SpatialBoundaryElement.HostElementId) as HostObject;

                                // Boundary elements whose host does not resolve to a HostObject
                                // are skipped.
                                if (wallorFloorHost != null) {
                                    double areaSubface = sesbs.GetSubface().Area;

                                    if (!s.ContainsKey(wallorFloorHost.UniqueId))
                                        s.Add(wallorFloorHost.UniqueId, areaSubface);
                                    else
                                        s[wallorFloorHost.UniqueId] += areaSubface;
                                }
                            }
                        }
                    }

                    // Keys are UniqueId strings, which doc.GetElement accepts directly, and each
                    // wall's opening area is computed once for this room.
                    foreach (var item in s.Keys) {
                        HostObject host = (HostObject)doc.GetElement(item);
                        double sqOpening = CalculateWallOpeningArea(host, room);
                        double areaSubface = s[item];
                        text += "Помещение " + room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString() + " : Wall " + host.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).AsString()
                                + " : opening " + sqFootToSquareM(sqOpening).ToString() + "Area_subface=" + sqFootToSquareM(areaSubface).ToString() + " m2\r\n";
                        // Both running sums are rounded to 0.01 m² per wall before being added, so
                        // the totals can differ slightly from rounding the raw sums.
                        sq_All += sqFootToSquareM(areaSubface);
                        sq_Opening += sqFootToSquareM(sqOpening);
                    }

                    text += "\r\n";
                } catch (Exception e) {
                    return -1;
                }
            }

            return sq_All - sq_Opening;
        }

        /// <summary>
        /// Measures what this room's doors and windows cut from the wall. It reads the wall area,
        /// deletes only the family instances that IsInRoom ties to this room, regenerates, reads
        /// the area again and rolls back. The result is in square feet: for example, a 200 sq ft
        /// wall with a 20 sq ft door reads 220 after the deletion, giving 20.
        /// </summary>
        static double CalculateWallOpeningArea(HostObject wall, Room room) {
            Document doc = wall.Document;
            double start_area = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();

            //делаем временные изменения
            Transaction tr = new Transaction(doc);
            tr.Start("Temp");
            // Удаляем из копии Wall все объекты вложенные в него, и относящиеся к данному помещению
            foreach (ElementId insert_id in wall.FindInserts(true, true, true, true)) {
                Element DelInsert = doc.GetElement(insert_id);
                if (DelInsert is FamilyInstance && IsInRoom(room, (FamilyInstance)DelInsert)) {
                    doc.Delete(insert_id);
                }
            }

            // Делаем регенирацию модели
            doc.Regenerate();

            double wallAreaGross = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            // Откатываем ВСЕ временные изменения
            FailureHandlingOptions failOpt = tr.GetFailureHandlingOptions();
            // Clearing failures after rollback discards the warnings raised by the temporary
            // deletions, so they are not reported when the changes are undone.
            failOpt.SetClearAfterRollback(true);
            tr.SetFailureHandlingOptions(failOpt);
            tr.RollBack();

            return wallAreaGross - start_area;
        }

        /// <summary>
        /// Checks Room, ToRoom and FromRoom in turn, so a door between two rooms counts for both of
        /// them; a null property just moves on to the next check.
        /// </summary>
        public static bool IsInRoom(Room room, FamilyInstance f) {
            ElementId roomId = room.Id;
            if (f.Room != null)
                if (f.Room.Id == roomId)
                    return true;
            if (f.ToRoom != null)
                if (f.ToRoom.Id == roomId)
                    return true;
            if (f.FromRoom != null)
                if (f.FromRoom.Id == roomId)
                    return true;
            return false;
        }

        /// <summary>
        /// Uses the same delete, regenerate, read and roll back measurement for every
        /// FamilyInstance insert regardless of room, inside a SubTransaction, so the caller must
        /// already have a Transaction open. count includes inserts that are not family instances
        /// and are left in place. wallAreaGross is the area in square feet with the instances
        /// removed.
        /// </summary>
        internal static double OpeningAreaForWall(Wall wall, out double wallAreaGross, out int count) {
            Document doc = wall.Document;
            double wallArea = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            SubTransaction tr = new SubTransaction(doc);
            tr.Start();
            count = wall.FindInserts(true, true, true, true).Count();
            foreach (ElementId insert_id in wall.FindInserts(true, true, true, true)) {
                Element DelInsert = doc.GetElement(insert_id);
                if (DelInsert is FamilyInstance) {
                    doc.Delete(insert_id);
                }
            }

            doc.Regenerate();
            wallAreaGross = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            tr.RollBack();
            return wallAreaGross - wallArea;
        }

        /// <summary>
        /// Counterpart for FaceWall that runs its own Transaction, so it must be called with no
        /// transaction open; it also clears failures after the rollback.
        /// </summary>
        static double OpeningAreaForWall(FaceWall wall, out double wallAreaGross, out int count) {
            Document doc = wall.Document;
            double wallArea = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            Transaction tr = new Transaction(doc);
            tr.Start("Temp");
            count = wall.FindInserts(true, true, true, true).Count();
            foreach (ElementId insert_id in wall.FindInserts(true, true, true, true)) {
                Element DelInsert = doc.GetElement(insert_id);
                if (DelInsert is FamilyInstance) {
                    doc.Delete(insert_id);
                }
            }

            doc.Regenerate();
            wallAreaGross = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            FailureHandlingOptions failOpt = tr.GetFailureHandlingOptions();
            failOpt.SetClearAfterRollback(true);
            tr.SetFailureHandlingOptions(failOpt);
            tr.RollBack();
            return wallAreaGross - wallArea;
        }

        // Удаление дверей во время транзакции и возвращение
        static double OpeningAreaDoors(FamilyInstance doors) {
            // Returns how much area this single instance cuts from its host in square feet, found
            // by deleting it and rolling back, or -1 when the deletion throws.
            Document doc = doors.Document;
            Element wall = doors.Host;
            double wallArea = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            Transaction tr = new Transaction(doc, "SOLMEREN");
            tr.Start();
            try {
                doc.Delete(doors.Id);
            } catch (Exception) {
                tr.RollBack();
                return -1;
            }

            doc.Regenerate();
            double wallAreaGross = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            FailureHandlingOptions failOpt = tr.GetFailureHandlingOptions();
            // SetClearAfterRollback returns the same options object, which is why its result can
            // be passed straight to SetFailureHandlingOptions.
            tr.SetFailureHandlingOptions(failOpt.SetClearAfterRollback(true));
            tr.RollBack();
            return wallAreaGross - wallArea;
        }

        /// <summary>
        /// Returns the floor's gross area in square metres, rounded to three decimals, by deleting
        /// the Opening elements hosted by this floor inside a SubTransaction, reading
        /// HOST_AREA_COMPUTED and rolling back; the caller must hold a Transaction. It returns -1
        /// when the parameter is missing or zero. If the deletion throws, a dialog is shown and the
        /// area is still read and returned.
        /// </summary>
        internal static double AreaBruttoForFloor(Element floor) {
            Document doc = floor.Document;
            Parameter p = floor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED);
            if (p != null) {
                if (p.AsDouble() != 0.0) {
                    // Собираем проемы внутри перекрытия
                    FilteredElementCollector coll = new FilteredElementCollector(doc);
                    // Every Opening in the document is collected and then filtered to those whose
                    // Host is this floor; openings without a Host are skipped.
                    ICollection<Element> interiorOpenings = coll.WhereElementIsNotElementType().OfClass(typeof(Opening)).ToElements();
                    SubTransaction tr = new SubTransaction(doc);
                    tr.Start();
                    List<ElementId> openingIds = new List<ElementId>();
                    try {
                        if (interiorOpenings.Count != 0) {
                            foreach (Element insert in interiorOpenings) {
                                Opening op = insert as Opening;
                                if (op != null && op.Host != null)
                                    if (op.Host.Id == floor.Id) {
                                        openingIds.Add(op.Id);
                                    }
                            }
                        }

                        // Regenerate runs only after a deletion, because with nothing removed the
                        // stored area is already current.
                        if (openingIds.Count != 0) {
                            doc.Delete(openingIds);
                            doc.Regenerate();
                        }
                    } catch (Exception e) {
                        TaskDialog.Show("SOLMEREN", "Ошибка в подсчете площади перекрытия" + Environment.NewLine);
                    }

                    var r = floor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                    tr.RollBack();
                    // For example, 1000 sq ft times 0.092903 gives 92.903 m².
                    return Math.Round(r * 0.092903, 3);
                }
            }

            return -1;
        }

        /// <summary>
        /// Builds a temporary floor from the outer loop of this floor's top face, reads the copy's
        /// area and rolls back. Because the copy has no inner loops, the area ignores holes. It
        /// returns square metres with factor 0.0929, so 100 sq ft gives 9.29, or -1 when the copy
        /// fails or has a missing or zero area. It opens its own Transaction, so none may be open
        /// when it is called.
        /// </summary>
        public static double CreateFloor(Floor floor) {
            using (Transaction tr = new Transaction(floor.Document)) {
                tr.Start("Временное копирование");
                Floor copyFloor = CopyFloor(floor);
                if (copyFloor != null)
                {
                    floor.Document.Regenerate();
                    if (copyFloor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED) != null) {
                        if (copyFloor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble() != 0.0) {
                            var floorSquare = Math.Round(copyFloor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble() * 0.0929, 3);

                            FailureHandlingOptions failOpt = tr.GetFailureHandlingOptions();
                            tr.SetFailureHandlingOptions(failOpt.SetClearAfterRollback(true));
                            tr.RollBack();
                            return floorSquare;
                        }
                    }

                    // On the -1 paths the using block disposes the transaction while it is still
                    // started, and disposal rolls it back, which removes the copy.
                    return -1;
                }

                return -1;
            }
        }

        public static double CreateWall(Wall wall) {
            using (Transaction tr = new Transaction(wall.Document)) {
                tr.Start("Временное копирование");
                Wall copyWall = CopyWall(wall);
                if (copyWall == null)
                    return -1;
                copyWall.Location.Move(new XYZ(0, 0, 10));
                tr.RollBack();


                wall.Document.Regenerate();
                return 10;
            }
        }

        // Копируем стены
        public static Wall CopyWall(Wall sourceWall) {
            // Builds a new wall from the edge curves of the source wall's solids through
            // Wall.Create with structural set to false; any exception from Wall.Create gives null.
            Wall newWall = null;
            List<Curve> curveArray = curveArrayGetFacesAndEdges(sourceWall);
            TaskDialog.Show("curveArray", curveArray.Count.ToString());

            try {
                newWall = Wall.Create(sourceWall.Document, curveArray, false);
            } catch (Exception) {
                return null;
            }

            return newWall;
        }

        public static List<Curve> curveArrayGetFacesAndEdges(Wall wall) {
            string outputstring = "";

            // Gathers the curve of every edge of every solid in the wall geometry into one flat
            // list, in the order the geometry yields them.
            List<Curve> list = new List<Curve>();
            Options opt = new Options();

            //  go through geometry
            foreach (GeometryObject Obj in wall.get_Geometry(opt)) {
                Solid s = Obj as Solid;

                //  solid has structure
                int counts = 0;
                double area = 0;
                foreach (Face f in s.Faces) {
                    counts++;
                    outputstring = outputstring + "Face " + counts + " area: " + f.Area + "\n";
                    area += f.Area;
                }

                outputstring = outputstring + "Number of faces: " + counts + "\n";
                outputstring = outputstring + "Total area: " + area + "\n";

                //  go through the edge list
                foreach (Edge edge in s.Edges) {
                    list.Add(edge.AsCurve());
                }
            }

            return list;
        }

        /// <summary>
        /// For an element with a bound location curve, such as a wall, returns a bounding box
        /// aligned with that line instead of the model axes. A frame is built with X along the
        /// line, Z vertical and Y as Z × X; the geometry is moved into that frame and boxed there,
        /// and the box Transform maps it back. It returns null for other locations, missing
        /// geometry, a mirrored or non-conformal frame, or a fallback with no points.
        /// </summary>
        public static BoundingBoxXYZ getAlignedBoundingBoxFromElement(Element elem) {
            BoundingBoxXYZ intersectingBoxXYZ = null;
            if (elem.Location is LocationCurve lc && lc.Curve.IsBound) {
                Options opt = new Options();
                GeometryElement geomElem = elem.get_Geometry(opt);

                if (geomElem != null) {
                    XYZ st = lc.Curve.GetEndPoint(0);
                    XYZ end = lc.Curve.GetEndPoint(1);
                    // The end point is given the start point's height so BasisX stays horizontal
                    // and the frame's Z axis is vertical.
                    end = new XYZ(end.X, end.Y, st.Z);
                    XYZ vecX = end - st;
                    XYZ vecY = XYZ.BasisZ;
                    Transform modelToElementTransform = Transform.Identity;
                    modelToElementTransform.Origin = st;
                    modelToElementTransform.BasisX = vecX.Normalize();
                    // For X along model +X, BasisZ × BasisX gives +Y; Z is then recomputed as X ×
                    // Y so that the three axes stay mutually perpendicular.
                    modelToElementTransform.BasisY = vecY.CrossProduct(modelToElementTransform.BasisX).Normalize();
                    modelToElementTransform.BasisZ = modelToElementTransform.BasisX.CrossProduct(modelToElementTransform.BasisY).Normalize();
                    if (!modelToElementTransform.IsConformal || 0.0 > modelToElementTransform.Determinant) {
                        return null;
                    }

                    // The inverse maps model points into the line-aligned frame, so the box of the
                    // transformed geometry holds local extents.
                    Transform ElementToModelTransform = modelToElementTransform.Inverse;
                    intersectingBoxXYZ = geomElem.GetTransformed(ElementToModelTransform).GetBoundingBox();
                    // A Max below Min means GetBoundingBox returned an empty box; the fallback
                    // tessellates solid edges, maps the points into the frame and takes the
                    // per-axis minimum and maximum.
                    if (intersectingBoxXYZ.Max.X < intersectingBoxXYZ.Min.X) {
                        List<XYZ> lst = new List<XYZ>();
                        foreach (Solid solid in geomElem.OfType<Solid>()) {
                            foreach (Edge edge in solid.Edges) {
                                lst.AddRange(edge.Tessellate());
                            }
                        }

                        intersectingBoxXYZ = new BoundingBoxXYZ();
                        lst = lst.Select(pt => ElementToModelTransform.OfPoint(pt)).ToList();
                        if (lst.Any()) {
                            intersectingBoxXYZ = new BoundingBoxXYZ();
                            intersectingBoxXYZ.Max = new XYZ(lst.Max(pt => pt.X), lst.Max(pt => pt.Y), lst.Max(pt => pt.Z));
                            intersectingBoxXYZ.Min = new XYZ(lst.Min(pt => pt.X), lst.Min(pt => pt.Y), lst.Min(pt => pt.Z));
                        } else {
                            return null;
                        }
                    }

                    // Prefixing the frame to the box Transform places the local box back in model
                    // space, aligned with the element.
                    intersectingBoxXYZ.Transform = modelToElementTransform.Multiply(intersectingBoxXYZ.Transform);
                    return intersectingBoxXYZ;
                }
            }

            return null;
        }

        /// <summary>
        /// Picks the highest planar face whose normal has X and Y within 1e-9 of zero, comparing
        /// the Z of the face origins. Faces pointing up or down both qualify, so the highest
        /// horizontal face wins. If no face is horizontal, it falls back to the largest planar
        /// face, and it returns null when there is no planar face.
        /// </summary>
        public static PlanarFace GetTopFace(Solid solid) {
            PlanarFace res = null;
            FaceArray faces = solid.Faces;
            double maxArea = 0.0;
            foreach (object obj in faces) {
                PlanarFace f = obj as PlanarFace;
                if (null != f) {
                    if (Math.Abs(f.FaceNormal.X - 0) < 1e-9
                        && Math.Abs(f.FaceNormal.Y - 0) < 1e-9) {
                        if (null == res || res.Origin.Z < f.Origin.Z) {
                            res = f;
                        }
                    }
                }
            }

            if (res == null) {
                foreach (object obj in faces) {
                    PlanarFace f = obj as PlanarFace;
                    if (f != null && f.Area > maxArea) {
                        maxArea = f.Area;
                        res = f;
                    }
                }
            }

            return res;
        }

        // copy Floor
        public static Floor CopyFloor(Floor sourceFloor) {
            // Works on the first solid in the floor geometry, since every branch inside returns.
            // It takes the top face, uses its longest edge loop as the boundary, and creates a
            // floor with the same type and level from that loop alone. It returns null when there
            // is no solid, no top face, no loop, or when Floor.Create throws.
            foreach (GeometryObject Obj in sourceFloor.get_Geometry(new Options())) {
                Solid s = Obj as Solid;
                if (s != null) {
                    PlanarFace pFace = GetTopFace(s);
                    if (pFace == null) {
                        return null;
                    }

                    //  we need to create the floor 
                    //  the flooredge should equal to the longest edge inside it
                    if (pFace.EdgeLoops.IsEmpty) {
                        return null;
                    }

                    // The loop with the greatest total length is taken as the outer boundary; for
                    // example, loops of 120 ft and 16 ft select the 120 ft one.
                    int maxLoopEdgeIndex = 0;

                    double maxLengthInEdges = 0.0;
                    for (int i = 0; i < pFace.EdgeLoops.Size; i++) {
                        EdgeArray edgeLoop = pFace.EdgeLoops.get_Item(i);

                        double totalLength = 0;
                        for (int j = 0; j < edgeLoop.Size; j++) {
                            Edge loopEdge = edgeLoop.get_Item(j);

                            totalLength += loopEdge.ApproximateLength;
                        }

                        if (totalLength > maxLengthInEdges) {
                            maxLengthInEdges = totalLength;
                            maxLoopEdgeIndex = i;
                        }
                    }

                    CurveArray curveList = GetCurveArrayFromEdgeArary(pFace.EdgeLoops.get_Item(maxLoopEdgeIndex));
                    int j2 = 0;
                    List<Curve> borderCurveList = new List<Curve>();
                    // The CurveArray is copied into a List because CurveLoop.Create takes an
                    // IList<Curve>.
                    while (j2 < curveList.Size) {
                        borderCurveList.Add(curveList.get_Item(j2));
                        j2++;
                    }
                    CurveLoop borderCurveLoop = CurveLoop.Create(borderCurveList);

                    List<CurveLoop> borderCurveLoopList = new List<CurveLoop>();
                    borderCurveLoopList.Add(borderCurveLoop);

                    try {
                        // 这里有一个问题，如果采用CurveArray 顶部的边缘，不能有洞口，否则会生成错误的地板。
                        // 如果使用CurveLoop 则没有问题
                        return Floor.Create(sourceFloor.Document, borderCurveLoopList, sourceFloor.GetTypeId(), sourceFloor.LevelId); ;
                    } catch (Exception) {
                        return null;
                    }
                }
            }

            return null;
        }

        //  copy EdgeArray to CurveArray
        static CurveArray GetCurveArrayFromEdgeArary(EdgeArray edgeArray) {
            // Keeps the edge order of the loop, so the curves come out in the same sequence the
            // face stores them.
            CurveArray ret = new CurveArray();

            foreach (Edge edge in edgeArray) {
                Curve c = edge.AsCurve();
                ret.Append(c);
            }

            return ret;
        }
    }
}
