/*
 * Builds a ColumnInfoModel that describes one issue column for export: its header resource key,
 * visibility attribute, display text and, for dates and numbers, a typed raw value. The
 * three-argument FormatColumn reads the IssueDto property named by the column through reflection
 * and passes its value to the second overload. That overload looks up a public static method of
 * this class with the same name and invokes it with fresh defaults from DefaultInfo. Each such
 * handler sets the header name and returns the same object it was given. When no handler exists,
 * or a handler leaves FormattedData null, the first overload falls back to the raw value's
 * ToString.
 */
namespace Solvalix.Gemini.Infrastructure.Formatters
{
    using Solvalix.Foundation.Commons.Enums;
    using Solvalix.Foundation.Commons.Extensions;
    using Solvalix.Gemini.Commons.Dto;
    using Solvalix.Gemini.Commons.Entity;
    using static Solvalix.Gemini.Commons.Constants;
    using Solvalix.Gemini.Commons.Permissions;
    using Solvalix.Gemini.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Solvalix.Gemini.Infrastructure.Helpers;
    using Microsoft.Security.Application;
    using Solvalix.Gemini.Commons;

    /// <summary>
    /// Handlers are found by name at run time, so a handler's name must match both the column
    /// string and the IssueDto property it formats. It must also stay public and static with the
    /// parameter list (ColumnInfoModel, UserContext, IssueDto, value). Renaming one silently drops
    /// that column back to DefaultInfo.
    /// </summary>
    public static class ExcelDataFormatter
    {
        /// <summary>
        /// Expects a non-null issue, because the property lookup starts from issue.GetType(). The
        /// lookup uses the runtime type, so properties declared on a subclass of IssueDto are found
        /// too.
        /// </summary>
        public static ColumnInfoModel FormatColumn(UserContext userContext, IssueDto issue, string column)
        {
            // GetProperty matches names case-sensitively, so a column "title" finds no property
            // while "Title" does. The method lookup below is case-sensitive in the same way, so
            // "title" ends in plain DefaultInfo.
            var p = issue.GetType().GetProperty(column);

            // A column that names no property is formatted from no data, as on the screen.
            var rawData = p == null ? null : p.GetValue(issue, null);

            // The raw value travels as object, and Invoke must convert it to the handler's fourth
            // parameter type. A property whose type does not fit that parameter makes Invoke throw
            // ArgumentException.
            var value = ExcelDataFormatter.FormatColumn(userContext, issue, rawData, column);

            // This is the fallback for DefaultInfo, which never sets FormattedData, and for
            // handlers that skip it. LastComment always leaves it unset, and OriginatorData leaves
            // it unset in the Plan case with one value or none. A null raw value leaves
            // FormattedData as the handler left it.
            if (value.FormattedData == null && rawData != null)
            {
                value.FormattedData = rawData.ToString();
            }
            return value;
        }
        /// <summary>
        /// Can also be called directly with data obtained elsewhere, as long as the data fits the
        /// handler's value parameter. A blank or whitespace column, or one with no public method of
        /// that name, returns DefaultInfo with an empty header name.
        /// </summary>
        public static ColumnInfoModel FormatColumn(UserContext userContext, IssueDto issue, object data, string column)
        {
            if (!string.IsNullOrWhiteSpace(column))
            {
                // GetMethod without binding flags searches public methods only, so the private
                // DefaultInfo is never reachable as a column handler.
                var method = typeof(ExcelDataFormatter).GetMethod(column);
                if (method != null)
                {
                    // Handlers dereference issue, so a null issue is replaced by an empty IssueDto
                    // before invoking.
                    if (issue == null)
                    {
                        issue = new IssueDto();
                    }
                    // The argument order must match every handler's signature: the default column
                    // first, then user context, issue and the raw value. A new DefaultInfo is
                    // built on each call, so a handler can change it without affecting any other
                    // column.
                    object[] parameters = { ExcelDataFormatter.DefaultInfo(column), userContext, issue, data };
                    // The null target works because every handler is static. The `as` cast relies
                    // on handlers returning ColumnInfoModel; any other return type would come back
                    // as null.
                    return method.Invoke(null, parameters) as ColumnInfoModel;
                }
            }
            return ExcelDataFormatter.DefaultInfo(column);
        }

