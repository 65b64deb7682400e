/*
 * Kinds of progress report a ProgressMessage carries; Normal, the first member, is the default
 * value.
 */
using CECommon.Interfaces;

namespace CECommon.Structures
{
    public enum ProgressTypes
    {
        Normal,
        Message,
        TextInformation,
        Event,
        Running,
        Success,
        Warning,
        ValidationRule,
        ProgressType_ProcessValidation_Description,
        DEBUG,
        INFO
    }
}
