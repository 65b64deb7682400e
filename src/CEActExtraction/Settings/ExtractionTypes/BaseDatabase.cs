using System;
using System.Collections.Generic;
using CECommon.Interfaces;

namespace CEActExtraction.Settings.ExtractionTypes
{
    /// <summary>
    /// Base of the project's databases: the columns a lookup uses and the loaded records
    /// </summary>
    [Serializable]
    public abstract class BaseDatabase : BaseDataset, IDatabase
    {
        public abstract DatabaseTypes DatabaseType { get; }
        public List<string> SelectedColumns { get; set; } = new List<string>();
        public List<LocalDbData> DataList { get; set; }

        public abstract void LoadDataList();

        public override void UnloadDatabase()
        {
            DataList = null;
        }
    }
}
