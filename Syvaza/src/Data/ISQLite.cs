/*
 * Gives the platform-specific full path for a database file name.
 */
namespace Syvaza.Data
{
    public interface ISQLite
    {
        string GetDatabasePath(string filename);
    }
}
