/*
 * Plain view-model classes that carry data between controllers and MVC views. They cover workspace
 * pages (reports, chat, people, metrics), project settings and the project wizard, user profile
 * and alert settings, import field mapping, license details and generic filter panels. Most
 * classes are bags of auto-properties whose constructors set collections to empty lists or
 * dictionaries, so consumers can enumerate them without null checks. Some constructors also seed
 * default values for license and filter state. A few members compute their value instead of
 * storing it, such as ProgressModel.Total, TimesModel.FormattedTime and
 * GeminiLicenseStatus.IsTrial. DatesModel and FolderItem can each be built from another object.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Extensibility.Apps;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models
{
    /// <summary>
    /// Reports starts as an empty list; each nested Report only pairs a Name with a Template string
    /// and does no lookup of its own.
    /// </summary>
    public class WorkspaceReportsModel : BaseModel
    {
        public WorkspaceReportsModel()
        {
            Reports = new List<Report>();
        }
        public List<Report> Reports { get; set; }

        public class Report
        {
            public string Name { get; set; }
            public string Template { get; set; }
        }
    }

    public class WorkspaceChatModel : BaseModel
    {
        public string DateRangeLabel { get; set; }
      public DateTime FromDate { get; set; }
      public bool CanGoBack { get; set; }

      public WorkspaceChatModel()
        {
            // TeamChat is created empty so a chat with no messages is an empty list rather than
            // null; DateRangeLabel, FromDate and CanGoBack are plain values set by the caller.
            TeamChat = new List<ChatMessage>();
        }
        public List<ChatMessage> TeamChat { get; set; }

        public class ChatMessage
        {
            public int Id { get; set; }
            public int UserId { get; set; }
            public string Fullname { get; set; }
            public string Gravatar { get; set; }
            public string Text { get; set; }
            public string Time { get; set; }
            public bool Online { get; set; }
            public string Classes { get; set; }

            public ChatMessage()
            {
                // Only Gravatar gets a default; the other string members of a message stay null
                // until assigned.
                Gravatar = string.Empty;
            }
        }
    }

    public class WorkspacePeopleModel : BaseModel
    {
        /// <summary>
        /// These top-level user fields repeat several Person fields but are set separately; nothing
        /// in this class keeps them in step with the People list.
        /// </summary>
        public int UserId { get; set; }
        public string Fullname { get; set; }
        public int TotalTasks { get; set; }
        public int TotalPoints { get; set; }
        public string FirstDate { get; set; }
        public string LastDate { get; set; }
        public string EstimatedEffort { get; set; }
        public string Gravatar { get; set; }

        public WorkspacePeopleModel()
        {
            People = new List<Person>();
        }
        public List<Person> People { get; set; }

        /// <summary>
        /// Time and effort values are held as preformatted strings, and Exceeded is a separate flag
        /// that is never derived from LoggedTime or RemainingTime here.
        /// </summary>
        public class Person
        {
            public int UserId { get; set; }
            public string Fullname { get; set; }

            public string Gravatar { get; set; }
            public string AvailableFrom { get; set; }
            public int TotalTasks { get; set; }
            public int TotalPoints { get; set; }
            public string EstimatedEffort { get; set; }
            public string LoggedTime { get; set; }
            public string RemainingTime { get; set; }
            public bool Exceeded { get; set; }
        }
    }

    public class WorkspaceMetricsModel : BaseModel
    {
        public WorkspaceMetricsModel()
        {
            Widgets = new List<Widget>();
        }
        public List<Widget> Widgets { get; set; }

        public class Widget
        {
            /// <summary>
            /// Both parameters are optional, so new Widget() gives an empty ViewFile and a null
            /// Model; Model is typed object so any view model can be attached.
            /// </summary>
            public Widget(string viewFile = "", object model = null)
            {
                ViewFile = viewFile;
                Model = model;
            }

            public string ViewFile { get; set; }
            public object Model { get; set; }
        }
    }

    public class ProgressModel
    {
        public string Title { get; set; }
        public int Closed { get; set; }
        public int Open { get; set; }
        public int Progress { get; set; }
        /// <summary>
        /// Total is computed on each read, e.g. Open 7 and Closed 3 give 10; Progress is stored
        /// separately and is not derived from these counts.
        /// </summary>
        public int Total { get { return Open + Closed; } }
    }

    public class DatesModel
    {
        public DatesModel()
        {
        }

        /// <summary>
        /// Copies every date from source; label and date replace the source values only when
        /// non-null, e.g. label "Q2" with no date keeps source.Date but sets Label to "Q2". A null
        /// source throws.
        /// </summary>
        public DatesModel(DatesModel source, string label = null, DateTime? date = null)
        {
            StartDate = source.StartDate;
            EndDate = source.EndDate;
            EstimatedDate = source.EstimatedDate;
            Date = date ?? source.Date;
            if (label != null)
                Label = label;
            else
                Label = source.Label;
        }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? EstimatedDate { get; set; }
        public DateTime? Date { get; set; }

        public string Label { get; set; }
    }

    public class TimesModel
    {
        public int Time { get; set; }
        public string Label { get; set; }
        public string FormattedTime
        {
            get
            {
                // Time is divided as integers before the cast, so Floor has nothing left to round:
                // Time 135 gives "2h 15m", and Time 45 gives "0h 45m".
                return string.Format("{0}h {1}m", Math.Floor((double)(Time / 60)), Math.Floor((double)(Time % 60)));
            }
        }
    }

    public class BreakdownModel
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<BreakdownItemModel> Items { get; set; }
        public BreakdownModel()
        {
            // Items starts empty; Id and Title stay null until set.
            Items = new List<BreakdownItemModel>();
        }
    }
    public class BreakdownItemModel
    {
        public string Label { get; set; }
        public int Count { get; set; }
    }

    public class CustomPageModel : BaseModel
    {
        public string Html { get; set; }
    }

    public class ImportDataModel
    {
        /// <summary>
        /// initialLoad is a public field, not a property, and the constructor sets it to false a
        /// second time.
        /// </summary>
        public bool initialLoad = false;
        /// <summary>
        /// Rows, Headers and AvailableProjects are not created by the constructor and stay null
        /// until assigned.
        /// </summary>
        public List<Pair<SelectList, SelectList>> Rows { get; set; }
        public string Filename { get; set; }
        public List<string> Headers { get; set; }
        public int projectId { get; set; }
        public SelectList AvailableProjects { get; set; }

        /// <summary>
        /// Each lookup dictionary is keyed by an int, with a list of string-to-MultiSelectList
        /// pairs as the value; the constructor gives every one of them an empty dictionary.
        /// </summary>
        public Dictionary<int, List<Pair<string, MultiSelectList>>> Types { get; set; }
        public Dictionary<int, List<Pair<string, MultiSelectList>>> Severities { get; set; }
        public Dictionary<int, List<Pair<string, MultiSelectList>>> Priorities { get; set; }
        public Dictionary<int, List<Pair<string, MultiSelectList>>> Statuses { get; set; }
        public Dictionary<int, List<Pair<string, MultiSelectList>>> Components { get; set; }
        public Dictionary<int, List<Pair<string, MultiSelectList>>> Versions { get; set; }
        public Dictionary<int, List<Pair<string, MultiSelectList>>> Resources { get; set; }
        public Dictionary<int, List<Pair<string, MultiSelectList>>> Resolutions { get; set; }
        public Dictionary<int, List<Pair<string, MultiSelectList>>> ReportedBy { get; set; }
        public Dictionary<int, List<Pair<string, MultiSelectList>>> AffectedVersions { get; set; }

        public Dictionary<int, List<Pair<string, MultiSelectList>>> CustomFields { get; set; }
        /// <summary>
        /// CustomFieldNames is a list of string pairs kept next to the CustomFields dictionary;
        /// nothing here links the two.
        /// </summary>
        public List<Pair<string, string>> CustomFieldNames { get; set; }

        public ImportDataModel()
        {
            Types = new Dictionary<int, List<Pair<string, MultiSelectList>>>();
            Severities = new Dictionary<int, List<Pair<string, MultiSelectList>>>();
            Priorities = new Dictionary<int, List<Pair<string, MultiSelectList>>>();
            Statuses = new Dictionary<int, List<Pair<string, MultiSelectList>>>();
            Components = new Dictionary<int, List<Pair<string, MultiSelectList>>>();
            Versions = new Dictionary<int, List<Pair<string, MultiSelectList>>>();
            Resources = new Dictionary<int, List<Pair<string, MultiSelectList>>>();
            Resolutions = new Dictionary<int, List<Pair<string, MultiSelectList>>>();
            ReportedBy = new Dictionary<int, List<Pair<string, MultiSelectList>>>();
            AffectedVersions = new Dictionary<int, List<Pair<string, MultiSelectList>>>();

            initialLoad = false;
            CustomFieldNames = new List<Pair<string, string>>();
            Filename = string.Empty;
            CustomFields = new Dictionary<int, List<Pair<string, MultiSelectList>>>();
        }
    }

    public class ProductLicense
    {
        public int Index { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime Expiry { get; set; }
        public Rhino.Licensing.LicenseType LicenseType { get; set; }
        public Solvalix.Foundation.Commons.Enums.ProductName Product { get; set; }
        public int Users { get; set; }
        public string AppId { get; set; }
        public string CustomerGUID { get; set; }
        public string SolvalixId { get; set; }
        public string Package { get; set; }
        public string Code { get; set; }

        public ProductLicense()
        {
            // Index starts at -1 rather than 0, LicenseType at None and Product at Gemini; Id,
            // Expiry and Package keep their type defaults.
            Index = -1;
            Name = string.Empty;
            Users = 0;
            AppId = string.Empty;
            LicenseType = Rhino.Licensing.LicenseType.None;
            Product = Solvalix.Foundation.Commons.Enums.ProductName.Gemini;
            CustomerGUID = string.Empty;
            SolvalixId = string.Empty;
            Code = string.Empty;
        }
    }

    public class GeminiLicenseStatus
    {
        /// <summary>
        /// IsTrial is read from LicenseType each time, so it changes whenever LicenseType is
        /// reassigned.
        /// </summary>
        public bool IsTrial { get { return LicenseType == Rhino.Licensing.LicenseType.Trial; } }
        public Rhino.Licensing.LicenseType LicenseType { get; set; }
        public int MaxUsers { get; set; }
        public int Users { get; set; }
        public string FooterMessage { get; set; }
        public string FooterMessageHyperlink { get; set; }
        public NavigationCard AppNavCard { get; set; }
        public bool InvalidInstance { get; set; }
        public bool Expired { get; set; }
        public string SolvalixId { get; set; }
        public string Id { get; set; }
        public string Package { get; set; }
        /// <summary>
        /// IsFree can be set only from code in the same assembly.
        /// </summary>
        public bool IsFree { get; internal set; }

        public GeminiLicenseStatus()
        {
            // A new status defaults to a Personal license with MaxUsers 3, not expired and not
            // invalid; Users stays 0 and SolvalixId, FooterMessage and FooterMessageHyperlink stay
            // null.
            LicenseType = Rhino.Licensing.LicenseType.Personal;
            MaxUsers = 3;
            AppNavCard = null;
            InvalidInstance = false;
            Expired = false;
            Id = string.Empty;
            Package = string.Empty;
        }
    }

    public class RawProductLicense
    {
        public int Id { get; set; }
        public string Data { get; set; }
    }

    public class DefaultValuesModel
    {
        public List<Pair<string, BaseFieldModel>> Fields { get; set; }
        public int ProjectId { get; set; }
        /// <summary>
        /// Types is a public field rather than a property and is not initialized, so it is null
        /// until assigned.
        /// </summary>
        public SelectList Types;
        public DefaultValuesModel()
        {
            Fields = new List<Pair<string, BaseFieldModel>>();
        }
    }

    public class CustomFieldFilterModel
    {
        public enum FilterType
        {
            List,
            Text,
            Numeric,
            Date,
            Check
        }

        /// <summary>
        /// Chains to the full constructor with a fresh empty item list, so Items is never null
        /// after either constructor.
        /// </summary>
        public CustomFieldFilterModel(int id, string name, FilterType type)
            : this(id, name, type, new List<ListItem>())
        {
        }

        public CustomFieldFilterModel(int id, string name, FilterType type, List<ListItem> items)
        {
            CustomFieldId = id;
            Name = name;
            Items = items;
            Type = type;
            // TextData, From and To start empty; Tooltip and Format are not set and stay null.
            TextData = string.Empty;
            From = string.Empty;
            To = string.Empty;
        }

        public int CustomFieldId { get; set; }
        public string Name { get; set; }
        public string Tooltip { get; set; }
        public List<ListItem> Items { get; set; }

        //Form elements
        public FilterType Type { get; set; }
        public string TextData { get; set; }
        public string From { get; set; }
        public string To { get; set; }
      public string Format { get; set; }
    }

    public class ProjectWizardTemplateModel : InstalledProjectTemplate
    {
        public string Component { get; set; }
        public string Version { get; set; }
        public string Item { get; set; }
        public string Status { get; set; }
        public string Resource { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// Only Description, Id, Name and TemplateKey are copied from template; note that item
        /// comes before version in the parameter order, unlike the property declarations.
        /// </summary>
        public ProjectWizardTemplateModel(InstalledProjectTemplate template, string component, string item, string version, string status, string resource, string type)
        {
            Description = template.Description;
            Id = template.Id;
            Name = template.Name;
            TemplateKey = template.TemplateKey;
            Component = component;
            Item = item;
            Version = version;
            Status = status;
            Resource = resource;
            Type = type;
        }
    }

    public class ProjectWizardModel
    {
        public int ProjectId { get; set; }
        /// <summary>
        /// Templates is a public field, created empty by the constructor.
        /// </summary>
        public List<ProjectWizardTemplateModel> Templates;

    public ProjectWizardModel()
        {
            Templates = new List<ProjectWizardTemplateModel>();
        }
    }

    public class SubscribeModel : BaseModel
    {
        /// <summary>
        /// Created, Updated and Commented are independent flags for the item given by Id.
        /// </summary>
        public bool Created { get; set; }

        public bool Updated { get; set; }

        public bool Commented { get; set; }

        public int Id { get; set; }
    }

    public class ProjectSettingsModel : BaseModel
    {
        public int ProjectId { get; set; }

        public bool CanManageComponents { get; set; }

        public bool CanManageVersions { get; set; }

        public bool CanManageDefaults { get; set; }

        public bool HasCustomFieldDataPerProject { get; set; }
    }

    public class ProjectSettingsComponentModel : BaseModel
    {
        /// <summary>
        /// Tree is left null while Components starts empty.
        /// </summary>
        public List<FolderItem> Tree { get; set; }
        public List<ComponentDto> Components { get; set; }

        public int ProjectId { get; set; }

        public ProjectSettingsComponentModel()
        {
            Components = new List<ComponentDto>();
        }
    }

    public class ProjectSettingsVersionModel : BaseModel
    {
        /// <summary>
        /// As with the component model, Tree is left null and Versions starts empty.
        /// </summary>
        public List<FolderItem> Tree { get; set; }
        public List<VersionDto> Versions { get; set; }

        public int ProjectId { get; set; }

        public ProjectSettingsVersionModel()
        {
            Versions = new List<VersionDto>();
        }
    }
    public class ProjectSettingsLookupModel : BaseModel
    {
        /// <summary>
        /// CustomFields is not initialized and stays null until assigned; SelectedField defaults to
        /// 0.
        /// </summary>
        public List<CustomFieldDto> CustomFields { get; set; }

        public int ProjectId { get; set; }
        public int SelectedField { get; set; }
    }

    public class ProjectSettingsTemplatedContentModel
    {
        public List<RecordModel> TemplatedContent { get; set; }

        public ProjectSettingsTemplatedContentModel()
        {
            TemplatedContent = new List<RecordModel>();
        }

        public class RecordModel
        {
            /// <summary>
            /// Each record pairs a templated-content entity with project and area display strings
            /// set by the caller.
            /// </summary>
            public Solvalix.Gemini.Commons.System.TemplatedContent Template { get; set; }
            public string ProjectDisplay { get; set; }
            public string AreaDisplay { get; set; }
        }
    }

    public class UserProfileModel : BaseModel
    {
        public UserDto User { get; set; }
        public SelectList Timezones { get; set; }
        public SelectList Cultures { get; set; }
        public SelectList Languages { get; set; }
        public SelectList Themes { get; set; }
        public SelectList Organizations { get; set; }
        public string ReturnUrl { get; set; }
        public List<UserAlerts> Alerts { get; set; }
        public string PasswordRules { get; set; }

        public bool RequireMFA { get; set; }
        /// <summary>
        /// The two-factor setup values can be set only from code in this assembly.
        /// </summary>
        public string TwoFactorSetupKey { get; internal set; }
        public string QrCodeImageData { get; internal set; }
        public string customerSecretKey { get; internal set; }

        public UserProfileModel()
        {
            User = null;
            // DisplayPageActions is not declared in this class; it is set on the inherited base
            // model.
            DisplayPageActions = false;
            Alerts = new List<UserAlerts>();
        }
    }

    public class UserAlerts
    {
        public int Id { get; set; }
        public NavigationCard Card { get; set; }
        public string CardUsername { get; set; }
        public bool HasEmailAlert { get; set; }
        public bool HasReportAlert { get; set; }
        public bool OptedOutFromAlerts { get; set; }
        public bool OptedOutFromReports { get; set; }
        public List<Pair<OptOutEmails.OptOutTypes, int>> OptOutIds { get; set; }

        public UserAlerts()
        {
            HasEmailAlert = false;
            HasReportAlert = false;
            // Card is created empty and OptOutIds starts as an empty list of opt-out type and id
            // pairs.
            Card = new NavigationCard();
            OptOutIds = new List<Pair<OptOutEmails.OptOutTypes, int>>();
        }
    }

    public class FolderItem
    {
        public int Id { get; set; }
        public string title { get; set; }
        public string key { get; set; }
        public bool isLazy { get; set; }
        public bool expand { get; set; }
        public string Classes { get; set; }

        public string icon { get; set; }

        public bool isFolder { get; set; }
        public List<FolderItem> children { get; set; }

        public FolderItem()
        {
        }

        /// <summary>
        /// Builds the whole subtree recursively: each sub-document becomes a child FolderItem, so a
        /// folder with two nested levels yields FolderItems two levels deep.
        /// </summary>
        public FolderItem(ProjectDocumentDto document)
        {
            Id = document.Entity.Id;
            title = document.Entity.Name;
            isFolder = document.Entity.IsFolder;
            // key is the document id as a string, e.g. id 42 gives "42".
            key = document.Entity.Id.ToString();
            children = new List<FolderItem>();
            // expand is true only when the document has at least one sub-document; isLazy, icon
            // and Classes are not set here.
            expand = document.SubDocuments.Any();

            foreach (ProjectDocumentDto sub_document in document.SubDocuments)
            {
                children.Add(new FolderItem(sub_document));
            }
        }
    }

    public class ValueListItem
    {
        public string Property { get; set; }
        public string Value { get; set; }
        public string cssName { get; set; }
        public string className { get; set; }
    }

    public class FilterModelInfo
    {
        public string Type { get; set; }
        public string Title { get; set; }
        public string ClassName { get; set; }
    }

    public class FilterModels
    {
        public List<ListItem> Contents { get; set; }
        public FilterModelInfo Info { get; set; }
    }

    public class ValueSectionModel
    {
        public string SectionTitle { get; set; }
        public List<ValueListItem> Contents { get; set; }
    }

    public class FilterValueModel
    {
        public List<ValueSectionModel> Contents { get; set; }
        public FilterModelInfo Info { get; set; }
    }

    public class GenericFilterModel
    {
        /// <summary>
        /// Filters and Values are separate lists; each entry carries its own FilterModelInfo, and
        /// nothing here pairs them by position.
        /// </summary>
        public List<FilterModels> Filters { get; set; }
        public List<FilterValueModel> Values { get; set; }
    }

    public class TheInput
    {
        public string Id { get; set; }
        public string Selected { get; set; }
    }

    public class SelectionFilterModel
    {
        public string Title { get; set; }
        public string Type { get; set; }
        public List<TheInput> List { get; set; }
    }

    public class GenericFilterResponseModel
    {
        public string ViewType { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        /// <summary>
        /// FilterList holds the chosen filters, each with a title, type and a list of id and
        /// selected strings, alongside the paging values.
        /// </summary>
        public List<SelectionFilterModel> FilterList { get; set; }
    }

    public class MarkupModel
    {
        public string Markup { get; set; }
    }
}
