namespace CECommon
{
    /// <summary>
    /// The application a rule or formatter is run from
    /// </summary>
    public enum SrcApplications
    {
        Validation,
        Extraction,
        Designer
    }
}
