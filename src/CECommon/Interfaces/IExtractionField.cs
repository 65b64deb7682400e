namespace CECommon.Interfaces
{
    /// <summary>
    /// The definition of an extracted field
    /// </summary>
    public interface IExtractionField
    {
        string Name { get; }
        ILocator Locator { get; }
    }
}
