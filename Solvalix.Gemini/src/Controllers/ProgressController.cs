/*
 * Serves a project's progress pages: the burndown chart, the roadmap or changelog version list,
 * and an Excel export of one version's items. DefaultBurndown reads a version, day count and count
 * type from the current navigation card's Burndown option, which holds either a bare version id or
 * a JSON BurndownCardModel, then redirects to Burndown. Burndown picks the issue filter from the
 * card or the session, keeps the two in step, and asks VersionManager for the chart model.
 * PopulateModel loads the project's versions and hands them to BuildModelData, which renders the
 * version list with BuildAllProjectVersions and fills in figures for the selected version.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Managers;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using MvcMiniProfiler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Solvalix.Gemini.Controllers
{
    /// <summary>
    /// Request validation is turned off for every action here, and the cache settings keep
    /// responses from being cached.
    /// </summary>
    [ValidateInput(false)]
    [OutputCache(Duration = 0, Location = System.Web.UI.OutputCacheLocation.None, NoStore = false)]
    public class ProgressController : BaseViewController
    {
        /// <summary>
        /// Burndown overwrites this with the requested day count, and PopulateModel copies it into
        /// the model. It stays 7 when no days value is given.
        /// </summary>
        private int _daysCount = 7;
        private CountTypes _byIssue;

        /// <summary>
        /// Resolves which version, day span and count type to show, then redirects so that Burndown
        /// always receives them as route values.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.Burndown)]
        public ActionResult DefaultBurndown()
        {
            if (!CanSeeProjectArea(AreaVisibility.Roadmaps))
                return GoAway();

            var versionId = 0;
            var versionName = string.Empty;
            var days = "7";
            var type = CountTypes.IssueCount;

            if (CurrentCard.IsExisting)
            {
                // The option is read in two formats: a bare integer is a version id on its own,
                // and anything else is parsed as a BurndownCardModel JSON.
                if (CurrentCard.Options.ContainsKey(ProjectTemplatePageType.Burndown.ToString()))
                {
                    //get versionId

                    if (CurrentCard.Options[ProjectTemplatePageType.Burndown.ToString()].ToInt() != 0)
                    {
                        //bwc
                        versionId = CurrentCard.Options[ProjectTemplatePageType.Burndown.ToString()].ToInt();
                    }
                    else
                    {
                        // Reached when the option is not a non-zero integer. A JSON option also
                        // carries the saved day span and count type, which replace the defaults
                        // "7" and IssueCount.
                        var burndown = CurrentCard.Options[ProjectTemplatePageType.Burndown.ToString()].FromJson<BurndownCardModel>();
                        if (burndown != null)
                        {
                            versionId = burndown.VersionId;
                            days = burndown.Days;
                            type = burndown.ItemHour;
                        }
                    }

                    if (versionId != 0)
                    {
                        var version = VersionManager.Get(versionId);

                        if (version != null)
                            versionName = version.Entity.Name;
                    }
                }
            }

            // With no version stored on the card, the project's first roadmap version is used. If
            // there is none, versionId stays 0, and Burndown handles that case itself.
            if (versionId == 0)
            {
                var version = VersionManager.GetFirstRoadmapVersion(UserContext.Project.Entity.Id);

                if (version != null)
                {
                    versionId = version.Entity.Id;
                    versionName = version.Entity.Name;
                }
            }

            if (!versionName.HasValue())
                versionName = "Unknown";

            // The card id is passed along so that Burndown reads the same card's options. Passing
            // state=1 as well marks a session-held filter.
            if (CurrentCard.IsExisting)
            {
                if (IsSessionFilter())
                    return RedirectToAction("Burndown", new RouteValueDictionary(new { versionId, days, itemhour = type, card = CurrentCard.Id, state = 1 }));
                else
                    return RedirectToAction("Burndown", new RouteValueDictionary(new { versionId, days, itemhour = type, card = CurrentCard.Id }));
            }

            return RedirectToAction("Burndown", new RouteValueDictionary(new { versionId, days, itemhour = type }));
        }

        /// <summary>
        /// Builds the burndown chart for a version. The filter comes first from the card, then the
        /// session, and finally a new version filter.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.Burndown)]
        public ActionResult Burndown(int versionId, string days = "7", string itemhour = "Issues")
        {
            if (!CanSeeProjectArea(AreaVisibility.Roadmaps))
                return GoAway();

            CountTypes type = CountTypes.IssueCount;

            // Enum.Parse throws on a name that is not a CountTypes member. The catch then leaves
            // the count type as IssueCount, so a bad itemhour never fails the request.
            try
            {
                type = (CountTypes)Enum.Parse(typeof(CountTypes), itemhour);
            }
            catch (Exception) { }

            // Values that do not parse fall back to 7 through ToInt(7). A blank days value leaves
            // the field at its default of 7.
            if (!string.IsNullOrWhiteSpace(days))
                _daysCount = days.ToInt(7);

            IssuesFilter filter = null;
            List<string> statusesClosed = new List<string>();

            if (CurrentCard.IsExisting)
            {
                if (CurrentCard.Options.ContainsKey(ProjectTemplatePageType.Burndown.ToString()))
                {
                    //attempt conversion only when not direct versionid else we won't get to 95
                    if (CurrentCard.Options[ProjectTemplatePageType.Burndown.ToString()].ToInt() == 0)
                    {
                        // Older JSON options can embed the filter itself. When they do, the filter
                        // moves onto the card, is removed from the JSON, and the card is saved, so
                        // later requests find it in CurrentCard.Filter.
                        var modelJson = CurrentCard.Options[ProjectTemplatePageType.Burndown.ToString()].FromJson<BurndownCardModel>();

                        if (modelJson != null)
                        {
                            filter = modelJson.Filter;
                            statusesClosed = modelJson.StatusesAsClosed;
                        }

                        if (filter != null)
                        {
                            CurrentCard.Filter = filter;
                            modelJson.Filter = null;
                            CurrentCard.Options[ProjectTemplatePageType.Burndown.ToString()] = modelJson.ToJson();
                            NavigationCardsManager.Update(CurrentCard);
                        }
                    }

                    // A session filter, or a card that is not itself a burndown card, takes its
                    // filter from the session. Otherwise the card's saved filter wins and is
                    // copied into the session for the requests that follow.
                    if (IsSessionFilter() || CurrentCard.CardType != ProjectTemplatePageType.Burndown)
                    {
                        filter = HttpSessionManager.GetFilter(CurrentCard.Id);
                        CurrentCard.Filter = filter;
                    }
                    else
                    {
                        filter = CurrentCard.Filter;
                        HttpSessionManager.SetFilter(CurrentCard.Id, filter);
                    }
                }
                else
                    filter = HttpSessionManager.GetFilter(CurrentCard.Id);
            }

            LogProjectAudit(AreaVisibility.Roadmaps, UserAction.View, versionId.ToString());

            if (filter == null)
            {
                // A version id of 0 with no filter picks the project version with the highest
                // Sequence. The list is sorted descending, so for sequences 2, 9 and 5 the version
                // with 9 is chosen.
                if (versionId == 0)//bwc
                {
                    var versions = VersionManager.GetProjectsVersions(CurrentProject.Entity.Id, false, false);

                    if (versions.Count > 0)
                    {
                        versions.Sort((x, y) => y.Entity.Sequence.CompareTo(x.Entity.Sequence));
                        versionId = versions.First().Entity.Id;
                    }
                }

                filter = IssuesFilter.CreateVersionFilter(CurrentUser.Entity.Id, CurrentProject.Entity.Id, versionId);
            }

            // The chart counts issues that are already closed too, so closed items are always kept
            // in the filter.
            filter.IncludeClosed = true;

            // A new card, or one with no Burndown option yet, gets the resolved settings saved as
            // a BurndownCardModel JSON together with the filter.
            if (CurrentCard.IsNew || !CurrentCard.Options.ContainsKey(ProjectTemplatePageType.Burndown.ToString()))
            {
                CurrentCard.Options[ProjectTemplatePageType.Burndown.ToString()] = new BurndownCardModel() { Days = days, ItemHour = type, VersionId = versionId, StatusesAsClosed = statusesClosed }.ToJson();
                CurrentCard.Filter = filter;
            }

            var model = GetModel<RoadmapModel>();

            // _daysCount is used here instead of the raw days string, so the chart always gets the
            // parsed number of days.
            model = VersionManager.GetBurndownModel(filter, _daysCount, type, IssueManager, model, statusesClosed);
            model.Filter = IssueFilterHelper.PopulateModel(model.Filter, filter, ItemFilterManager.TransformFilter(filter), PermissionsManager, ItemFilterManager, IssueFilterHelper.GetViewableFields(filter, ProjectManager, MetaManager), true);
            model.StatusAsClosed = VersionManager.GetOpenStatuses(filter, CurrentCard, ProjectManager, MetaManager);

            return View(model);
        }

        /// <summary>
        /// Exports a version's items as a spreadsheet, in xls format by default. The version's
        /// release state decides which page's columns are used.
        /// </summary>
        public ActionResult PrepareExport(int versionid, string option = "xls")
        {
            IssuesGridFilter filter = new IssuesGridFilter();

            try
            {
                // The card's Issues option holds a serialized grid filter. If it is missing or
                // cannot be deserialized, the session filter for the card is used, and a
                // project-wide filter is the default when the session has none.
                if (CurrentCard != null && CurrentCard.Options.ContainsKey(ProjectTemplatePageType.Issues.ToString()))
                {
                    filter = CurrentCard.Options[ProjectTemplatePageType.Issues.ToString()].FromJson<IssuesGridFilter>();
                }
                else
                {
                    filter = new IssuesGridFilter(HttpSessionManager.GetFilter(CurrentCard.Id, IssuesFilter.CreateProjectFilter(CurrentUser.Entity.Id, CurrentProject.Entity.Id)));
                }
            }
            catch (Exception)
            {
                filter = new IssuesGridFilter(HttpSessionManager.GetFilter(CurrentCard.Id, IssuesFilter.CreateProjectFilter(CurrentUser.Entity.Id, CurrentProject.Entity.Id)));
            }

            // The version list is written as the id followed by a "|", so version 12 becomes
            // "12|".
            filter.Versions = string.Format("{0}|", versionid.ToString());
            filter.IncludeClosed = true;
            filter.ShowSequenced = false;

            var version = VersionManager.Get(versionid);

            ProjectTemplatePageType pageType = ProjectTemplatePageType.None;

            if (version != null)
            {
                // A released version is exported with the Changelog page's settings, and an
                // unreleased one with the Roadmap page's settings.
                pageType = version.Entity.Released ? ProjectTemplatePageType.Changelog : ProjectTemplatePageType.Roadmap;

                return ExportToExcel(filter, pageType, option);
            }
            else
            {
                string contentType;
                string extension;

                // An unknown version id still returns a file: a workbook with one empty worksheet,
                // named after the Items resource.
                var excel = ExcelHelper.GetExcel();

                excel.Worksheets.Add(GetResource(ResourceKeys.Items));

                var rawData = ExcelHelper.ExportExcelFile(excel, option, out contentType, out extension);

                return File(rawData, contentType, GetResource(ResourceKeys.Items) + '.' + extension);
            }
        }

        /// <summary>
        /// Renders the roadmap or changelog view. `released` decides which versions are listed, and
        /// `visArea` decides who may see the page.
        /// </summary>
        private ActionResult PopulateModel(int versionId, bool released, ProjectTemplatePageType pageType, AreaVisibility visArea)
        {
            var profiler = MiniProfilerHelper.Current;

            var projectId = UserContext.Project.Entity.Id;

            if (!CanSeeProjectArea(visArea))
                return GoAway();

            ActionResult view;

            using (profiler.Step("Render Initial View"))
            {
                // Only the current project's versions are listed, and only those with the
                // requested release state that are not archived. They are ordered by Sequence
                // before any hierarchy is applied.
                var iVersions = (from o in Cache.Versions.GetAll()
                                 where o.ProjectId == projectId && o.Released == released && !o.Archived
                                 orderby o.Sequence
                                 select o);

                var model = BuildModelData(versionId, iVersions, pageType);
                model.Days = _daysCount;
                model.ItemHours = _byIssue;

                view = View(model);
            }

            return view;
        }

        private RoadmapModel BuildModelData(int versionId, IEnumerable<Solvalix.Gemini.Commons.Entity.Version> iVersions, ProjectTemplatePageType pageType)
        {
            var profiler = MiniProfilerHelper.Current;

            // The selected version id is saved on the card as a bare integer. This is the format
            // that DefaultBurndown and Burndown accept as a direct version id.
            CurrentCard.Options[pageType.ToString()] = versionId.ToString();

            StringBuilder sb = new StringBuilder();

            RoadmapModel model = GetModel<RoadmapModel>();

            // Changelog lists use descending conversion, and all other page types use ascending
            // conversion. When the converted list comes out shorter than the input, the versions
            // that were left out are added back one by one below.
            var versions = pageType == ProjectTemplatePageType.Changelog ? VersionManager.ConvertDesc(new List<Solvalix.Gemini.Commons.Entity.Version>(iVersions)) : VersionManager.Convert(new List<Solvalix.Gemini.Commons.Entity.Version>(iVersions));

            // Check if we aren't the highest level parent - if so, then fix the list
            if (versions.Count != iVersions.Count())
            {
                foreach (var ver in iVersions)
                {
                    if (versions.Find(v => v.Entity.Id == ver.Id) == null)
                    {
                        // On a Roadmap, a missing version goes in before the first version with a
                        // larger Sequence. For sequences 1, 3, 5 and a missing 4, the index is 2,
                        // giving 1, 3, 4, 5. Other pages look for the first smaller Sequence
                        // instead. If no version qualifies, the missing one is appended at the
                        // end.
                        int index = 1;
                        if (pageType == ProjectTemplatePageType.Roadmap)
                            index = versions.FindIndex(v => v.Entity.Sequence > ver.Sequence);
                        else
                            index = versions.FindIndex(v => v.Entity.Sequence < ver.Sequence);
                        

                        if (index == -1)
                            versions.Add(VersionManager.Convert(ver));
                        else
                            versions.Insert(index, VersionManager.Convert(ver));
                    }
                }
            }

            var filter = new IssuesFilter();

            foreach (var version in versions)
            {
                var selectedVersion = new RoadmapModel();

                // Every version gets a list entry. Only the entry matching versionId is marked
                // selected and has its issues loaded. If no version matches, the model keeps its
                // defaults apart from the list and the permissions.
                sb.Append(BuildAllProjectVersions(version.Entity, version.Entity.Id == versionId, version.HierarchyLevel, pageType));
                
                if (version.Entity.Id == versionId)
                {
                    //View all Issues by defaults

                    var issues = new List<IssueDto>();

                    using (profiler.Step("Get issues Issues"))
                    {
                        issues = IssueManager.GetRoadmap(UserContext.Project.Entity.Id, null, new int[] { version.Entity.Id });
                    }

                    var gridview = GridManager.GetUserView(pageType);

                    List<string> displayProperties = new List<string>();

                    using (profiler.Step("Get Column Properties"))
                    {
                        displayProperties = GridManager.GetDisplayProperties(MetaManager.TypeGetAll(new List<ProjectDto>() { CurrentProject }), gridview, new List<int>() { version.Project.Entity.Id });
                    }

                    List<ColumnInfoModel> columns;
                    GridOptionsModel goptions;

                    using (profiler.Step("Get Column Descriptions"))
                    {
                        columns = GridManager.DescribeGridColumns(displayProperties, 0);
                        goptions = GridManager.DescribeGridOptions();
                    }

                    selectedVersion.Issues = issues;
                    selectedVersion.Columns = columns;
                    selectedVersion.Options = goptions;

                    selectedVersion.Closed = selectedVersion.Issues.Count(i => i.IsClosed);
                    selectedVersion.Open = selectedVersion.Issues.Count(i => !i.IsClosed);

                    // The top three statuses and the top three types, by issue count, each come
                    // with a link to the issues page filtered to this version and that status or
                    // type.
                    selectedVersion.Statuses = selectedVersion.Issues.GroupBy(i => new { Id = i.Entity.StatusId, Name = i.Status }).Select(g => new Solvalix.Gemini.Commons.Entity.Triple<string, int, string>(g.Key.Name, g.Count(), UserContext.Url + "" + NavigationHelper.GetProjectPageUrl(UserContext.Project, ProjectTemplatePageType.Issues) + "?versions=" + versionId + "&statuses=" + g.Key.Id)).OrderByDescending(g => g.Second).Take(3);
                    selectedVersion.Types = selectedVersion.Issues.GroupBy(i => new { Id = i.Entity.TypeId, Name = i.Type }).Select(g => new Solvalix.Gemini.Commons.Entity.Triple<string, int, string>(g.Key.Name, g.Count(), UserContext.Url + "" + NavigationHelper.GetProjectPageUrl(UserContext.Project, ProjectTemplatePageType.Issues) + "?versions=" + versionId + "&types=" + g.Key.Id + "&includeclosed=yes")).OrderByDescending(g => g.Second).Take(3);

                    model.VersionId = version.Entity.Id;
                    model.VersionLabel = version.Entity.Name;
                    model.Closed = selectedVersion.Closed;
                    model.Columns = selectedVersion.Columns;
                    model.Issues = selectedVersion.Issues;
                    model.DisplayData = GridManager.GetDisplayData(selectedVersion.Issues, selectedVersion.Columns);
                    model.Open = selectedVersion.Open;
                    model.Options = selectedVersion.Options;
                    model.Statuses = selectedVersion.Statuses;
                    model.Types = selectedVersion.Types;
                    model.Type = pageType;

                    // Time totals are in minutes, calculated as hours times 60 plus minutes. For
                    // 150 estimated and 180 logged, Remain is 0 and TimeLoggedOver is 30, so
                    // neither can go negative.
                    model.Estimated = issues.Sum(i => i.Entity.EstimatedHours * 60 + i.EstimatedMinutes);
                    model.Logged = issues.Sum(i => i.Entity.LoggedHours * 60 + i.Entity.LoggedMinutes);
                    model.Remain = model.Estimated > model.Logged ? model.Estimated - model.Logged : 0;
                    model.TimeLoggedOver = model.Logged > model.Estimated ? model.Logged - model.Estimated : 0;

                    model.ReleaseStartDate = version.Entity.StartDate;
                    model.ReleaseEndDate = version.Entity.ReleaseDate;

                    filter = IssuesFilter.CreateVersionFilter(CurrentUser.Entity.Id, CurrentProject.Entity.Id, version.Entity.Id);

                    model.Filter = IssueFilterHelper.PopulateModel(model.Filter, filter, filter, PermissionsManager, ItemFilterManager, IssueFilterHelper.GetViewableFields(filter, ProjectManager, MetaManager), false);
                }
            }

            model.VersionCards = sb.ToString();

            model[ItemAttributeVisibility.CanComment] = CanSeeProjectItemAttribute(ItemAttributeVisibility.CanComment);
            model[ItemAttributeVisibility.CanEstimate] = CanSeeProjectItemAttribute(ItemAttributeVisibility.CanEstimate);
            model[ItemAttributeVisibility.CanLog] = CanSeeProjectItemAttribute(ItemAttributeVisibility.CanLog);
            // Estimating and logging together is allowed only when the user has both permissions
            // on their own.
            model[ItemAttributeVisibility.CanEstimateLog] = model[ItemAttributeVisibility.CanEstimate] && model[ItemAttributeVisibility.CanLog];

            switch (pageType)
            {
                case ProjectTemplatePageType.Burndown:
                    model.HeaderText.Add(new HeaderTextItem(GetResource(ResourceKeys.Progress), GetCurrentProjectAuthorityUrl(pageType)));
                    break;
                case ProjectTemplatePageType.Changelog:
                    model.HeaderText.Add(new HeaderTextItem(GetResource(ResourceKeys.Changelog), GetCurrentProjectAuthorityUrl(pageType)));
                    break;
                case ProjectTemplatePageType.Roadmap:
                    model.HeaderText.Add(new HeaderTextItem(GetResource(ResourceKeys.Roadmap), GetCurrentProjectAuthorityUrl(pageType)));
                    break;
                default:
                    break;
            }

            // The sort string is built from a new IssuesFilter's sort fields and orders, not from
            // the user's filter. For fields A and B with orders 1 and 2, it reads "A|0|B|1".
            StringBuilder sort_list = new StringBuilder();

            List<string> fields = new IssuesFilter().GetSortFields();
            List<int> orders = new IssuesFilter().GetSortOrders();

            for (int i = 0; i < fields.Count; i++)
            {
                // Each field is written as "field|flag", joined to the previous entry by "|". A stored
                // order of 1 gives flag 0, and any other order gives 1.
                if (i > 0) sort_list.Append('|');
                sort_list.AppendFormat("{0}|{1}", fields[i], orders[i] == 1 ? 0 : 1);
            }

            model.Sort = sort_list.ToString();

            return model;
        }

        /// <summary>
        /// Returns one list item of version-list HTML. It links to the page URL followed by the
        /// version id, and is indented 10 pixels per hierarchy level, so level 2 gives 20px.
        /// </summary>
        private string BuildAllProjectVersions(Solvalix.Gemini.Commons.Entity.Version version, bool selected, int level, ProjectTemplatePageType pageType)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(selected ? "<li class='selected'>" : "<li>");
            sb.AppendFormat("<a href='{0}/{1}'>", GetCurrentProjectAuthorityUrl(pageType), version.Id);

            sb.AppendFormat( "<div class='version-box' style='margin-left:{0}px'>", level * 10);
            // The version name is HTML-encoded because it is placed directly into the markup.
            sb.AppendFormat("<span class='title'>{0}</span>", HttpUtility.HtmlEncode(version.Name));
           
            sb.Append("</div></a></li>");

            return sb.ToString();
        }
    }
}
