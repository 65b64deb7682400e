/*
 * States of a field's training; Unknwon, the first member, is the default value.
 */
namespace CECommon.Structures
{
    public enum TrainingStates
    {
        Unknwon,
        Manual,
        Deferred,
        Reinforce,
        New
    }
}
