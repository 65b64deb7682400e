using System;
using System.Collections.Generic;
using System.Linq;
using CECommon.Interfaces;

namespace CECommon.Structures
{
    /// <summary>
    /// A document type a document was classified as
    /// </summary>
    public class DocumentType
    {
        public string Name { get; set; }
    }
}
