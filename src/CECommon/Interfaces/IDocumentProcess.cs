/*
 * A batch as activities see it: its process id, state and extraction results, its documents at
 * several levels, working folders, attachments, translations and configuration ids. The Stored
 * lists keep locators, databases, validation rules, formatters and profiles, each kind in its own
 * typed list. IFieldPopulator.ConvertText and IValidationRuleMulti.ExecuteMulti take this
 * interface to reach the batch's values.
 */
using System;
using System.Collections.Generic;
using CECommon.Settings;
using CECommon.Structures;

namespace CECommon.Interfaces
{
    /// <summary>
    /// A batch: its documents, batch fields, state and working folders
    /// </summary>
    public interface IDocumentProcess
    {
        int ProcessId { get; }
        IExtractionResults ExtractionResults { get; }
        void FlattenDocumentStructure();
        IEnumerable<WorkflowDocument> CurrentExportDocuments { get; }
        List<WorkflowDocument> AllExportDocuments { get; }
        IEnumerable<WorkflowDocument> AllDocumentsAllLevels { get; }
        string ProcessTag1 { get; set; }
        string ProcessTag2 { get; set; }
        bool PartialValidationPrevention { get; }
        IProcess Process { get; }
        string ValidationWorkingFolder { get; }
        string MsgWorkingFolder { get; }
        List<Medium> Attachments { get; }
        List<ILocator> StoredLocators { get; }
        List<BaseDataset> StoredDatabases { get; }
        List<IValidationRule> StoredValidationRules { get; }
        List<IFieldFormatter> StoredFormatters { get; }
        List<SettingsProfile> StoredProfiles { get; }
        void StoreProcessId();
        Dictionary<string, TranslationSet> Translations { get; set; }
        Guid ConfigId { get; set; }
        Guid ExternalActivitySettingsId { get; set; }
    }
}
