using System;
using System.Collections.Generic;
using CECommon.Settings;
using CECommon.Structures;
using System.Threading;

namespace CECommon.Interfaces
{
    /// <summary>
    /// A rule that validates several fields of a document together
    /// </summary>
    public interface IValidationRuleMulti
    {
        IValidationRuleResult ExecuteMulti(WorkflowDocument doc, List<IExtractionResult> results, IDocumentProcess docProcess, int processId, IProgress<ProgressMessage> progress, CancellationToken ct, SettingsProfile validationSettings = null, int alternativeIndex = 0);
    }
}
