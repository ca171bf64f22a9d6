/*
 * Rejects a project name already taken by a repository project, ignoring the project whose Id
 * matches currentId so that one can keep its own name when edited.
 */
using System;
using System.Linq;
using Syvaza.Data;
using Syvaza.Services;

namespace Syvaza.UI.Validation
{
    public class EqualProjectValidationRule : ValidationRule
    {
        private IRepository repository;

        private readonly int? currentId;

        public EqualProjectValidationRule(IRepository repository, int? current)
        {
            this.repository = repository;
            currentId = current;
        }

        public override string IsValid(string input, string proprtyName)
        {
            var items = repository.GetProjects();

            return items.Any(l => l.Name == input &&(!currentId.HasValue|| !l.Id.Equals(currentId))) ? "A Project with the same name exists" : null;
        }
    }
}
