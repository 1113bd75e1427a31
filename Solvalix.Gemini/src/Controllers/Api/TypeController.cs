/*
 * Web API controllers that expose issue metadata (types, time types, priorities, severities,
 * statuses, resolutions, link types) and admin data (project templates, licensing, project groups
 * and memberships, Active Directory groups and mappings, organizations) over HTTP. Each action is
 * a thin pass-through. It is gated by AuthorizeApi, may check CurrentUser.IsGlobalAdmin and call
 * NotifyUnauthorized when that fails, then forwards to one call on MetaManager,
 * ProjectTemplateManager, ProjectGroupManager, OrganizationManager, GeminiContext or GeminiApp.
 * The metadata controllers let any authorized caller read, while every create, update, delete and
 * membership action checks for a global administrator and is marked Transactionable. No controller
 * declares fields of its own.
 */
using System.Collections.Generic;
using System.Web.Http;
using Solvalix.Gemini;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Commons;
using System.Web.Mvc;


namespace Solvalix.Gemini.Controllers.Api
{
    /// <summary>
    /// Sets the trio of attributes that every controller below repeats: output caching with zero
    /// duration and no cache location, the shared exception-handling filter, and
    /// ValidateInput(false), which turns off ASP.NET request validation so posted values containing
    /// markup are not rejected before binding.
    /// </summary>
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [Infrastructure.Api.ExceptionHandling]
    [ValidateInput(false)]
    public class TypeController : Infrastructure.Api.BaseApiController
    {
        /// <summary>
        /// Answers HTTP OPTIONS requests on this controller's route with the fixed string OK,
        /// without touching MetaManager or checking the user; it carries no AuthorizeApi attribute,
        /// unlike every other action in this controller.
        /// </summary>
        [System.Web.Http.HttpOptions]
        public string Options(string test)
        {
            return "OK";
        }

        /// <summary>
        /// Returns MetaManager.TypeGetAll() with no template argument. GetByTemplate below calls
        /// the overload that takes a template id, and Get(int id) fetches one type, so the three
        /// reads differ only by which MetaManager call they forward to.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi]
        public List<IssueTypeDto> Get()
        {
            return MetaManager.TypeGetAll();
        }

        [Infrastructure.Api.AuthorizeApi]
        public IssueTypeDto Get(int id)
        {
            return MetaManager.TypeGet(id);
        }

        /// <summary>
        /// Narrows the type list to one template by passing templateId to the TypeGetAll overload;
        /// the id is forwarded as received with no range check here.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi]
        public List<IssueTypeDto> GetByTemplate(int templateId)
        {
            return MetaManager.TypeGetAll(templateId);
        }       

        /// <summary>
        /// Creating a type requires a global administrator: the IsGlobalAdmin check comes before
        /// the manager call. The body binds to the IssueType entity, but the action returns
        /// whatever IssueTypeDto MetaManager.TypeCreate produces.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi, Infrastructure.Api.Transactionable]
        public IssueTypeDto Post(IssueType type)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return MetaManager.TypeCreate(type);
        }