        /// <summary>
        /// Supplies the baseline every handler starts from: an empty header name until a handler
        /// sets a resource key, width 50 with a minimum of 30, and maxWidth 0. It also sets
        /// ascending sort direction stored as int, resizable but not sortable, and FieldType
        /// String. Handlers override only the fields they need, and FormattedData and RawValue are
        /// not set here.
        /// </summary>
        private static ColumnInfoModel DefaultInfo(string property)
        {
            return new ColumnInfoModel()
            {
                id = property,
                name = string.Empty,
                field = property,
                width = 50,
                sortDirection = (int)SortDirection.Ascending,
                minWidth = 30,
                maxWidth = 0,
                cssClass = string.Empty,
                headerCssClass = string.Empty,
                formatter = string.Empty,
                editor = string.Empty,
                validator = string.Empty,
                behaviour = string.Empty,
                resizable = true,
                selectable = false,
                unselectable = false,
                sortable = false,
                FieldType=FieldType.String
            };
        }

        /// <summary>
        /// Passes the key text through as FormattedData and puts the issue page URL into cssClass.
        /// The URL is built from the issue plus the context's card id and Url, so userContexct and
        /// its Card must be non-null.
        /// </summary>
        public static ColumnInfoModel IssueKey(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Item;
            column.FormattedData = data;
            column.Attribute = ItemAttributeVisibility.Identity;
            column.cssClass = NavigationHelper.GetIssuePageUrl(issue, userContexct.Card.Id, userContexct.Url);

            return column;
        }

        /// <summary>
        /// Ignores data and reads the name from issue.Project, so issue.Project must be set.
        /// </summary>
        public static ColumnInfoModel ProjectName(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Project;
            column.FormattedData = issue.Project.Name;
            column.Attribute = ItemAttributeVisibility.ProjectName;
            column.NeedTranslating = true;

            return column;
        }

        /// <summary>
        /// Like ProjectName, takes the code from issue.Project instead of data.
        /// </summary>
        public static ColumnInfoModel ProjectCode(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.ProjectCode;
            column.FormattedData = issue.Project.Code;
            column.Attribute = ItemAttributeVisibility.ProjectCode;
            column.NeedTranslating = true;

            return column;
        }

        public static ColumnInfoModel Reporter(ColumnInfoModel column, UserContext userContext, IssueDto issue, string data)
        {
            column.name = ResourceKeys.ReportedBy;
            column.Attribute = ItemAttributeVisibility.Reported;
            column.NeedTranslating = true;

            // For the ReportedBy value -2 the name comes from IssueHelper.GetSourceFullname. When
            // that result fails HasValue it falls back to issue.Reporter, which every other
            // ReportedBy value uses directly.
            if (issue.Entity.ReportedBy == -2)
            {
                var fullname = IssueHelper.GetSourceFullname(userContext, issue);
                if (fullname.HasValue())
                {
                    column.FormattedData = fullname;
                }
                else
                {
                    column.FormattedData = issue.Reporter;
                }
            }
            else
            {
                column.FormattedData = issue.Reporter;
            }
            return column;
        }

