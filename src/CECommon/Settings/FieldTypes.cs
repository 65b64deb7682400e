namespace CECommon.Settings
{
    /// <summary>
    /// The kind of value a validation field holds, stored as int
    /// </summary>
    public enum FieldTypes
    {
        SingleFile,
        MultipleFiles
    }
}
