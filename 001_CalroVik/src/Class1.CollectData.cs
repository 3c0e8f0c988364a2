/*
 * Builds a plain-text list of "name=value" lines describing one Revit element, for the case where
 * a single layer thickness (in millimetres) is supplied alongside it. Internal Revit lengths,
 * areas and volumes in feet are converted to millimetres, square metres and cubic metres. The
 * branch taken depends on the element's built-in category: roofs, walls, floors, ceilings and
 * structural foundations each have their own rules, and any other category is passed to
 * CollectParametersOfElement. After the category section, the code can append a mass computed from
 * the supplied layer's structural material, then the IfcGuid, then whatever
 * GetUserParameterFromFile returns. The act value (set or copy) decides whether some computed
 * values get an "&*" suffix and whether the more expensive geometric calculations run at all.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.UI.Events;
using Microsoft.Win32;
using System.Windows;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.Exceptions;
using System.Windows.Interop;
using File = System.IO.File;
using Button = System.Windows.Controls.Button;
using Parameter = Autodesk.Revit.DB.Parameter;
using System.Diagnostics;
using System.Windows.Controls;


namespace SOLMEREN
{
    public partial class Class1
    {
        /// <summary>
        /// Returns the assembled text, or "-1" when the category is not handled. LayerWidth is the
        /// layer thickness as text; it is treated as millimetres, because volumes are formed as
        /// width / 1000 times an area in square metres. csl is optional and only feeds the
        /// layer-mass block near the end. For floors and walls in copy mode, st_param equal to "1"
        /// switches on the opening and gross-area calculations that set mode always runs.
        /// </summary>
        public static string CollectParametersForSOLMEREN_multy(ExternalCommandData cData, Element elem, CompoundStructureLayer csl, string LayerWidth, string st_param, Action act)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            Document curDoc = cData.Application.ActiveUIDocument.Document;
            // bic drives the whole category branch below, and it may be replaced for a Part by the
            // category of the Part's source host.
            BuiltInCategory bic = SetSOLMERENMain.GetBuiltInCategory(elem.Category);
            string catname = bic.ToString();
            string dataColumn = string.Empty;
            string s = string.Empty;
            string errorsList = string.Empty;
            // Conversion factors from Revit's internal feet: 0.3048 m per foot, its square
            // 0.09290304 m² per square foot and its cube 0.028316846592 m³ per cubic foot. The
            // literal 304.8 used further down is footToM * 1000, so 10 ft becomes 3048 mm.
            double footToM = 0.3048;
            double sqFootToM = 0.09290304;
            double cubeFootToM = 0.028316846592;
            LayerWidth = Only_Digital(LayerWidth);
            bool checkData = false;
            // With no usable width there is nothing to multiply areas by. The whole request is
            // then delegated to CollectParametersForSOLMEREN, which receives true and the same
            // st_param and act, and none of the code below runs.
            if (string.IsNullOrEmpty(LayerWidth))
            {
                return CollectParametersForSOLMEREN(cData, elem, true, st_param, act);
            }

            StringBuilder result = new StringBuilder();
            // The full parameter collection is fetched once and later searched by lower-cased
            // exact name in the roof, ceiling and foundation branches. Select_Parameter and
            // GetParametersList are used for the other lookups.
            var allParams = Get_All_Param_Elem(curDoc, elem, out dataColumn);

            // A Part built from exactly one source element is classified by that source's host
            // category. A wall Part therefore follows the wall rules, while a Part with several
            // sources keeps OST_Parts and falls through to CollectParametersOfElement.
            if (bic == BuiltInCategory.OST_Parts)
            {
                var el = (elem as Part);
            
                var idList = el.GetSourceElementIds();
                if (idList.Count == 1)
                {
                    // Only the first LinkElementId is read, and its HostElementId is the element
                    // looked up in the current document.
                    ElementId idEl = idList.First().HostElementId;
                    bic = SetSOLMERENMain.GetBuiltInCategory(curDoc.GetElement(idEl).Category);
                }
            }

            // Roof section: appends slope, horizontal projection area, area, thickness, volume and
            // quantity, in that order.
            if (bic == BuiltInCategory.OST_Roofs)
            {
                try
                {
                    // The slope keeps only what Only_Digital extracts from the formatted value
                    // string. The key is written even when uslovie rejects the parameter, leaving
                    // the value empty.
                    Parameter angle = Select_Parameter(elem, "уклон");
                    result.Append("\nУклон=");
                    if (uslovie(angle))
                    {
                        result.Append(Only_Digital(angle.AsValueString()));
                    }

                    double surface = 0;
                    // These LINQ queries are deferred, so each Count() and First() re-enumerates
                    // allParams. An exact lower-cased name match is required, meaning "площадь"
                    // does not match "площадь горизонтальной проекции".
                    var fParameters1 = from Parameter p in allParams
                                       where p.Definition.Name.ToLower() == ("площадь")
                                       select p;
                    var fParameters2 = from Parameter p in allParams
                                       where p.Definition.Name.ToLower() == ("площадь горизонтальной проекции")
                                       select p;
                    result.Append("\nПлощадь горизонтальной проекции=");
                    bool projectionFound = false;
                    if (fParameters2.Count() != 0)
                    {
                        // In practice the test that decides here is whether the value is non-zero;
                        // a zero projection area counts as missing and falls to the bounding box.
                        if (!string.IsNullOrWhiteSpace(fParameters2.First().AsDouble().ToString())
                            && fParameters2.First().AsDouble() != 0)
                        {
                            // Square feet to square metres rounded to six places, so 100 ft² is
                            // written as 9.290304.
                            var sf = fParameters2.First().AsDouble() * sqFootToM;
                            sf = Math.Round(sf, 6);
                            result.Append(sf);
                            projectionFound = true;
                        }
                    }
                    // Fallback projection area is the X by Y footprint of the element's bounding
                    // box in the active view. For example, a 10 ft by 20 ft box gives 200 ft²,
                    // written as 18.580608 m². When the element has no box in that view, the
                    // NullReferenceException is caught below and the rest of the roof lines are
                    // not written.
                    if (!projectionFound)
                    {
                        Autodesk.Revit.DB.View view = curDoc.ActiveView;
                        var bbx = elem.get_BoundingBox(view);

                        XYZ p0 = bbx.Max;
                        XYZ p1 = bbx.Min;

                        result.Append(Math.Round(Math.Abs((p0.X - p1.X) * (p0.Y - p1.Y)) * 0.3048 * 0.3048, 6));
                    }
                    result.Append("\nПлощадь=");

                    bool areaFound = false;
                    if (fParameters1.Count() != 0)
                    {
                        if (!string.IsNullOrWhiteSpace(fParameters1.First().AsDouble().ToString())
                            && fParameters1.First().AsDouble() != 0)
                        {
                            surface = fParameters1.First().AsDouble() * sqFootToM;
                            surface = Math.Round(surface, 6);
                            result.Append(surface);
                            areaFound = true;
                        }
                    }
                    // When no non-zero "площадь" parameter exists, the computed host area is used
                    // instead. If that built-in parameter is absent too, surface stays 0 and "0"
                    // is written.
                    if (!areaFound)
                    {
                        if (elem.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED) != null)
                        {
                            surface = elem.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble() * Math.Pow(footToM, 2);
                        }
                        result.Append(Math.Round(surface, 6));
                    }
                    double width = System.Convert.ToDouble(LayerWidth);

                    result.Append("\nТолщина=" + LayerWidth);


                    // Volume is thickness in mm divided by 1000, times area in m². For example,
                    // 200 mm on 18 m² gives 3.6.
                    result.Append("\nОбъем=" + Math.Round((width / 1000) * surface, 6).ToString());
                    Parameter quantity_side = Select_Parameter(elem, "количество");
                    result.Append("\nКоличество=");
                    if (uslovie(quantity_side))
                    {
                        // When AsValueString yields null, the raw string value is used instead
                        // before Only_Digital filters it.
                        result.Append(Only_Digital(quantity_side.AsValueString() ?? quantity_side.AsString()));
                    }
                    else
                    {
                        // Quantity defaults to 1 whenever no acceptable "количество" parameter
                        // exists.
                        result.Append("1");
                    }
                }
                catch (System.NullReferenceException)
                {
                    // Swallowing the exception keeps whatever lines were already appended, so a
                    // partial roof section is still returned together with the IfcGuid and user
                    // parameters.
                    errorsList += string.Empty;
                }
                catch (System.InvalidOperationException)
                {
                    errorsList += string.Empty;
                }
            }
            else if (bic == BuiltInCategory.OST_Walls)
            {
                try
                {
                    double height = 0, volume = 0, heightTemp = 0;
                    double bruttoArea = 0, s1 = 0;
                    // The returned list is read by position, so the order of these 18 names must
                    // match the indexes 0 to 17 assigned just below. Any entry can be null when
                    // the element lacks that parameter, which is why each use checks for null.
                    var parameters = GetParametersList(new string[]{
                    "площадь", "площадь брутто", "объем брутто", "количество проемов",
                    "площадь конструкций опалубки", "площадь конструкций опалубки нетто",
                            "количество", "глубина котлована", "высота",
                    "количество арматуры", "высота этажа", "зависимость снизу",
                    "зависимость сверху", "длина", "масса арматуры", "масса",
                    "площадь основания", "базовая зависимость"

                    },
                       elem);
                    Parameter area_side = parameters[0];
                    Parameter brutto1 = parameters[1];
                    Parameter brutto2 = parameters[2];
                    Parameter numbers_of_window = parameters[3];
                    Parameter Area_formwork_system = parameters[4];
                    Parameter Area_formwork2 = parameters[5];
                    Parameter quantity_side = parameters[6];
                    Parameter pit_depth = parameters[7];
                    Parameter height_side = parameters[8];
                    Parameter amountReinforcement = parameters[9];
                    Parameter floor_height = parameters[10];
                    Parameter DepInferior = parameters[11];
                    Parameter DepSuperior = parameters[12];
                    Parameter length_side = parameters[13];
                    Parameter mass_armatura = parameters[14];
                    Parameter mass_material = parameters[15];
                    Parameter area_base = parameters[16];
                    Parameter base_dependense = parameters[17];
                    int amountRebar = 0;

                    // GetRebarHostData returns null for elements that cannot host rebar, and the
                    // count then stays 0. The count only matters for the copy-mode rebar mass
                    // fallback.
                    var rebarHostData = RebarHostData.GetRebarHostData(elem);
                    if (rebarHostData != null)
                        amountRebar = rebarHostData.GetRebarsInHost().Count();

                    // Height is held in millimetres. The order of sources is the "высота"
                    // parameter (10 ft gives 3048), then the aligned bounding box Z extent times
                    // 304.8, then DeltaZ rounded to whole units.
                    if (height_side != null)
                    {
                        height = Math.Round(height_side.AsDouble() * footToM * 1000, 2);
                    }
                    else
                    {
                        var boundingBox = getAlignedBoundingBoxFromElement(elem);
                        if (boundingBox != null)
                        {
                            height = Math.Round((boundingBox.Max.Z - boundingBox.Min.Z) * 304.8, 2);
                        }
                        else
                        {
                            height = Math.Round(DeltaZ(elem), 0);
                        }
                    }

                    // For multi-layer walls, the width of every layer whose function is Structure
                    // is appended in millimetres to the same "Толщина базового слоя" line.
                    if (SetSOLMERENMain.IsMultiLayers(curDoc, elem, out var layers))
                    {
                        result.Append("\nТолщина базового слоя=");
                        foreach (var layer in layers)
                        {
                            if (layer.Function == MaterialFunctionAssignment.Structure)
                            {
                                result.Append(Math.Round((layer.Width * 304.8), 6));
                            }
                        }
                    }
                    result.Append("\nКоличество арматуры=");
                    if (amountReinforcement != null)
                    {
                        result.Append(amountReinforcement.AsDouble());
                    }


                    // Floor height prefers the parameter. Otherwise it is the difference between
                    // the top and base level elevations, and when that cannot be formed it falls
                    // back to the wall height computed above.
                    result.Append("\nВысота этажа=");
                    if (floor_height != null)
                    {
                        result.Append(Math.Round(floor_height.AsDouble() * footToM * 1000, 2));
                    }
                    else
                    {
                        double elevation_level1 = 0;
                        double elevation_level2 = 0;
                        // The base level comes from "базовая зависимость" when that parameter
                        // exists, and otherwise from the built-in wall base constraint.
                        if (base_dependense != null)
                        {
                            Level level1 = curDoc.GetElement(base_dependense.AsElementId()) as Level;
                            if (level1 != null)
                            {
                                elevation_level1 = level1.Elevation;
                            }
                        }
                        else
                        {
                            Parameter pCurrentLevel = elem.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT);
                            if (pCurrentLevel != null &&
                                pCurrentLevel.AsElementId() != null)
                            {
                                elevation_level1 =
                                  ((Level)curDoc.GetElement(pCurrentLevel.AsElementId())).Elevation;
                            }
                        }



                        // A base level lying exactly at elevation 0 looks the same as "not found",
                        // so the "зависимость снизу" level is consulted in that case as well.
                        if (elevation_level1 == 0 && DepInferior != null)
                        {
                            Level level1 = curDoc.GetElement(DepInferior.AsElementId()) as Level;
                            if (level1 != null)
                            {
                                elevation_level1 = level1.Elevation;
                            }
                        }
                        if (DepSuperior != null)
                        {
                            Level level2 = curDoc.GetElement(DepSuperior.AsElementId()) as Level;
                            if (level2 != null)
                            {
                                elevation_level2 = level2.Elevation;
                            }
                        }
                        // Equal elevations, including both still being 0 because neither level was
                        // found, mean no usable level span, so the element height is written
                        // instead.
                        if (elevation_level1 == elevation_level2)
                        {
                            result.Append(Math.Round(height, 6));
                        }
                        else
                        {
                            // Level elevations are in feet, so a base at 0 and a top at 10 ft give
                            // 3048 mm. A zero or negative span falls back to the height, and if
                            // that is also 0 the line is left empty.
                            heightTemp = elevation_level2 - elevation_level1;
                            if (heightTemp > 0)
                            {
                                result.Append(Math.Round(heightTemp * 304.8, 2));
                            }
                            else
                            {
                                if (height != 0)
                                {
                                    result.Append(Math.Round(height, 0));
                                }
                            }
                        }
                    }
                    result.Append("\nВысота=");
                    if (height != 0)
                    {
                        result.Append(Math.Round(height, 0));
                    }
                    // heightTemp is reused here to hold the wall length in millimetres, taken from
                    // "длина" or else the curve length. The base-area calculation below depends on
                    // it being the length and not a height.
                    result.Append("\nДлина=");
                    if (length_side != null)
                    {
                        heightTemp = Math.Round((length_side.AsDouble() * footToM * 1000), 6);
                        result.Append(heightTemp);
                    }
                    else if (elem.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH) != null)
                    {
                        heightTemp = Math.Round((elem.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble() * footToM * 1000), 6);
                        result.Append(heightTemp);
                    }
                    result.Append("\nМасса арматуры=");
                    if (mass_armatura != null)
                    {
                        // The rebar mass parameter value is multiplied by 304.8 before rounding.
                        result.Append(Math.Round((mass_armatura.AsDouble() * 304.8), 6));
                    }
                    else if (act == Action.copy && amountRebar > 0)
                    {
                        result.Append("1");
                    }
                    result.Append("\nМасса=");

                    if (mass_material != null)
                    {

                        result.Append(Math.Round((mass_material.AsDouble() * 1000), 6));
                    }
                    else if (act == Action.copy)
                    {
                        // In copy mode, a missing mass parameter is replaced by
                        // GetMassFromDensity; set mode leaves the value empty.
                        double mass = GetMassFromDensity(elem);
                        result.Append(Math.Round(mass, 6));
                    }

                    result.Append("\nГлубина котлована=");
                    if (pit_depth != null)
                    {
                        result.Append(Only_Digital(pit_depth.AsValueString()));
                    }
                    result.Append("\nТолщина=" + LayerWidth);
                    result.Append("\nПлощадь основания=");
                    double layerThickness = 0, hostArea = 0;
                    layerThickness = System.Convert.ToDouble(LayerWidth);
                    if (area_base != null)
                    {
                        result.Append(Math.Round(area_base.AsDouble() * sqFootToM, 6));
                    }
                    else
                    {
                        // Base area is thickness in mm times length in mm over 1,000,000, giving
                        // m². For example, 250 mm by 6000 mm gives 1.5. Set mode tags this
                        // computed value with "&*".
                        if (heightTemp != 0 && Has_Only_Digital(LayerWidth) && layerThickness != 0)
                        {
                            if(act == Action.copy)
                                result.Append(Math.Round(((layerThickness * heightTemp) / 1000000), 6));
                            else
                                result.Append((Math.Round(((layerThickness * heightTemp) / 1000000), 6))+"&*");
                        }
                    }

                    // The computed host area in m² is the area used for the volume, for non-Part
                    // walls the net area s1, and the net formwork fallback.
                    if (elem.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED) != null)
                        hostArea = elem.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble() * Math.Pow(footToM, 2);

                    // Volume is host area times thickness in mm over 1000, so 15 m² at 250 mm
                    // gives 3.75 m³. It remains 0 when the thickness is 0, and the "Объем" line is
                    // then left empty.
                    if (layerThickness != 0)
                    {
                        volume = (hostArea * layerThickness) / 1000;

                    }

                    // Part path: gross area, gross volume, opening count and formwork are read
                    // from the Part's own parameters where available.
                    if (SetSOLMERENMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_Parts)
                    {
                        result.Append("\nПлощадь брутто=");
                        if (brutto1 != null)
                        {
                            // The assignment inside Append stores the gross area for the
                            // opening-area calculation further down.
                            result.Append(bruttoArea = Math.Round(brutto1.AsDouble() * sqFootToM, 6));
                        }
                        result.Append("\nОбъем брутто=");
                        if (brutto2 != null)
                        {
                            result.Append(Math.Round(brutto2.AsDouble() * cubeFootToM, 6));
                        }
                        result.Append("\nКоличество проемов=");

                        if (numbers_of_window != null)
                        {
                            result.Append(Only_Digital(numbers_of_window.AsValueString()));
                        }
                        else if (elem is Wall)
                        {
                            // Inside this Part branch the element is a Part, so this Wall test
                            // only applies when elem is also a Wall. The count of inserts found by
                            // FindInserts gets "&*" in set mode.
                            if (act == Action.copy)
                                result.Append(((Wall)elem).FindInserts(true, true, true, true).Count());
                            else
                                result.Append(((Wall)elem).FindInserts(true, true, true, true).Count()+"&*");
                        }
                        // s1 is the "площадь" value in m². It is used both as net area and,
                        // doubled for the two faces, as the net formwork fallback.
                        var plmax = area_side != null ? area_side.AsDouble() : 0;
                        s1 = Math.Round(plmax * sqFootToM, 6);
                        result.Append("\nПлощадь конструкций опалубки нетто=");
                        if (Area_formwork2 != null)
                        {
                            result.Append(Math.Round(Area_formwork2.AsDouble() * sqFootToM, 6));
                        }
                        else if (area_side != null)
                        {
                            result.Append(2 * s1);
                        }
                        result.Append("\nПлощадь конструкций опалубки=");
                        if (Area_formwork_system != null)
                        {
                            result.Append(Math.Round(Area_formwork_system.AsDouble() * sqFootToM, 6));
                        }
                    }

                    else
                    {
                        // Non-Part path: elem may still not be a Wall, in which case the gross
                        // values stay 0 and their lines stay empty.
                        Wall wall = elem as Wall;
                        double surface1 = 0, surface2 = 0;
                        int numberOfHoles = 0;
                        result.Append("\nПлощадь брутто=");
                        if (wall != null)
                        {
                            // OpeningAreaFor_Multy_WallCopy fills the gross area in ft², the
                            // second area and the hole count. It runs in set mode, or in copy mode
                            // only when st_param is "1". Otherwise surface1 is fixed at 1 ft² and
                            // numberOfHoles stays 0.
                            if (act == Action.@set || (act == Action.copy && st_param == "1"))
                            {
                                OpeningAreaFor_Multy_WallCopy(wall, out surface1, out surface2, out numberOfHoles);
                            }
                            else
                            {
                                surface1 = 1;
                            }
                            if (surface1 != 0)
                            {
                                // sqFootToSquareM converts ft² to m². The result is kept in
                                // bruttoArea for the opening-area line.
                                result.Append(bruttoArea = Math.Round(sqFootToSquareM(surface1), 6));
                                
                            }
                        }
                        result.Append("\nОбъем брутто=");






                        // Gross volume is gross area in m² times thickness in mm over 1000,
                        // written only when both are non-zero.
                        if (surface1 != 0 && layerThickness != 0)
                        {
                            var v = ((sqFootToSquareM(surface1) * layerThickness) / 1000);
                            result.Append(Math.Round(v,6));
                        }
                        result.Append("\nКоличество проемов=");

                        if (numbers_of_window != null)
                        {
                            result.Append(Only_Digital(numbers_of_window.AsValueString()));
                        }
                        else
                        {
                            // The hole count from the opening calculation is written, suffixed
                            // with "&*" in set mode.
                            if (act == Action.copy)
                                result.Append(numberOfHoles);
                            else
                                result.Append(numberOfHoles+"&*");
                        }

                        result.Append("\nПлощадь конструкций опалубки нетто=");

                        if (Area_formwork2 != null)
                        {
                            result.Append(Math.Round(Area_formwork2.AsDouble() * sqFootToM, 6));
                        }
                        else if (area_side != null)
                        {
                            // The net formwork fallback doubles the computed host area, not the
                            // "площадь" parameter value, although it is only taken when that
                            // parameter exists.
                            result.Append(2 * Math.Round(hostArea, 6));
                        }

                        result.Append("\nПлощадь конструкций опалубки=");
                        if (Area_formwork_system != null)
                        {
                            if (Area_formwork_system.AsDouble() != 0)
                            {
                                result.Append(Math.Round(Area_formwork_system.AsDouble() * sqFootToM, 6));
                            }
                        }
                        else if (surface1 != 0)
                        {
                            // Without a formwork parameter, gross formwork is twice the gross
                            // area, one for each face of the wall.
                            result.Append(Math.Round(sqFootToSquareM(surface1) * 2, 6));
                        }

                        // For non-Part walls, the computed host area overrides s1 so the opening
                        // area and "Площадь" use it.
                        if (hostArea != 0)
                        {
                            s1 = Math.Round(hostArea, 6);
                        }
                    }

                    checkData = false;

                    result.Append("\nПлощадь проемов=");
                    // Opening area is gross minus net when the difference exceeds a 1e-6 m²
                    // tolerance, and 0 otherwise; the "Наличие проемов" flag follows it. For
                    // example, 20 minus 17.5 gives 2.5 and "Да". When either area is 0, the line
                    // is left empty and the flag is "Нет".
                    if (s1 != 0 && bruttoArea != 0)
                    {
                        if (bruttoArea - s1 > 0.000001)
                        {
                            checkData = true;
                            result.Append(Math.Round((bruttoArea - s1), 6));
                        }
                        else
                        {
                            result.Append(0);
                        }
                    }
                    if (checkData)
                    {
                        result.Append("\nНаличие проемов=Да");
                    }
                    else
                    {
                        result.Append("\nНаличие проемов=Нет");
                    }

                    result.Append("\nПлощадь=");

                    // The value is written only when a "площадь" parameter exists, although for
                    // non-Part walls that value is the computed host area.
                    if (area_side != null)
                    {
                        result.Append(s1);
                    }

                    result.Append("\nОбъем=");

                    if (volume != 0)
                    {
                        result.Append(Math.Round(volume, 6));
                    }


                    result.Append("\nКоличество=");
                    if (quantity_side != null)
                    {

                        result.Append(Only_Digital(quantity_side.AsValueString()));
                    }
                    else
                    {
                        result.Append("1");
                    }
                }
                catch (System.Exception)
                {
                    // Any exception in the wall section is swallowed, and the lines appended so
                    // far are kept.
                    errorsList += string.Empty;
                }
            }
            else if (bic == BuiltInCategory.OST_Floors)
            {
                // Floor section, built entirely from Select_Parameter lookups accepted by uslovie,
                // with built-in fallbacks for the perimeter and the gross area.
                try
                {
                    double v2 = 0;

                    Parameter span = Select_Parameter(elem, "пролет");
                    result.Append("\nПролет=");
                    if (uslovie(span))
                    {
                        result.Append(Only_Digital(span.AsValueString()));
                    }

                    Parameter length = Select_Parameter(elem, "длина");
                    result.Append("\nДлина=");
                    if (uslovie(length))
                    {
                        // Lengths in feet become millimetres rounded to six places: feet times
                        // 0.3048 times 1000.
                        result.Append(Math.Round(length.AsDouble() * footToM * 1000, 6));
                    }
                    Parameter width = Select_Parameter(elem, "ширина");
                    result.Append("\nШирина=");
                    if (uslovie(width))
                    {
                        result.Append(Math.Round(width.AsDouble() * footToM * 1000, 6));
                    }
                    Parameter perimeter = Select_Parameter(elem, "периметр");
                    result.Append("\nПериметр=");
                    if (uslovie(perimeter))
                    {
                        result.Append(Math.Round(perimeter.AsDouble() * footToM * 1000, 6));
                    }
                    else
                    {
                        // The built-in computed perimeter is used only when it is non-zero. It is
                        // rounded to three places in mm and tagged with "&*" in set mode.
                        Parameter Perimeter = elem.get_Parameter(BuiltInParameter.HOST_PERIMETER_COMPUTED);

                        if (Perimeter != null &&
                        Perimeter.AsDouble() != 0)
                        {
                            if (act == Action.copy)
                            {
                                result.Append(Math.Round(Perimeter.AsDouble() * 304.8, 3));
                            }
                            else
                            {
                                result.Append((Math.Round(Perimeter.AsDouble() * 304.8, 3))+ "&*");
                            }
                        }

                    }
                    Parameter height = Select_Parameter(elem, "высота от опорной площадки");
                    result.Append("\nВысота от опорной площадки=");
                    if (uslovie(height))
                    {
                        result.Append(Math.Round(height.AsDouble() * footToM * 1000, 6));
                    }
                    // floor1 is null for elements that are not Floor instances, and the gross-area
                    // fallback below then does not run.
                    Floor floor1 = elem as Floor;
                    Parameter quantity_side = Select_Parameter(elem, "количество");
                    double square1 = 0;
                    Parameter square_side = Select_Parameter(elem, "площадь");
                    // square1 is the floor area in m². It feeds the gross-area fallback,
                    // "Площадь", the volume and the reduced thickness.
                    if (uslovie(square_side))
                    {
                        square1 = square_side.AsDouble() * sqFootToM;
                    }
                    result.Append("\nПлощадь конструкций опалубки=");
                    Parameter Area_formwork = Select_Parameter(elem, "площадь конструкций опалубки");
                    var plmax = 0.0;
                    if (uslovie(Area_formwork))
                    {
                        plmax = Math.Round(Area_formwork.AsDouble() * sqFootToM, 6);
                    }
                    else if (floor1 != null)
                    {
                        // Gross area is computed only in set mode, or in copy mode when st_param
                        // is "1". AreaBruttoForFloorCopy signals failure with -1, in which case
                        // gross area becomes the opening area from GetNumberOpeningCeilingFloor
                        // plus the net area.
                        if (act == Action.@set || (act == Action.copy && st_param == "1"))
                        {
                            plmax = AreaBruttoForFloorCopy(elem);
                            if (plmax == -1)
                            {
                                var areaOpenCeiling = 0.0;
                                GetNumberOpeningCeilingFloor(elem, out areaOpenCeiling);
                                plmax = Math.Round(areaOpenCeiling + square1, 6);
                            }
                        }
                        else
                        {
                            // The other case uses the computed host area rounded to three places.
                            // A floor lacking that parameter throws NullReferenceException, which
                            // the catch below swallows.
                            plmax = Math.Round(floor1.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble() * sqFootToM, 3);
                        }
                    }
                    // One value is written for both formwork and gross area, and both lines stay
                    // empty when it is 0.
                    if (plmax != 0)
                        result.Append(plmax);
                    result.Append("\nПлощадь брутто=");
                    if (plmax != 0)
                        result.Append(plmax);
                    result.Append("\nПлощадь=");
                    if (square1 != 0)
                        result.Append(Math.Round(square1, 6));
                    Parameter amountRein = Select_Parameter(elem, "количество арматуры");
                    result.Append("\nКоличество арматуры=");
                    if (uslovie(amountRein))
                    {
                        result.Append(amountRein.AsDouble());
                    }
                    result.Append("\nКоличество=");
                    if (uslovie(quantity_side))
                    {
                        result.Append(Only_Digital(quantity_side.AsValueString()));
                    }
                    else
                    {
                        result.Append("1");
                    }

                    Parameter massArmature = Select_Parameter(elem, "масса арматуры");
                    result.Append("\nМасса арматуры=");
                    if (uslovie(massArmature))
                    {
                        // The rebar mass parameter value is multiplied by 0.3048 * 1000 before
                        // rounding; copy mode writes "1" when it is missing.
                        result.Append(Math.Round(massArmature.AsDouble() * footToM * 1000, 6));
                    }
                    else if (act == Action.copy)
                    {
                        result.Append("1");
                    }

                    result.Append("\nОбъем=");
                    v2 = 0;
                    // Volume is area in m² times thickness in mm over 1000, so 30 m² at 200 mm
                    // gives 6 m³.
                    v2 = square1 * System.Convert.ToDouble(LayerWidth) / 1000;
                    if (v2 != 0)
                    {
                        result.Append(Math.Round(v2, 6));
                    }

                    Parameter thickness = Select_Parameter(elem, "приведенная толщина");
                    result.Append("\nПриведенная толщина=");
                    if (uslovie(thickness))
                    {
                        result.Append(Math.Round(thickness.AsDouble() * 304.8, 2));
                    }
                    else
                    {
                        // Without the "приведенная толщина" parameter, the value is volume over
                        // area times 1000. That reproduces the layer width, for example 6 / 30 *
                        // 1000 = 200.
                        if (square1 != 0 && v2 != 0)
                        {
                            var vol = (v2 / square1);
                            if (vol != 0)
                            {
                                result.Append(Math.Round(vol * 1000, 2));
                            }
                        }
                    }

                    result.Append("\nТолщина=" + LayerWidth);
                }
                catch (System.NullReferenceException)
                {
                    errorsList += string.Empty;
                }
                catch (System.InvalidOperationException)
                {
                    errorsList += string.Empty;
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException)
                {
                    errorsList += string.Empty;
                }
            }
            else if (bic == BuiltInCategory.OST_Ceilings)
            {
                // Ceiling section: opening count, quantity, diameter or perimeter, thickness,
                // mass, width, length, area and volume.
                try
                {
                    Parameter numbers = Select_Parameter(elem, "количество отверстий");
                    result.Append("\nКоличество отверстий=");
                    if (uslovie(numbers))
                    {
                        result.Append(Only_Digital(numbers.AsValueString()));
                    }
                    else
                    {
                        double areaOpeninStructure = 0;
                        // GetNumberOpeningCeilingFloor returns -1 when it cannot count the
                        // openings, and the line is then left empty. The opening area it also
                        // returns is not used here.
                        var num = GetNumberOpeningCeilingFloor(elem, out areaOpeninStructure);
                        if (num != -1)
                        {
                            result.Append(num);
                        }
                    }
                    Parameter quantity_side = Select_Parameter(elem, "количество");
                    result.Append("\nКоличество=");
                    if (uslovie(quantity_side))
                    {
                        result.Append(Only_Digital(quantity_side.AsValueString()));
                    }
                    else
                    {
                        result.Append("1");
                    }
                    double square = 0, diameter = 0;
                    Parameter diameter_side = Select_Parameter(elem, "диаметр");
                    if (uslovie(diameter_side))
                    {
                        diameter = diameter_side.AsDouble() * footToM * 1000;
                    }
                    result.Append("\nДиаметр=");
                    // Perimeter is looked up only when the diameter is 0. Its key is appended
                    // after an empty "Диаметр=" line and rounded to whole millimetres.
                    if (diameter != 0)
                    {
                        result.Append(diameter.ToString());
                    }
                    else
                    {
                        Parameter perimeter = Select_Parameter(elem, "периметр");
                        result.Append("\nПериметр=");
                        if (uslovie(perimeter))
                        {
                            result.Append(Math.Round(perimeter.AsDouble() * footToM * 1000, 0));
                        }
                    }
                    result.Append("\nТолщина=" + LayerWidth);
                    var fParameters = from Parameter p in allParams
                                      where p.Definition.Name.ToLower() == ("масса")
                                      select p;
                    result.Append("\nМасса=");
                    if (fParameters.Count() != 0)
                    {
                        if (!string.IsNullOrWhiteSpace(fParameters.First().AsDouble().ToString())
                            && fParameters.First().AsDouble() != 0)
                        {
                            // A non-zero "масса" value is formatted by GetValueMassa.
                            result.Append(GetValueMassa(fParameters.First()));
                        }
                    }

                    Parameter width_side = Select_Parameter(elem, "ширина");
                    result.Append("\nШирина=");
                    if (uslovie(width_side))
                    {
                        result.Append(Math.Round(width_side.AsDouble() * footToM * 1000, 3));
                    }
                    Parameter length_side = Select_Parameter(elem, "длина");
                    result.Append("\nДлина=");
                    if (uslovie(length_side))
                    {
                        // Length is written in millimetres without rounding.
                        result.Append(length_side.AsDouble() * footToM * 1000);
                    }
                    result.Append("\nПлощадь=");
                    // This checks the element's own category, so it is true for a single-source
                    // Part remapped to ceilings. Without a "площадь" parameter, the Part's area of
                    // its first material is used, and a Part with no materials makes First throw
                    // InvalidOperationException, which is caught below.
                    if (SetSOLMERENMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_Parts)
                    {
                        Part curPart = elem as Part;
                        Parameter pSquare = Select_Parameter(curPart, "площадь");
                        if (uslovie(pSquare))
                        {
                            square = pSquare.AsDouble() * sqFootToM;
                        }
                        else
                        {
                            square = curPart.GetMaterialArea(curPart.GetMaterialIds(false).First(), false) * Math.Pow(footToM, 2);
                        }
                        result.Append(square);
                    }
                    else
                    {
                        Parameter square_side = Select_Parameter(elem, "площадь");
                        if (uslovie(square_side))
                        {
                            square = Math.Round(square_side.AsDouble() * sqFootToM, 6);
                            result.Append(square);
                        }
                    }
                    // The "Объем" key is written only when the volume is non-zero; area in m²
                    // times thickness in mm over 1000.
                    double volume = square * System.Convert.ToDouble(LayerWidth) / 1000;
                    if (volume != 0)
                    {
                        result.Append("\nОбъем=" + Math.Round(volume, 6).ToString());
                    }
                }
                catch (System.NullReferenceException)
                {
                    errorsList += string.Empty;
                }
                catch (System.InvalidOperationException)
                {
                    errorsList += string.Empty;
                }
            }
            else if (bic == BuiltInCategory.OST_StructuralFoundation)
            {
                // Structural foundation section. Floors categorised as foundations get their
                // width, length and perimeter fallbacks from floor thickness parameters.
                try
                {
                    Parameter amo_rein_foun = Select_Parameter(elem, "количество арматуры");
                    Parameter area_found = Select_Parameter(elem, "площадь");
                    Parameter dep_found = Select_Parameter(elem, "глубина котлована");
                    Parameter width_found = Select_Parameter(elem, "ширина");
                    Parameter height_foun = Select_Parameter(elem, "высота подколонника");
                    Parameter height_foun2 = Select_Parameter(elem, "высота");
                    Parameter perimeter_foun = Select_Parameter(elem, "периметр");
                    Parameter mass_armatura_foun = Select_Parameter(elem, "масса арматуры");
                    Parameter mass_foun = Select_Parameter(elem, "масса");
                    Parameter length_foun = Select_Parameter(elem, "длина");
                    var fParameters = from Parameter p in allParams
                                      where p.Definition.Name.ToLower() == ("количество")
                                      select p;
                    Parameter Area_foundation = Select_Parameter(elem, "площадь конструкций опалубки");

                    result.Append("\nКоличество арматуры=");
                    if (uslovie(amo_rein_foun))
                    {
                        result.Append(amo_rein_foun.AsDouble());
                    }
                    double square = 0;
                    // Area comes from "площадь", or else from the computed host area, and stays 0
                    // when neither exists.
                    if (uslovie(area_found))
                    {
                        square = area_found.AsDouble() * sqFootToM;
                    }
                    else if ((elem.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED) != null))
                    {
                        square = elem.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble() * 0.3048 * 0.3048;
                    }

                    Floor floor = null;
                    // The exact type is compared, so only plain Floor instances enable the
                    // floor-parameter fallbacks below.
                    if (elem.GetType() == typeof(Floor))
                    {
                        floor = elem as Floor;
                        CompoundStructure compStruct = floor.FloorType.GetCompoundStructure();
                        int structuralLayerIndex = compStruct.StructuralMaterialIndex;
                    }

                    result.Append("\nГлубина котлована=");
                    if (uslovie(dep_found))
                    {
                        result.Append(Only_Digital(dep_found.AsValueString()));
                    }
                    result.Append("\nШирина=");
                    if (uslovie(width_found))
                    {
                        result.Append(Math.Round(width_found.AsDouble() * footToM * 1000, 6));
                    }
                    else if (floor != null && floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM) != null)
                    {
                        result.Append(Math.Round(floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).AsDouble() * footToM * 1000, 6));
                    }
                    result.Append("\nВысота подколонника=");
                    if (uslovie(height_foun))
                    {
                        result.Append(height_foun.AsDouble() * footToM * 1000);
                    }
                    result.Append("\nВысота=");
                    if (uslovie(height_foun2))
                    {
                        result.Append(height_foun2.AsDouble() * footToM * 1000);
                    }
                    else
                    {

                        // Without a "высота" parameter, DeltaZ is appended unrounded.
                        result.Append(DeltaZ(elem));
                    }


                    result.Append("\nМасса арматуры=");
                    if (uslovie(mass_armatura_foun))
                    {

                        result.Append(GetValueMassa(mass_armatura_foun));
                    }

                    result.Append("\nМасса=");
                    if (uslovie(mass_foun))
                    {
                        result.Append(GetValueMassa(mass_foun));
                    }

                    result.Append("\nДлина=");

                    if (uslovie(length_foun))
                    {
                        result.Append(length_foun.AsDouble() * footToM * 1000);
                    }
                    else if (floor != null && floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM) != null)
                    {
                        result.Append(floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM).AsDouble() * footToM * 1000);
                    }
                    // Perimeter in mm is taken from the parameter, else computed from the two
                    // floor thickness parameters, else from length and width. checkData marks the
                    // two computed cases. Each computed case is 2 * (a + b) feet times 304.8: with
                    // a = 1 and b = 2 it gives 1828.8 mm.
                    double perimetrf = 0;
                    if (uslovie(perimeter_foun))
                    {
                        perimetrf = perimeter_foun.AsDouble() * footToM * 1000;
                    }
                    else if (floor != null && floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM) != null && floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM) != null)
                    {
                        checkData = true;
                        perimetrf = 2000 * footToM * (floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).AsDouble() + floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM).AsDouble());
                    }
                    else if (uslovie(length_foun) && uslovie(width_found))
                    {
                        checkData = true;
                        perimetrf = 2000 * footToM * (length_foun.AsDouble() + width_found.AsDouble());
                    }

                    result.Append("\nПериметр=");
                    if (perimetrf != 0)
                    {
                        if (!checkData)
                        {
                            result.Append(Math.Round(perimetrf, 6));
                        }
                        else
                        {
                            // In set mode, a computed perimeter is tagged with "&*". checkData is
                            // then reset so it does not leak into later output.
                            if(act == Action.copy)
                                result.Append(Math.Round(perimetrf, 6));
                            else
                                result.Append(Math.Round(perimetrf, 6) +"&*");
                            checkData = false;
                        }
                    }


                    result.Append("\nОбъем=");
                    if (square != 0)
                    {
                        // Volume is area in m² times thickness in mm over 1000, written only for a
                        // non-zero area.
                        result.Append(Math.Round((square * System.Convert.ToDouble(LayerWidth) / 1000), 6).ToString());
                    }


                    result.Append("\nКоличество=");
                    // Quantity is the "количество" value when non-zero, and "1" otherwise,
                    // including when the parameter is absent.
                    if (fParameters.Count() != 0)
                    {
                        if (!string.IsNullOrWhiteSpace(fParameters.First().AsDouble().ToString())
                            && fParameters.First().AsDouble() != 0)
                        {
                            result.Append(Only_Digital(fParameters.First().AsValueString()));
                        }
                        else
                        {
                            result.Append("1");
                        }
                    }
                    else
                    {
                        result.Append("1");
                    }

                    result.Append("\nПлощадь конструкций опалубки=");
                    if (uslovie(Area_foundation))
                    {
                        result.Append(Area_foundation.AsDouble() * sqFootToM);
                    }
                    else
                    {
                        // Formwork fallback is thickness in mm times perimeter in mm over
                        // 1,000,000. With 300 mm and 1828.8 mm this gives 0.54864 m², and it gives
                        // 0 when no perimeter was found.
                        result.Append((System.Convert.ToDouble(LayerWidth) * perimetrf) / 1000000);
                    }

                    result.Append("\nПлощадь=");
                    if (square != 0)
                        result.Append(square);
                }
                catch (System.NullReferenceException)
                {
                    errorsList += string.Empty;
                }
                catch (System.InvalidOperationException)
                {
                    errorsList += string.Empty;
                }
            }           

            else if (CollectParametersOfElement(elem, bic) is string quantities)
                result.Append(quantities);
            else
            {
                // A null result shows a cancellable dialog whose message depends on act, naming
                // the category as either not assignable (set) or not processable (copy).
                TaskDialog taskDialog = new TaskDialog("Диалог");
                taskDialog.TitleAutoPrefix = false;
                taskDialog.Title = "Сметная система АВС";

                taskDialog.AllowCancellation = true;
                if (act == Action.set)
                {
                    taskDialog.MainContent = "Невозможно назначить свойство категории<" + elem.Category.Name + ">";
                }
                else if (act == Action.copy)
                    taskDialog.MainContent = "Невозможно обработать категорию<" + elem.Category.Name + ">";
                taskDialog.Show();
                // "-1" is returned before the layer mass, IfcGuid and user parameters are added.
                return "-1";
            }
            // Layer mass: the layer's material, then that material's structural asset, then its
            // density. This is multiplied by the element's volume of that material. Every link in
            // the chain is null-checked, and any exception leaves the text unchanged.
            if (csl != null)
            {
                try
                {
                    Element matLayer = null;
                    ElementId layerId = csl.MaterialId;
                    matLayer = curDoc.GetElement(layerId);
                    if (matLayer != null)
                    {
                        var materialOfLayer = matLayer as Material;
                        if (materialOfLayer != null)
                        {
                            ElementId structuralAssetId = materialOfLayer.StructuralAssetId;
                            if (structuralAssetId != null && structuralAssetId != ElementId.InvalidElementId)
                            {
                                matLayer = curDoc.GetElement(structuralAssetId);
                                if (matLayer != null)
                                {
                                    var structAsset = matLayer as PropertySetElement;
                                    if (structAsset != null)
                                    {
                                        // Density comes from Revit per cubic foot and is divided
                                        // by 0.3048³ to give a per-cubic-metre value.
                                        double density = structAsset.GetStructuralAsset().Density / Math.Pow(footToM, 3);
                                        // The element's volume of this material is converted from
                                        // ft³ to m³. When it is 0, no mass line is written.
                                        double volumeMaterial = elem.GetMaterialVolume(layerId) * Math.Pow(footToM, 3);
                                        if (volumeMaterial != 0)
                                        {
                                            double massMaterial = Math.Round(density * volumeMaterial, 6);
                                            volumeMaterial = Math.Round(volumeMaterial, 6);
                                            // This adds a second "Масса" line after any written by
                                            // the category section. Set mode tags it with "&*".
                                            result.Append("\nМасса=");
                                            if (act == Action.copy)
                                            {
                                                result.Append(massMaterial);
                                            }
                                            else
                                            {
                                                result.Append(massMaterial + "&*");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            s = string.Empty;
            // IfcGuid is read from the built-in IFC parameter first, and by the name "IfcGuid"
            // when that is absent. An empty or null value adds no line.
            Parameter param = elem.get_Parameter(BuiltInParameter.IFC_GUID);
            if (param == null)
            {
                param = elem.LookupParameter("IfcGuid");
            }
            if (param != null)
            {
                s = param.AsString();
            }
            if (!string.IsNullOrEmpty(s))
            {
                result.Append("\nIfcGuid=" + s);
            }

            // GetUserParameterFromFile receives the text built so far together with act, and its
            // result is appended last.
            result.Append(GetUserParameterFromFile(elem, result.ToString(), act));
            errorsList = result.ToString();
            // Every key was appended with a leading "\n", so Trim removes the newline before the
            // first entry.
            return result.ToString().Trim();
        }
    }

}
