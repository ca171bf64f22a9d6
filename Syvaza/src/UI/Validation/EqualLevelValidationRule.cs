/*
 * Rejects a level name that another level already uses, comparing names exactly with ==.
 */
using System.Linq;
using Syvaza.Services;

namespace Syvaza.UI.Validation
{
    public class EqualLevelValidationRule : ValidationRule
    {
        private IProjectService projectService;

        private readonly int? currentLevelId;

        public EqualLevelValidationRule(IProjectService projectService, int? currentLevelId)
        {
            this.projectService = projectService;
            this.currentLevelId = currentLevelId;
        }

        public override string IsValid(string input, string proprtyName)
        {
            var items = projectService.GetLevels();

            if (items == null)
            {
                return null;
            }

            // The level whose Id equals currentLevelId is skipped so an edited level may keep its
            // own name; with no current id any match fails, and a null list passes.
            return items.Any(l => l.Name == input && (!currentLevelId.HasValue || l.Id != currentLevelId)) ? "A Level with the same name exists" : null;
        }
    }
}
