using System;
using CECommon.Enumerator;
using CECommon.Structures;

namespace CEScriptObjects
{
    /// <summary>
    /// Base of a validation profile's script class: the batch and document events, doing nothing by default
    /// </summary>
    public abstract class ValidationScriptBase
    {
        public SourceApplications SourceApplication { get; set; }
        public Action<string> LogInfo { get; set; }
        public Action<string> LogMsg { get; set; }
        public SCProcess Batch { get; set; }

        public virtual void Batch_Loaded(SCProcess batch)
        {
        }

        public virtual void Document_Loaded(SCDocument document)
        {
        }

        /// <summary>
        /// True when the document needs manual validation
        /// </summary>
        public virtual bool Document_Validated(SCDocument document)
        {
            return false;
        }

        public virtual void Batch_Closed(SCProcess batch, ActivityStates state)
        {
        }
    }
}
