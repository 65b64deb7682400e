using System;
using System.Collections.Generic;
using System.IO;

namespace CEActRouting.Settings
{
    /// <summary>
    /// The folders of the loaded projects
    /// </summary>
    public static class ProjectsCollection
    {
        /// <summary>
        /// Each project's folder, by project id; the host fills it when it loads a project
        /// </summary>
        public static Dictionary<Guid, string> ProjectFolders { get; } = new Dictionary<Guid, string>();

        /// <summary>
        /// The absolute path of a path relative to the project's folder; an absolute path is returned as it is
        /// </summary>
        public static string ParseRelativePath(string path, Guid projectId)
        {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path))
                return path;
            string folder = ProjectFolders.TryGetValue(projectId, out string projectFolder) ? projectFolder : Directory.GetCurrentDirectory();
            return Path.GetFullPath(Path.Combine(folder, path));
        }
    }
}
