/*
 * Holds the loaded project and the level being edited. It also manages that project's levels and
 * creates names for scans and targets.
 */
using System.Collections.Generic;
using Syvaza.Data;

namespace Syvaza.Services
{
    public interface IProjectService
    {
        Project Project { get; }
        int? ProjectId { get; }
        Project GetProject(int id);
        void Init(Project project);
        void DeleteLevel(int id);
        void SaveLevel(Level item);
        List<Level> GetLevels();
        Level EditingLevel { get; set; }
        string CreateScanName();
        string CreateTargetName();
        void SaveProject(Project item);
    }
}
