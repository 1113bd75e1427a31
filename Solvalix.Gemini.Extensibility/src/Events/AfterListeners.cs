/*
 * Declares one listener contract per configuration entity. Each contract extends IGeminiListener
 * with three void callbacks, for the created, updated and deleted cases of that entity. Each
 * callback takes the event-args class made for its entity; for the args classes shown, that class
 * is built from a context, a user, the entity and a previous instance. Because nothing is
 * returned, these listeners can only observe, while the Before contracts return an object from
 * each callback. One class may implement several of these interfaces, since their method names
 * differ, apart from the SLA-named pair noted below.
 */
namespace Solvalix.Gemini.Extensibility.Events
{
    /// <summary>
    /// Shares AlertTemplateEventArgs with IBeforeAlertTemplateListener, so one class can implement
    /// both against the same args.
    /// </summary>
    public interface IAfterAlertTemplateListener : IGeminiListener
    {
        void AfterAlertTemplateCreated(AlertTemplateEventArgs args);
        void AfterAlertTemplateUpdated(AlertTemplateEventArgs args);
        void AfterAlertTemplateDeleted(AlertTemplateEventArgs args);
    }

    /// <summary>
    /// Takes the same args as IBeforeBreezeReplyOptionsListener, whose callbacks return
    /// BreezeReplyOptions.BreezeEmailProjects instead of nothing.
    /// </summary>
    public interface IAfterBreezeReplyOptionsListener : IGeminiListener
    {
        void AfterBreezeReplyOptionsCreated(BreezeReplyOptionsEventArgs args);
        void AfterBreezeReplyOptionsUpdated(BreezeReplyOptionsEventArgs args);
        void AfterBreezeReplyOptionsDeleted(BreezeReplyOptionsEventArgs args);
    }

    /// <summary>
    /// Shares ComponentEventArgs with IBeforeComponentListener; here the callbacks return nothing,
    /// so no changed component can be handed back.
    /// </summary>
    public interface IAfterComponentListener : IGeminiListener
    {
        void AfterComponentCreated(ComponentEventArgs args);
        void AfterComponentUpdated(ComponentEventArgs args);
        void AfterComponentDeleted(ComponentEventArgs args);
    }

    /// <summary>
    /// CustomFieldEventArgs wraps a CustomField entity plus the previous CustomField given to its
    /// constructor.
    /// </summary>
    public interface IAfterCustomFieldListener : IGeminiListener
    {
        void AfterCustomFieldCreated(CustomFieldEventArgs args);
        void AfterCustomFieldUpdated(CustomFieldEventArgs args);
        void AfterCustomFieldDeleted(CustomFieldEventArgs args);
    }

    /// <summary>
    /// Shares EnquiryMailboxEventArgs with IBeforeEnquiryMailboxListener; a class can implement
    /// both without name clashes because the method prefixes differ.
    /// </summary>
    public interface IAfterEnquiryMailboxListener : IGeminiListener
    {
        void AfterEnquiryMailboxCreated(EnquiryMailboxEventArgs args);
        void AfterEnquiryMailboxUpdated(EnquiryMailboxEventArgs args);
        void AfterEnquiryMailboxDeleted(EnquiryMailboxEventArgs args);
    }

    /// <summary>
    /// As with every contract here, an implementer must define all three callbacks, even if only
    /// one of them matters to it.
    /// </summary>
    public interface IAfterEnquiryQueueListener : IGeminiListener
    {
        void AfterEnquiryQueueCreated(EnquiryQueueEventArgs args);
        void AfterEnquiryQueueUpdated(EnquiryQueueEventArgs args);
        void AfterEnquiryQueueDeleted(EnquiryQueueEventArgs args);
    }

    /// <summary>
    /// Callbacks for enquiry SMTP servers, one per change kind, with no return value.
    /// </summary>
    public interface IAfterEnquirySmtpServerListener : IGeminiListener
    {
        void AfterEnquirySmtpServerCreated(EnquirySmtpServerEventArgs args);
        void AfterEnquirySmtpServerUpdated(EnquirySmtpServerEventArgs args);
        void AfterEnquirySmtpServerDeleted(EnquirySmtpServerEventArgs args);
    }

