namespace CECommon.Enumerator
{
    /// <summary>
    /// The application a profile script runs in
    /// </summary>
    public enum SourceApplications
    {
        Verifier,
        Designer,
        Process
    }
}
