/*
 * Builds grid column descriptions for issue lists. For a column name, a public static handler of
 * the same name on this class is found by reflection and fills a fresh default ColumnInfoModel: a
 * header resource key, widths, CSS classes, client formatter and editor names, a visibility
 * attribute and, for most columns, an HTML fragment in FormattedData. The string-only FormatColumn
 * overload reads the issue property of that name, passes its value to the object overload, and
 * HTML-encodes the raw value itself when the chosen handler left FormattedData unset. Column names
 * with no handler get the defaults unchanged, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ResourceKeys = Solvalix.Gemini.ResourceKeys;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Foundation.Commons.Extensions;
using Microsoft.Security.Application;

namespace Solvalix.Gemini.Infrastructure.Formatters
{
    /// <summary>
    /// Handlers are matched to column names by exact, case-sensitive method name. Renaming a
    /// handler breaks its column, which then gets only default settings. Any new public static
    /// method named after a column becomes that column's handler and must accept the four arguments
    /// built in FormatColumn.
    /// </summary>
    public static class DataFormatter
    {
        /// <summary>
        /// Use this overload when only the issue and a column name are known. The property lookup
        /// is case-sensitive and finds public instance properties only, so the column name must
        /// match the IssueDto property exactly for any data to reach the handler.
        /// </summary>
        public static ColumnInfoModel FormatColumn(UserContext userContext, IssueDto issue, string column)
        {
            var prop = issue.GetType().GetProperty(column);
            // A column the selector offers may name no property (most attributes are not IssueDto
            // properties); it is formatted from no data.
            object data = prop == null ? null : prop.GetValue(issue, null);

            // The raw value is passed along, but most handlers ignore it and read the issue
            // directly. The value mainly matters to the few handlers that format their parameter
            // and to the encoding fallback below.
            var info = FormatColumn(userContext, issue, data, column);

            // Handlers that leave FormattedData unset, such as EstimatedEffort, ComponentNames
            // and Resolution, fall back to the raw value's HTML-encoded ToString here. A null
            // value leaves the cell unformatted.
            if (info.FormattedData == null && data != null)
                info.FormattedData = Encoder.HtmlEncode(data.ToString());

            return info;
        }

        /// <summary>
        /// Returns the handler's result for a known column, or a default column for a blank or
        /// unknown name. Callers that already hold the value use this overload directly. Unlike the
        /// other overload, it adds no encoding fallback, so FormattedData may come back null.
        /// </summary>
        public static ColumnInfoModel FormatColumn(UserContext userContext, IssueDto issue, object data, string column)
        {
            if(!string.IsNullOrWhiteSpace(column))
            {
                // GetMethod with only a name searches public methods, instance or static. Every
                // handler here is static, which is why null is passed as the target below.
                var method = typeof(DataFormatter).GetMethod(column);
                
                if (method != null)
                {
                    // Handlers dereference issue without checking (issue.Project, issue.Entity),
                    // so an empty IssueDto stands in for a null issue. Title's own null check
                    // therefore never fires on this path.
                    if (issue == null)
                        issue = new IssueDto();
                    // The argument order must match every handler's signature: column, user
                    // context, issue, value. DefaultInfo builds a new model on each call, so a
                    // handler's edits never leak into another column.
                    object[] parameters = { DefaultInfo(column), userContext, issue, data };
                    // Reflection checks the value against the handler's fourth parameter type. A
                    // null value for a value-typed parameter such as int or DateTime arrives as
                    // that type's zero value. A value of another type makes Invoke throw
                    // ArgumentException, and exceptions thrown inside a handler surface wrapped in
                    // TargetInvocationException.
                    return method.Invoke(null, parameters) as ColumnInfoModel;                    
                }
            }
            // Reached for a blank column name or one with no handler. The column keeps its name as
            // id and field, with an empty header and edit-enabled styling.
            return  DefaultInfo(column);
        }

        /// <summary>
        /// Describes the row-reorder handle column rather than any issue data. It sets no
        /// FormattedData, so the first overload's fallback encodes whatever property value it
        /// found, if any.
        /// </summary>
        public static Models.ColumnInfoModel Selector(ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            // A fixed id and an empty field replace the defaults of column name, so this column
            // binds to no data field whatever name reached it.
            column.id = "Sel";
            column.name = "#";
            column.field = string.Empty;
            column.width = 20;
            column.unselectable = true;
            column.resizable = false;
            column.cssClass = "cell-reorder";

            return column;
        }

        /// <summary>
        /// Renders the key as a link to the item page. The URL comes from NavigationHelper using
        /// the issue, the card id and the base URL, and only the visible key text is encoded.
        /// </summary>
        public static ColumnInfoModel IssueKey(ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            // Like every handler below, the header is set to a resource key, and NeedTranslating
            // marks it for later translation into the user's language.
            column.name = ResourceKeys.Item;
            column.width = 80;
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Key;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left no-wrap read-only";
            // userContext.Card must be non-null here. A null key gives an empty link text, since
            // encoding null yields no characters.
            column.FormattedData = string.Format("<a href='{0}'>{1}</a>", NavigationHelper.GetIssuePageUrl(issue, userContext.Card.Id, userContext.Url), Encoder.HtmlEncode(data));

            return column;
        }

        /// <summary>
        /// Reads the name from issue.Project and ignores the passed value, so an issue without a
        /// project fails here.
        /// </summary>
        public static Models.ColumnInfoModel ProjectName(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Project;
            column.width = 80;
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.ProjectName;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left read-only";
            column.FormattedData = Encoder.HtmlEncode(issue.Project.Name);

            return column;
        }

        /// <summary>
        /// Same shape as ProjectName but shows the project code. It also needs issue.Project to be
        /// set.
        /// </summary>
        public static Models.ColumnInfoModel ProjectCode(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.ProjectCode;
            column.width = 80;
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.ProjectCode;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left read-only";
            column.FormattedData = Encoder.HtmlEncode(issue.Project.Code);

            return column;
        }

        /// <summary>
        /// Shows the reporter's name. A reporter id of -2 prefers the source full name that
        /// IssueHelper derives.
        /// </summary>
        public static Models.ColumnInfoModel Reporter(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.ReportedBy;
            column.width = 80;
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.ReportedBy;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left edit-enabled";

            // For any other id, or when the helper returns nothing, the Reporter string is encoded
            // and shown. Both branches below end in the same value.
            if (issue.Entity.ReportedBy == -2)
            {
                string source = IssueHelper.GetSourceFullname(userContext, issue);
                if (source.HasValue())
                {
                    column.FormattedData = Encoder.HtmlEncode(source);
                }
                else
                {
                    column.FormattedData = Encoder.HtmlEncode(issue.Reporter);
                }
            }
            else
            {
                column.FormattedData = Encoder.HtmlEncode(issue.Reporter);
            }

            return column;
        }

        /// <summary>
        /// Formats issue.Points with the current culture's ToString, so the int parameter only has
        /// to bind and is otherwise unused.
        /// </summary>
        public static Models.ColumnInfoModel Points(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, int data)
        {
            column.name = ResourceKeys.Points;
            column.width = 80;
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Points;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left edit-enabled";
            column.FormattedData = issue.Points.ToString();
            return column;
        }

        /// <summary>
        /// Shows elapsed time as days, hours and minutes, dropping seconds. For a span of 26 hours
        /// 5 minutes the text is "1d 2h 5m".
        /// </summary>
        public static Models.ColumnInfoModel Elapsed(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, long data)
        {
            column.name = ResourceKeys.Elapsed;
            column.width = 80;
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Elapsed;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left read-only";


            var ts = issue.ElapsedTime;
            // Only the Days, Hours and Minutes components are used, so nothing beyond days rolls
            // over into a larger unit.
            column.FormattedData = string.Format("{0}d {1}h {2}m", ts.Days, ts.Hours, ts.Minutes);

            return column;
        }

        /// <summary>
        /// Turns the item's origin into a link whose form depends on the originator type. An empty
        /// OriginatorData leaves FormattedData unset, so the first overload's fallback decides what
        /// shows.
        /// </summary>
        public static ColumnInfoModel OriginatorData(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Source;
            column.width = 80;
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.OriginatorData;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left edit-enabled";

            // The test reads issue.OriginatorData, while every branch below reads
            // issue.Entity.OriginatorData.
            if (issue.OriginatorData.HasValue())
            {
                switch (issue.Entity.OriginatorType)
                {
                    case IssueOriginatorType.App:
                        // The originator text is path-encoded for the URL, then attribute-encoded
                        // for the href, and separately HTML-encoded for the visible text.
                        column.FormattedData = string.Format("<a href='{0}project/all/0/item/{1}'>{2}</a>", userContext.Url, Encoder.HtmlAttributeEncode(Encoder.UrlPathEncode(issue.Entity.OriginatorData)), Encoder.HtmlEncode(issue.Entity.OriginatorData));
                        break;
                    case IssueOriginatorType.Plan:
                        // The list must hold at least two integers to build a link. With fewer,
                        // FormattedData stays unset and the raw-value fallback applies instead.
                        var list = issue.Entity.OriginatorData.ToIntList('|', true);        // [0] = PlanId, [1] = PlanTaskId
                        // For "12|34" the link text is PLAN-12 and the source parameter is
                        // "12-34". It is followed by id set to the entity id.
                        if(list.Count > 1)
                            column.FormattedData = string.Format("<a href='{0}{4}source={1}&id={2}'>PLAN-{3}</a>", NavigationHelper.GetIssueUrl(userContext, 0, "ALL", list[0], issue.AsOf), Encoder.HtmlAttributeEncode(Encoder.UrlEncode(issue.Entity.OriginatorData.Replace("|", "-"))), issue.Entity.Id, list[0], issue.AsOf.HasValue ? "&" : "?");
                        break;
                    default:
                        //email
                        if (issue.Entity.OriginatorData.HasValue() && issue.Entity.OriginatorData.Contains("|"))
                        {
                            var parts = issue.Entity.OriginatorData.Split('|');
                            column.FormattedData = parts.Last();
                        }
                        else
                        {
                            column.FormattedData = issue.Entity.OriginatorData;
                        }

                        // FormattedData briefly holds the bare address from the branches above and
                        // is replaced here by the mailto link built from it.
                        column.FormattedData = string.Format("<a href='mailto:{0}'>{1}</a>", Encoder.HtmlAttributeEncode(column.FormattedData), Encoder.HtmlEncode(column.FormattedData));
                        break;
                }
            }

            return column;
        }

        /// <summary>
        /// Shows issue.ResourceNames HTML-encoded and ignores the passed value.
        /// </summary>
        public static Models.ColumnInfoModel ResourceNames(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Resources;
            column.width = 80;
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Resources;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left edit-enabled";
            column.FormattedData = Encoder.HtmlEncode(issue.ResourceNames);

            return column;
        }

        /// <summary>
        /// Shows the encoded entity title. The null check only matters when this handler is called
        /// directly, because FormatColumn never passes a null issue.
        /// </summary>
        public static Models.ColumnInfoModel Title(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Title;
            column.width = 200;
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Title;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left edit-enabled";

            if(issue != null)
                column.FormattedData = Encoder.HtmlEncode(issue.Entity.Title);

            return column;
        }

        /// <summary>
        /// Shows the status icon followed by the status text. The text is the passed value,
        /// encoded, and is also used as the image's alt and title.
        /// </summary>
        public static Models.ColumnInfoModel Status(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Status;
            column.width = 100;
            column.sortable = true;
            column.NeedTranslating = true;
            // The image URL comes from issue.StatusImage and is inserted unencoded.
            column.FormattedData = string.Format("<img src='{0}' alt='{1}' title='{1}'/>&nbsp;{1}", issue.StatusImage, Encoder.HtmlEncode(data));
            column.Attribute = ItemAttributeVisibility.Status;
            column.headerCssClass = "align-left no-width no-wrap";
            column.cssClass = "align-left no-width no-wrap edit-enabled";

            return column;
        }

        /// <summary>
        /// Shows only the priority icon. The encoded value appears only as the image's alt and
        /// title tooltip.
        /// </summary>
        public static Models.ColumnInfoModel Priority(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Priority;
            column.width = 60;
            column.minWidth = 60;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = string.Format("<img src='{0}' alt='{1}' title='{1}'/>", issue.PriorityImage, Encoder.HtmlEncode(data));
            column.headerCssClass = "center no-width no-wrap";
            column.cssClass = "center no-width no-wrap edit-enabled";
            column.Attribute = ItemAttributeVisibility.Priority;

            return column;
        }

        /// <summary>
        /// Same layout as Priority, using the severity image and the severity text.
        /// </summary>
        public static Models.ColumnInfoModel Severity(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Severity;
            column.width = 60;
            column.minWidth = 60;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = string.Format("<img src='{0}' alt='{1}' title='{1}'/>", issue.SeverityImage, Encoder.HtmlEncode(data));
            column.headerCssClass = "center no-width no-wrap";
            column.cssClass = "center no-width no-wrap edit-enabled";
            column.Attribute = ItemAttributeVisibility.Severity;

            return column;
        }

        /// <summary>
        /// Sets layout only. The cell text comes from the first overload's fallback, which encodes
        /// the Resolution property value.
        /// </summary>
        public static Models.ColumnInfoModel Resolution(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Resolution;
            column.width = 60;
            column.minWidth = 60;
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Resolution;
            column.headerCssClass = "align-left no-width no-wrap";
            column.cssClass = "align-left no-width no-wrap edit-enabled";

            return column;
        }

        /// <summary>
        /// Shows the item type icon with the encoded value as tooltip. The visibility attribute is
        /// Item rather than a type-specific one.
        /// </summary>
        public static Models.ColumnInfoModel Type(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Type;
            column.width = 60;
            column.minWidth = 60;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = string.Format("<img src='{0}' alt='{1}' title='{1}'/>", issue.TypeImage, Encoder.HtmlEncode(data));
            column.headerCssClass = "center no-width no-wrap";
            column.cssClass = "center no-width no-wrap edit-enabled";
            column.Attribute = ItemAttributeVisibility.Item;

            return column;
        }

        /// <summary>
        /// The date comes from issue.Revised in the current culture's short date form, whatever
        /// DateTime was passed.
        /// </summary>
        public static Models.ColumnInfoModel Revised(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, DateTime data)
        {
            column.name = ResourceKeys.Revised;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 110;
            column.minWidth = 70;
            column.maxWidth = 150;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = issue.Revised.ToShortDateString();
            column.Attribute = ItemAttributeVisibility.Revised;
            column.headerCssClass = "align-left no-width no-wrap";
            column.cssClass = "align-left no-width no-wrap read-only";

            return column;
        }

        /// <summary>
        /// Same as Revised, but for the creation date. It is tagged with the Added attribute.
        /// </summary>
        public static Models.ColumnInfoModel Created(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, DateTime data)
        {
            column.name = ResourceKeys.Created;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 110;
            column.minWidth = 70;
            column.maxWidth = 150;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = issue.Created.ToShortDateString();
            column.Attribute = ItemAttributeVisibility.Added;
            column.headerCssClass = "align-left no-width no-wrap";
            column.cssClass = "align-left no-width no-wrap read-only";

            return column;
        }

        /// <summary>
        /// Full culture-formatted date and time of the last revision, in a wider column than the
        /// date-only variant.
        /// </summary>
        public static Models.ColumnInfoModel RevisedTimestamp(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, DateTime data)
        {
            column.name = ResourceKeys.RevisedTimestamp;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 200;
            column.minWidth = 70;
            column.maxWidth = 300;
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Revised_Timestamp;
            column.FormattedData = issue.Revised.ToString();
            column.headerCssClass = "align-left";       
            column.cssClass = "align-left no-wrap read-only";

            return column;
        }

        /// <summary>
        /// Full culture-formatted date and time of creation, in a wider column than the date-only
        /// variant.
        /// </summary>
        public static Models.ColumnInfoModel CreatedTimestamp(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, DateTime data)
        {
            column.name = ResourceKeys.CreatedTimestamp;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 200;
            column.minWidth = 70;
            column.maxWidth = 300;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = issue.Created.ToString();
            column.Attribute = ItemAttributeVisibility.Added_Timestamp;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left no-wrap read-only";

            return column;
        }

        /// <summary>
        /// Time of day of the last revision, in the culture's long time form, with no date part.
        /// </summary>
        public static Models.ColumnInfoModel RevisedTime(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, DateTime data)
        {
            column.name = ResourceKeys.RevisedTime;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 200;
            column.minWidth = 70;
            column.maxWidth = 300;
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Revised_Time;
            column.FormattedData = issue.Revised.ToLongTimeString();
            column.headerCssClass = "align-left";
            column.cssClass = "align-left no-wrap read-only";

            return column;
        }

        /// <summary>
        /// Time of day of creation, in the culture's long time form, with no date part.
        /// </summary>
        public static Models.ColumnInfoModel CreatedTime(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, DateTime data)
        {
            column.name = ResourceKeys.CreatedTime;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 200;
            column.minWidth = 70;
            column.maxWidth = 300;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = issue.Created.ToLongTimeString();
            column.Attribute = ItemAttributeVisibility.Added_Time;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left no-wrap read-only";

            return column;
        }

        /// <summary>
        /// An unset ClosedDate gives an empty string rather than null, so the first overload's
        /// fallback never runs for this column.
        /// </summary>
        public static Models.ColumnInfoModel ClosedDate(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, DateTime? data)
        {
            column.name = ResourceKeys.ClosedDate;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 110;
            column.minWidth = 70;
            column.maxWidth = 150;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = issue.ClosedDate.HasValue ? issue.ClosedDate.Value.ToShortDateString() : string.Empty;
            column.Attribute = ItemAttributeVisibility.Closed;
            column.headerCssClass = "align-left no-width no-wrap";
            column.cssClass = "align-left no-width no-wrap read-only";

            return column;
        }

        /// <summary>
        /// Same rule as ClosedDate: short date when set, empty string otherwise.
        /// </summary>
        public static Models.ColumnInfoModel ResolvedDate(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, DateTime? data)
        {
            column.name = ResourceKeys.ResolvedDate;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 110;
            column.minWidth = 70;
            column.maxWidth = 150;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = issue.ResolvedDate.HasValue ? issue.ResolvedDate.Value.ToShortDateString() : string.Empty;
            column.Attribute = ItemAttributeVisibility.Resolved;
            column.headerCssClass = "align-left no-width no-wrap";
            column.cssClass = "align-left no-width no-wrap read-only";

            return column;
        }

        /// <summary>
        /// Short date when set, empty string otherwise. Unlike the read-only date columns above,
        /// this one is edit-enabled.
        /// </summary>
        public static Models.ColumnInfoModel DueDate(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, DateTime? data)
        {
            column.name = ResourceKeys.DueDate;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 110;
            column.minWidth = 70;
            column.maxWidth = 150;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = issue.DueDate.HasValue ? issue.DueDate.Value.ToShortDateString() : string.Empty;
            column.Attribute = ItemAttributeVisibility.Due_Date;
            column.headerCssClass = "align-left no-width no-wrap";
            column.cssClass = "align-left no-width no-wrap edit-enabled";

            return column;
        }

        /// <summary>
        /// Short date when set, empty string otherwise. Like DueDate, it is edit-enabled.
        /// </summary>
        public static Models.ColumnInfoModel StartDate(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, DateTime? data)
        {
            column.name = ResourceKeys.StartDate;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 110;
            column.minWidth = 70;
            column.maxWidth = 150;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = issue.StartDate.HasValue ? issue.StartDate.Value.ToShortDateString() : string.Empty;
            column.Attribute = ItemAttributeVisibility.Start_Date;
            column.headerCssClass = "align-left no-width no-wrap";
            column.cssClass = "align-left no-width no-wrap edit-enabled";

            return column;
        }

        /// <summary>
        /// Draws a 50px progress box, with a green bar and the percentage centred on top. Resizing
        /// is off because the drawing assumes that fixed width.
        /// </summary>
        public static Models.ColumnInfoModel PercentComplete(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, int data)
        {
            column.name = ResourceKeys.Progress;
            column.width = 50;
            column.resizable = false;
            column.formatter = "GraphicalPercentCompleteCellFormatter";
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Percent_Complete;
            column.headerCssClass = "align-left no-width no-wrap";
            column.cssClass = "align-left no-width no-wrap edit-enabled";
            // Integer division sets the bar width. At 75 percent the bar is 37px, and at 100
            // percent it fills all 50px.
            column.FormattedData = string.Format("<div style='position: relative; border: 1px solid #e2e0e0; width:50px;'><div style='position: absolute; top: 0; left: 0; height: 100%; width:{0}px; background-color:#33cc33;'></div><div style='text-align: center; position: relative;width:50px;'>{1}%</div></div>", issue.Entity.PercentComplete / 2, issue.Entity.PercentComplete);  //max half pixel for 100% (50/2)

            return column;
        }

        /// <summary>
        /// Sets no FormattedData, so the client-side CommentsFormatter, or the raw-value fallback
        /// in the first overload, supplies the cell.
        /// </summary>
        public static Models.ColumnInfoModel LastComment(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Comment;
            column.width = 32;
            column.minWidth = 30;
            column.resizable = false;
            column.sortable = false;
            column.formatter = "CommentsFormatter";
            column.editor = "CommentEditor";
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Comments;
            column.headerCssClass = "align-left no-width no-wrap";
            column.cssClass = "align-left no-width no-wrap read-only";

            return column;
        }

        /// <summary>
        /// Shows the comment count followed by a localized word. Exactly one comment uses the
        /// singular resource and any other positive count uses the plural.
        /// </summary>
        public static Models.ColumnInfoModel Comments(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, List<IssueCommentDto> data)
        {
            column.name = ResourceKeys.Comments;
            column.width = 32;
            column.minWidth = 30;
            column.resizable = false;
            column.sortable = false;
            column.formatter = "CommentsFormatter";
            column.editor = "CommentEditor";
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Comments;
            column.headerCssClass = "align-left no-width no-wrap";
            column.cssClass = "align-left no-width no-wrap comments read-only";

            // issue.Comments must be non-null. Zero comments give an empty cell rather than "0
            // Comments".
            if (issue.Comments.Count > 0)
            {
                // The word is resolved here through the card taxonomy and the user's language, not
                // left to NeedTranslating, because it sits inside the cell text.
                column.FormattedData = string.Format("{0} {1}", issue.Comments.Count, userContext.ResourceManager.GetResource(userContext.Card.CardData.Taxonomy, userContext.User.Entity.Language, issue.Comments.Count == 1 ? ResourceKeys.Comment : ResourceKeys.Comments));
            }
            else
            {
                column.FormattedData = string.Empty;
            }

            return column;
        }

        /// <summary>
        /// Sets layout only. The cell text comes from the first overload's fallback encoding of the
        /// EstimatedEffort value.
        /// </summary>
        public static Models.ColumnInfoModel EstimatedEffort(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data) 
        {
            column.name = ResourceKeys.Estimated;
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Estimated_Effort;
            column.headerCssClass = "align-left no-width no-wrap";
            column.cssClass = "align-left no-width no-wrap edit-enabled";

            return column;
        }

        /// <summary>
        /// Sets layout only, capped at 100px wide. The text comes from the fallback encoding of the
        /// ComponentNames value.
        /// </summary>
        public static Models.ColumnInfoModel ComponentNames(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Components;
            column.sortable = true;
            column.maxWidth = 100;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Components;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left edit-enabled";

            return column;
        }

        /// <summary>
        /// Sets layout only. The text comes from the fallback encoding of the property value, when
        /// one exists.
        /// </summary>
        public static Models.ColumnInfoModel AffectedVersionNumbers(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data )
        {
            column.name = ResourceKeys.AffectedVersions;
            column.sortable = true;
            column.maxWidth = 100;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Affected_Versions;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left edit-enabled";

            return column;
        }

        /// <summary>
        /// Unlike most handlers, this one uses the passed value rather than reading the issue.
        /// </summary>
        public static Models.ColumnInfoModel Description(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Description;
            column.sortable = true;
            column.maxWidth = 100;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Description;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left edit-enabled";
            // The description is stored as HTML (script tags removed) and shows as the item page
            // shows it.
            if (data != null) column.FormattedData = data;

            return column;
        }

        /// <summary>
        /// Sets layout only. The cell text comes from the first overload's encoding fallback, when
        /// the property value is non-null.
        /// </summary>
        public static Models.ColumnInfoModel FixedInVersion(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.FixedInVersion;
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Fixed_Versions;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left edit-enabled";

            return column;
        }

        /// <summary>
        /// Shows issue.Age as a culture-formatted number and ignores the passed int.
        /// </summary>
        public static Models.ColumnInfoModel Age(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, int data)
        {
            column.name = ResourceKeys.Age;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 110;
            column.minWidth = 70;
            column.maxWidth = 150;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = issue.Age.ToString();
            column.Attribute = ItemAttributeVisibility.Age;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left read-only";

            return column;
        }

        /// <summary>
        /// Shows issue.Repeated as is. When it is null, the first overload's fallback reads the
        /// same null property and leaves the cell empty.
        /// </summary>
        public static Models.ColumnInfoModel Repeated(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Repeat;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 110;
            column.minWidth = 70;
            column.maxWidth = 150;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = issue.Repeated;
            column.Attribute = ItemAttributeVisibility.Repeated;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left edit-enabled";

            return column;
        }

        /// <summary>
        /// Shows issue.ExcessTime text as is, in a read-only cell.
        /// </summary>
        public static Models.ColumnInfoModel ExcessTime(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.ExcessTime;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 110;
            column.minWidth = 70;
            column.maxWidth = 150;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = issue.ExcessTime;
            column.Attribute = ItemAttributeVisibility.Excess_Time;
            column.headerCssClass = "align-left no-width";
            column.cssClass = "align-left no-width read-only";

            return column;
        }

        /// <summary>
        /// Shows issue.RemainingTime text as is, in a read-only cell.
        /// </summary>
        public static Models.ColumnInfoModel RemainingTime(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Remaining;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 110;
            column.minWidth = 70;
            column.maxWidth = 150;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = issue.RemainingTime;
            column.Attribute = ItemAttributeVisibility.Remaining_Time;
            column.headerCssClass = "align-left no-width";
            column.cssClass = "align-left no-width read-only";

            return column;
        }

        /// <summary>
        /// Shows issue.TimeLogged text as is, in a read-only cell.
        /// </summary>
        public static Models.ColumnInfoModel TimeLogged(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Logged;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 110;
            column.minWidth = 70;
            column.maxWidth = 150;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = issue.TimeLogged;
            column.Attribute = ItemAttributeVisibility.Time_Logged;
            column.headerCssClass = "align-left no-width";
            column.cssClass = "align-left no-width read-only";

            return column;
        }

        /// <summary>
        /// Shows issue.Votes as a culture-formatted number and ignores the passed int.
        /// </summary>
        public static Models.ColumnInfoModel Votes(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, int data)
        {
            column.name = ResourceKeys.Votes;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 110;
            column.minWidth = 70;
            column.maxWidth = 150;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = issue.Votes.ToString();
            column.Attribute = ItemAttributeVisibility.Votes;
            column.headerCssClass = "align-left no-width";
            column.cssClass = "align-left no-width read-only";

            return column;
        }

        /// <summary>
        /// Shows issue.Visibility text as is, in an editable cell.
        /// </summary>
        public static Models.ColumnInfoModel Visibility(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Visibility;
            column.formatter = "DateFormatter";
            column.editor = "DateCellEditor";
            column.width = 110;
            column.minWidth = 70;
            column.maxWidth = 150;
            column.sortable = true;
            column.NeedTranslating = true;
            column.FormattedData = issue.Visibility;
            column.Attribute = ItemAttributeVisibility.Visibility;
            column.headerCssClass = "align-left no-width";
            column.cssClass = "align-left no-width edit-enabled";

            return column;
        }

        /// <summary>
        /// The value parameter is typed object, so any property value or null binds without an
        /// argument error. A missing SLA gives an empty cell.
        /// </summary>
        public static Models.ColumnInfoModel SLA(Models.ColumnInfoModel column, UserContext userContext, IssueDto issue, object data)
        {
            column.name = ResourceKeys.SLA;
            column.width = 80;
            column.sortable = false;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.SLA;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left read-only";
            column.FormattedData = issue.SLA == null ? string.Empty : Encoder.HtmlEncode(issue.SLA.Name);

            return column;
        }

        /// <summary>
        /// Starting settings for every column. The column name becomes both id and field, so the
        /// client grid binds the cell to a data member of that name unless a handler overrides it,
        /// as Selector does. The maxWidth of 0 and the empty formatter and editor names are the
        /// values a handler replaces when it needs limits or client-side rendering.
        /// </summary>
        static ColumnInfoModel DefaultInfo(string property)
        {
            return new ColumnInfoModel
            {
                id = property,
                name = string.Empty,
                field = property,
                width = 50,
                sortDirection = 0,
                minWidth = 30,
                maxWidth = 0,
                cssClass = "edit-enabled",
                headerCssClass = string.Empty,
                formatter = string.Empty,
                editor = string.Empty,
                validator = string.Empty,
                behaviour = string.Empty,
                resizable = true,
                selectable = false,
                unselectable = false,
                sortable = false
            };
        }
    }
}
