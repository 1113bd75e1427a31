/*
 * Defines the event-argument classes that carry an entity to listeners. Each generic class fixes
 * GeminiEventArgs<T> to one entity type, adds no state of its own, and passes context, user,
 * entity and previous to the base constructor in that order. The two issue classes differ.
 * IssueCommentEventArgs passes null as previous and keeps an IssueDto in its own property.
 * IssueDtoEventArgs uses the non-generic base and holds Issue and Previous itself.
 */
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Extensibility.Events
{
    /// <summary>
    /// Forwards all four arguments unchanged; the previous entity is whatever the caller supplies,
    /// and this class never checks it.
    /// </summary>
    public class PermissionSetEventArgs : GeminiEventArgs<PermissionSet>
    {
        public PermissionSetEventArgs(GeminiContext context, User user, PermissionSet entity, PermissionSet previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Screen args follow the same four-argument shape as the rest.
    /// </summary>
    public class ScreenEventArgs : GeminiEventArgs<Screen>
    {
        public ScreenEventArgs(GeminiContext context, User user, Screen entity, Screen previous) : base(context, user, entity, previous)
        {

        }
    }

    public class ProjectGroupEventArgs : GeminiEventArgs<ProjectGroup>
    {
        public ProjectGroupEventArgs(GeminiContext context, User user, ProjectGroup entity, ProjectGroup previous) : base(context, user, entity, previous)
        {

        }
    }
    public class TimeTypeEventArgs : GeminiEventArgs<TimeType>
    {
        public TimeTypeEventArgs(GeminiContext context, User user, TimeType entity, TimeType previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// The class is named for link types, but its entity type is IssueLinkType.
    /// </summary>
    public class LinkTypeEventArgs : GeminiEventArgs<IssueLinkType>
    {
        public LinkTypeEventArgs(GeminiContext context, User user, IssueLinkType entity, IssueLinkType previous) : base(context, user, entity, previous)
        {

        }
    }

    public class ProjectDocumentEventArgs : GeminiEventArgs<ProjectDocument>
    {
        public ProjectDocumentEventArgs(GeminiContext context, User user, ProjectDocument entity, ProjectDocument previous) : base(context, user, entity, previous)
        {

        }
    }
    public class TestRunEventArgs : GeminiEventArgs<TestRun>
    {
        public TestRunEventArgs(GeminiContext context, User user, TestRun entity, TestRun previous) : base(context, user, entity, previous)
        {

        }
    }

    public class TestCaseStepEventArgs : GeminiEventArgs<TestCaseStep>
    {
        public TestCaseStepEventArgs(GeminiContext context, User user, TestCaseStep entity, TestCaseStep previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Typed on InstalledProjectTemplate, not on a type named ProjectTemplate.
    /// </summary>
    public class ProjectTemplateEventArgs : GeminiEventArgs<InstalledProjectTemplate>
    {
        public ProjectTemplateEventArgs(GeminiContext context, User user, InstalledProjectTemplate entity, InstalledProjectTemplate previous) : base(context, user, entity, previous)
        {

        }
    }
    /// <summary>
    /// Typed on TestTypeOLD, which listeners receive as the entity.
    /// </summary>
    public class TestTypeEventArgs : GeminiEventArgs<TestTypeOLD>
    {
        public TestTypeEventArgs(GeminiContext context, User user, TestTypeOLD entity, TestTypeOLD previous) : base(context, user, entity, previous)
        {

        }
    }
    public class TestCaseEventArgs : GeminiEventArgs<TestCase>
    {
        public TestCaseEventArgs(GeminiContext context, User user, TestCase entity, TestCase previous) : base(context, user, entity, previous)
        {

        }
    }

    public class IssueResolutionEventArgs : GeminiEventArgs<IssueResolution>
    {
        public IssueResolutionEventArgs(GeminiContext context, User user, IssueResolution entity, IssueResolution previous) : base(context, user, entity, previous)
        {

        }
    }

    public class IssueSeverityEventArgs : GeminiEventArgs<IssueSeverity>
    {
        public IssueSeverityEventArgs(GeminiContext context, User user, IssueSeverity entity, IssueSeverity previous) : base(context, user, entity, previous)
        {

        }
    }
    public class IssueStatusEventArgs : GeminiEventArgs<IssueStatus>
    {
        public IssueStatusEventArgs(GeminiContext context, User user, IssueStatus entity, IssueStatus previous) : base(context, user, entity, previous)
        {

        }
    }
    public class IssuePriorityEventArgs : GeminiEventArgs<IssuePriority>
    {
        public IssuePriorityEventArgs(GeminiContext context, User user, IssuePriority entity, IssuePriority previous) : base(context, user, entity, previous)
        {

        }
    }

    public class IssueTypeEventArgs : GeminiEventArgs<IssueType>
    {
        public IssueTypeEventArgs(GeminiContext context, User user, IssueType entity, IssueType previous) : base(context, user, entity, previous)
        {

        }
    }

    public class SharedViewEventArgs : GeminiEventArgs<SharedView>
    {
        public SharedViewEventArgs(GeminiContext context, User user, SharedView entity, SharedView previous) : base(context, user, entity, previous)
        {

        }
    }

    public class ProjectLabelEventArgs : GeminiEventArgs<ProjectLabel>
    {
        /// <summary>
        /// The parameter named label fills the base's entity slot, as entity does in the other
        /// classes.
        /// </summary>
        public ProjectLabelEventArgs(GeminiContext context, User user, ProjectLabel label, ProjectLabel previous) : base(context, user, label, previous)
        {

        }
    }

    public class NavigationCardEventArgs : GeminiEventArgs<NavigationCard>
    {
        public NavigationCardEventArgs(GeminiContext context, User user, NavigationCard navigationCard, NavigationCard previous) : base(context, user, navigationCard, previous)
        {
        }
    }

    public class CustomFieldEventArgs : GeminiEventArgs<CustomField>
    {
        public CustomFieldEventArgs(GeminiContext context, User user, CustomField entity, CustomField previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// The entity type is written with its full namespace in the base type and in both constructor
    /// parameters.
    /// </summary>
    public class VersionEventArgs : GeminiEventArgs<Solvalix.Gemini.Commons.Entity.Version>
    {
        public VersionEventArgs(GeminiContext context, User user, Solvalix.Gemini.Commons.Entity.Version version, Solvalix.Gemini.Commons.Entity.Version previous) : base(context, user, version, previous)
        {

        }
    }

    public class ProjectEventArgs : GeminiEventArgs<Project>
    {
        public ProjectEventArgs(GeminiContext context, User user, Project project, Project previous) : base(context, user, project, previous)
        {

        }
    }

    /// <summary>
    /// Carries the Issue entity through the generic base; IssueDtoEventArgs below carries the
    /// IssueDto form instead.
    /// </summary>
    public class IssueEventArgs : GeminiEventArgs<Issue>
    {
        public IssueEventArgs(GeminiContext context, User user, Issue issue, Issue previous) : base(context, user, issue, previous)
        {

        }
    }

    /// <summary>
    /// Keeps an IssueDto beside the comment entity, outside the generic base.
    /// </summary>
    public class IssueCommentEventArgs : GeminiEventArgs<IssueComment>
    {
        public IssueDto Issue { get; set; }

        /// <summary>
        /// Passes null as previous, so args built here never hold a prior comment; the issue
        /// reaches only the Issue property.
        /// </summary>
        public IssueCommentEventArgs(GeminiContext context, User user, IssueComment comment, IssueDto issue) : base(context, user, comment, null)
        {
            Issue = issue;
        }
    }

    /// <summary>
    /// Derives from the non-generic base, which gets only context and user, so the issue and its
    /// previous state live in this class's own properties.
    /// </summary>
    public class IssueDtoEventArgs : GeminiEventArgs
    {
        public IssueDto Issue { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays null unless it is assigned after
        /// construction.
        /// </summary>
        public IssueDto Previous { get; set; }

        public IssueDtoEventArgs(GeminiContext context, User user, IssueDto issue) : base(context, user)
        {
            Issue = issue;
        }
    }

    /// <summary>
    /// The user argument and the entity are both of type User but fill separate base slots, so one
    /// user can appear in either slot or in both.
    /// </summary>
    public class UserEventArgs : GeminiEventArgs<User>
    {
        public UserEventArgs(GeminiContext context, User user, User entity, User previous) : base(context, user, entity, previous)
        {

        }
    }
}
