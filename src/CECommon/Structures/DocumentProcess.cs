using System;
using System.Collections.Generic;
using System.Linq;
using CECommon.Interfaces;
using CECommon.Settings;
using Newtonsoft.Json;

namespace CECommon.Structures
{
    /// <summary>
    /// A batch as the workflow host hands it to an activity
    /// </summary>
    public class DocumentProcess : IDocumentProcess
    {
        public int ProcessId { get; set; }
        public IExtractionResults ExtractionResults { get; set; } = new ExtractionResults();

        /// <summary>
        /// The batch's documents; a document may hold documents of its own
        /// </summary>
        public List<WorkflowDocument> Documents { get; set; } = new List<WorkflowDocument>();

        // The views of the documents are not written with the batch: Documents holds them
        [JsonIgnore]
        public IEnumerable<WorkflowDocument> AllDocumentsAllLevels => Documents.SelectMany(Flatten);
        [JsonIgnore]
        public List<WorkflowDocument> AllExportDocuments => AllDocumentsAllLevels.Where(p => !p.Documents.Any()).ToList();
        [JsonIgnore]
        public IEnumerable<WorkflowDocument> CurrentExportDocuments => AllExportDocuments.Where(p => !p.IsProcessCompleted);

        static IEnumerable<WorkflowDocument> Flatten(WorkflowDocument doc) => new[] { doc }.Concat(doc.Documents.SelectMany(Flatten));

        /// <summary>
        /// Makes the documents a flat list of the documents that hold no documents
        /// </summary>
        public void FlattenDocumentStructure()
        {
            Documents = AllExportDocuments;
        }

        public string ProcessTag1 { get; set; }
        public string ProcessTag2 { get; set; }
        public bool PartialValidationPrevention { get; set; }
        public IProcess Process { get; set; } = new Process();
        public string ValidationWorkingFolder { get; set; }
        public string MsgWorkingFolder { get; set; }
        public List<Medium> Attachments { get; set; } = new List<Medium>();
        public List<ILocator> StoredLocators { get; set; } = new List<ILocator>();
        public List<BaseDataset> StoredDatabases { get; set; } = new List<BaseDataset>();
        public List<IValidationRule> StoredValidationRules { get; set; } = new List<IValidationRule>();
        public List<IFieldFormatter> StoredFormatters { get; set; } = new List<IFieldFormatter>();
        public List<SettingsProfile> StoredProfiles { get; set; } = new List<SettingsProfile>();

        /// <summary>
        /// The process id the batch was stored under
        /// </summary>
        public int StoredProcessId { get; set; }

        public void StoreProcessId()
        {
            StoredProcessId = ProcessId;
        }

        public Dictionary<string, TranslationSet> Translations { get; set; } = new Dictionary<string, TranslationSet>();
        public Guid ConfigId { get; set; }
        public Guid ExternalActivitySettingsId { get; set; }
    }
}
