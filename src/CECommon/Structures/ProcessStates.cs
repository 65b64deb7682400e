/*
 * States of a batch's process; None is the default value.
 */
namespace CECommon.Structures
{
    public enum ProcessStates
    {
        None,
        Running,
        ProcessedCompletedExternal
    }
}
