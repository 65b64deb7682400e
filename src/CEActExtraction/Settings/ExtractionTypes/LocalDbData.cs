using System;
using System.Collections.Generic;

namespace CEActExtraction.Settings.ExtractionTypes
{
    /// <summary>
    /// One column value of a database record
    /// </summary>
    [Serializable]
    public class LocalDbDataField
    {
        /// <summary>
        /// The value
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// The value as it is searched
        /// </summary>
        public string SearchValue { get; set; }

        /// <summary>
        /// The value as it is returned
        /// </summary>
        public string ResultValue { get; set; }
    }

    /// <summary>
    /// One database record, its fields in column order
    /// </summary>
    [Serializable]
    public class LocalDbData
    {
        public string RecordId { get; set; }
        public List<LocalDbDataField> Fields { get; set; } = new List<LocalDbDataField>();
    }
}
