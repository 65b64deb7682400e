/*
 * Carries one progress report whose text, process id and type are fixed in the constructor.
 */
namespace CECommon.Structures
{
    /// <summary>
    /// One progress report of an activity
    /// </summary>
    public class ProgressMessage
    {
        public ProgressMessage(string message, int processId, ProgressTypes type)
        {
            Message = message;
            ProcessId = processId;
            ProgressType = type;
        }

        public string Message { get; }
        public int ProcessId { get; }
        public ProgressTypes ProgressType { get; }

        /// <summary>
        /// Formats the report as the type in brackets followed by the text, for example "[Warning]
        /// Disk full".
        /// </summary>
        public override string ToString() => $"[{ProgressType}] {Message}";
    }
}
