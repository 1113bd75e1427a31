/*
 * Gives every key a compile-checked name: each public static field holds a string literal
 * identical to its own name, so ResourceKeys.Save yields "Save", and a mistyped member fails to
 * build where a mistyped literal would not. The class holds no methods and no instance data. The
 * compiler keeps field names unique and every value matches its name, so no two keys share a
 * value; renaming a field means changing its literal too to keep that match. Fields are static but
 * neither const nor readonly, so each read fetches the current value at run time rather than a
 * copy baked into the caller.
 */
using System;

namespace Solvalix.Gemini
{
    /// <summary>
    /// No constructor is declared, so the compiler supplies a public parameterless one, yet an
    /// instance carries no data; keys are read through the type name, as in ResourceKeys.Thanks.
    /// </summary>
    public class ResourceKeys
    {
        /// <summary>
        /// The keyword string here and String on most other lines both name System.String, and the
        /// using System directive is what lets the capitalized spelling compile; the mix has no
        /// effect on any field.
        /// </summary>
        public static string Thanks = "Thanks";

        /// <summary>
        /// These are short exact values; under ordinal comparison "No" matches only "No", so it
        /// never equals the longer "None" or "Nothing" declared further down.
        /// </summary>
        public static String Yes = "Yes";
        public static String No = "No";
        public static String Cancel = "Cancel";
        public static string Create = "Create";
        public static string Theme = "Theme";

        /// <summary>
        /// Item and Items differ only by a trailing s; an exact, case-sensitive lookup keeps them
        /// apart, and the same singular-plural pattern recurs with Milestone, Project, Version,
        /// Component and others.
        /// </summary>
        public static String Item = "Item";

        public static String Items = "Items";
        public static String Help = "Help";
        public static String Settings = "Settings";
        public static String Alerts = "Alerts";
        /// <summary>
        /// Login and Logout share the start "Log", as does Logged further down; only whole-string
        /// matching separates them.
        /// </summary>
        public static String Login = "Login";
        public static String Logout = "Logout";
        public static String User = "User";
        public static String Username = "Username";
        public static String Password = "Password";
        /// <summary>
        /// The three multifactor keys spell the idea two ways: in full in
        /// MultifactorAuthentication, and as MFA in RegisterMFA and MFAValidationCode. Callers must
        /// use each exact value, since this class maps neither spelling to the other.
        /// </summary>
        public static String MultifactorAuthentication = "MultifactorAuthentication";
        public static String RegisterMFA = "RegisterMFA";
        public static String MFAValidationCode = "MFAValidationCode";
        /// <summary>
        /// Reset is also the prefix of ResetConfirm further down, which is a separate key with its
        /// own value.
        /// </summary>
        public static String ApiKey = "ApiKey";
        public static String Reset = "Reset";
        public static String Register = "Register";
        /// <summary>
        /// A run of single-word keys through Customize; each value is one capitalized word with no
        /// separators, matching its field name exactly.
        /// </summary>
        public static String Profile = "Profile";
        public static String Picture = "Picture";
        public static String Preferences = "Preferences";
        public static String Timezone = "Timezone";
        public static String Culture = "Culture";
        public static String Language = "Language";
        public static String Configure = "Configure";
        public static String Customize = "Customize";
        /// <summary>
        /// ConfirmPassword ends with the whole of Password, and so do CurrentPassword, NewPassword
        /// and ConfirmNewPassword further down, so a suffix match on "Password" would catch five
        /// keys, not one.
        /// </summary>
        public static String ConfirmPassword = "ConfirmPassword";
        public static String Email = "Email";

        /// <summary>
        /// EmailMe is a prefix of EmailMeMyChanges, and Email is a prefix of both. An exact lookup
        /// of "EmailMe" returns one key, while StartsWith("Email") would match four values: Email,
        /// EmailMe, EmailMeMyChanges and EmailReply.
        /// </summary>
        public static String EmailMe = "EmailMe";
        public static String EmailMeMyChanges = "EmailMeMyChanges";

        /// <summary>
        /// Initializers run in declaration order, but none reads another field, so reordering these
        /// lines changes no value.
        /// </summary>
        public static String Surname = "Surname";
        public static String Firstname = "Firstname";

