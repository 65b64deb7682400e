/*
 * Wraps the list of a batch's or document's field results, which starts out empty and never null.
 */
using System.Collections.Generic;
using CECommon.Interfaces;

namespace CECommon.Structures
{
    public class ExtractionResults : IExtractionResults
    {
        public List<IExtractionResult> Results { get; set; } = new List<IExtractionResult>();
    }
}
