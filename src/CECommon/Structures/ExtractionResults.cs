using System;
using System.Collections.Generic;
using System.Linq;
using CECommon.Interfaces;

namespace CECommon.Structures
{
    public class ExtractionResults : IExtractionResults
    {
        public List<IExtractionResult> Results { get; set; } = new List<IExtractionResult>();
    }
}
