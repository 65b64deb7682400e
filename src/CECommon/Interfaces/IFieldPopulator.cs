namespace CECommon.Interfaces
{
    /// <summary>
    /// Expands the placeholders of a text with the batch's values; the host hands it in
    /// </summary>
    public interface IFieldPopulator
    {
        string ConvertText(string text, IDocumentProcess docProcess);
    }
}
