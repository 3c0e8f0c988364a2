/*
 * Property bag describing one element: its attributes, material, identifiers and a list of Parts_
 * entries.
 */
namespace SOLMEREN
{
    public class ElementJson
    {
        public Attribut[] Attributes { get; set; }

        public string EstimateProperties { get; set; }

        public string ID { get; set; }

        public MaterialEl Material { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Each Parts_ entry can hold its own Parts, so the parts form a tree under the element.
        /// </summary>
        public Parts_[] Parts { get; set; }

        public string Type { get; set; }
    }
}