    /// <summary>
    /// Declares Updated before Created; the order of declarations in an interface means nothing to
    /// implementers or callers.
    /// </summary>
    public interface IAfterGeminiConfigurationListener : IGeminiListener
    {
        void AfterGeminiConfigurationUpdated(GeminiConfigurationEventArgs args);
        void AfterGeminiConfigurationCreated(GeminiConfigurationEventArgs args);
        void AfterGeminiConfigurationDeleted(GeminiConfigurationEventArgs args);
    }

    /// <summary>
    /// IssuePriorityEventArgs wraps an IssuePriority entity and a previous instance.
    /// </summary>
    public interface IAfterIssuePriorityListener : IGeminiListener
    {
        void AfterIssuePriorityCreated(IssuePriorityEventArgs args);
        void AfterIssuePriorityUpdated(IssuePriorityEventArgs args);
        void AfterIssuePriorityDeleted(IssuePriorityEventArgs args);
    }

    /// <summary>
    /// IssueResolutionEventArgs wraps an IssueResolution entity and a previous instance.
    /// </summary>
    public interface IAfterIssueResolutionListener : IGeminiListener
    {
        void AfterIssueResolutionCreated(IssueResolutionEventArgs args);
        void AfterIssueResolutionUpdated(IssueResolutionEventArgs args);
        void AfterIssueResolutionDeleted(IssueResolutionEventArgs args);
    }

    /// <summary>
    /// IssueSeverityEventArgs wraps an IssueSeverity entity and a previous instance.
    /// </summary>
    public interface IAfterIssueSeverityListener : IGeminiListener
    {
        void AfterIssueSeverityCreated(IssueSeverityEventArgs args);
        void AfterIssueSeverityUpdated(IssueSeverityEventArgs args);
        void AfterIssueSeverityDeleted(IssueSeverityEventArgs args);
    }

    /// <summary>
    /// IssueStatusEventArgs wraps an IssueStatus entity and a previous instance.
    /// </summary>
    public interface IAfterIssueStatusListener : IGeminiListener
    {
        void AfterIssueStatusCreated(IssueStatusEventArgs args);
        void AfterIssueStatusUpdated(IssueStatusEventArgs args);
        void AfterIssueStatusDeleted(IssueStatusEventArgs args);
    }

    /// <summary>
    /// Time-tracking entries get the same created, updated and deleted trio as every other entity
    /// here.
    /// </summary>
    public interface IAfterIssueTimeTrackingListener : IGeminiListener
    {
        void AfterIssueTimeTrackingCreated(IssueTimeTrackingEventArgs args);
        void AfterIssueTimeTrackingUpdated(IssueTimeTrackingEventArgs args);
        void AfterIssueTimeTrackingDeleted(IssueTimeTrackingEventArgs args);
    }

    /// <summary>
    /// IssueTypeEventArgs wraps an IssueType and the instance passed as previous.
    /// </summary>
    public interface IAfterIssueTypeListener : IGeminiListener
    {
        void AfterIssueTypeCreated(IssueTypeEventArgs args);
        void AfterIssueTypeUpdated(IssueTypeEventArgs args);
        void AfterIssueTypeDeleted(IssueTypeEventArgs args);
    }

    /// <summary>
    /// LinkTypeEventArgs is typed on IssueLinkType, so these callbacks receive issue link type
    /// entities.
    /// </summary>
    public interface IAfterLinkTypeListener : IGeminiListener
    {
        void AfterLinkTypeCreated(LinkTypeEventArgs args);
        void AfterLinkTypeUpdated(LinkTypeEventArgs args);
        void AfterLinkTypeDeleted(LinkTypeEventArgs args);
    }

    /// <summary>
    /// Match expression callbacks, void like every After method; implementations can observe the
    /// entity but cannot replace it through a return value.
    /// </summary>
    public interface IAfterMatchExpressionListener : IGeminiListener
    {
        void AfterMatchExpressionCreated(MatchExpressionEventArgs args);
        void AfterMatchExpressionUpdated(MatchExpressionEventArgs args);
        void AfterMatchExpressionDeleted(MatchExpressionEventArgs args);
    }

    /// <summary>
    /// NavigationCardEventArgs wraps a NavigationCard and a previous card.
    /// </summary>
    public interface IAfterNavigationCardListener : IGeminiListener
    {
        void AfterNavigationCardCreated(NavigationCardEventArgs args);
        void AfterNavigationCardUpdated(NavigationCardEventArgs args);
        void AfterNavigationCardDeleted(NavigationCardEventArgs args);
    }

