/*
 * Measures element geometry, saves text to files, converts Revit parameter values from internal
 * feet-based units to metric, and finds the element a Part was cut from. DeltaY and GetAreaOpening
 * tessellate solid edges into coordinate lists; DeltaY turns the Y spread into millimetres. The
 * save methods take a path from a dialog or from the caller, and each overwrites the file with
 * UTF-8 text. The FootToMetres family reads a parameter's raw double and scales it by the
 * parameter's spec type. GetParentBuiltIn and GetParentElement walk host ids from a Part up
 * through nested parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;

using Autodesk.Revit.UI;
using SOLMEREN;
using System.Windows.Forms;
using Autodesk.Revit.DB.Electrical;

namespace SOLMEREN

{
    public partial class Class1
    {
        /// <summary>
        /// Tessellates every edge of each solid and converts the Y span (max minus min) from feet
        /// to millimetres by 304.8. Each solid overwrites deltaY, so with several solids the last
        /// one with edges decides the result. Example: Y values from 1.0 to 3.5 ft give 2.5 × 304.8
        /// = 762 mm. If no solid has edges, 0 is returned.
        /// </summary>
        public static Double DeltaY(Element elem)
        {
            Autodesk.Revit.DB.Options options1 = elem.Document.Application.Create.NewGeometryOptions();
            if (options1 != null)
            {
                options1.ComputeReferences = true;
            }
            double deltaZ = 0;
            double deltaY = 0;
      
            Autodesk.Revit.DB.Options opt = new Autodesk.Revit.DB.Options();
            // Geometry is read with a default Options object. Top-level solids appear here
            // directly, while family instances usually expose their solids through a
            // GeometryInstance, which the fallback below handles.
            GeometryElement geomElem = elem.get_Geometry(opt);
         
            foreach (GeometryObject geomObj in geomElem)
            {
                Solid solid = geomObj as Solid;
                if (null != solid)
                {
                    List<double> listZ = new List<double>();
                    List<double> listX = new List<double>();
                    List<double> listY = new List<double>();
                    foreach (Edge geomEdge in solid.Edges)
                    {
                        foreach (XYZ xyz in geomEdge.Tessellate())
                        {
                            listZ.Add(xyz.Z);
                            listY.Add(xyz.Y);
                            listX.Add(xyz.X);
                        }
                    }
                    // Max and Min throw on an empty list, so a solid without edges is skipped
                    // rather than crashing.
                    if (0 != listZ.Count)
                    {
                        deltaZ = Math.Abs(listZ.Max() - listZ.Min())*304.8;
                       
                    }
                    if (0 != listY.Count)
                    {
                        deltaY = Math.Abs(listY.Max() - listY.Min()) * 304.8; ;
                    }
                    listZ.Clear();
                    listX.Clear();
                    listY.Clear();
                   
                }
            }
            // deltaZ is only a trigger: when no top-level solid gave a vertical span, the Y span
            // is taken from the instances' symbol geometry. SymbolGeometry is in the family's own
            // coordinates, so the instance's rotation is not applied to that span.
            if (deltaZ == 0) 
            {
                foreach (GeometryObject geomObj in geomElem)
                {
                    GeometryInstance geomInst = geomObj as GeometryInstance;

                    if (null != geomInst)
                    {
                        GeometryElement instGeomElem = geomInst.SymbolGeometry;
                        foreach (GeometryObject instObj in instGeomElem)
                        {
                            Solid instSolid = instObj as Solid;
                            // Non-solid objects in the symbol geometry, such as curves or points,
                            // are skipped.
                            if (instSolid == null) continue;
                            if (null != instSolid)
                            {

                                List<double> listZ = new List<double>();
                                List<double> listX = new List<double>();
                                List<double> listY = new List<double>();
                                foreach (Edge geomEdge in instSolid.Edges)
                                {
                                    foreach (XYZ xyz in geomEdge.Tessellate())
                                    {
                                        listZ.Add(xyz.Z);
                                        listY.Add(xyz.Y);
                                        listX.Add(xyz.X);
                                    }
                                }
                                if (0 != listZ.Count)
                                {
                                    deltaZ = Math.Abs(listZ.Max() - listZ.Min()) * 304.8;

                                }
                                if (0 != listY.Count)
                                {
                                    deltaY = Math.Abs(listY.Max() - listY.Min()) * 304.8; ;
                                }
                                listZ.Clear();
                                listX.Clear();
                                listY.Clear();
                            }
                        }
                    }

                }
            }

            return deltaY;
        }
        /// <summary>
        /// Walks the edges of each top-level solid and gathers their tessellated points. It shows a
        /// modal message before the scan and another for every cyclic edge, which blocks Revit
        /// until each one is dismissed.
        /// </summary>
        public static Double GetAreaOpening(Element elem)
        {
            Autodesk.Revit.DB.Options options1 = elem.Document.Application.Create.NewGeometryOptions();
            if (options1 != null)
            {
                options1.ComputeReferences = true;
            }
            double ly1 = 0;
            Autodesk.Revit.DB.Options opt = new Autodesk.Revit.DB.Options();
            GeometryElement geomElem = elem.get_Geometry(opt);
            System.Windows.Forms.MessageBox.Show("geomEdge");
            foreach (GeometryObject geomObj in geomElem)
            {
                Autodesk.Revit.DB.Solid solid = geomObj as Autodesk.Revit.DB.Solid;
                if (null != solid)
                {
                    List<double> listZ = new List<double>();
                    List<double> listX = new List<double>();
                    List<double> listY = new List<double>();
                    foreach (Autodesk.Revit.DB.Edge geomEdge in solid.Edges)
                    {
                        // AsCurve is checked first so that IsCyclic and Tessellate are only
                        // reached for edges that yield a curve.
                        if (geomEdge.AsCurve() != null)
                        {
                            if (geomEdge.AsCurve().IsCyclic)
                            {
                                // ApproximateLength is in internal feet, so the shown number is
                                // not in millimetres.
                                System.Windows.Forms.MessageBox.Show("geomEdge=" + geomEdge.ApproximateLength.ToString());
                            }
                            foreach (XYZ xyz in geomEdge.Tessellate())
                            {
                                listZ.Add(xyz.Z);
                                listY.Add(xyz.Y);
                                listX.Add(xyz.X);
                            }
                        }
                    }

                }
            }

            return ly1;
        }

        /// <summary>
        /// Asks for a .txt path and writes the text followed by a newline. A cancelled dialog
        /// leaves FileName empty, and the early return then skips writing.
        /// </summary>
        public static void SaveTextToFile(string text)
        {
            SaveFileDialog dlgSave = new SaveFileDialog();
            dlgSave.Filter = "Текстовый файл|*.txt";
            dlgSave.Title = "Сохранить информацию..";
            dlgSave.ShowDialog();
          
            string path = dlgSave.FileName;
            if (string.IsNullOrEmpty(path) | string.IsNullOrWhiteSpace(path)) return;

            // FileMode.Create truncates an existing file, so earlier contents are replaced, not
            // appended to.
            using (FileStream fstream = new FileStream(path, FileMode.Create))
            {
                // Encoding.UTF8 makes the writer emit a byte-order mark at the start of the file.
                StreamWriter sw = new StreamWriter(fstream, Encoding.UTF8);
                sw.WriteLine(text);

                // Closing the writer flushes its buffer into the stream; if the stream were closed
                // first, buffered text could be lost.
                sw.Close();
                fstream.Close();
                fstream.Dispose();

            }
        }
        /// <summary>
        /// Same write as SaveTextToFile, but the caller supplies the path. FileStream throws if the
        /// folder does not exist or the file is locked.
        /// </summary>
        public static void SaveTextToFilePath(string path, string text)
        {
           
            if (string.IsNullOrEmpty(path) | string.IsNullOrWhiteSpace(path)) return;

            using (FileStream fstream = new FileStream(path, FileMode.Create))
            {
                StreamWriter sw = new StreamWriter(fstream, Encoding.UTF8);
                sw.WriteLine(text);

                sw.Close();
                fstream.Close();
                fstream.Dispose();

            }
        }

        /// <summary>
        /// The dialog has no filter, so the user can pick any extension. The nested using also
        /// disposes the writer and stream if WriteLine throws.
        /// </summary>
        public static void SaveTextToFile1(string text)
        {
            SaveFileDialog dlgSave = new SaveFileDialog();
            dlgSave.Title = "Сохранить информацию..";
            dlgSave.ShowDialog();
            string path = dlgSave.FileName;
            if (string.IsNullOrEmpty(path) | string.IsNullOrWhiteSpace(path)) return;

            using (FileStream fstream = new FileStream(path, FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(fstream, Encoding.UTF8))
                {
                    sw.WriteLine(text);

                    sw.Close();
                    fstream.Close();
                    fstream.Dispose();
                }
            }
        }
        /// <summary> Конвертирует падуски в метры </summary>
        public static double FootToMetres(Parameter param)
        {
            // Lengths are multiplied by 0.3048, areas by its square and volumes by its cube, each
            // rounded to 6 places. Example: 10 ft² × 0.092903 = 0.92903 m². Other spec types
            // return the raw internal value, and a zero returns 0 before any type check.
            double scale = 0.3048;
            double value = param.AsDouble();
            if (value == 0) return 0;
            double footInMetres = 0.3048;
            ForgeTypeId type = param.Definition.GetDataType();
            if (type == SpecTypeId.Length)
                return Math.Round((value * scale), 6);
            if (type == SpecTypeId.Area)
                return Math.Round((value * Math.Pow(footInMetres, 2)), 6);
            if (type == SpecTypeId.Volume)
                return Math.Round((value * Math.Pow(footInMetres, 3)), 6);
            return value;
        }
        /// <summary> Конвертирует падуски в метры в управляемые параметры - по плану </summary>
        public static double FootToMetresMM(Parameter param, bool isMM)
        {
            // Lengths go to millimetres (× 304.8): a parameter named "толщина стенки", compared in
            // lower case, keeps 2 decimals, and all other lengths round to whole millimetres.
            // Example: 0.01 ft gives 3.048, returned as 3.05 or as 3.
            double scale = 0.3048;
            double value = param.AsDouble();
            
            if (value == 0) return 0;
            double result = -1;
            if (isMM)
                result = value;
            ForgeTypeId type = param.Definition.GetDataType();
            // A mass-per-length value is stored per foot, so dividing by 0.3048 gives the value
            // per metre. Example: 3 per ft / 0.3048 ≈ 9.84252 per m.
            if (type == SpecTypeId.MassPerUnitLength)
                return Math.Round((value / scale), 6);
            // Mass and piping mass are returned unscaled, only rounded.
            if (type == SpecTypeId.Mass || type == SpecTypeId.PipingMass)
                return Math.Round((value), 6);
            if (type == SpecTypeId.Length)
            {
                if (param.Definition.Name.ToLower() =="толщина стенки")
                   return Math.Round((value * 304.8), 2);
                return Math.Round((value*304.8), 0);
            }
                

            if (type == SpecTypeId.Area)
                return Math.Round((value * Math.Pow(scale, 2)), 6);
            // Dividing twice by 0.3048 changes a per-square-foot value to per square metre.
            if (type == SpecTypeId.MassPerUnitArea)
                return Math.Round((value / scale / scale), 6);
            if (type == SpecTypeId.Volume || type == SpecTypeId.ReinforcementVolume)
                return Math.Round((value * Math.Pow(scale, 3)), 6);
            // An unmatched spec type gives -1, or the raw value when isMM is true.
            return result;
        }

        /// <summary> Конвертирует падуски в метры в пользовательские параметры </summary>
        public static double FootToMetresForUserParams(Parameter param, bool isMM)
        {
            // Matches FootToMetresMM except that every length keeps 2 decimals in millimetres,
            // with no check on the parameter name.
            double scale = 0.3048;
            double value = param.AsDouble();

            if (value == 0) return 0;
            double result = -1;
            if (isMM)
                result = value;
            ForgeTypeId type = param.Definition.GetDataType();
            if (type == SpecTypeId.MassPerUnitLength)
                return Math.Round((value / scale), 6);
            if (type == SpecTypeId.Mass || type == SpecTypeId.PipingMass)
                return Math.Round((value), 6);
            if (type == SpecTypeId.Length)
            {
               
                    return Math.Round((value * 304.8), 2);
            }


            if (type == SpecTypeId.Area)
                return Math.Round((value * Math.Pow(scale, 2)), 6);
            if (type == SpecTypeId.MassPerUnitArea)
                return Math.Round((value / scale / scale), 6);
            if (type == SpecTypeId.Volume || type == SpecTypeId.ReinforcementVolume)
                return Math.Round((value * Math.Pow(scale, 3)), 6);
            return result;
        }
        /// <summary>
        /// elm must be a Part: the cast result is used directly, and First throws if the part has
        /// no source ids. When the host is itself a Part, the method recurses until it reaches a
        /// category other than parts. The out id is the immediate host's id, not the id of the
        /// element found by recursion, because the recursive id is discarded.
        /// </summary>
        private static BuiltInCategory GetParentBuiltIn(Element elm, out ElementId id)
        {
            Part part = elm as Part;
            Document doc = part.Document;
            ElementId hostId = part.GetSourceElementIds().First().HostElementId;
            Element parent = doc.GetElement(hostId);
            BuiltInCategory result = SetSOLMERENMain.GetBuiltInCategory(parent.Category);
            if (result == BuiltInCategory.OST_Parts)
            {
                result = GetParentBuiltIn(parent, out _);
            }
            id = parent.Id;
            return result;
        }
        /// <summary>
        /// Follows the first source id's host the same way, recursing through nested parts until it
        /// returns the first non-part ancestor.
        /// </summary>
        private static Element GetParentElement(Element elm)
        {
            Part part = elm as Part;
            Document doc = part.Document;
            ElementId hostId = part.GetSourceElementIds().First().HostElementId;
            Element parent = doc.GetElement(hostId);
            if (SetSOLMERENMain.GetBuiltInCategory(parent.Category) == BuiltInCategory.OST_Parts)
            {
                parent = GetParentElement(parent);
            }
            return parent;
        }
    }
}
