using System;
using Solvalix.Gemini.Extensibility.Events;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
        // The handler lists behind the events that GeminiEventDispatcher.ProjectEvents, .CardLabelQueueEvents,
        // .TemplateDocumentViewEvents, .IssueEvents and .ScreenRuleSlaEvents declare with add/remove accessors.
        // Each event's accessors and its raiser use the field named here.

        // GeminiEventDispatcher.ProjectEvents.cs
        private Action<CustomFieldEventArgs> bvn; // AfterCustomFieldCreatedEvent
        private Action<CustomFieldEventArgs> bvo; // AfterCustomFieldUpdatedEvent
        private Action<CustomFieldEventArgs> bvp; // AfterCustomFieldDeletedEvent
        private BeforeCustomFieldDelegate bvq; // BeforeCustomFieldCreatedEvent
        private BeforeCustomFieldDelegate bvr; // BeforeCustomFieldUpdatedEvent
        private BeforeCustomFieldDelegate bvs; // BeforeCustomFieldDeletedEvent
        private Action<ProjectEventArgs> bvt; // AfterProjectCreatedEvent
        private Action<ProjectEventArgs> bvu; // AfterProjectUpdatedEvent
        private Action<ProjectEventArgs> bvv; // AfterProjectDeletedEvent
        private BeforeProjectDelegate bvw; // BeforeProjectCreatedEvent
        private BeforeProjectDelegate bvx; // BeforeProjectUpdatedEvent
        private BeforeProjectDelegate bvy; // BeforeProjectDeletedEvent
        private Action<VersionEventArgs> bvz; // AfterVersionCreatedEvent
        private Action<VersionEventArgs> bwa; // AfterVersionUpdatedEvent
        private Action<VersionEventArgs> bwb; // AfterVersionDeletedEvent
        private BeforeVersionDelegate bwc; // BeforeVersionCreatedEvent
        private BeforeVersionDelegate bwd; // BeforeVersionUpdatedEvent
        private BeforeVersionDelegate bwe; // BeforeVersionDeletedEvent
        private Action<ComponentEventArgs> bwf; // AfterComponentCreatedEvent
        private Action<ComponentEventArgs> bwg; // AfterComponentUpdatedEvent
        private Action<ComponentEventArgs> bwh; // AfterComponentDeletedEvent
        private BeforeComponentDelegate bwi; // BeforeComponentCreatedEvent

        // GeminiEventDispatcher.CardLabelQueueEvents.cs
        private BeforeComponentDelegate bwj; // BeforeComponentUpdatedEvent
        private BeforeComponentDelegate bwk; // BeforeComponentDeletedEvent
        private Action<NavigationCardEventArgs> bwl; // AfterNavigationCardCreatedEvent
        private Action<NavigationCardEventArgs> bwm; // AfterNavigationCardUpdatedEvent
        private Action<NavigationCardEventArgs> bwn; // AfterNavigationCardDeletedEvent
        private BeforeNavigationCardDelegate bwo; // BeforeNavigationCardCreatedEvent
        private BeforeNavigationCardDelegate bwp; // BeforeNavigationCardUpdatedEvent
        private BeforeNavigationCardDelegate bwq; // BeforeNavigationCardDeletedEvent
        private Action<ProjectLabelEventArgs> bwr; // AfterProjectLabelCreatedEvent
        private Action<ProjectLabelEventArgs> bws; // AfterProjectLabelUpdatedEvent
        private Action<ProjectLabelEventArgs> bwt; // AfterProjectLabelDeletedEvent
        private BeforeProjectLabelDelegate bwu; // BeforeProjectLabelCreatedEvent
        private BeforeProjectLabelDelegate bwv; // BeforeProjectLabelUpdatedEvent
        private BeforeProjectLabelDelegate bww; // BeforeProjectLabelDeletedEvent
        private Action<EnquiryQueueEventArgs> bwx; // AfterEnquiryQueueCreatedEvent
        private Action<EnquiryQueueEventArgs> bwy; // AfterEnquiryQueueUpdatedEvent
        private Action<EnquiryQueueEventArgs> bwz; // AfterEnquiryQueueDeletedEvent
        private BeforeEnquiryQueueDelegate bxa; // BeforeEnquiryQueueCreatedEvent
        private BeforeEnquiryQueueDelegate bxb; // BeforeEnquiryQueueUpdatedEvent
        private BeforeEnquiryQueueDelegate bxc; // BeforeEnquiryQueueDeletedEvent
        private Action<EnquirySmtpServerEventArgs> bxd; // AfterEnquirySmtpServerCreatedEvent

        // GeminiEventDispatcher.TemplateDocumentViewEvents.cs
        private Action<ProjectTemplateEventArgs> byt; // AfterProjectTemplateCreatedEvent
        private Action<ProjectTemplateEventArgs> byu; // AfterProjectTemplateUpdatedEvent
        private Action<ProjectTemplateEventArgs> byv; // AfterProjectTemplateDeletedEvent
        private BeforeProjectTemplateDelegate byw; // BeforeProjectTemplateCreatedEvent
        private BeforeProjectTemplateDelegate byx; // BeforeProjectTemplateUpdatedEvent
        private BeforeProjectTemplateDelegate byy; // BeforeProjectTemplateDeletedEvent
        private Action<ProjectDocumentEventArgs> byz; // AfterProjectDocumentCreatedEvent
        private Action<ProjectDocumentEventArgs> bza; // AfterProjectDocumentUpdatedEvent
        private Action<ProjectDocumentEventArgs> bzb; // AfterProjectDocumentDeletedEvent
        private BeforeProjectDocumentDelegate bzc; // BeforeProjectDocumentCreatedEvent
        private BeforeProjectDocumentDelegate bzd; // BeforeProjectDocumentUpdatedEvent
        private BeforeProjectDocumentDelegate bze; // BeforeProjectDocumentDeletedEvent
        private Action<SharedViewEventArgs> bzf; // AfterSharedViewCreatedEvent
        private Action<SharedViewEventArgs> bzg; // AfterSharedViewUpdatedEvent
        private Action<SharedViewEventArgs> bzh; // AfterSharedViewDeletedEvent
        private BeforeSharedViewDelegate bzi; // BeforeSharedViewCreatedEvent
        private BeforeSharedViewDelegate bzj; // BeforeSharedViewUpdatedEvent
        private BeforeSharedViewDelegate bzk; // BeforeSharedViewDeletedEvent
        private Action<IssueEventArgs> bzl; // AfterIssueCreatedEvent
        private Action<IssueEventArgs> bzm; // AfterIssueUpdatedEvent
        private Action<IssueEventArgs> bzn; // AfterIssueDeletedEvent

        // GeminiEventDispatcher.IssueEvents.cs
        private Action<IssueEventArgs> bzo; // AfterIssueStatusChangeEvent
        private Action<IssueEventArgs> bzp; // AfterIssueResolutionChangeEvent
        private Action<IssueCommentEventArgs> bzq; // AfterIssueCommentedEvent
        private Action<IssueEventArgs> bzr; // AfterIssueAssignedEvent
        private Action<IssueEventArgs> bzs; // AfterIssueClosedEvent
        private Action<IssueEventArgs> bzt; // AfterIssueWatcherEvent
        private Action<IssueDtoEventArgs> bzu; // AfterIssueDtoCreatedEvent
        private Action<IssueDtoEventArgs> bzv; // AfterIssueDtoUpdatedEvent
        private Action<IssueDtoEventArgs> bzw; // AfterIssueDtoCopyEvent
        private BeforeIssueDelegate bzx; // BeforeIssueCreatedEvent
        private BeforeIssueDelegate bzy; // BeforeIssueUpdatedEvent
        private BeforeIssueDelegate bzz; // BeforeIssueDeletedEvent
        private BeforeIssueDelegate caa; // BeforeIssueStatusChangeEvent
        private BeforeIssueDelegate cab; // BeforeIssueResolutionChangeEvent
        private BeforeIssueDelegate cac; // BeforeIssueAssignedEvent
        private BeforeIssueDelegate cad; // BeforeIssueClosedEvent
        private BeforeIssueDelegate cae; // BeforeIssueWatcherEvent
        private BeforeIssueCommentDelegate caf; // BeforeIssueCommentedEvent
        private BeforeIssueDtoDelegate cag; // BeforeIssueDtoCreatedEvent
        private BeforeIssueDtoDelegate cah; // BeforeIssueDtoUpdatedEvent
        private BeforeIssueDtoDelegate cai; // BeforeIssueCopyEvent
        private BeforeIssueDtoDelegate caj; // CopyIssueCompleteEvent

        // GeminiEventDispatcher.ScreenRuleSlaEvents.cs
        private GeminiEventDispatcher.BeforeOrganizationDelegate ccr; // BeforeOrganizationDeletedEvent
        private Action<ScreenEventArgs> ccs; // AfterScreenCreatedEvent
        private Action<ScreenEventArgs> cct; // AfterScreenUpdatedEvent
        private Action<ScreenEventArgs> ccu; // AfterScreenDeletedEvent
        private GeminiEventDispatcher.BeforeScreenDelegate ccv; // BeforeScreenCreatedEvent
        private GeminiEventDispatcher.BeforeScreenDelegate ccw; // BeforeScreenUpdatedEvent
        private GeminiEventDispatcher.BeforeScreenDelegate ccx; // BeforeScreenDeletedEvent
        private Action<RulesActionsEventArgs> ccy; // AfterRulesActionsCreatedEvent
        private Action<RulesActionsEventArgs> ccz; // AfterRulesActionsUpdatedEvent
        private Action<RulesActionsEventArgs> cda; // AfterRulesActionsDeletedEvent
        private GeminiEventDispatcher.BeforeRulesActionsDelegate cdb; // BeforeRulesActionsCreatedEvent
        private GeminiEventDispatcher.BeforeRulesActionsDelegate cdc; // BeforeRulesActionsUpdatedEvent
        private GeminiEventDispatcher.BeforeRulesActionsDelegate cdd; // BeforeRulesActionsDeletedEvent
        private Action<SLAEventArgs> cde; // AfterSLACreatedEvent
        private Action<SLAEventArgs> cdf; // AfterSLAUpdatedEvent
        private Action<SLAEventArgs> cdg; // AfterSLADeletedEvent
        private GeminiEventDispatcher.BeforeSLADelegate cdh; // BeforeSLACreatedEvent
        private GeminiEventDispatcher.BeforeSLADelegate cdi; // BeforeSLAUpdatedEvent
        private GeminiEventDispatcher.BeforeSLADelegate cdj; // BeforeSLADeletedEvent
        private Action<WorkingDayCalendarEventArgs> cdk; // AfterWorkingDayCalendarCreatedEvent
        private Action<WorkingDayCalendarEventArgs> cdl; // AfterWorkingDayCalendarUpdatedEvent
    }
}
