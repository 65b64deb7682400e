using System;
using System.Threading;
using CEActValidation.Settings;
using CECommon;

namespace CEScriptObjects
{
    /// <summary>
    /// Base of the script classes of script rules
    /// </summary>
    public abstract class ValidationRuleScriptBase
    {
        public Action<string> LogInfo { get; set; }
        public Action<string> LogMsg { get; set; }
        public CancellationToken CancellationToken { get; set; }
        public SrcApplications SourceApplication { get; set; }
        public SCProcess Batch { get; set; }

        /// <summary>
        /// Checks the field; document is null for a batch field
        /// </summary>
        public abstract ValidationRuleResult Validate(SCDocument document, SCExtractionResult field);
    }
}
