/*
 * Declares the dispatcher's subscription events for issue resolutions, test types, project groups
 * and organizations. After events take an Action over the matching event-args type, while Before
 * events use one delegate type per entity. Each is a field-like event, so its delegate stays null
 * until a handler subscribes.
 */
using System;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Extensibility.Events;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
        public event Action<IssueResolutionEventArgs> AfterIssueResolutionDeletedEvent;

        /// <summary>
        /// The Before events of one entity share one delegate type, so a single handler method can
        /// subscribe to creation, update and deletion alike.
        /// </summary>
        public event BeforeIssueResolutionDelegate BeforeIssueResolutionCreatedEvent;

        public event BeforeIssueResolutionDelegate BeforeIssueResolutionUpdatedEvent;

        public event BeforeIssueResolutionDelegate BeforeIssueResolutionDeletedEvent;

        /// <summary>
        /// After handlers receive one TestTypeEventArgs and return nothing.
        /// </summary>
        public event Action<TestTypeEventArgs> AfterTestTypeCreatedEvent;

        public event Action<TestTypeEventArgs> AfterTestTypeUpdatedEvent;

        public event Action<TestTypeEventArgs> AfterTestTypeDeletedEvent;

        public event BeforeTestTypeDelegate BeforeTestTypeCreatedEvent;

        public event BeforeTestTypeDelegate BeforeTestTypeUpdatedEvent;

        public event BeforeTestTypeDelegate BeforeTestTypeDeletedEvent;

        public event Action<ProjectGroupEventArgs> AfterProjectGroupCreatedEvent;

        public event Action<ProjectGroupEventArgs> AfterProjectGroupUpdatedEvent;

        public event Action<ProjectGroupEventArgs> AfterProjectGroupDeletedEvent;

        public event BeforeProjectGroupDelegate BeforeProjectGroupCreatedEvent;

        public event BeforeProjectGroupDelegate BeforeProjectGroupUpdatedEvent;

        public event BeforeProjectGroupDelegate BeforeProjectGroupDeletedEvent;

        public event Action<OrganizationEventArgs> AfterOrganizationCreatedEvent;

        public event Action<OrganizationEventArgs> AfterOrganizationUpdatedEvent;

        public event Action<OrganizationEventArgs> AfterOrganizationDeletedEvent;

        /// <summary>
        /// Organization creation and update both use BeforeOrganizationDelegate, so one handler can
        /// serve both.
        /// </summary>
        public event BeforeOrganizationDelegate BeforeOrganizationCreatedEvent;

        public event BeforeOrganizationDelegate BeforeOrganizationUpdatedEvent;
    }
}
