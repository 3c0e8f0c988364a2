using System;
using Autodesk.Revit.DB;

namespace SOLMEREN
{
    /// <summary>
    /// Код вида работ: функции Class1; параметр - "Код вида работ"
    /// </summary>
    class ForCsv : Class1
    {
        /// <summary>
        /// Found by shared-parameter GUID, not by name; null when the element lacks it.
        /// </summary>
        public static Parameter GetParameterWBS(Element elem)
        {
            return elem.get_Parameter(new Guid("be5a2704-1510-40b2-a346-8e3ddb9dc2dc"));
        }
    }
}
