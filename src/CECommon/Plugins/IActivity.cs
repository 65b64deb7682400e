using CECommon.Interfaces;
using CECommon.Settings;

namespace CECommon.Plugins
{
    /// <summary>
    /// A workflow activity the host creates and runs on a batch
    /// </summary>
    public interface IActivity : IDisposable
    {
        bool Execute(IDocumentProcess docProcess, SettingsProfile baseSettings, IFieldPopulator pop);
    }
}
