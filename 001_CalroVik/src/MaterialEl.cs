namespace SOLMEREN
{
    /// <summary>
    /// Name and identifier of a material referenced by elements and parts.
    /// </summary>
    public class MaterialEl
    {
        public string Name { get; set; }

        public string ID { get; set; }
    }
}
