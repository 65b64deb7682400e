using CECommon.Structures;

namespace CEScriptObjects
{
    /// <summary>
    /// What a script sees of a document
    /// </summary>
    public class SCDocument
    {
        public SCDocument(WorkflowDocument doc)
        {
        }
    }
}
