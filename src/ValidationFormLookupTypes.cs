namespace CEActValidation
{
    /// <summary>
    /// What a lookup button of a form looks up, stored as int
    /// </summary>
    public enum ValidationFormLookupTypes
    {
        LocalDatabase,
        RelationalDatabase,
        ValidationRule
    }
}
