using Autodesk.Revit.DB;

namespace SOLMEREN
{
    /// <summary>
    /// Стена, в свойстве АВС которой есть площадь брутто или опалубка: значения нетто и без вставок (брутто), внутренние единицы
    /// </summary>
    public class BruttoWall
    {
        public Element el;
        public string estimate;
        public double areaNet;
        public double volumeNet;
        public double areaGross;
        public double volumeGross;
        public int countOpening;
    }
}
