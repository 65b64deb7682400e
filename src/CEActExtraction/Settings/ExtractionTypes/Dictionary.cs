using System;
using System.Collections.Generic;
using CECommon.Interfaces;

namespace CEActExtraction.Settings.ExtractionTypes
{
    /// <summary>
    /// One entry of a dictionary
    /// </summary>
    [Serializable]
    public class DictionaryData
    {
        public string Key { get; set; }
        public string KeySearch { get; set; }
        public string ReplaceValue { get; set; }
    }

    /// <summary>
    /// A list of values, each with an optional replacement, read from a file of the project
    /// </summary>
    [Serializable]
    public class Dictionary : BaseDataset, IDatabase
    {
        /// <summary>
        /// The file, absolute or relative to the project
        /// </summary>
        public string ConnectionString { get; set; }
        public bool IsReplaceValues { get; set; }
        public List<DictionaryData> DictionaryDataList { get; set; } = new List<DictionaryData>();

        public void LoadDataList()
        {
            throw new NotImplementedException();
        }

        public override void UnloadDatabase()
        {
            DictionaryDataList = new List<DictionaryData>();
        }
    }
}
