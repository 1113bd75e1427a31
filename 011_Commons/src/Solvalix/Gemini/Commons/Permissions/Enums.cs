using System;

namespace Solvalix.Gemini.Commons.Permissions
{
    /// <summary>
    /// Numbering starts at 1 and the later members follow implicitly, so a new area must be
    /// appended to keep existing numbers.
    /// </summary>
    public enum AreaVisibility
    {
        AllProjects = 1,
        Activity,
        Planner,
        Burndown,
        Changelog,
        Roadmap,
        Reports,
        Project,
        Testing,
        Document,
        Gantt,
        Items,
        Item,
        Calendar,
        Timeline,
        Settings,
        BulkUpdate
    }

    /// <summary>
    /// Any is 0 and the rest are implicit from IssueKey = 1. Inserting a member renumbers every
    /// later one, so new attributes go at the end.
    /// </summary>
    public enum ItemAttributeVisibility
    {
        Any = 0,
        IssueKey = 1,
        Description,
        Title,
        Severity,
        Visibility,
        ReportedBy,
        AssignedTo,
        Type,
        Priority,
        Status,
        Resolution,
        FixedInVersion,
        Component,
        PercentComplete,
        EstimatedEffort,
        StartDate,
        DueDate,
        DateCreated,
        DateRevised,
        ResolvedDate,
        ClosedDate,
        Votes,
        AffectedVersions,
        Source,
        Repeat,

        ProjectCode,

        ProjectName,

        CalculatedAge,
        CalculatedDaysLeft,
        CalculatedTimeLogged,
        CalculatedTimeRemaining,
        CalculatedTimeExceeded,

        AssociatedTime,
        AssociatedSourceControl,
        AssociatedWatchers,
        AssociatedComments,
        AssociatedHistory,
        AssociatedAttachments,
        AssociatedLinks,
        AssociatedHierarchy,
        AssociatedTestCases,

        Points,
        AssociatedCustomFields,
        Elapsed,
        AssociatedTimeLogger,
        SLA,

        RevisedTime,
        CreatedTime,
        RevisedTimestamp,
        CreatedTimestamp,

        Organization,

        AssociatedTimeType
    }

    /// <summary>
    /// Values are explicit, and 16 is not assigned between CanManageVersions (15) and
    /// CanSetProjectDefaultValues (17). Give a new role a new number and keep existing ones
    /// unchanged.
    /// </summary>
    public enum Roles
    {
        None = 0,
        CanViewProject = 1,
        CanBeAssigedWork = 2,
        CanDeleteItem = 3,
        CanMoveCopyItem = 4,
        CanPerformBulkOperations = 5,
        CanDeleteComment = 6,
        CanOnlyDeleteOwnComment = 7,
        CanOnlyViewOwnItems = 8,
        CanOnlyAmendOwnItems = 9,
        CanOnlyDeleteOwnItems = 10,
        CanSequenceItems = 11,
        CanManageDocuments = 12,
        CanManagePlannerBoard = 13,
        CanManageComponents = 14,
        CanManageVersions  = 15,
        CanSetProjectDefaultValues = 17,
        ReadOnly = 18,
        CanOnlyViewOwnOrganizationItems = 19,
        CanViewUserInteractions = 20,
        ReadOnlyWithComments = 21
    }

    /// <summary>
    /// All is 0, the default for an unset action.
    /// </summary>
    public enum UserAction
    {
        All = 0,
        Create = 1,
        Edit = 2,
        Delete = 3,
        View = 4,
        Move = 5,
        Copy = 6,
        Share = 7
    }

    public enum TranslatableEntities
    {
        CustomField = 1,
        Status = 2,
        Priority = 3,
        Severity = 4,
        Resolution = 5,
        Links = 6,
        Time = 7,
        VetoMessage = 8
    }

    public enum ItemAction
    {
        Create = 0,
        View = 1,
        Edit = 2,
        Comment = 3
    }
}
