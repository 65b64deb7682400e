using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CECommon.Interfaces;
using CECommon.Structures;

namespace CEActExtraction.Settings.ExtractionTypes
{
    /// <summary>
    /// One locator of a combo locator
    /// </summary>
    [Serializable]
    public class ComboItem
    {
        public ILocator Locator { get; set; }
    }

    /// <summary>
    /// A locator that runs its locators in turn and returns what they found
    /// </summary>
    [Serializable]
    public class ComboLocator : BaseLocator
    {
        public List<ComboItem> ComboItems { get; set; } = new List<ComboItem>();

        public override List<IAlternative> Execute(object regionTemplate, List<WorkflowDocument> docs, int processId, IProgress<ProgressMessage> progress, CancellationToken ct, bool isTraining, string pattern, IDocumentProcess docProcess, bool isTest)
        {
            return ComboItems.SelectMany(p => p.Locator.Execute(regionTemplate, docs, processId, progress, ct, isTraining, pattern, docProcess, isTest)).ToList();
        }
    }
}