    /// <summary>
    /// Organization callbacks, three methods each taking OrganizationEventArgs.
    /// </summary>
    public interface IAfterOrganizationListener : IGeminiListener
    {
        void AfterOrganizationCreated(OrganizationEventArgs args);
        void AfterOrganizationUpdated(OrganizationEventArgs args);
        void AfterOrganizationDeleted(OrganizationEventArgs args);
    }

    /// <summary>
    /// PermissionSetEventArgs wraps a PermissionSet and its previous instance.
    /// </summary>
    public interface IAfterPermissionSetListener : IGeminiListener
    {
        void AfterPermissionSetCreated(PermissionSetEventArgs args);
        void AfterPermissionSetUpdated(PermissionSetEventArgs args);
        void AfterPermissionSetDeleted(PermissionSetEventArgs args);
    }

    /// <summary>
    /// ProjectDocumentEventArgs wraps a ProjectDocument and its previous instance.
    /// </summary>
    public interface IAfterProjectDocumentListener : IGeminiListener
    {
        void AfterProjectDocumentCreated(ProjectDocumentEventArgs args);
        void AfterProjectDocumentUpdated(ProjectDocumentEventArgs args);
        void AfterProjectDocumentDeleted(ProjectDocumentEventArgs args);
    }

    /// <summary>
    /// ProjectGroupEventArgs wraps a ProjectGroup and its previous instance.
    /// </summary>
    public interface IAfterProjectGroupListener : IGeminiListener
    {
        void AfterProjectGroupCreated(ProjectGroupEventArgs args);
        void AfterProjectGroupUpdated(ProjectGroupEventArgs args);
        void AfterProjectGroupDeleted(ProjectGroupEventArgs args);
    }

    /// <summary>
    /// ProjectLabelEventArgs wraps a ProjectLabel; its constructor names the entity label but
    /// passes it to the base as the entity.
    /// </summary>
    public interface IAfterProjectLabelListener : IGeminiListener
    {
        void AfterProjectLabelCreated(ProjectLabelEventArgs args);
        void AfterProjectLabelUpdated(ProjectLabelEventArgs args);
        void AfterProjectLabelDeleted(ProjectLabelEventArgs args);
    }

    /// <summary>
    /// ProjectEventArgs wraps a Project; project labels, documents, groups and templates each have
    /// their own listener.
    /// </summary>
    public interface IAfterProjectListener : IGeminiListener
    {
        void AfterProjectCreated(ProjectEventArgs args);
        void AfterProjectUpdated(ProjectEventArgs args);
        void AfterProjectDeleted(ProjectEventArgs args);
    }

    /// <summary>
    /// ProjectTemplateEventArgs is typed on InstalledProjectTemplate, so these callbacks receive
    /// that entity type.
    /// </summary>
    public interface IAfterProjectTemplateListener : IGeminiListener
    {
        void AfterProjectTemplateCreated(ProjectTemplateEventArgs args);
        void AfterProjectTemplateUpdated(ProjectTemplateEventArgs args);
        void AfterProjectTemplateDeleted(ProjectTemplateEventArgs args);
    }

    /// <summary>
    /// Report permission callbacks, separate from the permission set listener above.
    /// </summary>
    public interface IAfterReportPermissionListener : IGeminiListener
    {
        void AfterReportPermissionCreated(ReportPermissionEventArgs args);
        void AfterReportPermissionUpdated(ReportPermissionEventArgs args);
        void AfterReportPermissionDeleted(ReportPermissionEventArgs args);
    }

    /// <summary>
    /// Callbacks for rules and actions, one per change kind.
    /// </summary>
    public interface IAfterRulesActionsListener : IGeminiListener
    {
        void AfterRulesActionsCreated(RulesActionsEventArgs args);
        void AfterRulesActionsUpdated(RulesActionsEventArgs args);
        void AfterRulesActionsDeleted(RulesActionsEventArgs args);
    }

    /// <summary>
    /// IAfterWorkingDayCalendarListener below reuses these three method names with a different args
    /// type.
    /// </summary>
    public interface IAfterSLAListener : IGeminiListener
    {
        void AfterSLACreated(SLAEventArgs args);
        void AfterSLAUpdated(SLAEventArgs args);
        void AfterSLADeleted(SLAEventArgs args);
    }

