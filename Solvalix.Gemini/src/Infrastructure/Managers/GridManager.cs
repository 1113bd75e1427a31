/*
 * Builds what an issue grid needs: the columns a user may pick, the columns chosen and their
 * order, column headers and widths, and each issue's formatted cell values. Chosen columns are
 * held as UserIssuesView lists, taken from a per-instance cache, from the HTTP session for the
 * current card, or from a nine-column default, and then converted to ScreenField entries.
 * GetDisplayProperties filters ScreenField columns by permission into property names of the "cf_"
 * or attribute form that DescribeGridColumns reads. DescribeGridColumns turns such names into
 * ColumnInfoModel headers and fits their widths. GetDisplayData fills one ColumnInfoModel per
 * column for each issue, leaving empty placeholders where the user may not see a value, so rows
 * stay aligned with the columns. Custom fields sharing a name are merged into one column whose id
 * carries a comma list of field ids.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Formatters;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Models;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    /// <summary>
    /// Each instance keeps its own default-view cache, so cached views last only as long as the
    /// manager.
    /// </summary>
    public class GridManager : BaseManager
    {
        /// <summary>
        /// Looks up projects by id, for the per-cell permission checks and for the project whose
        /// custom fields GetAvailableColumns offers.
        /// </summary>
        ProjectManager _projectManager;
        /// <summary>
        /// Default column views built by GetUserViewColumns, keyed by page type; ReorderUserView
        /// replaces the whole dictionary, so every type is rebuilt on its next request.
        /// </summary>
        Dictionary<ProjectTemplatePageType, List<UserIssuesView>> _views;

        /// <summary>
        /// Takes the cache, user context and Gemini context of an existing manager, so both
        /// managers work with the same cache and contexts.
        /// </summary>
        public GridManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        { }

        public GridManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext)
        {
            // Created after the base constructor has run, so this manager's contexts are already
            // set when it is passed on.
            _projectManager = new ProjectManager(this);
            _views = new Dictionary<ProjectTemplatePageType, List<UserIssuesView>>();
        }

        /// <summary>
        /// Clamps a width to min..max, where a max of zero or less means no upper bound and min is
        /// tested first. For example, 300 with min 80 and max 200 gives 200, 300 with max 0 gives
        /// 300, and 50 with min 80 gives 80.
        /// </summary>
        private static int GetValidWidth(int value, int min, int max)
        {
            if (value < min)
                return min;
            else if (max <= 0 || value <= max)
                return value;

            return max;
        }

        /// <summary>
        /// Gives the factor that stretches the remaining resizable width so the grid fills
        /// availableWidth: resizable width plus unused space (negative when the columns overflow),
        /// over resizable width. With 1100 available, 600 resizable and 800 in total, (600 + 300) /
        /// 600 = 1.5.
        /// </summary>
        private static double GetCurrentRatio(int availableWidth, int fluidWidth, int totalWidth)
        {
            int additionalAvailableWidth = availableWidth - totalWidth;
            double currentRatio = (fluidWidth + additionalAvailableWidth) / (double)fluidWidth;

            return currentRatio;
        }

        /// <summary>
        /// Fits resizable, visible columns to availableWidth and writes the results back into each
        /// column's width. The first pass sums clamped widths: fixedWidth for columns that are not
        /// resizable, and numFluidColumns for resizable ones, which therefore holds a width total.
        /// </summary>
        private void CalculateInitialColumnWidths(List<ColumnInfoModel> columns, int availableWidth)
        {
            int fixedWidth = 0;
            int numFluidColumns = 0;
            int numColumns = columns.Count();

            foreach (ColumnInfoModel column in columns)
            {
                if (!column.hidden)
                {
                    int value = GetValidWidth(column.width, column.minWidth, column.maxWidth);
                    if (!column.resizable)
                        fixedWidth += value;
                    else
                        numFluidColumns += value;
                }
            }

            // Width of all visible columns before any resizing; the loop adjusts it as each new
            // width is chosen.
            int totalWidth = numFluidColumns + fixedWidth;

            // Results are collected here and copied back only after the loop, because the loop
            // still needs each column's old width to adjust totalWidth and numFluidColumns.
            int[] newValues = new int[numColumns];
            // With no resizable width, nothing is changed, and GetCurrentRatio is never called
            // with a zero divisor.
            if (numFluidColumns > 0)
            {

                double currentRatio = GetCurrentRatio(availableWidth, numFluidColumns, totalWidth);

                // LIFO stack
                for (var i = numColumns; i > 0; i--)
                {
                    ColumnInfoModel column = columns[i - 1];

                    // Fixed column width and/or hidden columns are not recalculated
                    if (!column.hidden)
                    {
                        if (!column.resizable)
                        {
                            newValues[i - 1] = column.width;
                            continue;
                        }

                        // The cast truncates, so fractions of a pixel are dropped and the total
                        // can end a few pixels short of availableWidth.
                        int newValue = GetValidWidth((int)(column.width * currentRatio), column.minWidth, column.maxWidth);

                        totalWidth += (newValue - column.width);
                        numFluidColumns -= column.width;
                        // Recomputing after each column hands width lost to a clamp to the columns
                        // still ahead. With 1100 available, fixed A at 200, and B and C at 300
                        // with C capped at 360: a ratio of 1.5 gives C 450, clamped to 360. The
                        // totals become 860 and 300, so the ratio rises to (300 + 240) / 300 = 1.8
                        // and B gets 540, filling 200 + 360 + 540 = 1100.
                        currentRatio = GetCurrentRatio(availableWidth, numFluidColumns, totalWidth);

                        newValues[i - 1] = newValue;
                    }
                }

                // Copies every slot, including those the loop did not assign.
                for (int i = 0; i < numColumns; i++)
                {
                    columns[i].width = newValues[i];
                }
            }
        }

        /// <summary>
        /// Maps the chosen ScreenField columns to the property names the user may see for these
        /// issue types and projects. Columns that fail their permission check are dropped, so the
        /// result can be shorter than columns, and it keeps their order.
        /// </summary>
        public List<string> GetDisplayProperties(List<IssueTypeDto> types, List<ScreenField> columns, List<int> projectIds)
        {
            var permissionManager = UserContext.PermissionsManager;
            var properties = new List<string>();
            // The viewable-field set derived from the issue types is passed to every permission
            // check below.
            var viewableFields = IssueFilterHelper.GetViewableFields(types);

            foreach (var column in columns)
            {
                if (column.Type == ScreenField.FieldType.Custom || column.Type == ScreenField.FieldType.CompoundCustom)
                {
                    // A compound custom column is checked by its single id, and on success a name
                    // derived from that id is added.
                    if (column.Type == ScreenField.FieldType.CompoundCustom)
                    {
                        if (permissionManager.CanSeeCustom(viewableFields, column.Id, projectIds))
                        {
                            properties.Add(string.Format("{0}_{1}", "", column.Id));
                        }
                    }
                    else
                    {
                        // A custom column id carries a three-character prefix and a comma list of
                        // field ids, such as cf_12,15. The column is kept whole, under its full
                        // id, if any one of those fields is visible.
                        var ids = column.Id.Substring(3).ToIntList(',');
                        var viewableCustomFields = false;

                        foreach (var id in ids)
                        {
                            if (permissionManager.CanSeeCustom(viewableFields, id.ToString(), projectIds))
                            {
                                viewableCustomFields = true;
                                // One visible field is enough, so the remaining ids are not
                                // checked.
                                break;
                            }
                        }

                        if (viewableCustomFields)
                        {
                            properties.Add(column.Id);
                        }
                    }
                }
                else
                {
                    var attribute = Enum<ItemAttributeVisibility>.Parse(column.Id);
                    if (permissionManager.CanSeeAttribute(viewableFields, attribute, projectIds))
                    {
                        // Each case adds a fixed property name, and continue moves straight to the
                        // next column, skipping the column.Id add below. Resource and
                        // TimeRemaining are written as ResourceNames and RemainingTime.
                        switch (attribute)
                        {
                            case ItemAttributeVisibility.Revised:
                                properties.Add("Revised");
                                continue;
                            case ItemAttributeVisibility.Created:
                                properties.Add("Created");
                                continue;
                            case ItemAttributeVisibility.ComponentNames:
                                properties.Add("ComponentNames");
                                continue;
                            case ItemAttributeVisibility.AffectedVersionNumbers:
                                properties.Add("AffectedVersionNumbers");
                                continue;
                            case ItemAttributeVisibility.Repeated:
                                properties.Add("Repeated");
                                continue;
                            case ItemAttributeVisibility.Age:
                                properties.Add("Age");
                                continue;
                            case ItemAttributeVisibility.Comments:
                                properties.Add("Comments");
                                continue;
                            case ItemAttributeVisibility.Reporter:
                                properties.Add("Reporter");
                                continue;
                            case ItemAttributeVisibility.Resource:
                                properties.Add("ResourceNames");
                                continue;
                            case ItemAttributeVisibility.OriginatorData:
                                properties.Add("OriginatorData");
                                continue;
                            case ItemAttributeVisibility.ExcessTime:
                                properties.Add("ExcessTime");
                                continue;
                            case ItemAttributeVisibility.TimeRemaining:
                                properties.Add("RemainingTime");
                                continue;
                            case ItemAttributeVisibility.TimeLogged:
                                properties.Add("TimeLogged");
                                continue;
                            // These share their number with an alias (TYPE, PRIORITY, Percent_Complete,
                            // Start_Date, Due_Date), whose name the enum's ToString may give.
                            case ItemAttributeVisibility.Type:
                                properties.Add("Type");
                                continue;
                            case ItemAttributeVisibility.Priority:
                                properties.Add("Priority");
                                continue;
                            case ItemAttributeVisibility.PercentComplete:
                                properties.Add("PercentComplete");
                                continue;
                            case ItemAttributeVisibility.StartDate:
                                properties.Add("StartDate");
                                continue;
                            case ItemAttributeVisibility.DueDate:
                                properties.Add("DueDate");
                                continue;
                        }

                        // Visible attributes without a case above are listed under column.Id
                        // exactly as given.
                        properties.Add(column.Id);
                    }
                }
            }

            return properties;
        }

        /// <summary>
        /// Builds one row per issue, keyed by issue id, each holding one ColumnInfoModel per
        /// column. An issue id that appears twice makes Dictionary.Add throw ArgumentException.
        /// formaterOption selects the Excel or the HTML formatter for visible attribute cells.
        /// </summary>
        public Dictionary<int, List<ColumnInfoModel>> GetDisplayData(List<IssueDto> issues, List<ColumnInfoModel> columns, GridFormatter formaterOption = GridFormatter.Html)
        {
            var displayData = new Dictionary<int, List<ColumnInfoModel>>(issues.Count);
            var permissionManager = UserContext.PermissionsManager; ;

            foreach (var issue in issues)
            {
                GetIssueDisplayData(columns, formaterOption, displayData, issue, permissionManager);
            }

            return displayData;
        }

        /// <summary>
        /// Same as the List overload, for issues held in a LinkedList.
        /// </summary>
        public Dictionary<int, List<ColumnInfoModel>> GetDisplayData(LinkedList<IssueDto> issues, List<ColumnInfoModel> columns, GridFormatter formaterOption = GridFormatter.Html)
        {
            var displayData = new Dictionary<int, List<ColumnInfoModel>>(issues.Count);
            var permissionManager = UserContext.PermissionsManager;

            foreach (var issue in issues)
            {
                GetIssueDisplayData(columns, formaterOption, displayData, issue, permissionManager);
            }

            return displayData;
        }


        /// <summary>
        /// Registers the row in displayData first and then fills the same list in place. Every
        /// column adds exactly one entry, either a formatted value or an empty placeholder, so cell
        /// i always lines up with column i.
        /// </summary>
        private void GetIssueDisplayData(List<ColumnInfoModel> columns, GridFormatter formaterOption, Dictionary<int, List<ColumnInfoModel>> displayData, IssueDto issue, PermissionsManager permissionsManager)
        {
            List<ColumnInfoModel> data = new List<ColumnInfoModel>(columns.Count);

            displayData.Add(issue.Entity.Id, data);

            foreach (var column in columns)
            {
                // The same project is looked up for every column of the row; its entity goes into
                // both permission checks.
                ProjectDto project = _projectManager.Get(issue.Entity.ProjectId);

                if (!column.IsCustomField)
                {

                    // Visibility is decided per issue, so one column can be filled for some rows
                    // and blank for others.
                    if (permissionsManager.CanSeeAttribute(ItemAction.View, column.Attribute, project.Entity, issue))
                    {

                        if (formaterOption == GridFormatter.Excel)
                        {
                            data.Add(ExcelDataFormatter.FormatColumn(UserContext, issue, column.field));
                        }
                        else
                        {
                            data.Add(DataFormatter.FormatColumn(UserContext, issue, column.field));
                        }
                    }
                    else
                    {
                        // The placeholder copies the column description with empty FormattedData,
                        // so its RawValue comes from the column and not from the issue.
                        data.Add(new ColumnInfoModel() { CustomFieldId = column.CustomFieldId, IsCustomField = column.IsCustomField, 
                                    field = column.field, FormattedData = string.Empty, FieldType = column.FieldType, RawValue = column.RawValue});
                    }
                }
                else
                {

                    // Custom cells are found by column.field, which DescribeGridColumns sets to
                    // the custom field's Name.
                    var customField = issue.CustomFields[column.field];

                    // Permission is checked against this issue's own custom field id, not against
                    // the column's CustomFieldId list.
                    if (customField == null || !permissionsManager.CanSeeCustom(ItemAction.View, customField.Entity.CustomFieldId.ToString(), project.Entity, issue))
                    {
                        data.Add(new ColumnInfoModel() { CustomFieldId = column.CustomFieldId, IsCustomField = column.IsCustomField, 
                                                         field = column.field, FormattedData = string.Empty, FieldType = column.FieldType, RawValue = column.RawValue });
                    }
                    else
                    {
                        var cf = new ColumnInfoModel() { IsCustomField = true, CustomFieldId = column.CustomFieldId, FormattedData = customField.FormattedData, FieldType = column.FieldType };

                        object raw = null;
                        // The raw value is read from the storage slot matching the column's type;
                        // FieldType values not listed leave it null.
                        switch (column.FieldType)
                        {
                            case Models.FieldType.String:
                            case Models.FieldType.Html:
                            case Models.FieldType.Bool:
                                raw = customField.Entity.Data;
                                break;
                            case Models.FieldType.Date:
                                raw = customField.Entity.DateData;
                                break;
                            case Models.FieldType.Number:
                                raw = customField.Entity.NumericData;
                                break;
                        }

                        cf.RawValue = raw;
                        data.Add(cf);
                    }
                }
            }
        }

        /// <summary>
        /// Turns property names into column descriptions in input order and merges custom fields
        /// that share a name. A width above zero also fits the column widths to that space.
        /// </summary>
        public List<ColumnInfoModel> DescribeGridColumns(List<string> properties, 
            int width=0, GridFormatter formaterOption = GridFormatter.Html)
        {
            var result = new List<ColumnInfoModel>();
            var customFieldManager = new CustomFieldManager(this);
            var issue = new IssueDto();

            foreach (string property in properties)
            {
                // Only the first id after the prefix is read. A property whose field Get cannot
                // find is skipped without adding a column.
                if (property.StartsWith("cf_", StringComparison.InvariantCulture))
                {
                    int id = property.Substring(3).ToIntList(',')[0];
                    var customField = customFieldManager.Get(id);

                    if (customField != null)
                    {
                        var fieldType = Models.FieldType.String;

                        // Maps the field's type letter to the FieldType that later selects which
                        // raw value GetIssueDisplayData reads; letters not listed keep String.
                        switch (customField.Entity.Type)
                        {
                            case "A":
                            case "C":
                            case "M":
                            case "L":
                            case "T":
                            case "U":
                            case "V":
                                fieldType = Models.FieldType.String;
                                break;
                            case "D":
                                fieldType = Models.FieldType.Date;
                                break;
                            case "N":
                                fieldType = Models.FieldType.Number;
                                break;
                            case "R":
                                fieldType = Models.FieldType.Html;
                                break;
                            case "Y":
                                fieldType = Models.FieldType.Bool;
                                break;

                        }

                        // Merging is by field Name, ignoring case. For example, cf_12 and then
                        // cf_15, both named Cost, give one column with CustomFieldId cf_12,15 and
                        // the header of field 12.
                        var existing = result.Find(c => c.IsCustomField && string.Compare(c.field, customField.Entity.Name, StringComparison.InvariantCultureIgnoreCase) == 0);

                        if (existing == null)
                        {
                            result.Add(new ColumnInfoModel() { CustomFieldId = property, IsCustomField = true, name = customField.TranslatedLabel,
                                                                FieldType = fieldType, field = customField.Entity.Name});
                        }
                        else
                        {
                            existing.CustomFieldId += ',' + id.ToString();
                        }

                    }
                
                }
                else
                {

                    ColumnInfoModel displayData = null;

                    if (formaterOption == GridFormatter.Excel)
                    {
                        // Attribute columns are described by formatting a blank IssueDto for the
                        // property name; the returned model becomes the column, header included.
                        displayData = ExcelDataFormatter.FormatColumn(UserContext, issue, null, property);
                    }
                    else
                    {
                        displayData = DataFormatter.FormatColumn(UserContext, issue, null, property);
                    }
                    
                    // Names flagged by the formatter are replaced with the resource text returned
                    // by GetResource.
                    if (displayData.NeedTranslating)
                    {
                        displayData.name = GetResource(displayData.name);
                    }
                    result.Add(displayData);

                }
            }

            // A width of zero or less leaves the widths the formatters returned.
            if (width > 0)
            {
                CalculateInitialColumnWidths(result, width);
            }

            return result;
        }

        /// <summary>
        /// Returns a new, fixed set of grid settings on every call, so changes a caller makes to
        /// one copy do not reach another.
        /// </summary>
        public GridOptionsModel DescribeGridOptions()
        {
            var gridOptions = new GridOptionsModel
            {
                editable = true,
                enableTextSelectionOnCells = true,
                autoEdit = false,
                enableCellNavigation = true,
                enableColumnReorder = true,
                forceFitColumns = false,
                autoHeight = true,
                multiSelect = true,
                showHeaderRow = false,
                showTopPanel = false,
                headerRowHeight = 32,
                rowHeight = 28,
                idProperty = "Id"
            };

            return gridOptions;
        }

        /// <summary>
        /// Lists the attributes and custom fields the user may see as pick-list items, sorted by
        /// label and marked selected when they appear in selected. Attribute items use the enum's
        /// number as ItemId, and custom items use "cf_" followed by a comma-terminated id list.
        /// </summary>
        public List<ListItem> GetAvailableColumns(List<int> projectIds, List<IssueTypeDto> types, List<ScreenField> selected)
        {
            var result = new List<ListItem>();
            
            // Custom fields come from the single project when exactly one id is given, and from
            // project 0 otherwise.
            ProjectDto project = (projectIds.Count == 1) ? _projectManager.Get(projectIds[0]) : _projectManager.Get(0);
            
            var fields = IssueFilterHelper.GetViewableFields(types);

            foreach (var attribute in Enum.GetValues(typeof(ItemAttributeVisibility)))
            {
                switch ((ItemAttributeVisibility)attribute)
                {
                    // These attributes are never offered as columns here.
                    case ItemAttributeVisibility.None:
                    case ItemAttributeVisibility.Type:
                    case ItemAttributeVisibility.Handlers:
                    case ItemAttributeVisibility.Authorization:
                    case ItemAttributeVisibility.AttachmentsCount:
                    case ItemAttributeVisibility.Colour:
                    case ItemAttributeVisibility.ClientDescription:
                    case ItemAttributeVisibility.RelatedIssues:
                    case ItemAttributeVisibility.ProjectNameVersion:
                    case ItemAttributeVisibility.ClientVisibility:
                    case ItemAttributeVisibility.DatabaseVersion:
                    case ItemAttributeVisibility.SprintVersionId:
                    case ItemAttributeVisibility.ParentIssue:
                    case ItemAttributeVisibility.SubIssues:
                        break;
                    default:

                        if (UserContext.PermissionsManager.CanSeeAttribute(fields, (ItemAttributeVisibility)attribute, projectIds))
                        {
                            var name = GetResource((ItemAttributeVisibility)attribute);

                            // An attribute counts as selected when an Attribute field in selected
                            // carries the enum member's name.
                            result.Add(new ListItem { IsSelected = selected.Find(s => s.Type == ScreenField.FieldType.Attribute
                                                                  && s.Id == ((ItemAttributeVisibility)attribute).ToString()) != null,
                                ItemId = ((int)attribute).ToString(),
                                ItemText = name,
                                ItemLabel = name
                            });
                        }
                        break;
                }
            }

            var customFields = new CustomFieldManager(this).GetProjectCustomFields(project.Entity, CustomField.UsedInType.Project);

            // Maps each custom field name to the id of the first field seen with that name.
            var customFieldMappings = new Dictionary<string, int>();

            foreach (var field in customFields)
            {
                string cfidString = field.Entity.Id.ToString();

                if (UserContext.PermissionsManager.CanSeeCustom(fields, cfidString, projectIds))
                {
                    int cfid = 0;

                    // A repeated name appends its id to the first item's ItemId instead of adding
                    // a second item: fields 12 and 15, both named Cost, turn cf_12, into
                    // cf_12,15,. That first item was added when the name was mapped, so Find
                    // always finds it. The comma after each id keeps the match on cf_12, from
                    // hitting cf_123,.
                    if (customFieldMappings.TryGetValue(field.Entity.Name, out cfid))
                    {
                        var item = result.Find(c => c.ItemId.StartsWith("cf_" + cfid + ","));
                        item.ItemId += cfidString + ',';
                    }
                    else
                    {
                        customFieldMappings.Add(field.Entity.Name, field.Entity.Id);
                        result.Add(new ListItem
                        {
                            IsSelected = selected.Find(s => 
                                (s.Type == ScreenField.FieldType.CompoundCustom || s.Type == ScreenField.FieldType.Custom) && 
                                (s.Id.Contains(string.Format("_{0},",cfidString)) || s.Id.Contains(string.Format(",{0},", cfidString)))) != null,
                            ItemId = string.Format("cf_{0},", cfidString),
                            ItemText = field.TranslatedLabel,
                            ItemLabel = field.TranslatedLabel
                        });
                    }
                }
            }

            // Sorts by label with culture-sensitive string comparison, so attribute and custom
            // items are interleaved.
            result.Sort((x, y) => x.ItemLabel.CompareTo(y.ItemLabel));
            
            return result;
        }

        /// <summary>
        /// Reorders the view GetUserViewColumns currently returns for this page type.
        /// </summary>
        public List<UserIssuesView> ReorderUserView(string from, string to, ProjectTemplatePageType viewType)
        {
            var userView = GetUserViewColumns(viewType);

            return ReorderUserView(from, to, viewType, userView);
        }


        /// <summary>
        /// Moves the from column to the index the to column held, renumbers Sequence from 0, saves
        /// the view unless viewType is None and clears all cached views. Returns null with view
        /// unchanged when either id is not found. A from or to name that is neither "cf_" nor an
        /// enum name makes Enum.Parse throw.
        /// </summary>
        public List<UserIssuesView> ReorderUserView(string from, string to, ProjectTemplatePageType viewType, List<UserIssuesView> view)
        {
            var fromProperty = from.StartsWith("cf_", StringComparison.InvariantCulture) ? (ItemAttributeVisibility?)null : (ItemAttributeVisibility)Enum.Parse(typeof(ItemAttributeVisibility), from);

            int indexOf = from.StartsWith("cf_", StringComparison.InvariantCulture) ? view.FindIndex(p => p.IsCustomField && p.CustomFieldId == from) : view.FindIndex(p => p.IsCustomField == false && p.Attribute == fromProperty);

            var toProperty = to.StartsWith("cf_", StringComparison.InvariantCulture) ? (ItemAttributeVisibility?)null : (ItemAttributeVisibility)Enum.Parse(typeof(ItemAttributeVisibility), to);

            int insertIndex = to.StartsWith("cf_", StringComparison.InvariantCulture) ? view.FindIndex(p => p.IsCustomField && p.CustomFieldId == to) : view.FindIndex(p => p.IsCustomField == false && p.Attribute == toProperty);
            
            // Both indexes are taken before the removal, so the item always lands at the target's
            // old index. In [A,B,C,D], moving A to C gives [B,C,A,D], and moving D to B gives
            // [A,D,B,C].
            if (indexOf > -1 && insertIndex > -1)
            {
                var item = view[indexOf];
                view.Remove(item);
                view.Insert(insertIndex, item);
                var sequence = 0;
                // Sequence is rewritten from 0 so it matches list order after the move.
                view.ForEach(v => v.Sequence = sequence++); 
                
                if (viewType != ProjectTemplatePageType.None)
                {
                    GeminiContext.UserIssuesViews.Save(UserContext.User.Entity.Id, UserContext.Project.Entity.Id, viewType, view);
                }

                // Every page type's cache is dropped, so the next GetUserViewColumns call rebuilds
                // its view.
                _views = new Dictionary<ProjectTemplatePageType, List<UserIssuesView>>();

                return view;
            }

            return null;
        }

        /// <summary>
        /// Returns, in order, the cached view for this type, the session columns for the current
        /// card, or a default set of nine columns. Only the default is cached; session results are
        /// not. The default columns are named as the item properties the grid formatters read
        /// (IssueKey, Resolution, FixedInVersion).
        /// </summary>
        public List<UserIssuesView> GetUserViewColumns(ProjectTemplatePageType viewType)
        {
            // Only default views are ever stored here, so a cache hit always returns the default
            // list.
            if (_views.ContainsKey(viewType)) return _views[viewType];

            var session = new HttpSessionManager(); 

            // The session lookup depends only on the current card id, not on viewType, and its
            // result is returned without being cached.
            var view = session.GetDisplayColumns(0, UserContext.Card.Id);

            if (view != null)
            {
                return view;
            }

            // Each default entry is tagged with the current project, the current user and the
            // requested viewType, with Sequence running from 0 to 8.
            view = new List<UserIssuesView>();

            int sequence = 0;

            view.Add(new UserIssuesView { ProjectId = UserContext.Project.Entity.Id, UserId = UserContext.User.Entity.Id, Attribute = ItemAttributeVisibility.IssueKey, Sequence = sequence++, ViewType = viewType });
            view.Add(new UserIssuesView { ProjectId = UserContext.Project.Entity.Id, UserId = UserContext.User.Entity.Id, Attribute = ItemAttributeVisibility.Title, Sequence = sequence++, ViewType = viewType });
            view.Add(new UserIssuesView { ProjectId = UserContext.Project.Entity.Id, UserId = UserContext.User.Entity.Id, Attribute = ItemAttributeVisibility.Status, Sequence = sequence++, ViewType = viewType });
            view.Add(new UserIssuesView { ProjectId = UserContext.Project.Entity.Id, UserId = UserContext.User.Entity.Id, Attribute = ItemAttributeVisibility.Priority, Sequence = sequence++, ViewType = viewType });
            view.Add(new UserIssuesView { ProjectId = UserContext.Project.Entity.Id, UserId = UserContext.User.Entity.Id, Attribute = ItemAttributeVisibility.Severity, Sequence = sequence++, ViewType = viewType });
            view.Add(new UserIssuesView { ProjectId = UserContext.Project.Entity.Id, UserId = UserContext.User.Entity.Id, Attribute = ItemAttributeVisibility.ComponentNames, Sequence = sequence++, ViewType = viewType });
            view.Add(new UserIssuesView { ProjectId = UserContext.Project.Entity.Id, UserId = UserContext.User.Entity.Id, Attribute = ItemAttributeVisibility.Resolution, Sequence = sequence++, ViewType = viewType });
            view.Add(new UserIssuesView { ProjectId = UserContext.Project.Entity.Id, UserId = UserContext.User.Entity.Id, Attribute = ItemAttributeVisibility.FixedInVersion, Sequence = sequence++, ViewType = viewType });
            view.Add(new UserIssuesView { ProjectId = UserContext.Project.Entity.Id, UserId = UserContext.User.Entity.Id, Attribute = ItemAttributeVisibility.Revised, Sequence = sequence++, ViewType = viewType });
            
            // The ContainsKey check at the top keeps this Add from meeting an existing key.
            _views.Add(viewType, view);
           
            return view;
        }

        /// <summary>
        /// Converts the current column view for a page type into ScreenField entries. In card edit
        /// mode with a card set, the session columns are tried first; otherwise GetUserViewColumns
        /// supplies the view.
        /// </summary>
        public List<ScreenField> GetUserView(ProjectTemplatePageType viewType)
        {
            List<UserIssuesView> userView = null;

            if (viewType == ProjectTemplatePageType.CardsEdit && UserContext.Card.Id != 0)//in dashboard card edit mode, current card
            {
                var session = new HttpSessionManager(); 
                userView = session.GetDisplayColumns(0, UserContext.Card.Id);
            }

            if (userView == null)
            {
                // GetUserViewColumns checks its cache and then the session itself, so this
                // fallback can still return session columns.
                userView = GetUserViewColumns(viewType);
            }

            var results = new List<ScreenField>(userView.Count);

            foreach (var column in userView)
            {
                // IsCustomField is tested before AppId, so a custom-field entry becomes Custom
                // even if it also carries an AppId.
                if (column.IsCustomField)
                {
                    results.Add(new ScreenField { Id = column.CustomFieldId, Type = ScreenField.FieldType.Custom });
                }
                else if (column.AppId.HasValue())
                {
                    results.Add(new ScreenField { Id = column.ControlId, Type = ScreenField.FieldType.CompoundCustom });
                }
                else
                {
                    // Attribute.Value throws InvalidOperationException when Attribute is null, so
                    // every entry reaching this branch needs an attribute.
                    results.Add(new ScreenField { Id = column.Attribute.Value.ToString(), Type = ScreenField.FieldType.Attribute });
                }
            }

            return results;
        }

        /// <summary>
        /// Applies the same conversion as the page-type overload to a view supplied by the caller,
        /// with no session or cache lookup.
        /// </summary>
        public List<ScreenField> GetUserView(List<UserIssuesView> view)
        {
            var results = new List<ScreenField>(view.Count);

            foreach (var column in view)
            {
                if (column.IsCustomField)
                {
                    results.Add(new ScreenField { Id = column.CustomFieldId, Type = ScreenField.FieldType.Custom });
                }
                else if (column.AppId.HasValue())
                {
                    results.Add(new ScreenField { Id = column.ControlId, Type = ScreenField.FieldType.CompoundCustom });
                }
                else
                {
                    results.Add(new ScreenField { Id = column.Attribute.Value.ToString(), Type = ScreenField.FieldType.Attribute });
                }
            }

            return results;
        }
    }
}
