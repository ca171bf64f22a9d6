/*
 * Gives the full path of a SQLite database file on Android by joining the app's personal folder
 * with the given file name.
 */
using System;
using System.IO;
using Syvaza.Data;
using Syvaza.Droid.Data;
using Xamarin.Forms;

[assembly: Dependency(typeof(SQLite_Android))]
namespace Syvaza.Droid.Data
{
    public class SQLite_Android : ISQLite
    {
        public SQLite_Android()
        {
        }

        public string GetDatabasePath(string sqliteFilename)
        {
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal); // Documents folder
            return Path.Combine(documentsPath, sqliteFilename);
        }
    }
}
