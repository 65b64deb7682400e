using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CEActRouting.Settings;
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

        /// <summary>
        /// Reads the file's lines "search;replace" (ISO-8859-1); a line without a replacement
        /// replaces with its own value
        /// </summary>
        public void LoadDataList()
        {
            string path = ProjectsCollection.ParseRelativePath(ConnectionString, ProjectId);
            DictionaryDataList = File.ReadAllLines(path, Encoding.Latin1)
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(p => p.Split(';'))
                .Select(p => new DictionaryData
                {
                    Key = p[0].Trim(),
                    KeySearch = p[0].Trim().ToLower(),
                    ReplaceValue = p.Length > 1 ? p[1].Trim() : p[0].Trim()
                }).ToList();
        }

        public override void UnloadDatabase()
        {
            DictionaryDataList = new List<DictionaryData>();
        }
    }
}
