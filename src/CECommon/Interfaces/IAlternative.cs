/*
 * A candidate value of an extracted field. RelationalDatabase.SearchAlternative compares its Value
 * with a table column, first stripping leading zeros when asked. The other members carry display
 * text, validation flags, an OCR line with its page, and a record reference.
 */
using System;
using CECommon.Structures;

namespace CECommon.Interfaces
{
    /// <summary>
    /// One candidate value of a field
    /// </summary>
    public interface IAlternative
    {
        string Value { get; set; }
        string DisplayValue { get; set; }
        string ErrDescription { get; set; }
        bool? IsValidationRuleValid { get; set; }
        bool IsValidationConfirmed { get; set; }
        bool IsValidationModified { get; set; }
        object TrainingInitialTemplate { get; set; }
        OcrLine Line { get; set; }
        int PageIndex { get; set; }
        string RecordIndex { get; set; }
        Guid RecordDatabaseId { get; set; }
    }
}
