/*
 * Abstract root of the locators. A subclass implements Execute, which reads the documents' media
 * and returns alternatives; AmountLocator is one such subclass, and ComboLocator runs several
 * locators and joins their lists in turn.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CECommon.Interfaces;
using CECommon.Structures;

namespace CEActExtraction.Settings.ExtractionTypes
{
    /// <summary>
    /// Base of the project's locators; the collections hand the locators their items through these events
    /// </summary>
    [Serializable]
    public abstract class BaseLocator : ILocator
    {
        /// <summary>
        /// These events are static, so all locator types share one list of handlers rather than
        /// each instance holding its own.
        /// </summary>
        public static event Func<Guid, IFieldFormatter> GetFieldFormatter;
        public static event Action<IFieldFormatter, bool> FormatterAddItemGlobal;
        public static event Action<IFieldFormatter> FormatterReplaceItemGlobal;
        public static event Func<Guid, IValidationRule> GetValidationRule;
        public static event Action<IValidationRule, bool> ValidationRuleAddItemGlobal;
        public static event Action<IValidationRule> ValidationRuleReplaceItemGlobal;

        /// <summary>
        /// Each new instance gets a fresh id; the loader in Program overwrites it with the id read
        /// from the XML.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }

        public abstract List<IAlternative> Execute(object regionTemplate, List<WorkflowDocument> docs, int processId, IProgress<ProgressMessage> progress, CancellationToken ct, bool isTraining, string pattern, IDocumentProcess docProcess, bool isTest);
    }
}
