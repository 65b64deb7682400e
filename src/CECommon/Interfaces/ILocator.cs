/*
 * Finds candidate values: Execute runs over the given documents and returns alternatives.
 * LocatorsCollection.GetItem finds locators by Id, and DatabaseLocators keeps those that also
 * implement IDatabaseLocator.
 */
using System;
using System.Collections.Generic;
using CECommon.Structures;
using System.Threading;

namespace CECommon.Interfaces
{
    /// <summary>
    /// Finds values on a batch's documents
    /// </summary>
    public interface ILocator
    {
        Guid Id { get; }
        string Name { get; }
        List<IAlternative> Execute(object regionTemplate, List<WorkflowDocument> docs, int processId, IProgress<ProgressMessage> progress, CancellationToken ct, bool isTraining, string pattern, IDocumentProcess docProcess, bool isTest);
    }
}
