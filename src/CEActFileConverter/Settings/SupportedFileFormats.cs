namespace CEActFileConverter.Settings
{
    /// <summary>
    /// The file formats the converter turns into PDF
    /// </summary>
    public enum SupportedFileFormats
    {
        Pdf,
        Txt
    }
}
