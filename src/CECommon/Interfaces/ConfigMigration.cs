namespace CECommon.Interfaces
{
    /// <summary>
    /// The context of a configuration migration handed to each settings object
    /// </summary>
    public class ConfigMigration
    {
    }
}
