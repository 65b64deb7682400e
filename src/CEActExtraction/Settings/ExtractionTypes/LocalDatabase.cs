using System;
using System.Collections.Generic;

namespace CEActExtraction.Settings.ExtractionTypes
{
    /// <summary>
    /// A database read from a delimited text file of the project
    /// </summary>
    [Serializable]
    public class LocalDatabase : BaseDatabase
    {
        public override DatabaseTypes DatabaseType => DatabaseTypes.Local;

        /// <summary>
        /// The file, absolute or relative to the project
        /// </summary>
        public string ConnectionString { get; set; }
        public string RecordIdColumn { get; set; }
        public int RecordIdColumnIndex => throw new NotImplementedException();
        public List<string> DataListPreviewCaptions { get; set; } = new List<string>();

        public override void LoadDataList()
        {
            throw new NotImplementedException();
        }

        public void LoadDatabasePreview(object filter)
        {
            throw new NotImplementedException();
        }

        public List<LocalDbData> GetRecordsByQuery(Dictionary<string, string> columnValues)
        {
            throw new NotImplementedException();
        }
    }
}
