using System.Collections.Generic;
using System.Linq;
using CECommon.Interfaces;

namespace CEScriptObjects
{
    /// <summary>
    /// What a script sees of a batch: its documents and its batch fields, read from the batch at
    /// each call
    /// </summary>
    public class SCProcess
    {
        private IDocumentProcess docProcess;

        public void Initialize(IDocumentProcess docProcess)
        {
            this.docProcess = docProcess;
        }

        /// <summary>
        /// The documents the activity works on
        /// </summary>
        public List<SCDocument> Documents => docProcess.CurrentExportDocuments.Select(p => new SCDocument(p)).ToList();

        /// <summary>
        /// The batch-level fields
        /// </summary>
        public List<SCExtractionResult> Fields => SCExtractionResult.Wrap(docProcess.ExtractionResults);
    }
}
