using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CEActRouting.Settings;

namespace CEActExtraction.Settings.ExtractionTypes
{
    /// <summary>
    /// A database read from a delimited text file of the project. The first line holds the column
    /// captions.
    /// </summary>
    [Serializable]
    public class LocalDatabase : BaseDatabase
    {
        public override DatabaseTypes DatabaseType => DatabaseTypes.Local;

        /// <summary>
        /// The file, absolute or relative to the project
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// The character between the columns of a line
        /// </summary>
        public char Delimiter { get; set; } = ';';

        /// <summary>
        /// The file's column captions, filled by LoadDatabasePreview
        /// </summary>
        public List<string> DataListPreviewCaptions { get; set; } = new List<string>();

        protected override List<string> SourceColumns => DataListPreviewCaptions;

        string[][] ReadLines()
        {
            string path = ProjectsCollection.ParseRelativePath(ConnectionString, ProjectId);
            return File.ReadAllLines(path, Encoding.Latin1)
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(p => p.Split(Delimiter).Select(q => q.Trim()).ToArray())
                .ToArray();
        }

        /// <summary>
        /// Reads the column captions from the file's first line
        /// </summary>
        public void LoadDatabasePreview(object filter)
        {
            DataListPreviewCaptions = ReadLines().FirstOrDefault()?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// Reads the records of the file
        /// </summary>
        public override void LoadDataList()
        {
            string[][] lines = ReadLines();
            DataListPreviewCaptions = lines.FirstOrDefault()?.ToList() ?? new List<string>();
            DataList = Records(lines.Skip(1));
        }

        /// <summary>
        /// The records whose columns hold the values, each compared ignoring case; a value ending in
        /// '*' matches the values that start with it
        /// </summary>
        public List<LocalDbData> GetRecordsByQuery(Dictionary<string, string> columnValues)
        {
            if (DataList == null)
                LoadDataList();
            List<string> columns = Columns();
            var criteria = columnValues.Select(p => (Index: columns.FindIndex(c => c.Equals(p.Key, StringComparison.InvariantCultureIgnoreCase)), Value: p.Value.Trim())).ToList();
            return DataList.Where(record => criteria.All(c => c.Index >= 0 && Matches(record.Fields[c.Index].SearchValue, c.Value))).ToList();
        }

        static bool Matches(string value, string search)
        {
            if (search.EndsWith("*"))
                return value.StartsWith(search.TrimEnd('*'), StringComparison.InvariantCultureIgnoreCase);
            return value.Equals(search, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
