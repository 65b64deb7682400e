/*
 * A validation rule: a settings object whose references can be found and replaced by id.
 */
namespace CECommon.Interfaces
{
    public interface IValidationRule : ISettingsObject, IItemsFindReplace
    {
    }
}
