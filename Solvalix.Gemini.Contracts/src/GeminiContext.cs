/*
 * Implements IGeminiContext as a plain holder in which every member is an auto-property with no
 * logic or validation. A new instance therefore has every service and Config set to null until the
 * composing code assigns them, and a consumer that reads an unassigned member gets null.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts.Breeze;
using Solvalix.Gemini.Contracts.Business;

namespace Solvalix.Gemini.Contracts
{
    /// <summary>
    /// Every member of IGeminiContext needs a matching public get/set property here, or the class
    /// stops compiling.
    /// </summary>
    public class GeminiContext : IGeminiContext
    {
        public IIssues Issues { get; set; }
        public IIssueComments IssueComments { get; set; }
        public IIssueVotes IssueVotes { get; set; }
        public IIssueLinks IssueLinks { get; set; }
        public ISourceControlFiles SourceControlFiles { get; set; }
        public IIssueWatchers IssueWatchers { get; set; }
        public IProjects Projects { get; set; }
        public IUsers Users { get; set; }
        public IVersions Versions { get; set; }
        public IComponents Components { get; set; }
        public IMeta Meta { get; set; }
        /// <summary>
        /// Expletives appears earlier here than in the interface, and member order has no effect on
        /// the implementation.
        /// </summary>
        public IExpletives Expletives { get; set; }
        public IProjectGroups ProjectGroups { get; set; }
        public IOrganizations Organizations { get; set; }
        /// <summary>
        /// The name matches the interface's ActiveDirectory property, although its type is
        /// IActiveDirectoryGroups.
        /// </summary>
        public IActiveDirectoryGroups ActiveDirectory { get; set; }
        public ISystemMessages SystemMessages { get; set; }
        public IIssueWidgetStore IssueWidgetStore { get; set; }
        public IUserWidgetStore UserWidgetStore { get; set; }
        public IGlobalConfigurationWidgetStore GlobalConfigurationWidgetStore { get; set; }
        public ICustomFields CustomFields { get; set; }
        public IProjectAudits ProjectAudits { get; set; }
        public IIssueAudits IssueAudits { get; set; }
        public ICodeCommits CodeCommits { get; set; }
        public IProjectTemplates ProjectTemplates { get; set; }
        public INavigationCards NavigationCards { get; set; }
        public IChats Chats { get; set; }
        public IProjectLabels ProjectLabels { get; set; }
        public ISharedViews SharedViews { get; set; }
        public IPlannerViews PlannerViews { get; set; }
        public IUserIssuesViews UserIssuesViews { get; set; }
        public ITests Tests { get; set; }
        public IProjectDocuments ProjectDocuments { get; set; }
        public IProjectDefaultValues ProjectDefaultValues { get; set; }
        public IPermissions Permissions { get; set; }
        public IReportPermissions ReportPermissions { get; set; }
        public ISLAs SLAs { get; set; }
        public IRulesActions RulesActions { get; set; }
        public ICalendars Calendars { get; set; }
        public ILanguages Languages { get; set; }
        public ITranslationContents TranslationContents { get; set; }
        public IScreens Screens { get; set; }
        /// <summary>
        /// Nothing here loads or refreshes Config; it holds whatever the composing code assigned.
        /// </summary>
        public GeminiConfiguration Config { get; set; }
        public IEnquiryMailboxes EnquiryMailboxes { get; set; }
        public IMailboxMessages MailboxMessages { get; set; }
        public IEnquirySmtpServers EnquirySmtpServers { get; set; }
        public IEnquiryQueues EnquiryQueues { get; set; }
        public IMatchExpressions MatchExpressions { get; set; }
        public ITemplatedContent TemplatedContent { get; set; }
        /// <summary>
        /// Enquiries and the other Breeze services are assigned the same way as the rest, so a
        /// context built without them leaves them null.
        /// </summary>
        public IEnquiries Enquiries { get; set; }
        public IBreezeCloseTicketOptionsBusiness BreezeCloseTicketOptionsBusiness { get; set; }
    }
}
