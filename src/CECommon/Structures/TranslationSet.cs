using System.Collections.Generic;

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
