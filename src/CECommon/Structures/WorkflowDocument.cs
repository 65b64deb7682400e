/*
 * Holds one document of a batch: its fields, files and types, plus any documents nested inside it,
 * which DocumentProcess can flatten.
 */
using System.Collections.Generic;
using CECommon.Interfaces;

namespace CECommon.Structures
{
    /// <summary>
    /// One document of a batch
    /// </summary>
    public class WorkflowDocument
    {
        public string StoredName { get; set; }
        public IExtractionResults ExtractionResults { get; set; } = new ExtractionResults();
        public List<Medium> Media { get; set; } = new List<Medium>();
        public List<DocumentType> DocumentTypes { get; set; } = new List<DocumentType>();
        public bool? IsPartialValidationValid { get; set; }
        /// <summary>
        /// Documents with this flag set drop out of DocumentProcess.CurrentExportDocuments.
        /// </summary>
        public bool IsProcessCompleted { get; set; }
        public List<ILocator> ExecutedLocators { get; set; } = new List<ILocator>();
        public List<OcrLine> RemovedZones { get; set; } = new List<OcrLine>();
        /// <summary>
        /// A document with entries here is not an export document, because AllExportDocuments keeps
        /// only documents whose list is empty.
        /// </summary>
        public List<WorkflowDocument> Documents { get; set; } = new List<WorkflowDocument>();
    }
}
