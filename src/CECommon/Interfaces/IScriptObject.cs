namespace CECommon.Interfaces
{
    /// <summary>
    /// A settings object with a script document of its own
    /// </summary>
    public interface IScriptObject : ISettingsObject
    {
        string StoredScript { get; set; }
    }
}
