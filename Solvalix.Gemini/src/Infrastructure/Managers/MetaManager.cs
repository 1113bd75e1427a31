/*
 * Serves issue metadata (types, statuses, priorities, severities, resolutions, time types, test
 * types and link types) by reading entities from the shared cache's Meta store and writing changes
 * through GeminiContext.Meta. Reads turn cached entities into DTOs whose image path is built from
 * UserContext.Url. Several single-id lookups also memoize results in per-instance dictionaries, so
 * repeated reads through one manager reuse the same DTO object. Each create, update and delete is
 * wrapped in GeminiEventDispatcher Before and After calls, and the entity returned by the Before
 * call is the one persisted. StatusGetWorkflow works out which statuses an issue may move to from
 * the type's workflow, the user's project groups and parent/child closure, and CanStatusMove
 * checks a target against that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    /// <summary>
    /// The memo dictionaries live as long as this instance. Entries are only ever added in this
    /// class, never removed or refreshed, so a DTO memoized before an update made through the same
    /// instance keeps its earlier values.
    /// </summary>
    public class MetaManager : BaseManager
    {
        /// <summary>
        /// Filled by TypeGet(int), TypeGet(List&lt;int&gt;), the TypeGetAll overloads and
        /// GetTypeImage. Each add is guarded by ContainsKey, so the first DTO stored for an id is
        /// the one kept.
        /// </summary>
        Dictionary<int, IssueTypeDto>               _types;
        Dictionary<int, IssuePriorityDto>           _priorities;
        Dictionary<int, IssueSeverityDto>           _severities;
        Dictionary<int, IssueStatusDto>             _statuses;
        /// <summary>
        /// Unlike the first four dictionaries, this one and the next two hold raw entities rather
        /// than DTOs, because resolutions, time types and link types are returned without
        /// conversion.
        /// </summary>
        Dictionary<int, IssueResolution>            _resolutions;
        Dictionary<int, TimeType>                   _timeTypes;
        Dictionary<int, TestTypeDto>                _testTypes;
        Dictionary<int, IssueLinkType>              _linkTypes;
        /// <summary>
        /// A null value means "not computed yet". StatusGetClosed and ResolutionGetFinal fill these
        /// once and then hand back the same list object, so a caller that modifies the returned
        /// list changes what later calls see.
        /// </summary>
        List<int>                                   _finalStatuses, _finalResolutions;
        
        /// <summary>
        /// Shares the other manager's cache, user context and Gemini context but starts with empty
        /// memo dictionaries. It is the constructor used when one manager builds another from
        /// itself, as StatusGetWorkflow and the filter methods do with the managers they create.
        /// </summary>
        public MetaManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext) { }
        
        public MetaManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext) : base(cache, userContext, geminiContext)
        {
            _types          = new Dictionary<int, IssueTypeDto>();
            _priorities     = new Dictionary<int, IssuePriorityDto>();
            _severities     = new Dictionary<int, IssueSeverityDto>();
            _statuses       = new Dictionary<int, IssueStatusDto>();
            _resolutions    = new Dictionary<int, IssueResolution>();
            _timeTypes      = new Dictionary<int, TimeType>();
            _testTypes      = new Dictionary<int, TestTypeDto>();
            _linkTypes      = new Dictionary<int, IssueLinkType>();
            
            // Null rather than an empty list keeps "never computed" apart from "computed and no
            // status or resolution is final".
            _finalStatuses  = null;
            _finalResolutions  = null;
        }

        #region Conversions
        /// <summary>
        /// Returns null for a null entity; the lookups rely on this, so a missing id yields null
        /// instead of throwing. FullImagePath is a plain string concatenation with no separator
        /// added, so a Url ending in a slash plus an image "bug.png" gives the Url followed
        /// directly by "bug.png". The screen and workflow copying further down writes onto the
        /// passed entity's own Screen and Workflow objects, so the caller's entity is changed as
        /// well.
        /// </summary>
        public IssueTypeDto Convert(IssueType entity)
        {
            if (entity == null)
                return null;

            IssueTypeDto dto = new IssueTypeDto(entity);
            dto.FullImagePath = UserContext.Url + entity.Image;

            // A nonzero ReferenceId makes the type take its create, edit and view screens from the
            // referenced type in the cache. A ReferenceId of zero leaves the entity's own screen
            // values untouched.
            if (entity.Screen.ReferenceId != 0)
            {
                Screen sc = Cache.Meta.TypeGet(entity.Screen.ReferenceId).Screen;
                entity.Screen.Create = sc.Create;
                entity.Screen.Edit = sc.Edit;
                entity.Screen.View = sc.View;
            }

            // The workflow is inherited in the same way as the screens: a nonzero ReferenceId
            // copies the referenced type's status list and AllowAll flag. StatusGetWorkflow later
            // reads exactly these two members from the type.
            if (entity.Workflow.ReferenceId != 0)
            {
                ItemWorkflow wf = Cache.Meta.TypeGet(entity.Workflow.ReferenceId).Workflow;
                entity.Workflow.Status = wf.Status;
                entity.Workflow.AllowAll = wf.AllowAll;
            }
            return dto;
        }

        /// <summary>
        /// Same pattern as the type conversion, without any reference resolution. UserContext is
        /// not checked here, unlike the test type conversion.
        /// </summary>
        public IssuePriorityDto Convert(IssuePriority entity)
        {
            if (entity == null)
                return null;

            IssuePriorityDto dto = new IssuePriorityDto(entity);
            dto.FullImagePath = UserContext.Url + entity.Image;
            return dto;
        }

        public IssueSeverityDto Convert(IssueSeverity entity)
        {
            if (entity == null)
                return null;

            IssueSeverityDto dto = new IssueSeverityDto(entity);
            dto.FullImagePath = UserContext.Url + entity.Image;
            return dto;
        }

        public IssueStatusDto Convert(IssueStatus entity)
        {
            if (entity == null)
                return null;

            IssueStatusDto dto = new IssueStatusDto(entity);
            dto.FullImagePath = UserContext.Url + entity.Image;
            return dto;
        }

        /// <summary>
        /// Sets the image path only when a user context exists and its Url has a value according to
        /// the HasValue extension. Otherwise FullImagePath stays at whatever the DTO constructor
        /// gave it.
        /// </summary>
        public TestTypeDto Convert(TestTypeOLD entity)
        {
            if (entity == null)
                return null;

            TestTypeDto dto = new TestTypeDto(entity);
            if (UserContext != null && UserContext.Url.HasValue())
                dto.FullImagePath =  UserContext.Url + entity.Image;
            return dto;
        }

        #endregion

        #region IssueType
        /// <summary>
        /// Memoized per id. Because Convert(null) returns null, an id missing from the cache stores
        /// a null entry, and later calls return that null without asking the cache again.
        /// </summary>
        public IssueTypeDto TypeGet(int id)
        {
            if (!_types.ContainsKey(id))
            {
                IssueType entity = Cache.Meta.TypeGet(id);
                _types.Add(id, Convert(entity));
            }
            return _types[id];
        }

        /// <summary>
        /// Returns the first type in the template whose label matches the name ignoring case,
        /// converted and not memoized. When nothing matches the result is null.
        /// </summary>
        public IssueTypeDto TypeGet(int templateId, string name)
        {
            return Convert(Cache.Meta.TypeGet().Find(t => t.TemplateId == templateId && t.Label.Equals(name, StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// Walks the cached types rather than the id list, so unknown ids are dropped and an id
        /// listed twice still yields one DTO. Each returned DTO comes from a fresh Convert. The
        /// memo only gains ids it lacked, so a returned object can differ from the instance already
        /// memoized for the same id.
        /// </summary>
        public List<IssueTypeDto> TypeGet(List<int> ids)
        {
            List<IssueType> entities = Cache.Meta.TypeGet().FindAll(t => ids.Contains(t.Id));
            var ret = new List<IssueTypeDto>(entities.Count);
            foreach (IssueType entity in entities)
            {
                IssueTypeDto dto = Convert(entity);
                if (!_types.ContainsKey(entity.Id))
                {
                    _types.Add(entity.Id, dto);
                }
                ret.Add(dto);
            }
            // List.Sort with the default comparer relies on IssueTypeDto's own ordering; the same
            // holds for every DTO list sorted in this class.
            ret.Sort();
            return ret;
        }

        /// <summary>
        /// Shared conversion loop for the TypeGetAll overloads. Like TypeGet(List&lt;int&gt;), it
        /// returns fresh DTOs and only adds ids the memo lacks.
        /// </summary>
        private List<IssueTypeDto> TypeGetAll(List<IssueType> types, bool sort = true)
        {
            var ret = new List<IssueTypeDto>(types.Count);
            foreach (IssueType entity in types)
            {
                IssueTypeDto dto = Convert(entity);
                if (!_types.ContainsKey(entity.Id))
                {
                    _types.Add(entity.Id, dto);
                }
                ret.Add(dto);
            }

            // TypeGetAll() passes false, so the unfiltered list keeps the cache's order, while the
            // template-filtered overloads come back sorted.
            if (sort)
                ret.Sort();

            return ret;
        }

        /// <summary>
        /// Keeps each cached type whose template matches the template of any listed project. For
        /// example, projects on templates 3, 3 and 5 yield the types of templates 3 and 5, each
        /// type once, because the scan runs over types rather than projects.
        /// </summary>
        public List<IssueTypeDto> TypeGetAll(List<ProjectDto> projectIds)
        {
            return TypeGetAll(Cache.Meta.TypeGet().FindAll(t => projectIds.Find(p => p.Template.Id == t.TemplateId) != null));
        }

        public List<IssueTypeDto> TypeGetAll(List<int> templateIds)
        {
            return TypeGetAll(Cache.Meta.TypeGet().FindAll(t => templateIds.Contains(t.TemplateId)));
        }

        public List<IssueTypeDto> TypeGetAll(int templateId)
        {
            return TypeGetAll(Cache.Meta.TypeGet().FindAll(t => t.TemplateId == templateId));
        }

        public List<IssueTypeDto> TypeGetAll()
        {
            return TypeGetAll(Cache.Meta.TypeGet(), false);
        }

        public IssueTypeDto TypeCreate(IssueType entity)
        {
            // The Before hook runs first and may replace the entity, so the sequence check below
            // sees the hook's version.
            entity = GeminiEventDispatcher.Instance.BeforeCreated(UserContext.User.Entity, entity);

            // A zero Sequence means "append at the end of this template". For existing sequences
            // 1, 2 and 5 the new type gets 6. In a template with no types the sequence stays 0.
            if (entity.Sequence == 0)
            {
                List<IssueTypeDto> items = TypeGetAll(entity.TemplateId);
                if(items.Count > 0)
                    entity.Sequence = items.Max(t => t.Entity.Sequence) + 1;
            }

            // The entity returned by the store, not the one passed in, goes to the After hook and
            // to Convert, so values assigned by the store, such as a new Id, reach the caller.
            entity = GeminiContext.Meta.TypeCreate(entity);
            GeminiEventDispatcher.Instance.AfterCreated(UserContext.User.Entity, entity);
            return Convert(entity);
        }

        public IssueTypeDto TypeUpdate(IssueType entity)
        {
            // The previous state is read from GeminiContext rather than the cache, and it is read
            // before the Before hook runs, so both hooks receive the stored values as they were
            // before this update.
            IssueType oldEntity = GeminiContext.Meta.TypeGet(entity.Id);
            entity = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, entity, oldEntity);
            entity = GeminiContext.Meta.TypeUpdate(entity);
            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, entity, oldEntity);
            return Convert(entity);
        }

        public void TypeDelete(int id)
        {
            // The entity is loaded before deletion so that the After hook can still be given what
            // was removed once it no longer exists in the store.
            IssueType entity = GeminiContext.Meta.TypeGet(id);
            entity = GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, entity);
            GeminiContext.Meta.TypeDelete(id);
            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, entity);

        }
        #endregion

        #region IssueStatus

        /// <summary>
        /// Returns the current status (or its equivalent in the type's template) first, followed by
        /// the statuses reachable from it. When AllowAll is set the list is simply every status of
        /// the template. When the status has no entry in the workflow, the list is every status the
        /// workflow names. Otherwise it is the transitions open to the user's groups, with closure
        /// rules marking some of them Disabled.
        /// </summary>
        public List<IssueStatusDto> StatusGetWorkflow(IssueType type, IssueStatus status, Issue issue)
        {
            List<IssueStatusDto> ret = new List<IssueStatusDto>();

            // With AllowAll, the full sorted status list of the template is returned, and the
            // current status keeps its sorted position when a status with the same label is
            // present.
            if (type.Workflow.AllowAll)
            {
                ret.AddRange(StatusGetAll(type.TemplateId));

                
                IssueStatusDto dto = ret.Find(s => s.Entity.Label.Equals(status.Label, StringComparison.InvariantCultureIgnoreCase));
                // No status in the template carries the current label, so the current status is
                // put in front. This keeps the issue's present value in the list even though it
                // belongs to no status of this template.
                if (dto == null)
                {
                    if (status.TemplateId != type.TemplateId)
                    {
                        List<IssueStatusDto> statuses = StatusGetAll(type.TemplateId);
                        IssueStatusDto statusdto = statuses.Find(s => string.Compare(s.Entity.Label, status.Label, StringComparison.InvariantCultureIgnoreCase) == 0);
                        if (statusdto != null)
                            status = statusdto.Entity;
                    }
                    ret.Insert(0, Convert(status));
                }
                return ret;
            }
            ItemWorkflow.WorkflowItem item;

            // When the status belongs to the type's template it is added as the leading entry and
            // is looked up in the workflow by id.
            if (status.TemplateId == type.TemplateId)
            {
                ret.Add(Convert(status));
                item = type.Workflow.Status.Find(s => s.StatusId == status.Id);
                // The status has no workflow entry, so every status the workflow lists is offered,
                // and ids unknown to the cache are skipped. A listed status with the same label as
                // the current one (ignoring case) takes the leading slot instead of being
                // appended.
                if (item == null)
                {
                    foreach (var s in type.Workflow.Status)
                    {
                        IssueStatusDto dto = StatusGet(s.StatusId);
                        if (dto != null)
                        {
                            if (string.Compare(status.Label, dto.Entity.Label, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                ret.RemoveAt(0);
                                ret.Insert(0, dto);
                            }
                            else
                                ret.Add(dto);
                        }
                    }
                    return ret;
                }
            }
            else
            {
                // The status comes from another template, so it is mapped to the status with the
                // same label in the type's template. When no label matches it falls back to the
                // first status in sorted order, which assumes the template has at least one
                // status.
                List<IssueStatusDto> statuses = StatusGetAll(type.TemplateId);
                IssueStatusDto statusdto = statuses.Find(s => string.Compare(s.Entity.Label, status.Label, StringComparison.InvariantCultureIgnoreCase) == 0);
                if (statusdto == null)
                    statusdto = statuses[0];
                status = statusdto.Entity;
                item = type.Workflow.Status.Find(s => s.StatusId == status.Id);
                // With no workflow entry for the mapped status, the workflow's statuses are
                // returned without a leading current entry, unlike in the same-template branch.
                if (item == null)
                {
                    foreach (var s in type.Workflow.Status)
                    {
                        IssueStatusDto dto = StatusGet(s.StatusId);
                        if (dto != null)
                            ret.Add(dto);
                    }
                    return ret;
                }
                ret.Add(Convert(status));
            }
    
            // A transition is kept only if one of the current user's project groups is named in
            // its Groups and that group has at least one member for the issue's project.
            // Transitions that fail this test are left out entirely rather than marked Disabled.
            List<ItemWorkflow.WorkflowTransition> transitions = item.Transitions.FindAll(m => UserContext.User.ProjectGroups.Find(p => m.Groups.Contains(p.Id) && p.MembersForProject(issue.ProjectId).Any()) != null);

            List<int> closedStatuses = StatusGetClosed();
            // This collects transitions that stay visible but are disabled. Both rules below can
            // add to it.
            List<ItemWorkflow.WorkflowTransition> closedTransitions = new List<ItemWorkflow.WorkflowTransition>();

            // Under a closed parent, the transitions that lead to a non-final status are disabled,
            // so a child cannot be moved back to an open state while its parent is closed.
            if (issue.ParentIssueId != null)
            {
                // The issue manager shares this manager's cache and contexts and is used only to
                // load the parent.
                var issueManager = new IssueManager(this);
                IssueDto parentIssue = issueManager.Get(issue.ParentIssueId.Value);
                
                if (parentIssue.IsClosed)
                {
                    closedTransitions = transitions.FindAll(t => !closedStatuses.Contains(t.StatusId));
                }
            }

            if (issue.IsParent)
            {
                // The children are queried from the store rather than the cache, so their statuses
                // reflect what has been persisted.
                List<Issue> childIssues = GeminiContext.Issues.FindWhere(i => i.ParentIssueId != null && i.ParentIssueId == issue.Id);

                // This starts as true, so a parent with no children counts as all closed and none
                // of its transitions are disabled by this rule.
                bool allClosed = true;

                foreach (Issue childIssue in childIssues)
                {
                    if (!closedStatuses.Contains(childIssue.StatusId))
                    {
                        allClosed = false;
                        break;
                    }
                }

                // If at least one child is still in a non-final status, the transitions into final
                // statuses are disabled. For example, with children in statuses 4 (final) and 7
                // (not final), every transition whose target is a final status is disabled.
                if (!allClosed)
                {
                    closedTransitions.AddRange(transitions.FindAll(t => closedStatuses.Contains(t.StatusId)));
                }
            }

            List<IssueStatusDto> moveToStatuses = new List<IssueStatusDto>();
            // Targets unknown to the cache are dropped. StatusGet returns the memoized DTO, so the
            // Disabled flag set below lands on the object held in _statuses and stays set for
            // later reads through this instance.
            transitions.ForEach(t => { IssueStatusDto s = StatusGet(t.StatusId); if (s != null) moveToStatuses.Add(s); });

            // The reachable statuses are sorted on their own and then appended after the leading
            // entry, so the current status stays first whatever its sort position.
            moveToStatuses.Sort();
            foreach (IssueStatusDto value in moveToStatuses)
            {
                if (closedTransitions.Find(t => t.StatusId == value.Entity.Id) != null)
                {
                    value.Disabled = true;
                }
            }

            ret.AddRange(moveToStatuses);
            return ret;
        }

        /// <summary>
        /// No memoization here: every call converts fresh DTOs, so Disabled flags set by
        /// StatusGetWorkflow do not appear in this list.
        /// </summary>
        public List<IssueStatusDto> StatusGetAll()
        {
            var entities = Cache.Meta.StatusGet();
            var ret = new List<IssueStatusDto>(entities.Count);
            foreach (IssueStatus entity in entities)
            {
                IssueStatusDto dto = Convert(entity);
                ret.Add(dto);
            }

            ret.Sort();

            return ret;
        }

        /// <summary>
        /// Scans the whole cached status list and converts only the statuses of the given template.
        /// The list is sized for all statuses, not for the filtered count.
        /// </summary>
        public List<IssueStatusDto> StatusGetAll(int templateId)
        {
            var entities = Cache.Meta.StatusGet();
            var ret = new List<IssueStatusDto>(entities.Count);
            foreach (IssueStatus entity in entities)
            {
                if (entity.TemplateId == templateId)
                {
                    IssueStatusDto dto = Convert(entity);
                    ret.Add(dto);
                }
            }
            ret.Sort();
            return ret;
        }

        /// <summary>
        /// Same as the single-template version, with membership tested against the list. An empty
        /// template list gives an empty result.
        /// </summary>
        public List<IssueStatusDto> StatusGetAll(List<int> templateIds)
        {
            var entities = Cache.Meta.StatusGet();
            var ret = new List<IssueStatusDto>(entities.Count);
            foreach (IssueStatus entity in entities)
            {
                if (templateIds.Contains(entity.TemplateId))
                {
                    IssueStatusDto dto = Convert(entity);
                    ret.Add(dto);
                }
            }
            ret.Sort();
            return ret;
        }

        /// <summary>
        /// Applies the same append-at-end rule as TypeCreate, with the maximum taken over the
        /// template's statuses.
        /// </summary>
        public IssueStatusDto StatusCreate(IssueStatus entity)
        {
            entity = GeminiEventDispatcher.Instance.BeforeCreated(UserContext.User.Entity, entity);
            if (entity.Sequence == 0)
            {
                List<IssueStatusDto> items = StatusGetAll(entity.TemplateId);
                if (items.Count > 0)
                    entity.Sequence = items.Max(t => t.Entity.Sequence) + 1;
            }

            entity = GeminiContext.Meta.StatusCreate(entity);
            GeminiEventDispatcher.Instance.AfterCreated(UserContext.User.Entity, entity);
            return Convert(entity);
        }

        /// <summary>
        /// The stored status is read before the Before hook, so the hooks can compare old and new
        /// values.
        /// </summary>
        public IssueStatusDto StatusUpdate(IssueStatus entity)
        {
            IssueStatus oldEntity = GeminiContext.Meta.StatusGet(entity.Id);
            entity = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, entity, oldEntity);
            entity = GeminiContext.Meta.StatusUpdate(entity);
            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, entity, oldEntity);
            return Convert(entity);
        }

        /// <summary>
        /// The status is loaded before the delete so that it can still be passed to the After hook.
        /// </summary>
        public void StatusDelete(int id)
        {
            IssueStatus entity = GeminiContext.Meta.StatusGet(id);
            entity = GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, entity);
            GeminiContext.Meta.StatusDelete(id);
            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, entity);
        }


        #endregion

        #region IssuePriority

        /// <summary>
        /// Converts each priority with no memoization, unlike PriorityGet. It sorts unless told not
        /// to, and all public callers leave sorting on.
        /// </summary>
        private List<IssuePriorityDto> PriorityGetAll(List<IssuePriority> priorities, bool sort = true)
        {
            var ret = new List<IssuePriorityDto>(priorities.Count);
            foreach (IssuePriority entity in priorities)
            {
                IssuePriorityDto dto = Convert(entity);    
                ret.Add(dto);
            }

            if (sort)
                ret.Sort();

            return ret;
        }

        /// <summary>
        /// Unlike TypeGetAll(), the unfiltered priority list is sorted.
        /// </summary>
        public List<IssuePriorityDto> PriorityGetAll()
        {
            return PriorityGetAll(Cache.Meta.PriorityGet());
        }

        public List<IssuePriorityDto> PriorityGetAll(int templateId)
        {
            return PriorityGetAll(Cache.Meta.PriorityGet().FindAll(p => p.TemplateId == templateId));
        }

        public List<IssuePriorityDto> PriorityGetAll(List<int> templateIds)
        {
            return PriorityGetAll(Cache.Meta.PriorityGet().FindAll(p => templateIds.Contains(p.TemplateId)));
        }

        /// <summary>
        /// Applies the same next-sequence rule as the other creates. An empty template leaves
        /// Sequence at 0.
        /// </summary>
        public IssuePriorityDto PriorityCreate(IssuePriority entity)
        {
            entity = GeminiEventDispatcher.Instance.BeforeCreated(UserContext.User.Entity, entity);
            if (entity.Sequence == 0)
            {
                List<IssuePriorityDto> items = PriorityGetAll(entity.TemplateId);
                if (items.Count > 0)
                    entity.Sequence = items.Max(t => t.Entity.Sequence) + 1;
            }

            entity = GeminiContext.Meta.PriorityCreate(entity);
            GeminiEventDispatcher.Instance.AfterCreated(UserContext.User.Entity, entity);
            return Convert(entity);
        }

        /// <summary>
        /// The stored priority is loaded before the Before hook so that both hooks receive the
        /// prior values.
        /// </summary>
        public IssuePriorityDto PriorityUpdate(IssuePriority entity)
        {
            IssuePriority oldEntity = GeminiContext.Meta.PriorityGet(entity.Id);
            entity = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, entity, oldEntity);
            entity = GeminiContext.Meta.PriorityUpdate(entity);
            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, entity, oldEntity);
            return Convert(entity);
        }

        /// <summary>
        /// The priority is read before deletion so that the After hook still has the removed
        /// entity.
        /// </summary>
        public void PriorityDelete(int id)
        {
            IssuePriority entity = GeminiContext.Meta.PriorityGet(id);
            entity = GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, entity);
            GeminiContext.Meta.PriorityDelete(id);
            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, entity);
        }

        #endregion

        #region IssueSeverity

        /// <summary>
        /// Severities are converted without memoization and sorted unless sort is false. This
        /// mirrors the priority helper.
        /// </summary>
        private List<IssueSeverityDto> SeverityGetAll(List<IssueSeverity> severities, bool sort = true)
        {
            var ret = new List<IssueSeverityDto>(severities.Count);
            foreach (IssueSeverity entity in severities)
            {
                IssueSeverityDto dto = Convert(entity);
                ret.Add(dto);
            }

            if (sort)
                ret.Sort();

            return ret;
        }

        public List<IssueSeverityDto> SeverityGetAll()
        {
            return SeverityGetAll(Cache.Meta.SeverityGet());
        }

        /// <summary>
        /// Keeps only the severities whose TemplateId equals the argument, in sorted order.
        /// </summary>
        public List<IssueSeverityDto> SeverityGetAll(int templateId)
        {
            return SeverityGetAll(Cache.Meta.SeverityGet().FindAll(s => s.TemplateId == templateId));
        }

        public List<IssueSeverityDto> SeverityGetAll(List<int> templateIds)
        {
            return SeverityGetAll(Cache.Meta.SeverityGet().FindAll(s => templateIds.Contains(s.TemplateId)));
        }

        /// <summary>
        /// Memoized like TypeGet, including a null entry for an id the cache does not know.
        /// </summary>
        public IssueSeverityDto SeverityGet(int id)
        {
            if (!_severities.ContainsKey(id))
            {
                IssueSeverity entity = Cache.Meta.SeverityGet(id);
                _severities.Add(id, Convert(entity));
            }
            return _severities[id];
        }

        /// <summary>
        /// Returns the first severity in the template whose label matches the name ignoring case,
        /// or null, and does not memoize it.
        /// </summary>
        public IssueSeverityDto SeverityGet(int templateId, string name)
        {
            return Convert(Cache.Meta.SeverityGet().Find(t => t.TemplateId == templateId && t.Label.Equals(name, StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// Unknown ids are dropped and duplicate ids yield one entry. Returned DTOs are fresh, and
        /// the memo only gains missing ids.
        /// </summary>
        public List<IssueSeverityDto> SeverityGet(List<int> ids)
        {
            List<IssueSeverity> entities = Cache.Meta.SeverityGet().FindAll(t => ids.Contains(t.Id));
            var ret = new List<IssueSeverityDto>(entities.Count);
            foreach (IssueSeverity entity in entities)
            {
                IssueSeverityDto dto = Convert(entity);
                if (!_severities.ContainsKey(entity.Id))
                {
                    _severities.Add(entity.Id, dto);
                }
                ret.Add(dto);
            }
            ret.Sort();
            return ret;
        }

        /// <summary>
        /// An id missing from the cache returns an empty string without adding anything to the
        /// memo, so the next call asks the cache again.
        /// </summary>
        public string GetSeverityImage(int id)
        {
            if (!_severities.ContainsKey(id))
            {
                IssueSeverity entity = Cache.Meta.SeverityGet(id);
                if (entity == null)
                    return string.Empty;

                _severities.Add(id, Convert(entity));
            }
            return _severities[id].FullImagePath;
        }

        /// <summary>
        /// The next sequence is computed within the severity's template: the current maximum plus
        /// one.
        /// </summary>
        public IssueSeverityDto SeverityCreate(IssueSeverity entity)
        {
            entity = GeminiEventDispatcher.Instance.BeforeCreated(UserContext.User.Entity, entity);
            if (entity.Sequence == 0)
            {
                List<IssueSeverityDto> items = SeverityGetAll(entity.TemplateId);
                if (items.Count > 0)
                    entity.Sequence = items.Max(t => t.Entity.Sequence) + 1;
            }
            entity = GeminiContext.Meta.SeverityCreate(entity);
            GeminiEventDispatcher.Instance.AfterCreated(UserContext.User.Entity, entity);
            return Convert(entity);
        }

        /// <summary>
        /// The stored severity is captured before the Before hook replaces the entity.
        /// </summary>
        public IssueSeverityDto SeverityUpdate(IssueSeverity entity)
        {
            var oldEntity = GeminiContext.Meta.SeverityGet(entity.Id);
            entity = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, entity, oldEntity);
            entity = GeminiContext.Meta.SeverityUpdate(entity);
            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, entity, oldEntity);
            return Convert(entity);
        }

        /// <summary>
        /// The severity is loaded first because it is no longer in the store when the After hook
        /// runs.
        /// </summary>
        public void SeverityDelete(int id)
        {
            IssueSeverity entity = GeminiContext.Meta.SeverityGet(id);
            entity = GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, entity);
            GeminiContext.Meta.SeverityDelete(id);
            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, entity);
        }

        #endregion

        #region TestType
        /// <summary>
        /// Memoized per id. A missing id stores null, because Convert returns null for a null
        /// entity.
        /// </summary>
        public TestTypeDto TestTypeGet(int id)
        {
            if (!_testTypes.ContainsKey(id))
            {
                TestTypeOLD entity = Cache.Meta.TestTypeGet(id);
                _testTypes.Add(id, Convert(entity));
            }
            return _testTypes[id];
        }

        /// <summary>
        /// This list is not sorted, so it keeps the cache's order. It also seeds the memo with any
        /// ids not yet present.
        /// </summary>
        public List<TestTypeDto> TestTypeGetAll()
        {
            var entities = Cache.Meta.TestTypeGet();
            var ret = new List<TestTypeDto>(entities.Count);
            foreach (TestTypeOLD entity in entities)
            {
                TestTypeDto dto = Convert(entity);
                if (!_testTypes.ContainsKey(entity.Id))
                {
                    _testTypes.Add(entity.Id, dto);
                }
                ret.Add(dto);
            }
            return ret;
        }

        /// <summary>
        /// No sequence is assigned for test types; the entity goes from the Before hook straight to
        /// the store.
        /// </summary>
        public TestTypeDto TestTypeCreate(TestTypeOLD entity)
        {
            entity = GeminiEventDispatcher.Instance.BeforeCreated(UserContext.User.Entity, entity);
            entity = GeminiContext.Meta.TestTypeCreate(entity);
            GeminiEventDispatcher.Instance.AfterCreated(UserContext.User.Entity, entity);
            return Convert(entity);
        }

        /// <summary>
        /// The stored test type is read before the Before hook so that both hooks see the old
        /// values.
        /// </summary>
        public TestTypeDto TestTypeUpdate(TestTypeOLD entity)
        {
            TestTypeOLD oldEntity = GeminiContext.Meta.TestTypeGet(entity.Id);
            entity = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, entity, oldEntity);
            entity = GeminiContext.Meta.TestTypeUpdate(entity);
            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, entity, oldEntity);
            return Convert(entity);
        }

        /// <summary>
        /// The test type is loaded before deletion so that it can still be passed to the After
        /// hook.
        /// </summary>
        public void TestTypeDelete(int id)
        {
            TestTypeOLD entity = GeminiContext.Meta.TestTypeGet(id);
            entity = GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, entity);
            GeminiContext.Meta.TestTypeDelete(id);
            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, entity);
        }

        #endregion

        #region TimeType
        /// <summary>
        /// Time types are memoized as raw entities without conversion, and a missing id stores
        /// null.
        /// </summary>
        public TimeType TimeTypeGet(int id)
        {
            if (!_timeTypes.ContainsKey(id))
            {
                TimeType entity = Cache.Meta.TimeTypeGet(id);
                _timeTypes.Add(id, entity);
            }
            return _timeTypes[id];
        }
        /// <summary>
        /// Unknown ids are dropped. The memo is neither read nor filled here.
        /// </summary>
        public List<TimeType> TimeTypeGet(List<int> ids)
        {
            return Cache.Meta.TimeTypeGet().FindAll(t => ids.Contains(t.Id));
        }
        /// <summary>
        /// Returns time types as the cache gives them: unsorted and unconverted.
        /// </summary>
        public List<TimeType> TimeTypeGetAll()
        {
            return Cache.Meta.TimeTypeGet();
        }
        /// <summary>
        /// Filtered by template with no sorting. TimeTypeCreate uses this list for the sequence
        /// rule.
        /// </summary>
        public List<TimeType> TimeTypeGetAll(int templateId)
        {
            var list = Cache.Meta.TimeTypeGet().FindAll(t => t.TemplateId == templateId);
            return list;
        }
        /// <summary>
        /// With no DTO involved, the maximum is read directly from each time type's Sequence. For
        /// existing values 2 and 3 the new time type gets 4.
        /// </summary>
        public TimeType TimeTypeCreate(TimeType entity)
        {
            entity = GeminiEventDispatcher.Instance.BeforeCreated(UserContext.User.Entity, entity);
            if (entity.Sequence == 0)
            {
                List<TimeType> items = TimeTypeGetAll(entity.TemplateId);
                if (items.Count > 0)
                    entity.Sequence = items.Max(t => t.Sequence) + 1;
            }
            entity = GeminiContext.Meta.TimeTypeCreate(entity);
            GeminiEventDispatcher.Instance.AfterCreated(UserContext.User.Entity, entity);
            return entity;
        }

        /// <summary>
        /// The stored time type is read before the Before hook so that the hooks get the previous
        /// state.
        /// </summary>
        public TimeType TimeTypeUpdate(TimeType entity)
        {
            TimeType oldEntity = GeminiContext.Meta.TimeTypeGet(entity.Id);
            entity = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, entity, oldEntity);
                entity = GeminiContext.Meta.TimeTypeUpdate(entity);
            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, entity, oldEntity);
            return entity;
        }

        /// <summary>
        /// The time type is read first so that the After hook has the removed entity.
        /// </summary>
        public void TimeTypeDelete(int id)
        {
            TimeType entity = GeminiContext.Meta.TimeTypeGet(id);
            entity = GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, entity);
            GeminiContext.Meta.TimeTypeDelete(id);
            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, entity);
        }
        #endregion

        #region Issue Link Type

        /// <summary>
        /// Link types are memoized as raw entities, and a missing id stores null.
        /// </summary>
        public IssueLinkType LinkGet(int id)
        {
            if (!_linkTypes.ContainsKey(id))
            {
                IssueLinkType entity = Cache.Meta.LinkTypeGet(id);
                _linkTypes.Add(id, entity);
            }
            return _linkTypes[id];
        }
        /// <summary>
        /// Returns the cache's list as is and records every link type in the memo so that later
        /// LinkGet calls need no cache access.
        /// </summary>
        public List<IssueLinkType> LinkTypeGetAll()
        {
            List<IssueLinkType> list = Cache.Meta.LinkTypeGet();
            foreach (IssueLinkType entity in list)
            {
                if (!_linkTypes.ContainsKey(entity.Id))
                {
                    _linkTypes.Add(entity.Id, entity);
                }
            }
            return list;
        }

        /// <summary>
        /// The result is filtered by template, not sorted, and also used to fill the memo.
        /// </summary>
        public List<IssueLinkType> LinkTypeGetAll(int templateId)
        {
            List<IssueLinkType> list = Cache.Meta.LinkTypeGet().FindAll(t => t.TemplateId == templateId);
            foreach (IssueLinkType entity in list)
            {
                if (!_linkTypes.ContainsKey(entity.Id))
                {
                    _linkTypes.Add(entity.Id, entity);
                }
            }
            return list;
        }
        /// <summary>
        /// Link types get no sequence assignment and pass straight from the Before hook to the
        /// store.
        /// </summary>
        public IssueLinkType LinkTypeCreate(IssueLinkType entity)
        {
            entity = GeminiEventDispatcher.Instance.BeforeCreated(UserContext.User.Entity, entity);
            entity = GeminiContext.Meta.LinkTypeCreate(entity);
            GeminiEventDispatcher.Instance.AfterCreated(UserContext.User.Entity, entity);
            return entity;
        }
        /// <summary>
        /// The stored link type is loaded before the Before hook runs.
        /// </summary>
        public IssueLinkType LinkTypeUpdate(IssueLinkType entity)
        {
            var oldEntity = GeminiContext.Meta.LinkTypeGet(entity.Id);
            entity = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, entity, oldEntity);
            entity = GeminiContext.Meta.LinkTypeUpdate(entity);
            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, entity, oldEntity);
            return entity;
        }
        /// <summary>
        /// The link type is loaded before deletion so that the After hook receives it.
        /// </summary>
        public void LinkTypeDelete(int id)
        {
            var entity = GeminiContext.Meta.LinkTypeGet(id);
            entity = GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, entity);
            GeminiContext.Meta.LinkTypeDelete(id);
            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, entity);
        }

        #endregion

        #region Filter Statuses

        /// <summary>
        /// The filter is first transformed by ItemFilterManager, then each project in ProjectsIn is
        /// turned into its template's statuses. An empty ProjectsIn gives an empty list. The result
        /// is the concatenation of per-template sorted blocks in project order, not one overall
        /// sort.
        /// </summary>
        public List<IssueStatusDto> StatusGetAll(IssuesFilter filter)
        {
            ItemFilterManager ifm = new ItemFilterManager(this);
            var projectManager = new ProjectManager(this);

            filter = ifm.TransformFilter(filter);

            List<int> projects = filter.ProjectsIn;

            List<IssueStatusDto> statuses = new List<IssueStatusDto>();
            
            foreach (int proj in projects)
            {
                // Project id 0 stands for all projects, so the full sorted list is returned at
                // once and anything gathered for earlier projects is discarded.
                if (proj == 0)
                    return StatusGetAll();

                var project = projectManager.Get(proj);

                // Unknown projects are skipped here and in the type, priority and severity versions.
                if (project != null)
                {
                    int tempId = project.Entity.TemplateId;

                    // A template is added only once. For example, projects 4 and 7 both on
                    // template 2 contribute template 2's statuses a single time.
                    if (statuses.Find(s => s.Entity.TemplateId == tempId) == null)
                        statuses.AddRange(StatusGetAll(tempId));
                }
            }
            // Distinct relies on the DTO's equality. The template check above is what actually
            // keeps a template's statuses from appearing twice.
            return statuses.Distinct().ToList();
        }

        /// <summary>
        /// Mirrors the status version: 0 returns every type in cache order, unknown projects are
        /// skipped, and each template's sorted types are added once.
        /// </summary>
        public List<IssueTypeDto> TypeGetAll(IssuesFilter filter)
        {
            ItemFilterManager ifm = new ItemFilterManager(this);
            var projectManager = new ProjectManager(this);

            filter = ifm.TransformFilter(filter);

            List<int> projects = filter.ProjectsIn;

            List<IssueTypeDto> types = new List<IssueTypeDto>();

            foreach (int proj in projects)
            {
                if (proj == 0)
                    return TypeGetAll();

                var project = projectManager.Get(proj);

                if (project == null)
                    continue;

                int tempId = project.Entity.TemplateId;

                if (types.Find(s => s.Entity.TemplateId == tempId) == null)
                    types.AddRange(TypeGetAll(tempId));
            }
            return types.Distinct().ToList();
        }

        /// <summary>
        /// Same project-to-template gathering for priorities. Project 0 returns the full sorted
        /// priority list.
        /// </summary>
        public List<IssuePriorityDto> PriorityGetAll(IssuesFilter filter)
        {
            ItemFilterManager ifm = new ItemFilterManager(this);
            var projectManager = new ProjectManager(this);

            filter = ifm.TransformFilter(filter);

            List<int> projects = filter.ProjectsIn;

            List<IssuePriorityDto> priorities = new List<IssuePriorityDto>();

            foreach (int proj in projects)
            {
                if (proj == 0)
                    return PriorityGetAll();

                var project = projectManager.Get(proj);

                if (project == null)
                    continue;

                int tempId = project.Entity.TemplateId;

                if (priorities.Find(s => s.Entity.TemplateId == tempId) == null)
                    priorities.AddRange(PriorityGetAll(tempId));
            }
            return priorities.Distinct().ToList();
        }

        /// <summary>
        /// Same project-to-template gathering for severities. Each template's block is added once,
        /// in project order.
        /// </summary>
        public List<IssueSeverityDto> SeverityGetAll(IssuesFilter filter)
        {
            ItemFilterManager ifm = new ItemFilterManager(this);
            var projectManager = new ProjectManager(this);

            filter = ifm.TransformFilter(filter);

            List<int> projects = filter.ProjectsIn;

            List<IssueSeverityDto> severities = new List<IssueSeverityDto>();

            foreach (int proj in projects)
            {
                if (proj == 0)
                    return SeverityGetAll();

                var project = projectManager.Get(proj);

                if (project == null)
                    continue;

                int tempId = project.Entity.TemplateId;

                if (severities.Find(s => s.Entity.TemplateId == tempId) == null)
                    severities.AddRange(SeverityGetAll(tempId));
            }
            return severities.Distinct().ToList();
        }

        #endregion

        #region Image Methods
        /// <summary>
        /// An unknown id returns an empty string and is not memoized. A known id is converted once
        /// and its image path is then served from the memo.
        /// </summary>
        public string GetTypeImage(int id)
        {
            if (!_types.ContainsKey(id))
            {
                IssueType entity = Cache.Meta.TypeGet(id);
                if (entity == null)
                    return string.Empty;

                _types.Add(id, Convert(entity));
            }
            return _types[id].FullImagePath;
        }

        /// <summary>
        /// Memoized like the other single-id lookups. A null entry is stored when the cache has no
        /// priority with this id.
        /// </summary>
        public IssuePriorityDto PriorityGet(int id)
        {
            if (!_priorities.ContainsKey(id))
            {
                IssuePriority entity = Cache.Meta.PriorityGet(id);
                _priorities.Add(id, Convert(entity));
            }
            return _priorities[id];
        }

        /// <summary>
        /// Returns the first priority in the template whose label matches the name ignoring case,
        /// converted, or null.
        /// </summary>
        public IssuePriorityDto PriorityGet(int templateId, string name)
        {
            return Convert(Cache.Meta.PriorityGet().Find(t => t.TemplateId == templateId && t.Label.Equals(name, StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// Walks the cached priorities, so unknown ids vanish and duplicates collapse. The memo
        /// only gains ids it lacked.
        /// </summary>
        public List<IssuePriorityDto> PriorityGet(List<int> ids)
        {
            List<IssuePriority> entities = Cache.Meta.PriorityGet().FindAll(t => ids.Contains(t.Id));
            var ret = new List<IssuePriorityDto>(entities.Count);
            foreach (IssuePriority entity in entities)
            {
                IssuePriorityDto dto = Convert(entity);
                if (!_priorities.ContainsKey(entity.Id))
                {
                    _priorities.Add(entity.Id, dto);
                }
                ret.Add(dto);
            }
            ret.Sort();
            return ret;
        }

        /// <summary>
        /// Returns an empty string for an id missing from the cache and leaves the memo unchanged
        /// in that case.
        /// </summary>
        public string GetPriorityImage(int id)
        {
            if (!_priorities.ContainsKey(id))
            {
                IssuePriority entity = Cache.Meta.PriorityGet(id);
                if (entity == null)
                    return string.Empty;

                _priorities.Add(id, Convert(entity));
            }
            return _priorities[id].FullImagePath;
        }

        /// <summary>
        /// Unlike the type and priority lookups, a missing status returns null without being
        /// memoized, so it is looked up again on the next call. StatusGetWorkflow relies on this
        /// null to skip unknown targets.
        /// </summary>
        public IssueStatusDto StatusGet(int id)
        {
            if (!_statuses.ContainsKey(id))
            {
                IssueStatus entity = Cache.Meta.StatusGet(id);
                
                if (entity == null)
                    return null;

                _statuses.Add(id, Convert(entity));
            }
            return _statuses[id];
        }

        /// <summary>
        /// Returns the first status of the template whose label matches the name ignoring case, or
        /// null.
        /// </summary>
        public IssueStatusDto StatusGet(int templateId, string name)
        {
            return Convert(Cache.Meta.StatusGet().Find(t => t.TemplateId == templateId && t.Label.Equals(name, StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// Unknown ids are dropped and duplicate ids yield one status. The returned DTOs are fresh
        /// and carry no Disabled flags from the memo.
        /// </summary>
        public List<IssueStatusDto> StatusGet(List<int> ids)
        {
            List<IssueStatus> entities = Cache.Meta.StatusGet().FindAll(t => ids.Contains(t.Id));
            var ret = new List<IssueStatusDto>(entities.Count);
            foreach (IssueStatus entity in entities)
            {
                IssueStatusDto dto = Convert(entity);
                if (!_statuses.ContainsKey(entity.Id))
                {
                    _statuses.Add(entity.Id, dto);
                }
                ret.Add(dto);
            }
            ret.Sort();
            return ret;
        }

        /// <summary>
        /// Collects the ids of every status marked IsFinal across all templates, computed on first
        /// use and then reused for this instance. StatusGetWorkflow uses it to decide which
        /// transitions close an issue.
        /// </summary>
        public List<int> StatusGetClosed()
        {
            if (_finalStatuses != null)
                return _finalStatuses;

            List<IssueStatus> entities = Cache.Meta.StatusGet().FindAll(s => s.IsFinal);
            _finalStatuses = new List<int>(entities.Count);
            entities.ForEach(s => _finalStatuses.Add(s.Id));
            return _finalStatuses;
        }

        /// <summary>
        /// An empty string is returned for an unknown id. Otherwise the converted status is
        /// memoized and its image path returned.
        /// </summary>
        public string GetStatusImage(int id)
        {
            if (!_statuses.ContainsKey(id))
            {
                IssueStatus entity = Cache.Meta.StatusGet(id);
                if (entity == null)
                    return string.Empty;

                _statuses.Add(id, Convert(entity));
            }
            return _statuses[id].FullImagePath;
        }

        #endregion

        #region IssueResolution

        /// <summary>
        /// Returned as the cache supplies it, with no sorting and no memoization.
        /// </summary>
        public List<IssueResolution> ResolutionGetAll()
        {
            return Cache.Meta.ResolutionGet();
        }

        /// <summary>
        /// FindAll produces a new list, so the sort here does not reorder the cache's own list.
        /// </summary>
        public List<IssueResolution> ResolutionGetAll(int templateId)
        {
            List<IssueResolution> entities = Cache.Meta.ResolutionGet().FindAll(r => r.TemplateId == templateId);
            entities.Sort();
            return entities;
        }

        /// <summary>
        /// Resolutions are memoized as raw entities, and a missing id stores null.
        /// </summary>
        public IssueResolution ResolutionGet(int id)
        {
            if (!_resolutions.ContainsKey(id))
            {
                IssueResolution entity = Cache.Meta.ResolutionGet(id);
                _resolutions.Add(id, entity);
            }
            return _resolutions[id];
        }

        /// <summary>
        /// Returns the first resolution of the template whose label matches the name ignoring case,
        /// or null. The lookup does not touch the memo.
        /// </summary>
        public IssueResolution ResolutionGet(int templateId, string name)
        {
            return Cache.Meta.ResolutionGet().Find(t => t.TemplateId == templateId && t.Label.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Unknown ids are dropped. Entities not yet memoized are added, and the filtered copy is
        /// sorted.
        /// </summary>
        public List<IssueResolution> ResolutionGet(List<int> ids)
        {
            List<IssueResolution> entities = Cache.Meta.ResolutionGet().FindAll(t => ids.Contains(t.Id));
            foreach (IssueResolution entity in entities)
            {
                if (!_resolutions.ContainsKey(entity.Id))
                {
                    _resolutions.Add(entity.Id, entity);
                }
            }
            entities.Sort();
            return entities;
        }

        /// <summary>
        /// Applies the same next-sequence rule as the other creates, with each existing
        /// resolution's sequence read through its Entity member.
        /// </summary>
        public IssueResolution ResolutionCreate(IssueResolution entity)
        {
            entity = GeminiEventDispatcher.Instance.BeforeCreated(UserContext.User.Entity, entity);
            if (entity.Sequence == 0)
            {
                List<IssueResolution> items = ResolutionGetAll(entity.TemplateId);
                if (items.Count > 0)
                    entity.Sequence = items.Max(t => t.Entity.Sequence) + 1;
            }
            entity = GeminiContext.Meta.ResolutionCreate(entity);
            GeminiEventDispatcher.Instance.AfterCreated(UserContext.User.Entity, entity);
            return entity;
        }
        /// <summary>
        /// The stored resolution is read before the Before hook so that both hooks see the previous
        /// values.
        /// </summary>
        public IssueResolution ResolutionUpdate(IssueResolution entity)
        {
            IssueResolution oldEntity = GeminiContext.Meta.ResolutionGet(entity.Id);
            entity = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, entity, oldEntity);
            entity = GeminiContext.Meta.ResolutionUpdate(entity);
            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, entity, oldEntity);
            return entity;
        }
        /// <summary>
        /// The resolution is read before it is deleted so that the After hook still receives it.
        /// </summary>
        public void ResolutionDelete(int id)
        {
            IssueResolution entity = GeminiContext.Meta.ResolutionGet(id);
            entity = GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, entity);
            GeminiContext.Meta.ResolutionDelete(id);
            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, entity);
        }

        /// <summary>
        /// Ids of every resolution with IsResolved set, computed once per instance and then
        /// returned as the same list.
        /// </summary>
        public List<int> ResolutionGetFinal()
        {
            if (_finalResolutions != null)
                return _finalResolutions;

            List<IssueResolution> entities = Cache.Meta.ResolutionGet().FindAll(r => r.IsResolved);
            _finalResolutions = new List<int>(entities.Count);
            entities.ForEach(s => _finalResolutions.Add(s.Id));
            return _finalResolutions;
        }

        #endregion

        #region Make List Item

        /// <summary>
        /// ItemId is the status id as a string. IsSelected is true when the id appears in selected,
        /// which must not be null. Only this overload copies Disabled, which carries the flags set
        /// by StatusGetWorkflow into the list items.
        /// </summary>
        public List<ListItem> ToListItem(List<IssueStatusDto> list, List<int> selected)
        {
            var data = new List<ListItem>(list.Count);
            list.ForEach(r => data.Add(new ListItem { ItemId = r.Entity.Id.ToString(), ItemText = r.Entity.Label, Disabled = r.Disabled, IsSelected = selected.Contains(r.Entity.Id) }));
            return data;
        }

        /// <summary>
        /// Resolutions are entities rather than DTOs, so Id and Label are read directly, and no
        /// ItemLabel is set.
        /// </summary>
        public List<ListItem> ToListItem(List<IssueResolution> list, List<int> selected)
        {
            var data = new List<ListItem>(list.Count);
            list.ForEach(r => data.Add(new ListItem { ItemId = r.Id.ToString(), ItemText = r.Label, IsSelected = selected.Contains(r.Id) }));
            return data;
        }

        /// <summary>
        /// Both the text and the label of each item take the type's label, and an item is selected
        /// when its id is in selected.
        /// </summary>
        public List<ListItem> ToListItem(List<IssueTypeDto> list, List<int> selected)
        {
            var data = new List<ListItem>(list.Count);
            list.ForEach(t => data.Add(new ListItem { ItemId = t.Entity.Id.ToString(), ItemText = t.Entity.Label, ItemLabel = t.Entity.Label, IsSelected = selected.Contains(t.Entity.Id) }));
            return data;
        }

        /// <summary>
        /// Priorities map like types: the id as a string, the label as both text and label, and
        /// selection taken from the list.
        /// </summary>
        public List<ListItem> ToListItem(List<IssuePriorityDto> list, List<int> selected)
        {
            var data = new List<ListItem>(list.Count);
            list.ForEach(p => data.Add(new ListItem { ItemId = p.Entity.Id.ToString(), ItemText = p.Entity.Label, ItemLabel = p.Entity.Label, IsSelected = selected.Contains(p.Entity.Id) }));
            return data;
        }

        /// <summary>
        /// Severities map the same way as priorities and types.
        /// </summary>
        public List<ListItem> ToListItem(List<IssueSeverityDto> list, List<int> selected)
        {
            var data = new List<ListItem>(list.Count);
            list.ForEach(s => data.Add(new ListItem { ItemId = s.Entity.Id.ToString(), ItemText = s.Entity.Label, ItemLabel = s.Entity.Label, IsSelected = selected.Contains(s.Entity.Id) }));
            return data;
        }

        #endregion

        /// <summary>
        /// Builds the workflow for the issue's current type and status, then accepts the new id if
        /// it appears anywhere in that list. The match is on id alone, so the leading current
        /// status and entries marked Disabled both count as allowed moves.
        /// </summary>
        public bool CanStatusMove(Issue issue, int newStatusid)
        {
            List<IssueStatusDto> workflow = StatusGetWorkflow(TypeGet(issue.TypeId).Entity, StatusGet(issue.StatusId).Entity, issue);
            return workflow.Find(w => w.Entity.Id == newStatusid) != null;
        }
    }
}
