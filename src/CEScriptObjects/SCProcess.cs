using CECommon.Interfaces;

namespace CEScriptObjects
{
    /// <summary>
    /// What a script sees of a batch
    /// </summary>
    public class SCProcess
    {
        public void Initialize(IDocumentProcess docProcess)
        {
            throw new NotImplementedException();
        }
    }
}
