using CECommon.Interfaces;

namespace CECommon.Structures
{
    /// <summary>
    /// The definition of an extracted field
    /// </summary>
    public class ExtractionField : IExtractionField
    {
        public string Name { get; set; }
        public ILocator Locator { get; set; }
    }
}
