using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Extensibility.Events;
using System;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
        /// <summary>
        /// volatile stops reads and writes of this reference from being cached or reordered across
        /// threads, so a thread that reads it after another thread has assigned it sees the new
        /// reference. Keep the modifier if the field is ever written outside a lock.
        /// </summary>
        private static volatile GeminiEventDispatcher _instance;

        /// <summary>
        /// Each field-like event starts as null and stays null until something subscribes. Code
        /// that raises one must copy the field to a local and check it for null, or use ?.Invoke,
        /// or it throws when there are no subscribers. Adding and removing handlers on field-like
        /// events is thread-safe because the accessors swap the delegate atomically.
        /// </summary>
        public event Action<UserEventArgs> AfterUserCreatedEvent;
        /// <summary>
        /// On a multicast Action, handlers run synchronously in the order they subscribed. If one
        /// handler throws, the handlers after it do not run and the exception reaches the code that
        /// raised the event.
        /// </summary>
        public event Action<UserEventArgs> AfterUserUpdatedEvent;
        public event Action<UserEventArgs> AfterUserDeletedEvent;

        /// <summary>
        /// Before-events use their own delegate types instead of Action, so the per-entity delegate
        /// type decides what a subscriber receives and returns. Subscribing the same handler twice
        /// adds it twice, so it runs twice, and each removal takes away only one of the copies.
        /// </summary>
        public event BeforeUserDelegate BeforeUserCreatedEvent;
        public event BeforeUserDelegate BeforeUserUpdatedEvent;
        public event BeforeUserDelegate BeforeUserDeletedEvent;

        public event Action<CustomFieldEventArgs> AfterCustomFieldCreatedEvent;
        public event Action<CustomFieldEventArgs> AfterCustomFieldUpdatedEvent;
        public event Action<CustomFieldEventArgs> AfterCustomFieldDeletedEvent;
        public event BeforeCustomFieldDelegate BeforeCustomFieldCreatedEvent;
        public event BeforeCustomFieldDelegate BeforeCustomFieldUpdatedEvent;
        public event BeforeCustomFieldDelegate BeforeCustomFieldDeletedEvent;

        public event Action<ProjectEventArgs> AfterProjectCreatedEvent;
        public event Action<ProjectEventArgs> AfterProjectUpdatedEvent;
        public event Action<ProjectEventArgs> AfterProjectDeletedEvent;
        public event BeforeProjectDelegate BeforeProjectCreatedEvent;
        public event BeforeProjectDelegate BeforeProjectUpdatedEvent;
        public event BeforeProjectDelegate BeforeProjectDeletedEvent;

        public event Action<VersionEventArgs> AfterVersionCreatedEvent;
        public event Action<VersionEventArgs> AfterVersionUpdatedEvent;
        public event Action<VersionEventArgs> AfterVersionDeletedEvent;
        public event BeforeVersionDelegate BeforeVersionCreatedEvent;
        public event BeforeVersionDelegate BeforeVersionUpdatedEvent;
        public event BeforeVersionDelegate BeforeVersionDeletedEvent;

        public event Action<ComponentEventArgs> AfterComponentCreatedEvent;
        public event Action<ComponentEventArgs> AfterComponentUpdatedEvent;
        public event Action<ComponentEventArgs> AfterComponentDeletedEvent;
        public event BeforeComponentDelegate BeforeComponentCreatedEvent;
        public event BeforeComponentDelegate BeforeComponentUpdatedEvent;
        public event BeforeComponentDelegate BeforeComponentDeletedEvent;


        public event Action<NavigationCardEventArgs> AfterNavigationCardCreatedEvent;
        public event Action<NavigationCardEventArgs> AfterNavigationCardUpdatedEvent;
        public event Action<NavigationCardEventArgs> AfterNavigationCardDeletedEvent;
        public event BeforeNavigationCardDelegate BeforeNavigationCardCreatedEvent;
        public event BeforeNavigationCardDelegate BeforeNavigationCardUpdatedEvent;
        public event BeforeNavigationCardDelegate BeforeNavigationCardDeletedEvent;

        public event Action<ProjectLabelEventArgs> AfterProjectLabelCreatedEvent;
        public event Action<ProjectLabelEventArgs> AfterProjectLabelUpdatedEvent;
        public event Action<ProjectLabelEventArgs> AfterProjectLabelDeletedEvent;
        public event BeforeProjectLabelDelegate BeforeProjectLabelCreatedEvent;
        public event BeforeProjectLabelDelegate BeforeProjectLabelUpdatedEvent;
        public event BeforeProjectLabelDelegate BeforeProjectLabelDeletedEvent;

        /// <summary>
        /// In this group and the ones that follow, the order is Created, Deleted, Updated, while
        /// the groups above use Created, Updated, Deleted. Declaration order does not affect
        /// behaviour.
        /// </summary>
        public event Action<EnquiryQueueEventArgs> AfterEnquiryQueueCreatedEvent;
        public event Action<EnquiryQueueEventArgs> AfterEnquiryQueueDeletedEvent;
        public event Action<EnquiryQueueEventArgs> AfterEnquiryQueueUpdatedEvent;
        public event BeforeEnquiryQueueDelegate BeforeEnquiryQueueCreatedEvent;
        public event BeforeEnquiryQueueDelegate BeforeEnquiryQueueDeletedEvent;
        public event BeforeEnquiryQueueDelegate BeforeEnquiryQueueUpdatedEvent;

        public event Action<EnquirySmtpServerEventArgs> AfterEnquirySmtpServerCreatedEvent;
        public event Action<EnquirySmtpServerEventArgs> AfterEnquirySmtpServerDeletedEvent;
        public event Action<EnquirySmtpServerEventArgs> AfterEnquirySmtpServerUpdatedEvent;
        public event BeforeEnquirySmtpServerDelegate BeforeEnquirySmtpServerCreatedEvent;
        public event BeforeEnquirySmtpServerDelegate BeforeEnquirySmtpServerDeletedEvent;
        public event BeforeEnquirySmtpServerDelegate BeforeEnquirySmtpServerUpdatedEvent;

        public event Action<EnquiryMailboxEventArgs> AfterEnquiryMailboxCreatedEvent;
        public event Action<EnquiryMailboxEventArgs> AfterEnquiryMailboxDeletedEvent;
        public event Action<EnquiryMailboxEventArgs> AfterEnquiryMailboxUpdatedEvent;
        public event BeforeEnquiryMailboxDelegate BeforeEnquiryMailboxCreatedEvent;
        public event BeforeEnquiryMailboxDelegate BeforeEnquiryMailboxDeletedEvent;
        public event BeforeEnquiryMailboxDelegate BeforeEnquiryMailboxUpdatedEvent;

        public event Action<MatchExpressionEventArgs> AfterMatchExpressionCreatedEvent;
        public event Action<MatchExpressionEventArgs> AfterMatchExpressionDeletedEvent;
        public event Action<MatchExpressionEventArgs> AfterMatchExpressionUpdatedEvent;
        public event BeforeMatchExpressionDelegate BeforeMatchExpressionCreatedEvent;
        public event BeforeMatchExpressionDelegate BeforeMatchExpressionDeletedEvent;
        public event BeforeMatchExpressionDelegate BeforeMatchExpressionUpdatedEvent;

        public event Action<BreezeReplyOptionsEventArgs> AfterBreezeReplyOptionsCreatedEvent;
        public event Action<BreezeReplyOptionsEventArgs> AfterBreezeReplyOptionsDeletedEvent;
        public event Action<BreezeReplyOptionsEventArgs> AfterBreezeReplyOptionsUpdatedEvent;
        public event BeforeBreezeReplyOptionsDelegate BeforeBreezeReplyOptionsCreatedEvent;
        public event BeforeBreezeReplyOptionsDelegate BeforeBreezeReplyOptionsDeletedEvent;
        public event BeforeBreezeReplyOptionsDelegate BeforeBreezeReplyOptionsUpdatedEvent;
        
        public event Action<GeminiConfigurationEventArgs> AfterGeminiConfigurationCreatedEvent;
        public event Action<GeminiConfigurationEventArgs> AfterGeminiConfigurationDeletedEvent;
        public event Action<GeminiConfigurationEventArgs> AfterGeminiConfigurationUpdatedEvent;
        public event BeforeGeminiConfigurationDelegate BeforeGeminiConfigurationCreatedEvent;
        public event BeforeGeminiConfigurationDelegate BeforeGeminiConfigurationDeletedEvent;
        public event BeforeGeminiConfigurationDelegate BeforeGeminiConfigurationUpdatedEvent;

        public event Action<AlertTemplateEventArgs> AfterAlertTemplateCreatedEvent;
        public event Action<AlertTemplateEventArgs> AfterAlertTemplateDeletedEvent;
        public event Action<AlertTemplateEventArgs> AfterAlertTemplateUpdatedEvent;
        public event BeforeAlertTemplateDelegate BeforeAlertTemplateCreatedEvent;
        public event BeforeAlertTemplateDelegate BeforeAlertTemplateDeletedEvent;
        public event BeforeAlertTemplateDelegate BeforeAlertTemplateUpdatedEvent;

        public event Action<TemplatedContentEventArgs> AfterTemplatedContentCreatedEvent;
        public event Action<TemplatedContentEventArgs> AfterTemplatedContentDeletedEvent;
        public event Action<TemplatedContentEventArgs> AfterTemplatedContentUpdatedEvent;
        public event BeforeTemplatedContentDelegate BeforeTemplatedContentCreatedEvent;
        public event BeforeTemplatedContentDelegate BeforeTemplatedContentDeletedEvent;
        public event BeforeTemplatedContentDelegate BeforeTemplatedContentUpdatedEvent;

        public event Action<ProjectTemplateEventArgs> AfterProjectTemplateCreatedEvent;
        public event Action<ProjectTemplateEventArgs> AfterProjectTemplateDeletedEvent;
        public event Action<ProjectTemplateEventArgs> AfterProjectTemplateUpdatedEvent;
        public event BeforeProjectTemplateDelegate BeforeProjectTemplateCreatedEvent;
        public event BeforeProjectTemplateDelegate BeforeProjectTemplateDeletedEvent;
        public event BeforeProjectTemplateDelegate BeforeProjectTemplateUpdatedEvent;

        public event Action<ProjectDocumentEventArgs> AfterProjectDocumentCreatedEvent;
        public event Action<ProjectDocumentEventArgs> AfterProjectDocumentDeletedEvent;
        public event Action<ProjectDocumentEventArgs> AfterProjectDocumentUpdatedEvent;
        public event BeforeProjectDocumentDelegate BeforeProjectDocumentCreatedEvent;
        public event BeforeProjectDocumentDelegate BeforeProjectDocumentDeletedEvent;
        public event BeforeProjectDocumentDelegate BeforeProjectDocumentUpdatedEvent;

        public event Action<SharedViewEventArgs> AfterSharedViewCreatedEvent;
        public event Action<SharedViewEventArgs> AfterSharedViewDeletedEvent;
        public event Action<SharedViewEventArgs> AfterSharedViewUpdatedEvent;
        public event BeforeSharedViewDelegate BeforeSharedViewCreatedEvent;
        public event BeforeSharedViewDelegate BeforeSharedViewDeletedEvent;
        public event BeforeSharedViewDelegate BeforeSharedViewUpdatedEvent;

        /// <summary>
        /// The issue family includes Assigned, Closed, StatusChanged and LinksChanged alongside
        /// Created and Updated. A single update may therefore concern several of these events, and
        /// each has its own subscriber list.
        /// </summary>
        public event Action<IssueEventArgs> AfterIssueCreatedEvent;
        public event Action<IssueEventArgs> AfterIssueUpdatedEvent;
        public event Action<IssueEventArgs> AfterIssueAssignedEvent;
        public event Action<IssueEventArgs> AfterIssueClosedEvent;
        public event Action<IssueEventArgs> AfterIssueStatusChangedEvent;
        /// <summary>
        /// This is the only after-issue event that carries IssueCommentEventArgs instead of
        /// IssueEventArgs. Handlers for it cannot be shared with the other issue events.
        /// </summary>
        public event Action<IssueCommentEventArgs> AfterIssueCommentCreatedEvent;
        public event Action<IssueEventArgs> AfterIssueLinksChangedEvent;
        /// <summary>
        /// This name has no Event suffix, unlike its neighbours. Extensions subscribe by member
        /// name, so renaming it to match the others breaks every compiled subscriber.
        /// </summary>
        public event Action<IssueEventArgs> AfterSolvalixPaySyncComplete;
        public event Action<IssueEventArgs> AfterPlannerServiceReschedule;

        /// <summary>
        /// The Dto events are distinct fields from the Issue events above. Subscribing to
        /// AfterIssueCreatedEvent does not deliver AfterIssueDtoCreatedEvent, so a handler that
        /// needs both must attach to each.
        /// </summary>
        public event Action<IssueDtoEventArgs> AfterIssueDtoCreatedEvent;
        public event Action<IssueDtoEventArgs> AfterIssueDtoUpdatedEvent;
        public event Action<IssueDtoEventArgs> AfterIssueDtoQuickUpdatedEvent;

        /// <summary>
        /// Each before-issue event has its own field, so a subscriber attached to
        /// BeforeIssueUpdatedEvent is not called for BeforeIssueClosedEvent or
        /// BeforeIssueStatusChangedEvent.
        /// </summary>
        public event BeforeIssueDelegate BeforeIssueCreatedEvent;
        public event BeforeIssueDelegate BeforeIssueUpdatedEvent;
        public event BeforeIssueDelegate BeforeIssueAssignedEvent;
        public event BeforeIssueDelegate BeforeIssueClosedEvent;
        public event BeforeIssueDelegate BeforeIssueStatusChangedEvent;
        public event BeforeIssueDelegate BeforeIssueLinksChangedEvent;
        /// <summary>
        /// This name has no Event suffix either. It pairs with AfterSolvalixPaySyncComplete, and
        /// renaming it breaks existing subscribers in the same way.
        /// </summary>
        public event BeforeIssueDelegate BeforeSolvalixPaySyncComplete;
        public event BeforeIssueDelegate BeforePlannerServiceReschedule;
        public event BeforeIssueCommentDelegate BeforeIssueCommentCreatedEvent;
        public event BeforeIssueDtoDelegate BeforeIssueDtoCreatedEvent;
        public event BeforeIssueDtoDelegate BeforeIssueDtoUpdatedEvent;
        public event BeforeIssueDtoDelegate BeforeIssueDtoQuickUpdatedEvent;
        /// <summary>
        /// This event shares the delegate type of the before-events rather than using an Action, so
        /// its subscribers must match that delegate's signature.
        /// </summary>
        public event BeforeIssueDtoDelegate AfterIssueDtoFetchedEvent;

        public event Action<IssueTimeTrackingEventArgs> AfterIssueTimeTrackingCreatedEvent;
        public event Action<IssueTimeTrackingEventArgs> AfterIssueTimeTrackingDeletedEvent;
        public event Action<IssueTimeTrackingEventArgs> AfterIssueTimeTrackingUpdatedEvent;
        public event BeforeIssueTimeTrackingDelegate BeforeIssueTimeTrackingCreatedEvent;
        public event BeforeIssueTimeTrackingDelegate BeforeIssueTimeTrackingDeletedEvent;
        public event BeforeIssueTimeTrackingDelegate BeforeIssueTimeTrackingUpdatedEvent;

        /// <summary>
        /// These untyped events take any Base entity through GeminiEventArgs&lt;Base&gt;. They are
        /// separate fields from the typed per-entity events below, so a handler attached here is
        /// not attached to any typed event, and the reverse is also true.
        /// </summary>
        public event Action<GeminiEventArgs<Base>> AfterCreateEvent;
        public event Action<GeminiEventArgs<Base>> AfterUpdateEvent;
        public event Action<GeminiEventArgs<Base>> AfterDeleteEvent;
        /// <summary>
        /// With a multicast Func, invoking the delegate directly runs every subscriber in order but
        /// returns only the last subscriber's result. Earlier return values are discarded unless
        /// the caller walks GetInvocationList and chains them itself.
        /// </summary>
        public event Func<GeminiEventArgs<Base>, Base> BeforeCreateEvent;
        public event Func<GeminiEventArgs<Base>, Base> BeforeUpdateEvent;
        /// <summary>
        /// As with the other before-events, a handler that needs to see the previous handler's
        /// result has to be invoked through an explicit loop, because a single direct invoke of a
        /// multicast Func returns only one result.
        /// </summary>
        public event Func<GeminiEventArgs<Base>, Base> BeforeDeleteEvent;

        public event Action<IssueTypeEventArgs> AfterIssueTypeCreatedEvent;
        public event Action<IssueTypeEventArgs> AfterIssueTypeDeletedEvent;
        public event Action<IssueTypeEventArgs> AfterIssueTypeUpdatedEvent;
        public event BeforeIssueTypeDelegate BeforeIssueTypeCreatedEvent;
        public event BeforeIssueTypeDelegate BeforeIssueTypeDeletedEvent;
        public event BeforeIssueTypeDelegate BeforeIssueTypeUpdatedEvent;

        public event Action<IssuePriorityEventArgs> AfterIssuePriorityCreatedEvent;
        public event Action<IssuePriorityEventArgs> AfterIssuePriorityDeletedEvent;
        public event Action<IssuePriorityEventArgs> AfterIssuePriorityUpdatedEvent;
        public event BeforeIssuePriorityDelegate BeforeIssuePriorityCreatedEvent;
        public event BeforeIssuePriorityDelegate BeforeIssuePriorityDeletedEvent;
        public event BeforeIssuePriorityDelegate BeforeIssuePriorityUpdatedEvent;

        public event Action<IssueStatusEventArgs> AfterIssueStatusCreatedEvent;
        public event Action<IssueStatusEventArgs> AfterIssueStatusDeletedEvent;
        public event Action<IssueStatusEventArgs> AfterIssueStatusUpdatedEvent;
        public event BeforeIssueStatusDelegate BeforeIssueStatusCreatedEvent;
        public event BeforeIssueStatusDelegate BeforeIssueStatusDeletedEvent;
        public event BeforeIssueStatusDelegate BeforeIssueStatusUpdatedEvent;

        public event Action<IssueSeverityEventArgs> AfterIssueSeverityCreatedEvent;
        public event Action<IssueSeverityEventArgs> AfterIssueSeverityDeletedEvent;
        public event Action<IssueSeverityEventArgs> AfterIssueSeverityUpdatedEvent;
        public event BeforeIssueSeverityDelegate BeforeIssueSeverityCreatedEvent;
        public event BeforeIssueSeverityDelegate BeforeIssueSeverityDeletedEvent;
        public event BeforeIssueSeverityDelegate BeforeIssueSeverityUpdatedEvent;

        public event Action<IssueResolutionEventArgs> AfterIssueResolutionCreatedEvent;
        public event Action<IssueResolutionEventArgs> AfterIssueResolutionDeletedEvent;
        public event Action<IssueResolutionEventArgs> AfterIssueResolutionUpdatedEvent;
        public event BeforeIssueResolutionDelegate BeforeIssueResolutionCreatedEvent;
        public event BeforeIssueResolutionDelegate BeforeIssueResolutionDeletedEvent;
        public event BeforeIssueResolutionDelegate BeforeIssueResolutionUpdatedEvent;

        public event Action<TestTypeEventArgs> AfterTestTypeCreatedEvent;
        public event Action<TestTypeEventArgs> AfterTestTypeDeletedEvent;
        public event Action<TestTypeEventArgs> AfterTestTypeUpdatedEvent;
        public event BeforeTestTypeDelegate BeforeTestTypeCreatedEvent;
        public event BeforeTestTypeDelegate BeforeTestTypeDeletedEvent;
        public event BeforeTestTypeDelegate BeforeTestTypeUpdatedEvent;

        public event Action<ProjectGroupEventArgs> AfterProjectGroupCreatedEvent;
        public event Action<ProjectGroupEventArgs> AfterProjectGroupDeletedEvent;
        public event Action<ProjectGroupEventArgs> AfterProjectGroupUpdatedEvent;
        public event BeforeProjectGroupDelegate BeforeProjectGroupCreatedEvent;
        public event BeforeProjectGroupDelegate BeforeProjectGroupDeletedEvent;
        public event BeforeProjectGroupDelegate BeforeProjectGroupUpdatedEvent;

        public event Action<OrganizationEventArgs> AfterOrganizationCreatedEvent;
        public event Action<OrganizationEventArgs> AfterOrganizationDeletedEvent;
        public event Action<OrganizationEventArgs> AfterOrganizationUpdatedEvent;
        public event BeforeOrganizationDelegate BeforeOrganizationCreatedEvent;
        public event BeforeOrganizationDelegate BeforeOrganizationDeletedEvent;
        public event BeforeOrganizationDelegate BeforeOrganizationUpdatedEvent;

        public event Action<ScreenEventArgs> AfterScreenCreatedEvent;
        public event Action<ScreenEventArgs> AfterScreenDeletedEvent;
        public event Action<ScreenEventArgs> AfterScreenUpdatedEvent;
        public event BeforeScreenDelegate BeforeScreenCreatedEvent;
        public event BeforeScreenDelegate BeforeScreenDeletedEvent;
        public event BeforeScreenDelegate BeforeScreenUpdatedEvent;

        public event Action<RulesActionsEventArgs> AfterRulesActionsCreatedEvent;
        public event Action<RulesActionsEventArgs> AfterRulesActionsDeletedEvent;
        public event Action<RulesActionsEventArgs> AfterRulesActionsUpdatedEvent;
        public event BeforeRulesActionsDelegate BeforeRulesActionsCreatedEvent;
        public event BeforeRulesActionsDelegate BeforeRulesActionsDeletedEvent;
        public event BeforeRulesActionsDelegate BeforeRulesActionsUpdatedEvent;

        /// <summary>
        /// All event names in this class are public members, and extensions bind to them by name.
        /// Renaming or removing any of them breaks existing subscribers.
        /// </summary>
        public event Action<SLAEventArgs> AfterSLACreatedEvent;
        public event Action<SLAEventArgs> AfterSLADeletedEvent;
        public event Action<SLAEventArgs> AfterSLAUpdatedEvent;
        public event BeforeSLADelegate BeforeSLACreatedEvent;
        public event BeforeSLADelegate BeforeSLADeletedEvent;
        public event BeforeSLADelegate BeforeSLAUpdatedEvent;

        public event Action<WorkingDayCalendarEventArgs> AfterWorkingDayCalendarCreatedEvent;
        public event Action<WorkingDayCalendarEventArgs> AfterWorkingDayCalendarDeletedEvent;
        public event Action<WorkingDayCalendarEventArgs> AfterWorkingDayCalendarUpdatedEvent;
        public event BeforeWorkingDayCalendarDelegate BeforeWorkingDayCalendarCreatedEvent;
        public event BeforeWorkingDayCalendarDelegate BeforeWorkingDayCalendarDeletedEvent;
        public event BeforeWorkingDayCalendarDelegate BeforeWorkingDayCalendarUpdatedEvent;

        public event Action<LinkTypeEventArgs> AfterLinkTypeCreatedEvent;
        public event Action<LinkTypeEventArgs> AfterLinkTypeDeletedEvent;
        public event Action<LinkTypeEventArgs> AfterLinkTypeUpdatedEvent;
        public event BeforeLinkTypeDelegate BeforeLinkTypeCreatedEvent;
        public event BeforeLinkTypeDelegate BeforeLinkTypeDeletedEvent;
        public event BeforeLinkTypeDelegate BeforeLinkTypeUpdatedEvent;

        public event Action<TimeTypeEventArgs> AfterTimeTypeCreatedEvent;
        public event Action<TimeTypeEventArgs> AfterTimeTypeDeletedEvent;
        public event Action<TimeTypeEventArgs> AfterTimeTypeUpdatedEvent;
        public event BeforeTimeTypeDelegate BeforeTimeTypeCreatedEvent;
        public event BeforeTimeTypeDelegate BeforeTimeTypeDeletedEvent;
        public event BeforeTimeTypeDelegate BeforeTimeTypeUpdatedEvent;

        public event Action<PermissionSetEventArgs> AfterPermissionSetCreatedEvent;
        public event Action<PermissionSetEventArgs> AfterPermissionSetDeletedEvent;
        public event Action<PermissionSetEventArgs> AfterPermissionSetUpdatedEvent;
        public event BeforePermissionSetDelegate BeforePermissionSetCreatedEvent;
        public event BeforePermissionSetDelegate BeforePermissionSetDeletedEvent;
        public event BeforePermissionSetDelegate BeforePermissionSetUpdatedEvent;

        public event Action<ReportPermissionEventArgs> AfterReportPermissionCreatedEvent;
        public event Action<ReportPermissionEventArgs> AfterReportPermissionDeletedEvent;
        public event Action<ReportPermissionEventArgs> AfterReportPermissionUpdatedEvent;
        public event BeforeReportPermissionDelegate BeforeReportPermissionCreatedEvent;
        public event BeforeReportPermissionDelegate BeforeReportPermissionDeletedEvent;
        public event BeforeReportPermissionDelegate BeforeReportPermissionUpdatedEvent;

    }
}
