/*
 * A settings object whose FieldFormatterType tells which formatter kind it is.
 */
namespace CECommon.Interfaces
{
    public interface IFieldFormatter : ISettingsObject
    {
        FieldFormatterTypes FieldFormatterType { get; }
    }
}