        public static String TryOpenId = "TryOpenId";
        public static String AccountLockedError = "AccountLockedError";
        /// <summary>
        /// The six PasswordRule keys run from PasswordRuleNew to PasswordRuleCharacters, so
        /// StartsWith("PasswordRule") selects exactly these six values.
        /// </summary>
        public static String PasswordRuleNew = "PasswordRuleNew";
        public static String PasswordRuleLength = "PasswordRuleLength";
        public static String PasswordRuleUpper = "PasswordRuleUpper";
        public static String PasswordRuleLower = "PasswordRuleLower";
        public static String PasswordRuleNumber = "PasswordRuleNumber";
        public static String PasswordRuleCharacters = "PasswordRuleCharacters";
        public static String SelfRegistrationRestricted = "SelfRegistrationRestricted";
        
        /// <summary>
        /// "Open" is also the start of OpenedRecently, OpenedToday and OpenSummary; only
        /// whole-value comparison keeps this key separate from them.
        /// </summary>
        public static String Open = "Open";
        public static String Page = "Page";
        public static String Of = "Of";

        /// <summary>
        /// Change and Changed differ by a final d; present and past forms are always kept as two
        /// keys rather than derived one from the other.
        /// </summary>
        public static String Change = "Change";
        public static String Changed = "Changed";
        public static String From = "From";

        public static String Removed = "Removed";

        public static String Locked = "Locked";

        /// <summary>
        /// Now is also the prefix of NowViewing at the end of the class, and To is a separate
        /// two-letter value.
        /// </summary>
        public static String Archived = "Archived";
        public static String Released = "Released";
        public static String Now = "Now";
        public static String To = "To";

        /// <summary>
        /// Clear is also the prefix of ClearAll, declared much later, which is a separate key with
        /// its own value.
        /// </summary>
        public static String Collapse = "Collapse";
        public static String Expand = "Expand";
        public static String Clear = "Clear";

        /// <summary>
        /// Closed starts ClosedDate, ClosedRecently, ClosedToday and ClosedSummary, so only an
        /// exact match picks the plain Closed key.
        /// </summary>
        public static String Close = "Close";
        public static String Closed = "Closed";
        public static string Total = "Total";

        public static String Summary = "Summary";
        public static String SeeAlso = "SeeAlso";
        public static String Description = "Description";
        public static String Other = "Other";
        public static String View = "View";
        public static String Title = "Title";

        public static String Any = "Any";

        public static String Age = "Age";

        /// <summary>
        /// ItemId and ItemKey both begin with Item, which is itself a key, so "Item", "ItemId" and
        /// "ItemKey" must be compared whole.
        /// </summary>
        public static string Keywords = "Keywords";
        public static string ItemId = "ItemId";
        public static string ItemKey = "ItemKey";
        /// <summary>
        /// RevisedTime and CreatedTime are prefixes of RevisedTimestamp and CreatedTimestamp just
        /// below. The two pairs are four distinct keys, and picking the wrong one yields a
        /// different value rather than an error.
        /// </summary>
        public static string RevisedTime = "RevisedTime";
        public static string CreatedTime = "CreatedTime";
      
        public static string RevisedTimestamp = "RevisedTimestamp";
        public static string CreatedTimestamp = "CreatedTimestamp";

        public static string ReportedBy = "ReportedBy";
        public static string FollowedBy = "FollowedBy";

        /// <summary>
        /// GroupDependencies and Grouped each have an Open-suffixed counterpart below. Appending
        /// "Open" to the base value gives the counterpart's value exactly; for example, "Grouped" +
        /// "Open" equals GroupedOpen.
        /// </summary>
        public static String GroupDependencies = "GroupDependencies";
        public static String Grouped = "Grouped";

        public static String GroupDependenciesOpen = "GroupDependenciesOpen";
        public static String GroupedOpen = "GroupedOpen";
        public static String NoZone = "NoZone";

        public static String ShowSequence = "ShowSequence";
        public static String SequencedOpen = "SequencedOpen";

        public static String ShowSLA = "ShowSLA";

