using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts;

namespace Solvalix.Gemini.Extensibility.Events
{
    /// <summary>
    /// Event data for alert template changes, carrying the new and prior alert template.
    /// </summary>
    public class AlertTemplateEventArgs : GeminiEventArgs<AlertTemplate>
    {
        public AlertTemplateEventArgs(GeminiContext context, User user, AlertTemplate entity, AlertTemplate previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Event data for changes to the help-desk reply options of a project, carrying the new and prior options.
    /// </summary>
    public class BreezeReplyOptionsEventArgs : GeminiEventArgs<BreezeReplyOptions.BreezeEmailProjects>
    {
        public BreezeReplyOptionsEventArgs(GeminiContext context, User user, BreezeReplyOptions.BreezeEmailProjects entity, BreezeReplyOptions.BreezeEmailProjects previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Event data for component changes, carrying the new and prior component.
    /// </summary>
    public class ComponentEventArgs : GeminiEventArgs<Component>
    {
        public ComponentEventArgs(GeminiContext context, User user, Component entity, Component previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Event data for enquiry mailbox changes, carrying the new and prior enquiry mailbox.
    /// </summary>
    public class EnquiryMailboxEventArgs : GeminiEventArgs<EnquiryMailbox>
    {
        public EnquiryMailboxEventArgs(GeminiContext context, User user, EnquiryMailbox entity, EnquiryMailbox previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Event data for enquiry queue changes, carrying the new and prior enquiry queue.
    /// </summary>
    public class EnquiryQueueEventArgs : GeminiEventArgs<EnquiryQueue>
    {
        public EnquiryQueueEventArgs(GeminiContext context, User user, EnquiryQueue entity, EnquiryQueue previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Event data for outgoing mail server changes, carrying the new and prior outgoing mail server.
    /// </summary>
    public class EnquirySmtpServerEventArgs : GeminiEventArgs<EnquirySmtpServer>
    {
        public EnquirySmtpServerEventArgs(GeminiContext context, User user, EnquirySmtpServer entity, EnquirySmtpServer previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Event data for configuration changes, carrying the new and prior configuration.
    /// </summary>
    public class GeminiConfigurationEventArgs : GeminiEventArgs<GeminiConfiguration>
    {
        public GeminiConfigurationEventArgs(GeminiContext context, User user, GeminiConfiguration entity, GeminiConfiguration previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Event data for time entry changes, carrying the new and prior time entry.
    /// </summary>
    public class IssueTimeTrackingEventArgs : GeminiEventArgs<IssueTimeTracking>
    {
        public IssueTimeTrackingEventArgs(GeminiContext context, User user, IssueTimeTracking entity, IssueTimeTracking previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Event data for mail match expression changes, carrying the new and prior mail match expression.
    /// </summary>
    public class MatchExpressionEventArgs : GeminiEventArgs<MatchExpression>
    {
        public MatchExpressionEventArgs(GeminiContext context, User user, MatchExpression entity, MatchExpression previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Event data for organization changes, carrying the new and prior organization.
    /// </summary>
    public class OrganizationEventArgs : GeminiEventArgs<Organization>
    {
        public OrganizationEventArgs(GeminiContext context, User user, Organization entity, Organization previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Event data for report permission changes, carrying the new and prior report permission.
    /// </summary>
    public class ReportPermissionEventArgs : GeminiEventArgs<ReportPermission>
    {
        public ReportPermissionEventArgs(GeminiContext context, User user, ReportPermission entity, ReportPermission previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Event data for rule and action group changes, carrying the new and prior rule and action group.
    /// </summary>
    public class RulesActionsEventArgs : GeminiEventArgs<RulesActions>
    {
        public RulesActionsEventArgs(GeminiContext context, User user, RulesActions entity, RulesActions previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Event data for service level agreement changes, carrying the new and prior service level agreement.
    /// </summary>
    public class SLAEventArgs : GeminiEventArgs<SLAData>
    {
        public SLAEventArgs(GeminiContext context, User user, SLAData entity, SLAData previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Event data for templated content changes, carrying the new and prior templated content.
    /// </summary>
    public class TemplatedContentEventArgs : GeminiEventArgs<TemplatedContent>
    {
        public TemplatedContentEventArgs(GeminiContext context, User user, TemplatedContent entity, TemplatedContent previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Event data for working-day calendar changes, carrying the new and prior working-day calendar.
    /// </summary>
    public class WorkingDayCalendarEventArgs : GeminiEventArgs<WorkingDayCalendar>
    {
        public WorkingDayCalendarEventArgs(GeminiContext context, User user, WorkingDayCalendar entity, WorkingDayCalendar previous) : base(context, user, entity, previous)
        {

        }
    }

    /// <summary>
    /// Event data for a click on an app's link.
    /// </summary>
    public class LinkClickEventArgs : GeminiEventArgs
    {
    }

    /// <summary>
    /// Event data for a click on an app's button item.
    /// </summary>
    public class ButtonItemClickEventArgs : GeminiEventArgs
    {
    }
}