        /// <summary>
        /// Derives display text from the originator string according to OriginatorType. The guard
        /// tests the DTO's OriginatorData, while each case reads issue.Entity.OriginatorData. When
        /// the guard fails nothing is set, and the three-argument FormatColumn supplies the raw
        /// text.
        /// </summary>
        public static ColumnInfoModel OriginatorData(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Source;
            column.Attribute = ItemAttributeVisibility.Extended;
            column.NeedTranslating = true;

            if (issue.OriginatorData.HasValue())
            {
                switch (issue.Entity.OriginatorType)
                {
                    case IssueOriginatorType.Facebook:
                        column.FormattedData = issue.Entity.OriginatorData;
                        break;
                    case IssueOriginatorType.Plan:
                        // If ToIntList yields the values 12 and 34, the text is PLAN-12, built
                        // from the first value only. With a single value or none, FormattedData
                        // stays unset.
                        var values = issue.Entity.OriginatorData.ToIntList('|', true);
                        if (values.Count > 1)
                        {
                            column.FormattedData = string.Format("PLAN-{0}", values[0]);
                        }
                        break;
                    default:
                        // Any other originator type shows only the segment after the last '|':
                        // "a|b|c" gives "c", and "a|" gives an empty string. A string without '|'
                        // is shown whole.
                        if (issue.Entity.OriginatorData.HasValue() && issue.Entity.OriginatorData.Contains("|"))
                        {
                            var values2 = issue.Entity.OriginatorData.Split('|');
                            column.FormattedData = values2.Last();
                        }
                        else
                        {
                            column.FormattedData = issue.Entity.OriginatorData;
                        }
                        break;
                }
            }

            return column;
        }

        public static ColumnInfoModel ResourceNames(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Resources;
            column.FormattedData = issue.ResourceNames;
            column.Attribute = ItemAttributeVisibility.Assigned;
            column.NeedTranslating = true;
            return column;
        }

        /// <summary>
        /// Takes the title from issue.Entity rather than data and HTML-encodes it, so issue.Entity
        /// must be set. The null check only matters for direct calls, since FormatColumn
        /// substitutes an empty IssueDto for null.
        /// </summary>
        public static ColumnInfoModel Title(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Title;
            column.Attribute = ItemAttributeVisibility.Title;
            column.NeedTranslating = true;

            if (issue != null)
            {
                // For example, "a < b & c" becomes "a &lt; b &amp; c" in FormattedData.
                column.FormattedData = Encoder.HtmlEncode(issue.Entity.Title);

            }
            return column;
        }

        /// <summary>
        /// Status, Priority, Severity, Resolution and Type pass the incoming data straight through
        /// as text. Only their header key and attribute differ.
        /// </summary>
        public static ColumnInfoModel Status(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Status;
            column.FormattedData = data;
            column.Attribute = ItemAttributeVisibility.Status;
            column.NeedTranslating = true;
            return column;
        }

        public static ColumnInfoModel Priority(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Priority;
            column.FormattedData = data;
            column.Attribute = ItemAttributeVisibility.Priority;
            column.NeedTranslating = true;
            return column;
        }

        public static ColumnInfoModel Severity(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Severity;
            column.FormattedData = data;
            column.Attribute = ItemAttributeVisibility.Severity;
            column.NeedTranslating = true;
            return column;
        }

        public static ColumnInfoModel Resolution(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Resolution;
            column.FormattedData = data;
            column.Attribute = ItemAttributeVisibility.Resolution;
            column.NeedTranslating = true;
            return column;
        }

        public static ColumnInfoModel Type(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Type;
            column.FormattedData = data;
            column.Attribute = ItemAttributeVisibility.Type;
            column.NeedTranslating = true;
            return column;
        }

        /// <summary>
        /// Revised and the two handlers after it read issue.Revised rather than data and format it
        /// with the current culture's short date, long time or full ToString pattern. Only this one
        /// keeps the DateTime itself as RawValue. RevisedTime and RevisedTimestamp store the
        /// formatted string as RawValue while still marking FieldType Date.
        /// </summary>
        public static ColumnInfoModel Revised(ColumnInfoModel column, UserContext userContexct, IssueDto issue, DateTime data)
        {
            column.name = ResourceKeys.Revised;
            column.FormattedData = issue.Revised.ToShortDateString();
            column.Attribute = ItemAttributeVisibility.Revised;
            column.NeedTranslating = true;
            column.RawValue = issue.Revised;
            column.FieldType = FieldType.Date;
            return column;
        }

        public static ColumnInfoModel RevisedTime(ColumnInfoModel column, UserContext userContexct, IssueDto issue, DateTime data)
        {
            column.name = ResourceKeys.RevisedTime;
            column.FormattedData = issue.Revised.ToLongTimeString();
            column.Attribute = ItemAttributeVisibility.RevisedTime;
            column.NeedTranslating = true;
            column.RawValue = issue.Revised.ToLongTimeString();
            column.FieldType = FieldType.Date;
            return column;
        }