        /// <summary>
        /// Fifteen keys starting with "Filter" run from here through FilterSubmittedByMeIssues.
        /// Three more of the same form sit near the end of the class, and Filter and Filtering are
        /// keys too, so a prefix search on "Filter" finds twenty values.
        /// </summary>
        public static String FilterNoType = "FilterNoType";
        public static String FilterIncludeClosed = "FilterIncludeClosed";
        public static String FilterOpenIssues = "FilterOpenIssues";
        public static String FilterClosedIssues = "FilterClosedIssues";
        public static String FilterLateIssues = "FilterLateIssues";
        public static String FilterRecentlyCreatedIssues = "FilterRecentlyCreatedIssues";
        public static String FilterRecentlyUpdatedIssues = "FilterRecentlyUpdatedIssues";
        public static String FilterRecentlyClosedIssues = "FilterRecentlyClosedIssues";
        /// <summary>
        /// The Due keys cover yesterday, today, tomorrow and windows of 7, 14 and 30 days, six keys
        /// in all. The numbers live only inside the names and values; nothing here computes a date
        /// range from them.
        /// </summary>
        public static String FilterDueYesterdayIssues = "FilterDueYesterdayIssues";
        public static String FilterDueTodayIssues = "FilterDueTodayIssues";
        public static String FilterDueTomorrowIssues = "FilterDueTomorrowIssues";
        public static String FilterDueNext7DaysIssues = "FilterDueNext7DaysIssues";
        public static String FilterDueNext14DaysIssues = "FilterDueNext14DaysIssues";
        public static String FilterDueNext30DaysIssues = "FilterDueNext30DaysIssues";
        public static String FilterSubmittedByMeIssues = "FilterSubmittedByMeIssues";
        
        /// <summary>
        /// None is distinct from No, Nothing and FixedInVersionNone; only the exact value "None"
        /// identifies this key.
        /// </summary>
        public static String None = "None";

        public static String Milestones = "Milestones";
        public static String Milestone = "Milestone";

        public static String Assigned = "Assigned";
        public static String Following = "Following";
        
        public static String New = "New";
        
        /// <summary>
        /// ProjectCode starts with Project, and Project, Projects and AllProjects follow; these
        /// four are separate values, with the plural adding only a trailing s.
        /// </summary>
        public static String ProjectCode = "ProjectCode";

        public static String Project = "Project";
        public static String Projects = "Projects";
        public static String AllProjects = "AllProjects";

        /// <summary>
        /// Unassigned is the suffix of ResourceUnassigned, so a suffix match on "Unassigned" would
        /// return both keys.
        /// </summary>
        public static String VersionUnscheduled = "VersionUnscheduled";
        public static String VersionUnaffected = "VersionUnaffected";
        public static String ResourceUnassigned = "ResourceUnassigned";
        public static String Unassigned = "Unassigned";

        public static String More = "More";
        public static String Find = "Find";
        public static String Search = "Search";
        public static String Date = "Date";

        /// <summary>
        /// Day and Days differ by one trailing s, like the other singular-plural pairs, and each is
        /// looked up by its exact value.
        /// </summary>
        public static String TimeType = "TimeType";
        public static String Hours = "Hours";
        public static String Minutes = "Minutes";
        public static String Days = "Days";
        public static String Day = "Day";
        public static String Comment = "Comment";

        public static String Field = "Field";

        public static String Before = "Before";
        public static String After = "After";

        /// <summary>
        /// Name is a key in its own right and also the ending of keys such as FileName, RunName and
        /// most of the report keys further down, so an EndsWith("Name") test would not isolate it.
        /// </summary>
        public static String Name = "Name";
        public static String UserAlreadyExists = "UserAlreadyExists";

        /// <summary>
        /// The testing keys run from Details to ItemsRaised, and each form of an idea gets its own
        /// entry. For example, Run, Runs, RunId, RunName, RunDetail and RunHistory are separate
        /// values, not one key with suffixes added at run time.
        /// </summary>
        public static string Details = "Details";
        public static string Plans = "Plans";
        public static string Plan = "Plan";
        public static string PlanId = "PlanId";
        public static string Cases = "Cases";
        public static string LinkedCases = "LinkedCases";
        public static string LinkedItems = "LinkedItems";
        public static string Links = "Links";
        public static string LinkType = "LinkType";
        public static string Link = "Link";
        public static string Case = "Case";
        public static string CaseDetail = "CaseDetail";
        public static string CaseId = "CaseId";
        public static string TestSteps = "TestSteps";
        public static string TestPlans = "TestPlans";
        public static string CaseNoPlans = "CaseNoPlans";
        public static string Runs = "Runs";
        public static string RunHistory = "RunHistory";
        public static string Run = "Run";
        public static string RunDetail = "RunDetail";
        public static string RunId = "RunId";
        public static string NoRuns = "NoRuns";
        public static string NoRelatedItems = "NoRelatedItems";
        public static string Steps = "Steps";
        public static string Step = "Step";
        public static string StepId = "StepId";
        public static string AffectedArea = "AffectedArea";
        public static string Preconditions = "Preconditions";
        public static string ExpectedResults = "ExpectedResults";
        public static string ActualResults = "ActualResults";
        public static string AssignedResource = "AssignedResource";
        public static string RunStatistics = "RunStatistics";
        /// <summary>
        /// Fail is the prefix of Failed, FailedCreateItem, FailRun and FailRunMessage, so each of
        /// these must be matched by its full value.
        /// </summary>
        public static string Pending = "Pending";
        public static string Failed = "Failed";
        public static string Fail = "Fail";
        public static string Passed = "Passed";
        public static string Pass = "Pass";
        public static string FailedCreateItem = "FailedCreateItem";
        public static string FailRun = "FailRun";
        public static string CaseRunner = "CaseRunner";
        public static string TestStepRunner = "TestStepRunner";
        public static string Inactive = "Inactive";
        public static string PlanItems = "PlanItems";
        /// <summary>
        /// The value of Remove (declared later) plus Step gives "RemoveStep" exactly, but the class
        /// never builds such values; it only stores them as literals.
        /// </summary>
        public static string RemoveStep = "RemoveStep";
        public static string RemoveCase = "RemoveCase";
        public static string RemoveLink = "RemoveLink";
        public static string FromCase = "FromCase";
        public static string FromPLan = "FromPLan";
        public static string NoCasesOrSteps = "NoCasesOrSteps";
        public static string FailRunMessage = "FailRunMessage";
        public static string RunName = "RunName";
        public static string ItemsTested = "ItemsTested";
        public static string NewRun = "NewRun";
        public static string ItemCases = "ItemCases";
        public static string ItemsRaised = "ItemsRaised";
        
