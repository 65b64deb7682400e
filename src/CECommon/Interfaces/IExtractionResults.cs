/*
 * The list of field results a batch exposes as ExtractionResults.
 */
using System.Collections.Generic;

namespace CECommon.Interfaces
{
    public interface IExtractionResults
    {
        List<IExtractionResult> Results { get; }
    }
}
