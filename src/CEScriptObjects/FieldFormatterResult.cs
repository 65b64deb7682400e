namespace CEScriptObjects
{
    /// <summary>
    /// What a script formatter returns
    /// </summary>
    public class FieldFormatterResult
    {
        public bool IsValid { get; set; }
        public string ErrorDescription { get; set; }
        public string FormattedValue { get; set; }
    }
}
