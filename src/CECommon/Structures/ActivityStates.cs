/*
 * States an activity can leave on a process; None is the default value.
 */
namespace CECommon.Structures
{
    public enum ActivityStates
    {
        None,
        ValidationComplete,
        ValidationAwaitingManual
    }
}
