/*
 * Holds the activity state and process state of a batch, plus a path to an external process
 * object.
 */
using CECommon.Interfaces;

namespace CECommon.Structures
{
    public class Process : IProcess
    {
        public ActivityStates ActivityState { get; set; }
        public ProcessStates ProcessState { get; set; }
        public string ExternalProcessObjectPath { get; set; }
    }
}
