namespace CEActValidation.Settings.ValidationRules
{
    /// <summary>
    /// The kinds of validation rule. Regex is 0, the type a rule reports when it sets none.
    /// </summary>
    public enum ValidationRuleTypes
    {
        Regex = 0,
        List,
        Lookup,
        Simple,
        Date,
        Function,
        Script,
        Invoice,
        InvoiceCalculations = Invoice
    }
}
