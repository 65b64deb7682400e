/*
 * Kinds of database; LocalDatabase reports Local through DatabaseType.
 */
namespace CEActExtraction.Settings.ExtractionTypes
{
    public enum DatabaseTypes
    {
        None,
        Local,
        Remote
    }
}
