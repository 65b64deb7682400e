using System;

namespace CECommon.Interfaces
{
    /// <summary>
    /// Common base of the project's databases and dictionaries
    /// </summary>
    [Serializable]
    public abstract class BaseDataset
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid ProjectId { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Drops the loaded data
        /// </summary>
        public abstract void UnloadDatabase();
    }
}
