using System;
using System.Threading;
using CECommon;

namespace CEScriptObjects
{
    /// <summary>
    /// Base of the script classes of script formatters
    /// </summary>
    public abstract class FieldFormatterScriptBase
    {
        public Action<string> LogInfo { get; set; }
        public Action<string> LogMsg { get; set; }
        public CancellationToken CancellationToken { get; set; }
        public SrcApplications SourceApplication { get; set; }

        public abstract FieldFormatterResult FormatField(string value);
    }
}
