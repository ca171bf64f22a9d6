/*
 * Keeps the currently open project and the level being edited, and uses IRepository for level and
 * naming work scoped to that project. Level deletes and saves broadcast LevelListChanged and
 * LevelUpdated, which MapService listens for to refresh its active level. Init or SaveProject must
 * set a project first; otherwise GetLevels returns null and DeleteLevel throws on ProjectId.Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvaza.Data;
using Xamarin.Forms;

namespace Syvaza.Services
{
    public class ProjectService : IProjectService
    {
        private IRepository repository;

        public Project Project { get; private set; }
        public Level EditingLevel { get; set; }
        public int? ProjectId => Project?.Id;

        public ProjectService(IRepository repository, IMapService mapService)
        {
            this.repository = repository;
		}

        public void Init(Project project)
        {
            Project = project;
            if (project == null)
                EditingLevel = null;
        }

        public List<Level> GetLevels()
        {
            if (!ProjectId.HasValue)
                return null;

            return repository.GetLevels(ProjectId.Value);
        }

        public void DeleteLevel(int id)
        {
            repository.DeleteLevel(id);

            // Sends the levels left after the delete, so listeners can tell whether their level
            // still exists.
            MessagingCenter.Send<object, object>(this, MessageId.LevelListChanged, repository.GetLevels(ProjectId.Value));
        }

        public void SaveLevel(Level item)
        {
            // A level with no image gets a fixed placeholder value before it is stored.
            item.Image = item.Image ?? "$defaultBackground$";
            repository.SaveLevel(item);

            MessagingCenter.Send<object, object>(this, MessageId.LevelUpdated, item);
        }

        private List<Scan> GetAllScans(string type)
        {
            List<Scan> result = new List<Scan>();
            foreach (var level in GetLevels())
            {
                result.AddRange(repository.GetScans(level.Id.Value, type ));
            }
            return result;
        }

        public string CreateScanName()
        {
            var scanList = GetAllScans(Scan.ScanTypeId);
            // Start must parse as an int, and the zero padding keeps its width. With Prefix S and
            // Start 001 the first name is S001, then S002 if S001 is taken on any level of the
            // project. Once the number outgrows the width, as with 1000, no zeros are added.
            var num = int.Parse(Project.Start);
            var len = Project.Start.Length;
            string name;
            do
            {
                name = Project.Prefix + num;

                if (len > num.ToString().Length)
                {
					name = Project.Prefix;
					for (int i = 0; i < (len - num.ToString().Length); i++)
						name += "0";
					name += num.ToString();
                }

                num++;
            }
            while (scanList.Any(s => s.Name.Equals(name)));

            return name;
        }

		public string CreateTargetName()
		{
            var scanList = GetAllScans(Scan.TargetTypeId);
            // Same numbering as CreateScanName, using the target prefix and start and checking
            // only target scans.
            var num = int.Parse(Project.TargetStart);
            var len = Project.TargetStart.Length;
            string name;
            do
            {
            	name = Project.TargetPrefix + num;

				if (len > num.ToString().Length)
                {
					name = Project.TargetPrefix;
					for (int i = 0; i < (len - num.ToString().Length); i++)
						name += "0";
					name += num.ToString();
                }

                num++;
            }
			while (scanList.Any(s => s.Name.Equals(name)));
            
			return name;
		}

        public Project GetProject(int id)
        {
            return repository.GetProject(id);
        }

        public void SaveProject(Project item)
        {
            repository.SaveProject(item);
            // Assigned after the save, so a new project already carries its generated Id.
            Project = item;
        }
    }
}
