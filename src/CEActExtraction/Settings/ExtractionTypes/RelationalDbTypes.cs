/*
 * The server kinds RelationalDatabase can open a connection to.
 */
namespace CEActExtraction.Settings.ExtractionTypes
{
    public enum RelationalDbTypes
    {
        SqlServer,
        PostgreSql
    }
}
