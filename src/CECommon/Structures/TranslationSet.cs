using System;
using System.Collections.Generic;
using System.Linq;
using CECommon.Interfaces;

namespace CECommon.Structures
{
    /// <summary>
    /// The texts of one language, by key
    /// </summary>
    public class TranslationSet
    {
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
    }
}
