/*
 * The outcome of a multi-field rule: overall validity and an error text.
 */
namespace CECommon.Interfaces
{
    public interface IValidationRuleResult
    {
        bool IsValidAll { get; }
        string ErrDescription { get; }
    }
}