        public static String ResetConfirm = "ResetConfirm";

        public static String NoData = "NoData";

        /// <summary>
        /// GroupBy is the prefix of the report key GroupByName, a separate value, and AutoLimit
        /// differs from Limit only by the Auto prefix.
        /// </summary>
        public static String Select = "Select";
        public static String SaveAs = "SaveAs";
        public static String Zoom = "Zoom";
        public static String GroupBy = "GroupBy";
        public static String Rows = "Rows";
        public static String Columns = "Columns";
        public static String Limit = "Limit";
        public static String AutoLimit = "AutoLimit";
        public static String OrderBy = "OrderBy";
        public static String ThenBy = "ThenBy";
        public static String Color = "Color";
        public static String Filter = "Filter";
        public static String Options = "Options";
        public static String DateRanges = "DateRanges";
        public static String Totting = "Totting";

        /// <summary>
        /// Formal is the tail of Informal, so only whole-value matching separates the two keys.
        /// </summary>
        public static String Nothing = "Nothing";
        public static String NotOrdered = "NotOrdered";
        public static String Informal = "Informal";
        public static String Formal = "Formal";
        public static String ItemCount = "ItemCount";
        public static String AsIs = "AsIs";

        public static String Daily = "Daily";
        public static String Weekly = "Weekly";
        public static String Monthly = "Monthly";

        /// <summary>
        /// Due begins DueDate and Start begins StartDate, both declared below as separate keys,
        /// while Effort ends EstimatedEffort and MetricEstimatedEffort.
        /// </summary>
        public static String Effort = "Effort";
        public static String Duration = "Duration";
        public static String Start = "Start";
        public static String Due = "Due";

        public static String DropZoneText = "DropZoneText";

        public static String Folders = "Folders";

        /// <summary>
        /// File prefixes FileId, FileName, FileSize and FilePath, the last declared further down;
        /// each is matched by its full value.
        /// </summary>
        public static String File = "File";
        public static String FileId = "FileId";
        public static String FileName = "FileName";
        public static String FileSize = "FileSize";
        public static String Upload = "Upload";
        public static String Maximum = "Maximum";

        public static String Created = "Created";
        public static String Revised = "Revised";
        public static String Source = "Source";

        public static String Type = "Type";
        public static String Priority = "Priority";
        public static String Severity = "Severity";
        public static String Status = "Status";
        public static String Resolution = "Resolution";

        public static String Resources = "Resources";
        public static String Resource = "Resource";

        public static String Component = "Component";
        public static String Components = "Components";

        /// <summary>
        /// FixedInVersion is a prefix of both FixedInVersions and FixedInVersionNone, so these
        /// three values must be compared whole.
        /// </summary>
        public static String FixedInVersionNone = "FixedInVersionNone";
        public static String FixedInVersion = "FixedInVersion";
        public static String FixedInVersions = "FixedInVersions";

        public static String Versions = "Versions";
        public static String Version = "Version";

        public static String AffectedVersions = "AffectedVersions";

