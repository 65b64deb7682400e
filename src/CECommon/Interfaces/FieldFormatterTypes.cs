namespace CECommon.Interfaces
{
    /// <summary>
    /// The kinds of field formatter; the ...Formatter names are the same values
    /// </summary>
    public enum FieldFormatterTypes
    {
        Simple,
        Date,
        Script,
        Amount,
        SimpleFormatter = Simple,
        DateFormatter = Date,
        ScriptFormatter = Script,
        AmountFormatter = Amount
    }
}
