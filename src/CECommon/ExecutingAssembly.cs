namespace CECommon
{
    /// <summary>
    /// The applications that can run the activity
    /// </summary>
    public enum ExecutingAssembly
    {
        None,
        Designer,
        Client,
        Instance = Client,
        AwesomeAI,
        CrownDesigner,
        Process
    }
}
