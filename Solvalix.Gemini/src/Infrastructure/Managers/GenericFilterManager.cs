/*
 * Builds the option lists and input fields that a test case filter screen shows: projects grouped
 * under labels, versions and components grouped under projects, resources, test results, issue
 * types and created/revised date inputs. Each list method reads the chosen ids from the
 * TestCaseFilter and marks an item selected when that id is present. Catch-all entries such as
 * Any, Unscheduled, None or Unassigned are pushed onto the front of the list. Group headers are
 * flagged IsOptionGroup, and child items are indented with TextHelper.GetStringWithSpaces. The
 * helper managers are built in the constructor over this manager's cache, user and Gemini context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Managers;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Models;
using System.Reflection;
using Solvalix.Gemini.Infrastructure.Helpers;
using System.Web;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class GenericFilterManager : BaseManager
    {
        /// <summary>
        /// Helper managers created once in the constructor; each list method below queries one of
        /// them rather than the data store directly.
        /// </summary>
        ProjectManager      _projectManager;
        VersionManager      _versionManager;
        ComponentManager    _componentManager;
        ProjectLabelManager _projectLabelManager;
        MetaManager         _metaManager;

        /// <summary>
        /// Copies the cache, user context and Gemini context of an existing manager, so this
        /// instance works within the same caller state.
        /// </summary>
        public GenericFilterManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext) { }

        public GenericFilterManager(Solvalix.Gemini.Contracts.Caching.ICacheContainer cache, UserContext userContext, Solvalix.Gemini.Contracts.Business.IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext)
        {
            // Each helper receives this manager, so all of them share the same cache and contexts.
            _projectManager = new ProjectManager(this);
            _versionManager = new VersionManager(this);
            _componentManager = new ComponentManager(this);
            _projectLabelManager = new ProjectLabelManager(this);
            _metaManager = new MetaManager(this);
        }

        /// <summary>
        /// Emits one option group per project label that has projects, each followed by its
        /// projects, and selects entries found in the filter's project and label id lists.
        /// </summary>
        public List<ListItem> GetProjects(TestCaseFilter filter)
        {
            List<ProjectLabelDto> groups            = this._projectLabelManager.GetAll();
            List<ListItem>        items             = new List<ListItem>(groups.Count * 2);
            List<int>             projectFilter     = filter.GetProjects();
            List<int>             projectLabelFilter = filter.GetProjectLabels();

            foreach (ProjectLabelDto group in groups)
            {
                if (group.Projects.Count > 0)
                {
                    // The "L_" prefix keeps a label id apart from a project id of the same number,
                    // since both sit in one list.
                    ListItem li = new ListItem { IsOptionGroup = true, ItemId = "L_" + group.Entity.Id, ItemText = group.Entity.Name, ItemLabel = group.Entity.Name, IsSelected = projectLabelFilter.Contains(group.Entity.Id) };
                    items.Add(li);

                    foreach (Project project in group.Projects)
                    {
                        // Two leading spaces in ItemText make projects render indented under their
                        // label, while ItemLabel keeps the bare name.
                        li = new ListItem { IsOptionGroup = false, ItemId = project.Id.ToString(), ItemText = TextHelper.GetStringWithSpaces(2, project.Name), ItemLabel = project.Name, IsSelected = projectFilter.Contains(project.Id) };
                        items.Add(li);
                    }
                }
            }

            // Any label with projects adds at least two items, so "All projects" (id 0) is
            // prepended whenever at least one label has a project; with no such label the list
            // stays empty.
            if (items.Count > 1)
            {
                ListItem item = new ListItem { IsOptionGroup = false, ItemId = "0", ItemText = this.GetResource(ResourceKeys.AllProjects), ItemLabel = this.GetResource(ResourceKeys.AllProjects), IsSelected = projectFilter.Contains(0) };
                items.Insert(0, item);
            }

            return items;
        }

        /// <summary>
        /// Lists non-archived versions of the filter's projects, grouped under a header per
        /// project, after the Any and Unscheduled entries.
        /// </summary>
        public List<ListItem> GetVersions(TestCaseFilter filter, bool affectedVersions = false)
        {
            List<int>           projects            = filter.GetProjects();
            List<int> versions = filter.GetVersions();
            List<VersionDto>    versionDtos         = this._versionManager.GetProjectsVersions(projects, false);
            // Archived versions are dropped before the project list is derived, so a project whose
            // versions are all archived gets no header.
            versionDtos.RemoveAll(v => v.Entity.Archived);
            List<ProjectDto>    projectDtos         = versionDtos.Select(v => v.Project).Distinct().ToList();
            projectDtos.Sort();
            List<ListItem>      versionItems        = new List<ListItem>(versionDtos.Count + 5);

            // Both entries go in at index 0, so the later Any (-1) ends up first and Unscheduled
            // (0) second.
            ListItem item = new ListItem { IsSelected = versions.Contains(0), ItemId = "0", ItemText = this.GetResource(ResourceKeys.VersionUnscheduled), ItemLabel = this.GetResource(ResourceKeys.VersionUnscheduled) };
            versionItems.Insert(0, item);

            item = new ListItem { IsSelected = versions.Contains(-1), ItemId = (-1).ToString(), ItemText = this.GetResource(ResourceKeys.Any), ItemLabel = this.GetResource(ResourceKeys.Any) };
            versionItems.Insert(0, item);


            foreach (ProjectDto project in projectDtos)
            {
                List<VersionDto>    projectVersions = versionDtos.FindAll(v => v.Project.Entity.Id == project.Entity.Id);

                // Headers appear whenever several projects are listed; with a single project, a
                // header appears only if its id is 0 and it has versions. Example: one project
                // with id 5 gives a flat version list.
                if (projectDtos.Count > 1 || (project.Entity.Id == 0 && projectVersions.Count > 0))
                {
                    ListItem            li              = new ListItem { IsOptionGroup = true, IsSelected = false, ItemId = project.Entity.Id.ToString(), ItemText = project.Entity.Name, ItemLabel = project.Entity.Name, IsHeaderOnly = true };
                    versionItems.Add(li);
                }

                foreach (VersionDto version in projectVersions)
                {
                    // Nested versions are indented by two spaces per hierarchy level; for example,
                    // level 2 gets four spaces, and level 0 uses the name unchanged.
                    ListItem li = new ListItem { IsOptionGroup = false, IsSelected = versions.Contains(version.Entity.Id), ItemId = version.Entity.Id.ToString(), ItemText = version.HierarchyLevel == 0 ? version.Entity.Name : TextHelper.GetStringWithSpaces(version.HierarchyLevel * 2, version.Entity.Name), ItemLabel = version.Entity.Name };

                    versionItems.Add(li);
                }
            }

            return versionItems;
        }

        /// <summary>
        /// Same layout as GetVersions, but over components and with None (0) instead of
        /// Unscheduled; archived entries are not removed here.
        /// </summary>
        public List<ListItem> GetComponents(TestCaseFilter filter)
        {
            List<int>           projects        = filter.GetProjects();
            List<int> components = filter.GetComponents();
            List<ComponentDto>  componentDtos   = this._componentManager.GetProjectsComponents(projects, false);
            List<ProjectDto>    projectDtos     = componentDtos.Select(c => c.Project).Distinct().ToList();
            projectDtos.Sort();
            List<ListItem>      componentItems  = new List<ListItem>(componentDtos.Count + 5);

            // Inserted at index 0 in turn, leaving Any (-1) first and None (0) second.
            ListItem li = new ListItem { IsSelected = components.Contains(0), ItemId = "0", ItemText = this.GetResource(ResourceKeys.None), ItemLabel = this.GetResource(ResourceKeys.None) };
            componentItems.Insert(0, li);

            li = new ListItem { IsSelected = components.Contains(-1), ItemId = (-1).ToString(), ItemText = this.GetResource(ResourceKeys.Any), ItemLabel = this.GetResource(ResourceKeys.Any) };
            componentItems.Insert(0, li);

            foreach (ProjectDto project in projectDtos)
            {
                List<ComponentDto>  projectComponents = componentDtos.FindAll(c => c.Project.Entity.Id == project.Entity.Id);

                // Same header rule as for versions: always with several projects, and with one
                // only when its id is 0 and it has components.
                if (projectDtos.Count > 1 || (project.Entity.Id == 0 && projectComponents.Count > 0))
                {
                    ListItem componentItem = new ListItem { IsOptionGroup = true, IsSelected = false, ItemId = project.Entity.Id.ToString(), ItemText = project.Entity.Name, ItemLabel = project.Entity.Name, IsHeaderOnly = true };
                    componentItems.Add(componentItem);
                }

                foreach (ComponentDto component in projectComponents)
                {
                    ListItem item = new ListItem { IsOptionGroup = false, IsSelected = components.Contains(component.Entity.Id), ItemId = component.Entity.Id.ToString(), ItemText = component.HierarchyLevel == 0 ? component.Entity.Name : TextHelper.GetStringWithSpaces(component.HierarchyLevel * 2, component.Entity.Name), ItemLabel = component.Entity.Name };

                    componentItems.Add(item);
                }
            }
            return componentItems;
        }

        /// <summary>
        /// Produces Any (-1) and Unassigned (0) followed by one entry per user in resourceList,
        /// labelled with the user's full name.
        /// </summary>
        public List<ListItem> GetResources(TestCaseFilter filter)
        {
            List<int>           projects    = filter.GetProjects();
            List<int> resources = filter.GetResources();
            List<UserDto>       resourceList       = new List<UserDto>();
            UserManager manger      = new UserManager(this);
            resourceList.Sort();
            List<ListItem> resourceItems = new List<ListItem>(resourceList.Count + 2);

            foreach (UserDto user in resourceList)
            {
                ListItem item = new ListItem { IsOptionGroup = false, IsSelected = resources.Contains(user.Entity.Id), ItemId = user.Entity.Id.ToString(), ItemText = user.Fullname, ItemLabel =  user.Fullname };
                resourceItems.Add(item);
            }
            // Inserted at the front after the user entries are built, then pushed down by the Any
            // entry inserted next.
            ListItem li = new ListItem { IsSelected = resources.Contains(0), ItemId = "0", ItemText = this.GetResource(ResourceKeys.ResourceUnassigned), ItemLabel = this.GetResource(ResourceKeys.ResourceUnassigned) };
            resourceItems.Insert(0, li);

            li = new ListItem { IsSelected = resources.Contains(-1), ItemId = (-1).ToString(), ItemText = this.GetResource(ResourceKeys.Any), ItemLabel = this.GetResource(ResourceKeys.Any) };
            resourceItems.Insert(0, li);

            return resourceItems;
        }

        /// <summary>
        /// Each entry is selected when the filter holds its id; the Pending, Failed and Passed
        /// ids are the TestResult enum values as integers.
        /// </summary>
        public List<ListItem> GetTesting(TestCaseFilter filter)
        {
            // The four entries are created fresh on each call, in the fixed order Any, Pending,
            // Failed, Passed.
            List<int> testfilter = filter.GetTestFilter();
            return new List<ListItem>() {
                new ListItem { IsSelected = testfilter.Contains(-1), ItemId = (-1).ToString(), ItemText = GetResource(ResourceKeys.Any), ItemLabel = GetResource(ResourceKeys.Any) },
                new ListItem { IsSelected = testfilter.Contains((int)TestResult.Pending), ItemId = ((int)TestResult.Pending).ToString(), ItemText = GetResource(ResourceKeys.Pending), ItemLabel = GetResource(ResourceKeys.Pending)},
                new ListItem { IsSelected = testfilter.Contains((int)TestResult.Failed), ItemId =  ((int)TestResult.Failed).ToString(), ItemText = GetResource(ResourceKeys.Failed), ItemLabel = GetResource(ResourceKeys.Failed)},
                new ListItem { IsSelected = testfilter.Contains((int)TestResult.Passed), ItemId = ((int)TestResult.Passed).ToString(), ItemText = GetResource(ResourceKeys.Passed), ItemLabel = GetResource(ResourceKeys.Passed) }
            };
        }

        /// <summary>
        /// Wraps two value sections, Created and Revised, each holding a from/to pair of text
        /// inputs, under the given title.
        /// </summary>
        public FilterValueModel GetDates(TestCaseFilter filter, string title)
        {
            return new FilterValueModel
            {
                Info = new FilterModelInfo
                {
                    Title = title
                },
                Contents = new List<ValueSectionModel>
                {
                    new ValueSectionModel
                    {
                        Contents = GetCreatedDates(filter),
                        SectionTitle = GetResource(ResourceKeys.Created)
                    },
                    new ValueSectionModel
                    {
                        Contents = GetRevisedDates(filter),
                        SectionTitle = GetResource(ResourceKeys.Revised)
                    }
                }

            };
        }

        private List<ValueListItem> GetCreatedDates(TestCaseFilter filter)
        {
            // Property names the filter field each input edits; cssName and className style the
            // input, and the value starts empty.
            return new List<ValueListItem>() {
                new ValueListItem {
                    Property = "CreatedFrom",
                    Value = string.Empty,
                    cssName = "created-from-filter",
                    className = "input-text5 filter-changer-text"
                },
                new ValueListItem {
                    Property = "CreatedTo",
                    Value = string.Empty,
                    cssName = "created-to-filter",
                    className = "input-text5 filter-changer-text"
                }
            };
        }

        private List<ValueListItem> GetRevisedDates(TestCaseFilter filter)
        {
            // Same shape as the created pair, bound to the RevisedFrom and RevisedTo fields.
            return new List<ValueListItem>() {
                new ValueListItem {
                    Property = "RevisedFrom",
                    Value = string.Empty,
                    cssName = "revised-from-filter",
                    className = "input-text5 filter-changer-text"
                },
                new ValueListItem {
                    Property = "RevisedTo",
                    Value = string.Empty,
                    cssName = "revised-to-filter",
                    className = "input-text5 filter-changer-text"
                }
            };
        }

        /// <summary>
        /// Collects the issue types of every filtered project's template, removes repeats by id,
        /// sorts them and puts an Any entry (id 0) on top.
        /// </summary>
        public List<ListItem> GetTypes(TestCaseFilter filter)
        {
            List<ProjectDto>    projects    = this._projectManager.Get(filter.GetProjects());
            List<int> types = filter.GetTypes();
            List<IssueTypeDto>  typeDtos    = new List<IssueTypeDto>();

            foreach (ProjectDto project in projects)
            {
                List<IssueTypeDto> projectTypes = this._metaManager.TypeGetAll(project.Entity.TemplateId);

                foreach (IssueTypeDto type in projectTypes)
                {
                    // Projects that share a template return the same type ids, so only the first
                    // type seen for each id is kept.
                    if (typeDtos.Find(t => t.Entity.Id == type.Entity.Id) == null)
                    {
                        typeDtos.Add(type);
                    }
                }
            }

            // With several projects the types are ordered by label text; with one project the
            // IssueTypeDto default ordering is used.
            if (projects.Count > 1)
            {
                typeDtos.Sort((x, y) => x.Entity.Label.CompareTo(y.Entity.Label));
            }
            else
            {
                typeDtos.Sort();
            }

            List<ListItem> typeItems = new List<ListItem>(typeDtos.Count + 2);

            foreach (IssueTypeDto type in typeDtos)
            {
                ListItem li = new ListItem { IsOptionGroup = false, IsSelected = types.Contains(type.Entity.Id), ItemId = type.Entity.Id.ToString(), ItemText = type.Entity.Label, ItemLabel = type.Entity.Label };

                typeItems.Add(li);
            }

            // Unlike the other lists, Any here uses id 0, not -1.
            ListItem item = new ListItem { IsSelected = types.Contains(0), ItemId = "0", ItemText = GetResource(ResourceKeys.Any), ItemLabel = GetResource(ResourceKeys.Any) };
            typeItems.Insert(0, item);

            return typeItems;
        }

        /// <summary>
        /// Returns the filter's only project id, or 0 when it names none or several. Example: [7]
        /// gives 7, [7, 9] gives 0, and an empty list gives 0.
        /// </summary>
        public int GetProjectId(TestCaseFilter filter)
        {
            List<int> projects = filter.GetProjects();

            if ((projects.Count > 1) || projects.Count == 0)
            {
                return 0;
            }
            else
            {
                return projects[0];
            }
        }

        /// <summary>
        /// Writes a single value into the matching filter string field by property name; names not
        /// listed leave the filter unchanged.
        /// </summary>
        private void SetFilter(TestCaseFilter filter, string property, object value)
        {
            switch (property)
            {
                case "Type":
                    filter.Types = value.ToString();
                    break;
                case "Project":
                    filter.Projects = value.ToString();
                    break;
                case "Component":
                    // The cast needs value to be a boxed int; int.MinValue is stored as 0.
                    if ((int)value == int.MinValue)
                    {
                        value = 0;
                    }
                    filter.Components = value.ToString();
                    break;
                case "Resource":
                    if ((int)value == int.MinValue)
                    {
                        value = 0;
                    }
                    filter.Resources = value.ToString();
                    break;
                case "FixedInVersion":
                    // A null value is stored as "0"; otherwise the boxed int is written as text.
                    filter.Versions = value != null ? ((int)value).ToString() : 0.ToString();
                    break;
                case "Revised":
                    // The value is read as a tick count, and both revised bounds receive the same
                    // date in the current culture's short date format.
                    filter.RevisedAfter = filter.RevisedBefore = new DateTime((long)value).ToShortDateString();
                    break;
            }
        }
    }
}
