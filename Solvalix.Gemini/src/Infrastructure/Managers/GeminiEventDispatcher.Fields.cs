/*
 * Holds the private delegate fields that store plugin handlers for entity events, one field per
 * event. After fields are Actions over each event's argument type, and Before fields use their own
 * delegate types. The raisers shown read a field once, into a local or a parameter, and test it
 * for null. A field that is still null therefore means no handler runs, and a Before raiser hands
 * back the entity it was given. Delegates are immutable, so a subscription made during a raise
 * changes the field but not the list being walked.
 */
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
        private Action<CustomFieldEventArgs> _afterCustomFieldCreatedEvent;
        private Action<CustomFieldEventArgs> _afterCustomFieldUpdatedEvent;
        private Action<CustomFieldEventArgs> _afterCustomFieldDeletedEvent;
        private BeforeCustomFieldDelegate _beforeCustomFieldCreatedEvent;
        private BeforeCustomFieldDelegate _beforeCustomFieldUpdatedEvent;
        private BeforeCustomFieldDelegate _beforeCustomFieldDeletedEvent;
        /// <summary>
        /// From here on, most entities repeat the custom-field pattern: created, updated and
        /// deleted fields for After and for Before, typed by the entity's argument class and its
        /// Before delegate.
        /// </summary>
        private Action<ProjectEventArgs> _afterProjectCreatedEvent;
        private Action<ProjectEventArgs> _afterProjectUpdatedEvent;
        private Action<ProjectEventArgs> _afterProjectDeletedEvent;
        private BeforeProjectDelegate _beforeProjectCreatedEvent;
        private BeforeProjectDelegate _beforeProjectUpdatedEvent;
        private BeforeProjectDelegate _beforeProjectDeletedEvent;
        private Action<VersionEventArgs> _afterVersionCreatedEvent;
        private Action<VersionEventArgs> _afterVersionUpdatedEvent;
        private Action<VersionEventArgs> _afterVersionDeletedEvent;
        private BeforeVersionDelegate _beforeVersionCreatedEvent;
        private BeforeVersionDelegate _beforeVersionUpdatedEvent;
        private BeforeVersionDelegate _beforeVersionDeletedEvent;
        private Action<ComponentEventArgs> _afterComponentCreatedEvent;
        private Action<ComponentEventArgs> _afterComponentUpdatedEvent;
        private Action<ComponentEventArgs> _afterComponentDeletedEvent;
        private BeforeComponentDelegate _beforeComponentCreatedEvent;

        // GeminiEventDispatcher.CardLabelQueueEvents.cs
        private BeforeComponentDelegate _beforeComponentUpdatedEvent;
        private BeforeComponentDelegate _beforeComponentDeletedEvent;
        private Action<NavigationCardEventArgs> _afterNavigationCardCreatedEvent;
        private Action<NavigationCardEventArgs> _afterNavigationCardUpdatedEvent;
        private Action<NavigationCardEventArgs> _afterNavigationCardDeletedEvent;
        private BeforeNavigationCardDelegate _beforeNavigationCardCreatedEvent;
        private BeforeNavigationCardDelegate _beforeNavigationCardUpdatedEvent;
        private BeforeNavigationCardDelegate _beforeNavigationCardDeletedEvent;
        private Action<ProjectLabelEventArgs> _afterProjectLabelCreatedEvent;
        private Action<ProjectLabelEventArgs> _afterProjectLabelUpdatedEvent;
        private Action<ProjectLabelEventArgs> _afterProjectLabelDeletedEvent;
        private BeforeProjectLabelDelegate _beforeProjectLabelCreatedEvent;
        private BeforeProjectLabelDelegate _beforeProjectLabelUpdatedEvent;
        private BeforeProjectLabelDelegate _beforeProjectLabelDeletedEvent;
        /// <summary>
        /// The EnquiryQueue overloads of AfterCreated, AfterUpdated and AfterDeleted pass these
        /// three fields to the matching RaiseAfter overload.
        /// </summary>
        private Action<EnquiryQueueEventArgs> _afterEnquiryQueueCreatedEvent;
        private Action<EnquiryQueueEventArgs> _afterEnquiryQueueUpdatedEvent;
        private Action<EnquiryQueueEventArgs> _afterEnquiryQueueDeletedEvent;
        /// <summary>
        /// These fields are read by the EnquiryQueue overloads of BeforeCreated, BeforeUpdated and
        /// BeforeDeleted. Each returns the queue the last enabled plugin handed back, or the input
        /// if no plugin ran.
        /// </summary>
        private BeforeEnquiryQueueDelegate _beforeEnquiryQueueCreatedEvent;
        private BeforeEnquiryQueueDelegate _beforeEnquiryQueueUpdatedEvent;
        private BeforeEnquiryQueueDelegate _beforeEnquiryQueueDeletedEvent;
        /// <summary>
        /// Only the created after-event for SMTP servers is stored here, and the EnquirySmtpServer
        /// AfterCreated reads it. The updated and deleted counterparts read field-like events
        /// declared beside the mailbox events.
        /// </summary>
        private Action<EnquirySmtpServerEventArgs> _afterEnquirySmtpServerCreatedEvent;

        // GeminiEventDispatcher.TemplateDocumentViewEvents.cs
        private Action<ProjectTemplateEventArgs> _afterProjectTemplateCreatedEvent;
        private Action<ProjectTemplateEventArgs> _afterProjectTemplateUpdatedEvent;
        private Action<ProjectTemplateEventArgs> _afterProjectTemplateDeletedEvent;
        private BeforeProjectTemplateDelegate _beforeProjectTemplateCreatedEvent;
        private BeforeProjectTemplateDelegate _beforeProjectTemplateUpdatedEvent;
        private BeforeProjectTemplateDelegate _beforeProjectTemplateDeletedEvent;
        private Action<ProjectDocumentEventArgs> _afterProjectDocumentCreatedEvent;
        private Action<ProjectDocumentEventArgs> _afterProjectDocumentUpdatedEvent;
        private Action<ProjectDocumentEventArgs> _afterProjectDocumentDeletedEvent;
        private BeforeProjectDocumentDelegate _beforeProjectDocumentCreatedEvent;
        private BeforeProjectDocumentDelegate _beforeProjectDocumentUpdatedEvent;
        private BeforeProjectDocumentDelegate _beforeProjectDocumentDeletedEvent;
        private Action<SharedViewEventArgs> _afterSharedViewCreatedEvent;
        private Action<SharedViewEventArgs> _afterSharedViewUpdatedEvent;
        private Action<SharedViewEventArgs> _afterSharedViewDeletedEvent;
        private BeforeSharedViewDelegate _beforeSharedViewCreatedEvent;
        private BeforeSharedViewDelegate _beforeSharedViewUpdatedEvent;
        private BeforeSharedViewDelegate _beforeSharedViewDeletedEvent;
        /// <summary>
        /// This field is passed by value into RaiseAfterIssue, so the raiser walks the handler list
        /// as it stood at the call, even if a plugin subscribes while it runs.
        /// </summary>
        private Action<IssueEventArgs> _afterIssueCreatedEvent;
        private Action<IssueEventArgs> _afterIssueUpdatedEvent;
        private Action<IssueEventArgs> _afterIssueDeletedEvent;

        // GeminiEventDispatcher.IssueEvents.cs
        private Action<IssueEventArgs> _afterIssueStatusChangeEvent;
        private Action<IssueEventArgs> _afterIssueResolutionChangeEvent;
        /// <summary>
        /// This field and _beforeIssueCommentedEvent are copied to a local before the null check,
        /// so the check and the loop see the same delegate.
        /// </summary>
        private Action<IssueCommentEventArgs> _afterIssueCommentedEvent;
        private Action<IssueEventArgs> _afterIssueAssignedEvent;
        private Action<IssueEventArgs> _afterIssueClosedEvent;
        /// <summary>
        /// AfterIssueWatcherDispatcher raises this with only the issue and its previous value, so
        /// the watcher's user id it receives is not placed in the arguments.
        /// </summary>
        private Action<IssueEventArgs> _afterIssueWatcherEvent;
        private Action<IssueDtoEventArgs> _afterIssueDtoCreatedEvent;
        private Action<IssueDtoEventArgs> _afterIssueDtoUpdatedEvent;
        private Action<IssueDtoEventArgs> _afterIssueDtoCopyEvent;
        /// <summary>
        /// Each of the eight BeforeIssueDelegate fields from here to _beforeIssueWatcherEvent is
        /// read by one Before dispatcher that returns an Issue, through RaiseBeforeIssue.
        /// </summary>
        private BeforeIssueDelegate _beforeIssueCreatedEvent;
        private BeforeIssueDelegate _beforeIssueUpdatedEvent;
        private BeforeIssueDelegate _beforeIssueDeletedEvent;
        private BeforeIssueDelegate _beforeIssueStatusChangeEvent;
        private BeforeIssueDelegate _beforeIssueResolutionChangeEvent;
        private BeforeIssueDelegate _beforeIssueAssignedEvent;
        private BeforeIssueDelegate _beforeIssueClosedEvent;
        private BeforeIssueDelegate _beforeIssueWatcherEvent;
        private BeforeIssueCommentDelegate _beforeIssueCommentedEvent;
        /// <summary>
        /// These fields are read by the IssueDto overloads of BeforeIssueCreatedDispatcher and
        /// BeforeIssueUpdatedDispatcher and by BeforeIssueCopyDispatcher. The create and copy
        /// dispatchers pass a null previous issue.
        /// </summary>
        private BeforeIssueDtoDelegate _beforeIssueDtoCreatedEvent;
        private BeforeIssueDtoDelegate _beforeIssueDtoUpdatedEvent;
        private BeforeIssueDtoDelegate _beforeIssueCopyEvent;
        /// <summary>
        /// This is a Before delegate: CopyIssueCompleteDispatcher raises it with the new issue as
        /// current and the original as previous, and returns whatever the handlers hand back.
        /// </summary>
        private BeforeIssueDtoDelegate _copyIssueCompleteEvent;

        // GeminiEventDispatcher.ScreenRuleSlaEvents.cs
        private GeminiEventDispatcher.BeforeOrganizationDelegate _beforeOrganizationDeletedEvent;
        /// <summary>
        /// The Before delegate types for screens, rules and SLAs are nested in
        /// GeminiEventDispatcher, as their qualified names show.
        /// </summary>
        private Action<ScreenEventArgs> _afterScreenCreatedEvent;
        private Action<ScreenEventArgs> _afterScreenUpdatedEvent;
        private Action<ScreenEventArgs> _afterScreenDeletedEvent;
        private GeminiEventDispatcher.BeforeScreenDelegate _beforeScreenCreatedEvent;
        private GeminiEventDispatcher.BeforeScreenDelegate _beforeScreenUpdatedEvent;
        private GeminiEventDispatcher.BeforeScreenDelegate _beforeScreenDeletedEvent;
        private Action<RulesActionsEventArgs> _afterRulesActionsCreatedEvent;
        private Action<RulesActionsEventArgs> _afterRulesActionsUpdatedEvent;
        private Action<RulesActionsEventArgs> _afterRulesActionsDeletedEvent;
        private GeminiEventDispatcher.BeforeRulesActionsDelegate _beforeRulesActionsCreatedEvent;
        private GeminiEventDispatcher.BeforeRulesActionsDelegate _beforeRulesActionsUpdatedEvent;
        private GeminiEventDispatcher.BeforeRulesActionsDelegate _beforeRulesActionsDeletedEvent;
        private Action<SLAEventArgs> _afterSLACreatedEvent;
        private Action<SLAEventArgs> _afterSLAUpdatedEvent;
        private Action<SLAEventArgs> _afterSLADeletedEvent;
        private GeminiEventDispatcher.BeforeSLADelegate _beforeSLACreatedEvent;
        private GeminiEventDispatcher.BeforeSLADelegate _beforeSLAUpdatedEvent;
        private GeminiEventDispatcher.BeforeSLADelegate _beforeSLADeletedEvent;
        /// <summary>
        /// Only created and updated handlers for working-day calendars are stored in this file.
        /// </summary>
        private Action<WorkingDayCalendarEventArgs> _afterWorkingDayCalendarCreatedEvent;
        private Action<WorkingDayCalendarEventArgs> _afterWorkingDayCalendarUpdatedEvent;
    }
}
