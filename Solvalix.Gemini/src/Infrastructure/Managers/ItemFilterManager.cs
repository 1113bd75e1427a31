/*
 * Turns an IssuesFilter into the option lists of a filter screen, expands a stored filter into
 * concrete project and type ids, derives filters from clicked values, and checks one issue against
 * a filter in memory. The list builders share a pattern: one item per entity, selected when its id
 * is chosen, then sentinels inserted in front: 0 for none, unassigned or all, and -1 or 0 for Any.
 * Most builders and IsItemInFilter read ProjectsIn, which TransformFilter fills. Multi-value
 * fields are pipe-joined ids like "3|7|"; custom-field values use "-|1" Any, "-|2" Populated,
 * "-|3" Empty and a "~!" negation prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solvalix.Foundation.Commons;
using Solvalix.Foundation.Commons.Core;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Infrastructure.Managers
{
  /// <summary>
  /// Derives from BaseManager; the constructors hand the cache, user context and Gemini context to
  /// the base, and the sub-managers below are created from this instance so they work on the same
  /// ones.
  /// </summary>
  public class ItemFilterManager : BaseManager
  {
    private ProjectManager _projectManager;
    private VersionManager _versionManager;
    private ComponentManager _componentManager;
    private ProjectLabelManager _projectLabelManager;
    private MetaManager _metaManager;
    /// <summary>
    /// Ids of closed statuses, left null until IsItemInFilter first meets a closed issue, then
    /// reused for the rest of this manager's life.
    /// </summary>
    private List<int> _closedStatuses;

    /// <summary>
    /// Builds a manager over another manager's cache, user context and Gemini context, so both see
    /// the same user and cached data.
    /// </summary>
    public ItemFilterManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
    {}

    public ItemFilterManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext) : base(cache, userContext, geminiContext)
    {
      // Each sub-manager receives this instance, and through it the same cache and contexts; they
      // are created once here and reused by the methods below.
      _projectManager = new ProjectManager(this);
      _versionManager = new VersionManager(this);
      _componentManager = new ComponentManager(this);
      _projectLabelManager = new ProjectLabelManager(this);
      _metaManager = new MetaManager(this);
    }

    /// <summary>
    /// Lists project labels, each as an entry with id "L_" plus the label id, followed by the
    /// label's non-archived projects indented by two spaces and carrying their plain id. A project
    /// that carries several labels appears under each of them. Label entries are selected from the
    /// filter's label ids and project entries from its project ids.
    /// </summary>
    public List<ListItem> GetProjects(IssuesFilter filter)
    {
      var projectsLabels = _projectLabelManager.GetAll();
      List<ListItem> items = new List<ListItem>(projectsLabels.Count * 2);

      List<int> ids = filter.GetProjects();
      List<int> labelsIds = filter.GetProjectLabels();

      foreach (var label in projectsLabels)
      {
        // Labels whose projects are all archived are left out, so a label entry is never listed
        // without a project below it.
        List<Project> projects = label.Projects.FindAll(p => !p.Archived);
        if (projects.Count == 0)
          continue;

        ListItem item = new ListItem
        {
          IsOptionGroup = false,
          ItemId = "L_" + label.Entity.Id,
          ItemText = label.Entity.Name,
          ItemLabel = label.Entity.Name,
          IsSelected = labelsIds.Contains(label.Entity.Id),
        };

        items.Add(item);
        
        foreach (Project project in projects)
        {
          ListItem projectItem = new ListItem
          {
            IsOptionGroup = false,
            ItemId = project.Id.ToString(),
            ItemText = TextHelper.GetStringWithSpaces(2, project.Name),
            ItemLabel = project.Name,
            IsSelected = ids.Contains(project.Id),
          };

          items.Add(projectItem);
        }
      }

      // Each label entry comes with at least one project, so the count here is 0 or at least 2,
      // and the All projects entry is added whenever any label has an active project.
      if (items.Count > 1)
      {
        // With no project and no label chosen, 0 is added to the local id list so the All projects
        // entry below comes out selected.
        if (ids.Count == 0 && labelsIds.Count == 0)
          ids.Add(0);

        ListItem allItem = new ListItem
        {
          IsOptionGroup = false,
          ItemId = 0.ToString(),
          ItemText = GetResource(ResourceKeys.AllProjects),
          ItemLabel = GetResource(ResourceKeys.AllProjects),
          IsSelected = ids.Contains(0),
        };
        items.Insert(0, allItem);
      }

      return items;
    }

    /// <summary>
    /// Shared by GetVersions and GetAffectedVersions: the flag picks the filter's id list, the
    /// visibility attribute checked per project and the label of the 0 entry. Versions are grouped
    /// under their project with HierarchyLevel * 2 spaces of indent, e.g. level 2 gives four
    /// leading spaces. The result starts with Any (-1), then Unscheduled or Unaffected (0), then
    /// the groups.
    /// </summary>
    List<ListItem> GetVersions(IssuesFilter filter, bool affectedVersions)
    {
      // this filter gets version by project only
      List<int> projectIds = filter.ProjectsIn;

      List<int> ids = affectedVersions ? filter.GetAffectedVersions() : filter.GetVersions();

      // Versions of every project in ProjectsIn; the project list below is derived from them, so a
      // project without versions gets no group.
      List<VersionDto> allVersions = _versionManager.GetProjectsVersions(projectIds, false);
      List<ProjectDto> projects = allVersions.Select(v => v.Project).Distinct().ToList();
      projects.Sort();

      List<ListItem> items = new List<ListItem>(allVersions.Count + 5);

      foreach (var project in projects)
      {
        // Projects where the user may not see the version attribute lose their whole group, header
        // and versions alike.
        if (affectedVersions)
        {
          if (!UserContext.PermissionsManager.CanSeeAttribute(ItemAttributeVisibility.AffectedVersion, project.Entity))
            continue;
        }
        else
        {
          if (!UserContext.PermissionsManager.CanSeeAttribute(ItemAttributeVisibility.FixedInVersion, project.Entity))
            continue;
        }

        List<VersionDto> versions = allVersions.FindAll(v => v.Project.Entity.Id == project.Entity.Id);

        // && binds tighter than ||: a header is added for every project when there are several,
        // and for a single project only when its id is 0 and it has versions. With one ordinary
        // project the versions are listed without a header.
        if (projects.Count > 1 || project.Entity.Id == 0 && versions.Count > 0)
        {
          // Headers are header-only option groups left unselected, so the selection test further
          // down never counts them.
          ListItem projectItem = new ListItem
          {
            IsOptionGroup = true,
            IsSelected = false,
            ItemId = project.Entity.Id.ToString(),
            ItemText = project.Entity.Name,
            ItemLabel = project.Entity.Name,
            IsHeaderOnly = true,
          };
          items.Add(projectItem);
        }

        foreach (VersionDto version in versions)
        {
          ListItem item = new ListItem
          {
            IsOptionGroup = false,
            IsSelected = ids.Contains(version.Entity.Id),
            ItemId = version.Entity.Id.ToString(),
            ItemText = version.HierarchyLevel == 0 ? version.Entity.Name : TextHelper.GetStringWithSpaces(version.HierarchyLevel * 2, version.Entity.Name),
            ItemLabel = version.Entity.Name,
          };
          items.Add(item);
        }
      }

      ListItem versionOption;
      // The 0 entry stands for no version: Unscheduled for fixed-in versions, Unaffected for
      // affected versions.
      if (!affectedVersions)
        versionOption = new ListItem { IsSelected = ids.Contains(0), ItemId = 0.ToString(), ItemText = GetResource(ResourceKeys.VersionUnscheduled), ItemLabel = GetResource(ResourceKeys.VersionUnscheduled) };
      else
        versionOption = new ListItem { IsSelected = ids.Contains(0), ItemId = 0.ToString(), ItemText = GetResource(ResourceKeys.VersionUnaffected), ItemLabel = GetResource(ResourceKeys.VersionUnaffected) };

      items.Insert(0, versionOption);

      // The 0 entry is already in items, so -1 is added only when no id was chosen or none of the
      // chosen ids matched a listed version or 0; Any then comes out selected. Example: ids [57]
      // where version 57 belongs to a hidden project gives [57, -1].
      if (ids.Count == 0 || items.Find(i => i.IsSelected) == null)
        ids.Add(-1);

      // Inserted last at index 0, so Any ends up first, ahead of the 0 entry.
      versionOption = new ListItem { IsSelected = ids.Contains(-1), ItemId = (-1).ToString(), ItemText = GetResource(ResourceKeys.Any), ItemLabel = GetResource(ResourceKeys.Any) };
      items.Insert(0, versionOption);

      return items;
    }

    public List<ListItem> GetVersions(IssuesFilter filter)
    {
      return GetVersions(filter, false);
    }

    public List<ListItem> GetAffectedVersions(IssuesFilter filter)
    {
      return GetVersions(filter, true);
    }

    /// <summary>
    /// Same layout as the version lists: components grouped under headers when there are several
    /// projects, indented by hierarchy level, then None (0) and Any (-1) inserted at the front.
    /// </summary>
    public List<ListItem> GetComponents(IssuesFilter filter)
    {
      List<int> projectsIds = filter.ProjectsIn;
      List<int> ids = filter.GetComponents();

      List<ComponentDto> allComponents = _componentManager.GetProjectsComponents(projectsIds, false);
      List<ProjectDto> projects = allComponents.Select(c => c.Project).Distinct().ToList();
      projects.Sort();

      List<ListItem> items = new List<ListItem>(allComponents.Count + 5);

      foreach (var project in projects)
      {
        if (!UserContext.PermissionsManager.CanSeeAttribute(ItemAttributeVisibility.Component, project.Entity))
          continue;

        List<ComponentDto> components = allComponents.FindAll(c => c.Project.Entity.Id == project.Entity.Id);

        if (projects.Count > 1 || project.Entity.Id == 0 && components.Count > 0)
        {
          ListItem projectItem = new ListItem
          {
            IsOptionGroup = true,
            IsSelected = false,
            ItemId = project.Entity.Id.ToString(),
            ItemText = project.Entity.Name,
            ItemLabel = project.Entity.Name,
            IsHeaderOnly = true,
          };
          items.Add(projectItem);
        }

        foreach (ComponentDto component in components)
        {
          ListItem item = new ListItem
          {
            IsOptionGroup = false,
            IsSelected = ids.Contains(component.Entity.Id),
            ItemId = component.Entity.Id.ToString(),
            ItemText = component.HierarchyLevel == 0 ? component.Entity.Name : TextHelper.GetStringWithSpaces(component.HierarchyLevel * 2, component.Entity.Name),
            ItemLabel = component.Entity.Name,
          };
          items.Add(item);
        }
      }

      ListItem componentOption = new ListItem { IsSelected = ids.Contains(0), ItemId = 0.ToString(), ItemText = GetResource(ResourceKeys.None), ItemLabel = GetResource(ResourceKeys.None) };
      items.Insert(0, componentOption);

      // Adds -1 when nothing is chosen or no chosen id matched a listed component or None, so Any
      // is selected instead.
      if (ids.Count == 0|| items.Find(i => i.IsSelected) == null)
        ids.Add(-1);

      componentOption = new ListItem { IsSelected = ids.Contains(-1), ItemId = (-1).ToString(), ItemText = GetResource(ResourceKeys.Any), ItemLabel = GetResource(ResourceKeys.Any) };
      items.Insert(0, componentOption);

      return items;
    }

    /// <summary>
    /// Builds user items marked from the selected list rather than from the filter. With a term,
    /// active users whose full name contains it, ignoring case, are searched in the cache,
    /// excluding id -2; otherwise active users come from GetActiveUsers, asked for 100 in
    /// autocomplete mode. Any (0) goes first.
    /// </summary>
    public List<ListItem> GetUsers(IssuesFilter filter, List<int> selected, bool autoComplete, string term = null)
    {
      List<ListItem> items = new List<ListItem>(selected.Count + 1);

      UserManager userManager = new UserManager(this);

      List<UserDto> users;
      if (term.HasValue())
        users = userManager.Convert(Cache.Users.FindAll(u => u.Active && u.Id != -2 && u.Fullname.Contains(term, StringComparison.InvariantCultureIgnoreCase)));
      else
        users = userManager.GetActiveUsers(true, autoComplete ? 100 : 0);

      foreach (var u in users)
      {
        // when auto complete is used, we limit the list to about 100 entries plus the selected users
        if (!autoComplete || items.Count <= 100 || selected.Contains(u.Entity.Id))
        {
          ListItem item = new ListItem
          {
            IsOptionGroup = false,
            IsSelected = selected.Contains(u.Entity.Id),
            ItemId = u.Entity.Id.ToString(),
            ItemText = u.Fullname,
            ItemLabel = u.Fullname
          };
          items.Add(item);
        }
      }
      
      if (autoComplete)
      {
        // Selected users absent from the fetched list, such as ones outside the search term, are
        // loaded one by one so the selection stays visible; ids that resolve to no user are
        // dropped.
        IEnumerable<int> missingUsers = selected.Where(s => !users.Any(u => u.Entity.Id == s));
        if (missingUsers.Any())
        {
          foreach (var userId in missingUsers)
          {
            UserDto user = userManager.Get(userId);
            if (user != null)
            {
              ListItem item = new ListItem
              {
                IsOptionGroup = false,
                IsSelected = selected.Contains(user.Entity.Id),
                ItemId = user.Entity.Id.ToString(),
                ItemText = user.Fullname,
                ItemLabel = user.Fullname
              };
              items.Add(item);
            }
          }
        }
      }

      // Any uses 0 here rather than -1, and is selected when 0 is among the chosen users or when
      // nothing is chosen.
      items.Insert(0, new ListItem { IsSelected = selected.Contains(0) || selected.Count == 0, ItemId = 0.ToString(), ItemText = GetResource(ResourceKeys.Any), ItemLabel = GetResource(ResourceKeys.Any) });

      return items;
    }

    /// <summary>
    /// Lists the resources of the filtered projects, marked from the filter's resource ids, with
    /// Unassigned (0) and Any (-1) inserted at the front as for components.
    /// </summary>
    public List<ListItem> GetResources(IssuesFilter filter)
    {
      List<int> projectsIds = filter.ProjectsIn;
      List<int> ids = filter.GetResources();

      UserManager userManager = new UserManager(this);
      List<IssueResourceDto> resources = userManager.GetProjectResources(projectsIds, false);

      List<ListItem> items = new List<ListItem>(resources.Count + 2);

      foreach (var resource in resources)
      {
        ListItem item = new ListItem
        {
          IsOptionGroup = false,
          IsSelected = ids.Contains(resource.Entity.Id),
          ItemId = resource.Entity.Id.ToString(),
          ItemText = resource.Fullname,
          ItemLabel = resource.Fullname
        };
        items.Add(item);
      }

      ListItem resourcesOption = new ListItem { IsSelected = ids.Contains(0), ItemId = 0.ToString(), ItemText = GetResource(ResourceKeys.ResourceUnassigned), ItemLabel = GetResource(ResourceKeys.ResourceUnassigned) };
      items.Insert(0, resourcesOption);

      // Adds -1 when nothing is chosen or no chosen id matched a listed resource or Unassigned, so
      // Any is selected.
      if (ids.Count == 0 || items.Find(i => i.IsSelected) == null)
        ids.Add(-1);

      resourcesOption = new ListItem { IsSelected = ids.Contains(-1), ItemId = (-1).ToString(), ItemText = GetResource(ResourceKeys.Any), ItemLabel = GetResource(ResourceKeys.Any) };
      items.Insert(0, resourcesOption);

      return items;
    }

    /// <summary>
    /// Like GetResources but marked from the time-logged-by ids, and it keeps chosen users who are
    /// no longer project resources.
    /// </summary>
    public List<ListItem> GetTimeLoggers(IssuesFilter filter)
    {
      UserManager userManager = new UserManager(this);
      List<int> projectsIds = filter.ProjectsIn;
      List<int> ids = filter.GetTimeLoggedBy();

      List<IssueResourceDto> resources = userManager.GetProjectResources(projectsIds, false);

      List<ListItem> items = new List<ListItem>(resources.Count + 2);

      foreach (var resource in resources)
      {
        ListItem item = new ListItem
        {
          IsOptionGroup = false,
          IsSelected = ids.Contains(resource.Entity.Id),
          ItemId = resource.Entity.Id.ToString(),
          ItemText = resource.Fullname,
          ItemLabel = resource.Fullname
        };
        items.Add(item);
      }

      // we need to add any that are missing in the project list (i.e. removed from the project)
      IEnumerable<int> missingUsers = ids.Except(resources.Select(r => r.Entity.Id));
      foreach (var userId in missingUsers)
      {
        UserDto user = userManager.Get(userId);
        if (user == null)
          continue;

        ListItem item = new ListItem
        {
          IsOptionGroup = false,
          IsSelected = true,
          ItemId = userId.ToString(),
          ItemText = user.Fullname,
          ItemLabel = user.Fullname
        };
        items.Add(item);
      }

      ListItem resourcesOption = new ListItem { IsSelected = ids.Contains(0), ItemId = 0.ToString(), ItemText = GetResource(ResourceKeys.ResourceUnassigned), ItemLabel = GetResource(ResourceKeys.ResourceUnassigned) };
      items.Insert(0, resourcesOption);

      // Unassigned (0) is already listed, so -1 is added only when nothing chosen matched any
      // entry.
      if (ids.Count == 0 || items.Find(i => i.IsSelected) == null)
        ids.Add(-1);

      resourcesOption = new ListItem { IsSelected = ids.Contains(-1), ItemId = (-1).ToString(), ItemText = GetResource(ResourceKeys.Any), ItemLabel = GetResource(ResourceKeys.Any) };
      items.Insert(0, resourcesOption);

      return items;
    }

    /// <summary>
    /// Lists time types visible in the filtered projects, with Any as 0 at the front rather than -1
    /// as in the resource lists.
    /// </summary>
    public List<ListItem> GetTimeTypes(IssuesFilter filter)
    {
      List<int> selectedValues = filter.GetTimeTypes();
      List<string> selectedNames = null;

      List<TimeType> allValues = GetValues<TimeType, TimeType>(_projectManager.Get(filter.ProjectsIn), _metaManager.TimeTypeGetAll, ItemAttributeVisibility.TimeType);

      // When some chosen ids are not among the visible values, their labels are loaded so
      // GetListItem can also select visible values that carry the same label.
      if (allValues.Where(v => selectedValues.Contains(v.Id)).Count() != selectedValues.Count)
        selectedNames = _metaManager.TimeTypeGet(selectedValues).Select(p => p.Label).ToList();

      List<ListItem> items = GetListItem(allValues, selectedValues, selectedNames);

      // Adds 0 when nothing is chosen or nothing in the list matched by id or label, so Any is
      // selected.
      if (selectedValues.Count == 0 || items.Find(i => i.IsSelected) == null)
        selectedValues.Add(0);

      var option = new ListItem { IsSelected = selectedValues.Contains(0), ItemId = 0.ToString(), ItemText = GetResource(ResourceKeys.Any), ItemLabel = GetResource(ResourceKeys.Any) };
      items.Insert(0, option);

      return items;
    }

    /// <summary>
    /// Returns, for one filterable custom field of the filtered projects, a pair whose key lists
    /// its id and then the ids of other filterable fields with the same name, ignoring case, each
    /// followed by '|', and whose value is the translated label. Example: field 12 with same-named
    /// fields 30 and 45 gives "12|30|45|". Returns null when field 12 is not filterable in those
    /// projects.
    /// </summary>
    public Pair<string, string> GetCustomFields(int customFieldId, IssuesFilter filter)
    {
      List<int> projectsIds = filter.ProjectsIn;
      List<ProjectDto> projects = _projectManager.Get(projectsIds);
      var cfManager = new CustomFieldManager(this);
      List<CustomFieldDto> customFields = cfManager.GetProjectCustomFields(projects.Select(p => p.Entity), CustomField.UsedInType.Item, true).FindAll(t => t.Entity.CanFilter);

      Dictionary<string, Pair<string, string>> labels = new Dictionary<string, Pair<string, string>>();

      var cf = customFields.Find(c => c.Entity.Id == customFieldId);

      if (cf == null)
        return null;

      // The dictionary holds only the requested field's name, so the loop below appends ids of
      // same-named fields and passes over all others.
      labels.Add(cf.Entity.Name.ToLowerInvariant(), new Pair<string, string>(cf.Entity.Id.ToString() + '|', cf.TranslatedLabel));

      foreach (CustomFieldDto customField in customFields)
      {
        if (customFieldId == customField.Entity.Id)
          continue;

        if (labels.ContainsKey(customField.Entity.Name.ToLowerInvariant()))
          labels[customField.Entity.Name.ToLowerInvariant()].Key += customField.Entity.Id.ToString() + '|';
      }

      return labels[cf.Entity.Name.ToLowerInvariant()];
    }

    /// <summary>
    /// Groups the filterable custom fields of the filtered projects by lowercase name, one pair per
    /// name. The key is "cf_", the field type, '_' and the first id, followed by each later
    /// same-named id, every id ending in '-'; e.g. ids 5 and 9 of one name give "cf_" + type +
    /// "_5-9-". The value is the first field's translated label.
    /// </summary>
    public List<Pair<string, string>> GetCustomFields(IssuesFilter filter)
    {
      List<int> projectsIds = filter.ProjectsIn;
      List<ProjectDto> projects = _projectManager.Get(projectsIds);
      var cfManager = new CustomFieldManager(this);
      List<CustomFieldDto> customFields = cfManager.GetProjectCustomFields(projects.Select(p => p.Entity), CustomField.UsedInType.Item, false).FindAll(t => t.Entity.CanFilter);

      Dictionary<string, Pair<string, string>> labels = new Dictionary<string, Pair<string, string>>();

      foreach (CustomFieldDto customField in customFields)
      {
        if (labels.ContainsKey(customField.Entity.Name.ToLowerInvariant()))
          labels[customField.Entity.Name.ToLowerInvariant()].Key += customField.Entity.Id.ToString() + '-';
        else
          labels.Add(customField.Entity.Name.ToLowerInvariant(), new Pair<string, string>("cf_" + customField.Entity.Type + '_' + customField.Entity.Id.ToString() + '-', customField.TranslatedLabel));
      }

      return labels.Values.ToList();
    }

    /// <summary>
    /// Builds the options for one custom field. The filter's stored value is found by matching the
    /// field id inside a key of either shape produced by the GetCustomFields overloads. Lookup
    /// fields list their values after Any; text, date, numeric and checkbox fields get fixed
    /// entries; other types return null.
    /// </summary>
    public List<ListItem> GetCustomFields(List<int> ids, CustomFieldDto customField, IssuesFilter filter, string term = null)
    {
      List<int> projectsIds = filter.ProjectsIn;

      List<ProjectDto> projects = _projectManager.Get(projectsIds);

      var cfManager = new CustomFieldManager(this);

      // When no field is passed, ids must hold at least one entry; its first id names the field.
      if (customField == null)
        customField = cfManager.Get(ids[0]);

      // The dash search matches "-12-" inside a key or "_12-" right after the type prefix, so the
      // first id of a "cf_" key is found too; pipe-shaped keys are tried next, matching "|12|" or
      // a leading "12|".
      Pair<string, string> values = filter.CustomFieldsAcrossTemplates.Find(f => f.Key.Contains('-' + customField.Entity.Id.ToString() + '-') || f.Key.Contains("_" + customField.Entity.Id.ToString() + '-'));

      if (values == null)
      {
        values = filter.CustomFieldsAcrossTemplates.Find(f => f.Key.Contains('|' + customField.Entity.Id.ToString() + '|') || f.Key.StartsWith(customField.Entity.Id.ToString() + '|'));
      }

      List<ListItem> items = new List<ListItem>();

      List<CustomFieldLookupData> data = null;

      switch (customField.Entity.Type)
      {
        case CustomField.CustomFieldType.Multichoice:
        case CustomField.CustomFieldType.User:
        case CustomField.CustomFieldType.Version:
        case CustomField.CustomFieldType.Component:
        case CustomField.CustomFieldType.List:

          data = new List<CustomFieldLookupData>();

          // Static lookups take their values from the field itself; with more than one project,
          // values of same-named static fields in those projects' templates are merged in, and a
          // key already present, ignoring case, is not added again.
          if (customField.Entity.IsStaticLookup)
          {
            data = customField.Entity.LookupData;

            if (projects.Count > 1)
            {
              var all = cfManager.GetAll();

              var fields = all.FindAll(c => c.Entity.Name.Equals(customField.Entity.Name, StringComparison.InvariantCultureIgnoreCase) && c.Entity.Id != customField.Entity.Id);

              foreach (CustomFieldDto mcf in fields)
              {
                if (projects.Find(p => p.Entity.TemplateId == mcf.Entity.TemplateId) != null)
                {
                  if (!mcf.Entity.IsStaticLookup)
                    continue;


                  foreach (var ld in mcf.Entity.LookupData)
                  {
                    if (data.Find(d => d.Key.Equals(ld.Key, StringComparison.InvariantCultureIgnoreCase)) == null)
                      data.Add(ld);
                  }
                }
              }
            }
          }
          else if (customField.Entity.AutoComplete)
          {
            // The stored value, stripped of a "~!" negation prefix, is passed to the lookup
            // together with the term and 100; when the filter holds nothing for this field, values
            // is null and so is term1.
            string term1 = values?.Value;

            if (term1.HasValue() && term1.StartsWith("~!"))
            {
              term1 = term1.Substring("~!".Length);
            }
            data = GeminiContext.CustomFields.LoadLookup(customField.Entity, ids, projectsIds, term, 100, term1);
          }
          else
          {
            data = GeminiContext.CustomFields.LoadLookup(customField.Entity, ids, projectsIds);
          }

          // need to merge options that match by data value
          if (customField.Entity.CascadingParentField > 0)
          {
            // Entries with the same display value, compared case-sensitively, are folded into the
            // first one, whose key becomes all their keys joined by '|'. Example: keys 3 and 8
            // both showing Red become one entry with key "3|8", and entry 8 is removed from data.
            var distinct = data.Select(d => d.Value).Distinct().ToList();
            if (distinct.Count < data.Count)
            {
              foreach (var name in distinct)
              {
                var sel = data.FindAll(d => d.Value.Equals(name, StringComparison.InvariantCulture));
                if (sel.Count > 1)
                {
                  var cl = sel[0];

                  for (int i = 1; i < sel.Count; i++)
                  {
                    cl.Key = cl.Key + '|' + sel[i].Key;
                    data.Remove(sel[i]);
                  }
                }
              }
            }
          }

          // Any is the first item, with id "-|1"; it is selected further down when no lookup value
          // matches.
          items.Add(new ListItem { ItemId = "-|1", ItemLabel = GetResource(ResourceKeys.Any), ItemText = GetResource(ResourceKeys.Any) });

          // dbValues is the stored value with any "~!" prefix removed, or null when nothing is
          // stored.
          string dbValues = values != null && values.Value.HasValue() ? values.Value : null;

          if (dbValues.HasValue() && dbValues.StartsWith("~!"))
          {
            dbValues = dbValues.Substring("~!".Length);
          }

          foreach (var d in data)
          {
            // A key is selected when the stored list starts with it or holds it between pipes,
            // unless the stored value is Any. Example: stored "14|9|" selects keys 14 and 9 but
            // not 4, since neither a leading "4|" nor "|4|" occurs.
            bool selected = values != null && values.Value.HasValue() && dbValues != "-|1" && dbValues != "-|1|" && (dbValues.StartsWith(d.Key + '|') || dbValues.Contains("|" + d.Key + '|'));
            items.Add(new ListItem { ItemId = d.Key, ItemLabel = d.Value, ItemText = d.Value, IsSelected = selected });
          }

          if (items.Find(i => i.IsSelected) == null)
            items[0].IsSelected = true;

          break;

        case CustomField.CustomFieldType.Text:
        case CustomField.CustomFieldType.TextArea:
        case CustomField.CustomFieldType.Link:

          // Text fields offer Any, Populated and Empty under their "-|n" ids plus a "T" entry for
          // free text; Any is selected when nothing, an empty value or "-|1" is stored.
          items.Add(new ListItem { ItemId = "-|1", ItemLabel = GetResource(ResourceKeys.Any), ItemText = GetResource(ResourceKeys.Any), IsSelected = values == null || values.Value.IsEmpty() || values.Value == "-|1" });

          items.Add(new ListItem { ItemId = "-|2", ItemLabel = GetResource(ResourceKeys.Populated), ItemText = GetResource(ResourceKeys.Populated), IsSelected = values != null && values.Value != null && values.Value == "-|2" });
          items.Add(new ListItem { ItemId = "-|3", ItemLabel = GetResource(ResourceKeys.Empty), ItemText = GetResource(ResourceKeys.Empty), IsSelected = values != null && values.Value != null && values.Value == "-|3" });
          // The T entry carries the stored text only when none of the first three is selected, and
          // is then selected exactly when that text is non-empty.
          items.Add(new ListItem { ItemId = "T", ItemLabel = customField.Entity.ScreenLabel, ItemText = (!items[0].IsSelected && !items[1].IsSelected && !items[2].IsSelected && values != null && values.Value.HasValue()) ? values.Value : string.Empty });


          items[3].IsSelected = items[3].ItemText.HasValue();

          break;

        case CustomField.CustomFieldType.Date:
        case CustomField.CustomFieldType.Numeric:

          items.Add(new ListItem { ItemId = "-|1", ItemLabel = GetResource(ResourceKeys.Any), ItemText = GetResource(ResourceKeys.Any), IsSelected = values == null || values.Value.IsEmpty() || values.Value == "-|1" });

          items.Add(new ListItem { ItemId = "-|2", ItemLabel = GetResource(ResourceKeys.Populated), ItemText = GetResource(ResourceKeys.Populated), IsSelected = values != null && values.Value != null && values.Value == "-|2" });
          items.Add(new ListItem { ItemId = "-|3", ItemLabel = GetResource(ResourceKeys.Empty), ItemText = GetResource(ResourceKeys.Empty), IsSelected = values != null && values.Value != null && values.Value == "-|3" });

          // Any other stored value is a range "from|to": entries[0] fills From and entries[1],
          // when present, fills To, each selected only if non-empty. Example: "|50" gives an
          // empty, unselected From and a selected To of 50.
          if (values != null && values.Value.HasValue() && values.Value != "-|1" && values.Value != "-|2" && values.Value != "-|3")
          {
            string[] entries = values.Value.Split('|');

            items.Add(new ListItem { ItemId = customField.Entity.Type, ItemLabel = GetResource(ResourceKeys.From), ItemText = entries[0], IsSelected = entries[0].HasValue() });

            string final = string.Empty;

            if (entries.Length > 1)
              final = entries[1];

            items.Add(new ListItem { ItemId = customField.Entity.Type + "_to", ItemLabel = GetResource(ResourceKeys.To), ItemText = final, IsSelected = final.HasValue() });
          }
          else
          {
            // Without a stored range both entries are still added, empty and unselected, with the
            // field type and type plus "_to" as ids.
            items.Add(new ListItem { ItemId = customField.Entity.Type, ItemLabel = GetResource(ResourceKeys.From), ItemText = string.Empty });
            items.Add(new ListItem { ItemId = customField.Entity.Type + "_to", ItemLabel = GetResource(ResourceKeys.To), ItemText = string.Empty });
          }

          break;

        case CustomField.CustomFieldType.CheckBox:

          items.Add(new ListItem { ItemId = "-|1", ItemLabel = GetResource(ResourceKeys.Any), ItemText = GetResource(ResourceKeys.Any), IsSelected = values == null || values.Value.IsEmpty() || values.Value == "-|1" });

          // Y and N are tested separately as substrings ignoring case, so a stored "Y|N|" selects
          // both.
          items.Add(new ListItem { ItemId = "Y", ItemLabel = GetResource(ResourceKeys.Yes), ItemText = GetResource(ResourceKeys.Yes), IsSelected = values != null && values.Value.HasValue() && values.Value.Contains("Y", StringComparison.InvariantCultureIgnoreCase) });
          items.Add(new ListItem { ItemId = "N", ItemLabel = GetResource(ResourceKeys.No), ItemText = GetResource(ResourceKeys.No), IsSelected = values != null && values.Value.HasValue() && values.Value.Contains("N", StringComparison.InvariantCultureIgnoreCase) });

          break;

        // Types not handled above get no options and the caller receives null.
        default:
          return null;
      }

      return items;
    }

    /// <summary>
    /// Lists the current user's organizations. For a transformed filter the ids come from
    /// TransformedFilter, the filter it was built from; Any (0) goes first and is selected when
    /// nothing chosen matched.
    /// </summary>
    public List<ListItem> GetOrganizations(IssuesFilter filter)
    {
      List<int> ids = filter.Tranformed ? filter.TransformedFilter.GetOrganizations() : filter.GetOrganizations();

      List<Solvalix.Gemini.Commons.Entity.Security.Organization> organizations = UserContext.User.Organizations;

      List<ListItem> items = new List<ListItem>();
      foreach (var org in organizations)
      {
        ListItem item = new ListItem
        {
          IsOptionGroup = false,
          IsSelected = ids.Contains(org.Id),
          ItemId = org.Id.ToString(),
          ItemText = org.Name,
          ItemLabel = org.Name,
        };
        items.Add(item);
      }

      if (ids.Count == 0 || items.Find(i => i.IsSelected) == null)
        ids.Add(0);

      ListItem option = new ListItem { IsSelected = ids.Contains(0), ItemId = 0.ToString(), ItemText = GetResource(ResourceKeys.Any), ItemLabel = GetResource(ResourceKeys.Any) };
      items.Insert(0, option);

      return items;
    }

    /// <summary>
    /// Lists issue types of the filtered projects that the user reaches through a project group
    /// named on the type's view screen, with Any (0) first. Ids come from the untransformed filter
    /// when there is one. Types whose label matches a chosen type, ignoring case, are added to the
    /// selection.
    /// </summary>
    public List<ListItem> GetTypes(IssuesFilter filter)
    {
      List<int> selectedValues = filter.Tranformed ? filter.TransformedFilter.GetTypes() : filter.GetTypes();

      List<ProjectDto> projects = _projectManager.Get(filter.ProjectsIn);
      List<IssueTypeDto> allValues = GetValues<IssueTypeDto, IssueType>(projects, _metaManager.TypeGetAll, ItemAttributeVisibility.Type);
      List<IssueTypeDto> selectedDtos = _metaManager.TypeGet(selectedValues);

      // multiple is true when some chosen ids are not among the visible types; only then are label
      // matches added to the selection below.
      bool multiple = allValues.FindAll(t => selectedValues.Contains(t.Entity.Id)).Count != selectedValues.Count;

      List<IssueType> existingValues = new List<IssueType>(allValues.Count);

      var user = UserContext.User;
      List<ProjectGroupMembership> groups = user.Entity.GetProjectGroups();

      foreach (var type in allValues)
      {
        // find the project for this item type
        List<ProjectDto> projectsByTemplate = projects.FindAll(p => p.Entity.TemplateId == type.Entity.TemplateId);
        // go thru the screen for each allowable type
        foreach (var field in type.Entity.Screen.View)
        {
          bool found = false;
          foreach (var project in projectsByTemplate)
          {
            // A membership counts when its group is listed on the screen field and it is either
            // tied to no project or tied to this project.
            if (groups.Find(p => (field.ProjectGroups.Contains(p.ProjectGroupId) && (!p.ProjectId.HasValue || p.ProjectId.Value == project.Entity.Id))) != null)
            {
              existingValues.Add(type.Entity);

              // the type doesn't match the existing filter, but the name does
              if (multiple && selectedValues.Count > 0 && !selectedValues.Contains(type.Entity.Id))
              {
                var nameFound = selectedDtos.Find(t => t.Entity.Label.Equals(type.Entity.Label, StringComparison.InvariantCultureIgnoreCase));
                if (nameFound != null)
                  selectedValues.Add(type.Entity.Id);
              }


              // found stops both loops, so each type is added to existingValues at most once.
              found = true;
              break;
            }
          }

          if (found) break;
        }
      }

      // Label matches were already turned into ids above, so no names are passed.
      List<ListItem> items = GetListItem(existingValues, selectedValues, null);

      if (selectedValues.Count == 0 || items.Find(i=> i.IsSelected) == null)
        selectedValues.Add(0);

      var option = new ListItem { IsSelected = selectedValues.Contains(0), ItemId = 0.ToString(), ItemText = GetResource(ResourceKeys.Any), ItemLabel = GetResource(ResourceKeys.Any) };
      items.Insert(0, option);

      return items;
    }

    /// <summary>
    /// Lists visible priorities following the GetTimeTypes pattern, with the DTOs reduced to their
    /// entities before the items are built.
    /// </summary>
    public List<ListItem> GetPriorities(IssuesFilter filter)
    {
      List<int> selectedValues = filter.GetPriorities();
      List<string> selectedNames = null;

      var allValues = GetValues<IssuePriorityDto, IssuePriority>(_projectManager.Get(filter.ProjectsIn), _metaManager.PriorityGetAll, ItemAttributeVisibility.Priority).Select(v => v.Entity);
      if (allValues.Where(v => selectedValues.Contains(v.Id)).Count() != selectedValues.Count)
        selectedNames = _metaManager.PriorityGet(selectedValues).Select(p => p.Entity.Label).ToList();

      List<ListItem> items = GetListItem(allValues, selectedValues, selectedNames);

      if (selectedValues.Count == 0 || items.Find(i => i.IsSelected) == null)
        selectedValues.Add(0);

      var option = new ListItem { IsSelected = selectedValues.Contains(0), ItemId = 0.ToString(), ItemText = GetResource(ResourceKeys.Any), ItemLabel = GetResource(ResourceKeys.Any) };
      items.Insert(0, option);

      return items;
    }

    /// <summary>
    /// Same pattern as GetPriorities, for severities.
    /// </summary>
    public List<ListItem> GetSeverities(IssuesFilter filter)
    {
      List<int> selectedValues = filter.GetSeverities();
      List<string> selectedNames = null;

      var allValues = GetValues<IssueSeverityDto, IssueSeverity>(_projectManager.Get(filter.ProjectsIn), _metaManager.SeverityGetAll, ItemAttributeVisibility.Severity).Select(v => v.Entity);
      if (allValues.Where(v => selectedValues.Contains(v.Id)).Count() != selectedValues.Count)
        selectedNames = _metaManager.SeverityGet(selectedValues).Select(p => p.Entity.Label).ToList();

      List<ListItem> items = GetListItem(allValues, selectedValues, selectedNames);

      if (selectedValues.Count == 0 || items.Find(i => i.IsSelected) == null)
        selectedValues.Add(0);

      var option = new ListItem { IsSelected = selectedValues.Contains(0), ItemId = 0.ToString(), ItemText = GetResource(ResourceKeys.Any), ItemLabel = GetResource(ResourceKeys.Any) };
      items.Insert(0, option);

      return items;
    }

    /// <summary>
    /// Same pattern as GetPriorities, for statuses.
    /// </summary>
    public List<ListItem> GetStatuses(IssuesFilter filter)
    {
      List<int> selectedValues = filter.GetStatuses();
      List<string> selectedNames = null;

      var allValues = GetValues<IssueStatusDto, IssueStatus>(_projectManager.Get(filter.ProjectsIn), _metaManager.StatusGetAll, ItemAttributeVisibility.Status).Select(v => v.Entity);
      if (allValues.Where(v => selectedValues.Contains(v.Id)).Count() != selectedValues.Count)
        selectedNames = _metaManager.StatusGet(selectedValues).Select(p => p.Entity.Label).ToList();

      List<ListItem> items = GetListItem(allValues, selectedValues, selectedNames);

      if (selectedValues.Count == 0 || items.Find(i => i.IsSelected) == null)
        selectedValues.Add(0);

      var option = new ListItem { IsSelected = selectedValues.Contains(0), ItemId = 0.ToString(), ItemText = GetResource(ResourceKeys.Any), ItemLabel = GetResource(ResourceKeys.Any) };
      items.Insert(0, option);

      return items;
    }

    /// <summary>
    /// Same pattern as GetTimeTypes, for resolutions; IssueResolution serves as both the value type
    /// and the entity type.
    /// </summary>
    public List<ListItem> GetResolutions(IssuesFilter filter)
    {
      List<int> selectedValues = filter.GetResolutions();
      List<string> selectedNames = null;

      var allValues = GetValues<IssueResolution, IssueResolution>(_projectManager.Get(filter.ProjectsIn), _metaManager.ResolutionGetAll, ItemAttributeVisibility.IssueResolution);
      if (allValues.Where(v => selectedValues.Contains(v.Id)).Count() != selectedValues.Count)
        selectedNames = _metaManager.ResolutionGet(selectedValues).Select(p => p.Entity.Label).ToList();

      List<ListItem> items = GetListItem(allValues, selectedValues, selectedNames);

      if (selectedValues.Count == 0 || items.Find(i => i.IsSelected) == null)
        selectedValues.Add(0);

      var option = new ListItem { IsSelected = selectedValues.Contains(0), ItemId = 0.ToString(), ItemText = GetResource(ResourceKeys.Any), ItemLabel = GetResource(ResourceKeys.Any) };
      items.Insert(0, option);

      return items;
    }

    /// <summary>
    /// Returns the single filtered project id, or 0 when ProjectsIn holds none or several, e.g. [4]
    /// gives 4 and [4, 7] gives 0.
    /// </summary>
    public int GetProjectId(IssuesFilter filter)
    {
      List<int> ids = filter.ProjectsIn;
      
      if (ids.Count > 1 || ids.Count == 0)
        return 0;

      return ids[0];
    }

    /// <summary>
    /// Expands a filter into concrete ids. A filter already transformed and linked to its source is
    /// returned as is. Otherwise a copy is marked transformed with TransformedFilter pointing at
    /// the input, labels and projects are resolved to viewable, non-archived projects in
    /// ProjectsIn, role-limited projects are recorded, and when no types are chosen the visible
    /// types are filled in overall and per project.
    /// </summary>
    public IssuesFilter TransformFilter(IssuesFilter filter)
    {
      if (filter.Tranformed && filter.TransformedFilter != null)
        return filter;

      IssuesFilter f = new IssuesFilter(filter);
      f.Tranformed = true;
      f.TransformedFilter = filter;

      // used to filter by projects
      List<int> projectLabels = f.GetProjectLabels();
      List<int> projectIds = f.GetProjects();

      // With no label and either no project or the All entry (0) chosen, every active project is
      // listed, e.g. active projects 3 and 8 give "3|8|".
      if (projectLabels.Count == 0 && (projectIds.Count == 0 || projectIds.Contains(0)))
      {
        List<ProjectDto> activeProjects = _projectManager.GetActive();
        // we need to check for that if there are no projects at all
        if (activeProjects.Count > 0)
          f.Projects = activeProjects.Select(p => p.Entity.Id.ToString()).Aggregate((current, next) => current + '|' + next) + '|';
        else
          f.Projects = string.Empty;
      }

      // Non-archived projects of each chosen label are appended after the explicit ones unless
      // already chosen, e.g. Projects "3|" with a label holding 3 and 5 gives "3|5|"; unknown
      // label ids are skipped.
      if (projectLabels.Count != 0)
      {
        StringBuilder builder = new StringBuilder();
        foreach (int id in projectLabels)
        {
          ProjectLabelDto label = _projectLabelManager.Get(id);
          if (label == null)
            continue;

          foreach (Project project in label.Projects.FindAll(p => !p.Archived))
          {
            if (!projectIds.Contains(project.Id))
              builder.AppendFormat("{0}|", project.Id);
          }
        }

        f.Projects = string.Format("{0}|{1}", f.Projects.TrimEnd('|'), builder.ToString());
      }

      List<ProjectDto> projects;
      // With ProjectsNot the chosen ids are exclusions, and every active, viewable project not
      // among them is taken; otherwise the chosen projects are kept when not archived and
      // viewable.
      if (f.ProjectsNot)
      {
        List<int> notProjects = f.GetProjects();
        projects = _projectManager.GetActive().FindAll(p => !notProjects.Contains(p.Entity.Id) && UserContext.PermissionsManager.CanViewProject(p.Entity));
      }
      else
        projects = _projectManager.Get(f.GetProjects()).FindAll(p => !p.Entity.Archived && UserContext.PermissionsManager.CanViewProject(p.Entity));

      // The resolved projects are appended to ProjectsIn, which the list builders and
      // IsItemInFilter read.
      f.ProjectsIn.AddRange(projects.Select(p => p.Entity.Id));
      f.ViewOwnProjects = new List<int>();
      f.ViewOrganizationProjects = new List<int>();

      // ReviewOwnIssues is checked first, so a project where the user holds both roles lands only
      // in ViewOwnProjects.
      foreach (var project in projects)
      {
        if (UserContext.PermissionsManager.IsInRole(project.Entity, Roles.ReviewOwnIssues))
          f.ViewOwnProjects.Add(project.Entity.Id);
        else if (UserContext.PermissionsManager.IsInRole(project.Entity, Roles.ReviewOrganizationIssues))
          f.ViewOrganizationProjects.Add(project.Entity.Id);
      }

      // Explicitly chosen types are kept; this return comes before TypesByProject is assigned in
      // this method.
      if (f.GetTypes().Count > 0)
        return f;

      // Issue Types
      List<IssueTypeDto> issueTypes = _metaManager.TypeGetAll(projects);

      StringBuilder types = new StringBuilder();

      Dictionary<int, int> typeIds = new Dictionary<int, int>();

      f.TypesByProject = new List<Pair<int, string>>();

      // Per project, only types of its template that the user may see are taken; typeIds acts as a
      // set so Types lists each id once, while TypesByProject keeps each project's own list, e.g.
      // types 2 and 5 for project 10 give (10, "2|5|").
      foreach (var project in projects)
      {
        List<IssueTypeDto> typesPerProject = issueTypes.FindAll(t => t.Entity.TemplateId == project.Entity.TemplateId);

        StringBuilder projectTypes = new StringBuilder();

        foreach (var type in typesPerProject)
        {
          if (!UserContext.PermissionsManager.CanSeeType(type, project.Entity.Id))
            continue;

          if (!typeIds.ContainsKey(type.Entity.Id))
          {
            typeIds.Add(type.Entity.Id, type.Entity.Id);
            types.AppendFormat("{0}|",type.Entity.Id);
          }

          projectTypes.AppendFormat("{0}|",type.Entity.Id);
        }

        if (projectTypes.Length > 0)
          f.TypesByProject.Add(new Pair<int, string>(project.Entity.Id, projectTypes.ToString()));
      }

      // With no visible type, Types gets -999 rather than an empty string.
      if (types.Length == 0)
        f.Types = "-999";
      else
        f.Types = types.ToString();

      return f;
    }

    /// <summary>
    /// Returns, pipe-joined, the ids of entities equal to the given one by id or by label ignoring
    /// case. Example: Bug 4 among Bug 4, bug 11 and Task 12 gives "4|11|".
    /// </summary>
    string GetMatchingLabels(BaseMetaEntity entity, List<BaseMetaEntity> enteties)
    {
      StringBuilder builder = new StringBuilder();

      foreach (var e in enteties)
      {
        if (e.Id == entity.Id || e.Label.Equals(entity.Label, StringComparison.InvariantCultureIgnoreCase))
          builder.AppendFormat("{0}|", e.Id);
      }

      return builder.ToString();
    }

    /// <summary>
    /// Writes one clicked value into the filter. When ProjectsIn spans several templates, type,
    /// status, priority, severity, component and fixed-in version ids are widened to every
    /// same-named value of those templates. The value must be boxed as the type its case unboxes,
    /// int, int? or long, or the cast throws InvalidCastException. Unknown property names change
    /// nothing.
    /// </summary>
    void SetFilter(IssuesFilter filter, string property, object value)
    {
      List<ProjectDto> projects = _projectManager.Get(filter.ProjectsIn);
      bool template = false;

      var groups = projects.GroupBy(p => p.Entity.TemplateId);
      // template is true when the filtered projects use at least two templates, e.g. three
      // projects on templates 1, 1 and 2.
      template = groups.Count() > 1;

      StringBuilder builder = new StringBuilder();

      switch (property)
      {
        case "Type":

          if (template)
          {
            IssueTypeDto type = _metaManager.TypeGet((int)value);
            var types = _metaManager.TypeGetAll(groups.Select(t => t.Key).ToList());
            filter.Types = GetMatchingLabels(type.Entity, types.Select(s => s.Entity).ToList<BaseMetaEntity>());
          }
          else
            filter.Types = value.ToString();
          break;

        case "Status":

          if (template)
          {
            IssueStatusDto status = _metaManager.StatusGet((int)value);
            List<IssueStatusDto> statuses = _metaManager.StatusGetAll(groups.Select(t => t.Key).ToList());
            filter.Statuses = GetMatchingLabels(status.Entity, statuses.Select(s => s.Entity).ToList<BaseMetaEntity>());
          }
          else
            filter.Statuses = value.ToString();
          break;

        case "Priority":

          if (template)
          {
            IssuePriorityDto priority = _metaManager.PriorityGet((int)value);
            List<IssuePriorityDto> priorities = _metaManager.PriorityGetAll(groups.Select(t => t.Key).ToList());
            filter.Priorities = GetMatchingLabels(priority.Entity, priorities.Select(s => s.Entity).ToList<BaseMetaEntity>());
          }
          else
            filter.Priorities = value.ToString();
          break;

        case "Severity":

          if (template)
          {
            IssueSeverityDto severity = _metaManager.SeverityGet((int)value);
            List<IssueSeverityDto> severities = _metaManager.SeverityGetAll(groups.Select(t => t.Key).ToList());
            filter.Severities = GetMatchingLabels(severity.Entity, severities.Select(s => s.Entity).ToList<BaseMetaEntity>());
          }
          else
            filter.Severities = value.ToString();
          break;

        case "Project":

          filter.Projects = value.ToString();
          break;

        case "Component":
          // int.MinValue is read as 0, the None entry of the component list.
          if ((int) value == int.MinValue)
            value = 0;

          // Only positive ids are widened, matching components of the filtered projects by id or
          // by name ignoring case; 0 and -1 are stored as they are.
          if (template && (int) value > 0)
          {
            ComponentDto component = _componentManager.Get((int) value);
            List<ComponentDto> components = _componentManager.GetProjectsComponents(filter.ProjectsIn, false);

            foreach (var c in components)
            {
              if (component.Entity.Id == c.Entity.Id || c.Entity.Name.Equals(component.Entity.Name, StringComparison.InvariantCultureIgnoreCase))
                builder.AppendFormat("{0}|", c.Entity.Id);
            }

            filter.Components = builder.ToString();
          }
          else
            filter.Components = value.ToString();

          break;

        case "Resource":
          if ((int) value == int.MinValue)
            value = 0;

          filter.Resources = value.ToString();

          break;

        case "FixedInVersion":

          int? val = (int?) value;

          // A null version is stored as 0; -1, 0 and single-template filters keep the plain id,
          // and other ids are widened to same-named versions of the filtered projects.
          filter.Versions = (!val.HasValue ? 0 : val.Value).ToString();

          if (!val.HasValue || val.Value == -1 || val.Value == 0 || template == false)
            break;

          VersionDto version = _versionManager.Get(val.Value);
          List<VersionDto> versions = _versionManager.GetProjectsVersions(filter.ProjectsIn, false);

          foreach (var v in versions)
          {
            if (v.Entity.Id == version.Entity.Id || v.Entity.Name.Equals(version.Entity.Name, StringComparison.InvariantCultureIgnoreCase))
              builder.AppendFormat("{0}|", v.Entity.Id);
          }

          filter.Versions = builder.ToString();
          break;

        case "DateDue":

          // The value is a tick count; 0 clears the due range, and any other value sets both ends
          // to that day so the filter covers one day.
          long due = (long) value;

          filter.InitialDueDate = (due != 0 ? new DateTime(due).ToShortDateString() : string.Empty);
          filter.FinalDueDate = (due != 0 ? new DateTime(due).ToShortDateString() : string.Empty);

          break;

        case "StartDate":

          long start = (long) value;

          filter.InitialStartDate = (start != 0 ? new DateTime(start).ToShortDateString() : string.Empty);
          filter.FinalStartDate = (start != 0 ? new DateTime(start).ToShortDateString() : string.Empty);

          break;

        case "Revised":

          // Revised after and before are both set to the day of the tick count, covering one day.
          filter.RevisedBefore = filter.RevisedAfter = new DateTime((long) value).ToShortDateString();

          break;

        default: 
          break;
      }
    }

    /// <summary>
    /// Returns the first project among the ids that uses the template, or null when none does.
    /// </summary>
    ProjectDto GetProjectForTemplate(List<int> projectIds, int templateId)
    {
      List<ProjectDto> projects = _projectManager.Get(projectIds);
      return projects.Find(p => p.Entity.TemplateId == templateId);
    }

    /// <summary>
    /// Like SetFilter but without widening by name; returns the project a clicked value belongs to
    /// and puts the issue type in type when the property is Type. With a single filtered project
    /// that project is returned and the filter is left unchanged. Properties that name no project,
    /// such as Resource or the dates, return null.
    /// </summary>
    ProjectDto SetFilterProject(IssuesFilter filter, string property, object value, out IssueTypeDto type)
    {
      List<int> projectIds = filter.ProjectsIn;

      type = null;

      if (projectIds.Count == 1)
      {
        if (property == "Type")
          type = _metaManager.TypeGet((value.ToString()).ToInt());

        return _projectManager.Get(projectIds[0]);
      }

      switch (property)
      {
        case "Type":
  
          filter.Types = value.ToString();
          type = _metaManager.TypeGet(filter.Types.ToInt());

          // The project is the first filtered one on the type's template, or null if none uses it.
          return GetProjectForTemplate(projectIds, type.Entity.TemplateId);

        case "Status":
          filter.Statuses = value.ToString();

          return GetProjectForTemplate(projectIds, _metaManager.StatusGet(filter.Statuses.ToInt()).Entity.TemplateId);

        case "Priority":
          filter.Priorities = value.ToString();

          return GetProjectForTemplate(projectIds, _metaManager.PriorityGet(filter.Priorities.ToInt()).Entity.TemplateId);

        case "Severity":
          filter.Severities = value.ToString();

          return GetProjectForTemplate(projectIds, _metaManager.SeverityGet(filter.Severities.ToInt()).Entity.TemplateId);

        case "Project":

          filter.Projects = value.ToString();
          return _projectManager.Get(filter.Projects.ToInt());

        case "Component":
          if ((int)value == int.MinValue)
            value = 0;

          filter.Components = value.ToString();

          // 0 and -1 name no component, so no project is derived from them.
          if ((int) value == 0 || (int) value == -1)
            break;

          return _componentManager.Get((int) value).Project;

        case "Resource":
          if ((int)value == int.MinValue)
            value = 0;

          filter.Resources = value.ToString();          

          break;

        case "FixedInVersion":

          int? val = (int?) value;

          filter.Versions = (!val.HasValue ? 0 : val.Value).ToString();

          if (!val.HasValue || val.Value == -1 || val.Value == 0)
            break;

          return _versionManager.Get(val.Value).Project;

        case "DateDue":

          long due = (long) value;

          filter.InitialDueDate = (due != 0 ? new DateTime(due).ToShortDateString() : string.Empty);
          filter.FinalDueDate = (due != 0 ? new DateTime(due).ToShortDateString() : string.Empty);
          break;

        case "StartDate":

          long start = (long) value;

          filter.InitialStartDate = (start != 0 ? new DateTime(start).ToShortDateString() : string.Empty);
          filter.FinalStartDate = (start != 0 ? new DateTime(start).ToShortDateString() : string.Empty);
          break;

        case "Revised":

          filter.RevisedBefore = filter.RevisedAfter = new DateTime((long)value).ToShortDateString();

          break;

        default:
          break;
      }

      return null;
    }
    
    /// <summary>
    /// Copies the filter, applies the first property and, when a name is given, the second, then
    /// transforms the copy.
    /// </summary>
    public IssuesFilter GetFilter(IssuesFilter filter, string property1, object value1, string property2, object value2)
    {
      IssuesFilter workingFilter = new IssuesFilter(filter);

      SetFilter(workingFilter, property1, value1);

      if (property2.HasValue())
        SetFilter(workingFilter, property2, value2);
      
      return TransformFilter(workingFilter);
    }

    /// <summary>
    /// Finds the project that clicked values point to. property1 is tried first; if it names no
    /// project, property2 decides both project and type. If property1 gave a project but no type,
    /// property2 is applied only to obtain a type. Each SetFilterProject call starts by setting
    /// type to null, so after a second call type reflects property2.
    /// </summary>
    public ProjectDto GetFilterProject(IssuesFilter filter, string property1, object value1, string property2, object value2, out IssueTypeDto type)
    {
      IssuesFilter workingFilter = new IssuesFilter(filter);

      ProjectDto workingProject = SetFilterProject(workingFilter, property1, value1, out type);

      if (workingProject == null && property2.HasValue())
        workingProject = SetFilterProject(workingFilter, property2, value2, out type);
      else if (type == null && property2.HasValue())
        SetFilterProject(workingFilter, property2, value2, out type);

      if (workingProject == null)
      {
        // fallback and see if we can use just the project filter
        var ids = workingFilter.ProjectsIn;

        // Falls back to the first filtered project, if there is one.
        if (ids.Count > 0)
          workingProject = _projectManager.Get(ids[0]);
      }

      return workingProject;
    }

    /// <summary>
    /// Tests one issue against a filter in memory where possible. The filter is transformed first,
    /// then each criterion returns false on the first mismatch; an empty id list means no
    /// restriction and a Not flag turns inclusion into exclusion. Only when keywords, title,
    /// description or comments are set does it query the data store for this single issue.
    /// </summary>
    public bool IsItemInFilter(IssueDto issue, IssuesFilter origFilter)
    {
      IssuesFilter filter = TransformFilter(origFilter);

      List<int> ids = filter.ProjectsIn;
      // An empty ProjectsIn does not restrict; otherwise the issue's project must be in it.
      if (ids.Count > 0 && !ids.Contains(issue.Entity.ProjectId))
        return false;

      ids = filter.GetTypes();
      if (ids.Count > 0)
      {
        if (filter.TypesNot)
        {
          if (ids.Contains(issue.Entity.TypeId))
            return false;
        }
        else if (!ids.Contains(issue.Entity.TypeId))
          return false;
      }

      ids = filter.GetPriorities();
      if (ids.Count > 0)
      {
        if (filter.PrioritiesNot)
        {
          if (ids.Contains(issue.Entity.PriorityId))
            return false;
        }
        else if (!ids.Contains(issue.Entity.PriorityId))
          return false;
      }

      ids = filter.GetSeverities();
      if (ids.Count > 0)
      {
        if (filter.SeveritiesNot)
        {
          if (ids.Contains(issue.Entity.SeverityId))
            return false;
        }
        else if (!ids.Contains(issue.Entity.SeverityId))
          return false;
      }

      ids = filter.GetStatuses();
      if (ids.Count > 0)
      {
        if (filter.StatusesNot)
        {
          if (ids.Contains(issue.Entity.StatusId))
            return false;
        }
        else if (!ids.Contains(issue.Entity.StatusId))
          return false;
      }

      ids = filter.GetResolutions();
      if (ids.Count > 0)
      {
        if (filter.ResolutionsNot)
        {
          if (ids.Contains(issue.Entity.ResolutionId))
            return false;
        }
        else if (!ids.Contains(issue.Entity.ResolutionId))
          return false;
      }

      ids = filter.GetVisibility();
      if (ids.Count > 0)
      {
        if (filter.VisibilityNot)
        {
          if (ids.Contains(issue.Entity.Visibility))
            return false;
        }
        else if (!ids.Contains(issue.Entity.Visibility))
          return false;
      }

      ids = filter.GetTimeLoggedBy();
      if (ids.Count > 0)
      {
        // Passes when at least one time entry was logged by a chosen user; this criterion has no
        // Not form.
        if (issue.TimeEntries.Find(t => ids.Contains(t.Entity.UserId)) == null)
          return false;
      }

      ids = filter.GetTimeTypes();
      if (ids.Count > 0)
      {
        if (filter.TimeTypesNot)
        {
          // Entries without a time type count as type 0.
          if (issue.TimeEntries.Find(t => ids.Contains(t.Entity.TimeTypeId.GetValueOrDefault())) != null)
            return false;
        }
        else if (issue.TimeEntries.Find(t => ids.Contains(t.Entity.TimeTypeId.GetValueOrDefault())) == null)
          return false;
      }

      // && binds before ||: the closed check runs when closed items are excluded outside
      // RecentlyClosed, and for DueToday in any case. A closed issue then passes only when the
      // filter's statuses include a closed status.
      if (!filter.IncludeClosed && filter.SystemFilter != IssuesFilter.SystemFilterTypes.RecentlyClosed || filter.SystemFilter == IssuesFilter.SystemFilterTypes.DueToday)
      {
        if (issue.IsClosed)
        {
          if (_closedStatuses == null)
            _closedStatuses = _metaManager.StatusGetClosed();
          if (!filter.GetStatuses().Any(s => _closedStatuses.Contains(s)))
            return false;
        }
      }

      if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.DueToday)
      {
        // DueToday accepts due dates from today's midnight UTC, included, to tomorrow's, excluded.
        if (issue.Entity.DueDate == null || issue.Entity.DueDate.Value < DateTime.UtcNow.ClearTime() || issue.Entity.DueDate.Value >= DateTime.UtcNow.ClearTime().AddDays(1))
          return false;
      }

      if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.NewIssues)
      {
        // NewIssues, Updated and RecentlyClosed use a rolling window of five days back from the
        // current moment, not from midnight.
        if (issue.Entity.Created < DateTime.UtcNow.AddDays(-5))
          return false;
      }

      if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.Updated)
      {
        if (issue.Entity.Revised < DateTime.UtcNow.AddDays(-5))
          return false;
      }

      if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.RecentlyClosed)
      {
        if (issue.Entity.ClosedDate == null || issue.Entity.ClosedDate.Value < DateTime.UtcNow.AddDays(-5))
          return false;
      }

      // now is the start of the current UTC day, the base for the due-date windows below.
      DateTime now = DateTime.UtcNow.ClearTime();

      if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.Overdue)
      {
        if (issue.Entity.DueDate == null)
          return false;

        // Overdue accepts, as the data store's late items filter does, every due date before
        // tomorrow's midnight in UTC. For example, with today at 2000-01-10 00:00, dates before
        // 01-11 00:00 pass.
        if (issue.Entity.DueDate.Value >= now.AddDays(1))
          return false;
      }
      else if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.DueTomorrow)
      {
        if (issue.Entity.DueDate == null)
          return false;

        // DueTomorrow accepts dates from midnight tomorrow, included, to midnight the day after,
        // excluded.
        if (issue.Entity.DueDate.Value < now.AddDays(1) || issue.Entity.DueDate.Value >= now.AddDays(2))
          return false;
      }
      else if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.DueInTwoDays)
      {
        if (issue.Entity.DueDate == null)
          return false;

        // DueInTwoDays accepts dates strictly between tomorrow's midnight and the next one, e.g.
        // with today 2000-01-10, 01-11 00:00 and 01-12 00:00 both fail while 01-11 09:00 passes.
        if (issue.Entity.DueDate.Value >= now.AddDays(2) || issue.Entity.DueDate.Value <= now.AddDays(1))
          return false;
      }
      else if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.DueNextWeek)
      {
        if (issue.Entity.DueDate == null)
          return false;

        // DueNextWeek accepts dates from today+1, included, to today+8, excluded, and DueNextMonth
        // from today+1 to today+31. DueIn2Weeks accepts dates strictly between today+2 and
        // today+9, and DueIn2WeekPlus strictly between today+1 and today+15.
        if (issue.Entity.DueDate.Value >= now.AddDays(8) || issue.Entity.DueDate.Value < now.AddDays(1))
          return false;
      }
      else if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.DueIn2Weeks)
      {
        if (issue.Entity.DueDate == null)
          return false;

        if (issue.Entity.DueDate.Value >= now.AddDays(9) || issue.Entity.DueDate.Value <= now.AddDays(2))
          return false;
      }
      else if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.DueIn2WeekPlus)
      {
        if (issue.Entity.DueDate == null)
          return false;

        if (issue.Entity.DueDate.Value >= now.AddDays(15) || issue.Entity.DueDate.Value <= now.AddDays(1))
          return false;
      }
      else if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.DueNextMonth)
      {
        if (issue.Entity.DueDate == null)
          return false;

        if (issue.Entity.DueDate.Value >= now.AddDays(31) || issue.Entity.DueDate.Value < now.AddDays(1))
          return false;
      }
      else if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.Opened)
      {
        // Opened passes when the current user reported or created the issue.
        if (issue.Entity.ReportedBy != UserContext.User.Entity.Id && issue.Entity.Creator != UserContext.User.Entity.Id)
          return false;
      }
      else if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.AssignedTo)
      {
        if (!issue.Entity.GetResources().Contains(UserContext.User.Entity.Id))
          return false;
      }
      else if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.TimeLogged)
      {
        if (issue.TimeEntries.Find(t => t.Entity.UserId == UserContext.User.Entity.Id) == null)
          return false;
      }
      else if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.Watching)
      {
        if (!issue.Entity.GetWatchers().Contains(UserContext.User.Entity.Id))
          return false;
      }

      if (filter.PointsFrom != null)
      {
        // Point bounds are inclusive, e.g. from 3 to 5 keeps 3, 4 and 5.
        if (issue.Entity.Points < (int)filter.PointsFrom)
          return false;
      }

      if (filter.PointsTo != null)
      {
        if (issue.Entity.Points > (int)filter.PointsTo)
          return false;
      }

      ids = filter.GetVersions();
      // No fixed-in version counts as 0, so the Unscheduled entry (0) matches unversioned issues.
      int fixedInVersion = issue.Entity.FixedInVersionId == null ? 0 : issue.Entity.FixedInVersionId.Value;
      
      if (ids.Count > 0)
      {
        if (filter.VersionsNot)
        {
          if (ids.Contains(fixedInVersion))
            return false;
        }
        else if (!ids.Contains(fixedInVersion))
          return false;
      }

      ids = filter.GetComponents();
      if (ids.Count > 0)
      {
        List<int> issueComponents = issue.Entity.GetComponents();

        // allowNone is true when None (0) is chosen and the issue has no component; such an issue
        // passes both forms. List<int>.Find returns 0 when nothing matches, so comparing with 0
        // tests for an overlap between the chosen ids and the issue's components.
        bool allowNone = ids.Contains(0) && issueComponents.Count == 0;

        if (filter.ComponentsNot)
        {
          if (!allowNone)
          {
            if (issueComponents.Find(c => ids.Contains(c)) != 0)
              return false;
          }
        }
        else if (!allowNone)
        {
          if (ids.Count > 0)
          {
            if (ids.Find(c => issueComponents.Contains(c)) == 0)
              return false;
          }
        }
      }

      ids = filter.GetAffectedVersions();
      if (ids.Count > 0)
      {
        // Under the Not form, choosing 0 excludes issues without affected versions and any overlap
        // excludes the issue. In the other form an issue without affected versions passes when 0
        // is chosen; otherwise it must share an id, e.g. chosen [4, 9] and issue versions [9]
        // pass.
        List<int> issueAffectedVersions = issue.Entity.GetAffectedVersions();
        if (filter.AffectedVersionsNot)
        {
          if (ids.Contains(0) && issueAffectedVersions.Count == 0)
            return false;

          if (issueAffectedVersions.Find(a => ids.Contains(a)) != 0)
            return false;
        }
        else
        {
          if (issueAffectedVersions.Count > 0 || !ids.Contains(0))
          {
            if (ids.Find(c => issueAffectedVersions.Contains(c)) == 0)
              return false;
          }
        }
      }

      ids = filter.GetResources();
      if (ids.Count > 0)
      {
        // Resources follow the affected-version rules, with 0 standing for unassigned.
        List<int> issueResources = issue.Entity.GetResources();
        if (filter.ResourcesNot)
        {
          if (ids.Contains(0) && issueResources.Count == 0)
            return false;

          if (issueResources.Find(r => ids.Contains(r)) != 0)
            return false;
        }
        else
        {
          if (issueResources.Count > 0 || !ids.Contains(0))
          {
            if (ids.Find(c => issueResources.Contains(c)) == 0)
              return false;
          }
        }
      }

      // Date bounds are whole days: an after bound keeps items from the start of the given day, a
      // before bound keeps items up to the end of it, e.g. before 2000-01-10 keeps anything
      // earlier than 01-11 00:00. "-|1" means no bound.
      if (filter.CreatedAfter != "-|1")
      {
        DateTime? d = ParseDateString.GetDateForString(filter.CreatedAfter);
        if (d != null && (issue.Entity.Created < d.Value.Date))
          return false;
      }

      DateTime? d1 = ParseDateString.GetDateForString(filter.CreatedBefore);
      if (d1 != null && (issue.Entity.Created >= d1.Value.Date.AddDays(1)))
        return false;

      if (filter.RevisedAfter != "-|1")
      {
        DateTime? d = ParseDateString.GetDateForString(filter.RevisedAfter);
        if (d != null && (issue.Entity.Revised < d.Value.Date))
          return false;
      }

      d1 = ParseDateString.GetDateForString(filter.RevisedBefore);
      if (d1 != null && (issue.Entity.Revised >= d1.Value.Date.AddDays(1)))
        return false;

      if (filter.InitialClosedDate != "-|1")
      {
        // For closed, resolved, start and due dates, "-|2" requires the date to be set; the
        // initial string is still parsed afterwards, and a parsed date adds a lower bound.
        if (filter.InitialClosedDate == "-|2")
        {
          if (issue.ClosedDate == null)
            return false;
        }
        
        d1 = ParseDateString.GetDateForString(filter.InitialClosedDate);
        if (d1 != null)
        {
          if (issue.Entity.ClosedDate == null || issue.Entity.ClosedDate.Value < d1.Value.Date)
            return false;
        }
      }

      d1 = ParseDateString.GetDateForString(filter.FinalClosedDate);
      if (d1 != null)
      {
        if (issue.Entity.ClosedDate == null || issue.Entity.ClosedDate.Value >= d1.Value.Date.AddDays(1))
          return false;
      }

      if (filter.InitialResolvedDate != "-|1")
      {
        if (filter.InitialResolvedDate == "-|2")
        {
          if (issue.ResolvedDate == null)
            return false;
        }

        d1 = ParseDateString.GetDateForString(filter.InitialResolvedDate);
        if (d1 != null)
        {
          if (issue.Entity.ResolvedDate == null || issue.Entity.ResolvedDate.Value < d1.Value.Date)
            return false;
        }
      }

      d1 = ParseDateString.GetDateForString(filter.FinalResolvedDate);
      if (d1 != null)
      {
        if (issue.Entity.ResolvedDate == null || issue.Entity.ResolvedDate.Value >= d1.Value.Date.AddDays(1))
          return false;
      }

      if (filter.InitialStartDate != "-|1")
      {
        if (filter.InitialStartDate == "-|2")
        {
          if (issue.StartDate == null)
            return false;
        }

        d1 = ParseDateString.GetDateForString(filter.InitialStartDate);
        if (d1 != null)
        {
          if (issue.Entity.StartDate == null || issue.Entity.StartDate.Value < d1.Value.Date)
            return false;
        }
      }

      d1 = ParseDateString.GetDateForString(filter.FinalStartDate);
      if (d1 != null)
      {
        if (issue.Entity.StartDate == null || issue.Entity.StartDate.Value >= d1.Value.Date.AddDays(1))
          return false;
      }

      if (filter.InitialDueDate != "-|1")
      {
        if (filter.InitialDueDate == "-|2")
        {
          if (issue.DueDate == null)
            return false;
        }
        
        d1 = ParseDateString.GetDateForString(filter.InitialDueDate);
        if (d1 != null)
        {
          if (issue.Entity.DueDate == null || issue.Entity.DueDate.Value < d1.Value.Date)
            return false;
        }
      }

      d1 = ParseDateString.GetDateForString(filter.FinalDueDate);
      if (d1 != null)
      {
        if (issue.Entity.DueDate == null || issue.Entity.DueDate.Value >= d1.Value.Date.AddDays(1))
          return false;
      }

      // Each time bound passes when at least one entry falls inside it, checked separately, so one
      // entry before and another after can satisfy both bounds.
      if (filter.TimeLoggedAfter != "-|1")
      {
        d1 = ParseDateString.GetDateForString(filter.TimeLoggedAfter);
        if (d1 != null)
          if (issue.TimeEntries.Find(t => t.Entity.EntryDate >= d1.Value.Date) == null)
            return false;
      }

      if (filter.TimeLoggedBefore != "-|1")
      {
        d1 = ParseDateString.GetDateForString(filter.TimeLoggedBefore);
        if (d1 != null)
          if (issue.TimeEntries.Find(t => t.Entity.EntryDate < d1.Value.AddDays(1).Date) == null)
            return false;
      }

      // An issue list restricts the result to those ids unless it is "-|1".
      if (filter.Issues != "-|1")
      {
        ids = filter.GetIssues();
        if (ids.Count > 0)
        {
          if (!ids.Contains(issue.Entity.Id))
            return false;
        }
      }

      if (filter.ReportedBy.Count > 0)
      {
        if (filter.ReportedByNot)
        {
          // A leading 0 in ReportedBy means anyone. The Not form rejects only when both reporter
          // and creator are chosen; the plain form keeps the issue when either is.
          if ((filter.ReportedBy[0] != 0) && filter.ReportedBy.Contains(issue.Entity.ReportedBy) && filter.ReportedBy.Contains(issue.Entity.Creator))
            return false;
        }
        else
        {
          if ((filter.ReportedBy[0] != 0) && !filter.ReportedBy.Contains(issue.Entity.ReportedBy) && !filter.ReportedBy.Contains(issue.Entity.Creator))
            return false;
        }
      }

      // A leading 0 means any watcher; otherwise at least one chosen user must watch the issue.
      if (filter.Watchers.Count > 0 && filter.Watchers[0] != 0)
      {
        List<int> watchers = issue.Entity.GetWatchers();

        if (filter.Watchers.Find(w => watchers.Contains(w)) == 0)
          return false;
      }

      ids = filter.GetOrganizations();
      if (ids.Count > 0)
      {
        // Organizations are those of the issue's reporter, not of the current user.
        List<int> otherUserOrganizations = new UserManager(this).Get(issue.Entity.ReportedBy).Organizations.Select(c => c.Id).ToList();

        if (filter.OrganizationsNot)
        {
          if (ids.Find(c => otherUserOrganizations.Contains(c)) != 0)
            return false;
        }
        else
        {
          if (ids.Find(c => otherUserOrganizations.Contains(c)) == 0)
            return false;
        }
      }

      // Each entry's key holds field ids and the first is loaded; the issue's value is looked up
      // by that field's name, so same-named fields of other templates resolve to the same data. A
      // missing value rejects the issue, and "-|1" or "-|1|" skips the entry.
      if (filter.CustomFieldsAcrossTemplates.Count > 0)
      {
        CustomFieldManager cfManager = new CustomFieldManager(this);

        foreach (var cfkey in filter.CustomFieldsAcrossTemplates)
        {
          List<int> values = cfkey.Key.SplitEntries();

          if (values.Count == 0)
            continue;

          CustomFieldDto customField = cfManager.Get(values[0]);

          if (customField == null)
            continue;

          CustomFieldDataDto data = issue.CustomFields[customField.Entity.Name];

          if (data == null)
            return false;

          switch (customField.Entity.Type)
          {
            case CustomField.CustomFieldType.Multichoice:
              if (cfkey.Value == "-|1" || cfkey.Value == "-|1|")
                continue;

              // "*" and "-|2" require data and "-|3" requires none; otherwise the filter value
              // must occur inside the stored data, ignoring case.
              if (cfkey.Value == "*" || cfkey.Value == "-|2")
              {
                if (data.Entity.Data.IsEmpty())
                  return false;
              }
              else if (cfkey.Value == "-|3")
              {
                if (data.Entity.Data.HasValue())
                  return false;
              }
              else if (!data.Entity.Data.ToLower().Contains(cfkey.Value.ToLower()))
                return false;

              break;

            case CustomField.CustomFieldType.List:
            case CustomField.CustomFieldType.Component:
            case CustomField.CustomFieldType.User:
            case CustomField.CustomFieldType.Version:

              if (cfkey.Value == "-|1" || cfkey.Value == "-|1|")
                continue;

              if (cfkey.Value == "*" || cfkey.Value == "-|2")
              {
                if (data.Entity.Data.IsEmpty())
                  return false;
              }
              else if (cfkey.Value == "-|3")
              {
                if (data.Entity.Data.HasValue())
                  return false;
              }
              else
              {
                // A "~!" prefix inverts the match below; an inverted Any still skips the entry.
                string cfv = cfkey.Value;
                
                bool not = false;

                if (cfv.StartsWith("~!"))
                {
                  cfv = cfv.Substring("~!".Length);
                  not = true;
                }

                if (cfv == "-|1" || cfv == "-|1|")
                  continue;

                // Combo fields compare each entry with the whole stored value; single-select
                // values must equal the entry plus '|', e.g. "7" matches "7|"; multi-select values
                // match an entry at the start or between pipes, e.g. "17" matches "3|17|" but "7"
                // does not.
                if (customField.Entity.IsCombo)
                {
                  List<string> fromServerValue = cfv.SplitEntries(string.Empty);
                  bool compareResult = false;
                  foreach (var item in fromServerValue)
                  {
                    if (string.Compare(item, data.Entity.Data, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                      compareResult = true;
                      break;
                    }
                  }
                  if ((!compareResult && !not) || (not && compareResult))
                    return false;
                }
                else if (!customField.Entity.CanMultiSelect)
                {
                  List<string> vals = cfv.SplitEntries(string.Empty);
                  bool compareResult = false;
                  foreach (var item in vals)
                  {
                    if (string.Compare(item + '|', data.Entity.Data, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                      compareResult = true;
                      break;
                    }
                  }
                  if ((!compareResult && !not) || (not && compareResult))
                    return false;
                }
                else
                {
                  List<string> vals = cfv.SplitEntries(string.Empty);
                  bool found = false;
                  foreach (var val in vals)
                  {
                    if (data.Entity.Data.StartsWith(val + '|', StringComparison.InvariantCultureIgnoreCase))
                    {
                      found = true;
                      break;
                    }
                    else if (data.Entity.Data.Contains('|' + val + '|', StringComparison.InvariantCultureIgnoreCase))
                    {
                      found = true;
                      break;
                    }
                  }

                  if ((!found && !not) || (not && found != false))
                    return false;
                }
              }

              break;

            case CustomField.CustomFieldType.Text:
            case CustomField.CustomFieldType.TextArea:
            case CustomField.CustomFieldType.Link:

              if (cfkey.Value == "-|1" || cfkey.Value == "-|1|")
                continue;

              // As for multichoice, "*" and "-|2" require text, "-|3" requires none, and any other
              // value is a case-insensitive substring test.
              if (cfkey.Value == "*" || cfkey.Value == "-|2")
              {
                if (data.Entity.Data.IsEmpty())
                  return false;
              }
              else if (cfkey.Value == "-|3")
              {
                if (data.Entity.Data.HasValue())
                  return false;
              }
              else if (!data.Entity.Data.ToLower().Contains(cfkey.Value.ToLower()))
                return false;

              break;

            case CustomField.CustomFieldType.Date:

              if (cfkey.Value == "-|1" || cfkey.Value == "-|1|")
                continue;

              if (cfkey.Value == "*" || cfkey.Value == "-|2")
              {
                if (data.Entity.DateData != null)
                  continue;

                return false;
              }

              if (cfkey.Value == "-|3")
              {
                if (data.Entity.DateData == null)
                  continue;

                return false;
              }

              // The value must be "from|to" with the pipe present, or s[1] throws. The upper bound
              // is exclusive at the start of the to day, with no extra day added as for issue
              // dates: "A|B" keeps dates on or after A's day and before B's day.
              string[] s = cfkey.Value.Split('|');

              DateTime? initial = ParseDateString.GetDateForString(s[0]);
              DateTime? final = ParseDateString.GetDateForString(s[1]);

              if (initial != null && final != null)
              {
                if (data.Entity.DateData == null || (data.Entity.DateData.Value < initial.Value.Date || data.Entity.DateData.Value >= final.Value.Date))
                  return false;
              }
              else
              {
                if (initial != null)
                {
                  if (data.Entity.DateData == null || data.Entity.DateData.Value < initial.Value.Date)
                    return false;
                }

                if (final != null)
                {
                  if (data.Entity.DateData == null || data.Entity.DateData.Value >= final.Value.Date)
                    return false;
                }
              }
              
              break;

            case CustomField.CustomFieldType.Numeric:
              if (cfkey.Value == "-|1" || cfkey.Value == "-|1|")
                continue;

              if (cfkey.Value == "*" || cfkey.Value == "-|2")
              {
                if (data.Entity.NumericData != null)
                  continue;

                return false;
              }

              if (cfkey.Value == "-|3")
              {
                if (data.Entity.NumericData != null)
                  return false;

                continue;
              }

              // Numeric ranges also need the pipe; start is inclusive and end exclusive, e.g.
              // "1|10" keeps 1 up to but not including 10. With only an upper bound an empty value
              // passes, while a lower bound alone rejects it.
              string[] ss = cfkey.Value.Split('|');

              double start = ss[0].ToDouble();
              double end = ss[1].ToDouble();

              if (ss[0].HasValue() && ss[1].HasValue())
              {
                if (data.Entity.NumericData == null || (data.Entity.NumericData.Value < start || data.Entity.NumericData.Value >= end))
                  return false;
              }
              else
              {
                if (ss[0].HasValue())
                {
                  if (data.Entity.NumericData == null || data.Entity.NumericData.Value < start)
                    return false;
                }

                if (ss[1].HasValue())
                {
                  if (data.Entity.NumericData != null && data.Entity.NumericData.Value >= end)
                    return false;
                }
              }
              break;

            case CustomField.CustomFieldType.CheckBox:

              // Checkbox values follow the list-field matching, including the "~!" inversion.
              string checkValue = cfkey.Value;

              bool notChk = false;

              if (checkValue.HasValue() && checkValue.StartsWith("~!"))
              {
                checkValue = checkValue.Substring("~!".Length);
                notChk = true;
              }

              if (checkValue == "-|1" || checkValue == "-|1|")
                continue;
               
              if (customField.Entity.IsCombo)
              {
                // checkValue is split here, so any "~!" prefix has already been removed from the
                // first entry.
                List<string> vals = checkValue.SplitEntries(string.Empty);
                bool compareResult = false;
                foreach (var item in vals)
                {
                  if (string.Compare(item, data.Entity.Data, StringComparison.InvariantCultureIgnoreCase) == 0)
                  {
                    compareResult = true;
                    break;
                  }
                }
                if ((!compareResult && !notChk) || (notChk && compareResult))
                  return false;
              }
              else if (!customField.Entity.CanMultiSelect)
              {
                List<string>  vals = checkValue.SplitEntries(string.Empty);
                bool compareResult = false;
                foreach (var item in vals)
                {
                  if (string.Compare(item + '|', data.Entity.Data, StringComparison.InvariantCultureIgnoreCase) == 0)
                  {
                    compareResult = true;
                    break;
                  }
                }
                if ((!compareResult && !notChk) || (notChk && compareResult))
                  return false;
              }
              else
              {
                List<string> vals = checkValue.SplitEntries(string.Empty);
                bool found = false;
                foreach (var v in vals)
                {
                  if (data.Entity.Data.StartsWith(v + '|', StringComparison.InvariantCultureIgnoreCase))
                  {
                    found = true;
                    break;
                  }
                  else if (data.Entity.Data.Contains('|' + v + '|', StringComparison.InvariantCultureIgnoreCase))
                  {
                    found = true;
                    break;
                  }
                }

                if ((!found && !notChk) || (notChk && found != false))
                  return false;
              }
              break;
          }
        }
      }

      // Source must occur in the issue's originator data, ignoring case.
      if (filter.Source.HasValue() && !issue.Entity.OriginatorData.Contains(filter.Source, StringComparison.InvariantCultureIgnoreCase))
        return false;

      if (filter.OnlySLAItems)
      {
        // OnlySLAItems rejects items that carry neither an SLA id nor an SLA resolution.
        if (issue.Entity.SLAId == null && issue.Entity.SLAResolution == null)
          return false;
      }

      // When none of the four text criteria is set, or each is "-|1", the in-memory checks decide
      // the result.
      if (filter.SearchKeywords.IsEmpty() || filter.SearchKeywords == "-|1")
        if (filter.Title.IsEmpty() || filter.Title == "-|1")
          if (filter.Description.IsEmpty() || filter.Description == "-|1")
            if (filter.Comments.IsEmpty() || filter.Comments == "-|1")
              return true;

      // Text criteria are left to the data store: a fresh manager transforms a copy of the filter,
      // limits it to this issue's id, and the issue matches when the query returns exactly one
      // row.
      IssuesFilter ff = new ItemFilterManager(this).TransformFilter(new IssuesFilter(filter));

      ff.Issues = issue.Entity.Id.ToString();

      return GeminiContext.Issues.GetFiltered(ff, Cache.CustomFields.GetAll(), new List<int>()).Count == 1;
    }

    /// <summary>
    /// Collects the values of each project's template, distinct by id, for projects where the user
    /// can see the attribute. Once two different templates are met, values are sorted by label so
    /// same-named values of different templates sit side by side for GetListItem to merge;
    /// otherwise their default ordering applies.
    /// </summary>
    List<D> GetValues<D, E>(List<ProjectDto> selectedProjects, Func<int, List<D>> getValues, ItemAttributeVisibility attribute) where D : IDto<E> where E : BaseMetaEntity
    {
      List<D> types = new List<D>();
      int templateId = 0;
      bool hidden = false;

      foreach (var project in selectedProjects)
      {
        if (!UserContext.PermissionsManager.CanSeeAttribute(attribute, project.Entity))
          continue;

        List<D> projectTypes = getValues(project.Entity.TemplateId);
        foreach (var type in projectTypes)
        {
          if (!types.Exists(t => t.Entity.Id == type.Entity.Id))
            types.Add(type);
        }

        // templateId takes the first visible project's template; projects skipped for visibility
        // do not count toward the template comparison.
        if (templateId == 0)
          templateId = project.Entity.TemplateId;
        else if (hidden == false && templateId != project.Entity.TemplateId)
          hidden = true;
      }

      if (hidden)
        types.Sort((x, y) => x.Entity.Label.CompareTo(y.Entity.Label));
      else
        types.Sort();

      return types;
    }

    /// <summary>
    /// Builds one item per label: a value whose label equals the previous item's, ignoring case, is
    /// folded into it, e.g. ids 4 and 11 both labelled Bug give one item with id "4|11". An item is
    /// selected when any folded id is chosen or, when names are given, its label matches one. Only
    /// adjacent equal labels merge.
    /// </summary>
    List<ListItem> GetListItem(IEnumerable<BaseMetaEntity> values, List<int> selectedValues, List<string> selectedNames)
    {
      List<ListItem> items = new List<ListItem>();

      foreach (var value in values)
      {
        bool selected = selectedValues.Contains(value.Id);

        if (!selected && selectedValues.Count > 0 && selectedNames != null && selectedNames.Count > 0)
          selected = selectedNames.Find(s => s.Equals(value.Label, StringComparison.InvariantCultureIgnoreCase)) != null;

        if (items.Count > 0 && string.Compare(value.Label, items[items.Count - 1].ItemLabel, StringComparison.InvariantCultureIgnoreCase) == 0)
        {
          ListItem item = items[items.Count - 1];
          item.IsSelected |= selected;
          item.ItemId = string.Format("{0}|{1}", item.ItemId, value.Id );
          continue;
        }

        ListItem it = new ListItem
        {
          IsOptionGroup = false,
          IsSelected = selected,
          ItemId = value.Id.ToString(),
          ItemText = value.Label,
          ItemLabel = value.Label,
        };
        items.Add(it);
      }

      return items;
    }

    /// <summary>
    /// Lists the groups the user may pick as visibility, marked from the filter's visibility ids,
    /// with Any (0) first and selected when nothing chosen matched.
    /// </summary>
    public List<ListItem> GetVisibility(IssuesFilter filter)
    {
      List<int> ids = filter.GetVisibility();
      
      List<Pair<int, string>> groups = GroupsHelper.GetUserSelectableGroups(UserContext.User);

      List<ListItem> items = new List<ListItem>(groups.Count + 1);

      foreach (var group in groups)
      {
        ListItem item = new ListItem
                          {
                            IsOptionGroup = false,
                            IsSelected = ids.Contains(group.Key),
                            ItemId = group.Key.ToString(),
                            ItemText = group.Value,
                            ItemLabel = group.Value,
                          };
        items.Add(item);
      }

      if (ids.Count == 0 || items.Find(i => i.IsSelected) == null)
        ids.Add(0);

      ListItem option = new ListItem
      {
        IsSelected = ids.Contains(0), ItemId = 0.ToString(), ItemText = GetResource(ResourceKeys.Any), ItemLabel = GetResource(ResourceKeys.Any)
      };

      items.Insert(0, option);

      return items;
    }

    /// <summary>
    /// Marks the columns named by the filter's sort fields as sorted, taking the direction from the
    /// same position in the sort orders, Ascending when missing. Columns not named are left as they
    /// are.
    /// </summary>
    public void SetSortedColumns(List<ColumnInfoModel> columns, IssuesFilter filter)
    {
      var sortFields = filter.GetSortFields();
      var sortOrders = filter.GetSortOrders();

      for (int i = 0; i < sortFields.Count; i++)
      {
        var sortDir = SortDirection.Ascending;
        var sortField = sortFields[i];
        if (sortOrders.Count > i)
          sortDir = (SortDirection) sortOrders[i];

        ItemAttributeVisibility prop;
        ColumnInfoModel columnInfo = null;
        // A field that parses as an ItemAttributeVisibility name matches the column for that
        // attribute; any other field is treated as a custom field id.
        if (Solvalix.Foundation.Commons.Extensions.Enum<ItemAttributeVisibility>.TryParse(sortField, out prop))
        {
          columnInfo = columns.Find(c => c.Attribute == prop);
        }
        else
        {
          columnInfo = columns.Find(c => c.IsCustomField && c.CustomFieldId == sortField);

          // If no column has that exact id, a "cf_" field falls back to a custom-field column
          // whose id starts with "cf_" and contains the whole sort field followed by a comma.
          if (columnInfo == null && sortField.StartsWith("cf_", StringComparison.InvariantCulture))
          {
            List<int> fieldIds = sortField.Substring("cf_".Length).ToIntList();

            foreach (int fieldId in fieldIds)
            {
              columnInfo = columns.Find(c => (c.IsCustomField && c.CustomFieldId.StartsWith("cf_", StringComparison.InvariantCultureIgnoreCase) && c.CustomFieldId.Contains(sortField + ',')));

              if (columnInfo != null)
                break;
            }
          }
        }

        // A sort field that matched no column is ignored.
        if (columnInfo != null)
        {
          columnInfo.Sorted = true;
          columnInfo.SortedDescending = sortDir == SortDirection.Descending;
        }
      }
    }
  }
}
