/*
 * Defines the view models and data carriers for item lists, grids, instant filters, the planner
 * board and test runs; apart from two derived values they only hold state. Most constructors
 * preset strings to empty and lists to empty collections so views can read them without null
 * checks. Other collection and object properties stay null until a caller fills them. Filter
 * option subclasses differ mainly by the editor template path each constructor assigns, and
 * InstantItemFilterModel tracks visible attributes through an indexer over its VisibleProperties
 * list. The derived values are ColumnInfoModel.HasData, set by the FormattedData setter, and
 * ListItem.Id, parsed from ItemId.
 */
using System.Linq;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Dto;
using System;
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.Entity;
using System.Web;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Models
{
    /// <summary>
    /// The constructor creates both lists empty so a view can enumerate them before any entries are
    /// added; Card stays null until set.
    /// </summary>
    public class ShareModel : BaseModel
    {
        public List<ListItem> Groups { get; set; }
        public List<ListItem> Users { get; set; }
        public string Card { get; set; }
        public ShareModel()
        {
            Groups = new List<ListItem>();
            Users = new List<ListItem>();
        }
    }

    /// <summary>
    /// Describes one grid column and, for a row, one cell: the lowercase members hold column
    /// settings under those exact names, and the capitalized members hold the field identity, raw
    /// value, visibility attribute and formatted text.
    /// </summary>
    public class ColumnInfoModel
    {
        public string id { get; set; }

        public string name { get; set; }

        /// <summary>
        /// The @ only escapes the identifier, so the property's name is field.
        /// </summary>
        public string @field { get; set; }

        public string CustomFieldId { get; set; }

        public bool IsCustomField { get; set; }

        public FieldType FieldType { get; set; }

        public object RawValue { get; set; }

        public ItemAttributeVisibility Attribute { get; set; }

        public bool NeedTranslating { get; set; }

        /// <summary>
        /// Nothing here resets it; it becomes true only through the FormattedData setter, so
        /// assigning RawValue alone leaves it false.
        /// </summary>
        public bool HasData { get; set; }

        private string _formattedData;
        /// <summary>
        /// Any assignment marks the column as having data, including null or an empty string; for
        /// example, setting FormattedData to empty still makes HasData true. Test HasData rather
        /// than the text to learn whether a value was supplied.
        /// </summary>
        public string FormattedData { get { return _formattedData; } set { _formattedData = value; HasData = true; } }

        public int width { get; set; }

        public int sortDirection { get; set; }

        public int minWidth { get; set; }

        public int maxWidth { get; set; }

        public string cssClass { get; set; }

        public string headerCssClass { get; set; }

        public string formatter { get; set; }

        public string editor { get; set; }

        public string validator { get; set; }

        public string behaviour { get; set; }

        public bool hidden { get; set; }

        public bool resizable { get; set; }

        public bool selectable { get; set; }

        public bool unselectable { get; set; }

        public bool sortable { get; set; }

        public bool Sorted { get; set; }

        public bool SortedDescending { get; set; }
    }

    public class GridOptionsModel
    {
        public bool enableCellNavigation { get; set; }

        public bool enableColumnReorder { get; set; }

        public bool editable { get; set; }

        public bool autoEdit { get; set; }

        public bool forceFitColumns { get; set; }

        public bool showHeaderRow { get; set; }

        public bool showTopPanel { get; set; }

        public bool multiSelect { get; set; }

        public bool autoHeight { get; set; }

        public bool enableTextSelectionOnCells { get; set; }

        public int headerRowHeight { get; set; }

        public int rowHeight { get; set; }

        public string idProperty { get; set; }
    }

    public class GridClientColumnData
    {
        public string Property { get; set; }

        public bool Ascending { get; set; }

        public int Width { get; set; }
        public bool Hidden { get; set; }
    }

    public class GridPayloadModel
    {
        public List<IssueDto> Items { get; set; }
    }

    public class ColumnsModel
    {
        public List<ListItem> Columns { get; set; }
    }
    
    /// <summary>
    /// The constructor sets ItemText and ItemLabel to empty but leaves ItemId null.
    /// </summary>
    public class ListItem
    {
        public ListItem()
        {
            ItemText = string.Empty;
            ItemLabel = string.Empty;
        }

        /// <summary>
        /// With DisplayValue false, MVC editor templates render only a hidden input for ItemId and
        /// show no text.
        /// </summary>
        [HiddenInput(DisplayValue=false)]
        public string ItemId { get; set; }

        /// <summary>
        /// With DisplayValue true, MVC renders a hidden input for ItemText and also shows its value
        /// as text.
        /// </summary>
        [HiddenInput(DisplayValue = true)]
        public string ItemText { get; set; }

        public string ItemLabel { get; set; }

        /// <summary>
        /// The attribute number in ItemId; 0 when ItemId holds no number, as a "cf_" custom field id.
        /// </summary>
        public int Id
        {
            get { return ItemId.ToInt(); }
        }

        public bool IsSelected { get; set; }

        public bool IsOptionGroup { get; set; }

        public bool IsHeaderOnly { get; set; }

        public bool Disabled { get; set; }
    }

    /// <summary>
    /// Base for each instant filter field: Editor holds the view path that renders the filter. The
    /// constructor starts the strings empty and AllowRemove true, while NotFilter and
    /// AllowNotFilter start false.
    /// </summary>
    public class InstantItemFilterOption
    {
        public InstantItemFilterOption()
        {
            Editor = string.Empty;
            Name = string.Empty;
            Caption = string.Empty;
            SelectedCaption = string.Empty;
            AllowRemove = true;
        }

        public string Editor { get; set; }

        public string Caption { get; set; }

        public string Name { get; set; }

        public string SelectedCaption { get; set; }

        public bool AllowRemove { get; set; }

        public bool NotFilter { get; set; }
        public bool AllowNotFilter { get; set; }
    }

    /// <summary>
    /// The base constructor runs first, then this one replaces the empty Editor with the list
    /// template and turns Multiple on; Items is not created and stays null until assigned.
    /// </summary>
    public class InstantItemFilterPicklist : InstantItemFilterOption
    {
        public InstantItemFilterPicklist()
        {
            Editor = "~/views/shared/editortemplates/InstantFilterListItem.cshtml";
            Multiple = true;
        }

        public List<ListItem> Items { get; set; }

        public bool AutoComplete { get; set; }

        public bool Multiple { get; set; }
    }

    public class InstantItemFilterFollowers : InstantItemFilterOption
    {
        /// <summary>
        /// Same defaults as the pick list plus an empty EmailFollowers string, but with its own
        /// template.
        /// </summary>
        public InstantItemFilterFollowers()
        {
            Editor = "~/views/shared/editortemplates/InstantFilterFollowers.cshtml";
            EmailFollowers = string.Empty;
            Multiple = true;
        }


        public List<ListItem> Items { get; set; }

        public bool AutoComplete { get; set; }

        public bool Multiple { get; set; }

        public string EmailFollowers { get; set; }

    }

    /// <summary>
    /// The text, numeric and check filters differ only by template path; their Items lists start
    /// null.
    /// </summary>
    public class InstantItemFilterText : InstantItemFilterOption
    {
        public InstantItemFilterText()
        {
            Editor = "~/views/shared/editortemplates/InstantFilterText.cshtml";
        }

        public List<ListItem> Items { get; set; }
    }

    public class InstantItemFilterDate : InstantItemFilterOption
    {
        public InstantItemFilterDate()
        {
            Editor = "~/views/shared/editortemplates/InstantFilterDate.cshtml";
            // ShowTo starts true; every other member keeps the base defaults.
            ShowTo = true;
        }

        public List<ListItem> Items { get; set; }

        public bool ShowTo { get; set; }
    }

    public class InstantItemFilterNumeric : InstantItemFilterOption
    {
        public InstantItemFilterNumeric()
        {
            Editor = "~/views/shared/editortemplates/InstantFilterNumeric.cshtml";
        }

        public List<ListItem> Items { get; set; }
    }

    public class InstantItemFilterCheck : InstantItemFilterOption
    {
        public InstantItemFilterCheck()
        {
            Editor = "~/views/shared/editortemplates/InstantFilterCheck.cshtml";
        }

        public List<ListItem> Items { get; set; }
    }

    public class InstantItemFilterModel
    {
        /// <summary>
        /// Creates every list and the StandardFilter up front and sets DisplayMode to Issues. Of
        /// the reference members, only FilterProjects, Options and SelectedOptions start null, and
        /// PageSize starts at zero.
        /// </summary>
        public InstantItemFilterModel()
        {
            Fields = new List<InstantItemFilterOption>();
            AvailableFields = new List<Pair<string, string>>();
            Sort = string.Empty;
            StandardFilter = new InstantItemFilterPicklist();
            SelectedCaption = string.Empty;
            DisplayMode = IssuesFilter.GridDisplayMode.Issues;
            VisibleProperties = new List<ItemAttributeVisibility>();
        }

        /// <summary>
        /// Reads or toggles one attribute's visibility through VisibleProperties: the getter tests
        /// membership, setting false removes the attribute when it is listed, and setting true adds
        /// it. For example, on a new model this[p] = true makes this[p] return true, and this[p] =
        /// false then makes it false again.
        /// </summary>
        public bool this[ItemAttributeVisibility property]
        {
            get
            {
                return VisibleProperties.Contains(property);
            }
            set
            {
                if (VisibleProperties.Contains(property) && !value)
                    VisibleProperties.Remove(property);
                else if (value)
                    VisibleProperties.Add(property);
            }
        }

        public InstantItemFilterOption FilterProjects { get; set; }

        public List<InstantItemFilterOption> Fields { get; set; }

        public List<Pair<string, string>> AvailableFields { get; set; }

        public string Sort { get; set; }

        public int PageSize { get; set; }

        public InstantItemFilterPicklist StandardFilter { get; set; }

        public bool IncludeClosedItems { get; set; }

        public bool GroupDependencies { get; set; }
        public bool GroupDependenciesOpen { get; set; }

        public bool ShowSequenced { get; set; }
        public bool SequencedOpen { get; set; }
        
        public bool ShowSLA { get; set; }

        public string Options { get; set; }

        public string SelectedOptions { get; set; }

        public string SelectedCaption { get; set; }

        public IssuesFilter.GridDisplayMode DisplayMode { get; set; }

        /// <summary>
        /// Only the constructor assigns this list, so it is never null; outside code changes it
        /// through the indexer or by mutating the list itself.
        /// </summary>
        public List<ItemAttributeVisibility> VisibleProperties { get; private set; }
    }

    public class ItemsGridModel : BaseIssuesModel
    {
        /// <summary>
        /// Sequencing starts hidden, disallowed and collapsed with an empty SequencedIssues list,
        /// and ShowSLA starts false; Pager and SequencedData are not created and stay null until
        /// assigned.
        /// </summary>
        public ItemsGridModel()
        {
            SequencedIssues = new List<IssueDto>();
            ShowSequencing = false;
            AllowSequencing = false;
            SequencedOpen = false;
        }

        public bool ShowSLA { get; set; }

        public bool ShowSequencing { get; set; }

        public bool AllowSequencing { get; set; }

        public bool SequencedOpen { get; set; }

        public PagerDto Pager { get; set; }

        public List<IssueDto> SequencedIssues { get; set; }

        /// <summary>
        /// Maps an int key to a list of column models; it is null until a caller assigns it.
        /// </summary>
        public Dictionary<int, List<ColumnInfoModel>> SequencedData { get; set; }
    }

    public class HierarchyGridModel : ItemsGridModel
    {
        /// <summary>
        /// The base constructor runs first, so the sequencing defaults also apply here; this one
        /// adds DependancySpacing as an empty int-to-int map.
        /// </summary>
        public HierarchyGridModel()
        {
            DependancySpacing = new Dictionary<int, int>();
        }

        public Dictionary<int, int> DependancySpacing { get; set; }
    }

    public class InlineEditModel
    {
        /// <summary>
        /// Defaults are an empty Property, IssueId 0 and the ViewItem page type.
        /// </summary>
        public InlineEditModel()
        {
            Property = string.Empty;
            IssueId = 0;
            ViewType = ProjectTemplatePageType.ViewItem;
        }

        public string Property { get; set; }
        public int IssueId { get; set; }
        public ProjectTemplatePageType ViewType { get; set; }
    }

    /// <summary>
    /// Each axis or ordering choice pairs a list of ValueTextPair options with a selected value
    /// and, for axes and orderings, a sort string. There is no constructor, so every list and
    /// string declared here starts null and every limit starts at zero.
    /// </summary>
    public class PlannerModel : BaseIssueModel
    {
        public string Markup { get; set; }

        public InstantItemFilterModel Filter { get; set; }

        public List<ValueTextPair> Axis1Values { get; set; }

        public string Axis1Selected { get; set; }

        public string Axis1Sort { get; set; }

        public List<ValueTextPair> Axis2Values { get; set; }

        public string Axis2Selected { get; set; }

        public string Axis2Sort { get; set; }
        
        public List<ValueTextPair> OrderByValues { get; set; }

        public string OrderBySelected { get; set; }

        public string OrderBySort { get; set; }

        public List<ValueTextPair> ThenByValues { get; set; }

        public string ThenBySelected { get; set; }

        public string ThenBySort { get; set; }

        public List<ValueTextPair> ColorByValues { get; set; }

        public string ColorBySelected { get; set; }

        public List<ValueTextPair> DateRangeValues { get; set; }

        public string DateRangeSelected { get; set; }

        public List<ValueTextPair> TottingModeValues { get; set; }

        public string TottingModeSelected { get; set; }

        public List<ValueTextPair> NameFormatValues { get; set; }

        public string NameFormatSelected { get; set; }

        public int SwimLaneLimits { get; set; }

        public int LaneLimits { get; set; }

        public int AutoLimit { get; set; }

        public int PlannerLevel { get; set; }

        public string SaveViewSelected { get; set; }

        public string DefaultOrder { get; set; }
    }

    /// <summary>
    /// Running totals for one swim lane; every counter starts at zero and nothing here adds to it.
    /// </summary>
    public class SwimLaneTotals
    {
        public int Count { get; set; }
        public int Points { get; set; }
        public int Votes { get; set; }

        public int Estimated { get; set; }
        public int Logged { get; set; }
        public int Complete { get; set; }
        public int Remaining { get; set; }
    }

    public class ValueTextPair
    {
        /// <summary>
        /// The parameterless constructor sets both strings to empty, while the two-argument one
        /// stores its arguments as given, including null.
        /// </summary>
        public ValueTextPair()
        {
            Value = string.Empty;
            Text = string.Empty;
        }

        public ValueTextPair(string value, string text)
        {
            Value = value;
            Text = text;
        }

        /// <summary>
        /// Copies Value and Text only, so IsOptionGroup stays false; a null pair throws
        /// NullReferenceException.
        /// </summary>
        public ValueTextPair(ValueTextPair pair)
        {
            Value = pair.Value;
            Text = pair.Text;
        }

        public bool IsOptionGroup { get; set; }

        public string Value { get; set;}

        public string Text { get; set; }        
    }

    public class PlanerTemplateItem
    {
        //for autoshaping cards:
        public bool Type { get; set; }
        public bool Status { get; set; }
        public bool Priority { get; set; }
        public bool Project { get; set; }
        public bool Version { get; set; }
        public bool Resource { get; set; }
        public bool Votes { get; set; }
        public bool Sequenced { get; set; }
        public string Color { get; set; }

        public IssueDto Issue { get; set; }
    }

    /// <summary>
    /// SortKey is typed object so it can hold a key of any type.
    /// </summary>
    public class LabelIndex
    {
        public string Property { get; set; }
        public string Label { get; set; }
        public object SortKey { get; set; }
        public int Sequence { get; set; }
    }

    /// <summary>
    /// Holds one key per ordering level (the two axes, order-by, then-by and a default); object
    /// typing lets each level use a different key type.
    /// </summary>
    public class IssueSortKey
    {
        public int Index { get; set; }
        public object Axis1Key { get; set; }
        public object Axis2Key { get; set; }
        public object OrderByKey { get; set; }
        public object ThenByKey { get; set; }
        public object DefaultKey { get; set; }
    }

    public class Milestone
    {
        public string Category { get; set; }
        public string Label { get; set; }
    }

    public class TestStatus
    {
        /// <summary>
        /// Three-state: true, false or null.
        /// </summary>
        public bool? HasPassed { get; set; }
    }

    public class TestType
    {
        public int Id { get; set; }

        public string Type { get; set; }

        public string TypeImage { get; set; }
    }

    public class RunnerButtons
    {
        public bool Reset { get; set; }
        public bool Passed { get; set; }
        public int NextId { get; set; }
    }

    public class TestRunnerInfo
    {
        public int StepId { get; set; }
        public bool Active { get; set; }
        public string Description { get; set; }
        public string ExpectedResults { get; set; }
        public int State { get; set; }
        public bool AllowReset { get; set; }
        public List<TestAttachment> Attachments { get; set; }
        public string Title { get; set; }
        public bool CurrentStep { get; set; }

        public string ActualResult { get; set; }
    }

    /// <summary>
    /// Each id is nullable, so a case, plan or run id can be absent independently of the others.
    /// </summary>
    public class BaseTestInfo
    {
        public int? CaseId { get; set; }
        public int? PlanId { get; set; }
        public int? RunId { get; set; }
    }

    public class StepInfo
    {
        public List<TestCaseStep> Steps { get; set; }
        public BaseTestInfo Info { get; set; }
    }

    public class PlanInfo
    {
        public List<TestPlan> Plans { get; set; }
        public BaseTestInfo Info { get; set; }
        public IEnumerable<IssueDto> Items { get; set; }
        public TestPlan Plan { get; set; }
        public IEnumerable<TestRunDto> Runs { get; set; }
    }

    public class TestRunModel
    {
        public BaseTestInfo Info { get; set; }
        public IEnumerable<TestRunDto> PendingRuns { get; set; }
        public TestPlan Plan { get; set; }
        public bool RunPlaying { get; set; }
        public bool ValidToRun { get; set; }

        public TestRunInfo RunnerInfo { get; set; }

        public Pair<int, int> NonTestProject { get; set; }
        public ComboBoxFieldModel RunModel { get; set; }
    }

    public class IssuesInfo
    {
        public List<IssueDto> Issues { get; set; }
        public IEnumerable<IssueDto> MatchedIssues { get; set; }
        public BaseTestInfo Info { get; set; }
    }
}
