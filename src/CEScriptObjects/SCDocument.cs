using System.Collections.Generic;
using System.Linq;
using CECommon.Structures;

namespace CEScriptObjects
{
    /// <summary>
    /// What a script sees of a document: its type and its fields
    /// </summary>
    public class SCDocument
    {
        private readonly WorkflowDocument doc;

        public SCDocument(WorkflowDocument doc)
        {
            this.doc = doc;
        }

        /// <summary>
        /// The name of the first type the document was classified as, or null
        /// </summary>
        public string DocumentTypeName => doc.DocumentTypes.FirstOrDefault()?.Name;

        public List<SCExtractionResult> Fields => SCExtractionResult.Wrap(doc.ExtractionResults);
    }
}
