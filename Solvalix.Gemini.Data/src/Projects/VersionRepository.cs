/*
 * Builds per-interval burndown and burnup figures for a version, counting either issues or
 * estimated and logged time. It also produces a per-user breakdown of remaining work and deletes a
 * version with everything that refers to it. Both chart methods walk the interval dates in order
 * and build one native SQL query per interval, queued on an NHibernate multi-query. The queue runs
 * every 50 queries and once more at the end, and the first row of each result is copied onto the
 * entry already prepared for that interval. Issues are limited to the current user's project
 * groups and, optionally, to issues the user reported or is a resource on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Data;
using Solvalix.Foundation.Data.NHibernateExtensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using NHibernate.Transform;
using Version = Solvalix.Gemini.Commons.Entity.Version;

namespace Solvalix.Gemini.Data.Projects
{
    public class VersionRepository : Repository<Version, UserContext>, IVersionRepository
    {
        public List<VersionBurndown> GetVersionBurndownData(int projectId, int versionId, List<DateTime> intervalDates, CountTypes countType, bool canViewOwnIssuesOnly)
        {
            var list = new List<VersionBurndown>();

            // With no dates there is nothing to query, and returning here keeps intervalDates[0]
            // below from throwing.
            if (intervalDates.Count == 0)
            {
                return list;
            }

            // The first interval starts and ends on the first date, and each later one starts the
            // day after the previous end. Dates 1, 8, 15 give spans 1–1, 2–8 and 9–15.
            var lastInterval = intervalDates[0];

            var multiQuery = Session.CreateMultiQuery();

            var queryResults = new ArrayList();
            // Counts the queries queued on the current multi-query and goes back to zero each time
            // a batch is executed.
            var h = 0;
            const int batchLimit = 50;

            foreach (var intervalDate in intervalDates)
            {
                var result = new VersionBurndown();
                result.VersionId = versionId;
                result.StartInterval = lastInterval;
                result.EndInterval = intervalDate;
                // When start and end coincide, as for the first interval or any step of one day,
                // the lookup end moves a day later. This lets the strict "created < :endInterval"
                // test still cover that day, while EndInterval keeps the original date.
                var lookUpInterval = lastInterval == intervalDate ? intervalDate.AddDays(1) : intervalDate;

                result.CountType = countType;

                string query = string.Empty;
                string mapping = string.Empty;
                if (countType == CountTypes.Issues)
                {
                    // Counts issues in the version that were created before the lookup end and
                    // were still open at closedDate: non-final status, or closed after it.
                    // CreatedIssues counts how many of them were created inside the interval.
                    query = @"SELECT COUNT(*) AS OpenIssues, ISNULL(SUM( CASE WHEN i.created > :startInterval AND i.created < :endInterval THEN 1 ELSE 0 END), 0) AS CreatedIssues from gemini_issues i 
	                                INNER JOIN gemini_issuestatus s ON s.statusid = i.issuestatusid
	                                WHERE i.fixedinversionid = :versionId AND i.projectid = :projectId AND i.created < :endInterval
                                    AND (s.isfinal = 0 OR (s.isfinal = 1 AND i.closeddate > :closedDate))
	                                AND visibility IN (:LISTvisibility) 
	                                AND (:viewOwn = 0 OR (i.projectid = :projectId AND (reportedby = :userId OR :userId IN (select ir.userid FROM gemini_issueresources ir WHERE ir.issueid = i.issueid))))";
                    mapping = "VersionBreakdownIssues";
				}
                else if (countType == CountTypes.TimeTracking)
                {
                    // Sums estimates over the same open issues. Join t holds time logged before
                    // the lookup end and t2 holds time logged inside the interval; the Created
                    // columns only include issues created inside the interval.
                    query = @"SELECT ISNULL(SUM(i.estimatehours), 0) AS OpenEstimatedHours, ISNULL(SUM(i.estimateminutes), 0) AS OpenEstimatedMinutes, 
                                    ISNULL(SUM(ISNULL(t.hours, 0)), 0) AS OpenLoggedHours, 
                                    ISNULL(SUM(ISNULL(t.minutes, 0)), 0) AS OpenLoggedMinutes,
	                                ISNULL(SUM( CASE WHEN i.created > :startInterval AND i.created < :endInterval THEN i.estimatehours ELSE 0 END), 0) AS CreatedEstimatedHours,
	                                ISNULL(SUM( CASE WHEN i.created > :startInterval AND i.created < :endInterval THEN i.estimateminutes ELSE 0 END), 0) AS CreatedEstimatedMinutes,
	                                ISNULL(SUM( CASE WHEN i.created > :startInterval AND i.created < :endInterval THEN ISNULL(t2.hours, 0) ELSE 0 END), 0) AS CreatedLoggedHours,
	                                ISNULL(SUM( CASE WHEN i.created > :startInterval AND i.created < :endInterval THEN ISNULL(t2.minutes, 0) ELSE 0 END), 0) AS CreatedLoggedMinutes
                                    FROM gemini_issues i 
	                                INNER JOIN gemini_issuestatus s ON s.statusid = i.issuestatusid
                                    LEFT JOIN (SELECT tt.issueid, SUM(tt.hours) AS hours, SUM(tt.minutes) AS minutes FROM gemini_timetracking tt WHERE tt.timeentrydate < :endInterval GROUP BY tt.issueid) t ON t.issueid = i.issueid
	                                LEFT JOIN (SELECT ttt.issueid, SUM(ttt.hours) AS hours, SUM(ttt.minutes) AS minutes FROM gemini_timetracking ttt WHERE ttt.timeentrydate > :startInterval AND ttt.timeentrydate < :endInterval GROUP BY ttt.issueid) t2 ON t2.issueid = i.issueid
                                    WHERE i.fixedinversionid = :versionId AND i.projectid = :projectId AND i.created < :endInterval
                                    AND (s.isfinal = 0 OR (s.isfinal = 1 AND i.closeddate > :closedDate))
	                                AND visibility IN (:LISTvisibility) 
	                                AND (:viewOwn = 0 OR (i.projectid = :projectId AND (reportedby = :userId OR :userId IN (select ir.userid FROM gemini_issueresources ir WHERE ir.issueid = i.issueid))))";
                    mapping = "VersionBreakdownTime";
                }
                else
                {
                    // Any other count type gets no query. Since this is reached on the first pass,
                    // the returned list is empty.
                    return list;
                }

                var q = Session.CreateSQLQuery(query);
                q.SetDateTime("startInterval", result.StartInterval);
                q.SetDateTime("endInterval", lookUpInterval);
                q.SetInt32("versionId", versionId);
                q.SetInt32("projectId", projectId);
                // userId and viewOwn feed the last filter. With viewOwn set to 1, only issues the
                // user reported or is listed as a resource on are counted.
                q.SetInt32("userId", Context.User.Entity.Id);
                q.SetInt32("viewOwn", canViewOwnIssuesOnly ? 1 : 0);
                // An issue's visibility must be one of the ids of the current user's project
                // groups.
                q.SetParameterList("LISTvisibility", Context.User.ProjectGroups.Select(p => p.Id).ToList());
                // For the final interval, closedDate is a day after now, so issues closed before
                // then drop out and only currently open ones remain. Earlier intervals use the
                // interval end.
                q.SetDateTime("closedDate", result.EndInterval == intervalDates[intervalDates.Count - 1] ? DateTime.Now.AddDays(1) : result.EndInterval);
                // Result columns are matched by alias onto a new VersionBurndown, which the copy
                // loop below reads back.
                q.SetResultTransformer(Transformers.AliasToBean(typeof(VersionBurndown)));

                q.SetResultSetMapping(mapping);
                multiQuery.Add(q);

                lastInterval = result.EndInterval.AddDays(1);
                list.Add(result);

                h++;
                // Every 50 queued queries, the batch is executed, its per-query result lists are
                // appended and a new multi-query is started. For 120 intervals this runs 50 and 50
                // here and the remaining 20 after the loop.
                if (h == batchLimit)
                {
                    h = 0;

                    queryResults.AddRange(multiQuery.List());

                    multiQuery = multiQuery = Session.CreateMultiQuery();
                }
			}

			// Executes the last partial batch; when the interval count is an exact multiple of 50,
			// everything already ran inside the loop.
			if (h != 0)
            {
                queryResults.AddRange(multiQuery.List());
            }

            var index = 0;
            // queryResults holds one result list per query in queue order, so position i matches
            // list[i]. index advances with i even when an entry is skipped, which keeps the two
            // aligned.
            for (var i = 0; i < queryResults.Count; i++, index++)
            {
                var temp = queryResults[i] as IList;
                // A missing or empty result leaves that interval's entry with only its dates,
                // version and count type set.
                if (temp == null || temp.Count == 0)
                {
                    continue;
                }

                var item = temp[0] as VersionBurndown;
                if (item == null)
                {
                    continue;
                }

                // Only the figures are copied, so the interval, version and type fields set before
                // querying are kept.
                if (countType == CountTypes.Issues)
                {
                    list[index].OpenIssues = item.OpenIssues;
                    list[index].CreatedIssues = item.CreatedIssues;
				}
                else if (countType == CountTypes.TimeTracking)
                {
                    list[index].OpenEstimatedHours = item.OpenEstimatedHours;
                    list[index].OpenEstimatedMinutes = item.OpenEstimatedMinutes;
                    list[index].OpenLoggedHours = item.OpenLoggedHours;
                    list[index].OpenLoggedMinutes = item.OpenLoggedMinutes;
                    list[index].CreatedEstimatedHours = item.CreatedEstimatedHours;
                    list[index].CreatedEstimatedMinutes = item.CreatedEstimatedMinutes;
                    list[index].CreatedLoggedHours = item.CreatedLoggedHours;
                    list[index].CreatedLoggedMinutes = item.CreatedLoggedMinutes;
                }
            }

            return list;
        }

		/// <summary>
		/// Uses the same interval walk and batching as the burndown, but reports cumulative
		/// figures. Each interval gets totals over all issues created before its lookup end, and
		/// how much of that was closed by then.
		/// </summary>
		public List<VersionBurnup> GetVersionBurnupData(int projectId, int versionId, List<DateTime> intervalDates, CountTypes countType, bool canViewOwnIssuesOnly)
        {
            var list = new List<VersionBurnup>();

            if (intervalDates.Count == 0)
            {
                return list;
            }

            var lastInterval = intervalDates[0];

            var multiQuery = Session.CreateMultiQuery();

            var queryResults = new ArrayList();
            var h = 0;
            const int batchLimit = 50;

            foreach (var intervalDate in intervalDates)
            {
                var result = new VersionBurnup();
                result.VersionId = versionId;
                result.StartInterval = lastInterval;
                result.EndInterval = intervalDate;
                var lookUpInterval = lastInterval == intervalDate ? intervalDate.AddDays(1) : intervalDate;

                result.CountType = countType;

                string query = string.Empty;
                string mapping = string.Empty;
                if (countType == CountTypes.Issues)
                {
                    // ClosedIssues counts issues with a final status whose close date lies before
                    // the lookup end.
                    query = @"SELECT COUNT(*) AS TotalIssues, ISNULL(SUM( CASE WHEN s.isfinal = 1 and i.closeddate < :endInterval THEN 1 ELSE 0 END), 0) AS ClosedIssues from gemini_issues i 
	                                INNER JOIN gemini_issuestatus s ON s.statusid = i.issuestatusid
	                                WHERE i.fixedinversionid = :versionId AND i.projectid = :projectId AND i.created < :endInterval
                                    AND visibility IN (:LISTvisibility) 
	                                AND (:viewOwn = 0 OR (i.projectid = :projectId AND (reportedby = :userId OR :userId IN (select ir.userid FROM gemini_issueresources ir WHERE ir.issueid = i.issueid))))";
                    mapping = "VersionBurnupIssues";
                }
                else if (countType == CountTypes.TimeTracking)
                {
                    // Closed issues count their full estimate as logged time, and other issues
                    // count the time logged before the lookup end. The Closed columns sum
                    // estimates and logged time of issues closed before the lookup end.
                    query = @"SELECT  ISNULL(SUM(i.estimatehours), 0) AS TotalEstimatedHours, ISNULL(SUM(i.estimateminutes), 0) AS TotalEstimatedMinutes, 
                                    ISNULL(SUM( CASE WHEN s.isfinal = 1 AND i.closeddate < :closedDate THEN i.estimatehours ELSE ISNULL(t.hours, 0) END), 0) AS TotalLoggedHours, 
                                    ISNULL(SUM( CASE WHEN s.isfinal = 1 AND i.closeddate < :closedDate THEN i.estimateminutes ELSE ISNULL(t.minutes, 0) END), 0) AS TotalLoggedMinutes,
	                                ISNULL(SUM( CASE WHEN s.isfinal = 1 AND i.closeddate < :endInterval THEN i.estimatehours ELSE 0 END), 0) AS ClosedEstimatedHours,
	                                ISNULL(SUM( CASE WHEN s.isfinal = 1 AND i.closeddate < :endInterval THEN i.estimateminutes ELSE 0 END), 0) AS ClosedEstimatedMinutes,
	                                ISNULL(SUM( CASE WHEN s.isfinal = 1 AND i.closeddate < :endInterval THEN ISNULL(t2.hours, 0) ELSE 0 END), 0) AS ClosedLoggedHours,
	                                ISNULL(SUM( CASE WHEN s.isfinal = 1 AND i.closeddate < :endInterval THEN ISNULL(t2.minutes, 0) ELSE 0 END), 0) AS ClosedLoggedMinutes
                                    FROM gemini_issues i 
	                                INNER JOIN gemini_issuestatus s ON s.statusid = i.issuestatusid
                                    LEFT JOIN (SELECT tt.issueid, SUM(tt.hours) AS hours, SUM(tt.minutes) AS minutes FROM gemini_timetracking tt WHERE tt.timeentrydate < :endInterval GROUP BY tt.issueid) t ON t.issueid = i.issueid
	                                LEFT JOIN (SELECT ttt.issueid, SUM(ttt.hours) AS hours, SUM(ttt.minutes) AS minutes FROM gemini_timetracking ttt WHERE ttt.timeentrydate < :endInterval GROUP BY ttt.issueid) t2 ON t2.issueid = i.issueid
                                    WHERE i.fixedinversionid = :versionId AND i.projectid = :projectId AND i.created < :endInterval
                                    AND visibility IN (:LISTvisibility) 
	                                AND (:viewOwn = 0 OR (i.projectid = :projectId AND (reportedby = :userId OR :userId IN (select ir.userid FROM gemini_issueresources ir WHERE ir.issueid = i.issueid))))";
                    mapping = "VersionBurnupTime";
                }
                else
                {
                    return list;
                }

                var q = Session.CreateSQLQuery(query);
                // There is no :startInterval here because neither burnup query filters on the
                // interval start.
                q.SetDateTime("endInterval", lookUpInterval);
                q.SetInt32("versionId", versionId);
                q.SetInt32("projectId", projectId);
                q.SetInt32("userId", Context.User.Entity.Id);
                q.SetInt32("viewOwn", canViewOwnIssuesOnly ? 1 : 0);
                q.SetParameterList("LISTvisibility", Context.User.ProjectGroups.Select(p => p.Id).ToList());
                // Only the time-tracking query contains :closedDate, so it is bound just for that
                // count type. For the final interval it is a day after now, as in the burndown.
                if (countType == CountTypes.TimeTracking)
                {
                    q.SetDateTime("closedDate", result.EndInterval == intervalDates[intervalDates.Count - 1] ? DateTime.Now.AddDays(1) : result.EndInterval);
                }
                q.SetResultTransformer(Transformers.AliasToBean(typeof(VersionBurnup)));

                q.SetResultSetMapping(mapping);
                multiQuery.Add(q);

                lastInterval = result.EndInterval.AddDays(1);
                list.Add(result);

                h++;
                if (h == batchLimit)
                {
                    h = 0;

                    queryResults.AddRange(multiQuery.List());

                    multiQuery = multiQuery = Session.CreateMultiQuery();
                }
            }

            if (h != 0)
            {
                queryResults.AddRange(multiQuery.List());
            }

            var index = 0;
            for (var i = 0; i < queryResults.Count; i++, index++)
            {
                var temp = queryResults[i] as IList;
                if (temp == null || temp.Count == 0)
                {
                    continue;
                }

                var item = temp[0] as VersionBurnup;
                if (item == null)
                {
                    continue;
                }

                if (countType == CountTypes.Issues)
                {
                    list[index].TotalIssues = item.TotalIssues;
                    list[index].ClosedIssues = item.ClosedIssues;
                }
                else if (countType == CountTypes.TimeTracking)
                {
                    list[index].TotalEstimatedHours = item.TotalEstimatedHours;
                    list[index].TotalEstimatedMinutes = item.TotalEstimatedMinutes;
                    // Logged hours gain the whole hours contained in the minute sum, and logged
                    // minutes gain the hour sum converted to minutes. With 2 hours and 90 minutes
                    // this gives 3 hours and 210 minutes.
                    list[index].TotalLoggedHours = item.TotalLoggedMinutes > 0 ? item.TotalLoggedHours + (int)Math.Floor(item.TotalLoggedMinutes / 60d) : item.TotalLoggedHours;
                    list[index].TotalLoggedMinutes = item.TotalLoggedHours > 0 && item.TotalLoggedHours != null ? item.TotalLoggedMinutes + (int)Math.Round(item.TotalLoggedHours.Value * 60d) : item.TotalLoggedMinutes;
                    list[index].ClosedEstimatedHours = item.ClosedEstimatedHours;
                    list[index].ClosedEstimatedMinutes = item.ClosedEstimatedMinutes;
                    list[index].ClosedLoggedHours = item.ClosedLoggedHours;
                    list[index].ClosedLoggedMinutes = item.ClosedLoggedMinutes;
                }
            }

            return list;
        }

        /// <summary>
        /// Groups the version's issues whose status is not in closedStatuses by assigned user, with
        /// 0 standing for issues that have no resource. Users with the most open issues come first.
        /// </summary>
        public List<VersionWorkBreakdown> GetVersionWorkBreakdown(int versionId, List<int> closedStatuses)
        {
            // An empty list gets a 0 so the NOT IN clause has a value. This adds the 0 to the
            // caller's own list.
            if (closedStatuses.Count == 0)
            {
                closedStatuses.Add(0);
            }

            // MinutesLeft is estimate minus logged time in minutes: 3h 30m estimated with 1h 15m
            // logged leaves 210 − 75 = 135. An issue with several resources counts toward each of
            // those users.
            string query = string.Format(@"
                select ISNULL(r.userid,0) as UserId, COUNT(distinct i.issueid) as OpenIssues, 
                SUM(estimatehours * 60 + estimateminutes - loggedhours * 60 - loggedminutes) as MinutesLeft from gemini_issues i 
                left join gemini_issueresources r on i.issueid = r.issueid
                where i.fixedinversionid = {0} and i.issuestatusid NOT IN ({1})
                group by ISNULL(r.userid,0) order by COUNT(distinct i.issueid) DESC", versionId, GetInFromList(closedStatuses));

            var q = Session.CreateSQLQuery(query);
            q.SetResultSetMapping("VersionWorkBreakdown");
            q.SetResultTransformer(Transformers.AliasToBean(typeof(VersionWorkBreakdown)));
            return new List<VersionWorkBreakdown>(q.List<VersionWorkBreakdown>());
        }

		/// <summary>
		/// Clears every reference to the version before removing the version row itself. It nulls
		/// fixed-in links, strips it from affected-version lists, and deletes milestones,
		/// affected-version links and attribute values.
		/// </summary>
		public override void Delete(int id)
		{
			//Set all issues that link to this fixed in version to null
			ISQLQuery q = Session.CreateSQLQuery(string.Format("UPDATE gemini_issues SET fixedinversionid = null  WHERE fixedinversionid = {0}", id));
			q.ExecuteUpdate();

			//set all issues that link to this aff version to remove it
			q = Session.CreateSQLQuery(string.Format("UPDATE gemini_issues SET affectedversions = REPLACE(affectedversions,'|{0}|', '|')  WHERE affectedversions LIKE '%|{0}|%'", id));
			// affectedversions is pipe-delimited, so removing id 7 turns '|3|7|9|' into '|3|9|'.
			// The surrounding pipes stop 7 from matching inside 17.
			q.ExecuteUpdate();

			//Delete all milestones that link to the version
			q = Session.CreateSQLQuery(string.Format("DELETE FROM gemini_versionmilestone WHERE versionid = {0}", id));
			q.ExecuteUpdate();

            //delete from IssueAffectedVersion table
            Session.Delete("from Solvalix.Gemini.Commons.Entity.IssueAffectedVersion i where i.VersionId= ?", id, NHibernate.NHibernateUtil.Int32);

            //delete attribute values
            q = Session.CreateSQLQuery("DELETE from gemini_projectversionattributevalues WHERE versionid=:versionid");
            q.SetInt32("versionid", id).ExecuteUpdate();
            
            base.Delete(id);
		}
        /// <summary>
        /// No related entities are evicted from the session for a version.
        /// </summary>
        protected override void EvictRelated(Version entity) { }
    }
}