        /// <summary>
        /// The combined forms such as EstimatedEffort, TimeRemaining and TimeLogged are separate
        /// fields declared nearby, rather than values built by joining these single words.
        /// </summary>
        public static String Estimated = "Estimated";
        public static String Remaining = "Remaining";
        public static String Logged = "Logged";

        /// <summary>
        /// Each of these ends in "Date", like later keys such as EndDate and EntryDate, and Date
        /// itself is also a key, so a suffix test on "Date" would not single out any one of them.
        /// </summary>
        public static String StartDate = "StartDate";
        public static String DueDate = "DueDate";
        public static String ReleaseDate = "ReleaseDate";
        public static String ClosedDate = "ClosedDate";
        
        public static String ResolvedDate = "ResolvedDate";
        
        public static String Visibility = "Visibility";

        public static String CommentVisibility = "CommentVisibility";

        public static String Repeat = "Repeat";

        public static String Votes = "Votes";
        public static String Followers = "Followers";
        /// <summary>
        /// FollowUnfollow equals the value of Follow followed by the value of Unfollow, both
        /// declared later, yet it is still stored as a third, independent literal.
        /// </summary>
        public static String FollowUnfollow = "FollowUnfollow";

        public static String Time = "Time";

        public static String SourceControl = "SourceControl";

        public static String History = "History";

        /// <summary>
        /// TimeRemaining, TimeExceeded and TimeLogged start with Time, itself a key, and
        /// MetricTimeRemaining later ends with TimeRemaining; each remains a separate value.
        /// </summary>
        public static String ExcessTime = "ExcessTime";

        public static String TimeRemaining = "TimeRemaining";

        public static String TimeExceeded = "TimeExceeded";

        public static String TimeLogged = "TimeLogged";

        public static String EstimatedEffort = "EstimatedEffort";

        public static String ItemsRemaining = "ItemsRemaining";

        public static String Planner = "Planner";
        
        public static String Activity = "Activity";

        public static String Changelog = "Changelog";
        
        public static String Documents = "Documents";
        public static String Document = "Document";

        public static String Reports = "Reports";
        
        public static String Roadmap = "Roadmap";

        public static String Testing = "Testing";
        public static String Tests = "Tests";
        
        /// <summary>
        /// Burnup and Burndown are base keys; joined with Items, Hours or Points they give the
        /// values of the six chart keys near the end, so "Burndown" + "Hours" equals BurndownHours.
        /// </summary>
        public static String Burnup = "Burnup";
        
        public static String Burndown = "Burndown";

        public static String AdditionalInformation = "AdditionalInformation";
        public static String Comments = "Comments";

        /// <summary>
        /// AttachmentSizeExceeded and AttachmentsSizeExceeded differ only by the s after
        /// Attachment; the two values are not equal, so a caller must choose the exact field.
        /// </summary>
        public static String Attachments = "Attachments";
        public static String AttachmentSizeExceeded = "AttachmentSizeExceeded";
        public static String AttachmentsSizeExceeded = "AttachmentsSizeExceeded";

        public static String Dependencies = "Dependencies";

        public static string Timeline = "Timeline";
        
        public static string Calendar = "Calendar";

        public static String Untitled = "Untitled";
        public static String MissingData = "MissingData";

        /// <summary>
        /// All of these except AvgCloseTime end in "Name", and the Activity, Summary and TimeReport
        /// groups vary only in their middle word, as in ActivityByTypeName versus
        /// SummaryByTypeName.
        /// </summary>
        public static String AvgCloseTime = "AvgCloseTime";
        public static String GroupByName = "GroupByName";
        public static String TimeReportProjectName = "TimeReportProjectName";
        public static String TimeReportUserName = "TimeReportUserName";
        public static String ActivityByComponentName = "ActivityByComponentName";
        public static String ActivityByTypeName = "ActivityByTypeName";
        public static String ActivityByPriorityName = "ActivityByPriorityName";
        public static String ActivityByResourceName = "ActivityByResourceName";
        public static String ActivityBySeverityName = "ActivityBySeverityName";
        public static String ActivityByVersionName = "ActivityByVersionName";
        public static String SummaryByComponentName = "SummaryByComponentName";
        public static String SummaryByTypeName = "SummaryByTypeName";
        public static String SummaryByVersionName = "SummaryByVersionName";
        public static String ResourceAllocationName = "ResourceAllocationName";
        public static String ProjectSummaryName = "ProjectSummaryName";
        
        /// <summary>
        /// NextRelease ends with Release, and ReleaseDate starts with it; all three are separate
        /// values.
        /// </summary>
        public static String Release = "Release";
        public static String NextRelease = "NextRelease";

