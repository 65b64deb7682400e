/*
 * An empty interface that declares no members.
 */
namespace CECommon.Interfaces
{
    public interface IDatabase
    {
    }
}
