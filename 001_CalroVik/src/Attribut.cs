/*
 * Plain holder for one named value together with its unit.
 */
namespace SOLMEREN
{
    public class Attribut
    {
        public string Name { get; set; }

        public string Unit { get; set; }

        public string Value { get; set; }
    }
}