        public static ColumnInfoModel RevisedTimestamp(ColumnInfoModel column, UserContext userContexct, IssueDto issue, DateTime data)
        {
            column.name = ResourceKeys.RevisedTimestamp;
            column.FormattedData = issue.Revised.ToString();
            column.Attribute = ItemAttributeVisibility.RevisedTimestamp;
            column.NeedTranslating = true;
            column.RawValue = issue.Revised.ToString();
            column.FieldType = FieldType.Date;
            return column;
        }

        /// <summary>
        /// Mirrors Revised: short-date text with the DateTime kept as RawValue.
        /// </summary>
        public static ColumnInfoModel Created(ColumnInfoModel column, UserContext userContexct, IssueDto issue, DateTime data)
        {
            column.name = ResourceKeys.Created;
            column.FormattedData = issue.Created.ToShortDateString();
            column.Attribute = ItemAttributeVisibility.Created;
            column.NeedTranslating = true;
            column.FieldType = FieldType.Date;
            column.RawValue = issue.Created;
            return column;
        }

        /// <summary>
        /// FormattedData comes from issue.Created, while RawValue comes from issue.CreatedTime,
        /// both as long time strings.
        /// </summary>
        public static ColumnInfoModel CreatedTime(ColumnInfoModel column, UserContext userContexct, IssueDto issue, DateTime data)
        {
            column.name = ResourceKeys.CreatedTime;
            column.FormattedData = issue.Created.ToLongTimeString();
            column.Attribute = ItemAttributeVisibility.CreatedTime;
            column.NeedTranslating = true;
            column.FieldType = FieldType.Date;
            column.RawValue = issue.CreatedTime.ToLongTimeString();
            return column;
        }

        public static ColumnInfoModel CreatedTimestamp(ColumnInfoModel column, UserContext userContexct, IssueDto issue, DateTime data)
        {
            column.name = ResourceKeys.CreatedTimestamp;
            column.FormattedData = issue.Created.ToString();
            column.Attribute = ItemAttributeVisibility.CreatedTimestamp;
            column.NeedTranslating = true;
            column.FieldType = FieldType.Date;
            column.RawValue = issue.Created.ToString();
            return column;
        }

        /// <summary>
        /// Closed, resolved, due and start dates are nullable. A missing ClosedDate gives an empty
        /// string as text and null as RawValue, instead of a date string.
        /// </summary>
        public static ColumnInfoModel ClosedDate(ColumnInfoModel column, UserContext userContexct, IssueDto issue, DateTime? data)
        {
            column.name = ResourceKeys.ClosedDate;
            column.FormattedData = issue.ClosedDate.HasValue ? issue.ClosedDate.Value.ToShortDateString() : string.Empty;
            column.Attribute = ItemAttributeVisibility.ClosedDate;
            column.NeedTranslating = true;
            column.FieldType = FieldType.Date;
            column.RawValue = issue.ClosedDate;
            return column;
        }

        public static ColumnInfoModel ResolvedDate(ColumnInfoModel column, UserContext userContexct, IssueDto issue, DateTime? data)
        {
            column.name = ResourceKeys.ResolvedDate;
            column.FormattedData = issue.ResolvedDate.HasValue ? issue.ResolvedDate.Value.ToShortDateString() : string.Empty;
            column.Attribute = ItemAttributeVisibility.ResolvedDate;
            column.NeedTranslating = true;
            column.FieldType = FieldType.Date;
            column.RawValue = issue.ResolvedDate;
            return column;
        }

        public static ColumnInfoModel DueDate(ColumnInfoModel column, UserContext userContexct, IssueDto issue, DateTime? data)
        {
            column.name = ResourceKeys.DueDate;
            column.FormattedData = issue.DueDate.HasValue ? issue.DueDate.Value.ToShortDateString() : string.Empty;
            column.Attribute = ItemAttributeVisibility.DueDate;
            column.NeedTranslating = true;
            column.FieldType = FieldType.Date;
            column.RawValue = issue.DueDate;
            return column;
        }