        public static String TypeInformation = "TypeInformation";

        public static String StatusInformation = "StatusInformation";

        public static String Loading = "Loading";

        /// <summary>
        /// One word is kept in three forms here, base, plural and past, and each is its own value.
        /// </summary>
        public static string Update = "Update";
        public static string Updates = "Updates";
        public static string Updated = "Updated";

        public static String Apply = "Apply";
        public static String Save = "Save";
        public static String Saved = "Saved";

        /// <summary>
        /// Save, Delete and Add each sit next to their past forms, and SaveAs, SaveAsPDF and
        /// SaveChanges extend Save elsewhere in the class as separate literals.
        /// </summary>
        public static String Edit = "Edit";
        public static String Move = "Move";
        public static String Copy = "Copy";
        public static String Delete = "Delete";
        public static String Deleted = "Deleted";
        public static string Add = "Add";
        public static string Added = "Added";

        public static String Vote = "Vote";

        public static String Print = "Print";
        public static String SaveAsPDF = "SaveAsPDF";

        public static String Follow = "Follow";
        public static String Unfollow = "Unfollow";

        public static String Share = "Share";
        public static String Subscribe = "Subscribe";
        public static String NobodyToShareWith = "NobodyToShareWith";

        /// <summary>
        /// PinUnPin is not Pin joined to another key, since this class has no UnPin key; it is a
        /// standalone value.
        /// </summary>
        public static String Pin = "Pin";
        public static String PinUnPin = "PinUnPin";

        public static String SetAsHome = "SetAsHome";

        public static String Rename = "Rename";

        public static String Remove = "Remove";

        public static String Progress = "Progress";

        /// <summary>
        /// Today also ends OpenedToday and ClosedToday, which are separate keys declared further
        /// down.
        /// </summary>
        public static String Overdue = "Overdue";
        public static String Today = "Today";
        public static String Tomorrow = "Tomorrow";

        public static String OpenedRecently = "OpenedRecently"; //opened recently
        public static String ClosedRecently = "ClosedRecently"; //closed recently

        public static String Points = "Points";
        public static String Elapsed = "Elapsed";

        /// <summary>
        /// Found is the suffix of ItemsFound, and Complete is the suffix of PercentComplete; each
        /// of the four is its own value.
        /// </summary>
        public static String Found = "Found";
        public static String ItemsFound = "ItemsFound";
        public static String PercentComplete = "PercentComplete";
        public static String Complete = "Complete";
        /// <summary>
        /// Prev keeps the abbreviated spelling of its field name, and Next is also the prefix of
        /// NextRelease.
        /// </summary>
        public static String Prev = "Prev";
        public static String Next = "Next";

        public static String Successful = "Successful";

        public static String GlobalGroups = "GlobalGroups";
        public static String ProjectGroups = "ProjectGroups";

        public static string Parent = "Parent";
        public static string Child = "Child";

        public static String Repository = "Repository";
        public static String FilePath = "FilePath";
        public static String EntryDate = "EntryDate";

        public static String DragDropAdminTip = "DragDropAdminTip";
        public static String TopThree = "TopThree";

        public static String SubscribeTip = "SubscribeTip";

        public static string Defaults = "Defaults";

        public static string All = "All";
        public static string Voted = "Voted";
        public static string Id = "Id";
        public static string CustomLookupData = "CustomLookupData";
        public static string ImportWizard = "ImportWizard";
        public static string InvalidCredentials = "InvalidCredentials";
        public static string SchedulesReports = "SchedulesReports";
        public static string ReportsAttached = "ReportsAttached";
        
        public static string Empty = "Empty";
        public static string Populated = "Populated";

        public static string Display = "Display";
        public static string Dependency = "Dependency";

        public static string Show = "Show";
        public static string Hide = "Hide";

        public static string EstimatedReleaseDate = "EstimatedReleaseDate";

        public static string Excess = "Excess";

        /// <summary>
        /// TeamWorkspace ends with Workspace, and TeamChat later ends with Chat, so suffix matching
        /// would not isolate the base keys.
        /// </summary>
        public static string Dashboard = "Dashboard";
        public static string Chat = "Chat";
        public static string Workspace = "Workspace";
        public static string TeamWorkspace = "TeamWorkspace";

        public static string CreateWorkspace = "CreateWorkspace";
        public static string LockSync = "LockSync";

