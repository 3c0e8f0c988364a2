namespace SOLMEREN
{
    /// <summary>
    /// Node of a part tree with its own attributes, material, identifiers, child parts and a
    /// NoEstimate flag.
    /// </summary>
    public class Parts_
    {
        public Attribut[] Attributes { get; set; }

        public MaterialEl Material { get; set; }

        public string ID { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Child parts of the same type, so parts can nest to any depth.
        /// </summary>
        public Parts_[] Parts { get; set; }

        public bool NoEstimate { get; set; }
    }
}