    /// <summary>
    /// SharedViewEventArgs wraps a SharedView and its previous instance.
    /// </summary>
    public interface IAfterSharedViewListener : IGeminiListener
    {
        void AfterSharedViewCreated(SharedViewEventArgs args);
        void AfterSharedViewUpdated(SharedViewEventArgs args);
        void AfterSharedViewDeleted(SharedViewEventArgs args);
    }

    /// <summary>
    /// Templated content callbacks, one per change kind.
    /// </summary>
    public interface IAfterTemplatedContentListener : IGeminiListener
    {
        void AfterTemplatedContentCreated(TemplatedContentEventArgs args);
        void AfterTemplatedContentUpdated(TemplatedContentEventArgs args);
        void AfterTemplatedContentDeleted(TemplatedContentEventArgs args);
    }

    /// <summary>
    /// TestCaseEventArgs wraps a TestCase; test case steps and test runs have separate listeners
    /// below.
    /// </summary>
    public interface IAfterTestCaseListener : IGeminiListener
    {
        void AfterTestCaseCreated(TestCaseEventArgs args);
        void AfterTestCaseUpdated(TestCaseEventArgs args);
        void AfterTestCaseDeleted(TestCaseEventArgs args);
    }

    /// <summary>
    /// TestCaseStepEventArgs wraps a TestCaseStep and its previous instance.
    /// </summary>
    public interface IAfterTestCaseStepListener : IGeminiListener
    {
        void AfterTestCaseStepCreated(TestCaseStepEventArgs args);
        void AfterTestCaseStepUpdated(TestCaseStepEventArgs args);
        void AfterTestCaseStepDeleted(TestCaseStepEventArgs args);
    }

    /// <summary>
    /// TestRunEventArgs wraps a TestRun and its previous instance.
    /// </summary>
    public interface IAfterTestRunListener : IGeminiListener
    {
        void AfterTestRunCreated(TestRunEventArgs args);
        void AfterTestRunUpdated(TestRunEventArgs args);
        void AfterTestRunDeleted(TestRunEventArgs args);
    }

    /// <summary>
    /// TestTypeEventArgs is typed on TestTypeOLD, so that is the entity these callbacks receive.
    /// </summary>
    public interface IAfterTestTypeListener : IGeminiListener
    {
        void AfterTestTypeCreated(TestTypeEventArgs args);
        void AfterTestTypeUpdated(TestTypeEventArgs args);
        void AfterTestTypeDeleted(TestTypeEventArgs args);
    }

    /// <summary>
    /// TimeTypeEventArgs wraps a TimeType; time-tracking entries have their own listener above.
    /// </summary>
    public interface IAfterTimeTypeListener : IGeminiListener
    {
        void AfterTimeTypeCreated(TimeTypeEventArgs args);
        void AfterTimeTypeUpdated(TimeTypeEventArgs args);
        void AfterTimeTypeDeleted(TimeTypeEventArgs args);
    }

    /// <summary>
    /// UserEventArgs carries two User values: the one passed as the user argument and the changed
    /// entity.
    /// </summary>
    public interface IAfterUserListener : IGeminiListener
    {
        void AfterUserCreated(UserEventArgs args);
        void AfterUserUpdated(UserEventArgs args);
        void AfterUserDeleted(UserEventArgs args);
    }

    /// <summary>
    /// VersionEventArgs wraps Solvalix.Gemini.Commons.Entity.Version, written with its full
    /// namespace.
    /// </summary>
    public interface IAfterVersionListener : IGeminiListener
    {
        void AfterVersionCreated(VersionEventArgs args);
        void AfterVersionUpdated(VersionEventArgs args);
        void AfterVersionDeleted(VersionEventArgs args);
    }

    /// <summary>
    /// Its methods carry the SLA names of IAfterSLAListener, so a class implementing both gets
    /// overloads that C# tells apart only by the args type, SLAEventArgs or
    /// WorkingDayCalendarEventArgs.
    /// </summary>
    public interface IAfterWorkingDayCalendarListener : IGeminiListener
    {
        void AfterSLACreated(WorkingDayCalendarEventArgs args);
        void AfterSLAUpdated(WorkingDayCalendarEventArgs args);
        void AfterSLADeleted(WorkingDayCalendarEventArgs args);
    }
}
