/*
 * Builds the view model for an issue page and offers small helpers for originator text and issue
 * keys. GetModel fills the caller's ViewIssueModel with permission flags, then collects the
 * standard attributes and inline custom fields the controller lets the user see, adds app
 * attribute widgets, sorts them all by screen order and renders each one into one sidebar HTML
 * string. It then renders the content sections (comments, custom fields, history, source control,
 * time entries, watchers) through partial views that read the same model, merges in content
 * widgets by screen order, and concatenates the result. Last it stores per-attribute visibility
 * flags, SLA state text and the originator source link. The static helpers turn OriginatorData
 * into display HTML and pull the numeric id out of key strings.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Web.Mvc.Razor;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using MvcMiniProfiler;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using Solvalix.Gemini.Contracts.Business;
using HttpPostedFileBase = System.Web.HttpPostedFileBase;
using SelectListItem = System.Web.Mvc.SelectListItem;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
/// <summary>
/// Holds only static methods and no state; every input comes in as a parameter, and GetModel also
/// reads GeminiApp and AppManager.Instance.
/// </summary>
public class IssueHelper
    {
        /// <summary>
        /// Fills the model passed in and returns that same instance, so the caller's object is
        /// changed in place. The order of steps matters: model.Issue, Groups, TimeTypes and the
        /// other lists are set before any partial view is rendered, because those views read the
        /// model. The issue is changed as well: link qualifiers are applied, hidden custom fields
        /// are removed, ContentCustomFields are reordered and history entries are formatted.
        /// </summary>
        public static ViewIssueModel GetModel(IssueDto issue, ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext, IssueManager issueManager, MetaManager metaManager, BaseController controller, ViewIssueModel model)
        {
            // Runs first so that the issue data used by the partial views rendered below already
            // reflects the link qualifier.
            issueManager.ApplyLinkQualifier(issue);

            var profiler = MiniProfilerHelper.Current;

            var summaryProperties = new List<ViewItemAttribute>();

            // The three templates are fetched once and reused inside the loops; the first two are
            // used only outside medium trust, and the third is used for content widgets.
            var editorTemplate = cache.HtmlTemplates.Get(Templates.SidePaneAttribute, false);
            var editorWidgetTemplate = cache.HtmlTemplates.Get(Templates.SidePaneAttributeWidget, false);
            var editorContentWidgetTemplate = cache.HtmlTemplates.Get(Templates.ContentWidget, false);

            model.CanDeleteIssue = userContext.PermissionsManager.CanDeleteItem(issue);
            // An issue that has an AsOf value set can never be moved, even by a project admin.
            model.CanMoveIssue = !issue.AsOf.HasValue && userContext.PermissionsManager.IsInRole(issue.Project, Roles.Admin);
            model.CanEditIssue = userContext.PermissionsManager.CanEditItem(issue);
            model.CanUserVote = userContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.Votes, issue.Project, issue);

            // The vote lookup only runs when voting is visible; otherwise HasUserVoted stays null,
            // so the view can tell "not allowed" apart from "not voted".
            model.HasUserVoted = model.CanUserVote ? geminiContext.IssueVotes.GetIssueUser(issue.Id, userContext.User.Entity.Id) : null;
            model.CanUserSeeCommentVisibility = userContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.Visibility, issue.Project,issue);

            using (profiler.Step("Render props"))
            {
                // Each standard attribute below follows one pattern: skip it if the controller
                // hides it, take its ScreenOrder from the view layout, and use the enum name as
                // both Id and Attribute. The list order here does not matter, because the list is
                // sorted by ScreenOrder later.
                if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Type))
                {
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.Type) };
                    property.Title = controller.GetResource(ResourceKeys.Type);
                    property.Value = issue.Type;
                    // Type, priority, severity and status get an image from metaManager by entity
                    // id; the other attributes get an empty image.
                    property.Image = metaManager.GetTypeImage(issue.Entity.TypeId);
                    property.Id = ItemAttributeVisibility.Type.ToString();
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }

                if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Priority))
                {
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.Priority) };
                    property.Title = controller.GetResource(ResourceKeys.Priority);
                    property.Value = issue.Priority;
                    property.Image = metaManager.GetPriorityImage(issue.Entity.PriorityId);
                    property.Id = ItemAttributeVisibility.Priority.ToString();
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }

                if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Severity))
                {
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.Severity) };
                    property.Title = controller.GetResource(ResourceKeys.Severity);
                    property.Value = issue.Severity;
                    property.Image = metaManager.GetSeverityImage(issue.Entity.SeverityId);
                    property.Id = ItemAttributeVisibility.Severity.ToString();
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }

                if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Status))
                {
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.Status) };
                    property.Title = controller.GetResource(ResourceKeys.Status);
                    property.Value = issue.Status;
                    property.Image = metaManager.GetStatusImage(issue.Entity.StatusId);
                    property.Id = ItemAttributeVisibility.Status.ToString();
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }

                if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Resolution))
                {
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.Resolution) };
                    property.Title = controller.GetResource(ResourceKeys.Resolution);
                    property.Value = issue.Resolution;
                    // From Resolution onward no attribute has an icon, so Image is set to
                    // String.Empty rather than left unset.
                    property.Image = String.Empty;
                    property.Id = ItemAttributeVisibility.Resolution.ToString();
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }

                if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Resources))
                {
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.Resources) };
                    property.Title = controller.GetResource(ResourceKeys.Resources);
                    property.Value = issue.ResourceNames;
                    property.Image = String.Empty;
                    property.Id = ItemAttributeVisibility.Resources.ToString();
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }

                if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Component))
                {
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.Component) };
                    property.Title = controller.GetResource(ResourceKeys.Component);
                    property.Value = issue.ComponentNames;
                    property.Image = String.Empty;
                    property.Id = ItemAttributeVisibility.Component.ToString();
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }

                if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.FixedInVersion))
                {
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.FixedInVersion) };
                    property.Title = controller.GetResource(ResourceKeys.FixedInVersion);
                    property.Value = issue.FixedInVersion;
                    property.Image = String.Empty;
                    property.Id = ItemAttributeVisibility.FixedInVersion.ToString();
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }

                if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.AffectedVersion))
                {
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.AffectedVersion) };
                    property.Title = controller.GetResource(ResourceKeys.AffectedVersions);
                    property.Value = issue.AffectedVersionNumbers;
                    property.Image = String.Empty;
                    property.Id = ItemAttributeVisibility.AffectedVersion.ToString();
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }

                if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.StartDate))
                {
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.StartDate) };
                    property.Title = controller.GetResource(ResourceKeys.StartDate);
                    property.Value = issue.StartDateString;
                    property.Image = String.Empty;
                    property.Id = ItemAttributeVisibility.StartDate.ToString();
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }

                if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.DueDate))
                {
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.DueDate) };
                    property.Title = controller.GetResource(ResourceKeys.DueDate);
                    property.Value = issue.DueDateString;
                    property.Image = String.Empty;
                    property.Id = ItemAttributeVisibility.DueDate.ToString();
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }

                if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Visibility))
                {
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.Visibility) };
                    property.Title = controller.GetResource(ResourceKeys.Visibility);
                    property.Value = issue.Visibility;
                    property.Image = String.Empty;
                    property.Id = ItemAttributeVisibility.Visibility.ToString();
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }

                if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Repeat))
                {
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.Repeat) };
                    property.Title = controller.GetResource(ResourceKeys.Repeat);
                    property.Value = issue.Repeated;
                    property.Image = String.Empty;
                    property.Id = ItemAttributeVisibility.Repeat.ToString();
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }

                if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Votes))
                {
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.Votes) };
                    property.Title = controller.GetResource(ResourceKeys.Votes);
                    // Votes and Points are numeric, so they are turned into strings to fit the
                    // Value field shared by all attributes.
                    property.Value = issue.Votes.ToString();
                    property.Image = String.Empty;
                    property.Id = ItemAttributeVisibility.Votes.ToString();
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }

                if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Points))
                {
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.Points) };
                    property.Title = controller.GetResource(ResourceKeys.Points);
                    property.Value = issue.Points.ToString();
                    property.Image = String.Empty;
                    property.Id = ItemAttributeVisibility.Points.ToString();
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }

                // RemoveAll filters the list returned by issue.CustomFields in place, dropping
                // every field whose id the controller hides for viewing.
                var summaryModel = issue.CustomFields;
                summaryModel.RemoveAll(c => !controller.CanSeeItemCustom(ItemAction.View, c.Entity.CustomFieldId.ToString()));

                foreach (var field in issue.InlineCustomFields)
                {
                    // Inline custom fields are checked by their numeric id as a string, because
                    // custom fields use the same visibility and order lookups as the named
                    // attributes.
                    if (!controller.CanSeeItemCustom(ItemAction.View, field.Entity.CustomFieldId.ToString())) continue;
                        
                    var property = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, field.Entity.CustomFieldId.ToString()) };
                    property.Title = field.Title;
                    property.Value = field.FormattedData;
                    property.Image = String.Empty;
                    // The field type code decides the element id prefix and whether the value is
                    // written as raw HTML. A type "R" field with id 14 gets Id "vcf_14" and raw
                    // output; every other type gets "cf_14", and only "T", "Y" and "A" are raw.
                    if (field.Type == "R")
                    {
                        property.Id = "vcf_" + field.Entity.CustomFieldId;
                        property.HtmlRaw = true;
                    }
                    else
                    {
                        if (field.Type == "T" || field.Type == "Y" || field.Type == "A")
                            property.HtmlRaw = true;

                        property.Id = "cf_" + field.Entity.CustomFieldId;
                    }
                    property.Attribute = property.Id;
                    summaryProperties.Add(property);
                }
            }

            var data = new StringBuilder();

            // Read once so the whole loop takes the same rendering path: partial views under
            // medium trust, cached Razor templates otherwise.
            bool medium = GeminiApp.Config.MediumTrust;

            using (profiler.Step("Widget attributes"))
            {
                // Widget attributes are appended before sorting so that they interleave with the
                // standard fields. For example, a widget with order 3 lands between fields with
                // orders 2 and 5. List.Sort is not stable, so entries with equal ScreenOrder may
                // come out in any order.
                summaryProperties.AddRange(AppManager.Instance.ItemPaneAttributeWidgetsMarkup(controller, userContext, geminiContext, cache, issue));
                summaryProperties.Sort((x, y) => { return x.ScreenOrder.CompareTo(y.ScreenOrder); });

                foreach (var property in summaryProperties)
                {
                    // Widget attributes must be tested first and rendered with the widget
                    // template; all other entries use the plain attribute template.
                    if (property is ViewWidgetItemAttribute)
                    {
                        if (medium)
                            data.Append(BaseController.RenderPartialViewToString(controller, Templates.PartialSidePaneAttributeWidget, property));
                        else
                            data.Append(RazorCacheManager.Instance.Generate(null, Templates.SidePaneAttributeWidget, editorWidgetTemplate, property, userContext));
                    }
                    else
                    {
                        if (medium)
                            data.Append(BaseController.RenderPartialViewToString(controller, Templates.PartialSidePaneAttribute, property));
                        else
                            data.Append(RazorCacheManager.Instance.Generate(null, Templates.SidePaneAttribute, editorTemplate, property, userContext));
                    }
                }
            }

            // The model is filled here, before the content partials below are rendered, because
            // those views read Issue and the select lists from it.
            model.Issue = issue;
            // Marks the issue as pinned when any of the user's pinned entries has this issue's
            // entity id.
            model.HasPinnedItem = userContext.User.GetSettings().Pinned.Any(p => p.EntityId == issue.Entity.Id);
            // The sidebar HTML is copied out now because the same StringBuilder is cleared and
            // reused for the content sections.
            model.Attributes = data.ToString();
            // The group list is preselected with the comment visibility that the project defaults
            // give for this issue's type.
            model.Groups = new SelectList(GroupsHelper.GetUserSelectableGroups(userContext.User), "Key", "Value", new ProjectManager(issueManager).GetDefaults(issue.Project, issue.Entity.TypeId).Values.CommentVisibility);
            model.IssueLinkTypes = new SelectList(metaManager.LinkTypeGetAll(issue.Project.TemplateId), "Id", "Label");
            model.TimeTypes = new SelectList(metaManager.TimeTypeGetAll(issue.Project.TemplateId), "Id", "Label");

            var userManager = new UserManager(GeminiApp.Cache(), userContext, geminiContext);
            // The resource list holds the project's resources with the current user preselected.
            model.Resource = new SelectList(userManager.GetProjectResources(issue.Project.Id, false).Select(p => p.Entity).ToList(), "Id", "Fullname", userContext.User.Entity.Id);

            var contentWidgets = AppManager.Instance.ItemContentWidgetsMarkup(controller, userContext, geminiContext, cache, issue);
            var contentProperties = new List<ViewItemAttribute>();
            // trial is true for a trial or free licence; it controls only the watermark flags set
            // below.
            var trial = GeminiApp.LicenseSummary.IsGeminiTrial() || GeminiApp.GeminiLicense.IsFree;

            if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Comments))
            {
                // The comment watermark flag is set only when there are no comments; otherwise it
                // keeps whatever value the model already had.
                if (issue.Comments.Count == 0)
                    model.ShowCommentWatermark = trial;

                var field = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.Comments) };
                // The section body is rendered to HTML now and placed in Value, so the content
                // loop below appends it as it is.
                field.Value = BaseController.RenderPartialViewToString(controller, "~/Views/Item/IssueComments.cshtml", model);
                field.Image = String.Empty;
                field.Id = ItemAttributeVisibility.Comments.ToString();
                field.Attribute = field.Id;
                contentProperties.Add(field);
            }

            //order all custom fields
            if (issue.ContentCustomFields.Count > 0)
            {
                var fields = issue.ContentCustomFields;
                // Sorts ContentCustomFields in place by each field's screen order, and the view
                // receives that sorted list through model.ContentCustomFields. The whole block
                // takes the order of its first field: orders 5, 2, 9 sort to 2, 5, 9, so the block
                // gets ScreenOrder 2.
                fields.Sort((x, y) => { return controller.GetOrder(ItemAction.View, x.Entity.CustomFieldId.ToString()).CompareTo(controller.GetOrder(ItemAction.View, y.Entity.CustomFieldId.ToString())); });

                model.ContentCustomFields = fields;

                var field = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, fields[0].Entity.CustomFieldId.ToString()) };
                field.Value = BaseController.RenderPartialViewToString(controller, "~/Views/Item/IssueCustomFields.cshtml", model);
                field.Image = String.Empty;
                field.Id = ItemAttributeVisibility.CustomFields.ToString();
                field.Attribute = field.Id;
                contentProperties.Add(field);
            }

            if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.History))
            {
                // Audit entries must be formatted before the history partial is rendered, because
                // the view reads the formatted entries.
                foreach (var entry in issue.History)
                    issueManager.FormatAuditEntry(issue, entry);

                var field = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.History) };
                field.Value = BaseController.RenderPartialViewToString(controller, "~/Views/Item/IssueHistory.cshtml", model);
                field.Image = String.Empty;
                field.Id = ItemAttributeVisibility.History.ToString();
                field.Attribute = field.Id;
                contentProperties.Add(field);
            }

            if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.VersionControl))
            {
                var field = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.VersionControl) };
                field.Value = BaseController.RenderPartialViewToString(controller, "~/Views/Item/IssueSourceControl.cshtml", model);
                field.Image = String.Empty;
                field.Id = ItemAttributeVisibility.VersionControl.ToString();
                field.Attribute = field.Id;
                contentProperties.Add(field);
            }

            if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.TimeEntry))
            {
                // Same rule as for comments: the watermark flag is set only when there are no time
                // entries.
                if (issue.TimeEntries.Count == 0)
                    model.ShowTimeWatermark = trial;

                var field = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.TimeEntry) };
                field.Value = BaseController.RenderPartialViewToString(controller, "~/Views/Item/IssueTimeEntries.cshtml", model);
                field.Image = String.Empty;
                field.Id = ItemAttributeVisibility.TimeEntry.ToString();
                field.Attribute = field.Id;
                contentProperties.Add(field);
            }

            if (controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Watchers))
            {
                var field = new ViewItemAttribute { ScreenOrder = controller.GetOrder(ItemAction.View, ItemAttributeVisibility.Watchers) };
                field.Value = BaseController.RenderPartialViewToString(controller, "~/Views/Item/IssueWatchers.cshtml", model);
                field.Image = String.Empty;
                field.Id = ItemAttributeVisibility.Watchers.ToString();
                field.Attribute = field.Id;
                contentProperties.Add(field);
            }

            // Content widgets are merged with the built-in sections and sorted together, so each
            // widget lands between sections by ScreenOrder.
            contentProperties.AddRange(contentWidgets);
            contentProperties.Sort((x, y) => { return x.ScreenOrder.CompareTo(y.ScreenOrder); });

            contentWidgets.Sort((x, y) => { return ((ViewItemAttribute)x).ScreenOrder.CompareTo(((ViewItemAttribute)y).ScreenOrder); });

            data.Clear();

            using (profiler.Step("Widget content"))
            {
                foreach (var property in contentProperties)
                {
                    // Content widgets still need the content widget template; built-in sections
                    // already hold rendered HTML in Value.
                    if (property is ViewWidgetItemContentAttribute)
                        data.Append(RazorCacheManager.Instance.Generate(null, Templates.ContentWidget, editorContentWidgetTemplate, property, userContext));
                    else
                        data.Append(property.Value);
                }
            }

            model.ContentData = data.ToString();

            // The indexer stores one visibility flag per attribute for the view to read. Several
            // flags also depend on data, not just layout visibility.
            model[ItemAttributeVisibility.Resource] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Resource);
            model[ItemAttributeVisibility.Description] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Description);
            model[ItemAttributeVisibility.Workflow] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Workflow);
            model[ItemAttributeVisibility.Audit] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Audit);
            model[ItemAttributeVisibility.ReportedBy] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.ReportedBy);
            // Originator info counts as visible only when the issue has originator data, so the
            // switch below never works on empty data.
            model[ItemAttributeVisibility.OriginatorInfo] = issue.OriginatorData.HasValue() && controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.OriginatorInfo);
            model[ItemAttributeVisibility.Notifications] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Notifications);
            model[ItemAttributeVisibility.Comments] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Comments);
            model[ItemAttributeVisibility.Hierarchy] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Hierarchy);
            model[ItemAttributeVisibility.Links] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Links);
            model[ItemAttributeVisibility.Files] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Files);
            model[ItemAttributeVisibility.Voters] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Voters);
            model[ItemAttributeVisibility.UpdateComment] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.UpdateComment);
            // Closed and resolved dates are shown only when visible and the date is actually set.
            model[ItemAttributeVisibility.ClosedDate] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.ClosedDate) && issue.ClosedDate != null;
            model[ItemAttributeVisibility.ResolvedDate] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.ResolvedDate) && issue.ResolvedDate != null;
            model[ItemAttributeVisibility.Progress] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Progress);
            model[ItemAttributeVisibility.WatchersPanel] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.WatchersPanel);
            model[ItemAttributeVisibility.Estimate] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Estimate);
            model[ItemAttributeVisibility.Watchers] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Watchers);
            model[ItemAttributeVisibility.VersionControl] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.VersionControl);
            model[ItemAttributeVisibility.TimeEntry] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.TimeEntry);
            model[ItemAttributeVisibility.History] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.History);
            model[ItemAttributeVisibility.SLA] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.SLA);
            model[ItemAttributeVisibility.Tags] = controller.CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Tags);

            // SLA text is built only when the SLA attribute is visible and the issue has an SLA;
            // otherwise SLAState and SlaBreachDate stay as they were.
            if (model[ItemAttributeVisibility.SLA] && issue.SLA != null)
            {
                var slaState = (SLAStatus?)issue.Entity.SLAStatus;

                // A null SLA status gives empty state text and skips the breach date lookup.
                if (slaState == null)
                {
                    model.SLAState = String.Empty;
                }
                else
                {
                    // Starts as true so that every status except Finished goes on to compute a
                    // breach date.
                    var isSlaBreach = true;

                    switch (slaState)
                    {
                        case SLAStatus.Breached:
                            // The state text ends with a space so the view can place the breach
                            // date right after it.
                            model.SLAState = controller.GetResource(ResourceKeys.Breached) + " ";
                            break;

                        case SLAStatus.Paused:
                            model.SLAState = controller.GetResource(ResourceKeys.Paused) + " ";
                            break;

                        case SLAStatus.Finished:
                            model.SLAState = controller.GetResource(ResourceKeys.Finished) + " ";
                            // A finished SLA gets a breach date only when its time passed value is
                            // negative, with null counted as 0. For example, -30 gives true, while
                            // 15 or null gives false.
                            isSlaBreach = (issue.Entity.SLAStatusTimePassed ?? 0) < 0;
                            break;

                        // Any other status sets no state text but still computes a breach date.
                        default:
                            isSlaBreach = true;
                            break;
                    }

                    if (isSlaBreach)
                    {
                        // The calendar and breach date come from controller.IssueManager, not from
                        // the issueManager parameter.
                        var calendarManager = new CalendarManager(controller.IssueManager);
                        model.SlaBreachDate = controller.IssueManager.GetSlaBreach(issue.SLA, issue, calendarManager.Get(issue.SLA));
                    }
                }
            }

            if (model[ItemAttributeVisibility.Hierarchy] && issue.Hierarchy.Count == 0)
            {
                model.ShowHierarchyWatermark = trial;
            }

            if (model[ItemAttributeVisibility.OriginatorInfo])
            {
                switch (issue.Entity.OriginatorType)
                {
                    case IssueOriginatorType.Incident:
                        // For an incident, OriginatorData is placed in the link both as the item
                        // path segment and as the link text, encoded for an attribute and for
                        // HTML.
                        model.SourceLink = String.Format("<a href='{0}project/all/0/item/{1}'>{2}</a>", userContext.Url, Microsoft.Security.Application.Encoder.HtmlAttributeEncode(issue.Entity.OriginatorData), Microsoft.Security.Application.Encoder.HtmlEncode(issue.Entity.OriginatorData));
                        break;

                    case IssueOriginatorType.Plan:
                        // OriginatorData is parsed into integers around '|'. At least two values
                        // are needed, and the first is looked up as the plan's issue id. If the
                        // lookup returns null, SourceLink stays unset.
                        var items = issue.Entity.OriginatorData.ToIntList('|', true);

                        if (items.Count > 1)
                        {
                            var plan = issueManager.Get(items[0]);

                            if (plan != null)
                            {
                                // The link goes to the plan's own URL. The source query value is
                                // OriginatorData with '|' replaced by '-', and the text shows the
                                // plan id and its HTML-encoded title.
                                model.SourceLink = String.Format("<a href='{0}?source={1}&id={2}'>PLAN-{3} ({4})</a>",
                                NavigationHelper.GetIssueUrl(userContext, plan.Entity.ProjectId, plan.EscapedProjectCode, plan.Entity.Id, plan.AsOf),
                                Microsoft.Security.Application.Encoder.HtmlAttributeEncode(issue.Entity.OriginatorData.Replace("|", "-")), issue.Entity.Id, plan.Entity.Id, Microsoft.Security.Application.Encoder.HtmlEncode(plan.Title));
                            }
                        }
                        break;

                    default:
                        var suffix = String.Empty;

                        // When the data holds '|', the last part is the mailto target. A leading
                        // part is shown in brackets only when there are exactly two parts and the
                        // first is not empty. For example, "X|Y" gives a link to Y followed by "
                        // (X)", while "A|B|C" links to C with no suffix.
                        if (issue.Entity.OriginatorData.HasValue() && issue.Entity.OriginatorData.Contains('|'))
                        {
                            var parts = issue.Entity.OriginatorData.Split('|');
                            model.SourceLink = parts.Last();

                            if (parts.Length == 2 && parts[0].HasValue())
                                suffix = " (" + Microsoft.Security.Application.Encoder.HtmlEncode(parts[0]) + ")";
                        }
                        else model.SourceLink = issue.Entity.OriginatorData;

                        // Builds the mailto link from the address chosen above, encoded for the
                        // attribute and for the text, followed by the already encoded suffix.
                        model.SourceLink = String.Format("<a href='mailto:{0}'>{1}</a>{2}", Microsoft.Security.Application.Encoder.HtmlAttributeEncode(model.SourceLink), Microsoft.Security.Application.Encoder.HtmlEncode(model.SourceLink), suffix);
                        break;
                }
            }

            return model;
        }

        /// <summary>
        /// Returns the same originator HTML as GetModel, but as a string and without changing any
        /// model. Empty OriginatorData returns an empty string before the switch, and Plan
        /// originators always return an empty string.
        /// </summary>
        public static string GetSourceFullname(UserContext userContext, IssueDto issue)
        {
            if (issue.Entity.OriginatorData.IsEmpty())
                return String.Empty;

            switch (issue.Entity.OriginatorType)
            {
                case IssueOriginatorType.Incident: return String.Format("<a href='{0}project/all/0/item/{1}'>{2}</a>", userContext.Url, Microsoft.Security.Application.Encoder.HtmlAttributeEncode(issue.Entity.OriginatorData), Microsoft.Security.Application.Encoder.HtmlEncode(issue.Entity.OriginatorData));
                case IssueOriginatorType.Plan: return String.Empty;
                default:
                    var suffix = String.Empty;
                    var name = String.Empty;

                    if (issue.Entity.OriginatorData.HasValue() && issue.Entity.OriginatorData.Contains('|'))
                    {
                        var parts = issue.Entity.OriginatorData.Split('|');
                        name = parts.Last();

                        // Unlike GetModel, the suffix here does not check whether the first part
                        // is empty; it only requires exactly two parts.
                        if (parts.Length == 2)
                            suffix = " (" + Microsoft.Security.Application.Encoder.HtmlEncode(parts[0]) + ")";
                    }
                    else name = issue.Entity.OriginatorData;

                    return String.Format("<a href='mailto:{0}'>{1}</a>{2}", Microsoft.Security.Application.Encoder.HtmlAttributeEncode(name), Microsoft.Security.Application.Encoder.HtmlEncode(name), suffix);
            }
        }

        /// <summary>
        /// Takes the text after the last '-' and converts it to an int. For example, "ABC-123"
        /// gives 123 and "A-B-7" gives 7. A null or empty key, or a key with no '-', returns 0.
        /// </summary>
        public static int GetIssueId(string issueKey)
        {
            if (!issueKey.HasValue())
                return 0;

            var index = issueKey.LastIndexOf('-');

            if (index == -1)
                return 0;

            return issueKey.Substring(index + 1).ToInt();
        }

        /// <summary>
        /// Formats comment originator data for display. Data without '|' is returned unchanged, and
        /// empty data returns an empty string.
        /// </summary>
        public static string DisplayCommentOwner(string originatorData)
        {
            if (originatorData.IsEmpty())
                return String.Empty;

            if (originatorData.Contains('|'))
            {
                // The last part becomes the owner, and the remaining text, once the owner is
                // removed and trailing '|' are trimmed, becomes the email. For example, "X|Y"
                // gives owner "Y" and email "X", so the result is "X (Y)".
                var owner = originatorData.Split('|').Last();
                var email = String.Empty;

                if (owner.HasValue())
                    email = originatorData.Replace(owner, "").TrimEnd('|');
                else
                    email = originatorData.Split('|').First();

                if (email.HasValue())
                    return $"{email} ({owner})";

                // Returns the bare owner when no email text is left.
                return owner;
            }

            return originatorData;
        }

        /// <summary>
        /// Handles a "key - title" string by cutting at the first " - " and passing the key to
        /// GetIssueId, so dashes inside the title are never seen. For example, "ABC-12 - Fix login"
        /// cuts to "ABC-12", which gives 12. A string without " - " returns 0.
        /// </summary>
        public static int GetIssueIdFromKeyAndTitle(string issueKey)
        {
            if (!issueKey.HasValue())
                return 0;

            var index = issueKey.IndexOf(" - ");

            if (index == -1)
                return 0;

            return GetIssueId(issueKey.Substring(0, index));
        }


    }
}
