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

        /// <summary>
        /// Formats the value; a result that is not valid fails the formatting with its ErrorDescription
        /// </summary>
        public abstract FieldFormatterResult FormatField(string value);
    }
}