        public static string EnableTeamChat = "EnableTeamChat";
        public static string EnableOthersToSequence = "EnableOthersToSequence";
        public static string HighlightChanges = "HighlightChanges";
        public static string ShowBadgeCounts = "ShowBadgeCounts";
        public static string SelectCharts = "SelectCharts";
        public static string Notifications = "Notifications";

        /// <summary>
        /// This late block keeps the same rule as the rest: the field name and value are identical,
        /// as in Velocity = "Velocity".
        /// </summary>
        public static string Unknown = "Unknown";
        public static string FilterAssignedToMeIssues = "FilterAssignedToMeIssues";

        public static string TimeLogger = "TimeLogger";
        public static string FilterTimeLoggedByMeIssues = "FilterTimeLoggedByMeIssues";

        public static string FilterFollowedByMeIssues = "FilterFollowedByMeIssues";
        public static string TeamChat = "TeamChat";
        public static string Workspaces = "Workspaces";
        public static string Metrics = "Metrics";
        public static string CreateWorkspaceCaption = "CreateWorkspaceCaption";
        public static string CurrentPassword = "CurrentPassword";
        public static string NewPassword = "NewPassword";
        public static string ConfirmNewPassword = "ConfirmNewPassword";
        public static string Send = "Send";
        public static string NewProject = "NewProject";
        public static string NewProjectCaption = "NewProjectCaption";
        public static string NewCoWorkers = "NewCoWorkers";
        public static string CreateCoWorkersCaption = "CreateCoWorkersCaption";
        public static string WorkSpaceAlerts = "WorkSpaceAlerts";
        public static string People = "People";
        public static string NewLogo = "NewLogo";
        public static string NewLogoCaption = "NewLogoCaption";
        /// <summary>
        /// TotalPoints is Total joined with Points, OpenedToday and ClosedToday end in Today, and
        /// EstCompletionDate extends CompletionDate with an Est prefix; all are stored as distinct
        /// values.
        /// </summary>
        public static string TotalPoints = "TotalPoints";
        public static string OpenedToday = "OpenedToday";
        public static string ClosedToday = "ClosedToday";
        public static string OpenSummary = "OpenSummary";
        public static string ClosedSummary = "ClosedSummary";
        public static string TotalSummary = "TotalSummary";
        public static string ProgressPercentage = "ProgressPercentage";
        public static string EndDate = "EndDate";
        public static string MetricEstimatedEffort = "MetricEstimatedEffort";
        public static string MetricTimeRemaining = "MetricTimeRemaining";
        public static string CompletionDate = "CompletionDate";
        public static string EstCompletionDate = "EstCompletionDate";
        /// <summary>
        /// Velocity is the base of VelocityItems, VelocityHours and VelocityPoints further below.
        /// </summary>
        public static string Velocity = "Velocity";
        /// <summary>
        /// Eight chart keys, each an existing key such as Type or Status followed by "Chart"; for
        /// example, "Severity" + "Chart" gives SeverityChart exactly.
        /// </summary>
        public static string TypeChart = "TypeChart";
        public static string SeverityChart = "SeverityChart";
        public static string PriorityChart = "PriorityChart";
        public static string StatusChart = "StatusChart";
        public static string ResolutionChart = "ResolutionChart";
        public static string ResourceChart = "ResourceChart";
        public static string VersionChart = "VersionChart";
        public static string ComponentChart = "ComponentChart";
        /// <summary>
        /// Nine chart-series keys form a three-by-three grid of Burndown, Burnup or Velocity with
        /// Items, Hours or Points. Each value equals its two base keys joined, so
        /// ResourceKeys.Velocity + ResourceKeys.Points equals ResourceKeys.VelocityPoints.
        /// </summary>
        public static string BurndownItems = "BurndownItems";
        public static string BurndownHours = "BurndownHours";
        public static string BurndownPoints = "BurndownPoints";
        public static string BurnupItems = "BurnupItems";
        public static string BurnupHours = "BurnupHours";
        public static string BurnupPoints = "BurnupPoints";
        public static string VelocityItems = "VelocityItems";
        public static string VelocityHours = "VelocityHours";
        public static string VelocityPoints = "VelocityPoints";

        public static string DeleteTeamChatsAndScheduledReports = "DeleteTeamChatsAndScheduledReports";
    
        public static string OrTransferWorkspace = "OrTransferWorkspace";
        /// <summary>
        /// SLA is all capitals, as is its ending in ShowSLA. Under ordinal comparison it differs
        /// from the mixed-case Sla that starts SlaBreachDate, so neither value contains the other.
        /// </summary>
        public static string SLA = "SLA";
        public static string Breached = "Breached";
        public static string Paused = "Paused";
        public static string Finished = "Finished";

