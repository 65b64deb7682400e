/*
 * Types that update their settings from a ConfigMigration context.
 */
namespace CECommon.Interfaces
{
    public interface IMigrate
    {
        void Migrate(ConfigMigration migration);
    }
}
