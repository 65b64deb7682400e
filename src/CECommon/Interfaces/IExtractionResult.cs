/*
 * One field's extraction outcome: its ExtractionField definition with name and locator, the
 * Alternatives found, the chosen Value, and training and validation flags. ErrDescription and
 * IsValidationValid are get-only, so implementers derive them, while the confirm and required
 * flags can be set by callers.
 */
using System.Collections.Generic;
using CECommon.Structures;

namespace CECommon.Interfaces
{
    /// <summary>
    /// One extracted field with its alternatives and validation state
    /// </summary>
    public interface IExtractionResult
    {
        List<IAlternative> Alternatives { get; }
        string Value { get; set; }
        string ErrDescription { get; }
        IExtractionField ExtractionField { get; }
        TrainingStates TrainingState { get; set; }
        bool IsValidationConfirmed { get; set; }
        bool IsValidationConfirmUntrained { get; set; }
        bool IsValidationConfirmedInitial { get; set; }
        bool IsValidationValid { get; }
        bool IsValidationAlwaysValid { get; set; }
        bool IsValidationFieldRequired { get; set; }
    }
}