        public static string ReceiveIndividualEmailAlerts = "ReceiveIndividualEmailAlerts";
        public static string SubscribeOthers = "SubscribeOthers";

        public static string Users = "Users";
        public static string Groups = "Groups";

        public static string Subject = "Subject";
        public static string Message = "Message";

        /// <summary>
        /// MapImportedColumns is a prefix of MapImportedColumnValues, and SourceColumn and
        /// TargetColumn both end in Column; each is matched whole.
        /// </summary>
        public static string FirstRowMustBeColumnHeader = "FirstRowMustBeColumnHeader";
        public static string SupportedUploadFormats = "SupportedUploadFormats";
        public static string MapImportedColumns = "MapImportedColumns";
        public static string SourceColumn = "SourceColumn";
        public static string SampleData = "SampleData";
        public static string TargetColumn = "TargetColumn";
        public static string Ignore = "Ignore";
        public static string MapImportedColumnValues = "MapImportedColumnValues";

        /// <summary>
        /// ImportWizard, declared earlier, is the prefix of these six keys, so seven values start
        /// with "ImportWizard".
        /// </summary>
        public static string ImportWizardResult = "ImportWizardResult";
        public static string ImportWizardRowsFound = "ImportWizardRowsFound";
        public static string ImportWizardRowsImported = "ImportWizardRowsImported";
        public static string ImportWizardRowsSkipped = "ImportWizardRowsSkipped";

        public static string ImportWizardTypeAdded = "ImportWizardTypeAdded";

        public static string ImportWizardAccessProblem = "ImportWizardAccessProblem";

        public static string DependencyTree = "DependencyTree";

        public static string ClearAll = "ClearAll";

        public static string ChooseYourTerminology = "ChooseYourTerminology";
        public static string ChooseYourViews = "ChooseYourViews";

        public static string FirstTask = "FirstTask";
        public static string LastTask = "LastTask";

        public static string SharedBy = "SharedBy";

        public static string Test = "Test";

        public static string Key = "Key";

        /// <summary>
        /// These keys name features and instructions as full camel-case phrases, such as
        /// SelectItemWorkspaceTickCheckboxes; even the long values are exact copies of their field
        /// names.
        /// </summary>
        public static string IssueTracking = "IssueTracking";
        public static string InlineEditingOnTheGrid = "InlineEditingOnTheGrid";
        public static string SelectItemWorkspaceTickCheckboxes = "SelectItemWorkspaceTickCheckboxes";
        public static string ManualWorkPrioritization = "ManualWorkPrioritization";
        public static string SelectSeqWorkspace = "SelectSeqWorkspace";
        public static string Filtering = "Filtering";
        public static string SelectTheAllWorkspace = "SelectTheAllWorkspace";
        public static string UseTheSidebar = "UseTheSidebar";
        public static string ClickOnThePeopleTabForThisWorkspace = "ClickOnThePeopleTabForThisWorkspace";
      
        public static string CancelRun = "CancelRun";
        public static string SaveChanges = "SaveChanges";

        public static string Coworkers = "Coworkers";

        public static string Schedule = "Schedule";

        public static string SeparateAlertFollowed = "SeparateAlertFollowed";

        /// <summary>
        /// DefaultOrganization ends with Organization, declared right after it; both are separate
        /// values.
        /// </summary>
        public static string DefaultOrganization = "DefaultOrganization";
        public static string Organization = "Organization";

        public static string EmailReply = "EmailReply";

        /// <summary>
        /// NotFilter begins with Not rather than Filter, so a prefix search on "Filter" does not
        /// reach it.
        /// </summary>
        public static string NotFilter = "NotFilter";

        public static string Sequence = "Sequence";

        public static string TrackedProgress = "TrackedProgress";

        public static string OutOfHours = "OutOfHours";

        public static string TemplatedContent = "TemplatedContent";

        public static string SlaBreachDate = "SlaBreachDate";

        public static string AnotherUserModified = "AnotherUserModified";

        public static string ReviewAndClickSend = "ReviewAndClickSend";

        /// <summary>
        /// ViewingAsOf ends with AsOf, and Now begins NowViewing, yet each of these keys is matched
        /// only by its full value.
        /// </summary>
        public static string NowViewing = "NowViewing";

        public static string AsOf = "AsOf";

        public static string ViewingAsOf = "ViewingAsOf";
    }
}
