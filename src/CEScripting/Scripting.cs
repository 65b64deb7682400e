using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace CEScripting
{
    /// <summary>
    /// The script documents of a project and their compilation
    /// </summary>
    public static class Scripting
    {
        public static Task<InMemoryBuildResult> BuildInMemoryAsync() => throw new NotImplementedException();
        public static Task<Assembly> GetCompilationAssembly(CancellationToken ct = default) => throw new NotImplementedException();
        public static bool IsValidClassName(string name) => throw new NotImplementedException();
        public static bool ClassNameExists(string name) => throw new NotImplementedException();
        public static void UpdateDocumentName(string oldName, string newName) => throw new NotImplementedException();
        public static void AddDocumentDefault(string name, string folderName, string defaultTemplateName) => throw new NotImplementedException();
        public static string DocumentLoadAndGetText(string name, string folderName, string defaultText, bool createIfMissing, bool isClass) => throw new NotImplementedException();
        public static void AddDocument(string folderName, string name, string scriptText, bool renameIfExists, bool isClass) => throw new NotImplementedException();
        public static void OverwriteDocument(string folderName, string name, string scriptText) => throw new NotImplementedException();
        public static void DocumentRemove(string name) => throw new NotImplementedException();
    }
}
