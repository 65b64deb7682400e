using CECommon.Structures;

namespace CECommon.Interfaces
{
    /// <summary>
    /// The state of a batch's run through the workflow
    /// </summary>
    public interface IProcess
    {
        ActivityStates ActivityState { get; set; }
        ProcessStates ProcessState { get; set; }
        string ExternalProcessObjectPath { get; set; }
    }
}