        public static ColumnInfoModel StartDate(ColumnInfoModel column, UserContext userContexct, IssueDto issue, DateTime? data)
        {
            column.name = ResourceKeys.StartDate;
            column.FormattedData = issue.StartDate.HasValue ? issue.StartDate.Value.ToShortDateString() : string.Empty;
            column.Attribute = ItemAttributeVisibility.StartDate;
            column.NeedTranslating = true;
            column.FieldType = FieldType.Date;
            column.RawValue = issue.StartDate;
            return column;
        }

        /// <summary>
        /// The text comes from issue.Entity.PercentComplete, while RawValue comes from
        /// issue.PercentComplete.
        /// </summary>
        public static ColumnInfoModel PercentComplete(ColumnInfoModel column, UserContext userContexct, IssueDto issue, int data)
        {
            column.name = ResourceKeys.Progress;
            column.FormattedData = issue.Entity.PercentComplete.ToString();
            column.Attribute = ItemAttributeVisibility.Progress;
            column.NeedTranslating = true;
            column.FieldType = FieldType.Number;
            column.RawValue = issue.PercentComplete;
            return column;
        }

        /// <summary>
        /// Sets no FormattedData, so the three-argument FormatColumn fills it from the LastComment
        /// property's ToString. RawValue keeps the same property, marked as HTML.
        /// </summary>
        public static ColumnInfoModel LastComment(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Comment;
            column.Attribute = ItemAttributeVisibility.Comments;
            column.Attribute = ItemAttributeVisibility.Comments;
            column.NeedTranslating = true;
            column.FieldType = FieldType.Html;
            column.RawValue = issue.LastComment;
            return column;
        }

        /// <summary>
        /// Shows a count with a localised noun rather than the comment text. One comment gives "1"
        /// followed by the Comment resource, three give "3" followed by the Comments resource, and
        /// zero gives an empty string. The resource is looked up for the card's taxonomy and the
        /// user's language. issue.Comments must be non-null because its Count is read.
        /// </summary>
        public static ColumnInfoModel Comments(ColumnInfoModel column, UserContext userContexct, IssueDto issue, List<IssueCommentDto> data)
        {
            column.name = ResourceKeys.Comments;
            column.Attribute = ItemAttributeVisibility.Comments;
            column.NeedTranslating = true;
            column.FieldType = FieldType.Html;
            column.RawValue = issue.Comments;
            if (issue.Comments.Count > 0)
            {
                column.FormattedData = string.Format("{0} {1}", issue.Comments.Count, userContexct.ResourceManager.GetResource(userContexct.Card.CardData.Taxonomy, userContexct.User.Entity.Language,
                        (issue.Comments.Count == 1 ? ResourceKeys.Comment : ResourceKeys.Comments), Resourcing.Record));
            }
            else
            {
                column.FormattedData = string.Empty;
            }
            return column;
        }

        /// <summary>
        /// EstimatedEffort, ComponentNames, AffectedVersionNumbers and FixedInVersion pass data
        /// through unchanged as text.
        /// </summary>
        public static ColumnInfoModel EstimatedEffort(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Estimated;
            column.FormattedData = data;
            column.Attribute = ItemAttributeVisibility.Estimated;
            column.NeedTranslating = true;
            return column;
        }

        public static ColumnInfoModel ComponentNames(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Components;
            column.FormattedData = data;
            column.Attribute = ItemAttributeVisibility.Components;
            column.NeedTranslating = true;
            return column;
        }

        public static ColumnInfoModel AffectedVersionNumbers(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.AffectedVersions;
            column.FormattedData = data;
            column.Attribute = ItemAttributeVisibility.AffectedVersions;
            column.NeedTranslating = true;
            return column;
        }

        /// <summary>
        /// Keeps data both as text and as RawValue and marks it HTML; unlike Title, it is not
        /// encoded here.
        /// </summary>
        public static ColumnInfoModel Description(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Description;
            column.FormattedData = data;
            column.Attribute = ItemAttributeVisibility.Detail;
            column.NeedTranslating = true;
            column.FieldType = FieldType.Html;
            column.RawValue = data;
            return column;
        }