        /// <summary>
        /// Updates with the bound IssueType exactly as posted, with no merge against the stored
        /// copy. This differs from OrganizationsController.Put, which copies stored members over
        /// the incoming entity first.
        /// </summary>
        [Infrastructure.Api.Transactionable]
        [Infrastructure.Api.AuthorizeApi]
        public IssueTypeDto Put(IssueType type)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return MetaManager.TypeUpdate(type);
        }

        /// <summary>
        /// Deletes by id after the admin check. Being void, a Web API call that raises no exception
        /// answers with an empty success response rather than a body.
        /// </summary>
        [Infrastructure.Api.Transactionable]
        [Infrastructure.Api.AuthorizeApi]
        public void Delete(int id)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            MetaManager.TypeDelete(id);
        }
    }

    /// <summary>
    /// Same read/create/update/delete layout as TypeController but without an OPTIONS action. Reads
    /// and the results of create and update are TimeType entities rather than DTOs.
    /// </summary>
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [Infrastructure.Api.ExceptionHandling]
    [ValidateInput(false)]
    public class TimeTypeController : Infrastructure.Api.BaseApiController
    {
        [Infrastructure.Api.AuthorizeApi]
        public List<TimeType> Get()
        {
            return MetaManager.TimeTypeGetAll();
        }

        [Infrastructure.Api.AuthorizeApi]
        public TimeType Get(int id)
        {
            return MetaManager.TimeTypeGet(id);
        }

        [Infrastructure.Api.AuthorizeApi]
        public List<TimeType> GetByTemplate(int templateId)
        {
            return MetaManager.TimeTypeGetAll(templateId);
        }

        /// <summary>
        /// Admin-gated create; the returned TimeType is whatever MetaManager.TimeTypeCreate hands
        /// back, not necessarily the instance that was posted.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi, Infrastructure.Api.Transactionable]
        public TimeType Post(TimeType type)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return MetaManager.TimeTypeCreate(type);
        }

        [Infrastructure.Api.Transactionable]
        [Infrastructure.Api.AuthorizeApi]
        public TimeType Put(TimeType type)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return MetaManager.TimeTypeUpdate(type);
        }

        /// <summary>
        /// Attribute order differs from the other Delete actions (AuthorizeApi listed first), but
        /// both attributes are present, as on every write action in this file.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi]
        [Infrastructure.Api.Transactionable]
        public void Delete(int id)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            MetaManager.TimeTypeDelete(id);
        }
    }

    /// <summary>
    /// Priority endpoints, mirroring TypeController: DTO results for reads and writes, entity input
    /// for Post and Put, and admin checks only on writes.
    /// </summary>
    [ValidateInput(false)]
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [Infrastructure.Api.ExceptionHandling]
    public class PriorityController : Infrastructure.Api.BaseApiController
    {
        [Infrastructure.Api.AuthorizeApi]
        public List<IssuePriorityDto> Get()
        {
            return MetaManager.PriorityGetAll();
        }

        /// <summary>
        /// Declared before Get(int id) here, unlike in TypeController; routing picks the action by
        /// name and parameters, not by declaration order.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi]
        public List<IssuePriorityDto> GetByTemplate(int templateId)
        {
            return MetaManager.PriorityGetAll(templateId);
        }

        [Infrastructure.Api.AuthorizeApi]
        public IssuePriorityDto Get(int id)
        {
            return MetaManager.PriorityGet(id);
        }

        /// <summary>
        /// The parameter is named Priority, so a body bound by name uses that identifier; the check
        /// and forwarding follow the same pattern as the other Post actions.
        /// </summary>
        [Infrastructure.Api.Transactionable]
        [Infrastructure.Api.AuthorizeApi]
        public IssuePriorityDto Post(IssuePriority Priority)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return MetaManager.PriorityCreate(Priority);
        }

        [Infrastructure.Api.Transactionable]
        [Infrastructure.Api.AuthorizeApi]
        public IssuePriorityDto Put(IssuePriority Priority)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return MetaManager.PriorityUpdate(Priority);
        }


        [Infrastructure.Api.AuthorizeApi]
        [Infrastructure.Api.Transactionable]
        public void Delete(int id)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            MetaManager.PriorityDelete(id);
        }
    }

    /// <summary>
    /// Severity endpoints with the same structure as PriorityController, forwarding to the Severity
    /// methods of MetaManager.
    /// </summary>
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [Infrastructure.Api.ExceptionHandling]
    [ValidateInput(false)]
    public class SeverityController : Infrastructure.Api.BaseApiController
    {
        [Infrastructure.Api.AuthorizeApi]
        public List<IssueSeverityDto> Get()
        {
            return MetaManager.SeverityGetAll();
        }

        [Infrastructure.Api.AuthorizeApi]
        public List<IssueSeverityDto> GetByTemplate(int templateId)
        {
            return MetaManager.SeverityGetAll(templateId);
        }

        [Infrastructure.Api.AuthorizeApi]
        public IssueSeverityDto Get(int id)
        {
            return MetaManager.SeverityGet(id);
        }

        /// <summary>
        /// Only global administrators reach SeverityCreate; the DTO it returns goes back to the
        /// caller unchanged.
        /// </summary>
        [Infrastructure.Api.Transactionable]
        [Infrastructure.Api.AuthorizeApi]
        public IssueSeverityDto Post(IssueSeverity Severity)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return MetaManager.SeverityCreate(Severity);
        }

        [Infrastructure.Api.Transactionable]
        [Infrastructure.Api.AuthorizeApi]
        public IssueSeverityDto Put(IssueSeverity Severity)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return MetaManager.SeverityUpdate(Severity);
        }

        [Infrastructure.Api.AuthorizeApi]
        [Infrastructure.Api.Transactionable]
        public void Delete(int id)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            MetaManager.SeverityDelete(id);
        }
    }

    /// <summary>
    /// Status endpoints with the same structure, returning IssueStatusDto values from MetaManager.
    /// </summary>
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [Infrastructure.Api.ExceptionHandling]
    [ValidateInput(false)]
    public class StatusController : Infrastructure.Api.BaseApiController
    {
        [Infrastructure.Api.AuthorizeApi]
        public List<IssueStatusDto> Get()
        {
            return MetaManager.StatusGetAll();
        }

        [Infrastructure.Api.AuthorizeApi]
        public List<IssueStatusDto> GetByTemplate(int templateId)
        {
            return MetaManager.StatusGetAll(templateId);
        }

        [Infrastructure.Api.AuthorizeApi]
        public IssueStatusDto Get(int id)
        {
            return MetaManager.StatusGet(id);
        }

        /// <summary>
        /// AuthorizeApi and Transactionable are combined in one attribute list here; this behaves
        /// the same as listing them separately.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi, Infrastructure.Api.Transactionable]
        public IssueStatusDto Post(IssueStatus Status)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return MetaManager.StatusCreate(Status);
        }

        [Infrastructure.Api.AuthorizeApi, Infrastructure.Api.Transactionable]
        public IssueStatusDto Put(IssueStatus Status)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return MetaManager.StatusUpdate(Status);
        }

        [Infrastructure.Api.Transactionable]
        [Infrastructure.Api.AuthorizeApi]
        public void Delete(int id)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            MetaManager.StatusDelete(id);
        }
    }

    /// <summary>
    /// Resolution endpoints. Like TimeTypeController, they return IssueResolution entities directly
    /// rather than DTOs.
    /// </summary>
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [Infrastructure.Api.ExceptionHandling]
    [ValidateInput(false)]
    public class ResolutionController : Infrastructure.Api.BaseApiController
    {
        [Infrastructure.Api.AuthorizeApi]
        public List<IssueResolution> Get()
        {
            return MetaManager.ResolutionGetAll();
        }

        [Infrastructure.Api.AuthorizeApi]
        public List<IssueResolution> GetByTemplate(int templateId)
        {
            return MetaManager.ResolutionGetAll(templateId);
        }

        [Infrastructure.Api.AuthorizeApi]
        public IssueResolution Get(int id)
        {
            return MetaManager.ResolutionGet(id);
        }

        /// <summary>
        /// Create passes the posted IssueResolution to ResolutionCreate after the admin check and
        /// returns the entity MetaManager gives back.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi, Infrastructure.Api.Transactionable]
        public IssueResolution Post(IssueResolution Resolution)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return MetaManager.ResolutionCreate(Resolution);
        }

        [Infrastructure.Api.AuthorizeApi, Infrastructure.Api.Transactionable]
        public IssueResolution Put(IssueResolution Resolution)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return MetaManager.ResolutionUpdate(Resolution);
        }

        [Infrastructure.Api.AuthorizeApi]
        [Infrastructure.Api.Transactionable]
        public void Delete(int id)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            MetaManager.ResolutionDelete(id);
        }
    }

    /// <summary>
    /// Read-only link type endpoints with no single-item Get and no write actions; any authorized
    /// caller may read them because there is no admin check.
    /// </summary>
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [Infrastructure.Api.ExceptionHandling]
    [ValidateInput(false)]
    public class LinkTypesController : Infrastructure.Api.BaseApiController
    {
        [Infrastructure.Api.AuthorizeApi]
        public List<IssueLinkType> Get()
        {
            return MetaManager.LinkTypeGetAll();
        }

        /// <summary>
        /// Filters link types by template through the LinkTypeGetAll overload, matching the
        /// GetByTemplate actions of the other metadata controllers.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi]
        public List<IssueLinkType> GetByTemplate(int templateId)
        {
            return MetaManager.LinkTypeGetAll(templateId);
        }
    }

    /// <summary>
    /// Installed project templates are read-only here, yet even the reads are admin-gated, unlike
    /// the metadata controllers above.
    /// </summary>
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [Infrastructure.Api.ExceptionHandling]
    [ValidateInput(false)]
    public class TemplateController : Infrastructure.Api.BaseApiController
    {
        [Infrastructure.Api.AuthorizeApi]
        public List<Commons.Entity.InstalledProjectTemplate> Get()
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return ProjectTemplateManager.GetAll();
        }

        /// <summary>
        /// Returns a single InstalledProjectTemplate from ProjectTemplateManager.Get for the given
        /// id after the admin check.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi]
        public Commons.Entity.InstalledProjectTemplate Get(int id)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return ProjectTemplateManager.Get(id);
        }
    }

    /// <summary>
    /// Exposes the application's license summary held on GeminiApp instead of going through a
    /// manager.
    /// </summary>
    [ValidateInput(false)]
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [Infrastructure.Api.ExceptionHandling]
    public class LicensingController : Infrastructure.Api.BaseApiController
    {
        /// <summary>
        /// The full LicenseSummary object is returned only after the global-admin check.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi]
        public Commons.System.LicenseSummary Get()
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return GeminiApp.LicenseSummary;
        }

        /// <summary>
        /// Needs only AuthorizeApi, so any authorized user can ask whether the license includes
        /// Breeze. The answer is the boolean from LicenseSummary.HasBreeze().
        /// </summary>
        [Infrastructure.Api.AuthorizeApi]
        public bool Breeze()
        {
            return GeminiApp.LicenseSummary.HasBreeze();
        }
    }

    /// <summary>
    /// Project group endpoints backed by ProjectGroupManager. Unlike the metadata controllers,
    /// every action here, reads included, checks for a global administrator.
    /// </summary>
    [ValidateInput(false)]
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [Infrastructure.Api.ExceptionHandling]
    public class ProjectGroupsController : Infrastructure.Api.BaseApiController
    {
        [Infrastructure.Api.AuthorizeApi]
        public List<ProjectGroup> Get()
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return ProjectGroupManager.GetAll();
        }

        [Infrastructure.Api.AuthorizeApi]
        public ProjectGroup Get(int id)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return ProjectGroupManager.Get(id);
        }

        /// <summary>
        /// Creates a project group from the posted entity and returns the result of
        /// ProjectGroupManager.Create.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi]
        [Infrastructure.Api.Transactionable]
        public ProjectGroup Post(ProjectGroup entity)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return ProjectGroupManager.Create(entity);
        }

        /// <summary>
        /// Sends the posted group to ProjectGroupManager.Update without loading the stored copy
        /// first.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi]
        [Infrastructure.Api.Transactionable]
        public ProjectGroup Put(ProjectGroup entity)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return ProjectGroupManager.Update(entity);
        }

        [Infrastructure.Api.AuthorizeApi]
        [Infrastructure.Api.Transactionable]
        public void Delete(int id)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

           ProjectGroupManager.Delete(id);
        }
    }


    /// <summary>
    /// Adds and removes users in project groups. In every action, id is the project group id and
    /// userId the user. The project variants tie a membership to one project, while the plain
    /// variants leave the project unset.
    /// </summary>
    [ValidateInput(false)]
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [Infrastructure.Api.ExceptionHandling]
    public class ProjectGroupMembershipController : Infrastructure.Api.BaseApiController
    {
        /// <summary>
        /// Removes a user's membership in group id for one specific project by passing projectId
        /// through to DeleteMembership.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi]
        [Infrastructure.Api.Transactionable]
        public void DeleteProject(int id, int userId, int projectId)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            ProjectGroupManager.DeleteMembership(id, userId, projectId);
        }

        /// <summary>
        /// Builds a new ProjectGroupMembership from the three route values, setting ProjectGroupId
        /// from id, and hands it to CreateMembership.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi]
        [Infrastructure.Api.Transactionable]
        public void JoinProject(int id, int userId, int projectId)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            var entity = new ProjectGroupMembership();
            entity.ProjectId = projectId;
            entity.ProjectGroupId = id;
            entity.UserId = userId;
            ProjectGroupManager.CreateMembership(entity);
        }

        /// <summary>
        /// Same removal as DeleteProject but passes null for the project, matching memberships
        /// created by Join.
        /// </summary>
        [Infrastructure.Api.AuthorizeApi]
        [Infrastructure.Api.Transactionable]
        public void Delete(int id, int userId)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            ProjectGroupManager.DeleteMembership(id, userId, null);
        }

        /// <summary>
        /// Adds a user to group id with no project attached; this null-project form pairs with
        /// Delete(id, userId).
        /// </summary>
        [Infrastructure.Api.AuthorizeApi]
        [Infrastructure.Api.Transactionable]
        public void Join(int id, int userId)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            var entity = new ProjectGroupMembership();
            // Setting ProjectId to null explicitly marks this as a group-wide membership rather
            // than one scoped to a project.
            entity.ProjectId = null;
            entity.ProjectGroupId = id;
            entity.UserId = userId;
            ProjectGroupManager.CreateMembership(entity);
        }
    }

    /// <summary>
    /// Active Directory group records, reached through GeminiContext.ActiveDirectory rather than a
    /// manager class; every action is admin-gated.
    /// </summary>
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [ValidateInput(false)]
    [Infrastructure.Api.ExceptionHandling]
    public class ActiveDirectoryGroupsController : Infrastructure.Api.BaseApiController
    {
        [Infrastructure.Api.AuthorizeApi]
        public List<ActiveDirectoryGroup> Get()
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return GeminiContext.ActiveDirectory.GetAll();
        }

        [Infrastructure.Api.AuthorizeApi]
        public ActiveDirectoryGroup Get(int id)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return GeminiContext.ActiveDirectory.Get(id);
        }

        /// <summary>
        /// Creates an Active Directory group record from the posted entity and returns the result
        /// of GeminiContext.ActiveDirectory.Create.
        /// </summary>
        [Infrastructure.Api.Transactionable]
        [Infrastructure.Api.AuthorizeApi]
        public ActiveDirectoryGroup Post(ActiveDirectoryGroup entity)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return GeminiContext.ActiveDirectory.Create(entity);
        }

        
        [Infrastructure.Api.Transactionable]
        [Infrastructure.Api.AuthorizeApi]
        public ActiveDirectoryGroup Put(ActiveDirectoryGroup entity)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return GeminiContext.ActiveDirectory.Update(entity);
        }

        /// <summary>
        /// Deletes the Active Directory group record with the given id after the admin check.
        /// </summary>
        [Infrastructure.Api.Transactionable]
        [Infrastructure.Api.AuthorizeApi]
        public void Delete(int id)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            GeminiContext.ActiveDirectory.Delete(id);
        }
    }

    /// <summary>
    /// Mappings between Active Directory groups and project groups, stored through
    /// GeminiContext.ProjectGroups. It offers only list, create and update, with no single-item Get
    /// or Delete.
    /// </summary>
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [Infrastructure.Api.ExceptionHandling]
    [ValidateInput(false)]
    public class ActiveDirectoryGroupMappingController : Infrastructure.Api.BaseApiController
    {
        [Infrastructure.Api.AuthorizeApi]
        public List<ActiveDirectoryGroupMapping> Get()
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return GeminiContext.ProjectGroups.GetActiveGroupMappings();
        }

        /// <summary>
        /// Creates a mapping from the posted entity through CreateActiveGroupMapping and returns
        /// what that call gives back.
        /// </summary>
        [Infrastructure.Api.Transactionable]
        [Infrastructure.Api.AuthorizeApi]
        public ActiveDirectoryGroupMapping Post(ActiveDirectoryGroupMapping entity)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return GeminiContext.ProjectGroups.CreateActiveGroupMapping(entity);
        }

        [Infrastructure.Api.AuthorizeApi]
        [Infrastructure.Api.Transactionable]
        public ActiveDirectoryGroupMapping Put(ActiveDirectoryGroupMapping entity)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return GeminiContext.ProjectGroups.UpdateActiveGroupMapping(entity);
        }
    }

    /// <summary>
    /// Organization endpoints backed by OrganizationManager, with every action admin-gated. Put is
    /// the one action in this file that merges stored data into the incoming entity before saving.
    /// </summary>
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [Infrastructure.Api.ExceptionHandling]
    [ValidateInput(false)]
    public class OrganizationsController : Infrastructure.Api.BaseApiController
    {
        [Infrastructure.Api.AuthorizeApi]
        public List<Organization> Get()
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return OrganizationManager.GetAll();
        }

        [Infrastructure.Api.AuthorizeApi]
        public Organization Get(int id)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return OrganizationManager.Get(id);
        }

        [Infrastructure.Api.Transactionable]
        [Infrastructure.Api.AuthorizeApi]
        public Organization Post(Organization entity)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            return OrganizationManager.Create(entity);
        }

        [Infrastructure.Api.AuthorizeApi]
        [Infrastructure.Api.Transactionable]
        public Organization Put(Organization entity)
        {
            // The admin check runs before the stored organization is loaded, so the lookup below
            // happens only after the gate.
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            // Loads the stored organization by the incoming entity's Id through
            // GeminiContext.Organizations, while the save below goes through OrganizationManager.
            var current = GeminiContext.Organizations.Get(entity.Id);
            
            //don;t overwrite memebrs
            entity.Members_Persist = current.Members_Persist;

            // Because Members_Persist was replaced with the stored value, this update changes the
            // organization's other fields but keeps its existing member list, whatever members the
            // client posted.
            return OrganizationManager.Update(entity);
        }

        [Infrastructure.Api.AuthorizeApi]
        [Infrastructure.Api.Transactionable]
        public void Delete(int id)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            OrganizationManager.Delete(id);
        }
    }
}
