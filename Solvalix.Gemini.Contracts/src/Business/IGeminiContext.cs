/*
 * Declares one object through which callers reach the business-layer services and the loaded
 * configuration. It covers issues, projects, users, custom fields, widget stores, permissions and
 * the Breeze enquiry services. Every member is read-write, so the code that builds a context
 * decides which services are present. GeminiContext implements it with plain auto-properties.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts.Breeze;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface IGeminiContext
    {
        IIssues Issues { get; set; }
        IIssueComments IssueComments { get; set; }
        IIssueVotes IssueVotes { get; set; }
        IIssueLinks IssueLinks { get; set; }
        ISourceControlFiles SourceControlFiles { get; set; }
        IIssueWatchers IssueWatchers { get; set; }
        IProjects Projects { get; set; }
        IUsers Users { get; set; }
        IVersions Versions { get; set; }
        IComponents Components { get; set; }
        IMeta Meta { get; set; }
        IProjectGroups ProjectGroups { get; set; }
        IOrganizations Organizations { get; set; }
        /// <summary>
        /// The property is named ActiveDirectory even though its type is IActiveDirectoryGroups,
        /// and GeminiContext keeps that name.
        /// </summary>
        IActiveDirectoryGroups ActiveDirectory { get; set; }
        ISystemMessages SystemMessages { get; set; }
        IIssueWidgetStore IssueWidgetStore { get; set; }
        IUserWidgetStore UserWidgetStore { get; set; }
        IGlobalConfigurationWidgetStore GlobalConfigurationWidgetStore { get; set; }
        /// <summary>
        /// ICustomFields covers custom field data, attachment custom fields and lookup table rows,
        /// so lookup maintenance also goes through this member.
        /// </summary>
        ICustomFields CustomFields { get; set; }
        IProjectLabels ProjectLabels { get; set; }
        INavigationCards NavigationCards { get; set; }
        IChats Chats { get; set; }
        ISharedViews SharedViews { get; set; }
        IPlannerViews PlannerViews { get; set; }
        IUserIssuesViews UserIssuesViews { get; set; }
        ITests Tests { get; set; }
        IProjectDocuments ProjectDocuments { get; set; }
        IIssueAudits IssueAudits { get; set; }
        ICodeCommits CodeCommits { get; set; }
        IProjectAudits ProjectAudits { get; set; }
        IProjectTemplates ProjectTemplates { get; set; }
        IProjectDefaultValues ProjectDefaultValues { get; set; }
        IExpletives Expletives { get; set; }
        IPermissions Permissions { get; set; }
        IReportPermissions ReportPermissions { get; set; }
        ISLAs SLAs { get; set; }
        IRulesActions RulesActions { get; set; }
        ICalendars Calendars { get; set; }
        ILanguages Languages { get; set; }
        ITranslationContents TranslationContents { get; set; }
        IScreens Screens { get; set; }
        /// <summary>
        /// Config is the only member typed as a configuration object rather than a service
        /// interface.
        /// </summary>
        GeminiConfiguration Config { get; set; }
        /// <summary>
        /// EnquiryMailboxes, MailboxMessages and Enquiries are typed by contracts from the
        /// Solvalix.Gemini.Contracts.Breeze namespace imported above.
        /// </summary>
        IEnquiryMailboxes EnquiryMailboxes { get; set; }
        IMailboxMessages MailboxMessages { get; set; }
        IEnquirySmtpServers EnquirySmtpServers { get; set; }
        IEnquiryQueues EnquiryQueues { get; set; }
        IMatchExpressions MatchExpressions { get; set; }
        ITemplatedContent TemplatedContent { get; set; }
        IEnquiries Enquiries { get; set; }
        IBreezeCloseTicketOptionsBusiness BreezeCloseTicketOptionsBusiness { get; set; }
    }
}
