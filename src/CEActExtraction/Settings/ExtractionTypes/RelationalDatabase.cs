using System;
using System.Collections.Generic;
using CECommon.Interfaces;

namespace CEActExtraction.Settings.ExtractionTypes
{
    /// <summary>
    /// A database table on a database server
    /// </summary>
    [Serializable]
    public class RelationalDatabase : BaseDatabase
    {
        public override DatabaseTypes DatabaseType => DatabaseTypes.Remote;

        public RelationalDbTypes DbType { get; set; }
        public string ConnectionString { get; set; }
        public string Prefix { get; set; }
        public string Table { get; set; }
        public string RecordIdColumn { get; set; }
        public int RecordIdColumnIndex => throw new NotImplementedException();

        public override void LoadDataList()
        {
            throw new NotImplementedException();
        }

        public List<LocalDbData> GetRecordsByQuery(string sql)
        {
            throw new NotImplementedException();
        }

        public bool SearchAlternative(IAlternative alternative, string fieldName, bool ignoreLeadingZeros)
        {
            throw new NotImplementedException();
        }
    }
}
