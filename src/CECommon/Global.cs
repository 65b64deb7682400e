using System;
using System.Collections.Generic;

namespace CECommon
{
    /// <summary>
    /// Application wide state the host sets before it runs an activity
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// The application that is running; the host sets it
        /// </summary>
        public static ExecutingAssembly ExecutingAssembly { get; set; }

        /// <summary>
        /// True when the designer runs its scripts from the in-memory build
        /// </summary>
        public static bool IsDesignerModeAdvanced { get; set; }

        /// <summary>
        /// Old id to new id of every item added or replaced while pasting or importing
        /// </summary>
        public static Dictionary<Guid, Guid> UpdatedStoredIds { get; } = new Dictionary<Guid, Guid>();

        /// <summary>
        /// The id of the configuration the host loaded
        /// </summary>
        public static Guid LoadedConfigId { get; set; }
    }
}
