// Stand-in for Autodesk Revit's API: built-in categories and parameters (the values Revit uses), category names.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// This stub's enum has only these categories, while Revit's has many more, so Enum.Parse on
    /// any other category name from the model file throws here.
    /// </summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011, OST_StackedWalls = -2000016, OST_Windows = -2000014, OST_Doors = -2000023, OST_Floors = -2000032,
        OST_Roofs = -2000035, OST_Ceilings = -2000038, OST_Furniture = -2000080, OST_IOSModelGroups = -2000095, OST_Columns = -2000100,
        OST_Stairs = -2000120, OST_StairsRuns = -2000123, OST_StairsLandings = -2000124, OST_StairsRailing = -2000126,
        OST_GenericModel = -2000151, OST_Rooms = -2000160, OST_CurtainWallPanels = -2000170, OST_CurtainWallMullions = -2000171,
        OST_Ramps = -2000180, OST_Levels = -2000240, OST_Assemblies = -2000267, OST_Views = -2000279, OST_Elev = -2000535,
        OST_Materials = -2000700, OST_StructuralFraming = -2001320, OST_StructuralFoundation = -2001300,
        OST_StructuralColumns = -2001330, OST_Topography = -2001340, OST_Parts = -2002000, OST_DuctCurves = -2008000,
        OST_PipeCurves = -2008044, OST_PipeFitting = -2008049, OST_Rebar = -2009000, OST_FabricAreas = -2009015,
        OST_FabricReinforcement = -2009016, OST_Coupler = -2009038,
    }


    public partial class Categories
    {
        /// <summary>
        /// These names are fixed, whereas Revit gives category names in the language of the running
        /// installation.
        /// </summary>
        internal static readonly Dictionary<BuiltInCategory, string> Names = new Dictionary<BuiltInCategory, string>
        {
            [BuiltInCategory.OST_Walls] = "Стены", [BuiltInCategory.OST_Floors] = "Перекрытия", [BuiltInCategory.OST_Roofs] = "Крыши",
            [BuiltInCategory.OST_Ceilings] = "Потолки", [BuiltInCategory.OST_Doors] = "Двери", [BuiltInCategory.OST_Windows] = "Окна",
            [BuiltInCategory.OST_StructuralFoundation] = "Фундамент несущей конструкции", [BuiltInCategory.OST_StructuralColumns] = "Несущие колонны",
            [BuiltInCategory.OST_StructuralFraming] = "Каркас несущий", [BuiltInCategory.OST_Rebar] = "Несущая арматура",
            [BuiltInCategory.OST_FabricReinforcement] = "Арматурные сетки", [BuiltInCategory.OST_Stairs] = "Лестницы",
            [BuiltInCategory.OST_Levels] = "Уровни", [BuiltInCategory.OST_GenericModel] = "Обобщенные модели", [BuiltInCategory.OST_Parts] = "Части",
            [BuiltInCategory.OST_Rooms] = "Помещения", [BuiltInCategory.OST_Materials] = "Материалы", [BuiltInCategory.OST_Views] = "Виды",
            [BuiltInCategory.OST_StackedWalls] = "Составные стены",
        };
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_MARK = -1001203, CURVE_ELEM_LENGTH = -1004005, ELEM_FAMILY_AND_TYPE_PARAM = -1002052,
        FLOOR_ATTR_DEFAULT_THICKNESS_PARAM = -1012009, FLOOR_ATTR_THICKNESS_PARAM = -1012010, HOST_AREA_COMPUTED = -1012805,
        HOST_ID_PARAM = -1001120, HOST_PERIMETER_COMPUTED = -1012806, HOST_VOLUME_COMPUTED = -1012806 - 1, ID_PARAM = -1002100,
        IFC_GUID = -1019000, LAYER_FUNCTION = -1002112, REBAR_ELEM_TOTAL_LENGTH = -1018309, REBAR_SHEET_WIRE_DIAMETER = -1017624 + 1,
        ROOM_NAME = -1006901, ROOM_NUMBER = -1006902, STAIRS_LANDING_TREAD_GEOM_PARAM = -1007209, STAIRS_LANDING_TREAD_PRESENT_PARAM = -1007210,
        STAIRS_RUN_STRUCTURAL_USAGE_PARAM = -1007269, STAIRS_RUN_STRUCT_THICKNESS = -1007270, STAIRS_RUN_TREAD_DEPTH = -1007271,
        STAIRS_RUN_ZERO_RISER_HGT_PARAM = -1007272, STAIRS_RUN_ZERO_TREAD_DEP_PARAM = -1007273, STAIRS_STRUCT_MATERIAL_PARAM = -1007274,
        STAIRS_TREAD_STRUCT_MATERIAL_PARAM = -1007275, SYMBOL_FAMILY_NAME_PARAM = -1002002, WALL_BASE_CONSTRAINT = -1001107,
        FABRIC_SHEET_LENGTH_A = -1017706, FABRIC_SHEET_LENGTH_B = -1017707, FABRIC_SHEET_MASS = -1017712, FABRIC_SHEET_TYPE_MASS = -1017624,
    }

    public enum BuiltInParameterGroup { INVALID = -1, PG_DATA = -5000100, PG_MATERIALS = -5000200, PG_TEXT = -5000101, PG_IDENTITY_DATA = -5000102 }
}
