using CECommon.Interfaces;

namespace CEScriptObjects
{
    /// <summary>
    /// What a script sees of a field
    /// </summary>
    public class SCExtractionResult
    {
        public void Initialize(IExtractionResult result)
        {
            throw new NotImplementedException();
        }
    }
}
