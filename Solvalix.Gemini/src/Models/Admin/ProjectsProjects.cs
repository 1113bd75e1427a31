/*
 * View models for the admin project pages: a list of projects, the edit form for a single project
 * with its drop-down choices, and a template screen. They only hold settable properties and
 * contain no logic. The template model puts lists of source items (types, priorities, severities,
 * statuses, resolutions, custom fields, link types, time types) beside select lists of the same
 * stem prefixed Target.
 */
namespace Solvalix.Gemini.Models.Admin
{
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Dto;

public class ProjectsProjectsModel : BaseAdminModel
{
    public List<ProjectDto> Projects { get; set; } 
}

public class ProjectsProjectsEditModel : BaseAdminModel
{
    public ProjectDto Project { get; set; }

    /// <summary>
    /// Users, permissions, templates and labels are plain item sequences, so any selection has to
    /// be marked on the individual SelectListItem entries.
    /// </summary>
    public IEnumerable<SelectListItem> Users { get; set; }

    public IEnumerable<SelectListItem> PermissionList { get; set; }

    public IEnumerable<SelectListItem> Templates { get; set; }

    public IEnumerable<SelectListItem> LabelList { get; set; }

    /// <summary>
    /// These two are SelectList instances, which can carry their own selected value.
    /// </summary>
    public SelectList ComponentAssignmentMode { get; set; }

    public SelectList ResourceAssignmentMode { get; set; }
}

public class ProjectsProjectsTemplateModel : BaseAdminModel
{
    public IEnumerable<SelectListItem> Templates { get; set; }

    public ProjectDto Project { get; set; }

    public SelectList TargetType { get; set; }

    public SelectList TargetPriority { get; set; }

    public SelectList TargetSeverity { get; set; }

    public SelectList TargetStatus { get; set; }

    public SelectList TargetResolution { get; set; }

    public SelectList TargetCustomField { get; set; }

    public SelectList TargetLink { get; set; }

    public SelectList TargetTime { get; set; }

    public List<IssueTypeDto> SourceType { get; set; }

    public List<IssuePriorityDto> SourcePriority { get; set; }

    public List<IssueSeverityDto> SourceSeverity { get; set; }

    public List<IssueStatusDto> SourceStatus { get; set; }

    public List<Commons.Meta.IssueResolution> SourceResolution { get; set; }

    public List<CustomFieldDto> SourceCustomField { get; set; }

    public List<Commons.Meta.IssueLinkType> SourceLink { get; set; }

    public List<Commons.Meta.TimeType> SourceTime { get; set; }
}
}
