/*
 * Persistence for projects, levels, scans and links, each with save, get and delete by integer id.
 */
using System.Collections.Generic;

namespace Syvaza.Services
{
    public interface IRepository
    {
        void SaveProject(Data.Project item);
        IEnumerable<Data.Project> GetProjects();
        Data.Project GetProject(int id);
        void DeleteProject(int id);
        List<Data.Level> GetLevels(int projectId);
        void DeleteLevel(int id);
        void SaveLevel(Data.Level item);
        Data.Level GetLevel(int id);
        List<Data.Scan> GetScans(int levelId, string type = null);
        Data.Scan GetScan(int scanId);
        void DeleteScan(int id);
        void SaveScan(Data.Scan scan);
        /// <summary>
        /// Links are fetched by scan id, not by level.
        /// </summary>
        List<Data.Link> GetLinks(int scanId);
        void DeleteLink(int id);
        void SaveLink(Data.Link link);
    }
}
