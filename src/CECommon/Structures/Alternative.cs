/*
 * Holds one candidate value of a field, with its display text, its rule outcome, its validation
 * flags and the page line it came from.
 */
using System;
using CECommon.Interfaces;

namespace CECommon.Structures
{
    /// <summary>
    /// One candidate value of a field
    /// </summary>
    [Serializable]
    public class Alternative : IAlternative
    {
        public string Value { get; set; }
        public string DisplayValue { get; set; }
        public string ErrDescription { get; set; }
        /// <summary>
        /// ExtractionResult.IsValidationValid counts only false as a failure, so null does not fail
        /// the field.
        /// </summary>
        public bool? IsValidationRuleValid { get; set; }
        public bool IsValidationConfirmed { get; set; }
        public bool IsValidationModified { get; set; }
        public object TrainingInitialTemplate { get; set; }
        public OcrLine Line { get; set; }
        public int PageIndex { get; set; }
        public string RecordIndex { get; set; }
        public Guid RecordDatabaseId { get; set; }
    }
}
