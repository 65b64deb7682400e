using System;
using System.Collections.Generic;
using System.Linq;
using CECommon.Interfaces;

namespace CEActExtraction.Settings.ExtractionTypes
{
    /// <summary>
    /// Base of the project's databases: the columns a lookup uses and the loaded records. The
    /// records' fields follow SelectedColumns, or the source's columns when none are selected; a
    /// record id column that is not one of them is kept after them.
    /// </summary>
    [Serializable]
    public abstract class BaseDatabase : BaseDataset, IDatabase
    {
        public abstract DatabaseTypes DatabaseType { get; }
        public List<string> SelectedColumns { get; set; } = new List<string>();
        public List<LocalDbData> DataList { get; set; }
        public string RecordIdColumn { get; set; }

        /// <summary>
        /// The columns of the source as last read (a file's captions, a query's result)
        /// </summary>
        protected abstract List<string> SourceColumns { get; }

        protected List<string> Columns() => SelectedColumns.Any() ? SelectedColumns : SourceColumns;

        /// <summary>
        /// The position of RecordIdColumn among the records' fields
        /// </summary>
        public int RecordIdColumnIndex
        {
            get
            {
                int index = Columns().FindIndex(p => p.Equals(RecordIdColumn, StringComparison.InvariantCultureIgnoreCase));
                return index >= 0 ? index : Columns().Count;
            }
        }

        public abstract void LoadDataList();

        public override void UnloadDatabase()
        {
            DataList = null;
        }

        static int SourceIndex(List<string> sourceColumns, string column) =>
            sourceColumns.FindIndex(p => p.Equals(column, StringComparison.InvariantCultureIgnoreCase));

        /// <summary>
        /// Makes the records from the source's rows, each row's values in SourceColumns order
        /// </summary>
        protected List<LocalDbData> Records(IEnumerable<IReadOnlyList<string>> rows)
        {
            List<string> sourceColumns = SourceColumns;
            List<int> indexes = Columns().Select(c => SourceIndex(sourceColumns, c)).ToList();
            int recordIdIndex = SourceIndex(sourceColumns, RecordIdColumn);
            if (!string.IsNullOrWhiteSpace(RecordIdColumn) && RecordIdColumnIndex == indexes.Count)
                indexes.Add(recordIdIndex);
            return rows.Select(row => new LocalDbData
            {
                RecordId = recordIdIndex >= 0 && recordIdIndex < row.Count ? row[recordIdIndex] : null,
                Fields = indexes.Select(i => i >= 0 && i < row.Count ? row[i] : "")
                    .Select(v => new LocalDbDataField { Key = v, SearchValue = v, ResultValue = v }).ToList()
            }).ToList();
        }
    }
}