        public static ColumnInfoModel FixedInVersion(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.FixedInVersion;
            column.FormattedData = data;
            column.Attribute = ItemAttributeVisibility.FixedInVersion;
            column.NeedTranslating = true;
            return column;
        }

        /// <summary>
        /// Age, Votes and Points read the number from issue rather than data. Each keeps the number
        /// as RawValue next to its ToString text.
        /// </summary>
        public static ColumnInfoModel Age(ColumnInfoModel column, UserContext userContexct, IssueDto issue, int data)
        {
            column.name = ResourceKeys.Age;
            column.FormattedData = issue.Age.ToString();
            column.Attribute = ItemAttributeVisibility.Age;
            column.NeedTranslating = true;
            column.FieldType = FieldType.Number;
            column.RawValue = issue.Age;
            return column;
        }

        /// <summary>
        /// Repeated, ExcessTime, RemainingTime, TimeLogged and Visibility copy an issue string
        /// property into FormattedData and ignore data.
        /// </summary>
        public static ColumnInfoModel Repeated(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Repeat;
            column.FormattedData = issue.Repeated;
            column.Attribute = ItemAttributeVisibility.Repeat;
            column.NeedTranslating = true;
            return column;
        }

        public static ColumnInfoModel ExcessTime(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.ExcessTime;
            column.FormattedData = issue.ExcessTime;
            column.Attribute = ItemAttributeVisibility.ExcessTime;
            column.NeedTranslating = true;
            return column;
        }

        public static ColumnInfoModel RemainingTime(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Remaining;
            column.FormattedData = issue.RemainingTime;
            column.Attribute = ItemAttributeVisibility.RemainingTime;
            column.NeedTranslating = true;
            return column;
        }

        public static ColumnInfoModel TimeLogged(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Logged;
            column.FormattedData = issue.TimeLogged;
            column.Attribute = ItemAttributeVisibility.TimeLogged;
            column.NeedTranslating = true;
            return column;
        }

        public static ColumnInfoModel Votes(ColumnInfoModel column, UserContext userContexct, IssueDto issue, int data)
        {
            column.name = ResourceKeys.Votes;
            column.FormattedData = issue.Votes.ToString();
            column.Attribute = ItemAttributeVisibility.Votes;
            column.NeedTranslating = true;
            column.FieldType = FieldType.Number;
            column.RawValue = issue.Votes;
            return column;
        }

        public static ColumnInfoModel Visibility(ColumnInfoModel column, UserContext userContexct, IssueDto issue, string data)
        {
            column.name = ResourceKeys.Visibility;
            column.FormattedData = issue.Visibility;
            column.Attribute = ItemAttributeVisibility.Visibility;
            column.NeedTranslating = true;
            return column;
        }

        public static ColumnInfoModel Points(ColumnInfoModel column, UserContext userContexct, IssueDto issue, int data)
        {
            column.name = ResourceKeys.Points;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Points;
            column.FormattedData = issue.Points.ToString();
            column.FieldType = FieldType.Number;
            column.RawValue = issue.Points;
            return column;
        }

        /// <summary>
        /// The only handler that makes its column sortable, widens it to 80 and left-aligns header
        /// and cells. The text appends "m" to issue.Elapsed, so 45 becomes "45m", while RawValue
        /// keeps the number.
        /// </summary>
        public static ColumnInfoModel Elapsed(ColumnInfoModel column, UserContext userContext, IssueDto issue, long data)
        {
            column.name = ResourceKeys.Elapsed;
            column.width = 80;
            column.sortable = true;
            column.NeedTranslating = true;
            column.Attribute = ItemAttributeVisibility.Elapsed;
            column.headerCssClass = "align-left";
            column.cssClass = "align-left";
            column.FormattedData = string.Format("{0}m", issue.Elapsed);
            column.FieldType = FieldType.Number;
            column.RawValue = issue.Elapsed;
            return column;
        }
    }
}
