/*
 * Persists projects, levels, scans and links in a local SQLite file whose path comes from the
 * platform ISQLite service, and creates the four tables on construction. Every query runs through
 * RunFunc, which blocks on the async sqlite-net call, so every member here is synchronous to
 * callers. Deletes cascade downward, from project to levels to scans to links, removing children
 * first. Saves share InsertOrUpdate, which writes the generated key back onto new entities.
 * GetScans also flags each scan whose links reach outside the returned set.
 */
using Autofac;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Syvaza.Data;
using Xamarin.Forms;

namespace Syvaza.Services
{
    public class DatabaseRepository : IRepository
    {
        public const string DATABASE_NAME = "projects.db";
        private string databasePath;

        private SQLiteAsyncConnection Database { get; set; }
        public DatabaseRepository()
        {
            databasePath = DependencyService.Get<ISQLite>().GetDatabasePath(DATABASE_NAME);
            Database = new SQLiteAsyncConnection(databasePath);
            RunFunc(db => db.CreateTableAsync<Data.Project>());
            RunFunc(db => db.CreateTableAsync<Data.Level>());
            RunFunc(db => db.CreateTableAsync<Data.Scan>());
            RunFunc(db => db.CreateTableAsync<Data.Link>());
        }

        /// <summary>
        /// Waits on the task with Result, blocking the calling thread until the database call
        /// finishes; an exception from the call surfaces wrapped in an AggregateException.
        /// </summary>
        public T RunFunc<T>(Func<SQLiteAsyncConnection, Task<T>> action)
        {
            return action(Database).Result;
        }

        public IEnumerable<Project> GetProjects()
        {
            var projects = RunFunc(db => db.Table<Project>().ToListAsync());
            // ParseExact needs every Date in day-month-two-digit-year form, and the result is
            // newest first; because OrderByDescending is lazy, a malformed date throws when the
            // result is enumerated, not here.
            return projects.OrderByDescending(u => DateTime.ParseExact(u.Date, "dd-MM-yy", CultureInfo.InvariantCulture));
        }

        public Project GetProject(int id)
        {
            // GetAsync throws when no row has this key, whereas GetScan uses FindAsync, which
            // returns null instead.
            return RunFunc(db => db.GetAsync<Project>(id));
        }

        public void SaveProject(Project item)
        {
            InsertOrUpdate(item);
        }

        public void DeleteProject(int id)
        {
            var levels = GetLevels(id);
            foreach (var level in levels)
            {
                DeleteLevel(level.Id.Value);
            }
            RunFunc(db => db.DeleteAsync<Project>(id));
        }

        public List<Level> GetLevels(int projectId)
        {
            return RunFunc(db => db.Table<Level>().Where(l => l.ProjectId == projectId).ToListAsync());
        }

        public void DeleteLevel(int id)
        {
            var scans = GetScans(id);
            foreach (var scan in scans)
            {
                DeleteScan(scan.Id.Value);
            }
            RunFunc(db => db.DeleteAsync<Level>(id));
        }

        public void SaveLevel(Level level)
        {
            InsertOrUpdate(level);
        }

        public Level GetLevel(int id)
        {
            return RunFunc(db => db.GetAsync<Level>(id));
        }

        public List<Scan> GetScans(int levelId, string type = null)
        {
            var requestedScans = RunFunc(db => 
                db.Table<Scan>().Where(s => s.LevelId == levelId && (type == null || type == s.Type)).ToListAsync());
            foreach(var scan in requestedScans)
            {
                var links = GetLinks(scan.Id.Value);
                // A scan is multi-level when any of its links has an end outside requestedScans,
                // and a scan with no links gets false. With a type filter, links to scans of
                // another type on the same level also count as outside.
                scan.MultiLevelScan = !links.All(l => 
                          requestedScans.Any(s => s.Id == l.StartScanId) && requestedScans.Any(s => s.Id == l.EndScanId));
            }
            return requestedScans;
        }

        public void DeleteScan(int id)
        {
            var links = GetLinks(id);
            foreach (var link in links)
            {
                DeleteLink(link.Id.Value);
            }
            RunFunc(db => db.DeleteAsync<Scan>(id));
        }

        public void SaveScan(Scan scan)
        {
            InsertOrUpdate(scan);
        }

        public List<Link> GetLinks(int scanId)
        {
            return RunFunc(db => db.Table<Link>().Where(s => s.StartScanId == scanId || s.EndScanId == scanId).ToListAsync());
        }

        public void DeleteLink(int id)
        {
            RunFunc(db => db.DeleteAsync<Link>(id));
        }

        public void SaveLink(Link link)
        {
            InsertOrUpdate(link);
        }

        private void InsertOrUpdate(IEntity entity)
        {
            // A null Id marks a new row; InsertOrReplaceAsync then inserts it, and the key is read
            // back afterward.
            bool wasInserted = entity.Id == null;
            RunFunc(db => db.InsertOrReplaceAsync(entity));
            if (wasInserted)
                entity.Id = GetInsertedId();
        }

        private int GetInsertedId()
        {
            const string sql = "select last_insert_rowid()";
            // last_insert_rowid is per connection, so this must follow the insert on the same
            // Database connection; the 64-bit value is narrowed to int.
            return (int)RunFunc(db => db.ExecuteScalarAsync<long>(sql));
        }

        public Scan GetScan(int scanId)
        {
            return RunFunc(db => db.FindAsync<Scan>(scanId));
        }
    }
}
