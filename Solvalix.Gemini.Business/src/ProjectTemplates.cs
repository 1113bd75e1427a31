/*
 * Gives access to installed project templates through IProjectTemplateRepository on top of
 * BaseBusiness.
 */
namespace Solvalix.Gemini.Business
{
    using Commons;
    using Commons.Entity;
    using Solvalix.Foundation.Business;
    using Solvalix.Gemini.Contracts;
    using Solvalix.Gemini.Contracts.Business;
    using Solvalix.Gemini.Contracts.Data;
    using System.Collections.Generic;

    public class ProjectTemplates : BaseBusiness<InstalledProjectTemplate, IProjectTemplateRepository, UserContext>, IProjectTemplates
    {
        public ProjectTemplates(IProjectTemplateRepository repository, UserContext userContext)
            : base(repository, userContext)
        {
        }

        public override InstalledProjectTemplate Get(int id)
        {
            // Get adds nothing to the base lookup by id.
            return base.Get(id);
        }

        public override List<InstalledProjectTemplate> GetAll()
        {
            // GetAll goes straight to the repository instead of calling base.GetAll, so it
            // bypasses the base class implementation.
            return Repository.GetAll();
        }
    }
}
