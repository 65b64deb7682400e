namespace CECommon.Structures
{
    /// <summary>
    /// A document type a document was classified as
    /// </summary>
    public class DocumentType
    {
        public string Name { get; set; }
    }
}
