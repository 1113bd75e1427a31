/*
 * Loads, filters, pages, deletes and bulk-updates issues through NHibernate. Simple lookups use
 * criteria or HQL on the repository's Session. List, roadmap, quick-search, paging and navigation
 * queries go through the nested IssuesSQLBuilder, whose constructor turns an IssuesFilter into
 * WHERE clauses, LEFT JOINs, ORDER BY terms and one dictionary of named parameters. Callers may
 * add clauses or parameters before a Generate method writes native SQL and binds every parameter,
 * treating names that start with LIST as lists. Paging and navigation first fetch distinct ids,
 * de-duplicate or group them in C#, and only then load rows. StringParser prepares free-text
 * search input for LIKE or CONTAINS conditions.
 */
using Solvalix.Foundation.Commons.Core;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Criterion.Lambda;
using NHibernate.Transform;
using NHibernate.Type;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TimeType = Solvalix.Gemini.Commons.Meta.TimeType;

namespace Solvalix.Gemini.Data.Issues
{
    /// <summary>
    /// Every method here works on the repository's Session. The filter-driven queries pass Context
    /// into IssuesSQLBuilder, which reads from it the current user, that user's project groups and
    /// organizations, and the full-text search setting. The entities returned by those filter
    /// queries are evicted before they are returned, except in GetIDsQuery, so callers can change
    /// them without the changes being flushed.
    /// </summary>
    public class IssueRepository : Repository<Issue, UserContext>, IIssueRepository
    {
        #region Overrides

        /// <summary>
        /// Returns true when at least one issue has a non-empty Repeated value. A null Repeated is
        /// not counted, because in SQL the negated equality is unknown for null rather than true.
        /// Ordering by Id only fixes which issue FindFirst picks; only whether one exists is used.
        /// </summary>
        public bool HasRepeatIssues()
        {
            DetachedCriteria criteria = DetachedCriteria.For<Issue>()
                                        .Add(!Restrictions.Eq("Repeated", string.Empty));
            // FindFirst returns null when no issue matches, which gives false below.
            var entity = FindFirst(criteria, Order.Asc("Id"));
            return entity != null;
        }

        public Issue Get(int id, DateTime asOf)
        {
            // Past states come from SQL Server temporal tables; the PostgreSQL schema keeps no history, so asOf is ignored and the current rows are returned.
            return Get(id);
        }

        public List<Issue> GetRepeated()
        {
            // Uses the same non-empty Repeated test as HasRepeatIssues, but returns every match,
            // with the most recently revised first.
            return FindAll(Order.Desc("Revised"), !Restrictions.Eq("Repeated", string.Empty));
        }

        public List<Issue> GetItemsForOriginator(IssueOriginatorType type, string name)
        {
            // OriginatorData must equal name exactly. Unlike the Source filter in
            // IssuesSQLBuilder, no wildcards are added.
            return FindAll(Order.Desc("Revised"), Restrictions.Eq("OriginatorType", type), Restrictions.Eq("OriginatorData", name));
        }

        public Issue GetLastCreatedIssueForOriginator(IssueOriginatorType type, string name)
        {
            // A fresh criteria query is used, so that a row limit can be set, which the FindAll
            // helper calls elsewhere do not take.
            var criteria = Session.CreateCriteria<Issue>();

            criteria.Add(Restrictions.Eq("OriginatorData", name));
            criteria.Add(Restrictions.Eq("OriginatorType", type));
            // Ordering by Created descending with a limit of one picks the newest match.
            // UniqueResult gives null when nothing matches.
            criteria.AddOrder(Order.Desc("Created"));
            criteria.SetMaxResults(1);
            // The single newest item is detached from the session before it is returned.
            return Evict<Issue>(criteria.UniqueResult<Issue>());
        }

        public List<Issue> GetCreatedIssuesForOriginator(IssueOriginatorType type, string name)
        {
            // Same match as GetLastCreatedIssueForOriginator, but every matching issue is
            // returned, newest created first.
            var criteria = Session.CreateCriteria<Issue>();

            criteria.Add(Restrictions.Eq("OriginatorData", name));
            criteria.Add(Restrictions.Eq("OriginatorType", type));
            criteria.AddOrder(Order.Desc("Created"));

            return ToList<Issue>(criteria.List<Issue>());
        }

        public override List<Issue> GetAll()
        {
            // Overrides the base listing so that all issues come back with the most recently
            // revised first.
            return FindAll(Order.Desc("Revised"));
        }

        /// <summary>
        /// Loads every descendant of the issue whose id the caller placed in filter.Issues, in
        /// hierarchy-key order. The caller's filter object is changed in place: the system filter
        /// is cleared, closed items are included, the sort is forced to the hierarchy key
        /// ascending, and Issues is emptied. The caller's project list and other conditions still
        /// apply through the builder.
        /// </summary>
        public List<Issue> GetAllFromParent(IssuesFilter filter)
        {
            // Without a system filter, none of the preset date or user conditions in
            // AddSystemFilter are added.
            filter.SystemFilter = IssuesFilter.SystemFilterTypes.None;
            // With IncludeClosed set and the system filter at None, AddSystemFilter skips its
            // closed-status exclusion, so closed descendants are returned too.
            filter.IncludeClosed = true;
            // The sort order is stored as the numeric value of the direction written as text, one
            // entry per sort field.
            filter.SortOrder = ((int)SortDirection.Ascending).ToString();
            // AddOrders turns this field into an ORDER BY term. A name of letters, digits and
            // underscores that is not one of the named attributes is treated as a column of
            // gemini_issues.
            filter.SortField = "hierarchykey";

            // The filter's Issues field carries the parent id here. It is cleared so that the
            // builder does not also restrict results to that single issue.
            int parentId = filter.Issues.ToInt();
            filter.Issues = string.Empty;
            // Empty custom-field and closed-status lists are passed, because neither custom field
            // conditions nor closed-status exclusion apply to this query.
            IssuesSQLBuilder builder = new IssuesSQLBuilder(Context, filter, new List<CustomField>(), new List<int>());

            // This four-argument AddWhere only records the clause text. The value behind
            // :hierarchykey is bound separately, by AddParameter under the same name without the
            // colon.
            builder.AddWhere(IssuesSQLBuilder.TABLE_ISSUES, IssuesSQLBuilder.COLUMN_ISSUES_HIERARCHYKEY, "LIKE", ":hierarchykey");

            // Descendants carry the parent id wrapped in pipes inside their hierarchy key. For
            // parent 42, the pattern is "%|42|%".
            builder.AddParameter("hierarchykey", string.Format("%|{0}|%", parentId));

            // Generate with no argument selects gemini_issues.* with no row limit, so the whole
            // row is available for mapping.
            ISQLQuery query = builder.Generate();

            // AddEntity maps the selected gemini_issues columns onto Issue. The distinct-root
            // transformer then keeps one entity per issue when LEFT JOINs repeat a row.
            query.AddEntity(typeof(Issue));
            query.SetResultTransformer(new DistinctRootEntityResultTransformer());

            // Results are evicted so that callers can change them without those changes being
            // flushed back.
            return Evict((List<Issue>)query.List<Issue>());
        }

        /// <summary>
        /// Returns issues whose fixed-in version is neither released nor archived, ordered by
        /// version order first. The version conditions refer to gemini_versions, so AddWhere adds a
        /// LEFT JOIN on the issue's fixed-in version. An issue with no fixed-in version has nulls
        /// in those columns and fails the = 0 tests, so it is left out of the roadmap.
        /// </summary>
        public List<Issue> GetRoadmap(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses)
        {
            // The sort field is held back so that version order can be the primary sort. The
            // caller's sort is then applied after it as a tiebreak.
            string sortField = filter.SortField;
            filter.SortField = string.Empty;

            // The constructor runs AddOrders while the sort field is empty, so the caller's sort
            // is not added at this point.
            IssuesSQLBuilder builder = new IssuesSQLBuilder(Context, filter, customFields, closedStatuses);

            builder.AddWhere(IssuesSQLBuilder.TABLE_VERSIONS, IssuesSQLBuilder.COLUMN_VERSIONS_RELEASED, "=", ":versiondreleased");
            // Parameter names must not clash with any name the constructor's filters already
            // bound, since the dictionary rejects duplicates.
            builder.AddParameter("versiondreleased", 0);

            builder.AddWhere(IssuesSQLBuilder.TABLE_VERSIONS, IssuesSQLBuilder.COLUMN_VERSIONS_ARCHIVED, "=", ":versiondarchived");
            builder.AddParameter("versiondarchived", 0);

            // The versions join added by the where clauses above is reused here; AddJoin does not
            // add it twice.
            builder.AddOrder(IssuesSQLBuilder.TABLE_VERSIONS, IssuesSQLBuilder.COLUMN_VERSIONS_ORDER, SortDirection.Ascending);

            // We have to check whether a sort is gonna come after this
            if (!sortField.HasValue())
            {
                // Without a caller sort, items in the same version are ordered by the issue type's
                // seq column, which adds a join to gemini_issuetypes.
                builder.AddOrder(IssuesSQLBuilder.TABLE_TYPES, IssuesSQLBuilder.COLUMN_TYPES_SEQUENCE, SortDirection.Ascending);
            }
            else
            {
                // The held-back field is put back on the filter object so that AddOrders can read
                // it. The filter keeps this value after the call.
                filter.SortField = sortField;
                builder.AddOrders();
            }

            ISQLQuery query = builder.Generate();

            query.AddEntity(typeof(Issue));
            query.SetResultTransformer(new DistinctRootEntityResultTransformer());

            return Evict((List<Issue>)query.List<Issue>());
        }

        /// <summary>
        /// Quick search over summaries and issue keys, returning at most maxResults issues. The
        /// caller's filter is left with SearchKeywords empty and GroupDependencies false. An empty
        /// keyword gives the pattern %%, which matches every row whose summary or key is not null.
        /// </summary>
        public List<Issue> GetIssues(IssuesFilter filter, int maxResults, List<CustomField> customFields, List<int> closedStatuses)
        {
            // The copy is taken before the filter is changed below.
            IssuesFilter dupFilter = new IssuesFilter(filter);

            // The keyword is wrapped for LIKE here and cleared from the filter, so that the
            // builder's full keyword search does not also run.
            string search = string.Format("%{0}%", filter.SearchKeywords); // We apply it later

            filter.SearchKeywords = string.Empty;

            // GroupDependencies is inverted here. When it was set, only top-level items (no
            // parent) are returned.
            bool first = !filter.GroupDependencies;

            // The flag is cleared before the builder reads the filter, so the builder treats
            // grouping as off for this query.
            filter.GroupDependencies = false;

            IssuesSQLBuilder builder = new IssuesSQLBuilder(Context, filter, customFields, closedStatuses);

            // If not turned on make sure we search in the keywords
            string sql = string.Format("({0}.{1} LIKE :SKEY OR {2}.{3} {5} '-' {5} CAST({0}.{4} AS {6}(100)) LIKE :SKEY)", IssuesSQLBuilder.TABLE_ISSUES, IssuesSQLBuilder.COLUMN_ISSUES_SUMMARY, IssuesSQLBuilder.TABLE_PROJECTS, IssuesSQLBuilder.COLUMN_PROJECTS_CODE, IssuesSQLBuilder.COLUMN_ISSUES_ISSUEID, SessionManager.Syntax.StringPlus, SessionManager.Syntax.NVarcharType);
            // The clause matches either the summary, or a key built from the project code, a dash
            // and the issue id cast to text, using the dialect's concatenation operator and string
            // type. For project code ABC and issue 42 the key is ABC-42, so the search C-4, bound
            // as %C-4%, matches it.
            builder.AddWhere(sql);
            // The same :SKEY placeholder appears twice in the clause but is bound once.
            builder.AddParameter("SKEY", search);
            // The string overload of AddWhere adds no join, so the projects join that the clause
            // refers to is added here. AddJoin ignores it if a project sort already added it.
            builder.AddJoin(IssuesSQLBuilder.TABLE_PROJECTS, IssuesSQLBuilder.TABLE_ISSUES);

            if (!first)
            {
                // Only items with no parent issue pass, so child items are left out of the
                // results.
                builder.AddWhere(string.Format("{0}.{1} IS NULL", IssuesSQLBuilder.TABLE_ISSUES, IssuesSQLBuilder.COLUMN_ISSUES_PARENT));
            }

            // maxResults is handed on to GenerateSQL, where 0 or less means no row limit.
            ISQLQuery query = builder.Generate(maxResults);

            query.AddEntity(typeof(Issue));
            query.SetResultTransformer(new DistinctRootEntityResultTransformer());

            return Evict((List<Issue>)query.List<Issue>());
        }


        /// <summary>
        /// Wraps caller-supplied outer SQL around a distinct-id subquery built from a copy of the
        /// filter, so the caller's filter is not changed. outerSQL must contain a {0} placeholder
        /// and must select the columns NHibernate needs to map T. Any extra named parameters it
        /// uses are passed in parameters; names starting with LIST are bound as lists.
        /// </summary>
        public IList<T> GetIDsQuery<T>(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses, string outerSQL, Dictionary<string, object> parameters = null)
        {
            filter = new IssuesFilter(filter);
            // With GroupDependencies off, GenerateSQL does not append hierarchykey on this flag's
            // account, so the inner query selects the issue id alone.
            filter.GroupDependencies = false;

            IssuesSQLBuilder builder = new IssuesSQLBuilder(Context, filter, customFields, closedStatuses);

            // GenerateDistinctIDs also clears the builder's ORDER BY terms, so the inner query is
            // unordered and any ordering must come from outerSQL.
            ISQLQuery query = builder.GenerateDistinctIDs(outerSQL, parameters);

            query.AddEntity(typeof(T));

            query.SetResultTransformer(new DistinctRootEntityResultTransformer());

            // Unlike the other queries, these entities are not evicted.
            return query.List<T>();
        }

        /// <summary>
        /// Runs the whole filter in one query with no paging and no row limit. It selects
        /// gemini_issues.* and returns evicted entities.
        /// </summary>
        public List<Issue> GetFiltered(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses)
        {
            IssuesSQLBuilder builder = new IssuesSQLBuilder(Context, filter, customFields, closedStatuses);

            ISQLQuery query = builder.Generate();

            query.AddEntity(typeof(Issue));
            query.SetResultTransformer(new DistinctRootEntityResultTransformer());

            return Evict((List<Issue>)query.List<Issue>());
        }

        public List<int> GetFilteredIds(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses)
        {
            IssuesSQLBuilder builder = new IssuesSQLBuilder(Context, filter, customFields, closedStatuses);
            // GenerateDistinct puts the issue id first, followed by the sort columns and, in
            // grouped mode, hierarchykey. So r[0] is the id whatever the order terms are.
            var query = builder.GenerateDistinct();

            // The untyped List returns one object array per distinct row. The same id can appear
            // on several rows when the sort columns from joined tables differ.
            var results = query.List();

            // The dictionary removes duplicate ids that come from joined rows while keeping the
            // order of first appearance.
            Dictionary<int, int> ids = new Dictionary<int, int>(results.Count);

            foreach (object[] r in results)
            {
                // Convert.ToInt32 accepts whatever numeric type the driver returns for the id
                // column.
                var key = Convert.ToInt32(r[0]);

                if (!ids.ContainsKey(key))
                {
                    ids.Add(key, key);
                }
            }

            return ids.Keys.ToList();
        }

        /// <summary>
        /// Retrieve the issues surrounding the given issue for the given filter with one query
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="customFields"></param>
        /// <param name="closedStatuses"></param>
        /// <param name="issueId"></param>
        /// <param name="surround"></param>
        /// <param name="currentLocation"></param>
        /// <param name="total"></param>
        public List<Issue> GetSurrounding(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses, int issueId, int surround, out int currentLocation, out int total)
        {
            // Finds the issues just before and after issueId in the filtered list, using the
            // filter's own ORDER BY. currentLocation is the 1-based position of the issue and
            // total is the number of unique entries.
            IssuesSQLBuilder builder = new IssuesSQLBuilder(Context, filter, customFields, closedStatuses);

            // Passing the project id column as the extra column puts it at r[1], directly after
            // the issue id, so each navigation entry can carry its project.
            var query = builder.GenerateDistinct(IssuesSQLBuilder.TABLE_ISSUES + "." + IssuesSQLBuilder.COLUMN_ISSUES_PROJECTID);

            var results = query.List();

            // ids is used only for duplicate checks. all keeps the same unique keys in query
            // order, together with their project ids, for the walk below.
            Dictionary<int, int> ids = new Dictionary<int, int>(results.Count);

            List<Pair<int, int>> all = new List<Pair<int, int>>();

            foreach (object[] r in results)
            {
                var key = Convert.ToInt32(r[0]);

                // In grouped mode GenerateSQL appended hierarchykey as the last column. It is
                // therefore read from the end of the row, however many sort columns come before
                // it.
                if (filter.GroupDependencies || filter.GroupDependenciesOpen)
                {
                    var hierarchy = r[r.Length - 1] as string;

                    // In grouped mode, each row is folded onto the first id in its hierarchy key
                    // (its root). A root then occupies a single position in navigation.
                    if (hierarchy.HasValue())
                    {
                        var parents = hierarchy.SplitEntries(0);

                        if (parents.Count > 0)
                        {
                            key = parents[0];
                        }
                    }
                }

                if (!ids.ContainsKey(key))
                {
                    // The project id kept is the one from the first row seen for the key. In
                    // grouped mode that may be a child's row rather than the root's own.
                    var projectId = Convert.ToInt32(r[1]);
                    ids.Add(key, projectId);
                    all.Add(new Pair<int, int>(key, projectId));
                }
            }

            // These starting values are replaced when the target is found, and reset below when it
            // is not.
            currentLocation = 1;

            int index = 0;

            total = ids.Count;

            // Room for surround items on each side plus the target itself.
            List<Issue> returnIds = new List<Issue>(surround * 2 + 1);

            bool foundIssue = false;

            // Worked example: with all = [10, 11, 12, 13, 14, 15], issueId 13 and surround 1,
            // items 10 to 12 are added first. At 13 the list is cut to [12] and 13 is added. 14 is
            // added as surround drops from 1 to 0. At 15 the test sees 0 and stops. The result is
            // [12, 13, 14], with currentLocation 4 and total 6.
            foreach (var k in all)
            {
                index++;

                // In grouped mode the keys are root ids, so a child issue's own id does not appear
                // as a key here.
                if (k.Key == issueId)
                {
                    currentLocation = index;

                    // When the target is reached, only the last surround items before it are kept.
                    // After that, up to surround more items are taken.
                    var diff = returnIds.Count - surround;

                    if (diff > 0)
                    {
                        // The cut keeps the tail of the list, so items further back than surround
                        // positions before the target are dropped.
                        returnIds.RemoveRange(0, returnIds.Count - surround);
                    }

                    foundIssue = true;
                }
                else
                {
                    if (foundIssue)
                    {
                        // The post-decrement stops the loop once surround items have been added
                        // after the target. For example, with surround=2 the list is before2,
                        // before1, target, after1, after2.
                        if (surround-- == 0)
                        {
                            break;
                        }
                    }
                }

                // The window holds lightweight Issue objects with only Id and ProjectId set, not
                // entities loaded from the database.
                returnIds.Add(new Issue { Id = k.Key, ProjectId = k.Value });
            }

            if (!foundIssue)
            {
                returnIds = new List<Issue>();
                // When the issue is not in the result, an empty window is returned and position 1
                // of 1 is reported.
                total = 1;
                currentLocation = 1; // none found
            }

            return returnIds;
        }


        /// <summary>
        /// Filtering of list and paging
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="customFields"></param>
        /// <param name="closedStatuses"></param>
        /// <param name="page"></param>
        /// <param name="perPage"></param>
        /// <returns></returns>
        public List<Issue> GetFiltered(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses, int page, int perPage, out int total)
        {
            // A page size of zero or less falls back to 20.
            if (perPage <= 0) perPage = 20;

            // Pages the filtered results with two queries. A distinct-id query gives the total and
            // the page's ids, and a second query loads just those issues. In grouped mode each
            // entry is a root, so total counts roots rather than matching rows.
            IssuesSQLBuilder builder = new IssuesSQLBuilder(Context, filter, customFields, closedStatuses);

            ISQLQuery query = builder.GenerateDistinct();

            // Each row is an object array whose first element is the issue id. Repeats come from
            // joined tables whose sort columns differ between rows.
            var results = query.List();

            Dictionary<int, int> ids = new Dictionary<int, int>(results.Count);

            foreach (object[] r in results)
            {
                var key = Convert.ToInt32(r[0]);

                // As in GetSurrounding, grouped mode folds each row onto the first entry of its
                // hierarchy key. The second query loads ids without the filter, so a root is
                // listed even when only one of its children matched.
                if (filter.GroupDependencies || filter.GroupDependenciesOpen)
                {
                    var hierarchy = r[r.Length - 1] as string;

                    if (hierarchy.HasValue())
                    {
                        var parents = hierarchy.SplitEntries(0);

                        if (parents.Count > 0)
                        {
                            key = parents[0];
                        }
                    }
                }

                if (!ids.ContainsKey(key))
                {
                    ids.Add(key, key);
                }
            }

            // total is set before paging, so it covers every unique id even when the requested
            // page turns out to be empty.
            total = ids.Count;

            // Page is zero-based. For example, page=2 with perPage=20 returns ids 40 to 59 in the
            // order the query produced. Dictionary enumeration is relied on to preserve insertion
            // order.
            var skip = page * perPage;
            // max is the exclusive end of the page: ids at positions skip to max - 1 are taken.
            var max = skip + perPage;

            int x = 0;

            List<int> returnIds = new List<int>(perPage);

            // The loop stops at the first id past the page, so later ids are not walked.
            foreach (var k in ids)
            {
                if (x >= skip && x < max)
                {
                    returnIds.Add(k.Key);
                }
                else if (x >= max)
                {
                    break;
                }

                x++;
            }

            // A page past the end returns an empty list without running the second query, while
            // total still holds the full count.
            if (returnIds.Count == 0)
            {
                return new List<Issue>();
            }

            // The second query fetches full rows for just the paged ids. Clearing the where
            // clauses also clears the parameters, while joins and orders are kept so that the page
            // order is reproduced.
            builder.ClearWhere();
            // The page ids go through the List<int> overload of AddWhere. Up to 100 are bound as a
            // list parameter, and more than that are written into the SQL as literals. The LIST
            // prefix makes Generate bind them with SetParameterList.
            builder.AddWhere(IssuesSQLBuilder.TABLE_ISSUES, IssuesSQLBuilder.COLUMN_ISSUES_ISSUEID, "LISTPagedIssueIds", returnIds);

            var listQuery = builder.Generate();

            listQuery.AddEntity(typeof(Issue));
            listQuery.SetResultTransformer(new DistinctRootEntityResultTransformer());

            return Evict((List<Issue>)listQuery.List<Issue>());
        }

        /// <summary>
        /// Counts issues by year and week of their creation date, newest week first. It also
        /// reports the latest created and revised times and the total count, returned as an
        /// anonymous object with Breakdown, LastCreated, LastRevised and Total. The year and week
        /// expressions are raw SQL fragments, repeated in the ordering so that the ORDER BY matches
        /// the GROUP BY.
        /// </summary>
        public object GetBreakdown()
        {
            var result = Session.QueryOver<Issue>()
                .SelectList(list => list
                    .Select(Projections.SqlGroupProjection("DATEPART(YEAR, created) As [Year]", "DATEPART(YEAR, created)", new string[] { "Year" }, new IType[] { NHibernateUtil.Int32 }))
                    .Select(Projections.SqlGroupProjection("DATEPART(WEEK, created) As [Week]", "DATEPART(WEEK, created)", new string[] { "Week" }, new IType[] { NHibernateUtil.Int32 }))
                    .SelectCount(x => x.Id))
                .OrderBy(Projections.SqlGroupProjection("DATEPART(YEAR, created) As [Year]", "DATEPART(YEAR, created)", new string[] { "Year" }, new IType[] { NHibernateUtil.Int32 })).Desc
                .ThenBy(Projections.SqlGroupProjection("DATEPART(WEEK, created) AS [Week]", "DATEPART(WEEK, created)", new string[] { "Week" }, new IType[] { NHibernateUtil.Int32 })).Desc
                .List<object>();

            List<BD> breakdown = new List<BD>(result.Count);

            // Each row holds year, week and count, in the order of the select list.
            foreach (object[] row in result)
            {
                // The casts assume the driver returns Int32 for the week parts and for the count.
                breakdown.Add(new BD { Year = (int)row[0], Week = (int)row[1], Count = (int)row[2] });
            }

            // FutureValue followed by .Value runs the query at once. The three aggregates come
            // back as one object array in select order: latest Created, latest Revised, then the
            // count.
            var totals = (object[])Session.QueryOver<Issue>()
                .SelectList(list => list.SelectMax(i => i.Created).SelectMax(i => i.Revised).SelectCount(i => i.Id))
                .FutureValue<object>().Value;

            return new { Breakdown = breakdown, LastCreated = totals[0], LastRevised = totals[1], Total = totals[2] };
        }
        #endregion

        #region Methods

        /// <summary>
        /// One entry of the weekly breakdown: the year, the week number within that year, and how
        /// many issues were created in that week.
        /// </summary>
        class BD
        {
            public int Year { get; set; }
            public int Week { get; set; }
            public int Count { get; set; }
        }
        /// <summary>
        /// Deleting by entity goes through the id overload, so the same cleanup of dependent rows
        /// runs either way.
        /// </summary>
        public override void Delete(Issue entity)
        {
            Delete(entity.Id);
        }

        /// <summary>
        /// Each Session.Delete call with a query string runs the HQL with the id bound as Int32,
        /// and deletes every entity it returns. All dependants must be gone before the issue row
        /// itself is removed at the end.
        /// </summary>
        public override void Delete(int issueId)
        {
            // Every dependent row is deleted before the issue itself. IssueLink is removed in both
            // directions.
            Session.Delete("from Solvalix.Gemini.Commons.Entity.CodeCommit i where i.IssueId= ?", issueId, NHibernateUtil.Int32);

            // Enquiry rows come from the Breeze namespace but are keyed by IssueId like the
            // others.
            Session.Delete("from Solvalix.Gemini.Commons.Breeze.Enquiry i where i.IssueId= ?", issueId, NHibernateUtil.Int32);

            Session.Delete("from Solvalix.Gemini.Commons.Entity.IssueAudit i where i.IssueId= ?", issueId, NHibernateUtil.Int32);

            Session.Delete("from Solvalix.Gemini.Commons.Entity.IssueAttachment i where i.IssueId= ?", issueId, NHibernateUtil.Int32);

            // Remove comments
            Session.Delete("from Solvalix.Gemini.Commons.Entity.IssueComment i where i.IssueId= ?", issueId, NHibernateUtil.Int32);

            // Remove any resources
            Session.Delete("from Solvalix.Gemini.Commons.Entity.IssueResource i where i.IssueId= ?", issueId, NHibernateUtil.Int32);

            // Remove any components
            Session.Delete("from Solvalix.Gemini.Commons.Entity.IssueComponent c where c.IssueId= ?", issueId, NHibernateUtil.Int32);

            // Remove any versions
            Session.Delete("from Solvalix.Gemini.Commons.Entity.IssueAffectedVersion a where a.IssueId= ?", issueId, NHibernateUtil.Int32);

            // Remove any time logging
            Session.Delete("from Solvalix.Gemini.Commons.Entity.IssueTimeTracking i where i.IssueId= ?", issueId, NHibernateUtil.Int32);

            // Remove any watchers
            Session.Delete("from Solvalix.Gemini.Commons.Entity.IssueWatcher i where i.IssueId= ?", issueId, NHibernateUtil.Int32);

            // Remove widgets
            Session.Delete("from Solvalix.Gemini.Commons.Entity.IssueWidgetData i where i.IssueId= ?", issueId, NHibernateUtil.Int32);

            // Remove relations
            Session.Delete("from Solvalix.Gemini.Commons.Entity.IssueLink i where i.IssueId= ?", issueId, NHibernateUtil.Int32);
            Session.Delete("from Solvalix.Gemini.Commons.Entity.IssueLink i where i.OtherIssueId= ?", issueId, NHibernateUtil.Int32);

            // Remove custom fields
            Session.Delete("from Solvalix.Gemini.Commons.Entity.CustomFieldData i where i.IssueId= ?", issueId, NHibernateUtil.Int32);

            // Remove sources
            Session.Delete("from Solvalix.Gemini.Commons.Entity.SourceControlFile i where i.IssueId= ?", issueId, NHibernateUtil.Int32);

            // Remove test case links
            Session.Delete("from Solvalix.Gemini.Commons.Entity.TestCaseTestIssue i where i.IssueId= ?", issueId, NHibernateUtil.Int32);

            // Remove navigation cards
            Session.Delete("from Solvalix.Gemini.Commons.Entity.NavigationCard i where i.IssueId= ?", issueId, NHibernateUtil.Int32);

            // Remove votes
            Session.Delete("from Solvalix.Gemini.Commons.Entity.IssueVote i where i.IssueId= ?", issueId, NHibernateUtil.Int32);

            // The issue row itself is removed through the base repository only after every
            // dependent row above.
            base.Delete(issueId);

            // The flush makes the deletes run now rather than at transaction end.
            Session.Flush();
        }

        protected override void EvictRelated(Issue entity)
        {
        }

        /// <summary>
        /// Replaces the users assigned to an issue with resourceIds. All existing rows are deleted,
        /// then one row is saved per id. The saves are not flushed here, so they are written at the
        /// next flush. An empty list leaves the issue unassigned, and duplicate ids in the list are
        /// not filtered out.
        /// </summary>
        public void UpdateResources(int issueId, List<int> resourceIds)
        {
            var session = Session;
            session.Delete("from Solvalix.Gemini.Commons.Entity.IssueResource r where r.IssueId= ?", issueId, NHibernateUtil.Int32);
            // The delete is flushed before the inserts so that the new rows are not written ahead
            // of the old rows' removal.
            session.Flush();
            foreach (var resId in resourceIds)
            {
                // Each new row links the issue to one user id.
                session.Save(new IssueResource() { IssueId = issueId, UserId = resId });
            }
        }

        /// <summary>
        /// For each user in resources, returns the latest due date among that user's assigned
        /// issues that have a due date and are not in one of closedStatuses. Users with no such
        /// issue do not appear in the result.
        /// </summary>
        public List<Pair<int, DateTime?>> GetResourceAvailability(List<int> resources, List<int> closedStatuses)
        {
            // get items with due dates and group by resources
            var query = this.Session.CreateSQLQuery(@"SELECT gemini_issueresources.userid, MAX(gemini_issues.duedate) FROM gemini_issues JOIN gemini_issueresources ON gemini_issues.issueid = gemini_issueresources.issueid WHERE gemini_issues.issuestatusid NOT IN (:LISTStatus) AND gemini_issueresources.userid IN (:LISTResource) AND gemini_issues.duedate IS NOT NULL GROUP BY gemini_issueresources.userid");

            // The LIST names follow the builder's convention, but here the lists are bound
            // directly with SetParameterList.
            query.SetParameterList("LISTResource", resources);
            query.SetParameterList("LISTStatus", closedStatuses);

            var result = query.List();

            List<Pair<int, DateTime?>> datesResult = new List<Pair<int, DateTime?>>();

            foreach (object[] r in result)
            {
                // Some providers return the aggregate date as a string, so it is parsed in that
                // case.
                Pair<int, DateTime?> date = new Pair<int, DateTime?>(Convert.ToInt32(r[0]), r[1] is string ? DateTime.Parse((string)r[1]) : (DateTime?)r[1]);

                datesResult.Add(date);
            }

            return datesResult;
        }


        /// <summary>
        /// Replaces the user watchers of an issue with the ids in watchers, storing projectId on
        /// each new row. As with the other Update methods, the saves wait for the next flush.
        /// </summary>
        public void UpdateWatchers(int issueId, int projectId, List<int> watchers)
        {
            var session = Session;
            // Only user watchers are replaced. Watchers added by email address (non-null Email)
            // are kept.
            session.Delete("from Solvalix.Gemini.Commons.Entity.IssueWatcher w where w.IssueId= ? and w.Email is null", issueId, NHibernateUtil.Int32);
            // Flushing before the saves writes the delete first, as in UpdateResources.
            session.Flush();
            foreach (var watcher in watchers)
            {
                session.Save(new IssueWatcher() { IssueId = issueId, UserId = watcher, ProjectId = projectId });
            }
        }

        /// <summary>
        /// Same delete, flush and save pattern for components. An empty list removes every
        /// component from the issue.
        /// </summary>
        public void UpdateComponents(int issueId, List<int> componentIds)
        {
            var session = Session;

            session.Delete("from Solvalix.Gemini.Commons.Entity.IssueComponent c where c.IssueId= ?", issueId, NHibernateUtil.Int32);
            session.Flush();
            foreach (var cmpId in componentIds)
            {
                session.Save(new IssueComponent() { IssueId = issueId, ComponentId = cmpId });
            }
        }

        /// <summary>
        /// Moves every issue from one meta value to another, for example from one status to another
        /// status. The column is chosen from the runtime type of relation. Time types are handed to
        /// the overload that updates time entries instead.
        /// </summary>
        public void UpdateRelation(Solvalix.Foundation.Commons.Entity.BaseMetaEntity relation, int newId)
        {
            string column = string.Empty;

            // Each supported meta type maps to its own column on Issue.
            if (relation is IssueType)
            {
                column = "TypeId";
            }
            else if (relation is IssueStatus)
            {
                column = "StatusId";
            }
            else if (relation is IssuePriority)
            {
                column = "PriorityId";
            }
            else if (relation is IssueResolution)
            {
                column = "ResolutionId";
            }
            else if (relation is IssueSeverity)
            {
                column = "SeverityId";
            }
            else if (relation is TimeType)
            {
                // The as cast gives a TimeType expression, so overload resolution picks the
                // TimeType method, not this one.
                UpdateRelation(relation as TimeType, newId);
                return;
            }


            // This is an HQL bulk update, so it bypasses the session cache and entities already
            // loaded are not refreshed. If the type is not recognised, the column stays empty.
            IQuery q = Session.CreateQuery(string.Format("UPDATE Solvalix.Gemini.Commons.Entity.Issue SET {0} = :newId WHERE {0} = :oldId", column));

            q.SetInt32("newId", newId);

            q.SetInt32("oldId", relation.Id);

            // ExecuteUpdate runs the statement at once, rather than at the next flush.
            q.ExecuteUpdate();
        }

        /// <summary>
        /// Repoints time tracking entries, not issues, from the old time type id to newId.
        /// </summary>
        public void UpdateRelation(Solvalix.Gemini.Commons.Meta.TimeType relation, int newId)
        {
            IQuery q = Session.CreateQuery("UPDATE Solvalix.Gemini.Commons.Entity.IssueTimeTracking SET TimeTypeId = :newId WHERE TimeTypeId = :oldId");
            q.SetInt32("newId", newId);
            q.SetInt32("oldId", relation.Id);

            q.ExecuteUpdate();
        }

        /// <summary>
        /// Sets ProjectId to the new project on the issue's comments, attachments, time entries,
        /// custom field data and watchers. The issue row itself is not changed here. These are bulk
        /// HQL updates, so entities already loaded in the session keep their old ProjectId.
        /// </summary>
        public void MoveIssue(int issueId, int newProjectId)
        {
            // The ids are placed into the HQL as integers, so no user text reaches it.
            IQuery q = Session.CreateQuery(string.Format("UPDATE Solvalix.Gemini.Commons.Entity.IssueComment SET ProjectId = {1} WHERE IssueId = {0}", issueId, newProjectId));
            q.ExecuteUpdate();
            IQuery q2 = Session.CreateQuery(string.Format("UPDATE Solvalix.Gemini.Commons.Entity.IssueAttachment SET ProjectId = {1} WHERE IssueId = {0}", issueId, newProjectId));
            q2.ExecuteUpdate();
            Session.CreateQuery(string.Format("UPDATE Solvalix.Gemini.Commons.Entity.IssueTimeTracking SET ProjectId = {1} WHERE IssueId = {0}", issueId, newProjectId)).ExecuteUpdate();
            Session.CreateQuery(string.Format("UPDATE Solvalix.Gemini.Commons.Entity.CustomFieldData SET ProjectId = {1} WHERE IssueId = {0}", issueId, newProjectId)).ExecuteUpdate();
            Session.CreateQuery(string.Format("UPDATE Solvalix.Gemini.Commons.Entity.IssueWatcher SET ProjectId = {1} WHERE IssueId = {0}", issueId, newProjectId)).ExecuteUpdate();
        }

        /// <summary>
        /// Same delete, flush and save pattern for affected versions. An empty list clears them
        /// all.
        /// </summary>
        public void UpdateAffectedVersions(int issueId, List<int> versionIds)
        {
            var session = Session;
            session.Delete("from Solvalix.Gemini.Commons.Entity.IssueAffectedVersion v where v.IssueId= ?", issueId, NHibernateUtil.Int32);
            session.Flush();
            foreach (var vsnId in versionIds)
            {
                session.Save(new IssueAffectedVersion() { IssueId = issueId, VersionId = vsnId });
            }
        }

        /// <summary>
        /// Remaps a project's data to new ids for types, priorities, severities, resolutions,
        /// statuses, time types, link types and custom fields. In each pair, Key is the old id and
        /// Value the new one. Pairs run one statement at a time in list order, so if a later pair's
        /// old id equals an earlier pair's new id, rows moved by the first pair are moved again by
        /// the second.
        /// </summary>
        public void MoveTemplate(ProjectTemplateMove move)
        {
            var session = Session;

            foreach (Pair<int, int> type in move.Type)
            {
                // The placeholders are filled as new id, old id, then project. For example, pair 3
                // to 8 in project 5 gives set i.TypeId = 8 where i.ProjectId = 5 AND i.TypeId = 3.
                session.CreateQuery(string.Format("update Solvalix.Gemini.Commons.Entity.Issue i set i.TypeId = {0} where i.ProjectId = {2} AND i.TypeId = {1}", type.Value, type.Key, move.ProjectId)).ExecuteUpdate();
            }

            foreach (Pair<int, int> priority in move.Priority)
            {
                session.CreateQuery(string.Format("update Solvalix.Gemini.Commons.Entity.Issue i set i.PriorityId = {0} where i.ProjectId = {2} AND i.PriorityId = {1}", priority.Value, priority.Key, move.ProjectId)).ExecuteUpdate();
            }

            foreach (Pair<int, int> severity in move.Severity)
            {
                session.CreateQuery(string.Format("update Solvalix.Gemini.Commons.Entity.Issue i set i.SeverityId = {0} where i.ProjectId = {2} AND i.SeverityId = {1}", severity.Value, severity.Key, move.ProjectId)).ExecuteUpdate();
            }

            foreach (Pair<int, int> resolution in move.Resolution)
            {
                session.CreateQuery(string.Format("update Solvalix.Gemini.Commons.Entity.Issue i set i.ResolutionId = {0} where i.ProjectId = {2} AND i.ResolutionId = {1}", resolution.Value, resolution.Key, move.ProjectId)).ExecuteUpdate();
            }

            foreach (Pair<int, int> status in move.Status)
            {
                session.CreateQuery(string.Format("update Solvalix.Gemini.Commons.Entity.Issue i set i.StatusId = {0} where i.ProjectId = {2} AND i.StatusId = {1}", status.Value, status.Key, move.ProjectId)).ExecuteUpdate();
            }

            foreach (Pair<int, int> timeType in move.TimeType)
            {
                // Time entries are matched on their own ProjectId column, not through their issue.
                session.CreateQuery(string.Format("update Solvalix.Gemini.Commons.Entity.IssueTimeTracking i set i.TimeTypeId = {0} where i.ProjectId = {2} AND i.TimeTypeId = {1}", timeType.Value, timeType.Key, move.ProjectId)).ExecuteUpdate();
            }

            foreach (Pair<int, int> linkType in move.LinkType)
            {
                // Link types are remapped only for links whose source issue belongs to the
                // project.
                session.CreateQuery(string.Format("update Solvalix.Gemini.Commons.Entity.IssueLink i set i.LinkTypeId = {0} where i.IssueId IN (SELECT issue.Id from Solvalix.Gemini.Commons.Entity.Issue issue where issue.ProjectId = {2}) AND i.LinkTypeId = {1}", linkType.Value, linkType.Key, move.ProjectId)).ExecuteUpdate();
            }

            foreach (Pair<int, int> custom in move.CustomField)
            {
                // Custom field data rows are given their new field ids before the cleanup below,
                // so the rows just remapped survive it.
                session.CreateQuery(string.Format("update Solvalix.Gemini.Commons.Entity.CustomFieldData i set i.CustomFieldId = {0} where i.ProjectId = {2} AND i.CustomFieldId = {1}", custom.Value, custom.Key, move.ProjectId)).ExecuteUpdate();
            }

            // Last lets erase custom fields that shouldn't be there anymore
            if (move.CustomField.Count > 0)
            {
                // Rows for fields outside the new mapping are deleted. The NOT IN list holds the
                // new ids, and the Count check above keeps that list non-empty.
                var q = session.CreateQuery("delete from Solvalix.Gemini.Commons.Entity.CustomFieldData i where i.ProjectId = :projectid AND i.CustomFieldId NOT IN (:customs)");
                q.SetInt32("projectid", move.ProjectId);
                q.SetParameterList("customs", move.CustomField.Select(c => c.Value).ToList());
                q.ExecuteUpdate();
            }
            else
            {
                // With no custom field mapping at all, every custom field value in the project is
                // removed.
                session.Delete("from Solvalix.Gemini.Commons.Entity.CustomFieldData i where i.ProjectId = ?", move.ProjectId, NHibernateUtil.Int32);
            }

            // The flush pushes out the Session.Delete removals. The ExecuteUpdate statements above
            // already ran when they were called.
            session.Flush();

        }

        /// <summary>
        /// Moves issues from one organization to another with native SQL on gemini_issues. Issue
        /// entities already in the session are not refreshed by it.
        /// </summary>
        public void MoveOrganization(int oldOrganizationId, int? newOrganizationId)
        {
            var session = Session;
            ISQLQuery q;
            if (newOrganizationId != null)
            {
                // Passing null for the new organization clears the organization on every issue of
                // the old one.
                q = session.CreateSQLQuery(string.Format("update gemini_issues set organizationid= :newOrganizationId where organizationId = :oldOrganizationId"));
                q.SetInt32("newOrganizationId", newOrganizationId.Value);
            }
            else
            {
                q = session.CreateSQLQuery(string.Format("update gemini_issues set organizationid= NULL where organizationId = :oldOrganizationId"));
            }

            // The old organization is bound in both branches, and the new one only when it is
            // present.
            q.SetInt32("oldOrganizationId", oldOrganizationId);
            q.ExecuteUpdate();
        }

        #endregion

        /// <summary>
        /// One search token. IsSpecial marks and, or and grouping brackets, and IsBraces marks the
        /// brackets alone. Quoted phrases are stored with IsSpecial false even when their text
        /// reads and or or.
        /// </summary>
        private class SearchToken
        {
            public string Token { get; set; }
            public bool IsSpecial { get; set; }
            public bool IsBraces { get; set; }
        }

        /// <summary>
        /// Turns free-text search input into tokens and then into LOWER(...) LIKE conditions when
        /// full-text search is off. CreateSafeFullTextString prepares input for CONTAINS instead.
        /// </summary>
        private static class StringParser
        {
            /// <summary>
            /// Splits input on spaces and brackets outside quotes, keeps quoted phrases whole and
            /// marks and/or as operators, then inserts or between adjacent terms. For the input "a
            /// b" c, the tokens are the phrase a b, then or, then c. Brackets that do not pair up
            /// count as text.
            /// </summary>
            public static List<SearchToken> ParseSearchString(string searchString)
            {
                // These characters end a token only outside a quoted phrase.
                char[] parenchars = new char[] { ' ', '(', ')' };

                List<SearchToken> tokens = new List<SearchToken>();

                int openParens = 0;
                int closeParens = 0;

                StringBuilder currentToken = new StringBuilder();
                // numQuotes counts the quotes that opened or closed a phrase, so an odd value
                // means the scan is inside a phrase.
                int numQuotes = 0;
                // A List is used so that FindIndex can look ahead for a matching quote or bracket.
                List<char> searchStringChars = new List<char>(searchString.ToCharArray());

                //Loop through every character in the String
                for (int i = 0; i < searchStringChars.Count; i++)
                {
                    char thisChar = searchStringChars[i];

                    if (thisChar == '\"')
                    {
                        if (numQuotes % 2 == 0)
                        {
                            //If the next quote is null that means that this is the end of the
                            //search string
                            if (searchStringChars.FindIndex(i + 1, s => s == '\"') == -1)
                            {
                                // A quote with no later partner is kept as an ordinary character,
                                // so abc" becomes the single token abc".
                                currentToken.Append(thisChar);
                                continue;
                            }
                            else
                            {
                                // The opening quote is dropped rather than added to the token.
                                numQuotes++;
                                continue;
                            }
                        }
                        else
                        {
                            //Since we are at the end of a quote add this token to the list
                            numQuotes++;
                            // A pair of quotes with nothing between them still adds a token, with
                            // empty text.
                            tokens.Add(new SearchToken { IsSpecial = false, Token = currentToken.ToString() });
                            currentToken = new StringBuilder();
                            continue;
                        }
                    }

                    // Outside a phrase, a space or bracket ends the current token.
                    if ((numQuotes %2 == 0) && parenchars.Contains(thisChar))
                    {
                        //take the current token and add it to the list if one exists
                        if (currentToken.Length > 0)
                        {
                            string token = currentToken.ToString();
                            // and and or are matched without regard to case, and any other word is
                            // a term.
                            tokens.Add(new SearchToken { IsSpecial = (string.Compare(token, "or", true) == 0 || string.Compare(token, "and", true) == 0), Token = token });
                            currentToken = new StringBuilder();
                        }

                        //depending on the character, handle it
                        switch (thisChar)
                        {
                            //If its a space then we do nothing
                            case ' ':
                                break;
                            //if its an open brace then we check and  see if there is a 
                            //close brace after it somewhere.
                            case '(':
                                // A bracket becomes a grouping token only when it is balanced: an
                                // open bracket needs a later close bracket, and a close bracket
                                // needs an unmatched open one. Otherwise it is kept as literal
                                // text.
                                if (searchStringChars.FindIndex(i + 1, s => s == ')') != -1)
                                {
                                    tokens.Add(new SearchToken { IsSpecial = true, Token = "(", IsBraces = true });
                                    // openParens and closeParens count only the brackets that
                                    // became tokens.
                                    openParens++;
                                }
                                else
                                {
                                    currentToken.Append(thisChar);
                                }
                                break;
                            //if its a close brace then we need to make sure that there
                            //is a corresponding open brace.
                            case ')':
                                if (closeParens < openParens)
                                {
                                    tokens.Add(new SearchToken { IsSpecial = true, Token = ")", IsBraces = true });
                                    closeParens++;
                                }
                                else
                                {
                                    currentToken.Append(thisChar);
                                }
                                break;
                        }
                    }
                    else
                    {
                        //Not a token so add it
                        currentToken.Append(thisChar);
                    }
                }

                if (currentToken.Length > 0)
                {
                    string token = currentToken.ToString();
                    tokens.Add(new SearchToken { IsSpecial = (string.Compare(token, "or", true) == 0 || string.Compare(token, "and", true) == 0), Token = token });
                }

                if ((numQuotes %2) == 1)
                {
                    // Both checks run after tokenising. Unbalanced brackets are already kept as
                    // literals, so only quote counts normally reach here.
                    throw new Exception("Invalid search string: Unmatched quotes. " + numQuotes + " double quote characters found in search string.");
                }
                // For the input ((a), both open brackets see a later close bracket, so openParens
                // is 2, while only one close bracket is matched. The counts differ and this
                // exception is thrown.
                if (openParens != closeParens)
                {
                    throw new Exception("Invalid search string: Unmatched parentheses" + Environment.NewLine + Environment.NewLine + "The search string has " + openParens + " open parentheses, and " + closeParens + " close parentheses.");
                }

                //If there is no operator between the quotes, add one. And if there is no operator between the parens add one
                for (int j = 1; j < tokens.Count; j++)
                {
                    // The loop reads Count on every pass, so an inserted or shifts the later
                    // tokens. On the next pass the inserted or is the special previous token, so
                    // nothing further is inserted there.
                    bool prevToken = !tokens[j - 1].IsSpecial;
                    bool curToken = !tokens[j].IsSpecial;

                    // An or goes between two terms, between a term and an opening bracket, and
                    // between a closing bracket and a term. For a (b c), the tokens a ( b c )
                    // become a or ( b or c ).
                    if ((prevToken && (curToken || tokens[j].Token.ToString() == "("))
                        ||
                        ((tokens[j - 1].Token.ToString() == ")")
                        && (curToken != false)))
                    {
                        tokens.Insert(j, new SearchToken { IsSpecial = true, Token = "or" });
                    }
                }


                return tokens;
            }

            /// <summary>
            /// Works on the token text alone, so a quoted phrase whose text is and or or is treated
            /// as an operator here, unlike in ParseSearchString.
            /// </summary>
            public static bool IsSearchTermToken(string token)
            {
                if (string.Compare(token, "and", true) == 0 || string.Compare(token, "or", true) == 0 || token == "(" || token == ")")
                {
                    return false;
                }
                return true;
            }


            /// <summary>
            /// Worked example: for tokens a, or, b on field F with paramName keyword, the result is
            /// (LOWER(F) LIKE :keyword0) or (LOWER(F) LIKE :keyword2), binding keyword0 to %a% and
            /// keyword2 to %b%. The term is lowered and compared with LOWER(F), so the match
            /// ignores case.
            /// </summary>
            public static string CreateWhereClause(string field, List<SearchToken> tokens, ref Dictionary<string, object> parameters, string paramName = "keyword")
            {
                StringBuilder sRet = new StringBuilder();
                // bCloseParen means an operator or bracket may be written out next. lastSpecial
                // means the last thing written was an operator or bracket, so no extra or is
                // needed before the next term.
                bool bCloseParen = false;
                bool lastSpecial = false;

                //Build the where clause scoring
                for (int i = 0; i < tokens.Count(); i++)
                {
                    // Operators and brackets are copied through as SQL, and each term becomes
                    // LOWER(field) LIKE :paramN. The parameter name is keyed by token position, so
                    // repeated calls with the same paramName reuse the value already added.
                    if (tokens[i].IsSpecial && (bCloseParen || tokens[i].IsBraces))
                    {
                        sRet.Append(' ');
                        sRet.Append(tokens[i].Token);

                        if (tokens[i].IsBraces)
                        {
                            // After a bracket, a following operator is still written out as SQL.
                            lastSpecial = bCloseParen = true;
                        }
                        else
                        {
                            bCloseParen = false;
                            lastSpecial = true;
                        }

                    }
                    else
                    {
                        if (i > 0)
                        {
                            if (!lastSpecial)
                            {
                                // Two terms in a row with nothing special between them are joined
                                // with or.
                                sRet.Append(" or ");
                            }
                        }

                        sRet.Append(" (");

                        sRet.Append("LOWER(");
                        sRet.Append(field);
                        sRet.Append(") LIKE :");

                        // The index is the token's position, so in the example the terms become
                        // keyword0 and keyword2, not keyword0 and keyword1.
                        string pm = paramName + i;

                        if (!parameters.ContainsKey(pm))
                        {
                            // The stored pattern is the lowered term wrapped in %, so the term may
                            // appear anywhere in the field.
                            parameters.Add(pm, string.Format("%{0}%", tokens[i].Token.ToLower()));
                        }

                        sRet.Append(pm);

                        sRet.Append(')');

                        //If the current token is special and this isnt the last token
                        //and the next token isnt special then add an and
                        //  ex: a is special, b is not. the result is a and b
                        if (tokens[i].IsSpecial && (i < tokens.Count - 1) && (!tokens[i + 1].IsSpecial))
                        {
                            sRet.Append(" or ");
                            bCloseParen = false;
                            lastSpecial = true;
                        }
                        else
                        {
                            lastSpecial = false;

                            // bCloseParen is set only when at least two tokens follow this one,
                            // that is, when i is below Count - 2.
                            if (i < tokens.Count() - 2)
                            {
                                bCloseParen = true;
                            }
                            else
                            {
                                bCloseParen = false;
                            }
                        }
                    }
                }

                return sRet.ToString();
            }

            /// <summary>
            /// Example: "foo bar holds a quote, so no or is inserted, and its single quote is
            /// balanced, giving "foo bar". The input is trimmed first, so leading and trailing
            /// spaces never turn into or.
            /// </summary>
            public static string CreateSafeFullTextString(string search)
            {
                search = search.Trim();

                // Space-separated words without quotes or explicit operators are joined with "or",
                // so full-text search matches any of them. An odd number of quotes is balanced by
                // appending one.
                if (search.Contains(' ') && !search.Contains('"') && !search.Contains(" or ", StringComparison.InvariantCultureIgnoreCase) && !search.Contains(" and ", StringComparison.InvariantCultureIgnoreCase))
                {
                    search = search.Replace(" ", " or ");
                }

                if (search.Count(k => k == '"') % 2 != 0)
                {
                    search = search + '"';
                }

                return search;
            }
        }

        /// <summary>
        /// Builds native SQL over gemini_issues from an IssuesFilter. The constructor fills the
        /// where, join and order lists and one parameter dictionary. The Generate methods assemble
        /// these into SELECT ... FROM gemini_issues LEFT JOIN ... WHERE ... AND ... ORDER BY ...,
        /// then bind the parameters. Parameter names must be unique, since they are stored with
        /// Dictionary.Add.
        /// </summary>
        public class IssuesSQLBuilder
        {
            /// <summary>
            /// One LEFT JOIN: Table AS TableAlias ON TableAlias.Column =
            /// OtherTableAlias.OtherColumn. Table together with OtherTable is the key AddJoin uses
            /// to skip duplicates.
            /// </summary>
            class Join
            {
                public string Table;
                public string TableAlias;
                public string Column;
                public string OtherTable;
                public string OtherTableAlias;
                public string OtherColumn;

                public string Left()
                {
                    return string.Format("{0}.{1}", TableAlias, Column);
                }

                public string Right()
                {
                    return string.Format("{0}.{1}", OtherTableAlias, OtherColumn);
                }
            }

            // TABLES AND COLUMNS

            // gemini_issues
            public const string TABLE_ISSUES = "gemini_issues";
            public const string COLUMN_ISSUES_SUMMARY = "summary";
            public const string COLUMN_ISSUES_DESCRIPTION = "longdesc";
            public const string COLUMN_ISSUES_ISSUEID = "issueid";
            public const string COLUMN_ISSUES_PROJECTID = "projectid";
            public const string COLUMN_ISSUES_PRIORITYID = "issuepriorityid";
            public const string COLUMN_ISSUES_RESOLUTIONID = "issueresolutionid";
            public const string COLUMN_ISSUES_SEVERITYID = "issueseverityid";
            public const string COLUMN_ISSUES_STATUSID = "issuestatusid";
            public const string COLUMN_ISSUES_TYPEID = "issuetypeid";
            public const string COLUMN_ISSUES_FIXEDINVERSIONID = "fixedinversionid";
            public const string COLUMN_ISSUES_CREATED = "created";
            public const string COLUMN_ISSUES_REVISED = "revised";
            public const string COLUMN_ISSUES_STARTDATE = "startdate";
            public const string COLUMN_ISSUES_DUEDATE = "duedate";
            public const string COLUMN_ISSUES_CLOSEDDATE = "closeddate";
            public const string COLUMN_ISSUES_RESOLVEDDATE = "resolveddate";
            public const string COLUMN_ISSUES_REPORTEDBY = "reportedby";
            public const string COLUMN_ISSUES_CREATOR = "creator";
            /// <summary>
            /// Appended as the last select column in grouped mode, and matched with LIKE in
            /// GetAllFromParent.
            /// </summary>
            public const string COLUMN_ISSUES_HIERARCHYKEY = "hierarchykey";
            public const string COLUMN_ISSUES_ISPARENT = "isparent";
            public const string COLUMN_ISSUES_REPEAT = "repeated";
            /// <summary>
            /// Originator data and type are exposed as the Source filter and the Source sort.
            /// </summary>
            public const string COLUMN_ISSUES_SOURCE = "originatordata";
            public const string COLUMN_ISSUES_SOURCE_TYPE = "originatortype";
            public const string COLUMN_ISSUES_VOTES = "votes";
            public const string COLUMN_ISSUES_ESTIMATED_HOURS = "estimatehours";
            public const string COLUMN_ISSUES_ESTIMATED_MINUTES = "estimateminutes";
            public const string COLUMN_ISSUES_PERCENT_COMPLETE = "percentcomplete";
            public const string COLUMN_ISSUES_LOGGED = "logged";
            public const string COLUMN_ISSUES_REMAINING = "remaining";
            public const string COLUMN_ISSUES_EXCESS = "excess";
            public const string COLUMN_ISSUES_VISIBILITY = "visibility";
            public const string COLUMN_ISSUES_SLASTATUS = "slastatus";
            public const string COLUMN_ISSUES_SLAID = "slaid";
            public const string COLUMN_ISSUES_SLARESOLUTION = "slaresolution";
            /// <summary>
            /// Null for top-level items. GetIssues tests this column with IS NULL to return only
            /// those.
            /// </summary>
            public const string COLUMN_ISSUES_PARENT = "parentissueid";
            public const string COLUMN_ISSUES_POINTS = "points";
            public const string COLUMN_ISSUES_ORGANIZATIONID = "organizationid";

            // gemini_affectedversions
            public const string TABLE_AFFECTED_VERSIONS = "gemini_affectedversions";
            public const string COLUMN_AFFECTED_VERSIONS_VERSIONID = "versionid";
            public const string COLUMN_AFFECTED_VERSIONS_VERSIONNUMBER = "versionnumber";
            /// <summary>
            /// There is no such column in the table. The name is matched in AddOrder and redirected
            /// to the versions alias.
            /// </summary>
            public const string COLUMN_AFFECTED_VERSIONS_VERSIONORDER = "versionorder"; // this is NOT in table, but required for sort
            public const string COLUMN_AFFECTED_VERSIONS_ISSUEID = "issueid";
            // gemini_versions
            public const string TABLE_VERSIONS = "gemini_versions";
            /// <summary>
            /// Equals TABLE_VERSIONS followed by _affected, which AddOrder writes out by hand for
            /// affected-version sorts.
            /// </summary>
            public const string TABLE_ALIAS_VERSIONS_AFFECTED = "gemini_versions_affected";
            public const string COLUMN_VERSIONS_VERSIONID = "versionid";
            public const string COLUMN_VERSIONS_VERSIONNUMBER = "versionnumber";
            public const string COLUMN_VERSIONS_RELEASED = "versionreleased";
            public const string COLUMN_VERSIONS_ARCHIVED = "versionarchived";
            public const string COLUMN_VERSIONS_ORDER = "versionorder";
            // gemini_resources
            public const string TABLE_RESOURCES = "gemini_issueresources";
            public const string COLUMN_RESOURCES_USERID = "userid";
            public const string COLUMN_RESOURCES_ISSUEID = "issueid";
            // this is in gemini_users (TABLE_USERS)
            public const string COLUMN_RESOURCES_FIRSTNAME = "firstname";
            // this is in gemini_users (TABLE_USERS)
            public const string COLUMN_RESOURCES_SURNAME = "surname";
            // this is NOT in gemini_users, required for sort
            public const string COLUMN_RESOURCES_FULLNAME = "fullname";
            // gemini_issuecomponents
            public const string TABLE_ISSUE_COMPONENTS = "gemini_issuecomponents";
            public const string COLUMN_ISSUE_COMPONENTS_COMPONENTID = "componentid";
            public const string COLUMN_ISSUE_COMPONENTS_ISSUEID = "issueid";
            // gemini_components
            public const string TABLE_COMPONENTS = "gemini_components";
            /// <summary>
            /// Same text as COLUMN_ISSUE_COMPONENTS_COMPONENTID, which lets the collection filter
            /// use this constant against the issue-components table.
            /// </summary>
            public const string COLUMN_COMPONENTS_COMPONENTID = "componentid";
            public const string COLUMN_COMPONENTS_NAME = "componentname";
            public const string COLUMN_COMPONENTS_ORDER = "componentorder";
            // gemini_issuecomments
            public const string TABLE_COMMENTS = "gemini_issuecomments";
            public const string COLUMN_COMMENTS_USERID = "userid";
            public const string COLUMN_COMMENTS_PROJECTID = "projectid";
            public const string COLUMN_COMMENTS_ISSUEID = "issueid";
            public const string COLUMN_COMMENTS_COMMENT = "comment";
            //gemini_customfielddata
            public const string TABLE_CUSTOM_FIELDS = "gemini_customfielddata";
            public const string COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID = "customfieldid";
            public const string COLUMN_CUSTOM_FIELDS_USERID = "userid";
            public const string COLUMN_CUSTOM_FIELDS_PROJECTID = "projectid";
            public const string COLUMN_CUSTOM_FIELDS_ISSUEID = "issueid";
            public const string COLUMN_CUSTOM_FIELDS_DATA = "fielddata";
            public const string COLUMN_CUSTOM_FIELDS_DATE = "datedata";
            public const string COLUMN_CUSTOM_FIELDS_NUMERIC = "numericdata";
            // gemini_issuetypes
            public const string TABLE_TYPES = "gemini_issuetypes";
            public const string COLUMN_TYPES_TYPEID = "typeid";
            public const string COLUMN_TYPES_DESC = "typedesc";
            public const string COLUMN_TYPES_SEQUENCE = "seq";
            // gemini_issuepriorities
            public const string TABLE_PRIORITIES = "gemini_issuepriorities";
            public const string COLUMN_PRIORITIES_PRIORITY_ID = "priorityid";
            public const string COLUMN_PRIORITIES_DESC = "prioritydesc";
            public const string COLUMN_PRIORITIES_SEQUENCE = "seq";
            // gemini_issueseverity
            public const string TABLE_SEVERITIES = "gemini_issueseverity";
            public const string COLUMN_SEVERITIES_SEVERITY_ID = "severityid";
            public const string COLUMN_SEVERITIES_DESC = "severitydesc";
            public const string COLUMN_SEVERITIES_SEQUENCE = "seq";
            // gemini_issuestatus
            public const string TABLE_STATUSES = "gemini_issuestatus";
            public const string COLUMN_STATUS_STATUS_ID = "statusid";
            public const string COLUMN_STATUS_DESC = "statusdesc";
            public const string COLUMN_STATUS_SEQUENCE = "seq";
            // gemini_issueresolutions
            public const string TABLE_RESOLUTIONS = "gemini_issueresolutions";
            public const string COLUMN_RESOLUTIONS_RESOLUTION_ID = "resolutionid";
            public const string COLUMN_RESOLUTIONS_SEQUENCE = "seq";
            public const string COLUMN_RESOLUTIONS_DESC = "resdesc";
            // gemini_projects
            public const string TABLE_PROJECTS = "gemini_projects";
            public const string COLUMN_PROJECTS_PROJECTID = "projectid"; // default
            public const string COLUMN_PROJECTS_CODE = "projectcode";
            public const string COLUMN_PROJECTS_NAME = "projectname";
            public const string COLUMN_PROJECTS_TYPE_SCHEMEID = "issuetypeschemeid";
            public const string COLUMN_PROJECTS_PRIORITY_SCHEMEID = "issuepriorityschemeid";
            public const string COLUMN_PROJECTS_SEVERITY_SCHEMEID = "issueseverityschemeid";
            public const string COLUMN_PROJECTS_STATUS_SCHEMEID = "issueworkflowid";
            //gemini_users
            public const string TABLE_USERS = "gemini_users";
            /// <summary>
            /// Equals TABLE_USERS followed by _resource, which AddOrder writes out by hand when
            /// sorting by assignee name.
            /// </summary>
            public const string TABLE_ALIAS_USER_RESOURCE = "gemini_users_resource";
            public const string COLUMN_USERS_USERID = "userid";    // default
            public const string COLUMN_USERS_FIRSTNAME = "firstname";
            public const string COLUMN_USERS_SURNAME = "surname";
            /// <summary>
            /// This is the concatenation operator for the current dialect, which gives "firstname +
            /// ' ' + surname" or its equivalent.
            /// </summary>
            public static string COLUMN_USERS_FULLNAME = string.Format("firstname {0} ' ' {0} surname", SessionManager.Syntax.StringPlus);
            // gemini_watchissues
            public const string TABLE_WATCHERS = "gemini_watchissues";
            public const string COLUMN_WATCHERS_USERID = "userid";
            public const string COLUMN_WATCHERS_EMAIL = "email";
            public const string COLUMN_WATCHERS_ISSUEID = "issueid";
            // gemini_timetracking
            public const string TABLE_TIMETRACKING = "gemini_timetracking";
            public const string COLUMN_TIMETRACKING_USERID = "userid";
            public const string COLUMN_TIMETRACKING_ISSUEID = "issueid";
            public const string COLUMN_TIMETRACKING_ENTRYDATE = "timeentrydate";
            public const string COLUMN_TIMETRACKING_TIMETYPE = "timetypeid";

            public const string TABLE_GROUPS = "gemini_projectgroups";
            public const string COLUMN_GROUPS_ID = "projectgroupid";
            public const string COLUMN_GROUPS_NAME = "projectgroupname";

            public const string TABLE_ORGANIZATION_MEMBERS = "gemini_organizationmembership";
            public const string COLUMN_ORGANIZATION_MEMBERS_ID = "organizationid";
            public const string COLUMN_ORGANIZATION_MEMBERS_USERID = "userid";

            public const string TABLE_SLA = "gemini_sla";
            public const string COLUMN_SLA_ID = "id";
            public const string COLUMN_SLA_INTERVAL = "interval";

            /// <summary>
            /// Complete conditions that GenerateSqlFrom joins with AND, so each one must stand on
            /// its own.
            /// </summary>
            private List<string> _where;
            /// <summary>
            /// An empty list means SELECT gemini_issues.*. Only GenerateDistinct and
            /// GenerateDistinctIDs fill it, and both restore it afterwards.
            /// </summary>
            private List<string> _selectColumns;
            /// <summary>
            /// Written out as LEFT JOINs in the order they were added, so a join must come after
            /// any join that its ON clause refers to.
            /// </summary>
            private List<Join> _joins;
            /// <summary>
            /// Complete ORDER BY terms, each ending in its direction.
            /// </summary>
            private List<string> _orders;
            /// <summary>
            /// Keys are parameter names without the colon. Keys that start with LIST are bound as
            /// lists.
            /// </summary>
            private Dictionary<string, object> _parameters;

            /// <summary>
            /// The filter is read here, and some filters also change it in place: Title,
            /// Description, Comments and SearchKeywords under full-text search, and the Watchers
            /// list.
            /// </summary>
            private IssuesFilter _filter;
            private List<CustomField> _customFields;
            private List<int> _closedStatuses;
            private UserContext _context;

            // NOTE: Decrease this if you're still getting errors about too many parameters
            private readonly int MAX_PARAMETER_COUNT = 100;

            /// <summary>
            /// The constructor applies every filter and the default sort at once. Later AddWhere
            /// and AddOrder calls add to these, and ClearWhere removes all where clauses and
            /// parameters.
            /// </summary>
            public IssuesSQLBuilder(UserContext context, IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses)
            {
                _where = new List<string>(10);
                _selectColumns = new List<string>(50);
                _joins = new List<Join>(10);
                _orders = new List<string>(5);
                _parameters = new Dictionary<string, object>(5);

                _filter = filter;
                _customFields = customFields;
                _closedStatuses = closedStatuses;
                _context = context;

                Initialise();
            }

            /// <summary>
            /// Runs every filter once and then the default sort. The order matters:
            /// AddStandardFilter binds LISTprojectid, which the custom field and keyword subqueries
            /// reuse. AddCollectionsFilter may join assignees, and AddViewOwnFilter checks for that
            /// join. AddSystemFilter may bind userid, which AddViewOwnFilter then leaves in place.
            /// </summary>
            private void Initialise()
            {
                AddStandardFilter();
                AddDatesFilter();
                AddSystemFilter();
                AddCollectionsFilter();
                AddCustomFieldFilter();
                AddKeywordFilter();
                AddVisibilityFilter();
                AddViewOwnFilter();
                AddOrders();
            }

            /// <summary>
            /// Produces SELECT DISTINCT gemini_issues.issueid over the filtered rows, with no ORDER
            /// BY, optionally wrapped in outerSql. The order list is cleared and not restored, so
            /// any later Generate call on this builder is unordered too.
            /// </summary>
            public ISQLQuery GenerateDistinctIDs(string outerSql = null, Dictionary<string, object> parameters = null)
            {
                // The caller's select list is swapped out only while the SQL is generated, so the
                // builder can still be reused afterwards.
                var currentColumn = _selectColumns;

                _selectColumns = new List<string>();
                _selectColumns.Add(TABLE_ISSUES + "." + COLUMN_ISSUES_ISSUEID);

                _orders.Clear();

                var sql = GenerateSQL(0);

                _selectColumns = currentColumn;

                ISQLQuery query;

                if (outerSql.HasValue())
                {
                    // Substring(7) drops the leading "SELECT " so that DISTINCT can be inserted.
                    // outerSql must hold a {0} placeholder for the inner query.
                    query = Generate(string.Format(outerSql, "SELECT DISTINCT " + sql.Substring(7)));
                }
                else
                {
                    // Without outer SQL the distinct id query is returned as it is.
                    query = Generate("SELECT DISTINCT " + sql.Substring(7));
                }

                // Caller parameters are bound after the builder's own, using the same LIST
                // convention.
                if (parameters != null)
                {
                    foreach (var kv in parameters)
                    {
                        if (kv.Key.StartsWith("LIST", StringComparison.InvariantCulture))
                        {
                            query.SetParameterList(kv.Key, kv.Value as global::System.Collections.IEnumerable);
                        }
                        else
                        {
                            query.SetParameter(kv.Key, kv.Value);
                        }
                    }
                }

                return query;
            }

            /// <summary>
            /// Selects the issue id, an optional extra column, each ORDER BY expression and, in
            /// grouped mode, hierarchykey, all under SELECT DISTINCT. The sort expressions are
            /// copied into the select list because SELECT DISTINCT needs every ORDER BY term to
            /// appear there. The caller's select list is restored afterwards, and the orders are
            /// kept.
            /// </summary>
            public ISQLQuery GenerateDistinct(string extraColumn = null)
            {
                var currentColumn = _selectColumns;

                _selectColumns = new List<string>();
                _selectColumns.Add(TABLE_ISSUES + "." + COLUMN_ISSUES_ISSUEID);

                // _orders holds terms that end in a direction, so this Contains check compares the
                // bare column with strings such as gemini_issues.projectid ASC. The loop below
                // skips any term that starts with the extra column, so that column is selected
                // once.
                if (extraColumn.HasValue() && !_orders.Contains(extraColumn))
                {
                    _selectColumns.Add(extraColumn);
                }

                // NOTE: we must wrap the * in () or in + in () - take care of that here
                int count = 1;
                string cpy;
                foreach (var order in _orders)
                {
                    // The issue id is already the first column.
                    if (!order.StartsWith("gemini_issues.issueid", StringComparison.InvariantCulture))
                    {
                        if (extraColumn == null || !order.StartsWith(extraColumn))
                        {
                            // ASC and DESC are stripped because a select expression cannot carry a
                            // direction.
                            cpy = order.Replace(" ASC", "").Replace(" DESC", "");

                            if (cpy.Contains("*", StringComparison.InvariantCultureIgnoreCase) || cpy.Contains("+", StringComparison.InvariantCultureIgnoreCase) || cpy.Contains("-", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Example: gemini_issues.loggedhours * 60 +
                                // gemini_issues.loggedminutes becomes (gemini_issues.loggedhours *
                                // 60 + gemini_issues.loggedminutes) AS col1, and the next such
                                // expression gets col2.
                                cpy = string.Format("({0}) AS col{1}", cpy, count++);
                            }

                            _selectColumns.Add(cpy);
                        }
                    }
                }

                var sql = GenerateSQL(0);

                // Restoring the list lets the same builder run Generate afterwards with the full
                // issue row selected.
                _selectColumns = currentColumn;

                return Generate("SELECT DISTINCT " + sql.Substring(7));
            }

            /// <summary>
            /// Creates the native query on a session from a new SessionManager, then binds every
            /// stored parameter. Names beginning with LIST are bound with SetParameterList and the
            /// rest with SetParameter.
            /// </summary>
            public ISQLQuery Generate(string sql)
            {
                var sessionManager = new SessionManager();
                ISQLQuery query = sessionManager.GetSession().CreateSQLQuery(sql);

                foreach (var p in _parameters)
                {
                    if (p.Key.StartsWith("LIST", StringComparison.InvariantCulture))
                    {
                        query.SetParameterList(p.Key, p.Value as global::System.Collections.IEnumerable);
                    }
                    else
                    {
                        query.SetParameter(p.Key, p.Value);
                    }
                }

                return query;
            }

            /// <summary>
            /// A maxResults above 0 rewrites the SQL with the dialect's row limit.
            /// </summary>
            public ISQLQuery Generate(int maxResults)
            {
                return Generate(GenerateSQL(maxResults));
            }

            public ISQLQuery Generate()
            {
                return Generate(GenerateSQL());
            }

            /// <summary>
            /// Builds the select list and hands the rest of the statement to GenerateSqlFrom.
            /// </summary>
            public string GenerateSQL(int maxResults = 0)
            {
                StringBuilder sql = new StringBuilder("SELECT ", 500);

                if (_selectColumns.Count == 0)
                {
                    // Without select columns the whole issue row is selected, which is what
                    // AddEntity(typeof(Issue)) maps. In that case no hierarchykey column is
                    // appended.
                    sql.Append("gemini_issues.*");
                }
                else
                {
                    foreach (string column in _selectColumns)
                    {
                        sql.Append(column);
                        // Each column is followed by a comma. The last comma is then either
                        // followed by hierarchykey or removed.
                        sql.Append(',');
                    }

                    // When dependencies are grouped, hierarchykey is appended as the final column.
                    // Callers read it as r[r.Length - 1] to fold children onto their root.
                    if (_filter.GroupDependencies || _filter.GroupDependenciesOpen)
                    {
                        sql.AppendFormat("{0}.{1}", TABLE_ISSUES, COLUMN_ISSUES_HIERARCHYKEY);
                    }
                    else
                    {
                        sql.Remove(sql.Length - 1, 1);
                    }
                }

                return GenerateSqlFrom(sql, maxResults);
            }

            /// <summary>
            /// Adds FROM, the joins, the where clauses and the ORDER BY to the select text. A
            /// custom field sort on fields 5 and 7 adds LEFT JOIN gemini_customfielddata AS
            /// gemini_customfielddata_5, whose ON clause tests the issue id and also limits
            /// customfieldid to the id list.
            /// </summary>
            public string GenerateSqlFrom(StringBuilder sql, int maxResults = 0)
            {
                sql.Append(" FROM gemini_issues ");

                if (_joins.Count > 0)
                {
                    foreach (Join j in _joins)
                    {
                        // Every join is a LEFT JOIN, so issues without related rows are kept and
                        // their related columns read as NULL. The IS NULL filters and the NOT IN
                        // OR IS NULL filters rely on this.
                        sql.AppendFormat(" LEFT JOIN {0} AS {1} ON {2}={3} ", j.Table, j.TableAlias, j.Left(), j.Right());
                    }
                }

                if (_where.Count > 0)
                {
                    sql.Append(" WHERE ");
                    foreach (string where in _where)
                    {
                        sql.Append(where);
                        sql.Append(" AND ");
                    }
                    // Removing five characters drops the trailing " AND ". The same trimming
                    // pattern applies to the trailing comma after the ORDER BY list.
                    sql.Remove(sql.Length - 5, 5);
                }

                if (_orders.Count > 0)
                {
                    // Orders are written in the order they were added, so earlier terms take
                    // precedence.
                    sql.Append(" ORDER BY ");
                    foreach (string order in _orders)
                    {
                        sql.Append(order);
                        sql.Append(",");
                    }
                    sql.Remove(sql.Length - 1, 1);
                }

                if (maxResults > 0)
                {
                    // When there is a limit, the dialect rewrites the SQL with its own row-limit
                    // syntax. A value of 0 means unlimited.
                    return new SessionManager().GetSession().GetSessionImplementation().Factory.Dialect.GetLimitString(new NHibernate.SqlCommand.SqlString(sql.ToString()), null, new NHibernate.SqlCommand.SqlString(maxResults.ToString())).ToString();
                }
                return sql.ToString();
            }

            #region Filters

            /// <summary>
            /// Return any items after (or before) a given date
            /// </summary>
            /// <param name="date"></param>
            /// <param name="table"></param>
            /// <param name="column"></param>
            /// <param name="parameter"></param>
            /// <param name="after"></param>
            private void AddDateFilter(DateTime date, string table, string column, string parameter, bool after)
            {
                // "After" bounds are inclusive (>=) and "before" bounds are exclusive (<). Because
                // the before date is moved to the next midnight, a before-date of the 10th still
                // includes every time on the 10th.
                AddWhere(table, column, after ? ">=" : "<", ":" + parameter);

                // Always clear the time, we want sensible dates
                if (after)
                {
                    // ClearTime drops the time of day, so an after-bound of 10:30 on the 10th
                    // starts at 00:00 on the 10th.
                    _parameters.Add(parameter, date.ClearTime());
                }
                else
                {
                    // The example above gives date < 11th 00:00. The same date as both after and
                    // before therefore selects one whole day, which is how the DueToday and
                    // DueYesterday style filters below work.
                    _parameters.Add(parameter, date.ClearTime().AddDays(1));
                }
            }

            /// <summary>
            /// Turns a filter date string into a condition. The unknown marker adds nothing, the
            /// has-value marker becomes IS NOT NULL, and the has-no-value marker becomes IS NULL.
            /// Any other text is parsed by ParseDateString, and text that does not parse adds
            /// nothing.
            /// </summary>
            private void AddDateFilter(string dateString, string table, string column, string parameter, bool after)
            {
                if (dateString == ParseDateString.RECENTUNKNOWN) return;

                if (dateString == ParseDateString.RECENTHASVALUE)
                {
                    AddIsNotNull(table, column);
                    return;
                }

                if (dateString == ParseDateString.RECENTHASNOVALUE)
                {
                    AddIsNull(table, column);
                    return;
                }

                DateTime? dt = ParseDateString.GetDateForString(dateString);

                if (dt != null)
                {
                    AddDateFilter(dt.Value, table, column, parameter, after);
                }
            }

            /// <summary>
            /// Each range is an inclusive after-bound plus a before-bound that covers its whole
            /// last day. Each bound uses its own parameter name so the dictionary accepts them all.
            /// The time-logged pair filters on gemini_timetracking, which AddWhere joins, so an
            /// issue passes when any one of its time entries is in range.
            /// </summary>
            public void AddDatesFilter()
            {
                AddDateFilter(_filter.CreatedAfter, TABLE_ISSUES, COLUMN_ISSUES_CREATED, "createdafter", true);
                AddDateFilter(_filter.CreatedBefore, TABLE_ISSUES, COLUMN_ISSUES_CREATED, "createdbefore", false);

                AddDateFilter(_filter.RevisedAfter, TABLE_ISSUES, COLUMN_ISSUES_REVISED, "revisedafter", true);
                AddDateFilter(_filter.RevisedBefore, TABLE_ISSUES, COLUMN_ISSUES_REVISED, "revisedbefore", false);

                AddDateFilter(_filter.InitialStartDate, TABLE_ISSUES, COLUMN_ISSUES_STARTDATE, "initialstartdate", true);
                AddDateFilter(_filter.FinalStartDate, TABLE_ISSUES, COLUMN_ISSUES_STARTDATE, "finalstartdate", false);

                AddDateFilter(_filter.InitialDueDate, TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "initialduedate", true);
                AddDateFilter(_filter.FinalDueDate, TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "finalduedate", false);

                AddDateFilter(_filter.InitialClosedDate, TABLE_ISSUES, COLUMN_ISSUES_CLOSEDDATE, "initialcloseddate", true);
                AddDateFilter(_filter.FinalClosedDate, TABLE_ISSUES, COLUMN_ISSUES_CLOSEDDATE, "finalcloseddate", false);

                AddDateFilter(_filter.InitialResolvedDate, TABLE_ISSUES, COLUMN_ISSUES_RESOLVEDDATE, "initialresolveddate", true);
                AddDateFilter(_filter.FinalResolvedDate, TABLE_ISSUES, COLUMN_ISSUES_RESOLVEDDATE, "finalresolveddate", false);

                AddDateFilter(_filter.TimeLoggedAfter, TABLE_TIMETRACKING, COLUMN_TIMETRACKING_ENTRYDATE, "timeloggedafter", true);
                AddDateFilter(_filter.TimeLoggedBefore, TABLE_TIMETRACKING, COLUMN_TIMETRACKING_ENTRYDATE, "timeloggedbefore", false);
            }

            /// <summary>
            /// Adds the closed-status exclusion and at most one preset condition chosen by
            /// SystemFilter. LateIssues excludes closed statuses even when IncludeClosed is set,
            /// and ClearIssues does not exclude them. In both cases, requesting a closed status
            /// explicitly leaves the exclusion off.
            /// </summary>
            public void AddSystemFilter()
            {
                // Check whether to include closed or not
                if ((!_filter.IncludeClosed && _filter.SystemFilter != IssuesFilter.SystemFilterTypes.ClearIssues)
                    || _filter.SystemFilter == IssuesFilter.SystemFilterTypes.LateIssues)
                {
                    // These are the statuses the caller asked for, which may be empty.
                    var statuses = _filter.GetStatuses();

                    // Closed statuses are excluded only when the caller did not explicitly ask for
                    // a closed status. If any requested status is closed, the filter is left alone
                    // so those items can still appear.
                    if (statuses.Intersect(_closedStatuses).Count() == 0)
                    {
                        // Passing true as notIn makes this NOT IN the closed statuses. The name
                        // LISTstatus differs from LISTstatuses in AddStandardFilter because both
                        // may be bound. An empty closed-status list adds nothing.
                        AddWhere(TABLE_ISSUES, COLUMN_ISSUES_STATUSID, "LISTstatus", _closedStatuses, true);
                    }
                }

                if (_filter.SystemFilter == IssuesFilter.SystemFilterTypes.LateIssues)
                {
                    // The before-bound moves to the next midnight, so this matches items due
                    // before tomorrow, today included.
                    AddDateFilter(DateTime.UtcNow.ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "lateissuesduedate", false);
                }
                else if (_filter.SystemFilter == IssuesFilter.SystemFilterTypes.RecentIssues)
                {
                    // Recent means on or after midnight five days ago (UTC).
                    AddDateFilter(DateTime.UtcNow.AddDays(-5).ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_CREATED, "recentlycreateddate", true);
                }
                else if (_filter.SystemFilter == IssuesFilter.SystemFilterTypes.RecentlyRevisedIssues)
                {
                    // Same five-day window as RecentIssues, but on the revised column.
                    AddDateFilter(DateTime.UtcNow.AddDays(-5).ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_REVISED, "recentlyreviseddate", true);
                }
                else if (_filter.SystemFilter == IssuesFilter.SystemFilterTypes.ClearIssues)
                {
                    // Closed on or after midnight five days ago. Closed statuses are not excluded
                    // for ClearIssues, so these items can appear.
                    AddDateFilter(DateTime.UtcNow.AddDays(-5).ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_CLOSEDDATE, "recentlycloseddate", true);
                }
                else if (_filter.SystemFilter == IssuesFilter.SystemFilterTypes.DueYesterday)
                {
                    AddDateFilter(DateTime.UtcNow.AddDays(-1).ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "dueyesterdayfrom", true);
                    AddDateFilter(DateTime.UtcNow.AddDays(-1).ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "dueyesterdayto", false);
                }
                else if (_filter.SystemFilter == IssuesFilter.SystemFilterTypes.DueToday)
                {
                    AddDateFilter(DateTime.UtcNow.ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "duetodayfrom", true);
                    AddDateFilter(DateTime.UtcNow.ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "duetodayto", false);
                }
                else if (_filter.SystemFilter == IssuesFilter.SystemFilterTypes.DueTomorrow)
                {
                    AddDateFilter(DateTime.UtcNow.AddDays(1).ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "duetomorrowfrom", true);
                    AddDateFilter(DateTime.UtcNow.AddDays(1).ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "duetomorrowto", false);
                }
                else if (_filter.SystemFilter == IssuesFilter.SystemFilterTypes.DueNext7Days)
                {
                    // Runs from tomorrow through the seventh day ahead, both included. Today is
                    // not part of it.
                    AddDateFilter(DateTime.UtcNow.AddDays(1).ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "duenextsevenfrom", true);
                    AddDateFilter(DateTime.UtcNow.AddDays(7).ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "duenextsevento", false);
                }
                else if (_filter.SystemFilter == IssuesFilter.SystemFilterTypes.Due7Days)
                {
                    // Due7Days covers the window from two days to eight days ahead, both days
                    // included.
                    AddDateFilter(DateTime.UtcNow.AddDays(2).ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "duenextsevenatfrom", true);
                    AddDateFilter(DateTime.UtcNow.AddDays(8).ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "duenextsevenatto", false);
                }
                else if (_filter.SystemFilter == IssuesFilter.SystemFilterTypes.DueNext14Days)
                {
                    // Tomorrow through the fourteenth day ahead, both included.
                    AddDateFilter(DateTime.UtcNow.AddDays(1).ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "duenextfourteenfrom", true);
                    AddDateFilter(DateTime.UtcNow.AddDays(14).ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "duenextfourteento", false);
                }
                else if (_filter.SystemFilter == IssuesFilter.SystemFilterTypes.DueNext30Days)
                {
                    // Tomorrow through the thirtieth day ahead, both included.
                    AddDateFilter(DateTime.UtcNow.AddDays(1).ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "duenextthirtyfrom", true);
                    AddDateFilter(DateTime.UtcNow.AddDays(30).ClearTime(), TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, "duenextthirtyto", false);
                }
                else if (_filter.SystemFilter == IssuesFilter.SystemFilterTypes.ParticipatingIn)
                {
                    // Matches issues the current user reported or created. The same :userid
                    // appears twice but is bound once.
                    AddWhere(String.Format("({0}.{1} = :userid OR {0}.{2} = :userid)", TABLE_ISSUES, COLUMN_ISSUES_REPORTEDBY, COLUMN_ISSUES_CREATOR));
                    // AddViewOwnFilter checks for this name before binding it again.
                    _parameters.Add("userid", _context.User.Entity.Id);
                }
            }

            /// <summary>
            /// Adds the project, id-list, meta, SLA, version, reporter, per-project type, source,
            /// points and repeat conditions. Every list-based condition goes through AddWhere,
            /// which adds nothing for an empty list.
            /// </summary>
            public void AddStandardFilter()
            {
                // Specified project takes precedence
                List<int> projectsIn = _filter.ProjectsIn;

                if (projectsIn.Count > 0)
                {
                    // Up to 100 project ids are bound as LISTprojectid. Above that they are
                    // written as literals, which matches the test the subqueries use.
                    AddWhere(TABLE_ISSUES, COLUMN_ISSUES_PROJECTID, "LISTprojectid", projectsIn, false);
                }
                else
                {
                    // A list holding one id that no project has keeps the IN clause valid. An
                    // empty project list then yields no rows instead of every project's rows.
                    AddWhere(TABLE_ISSUES, COLUMN_ISSUES_PROJECTID, "LISTprojectid", new List<int> { -999 }); // No projects, return nothing
                }

                // The unknown marker in Issues means no id filter. Otherwise GetIssues supplies
                // the id list.
                if (_filter.Issues != ParseDateString.RECENTUNKNOWN)
                {
                    AddWhere(TABLE_ISSUES, COLUMN_ISSUES_ISSUEID, "LISTissueid", _filter.GetIssues());
                }
                // Each meta list is matched with IN, or with NOT IN when its Not flag is set.
                // Items in the issues table always have these columns, so no null branch is added.
                AddWhere(TABLE_ISSUES, COLUMN_ISSUES_PRIORITYID, "LISTpriorities", _filter.GetPriorities(), _filter.PrioritiesNot);
                AddWhere(TABLE_ISSUES, COLUMN_ISSUES_RESOLUTIONID, "LISTresolutions", _filter.GetResolutions(), _filter.ResolutionsNot);
                AddWhere(TABLE_ISSUES, COLUMN_ISSUES_SEVERITYID, "LISTseverities", _filter.GetSeverities(), _filter.SeveritiesNot);
                AddWhere(TABLE_ISSUES, COLUMN_ISSUES_STATUSID, "LISTstatuses", _filter.GetStatuses(), _filter.StatusesNot);
                // Each list filter adds nothing when its list is empty. The flag beside it turns
                // IN into NOT IN.
                AddWhere(TABLE_ISSUES, COLUMN_ISSUES_TYPEID, "LISTtypes", _filter.GetTypes(), _filter.TypesNot);
                AddWhere(TABLE_ISSUES, COLUMN_ISSUES_VISIBILITY, "LISTvisibilities", _filter.GetVisibility(), _filter.VisibilityNot);
                AddWhere(TABLE_ISSUES, COLUMN_ISSUES_SLASTATUS, "LISTslastatuses", _filter.GetSLAStatus());

                // SLA-only means the issue has an SLA and no SLA resolution yet.
                if (_filter.OnlySLAItems)
                {
                    AddIsNull(TABLE_ISSUES, COLUMN_ISSUES_SLARESOLUTION);
                    AddIsNotNull(TABLE_ISSUES, COLUMN_ISSUES_SLAID);
                }

                var versions = _filter.GetVersions();

                // Version 0 stands for "no fixed-in version". A negated version filter also lets
                // through items with no version at all.
                if (versions.Contains(0))
                {
                    AddWhereWithNull(TABLE_ISSUES, COLUMN_ISSUES_FIXEDINVERSIONID, "LISTversions", versions, _filter.VersionsNot);
                }
                else
                {
                    if (_filter.VersionsNot)
                    {
                        AddIsNullOrIn(TABLE_ISSUES, COLUMN_ISSUES_FIXEDINVERSIONID, "LISTversion", versions, _filter.VersionsNot);
                    }
                    else
                    {
                        AddWhere(TABLE_ISSUES, COLUMN_ISSUES_FIXEDINVERSIONID, "LISTversion", versions, _filter.VersionsNot);
                    }
                }

                // Add reported by creator
                if (_filter.ReportedBy.Count > 0 && _filter.ReportedBy[0] != 0)
                {
                    // Reporter ids match either reportedby or creator. With ReportedByNot, the NOT
                    // applies to the whole OR.
                    AddWhere2Columns(TABLE_ISSUES, COLUMN_ISSUES_REPORTEDBY, COLUMN_ISSUES_CREATOR, "LISTreportedby", _filter.ReportedBy, _filter.ReportedByNot);
                }

                if (_filter.TypesByProject.Count > 0)
                {
                    StringBuilder whereProject = new StringBuilder();
                    whereProject.Append('(');

                    // The parameterised form is used only while the project count is below 20 and
                    // the total of type ids times projects is below 100. Above that, the ids are
                    // inlined as literals to keep within the driver's parameter limit.
                    bool secondTest = _filter.TypesByProject.Count < 20;

                    if (secondTest)
                    {
                        // Now we test whether our amount of arguments is under limit, if so we do optimal path
                        var arguments = _filter.TypesByProject.Select(t => t.Value).Aggregate((i, j) => i + '|' + j).ToIntList('|');

                        // Example: two projects with types 1|2|3 each give a joined list of six
                        // ids, and 6 * 2 = 12 is under 100, so the bound form is used. Aggregate
                        // needs a non-empty sequence, which the Count check above guarantees.
                        secondTest = arguments.Count * _filter.TypesByProject.Count < 100;
                    }

                    foreach (var p in _filter.TypesByProject)
                    {
                        if (secondTest)
                        {
                            whereProject.AppendFormat("({0}.{1} = :P_{3} AND {0}.{2} IN (:LISTTP_{3})) OR ", TABLE_ISSUES, COLUMN_ISSUES_PROJECTID, COLUMN_ISSUES_TYPEID, p.Key);
                            // Parameters are named after the project id, such as P_5 and LISTTP_5,
                            // so each project gets its own pair.
                            _parameters.Add("LISTTP_" + p.Key, p.Value.ToIntList('|'));
                            _parameters.Add("P_" + p.Key, p.Key);
                        }
                        else
                        {
                            // In the literal form, both the project id and the type ids are
                            // written into the SQL. The type list is parsed to integers first.
                            whereProject.AppendFormat("({0}.{1} = {4} AND {0}.{2} IN ({5})) OR ", TABLE_ISSUES, COLUMN_ISSUES_PROJECTID, COLUMN_ISSUES_TYPEID, p.Key, p.Key, p.Value.ToIntList('|').ToDelimited(",").TrimEnd(','));
                        }

                    }

                    // Removing the last four characters drops the trailing " OR " before the group
                    // is closed.
                    _where.Add(string.Format("{0})", whereProject.ToString(0, whereProject.Length - 4)));
                }

                if (_filter.SourceType != null)
                {
                    // The enum is bound as its integer value.
                    AddEquals(TABLE_ISSUES, COLUMN_ISSUES_SOURCE_TYPE, "sourcetype", (int)_filter.SourceType.Value);

                    if (_filter.Source.HasValue())
                    {
                        // With a source type, Source is used as the LIKE pattern as given, with no
                        // wildcards added.
                        _where.Add(string.Format("{0}.{1} LIKE :source", TABLE_ISSUES, COLUMN_ISSUES_SOURCE));
                        _parameters.Add("source", _filter.Source);
                    }
                }
                else if (_filter.Source.HasValue() && _filter.Source != ParseDateString.RECENTUNKNOWN)
                {
                    //No source type but add the string
                    _where.Add(string.Format("{0}.{1} LIKE :source", TABLE_ISSUES, COLUMN_ISSUES_SOURCE));
                    // Without a source type, the text is wrapped in % and matched anywhere in the
                    // originator data.
                    _parameters.Add("source", string.Format("%{0}%", _filter.Source));
                }

                if (_filter.PointsFrom != null)
                {
                    // Both point bounds are inclusive.
                    AddWhere(TABLE_ISSUES, COLUMN_ISSUES_POINTS, ">=", ":pointsfrom");
                    _parameters.Add("pointsfrom", _filter.PointsFrom.Value);
                }

                if (_filter.PointsTo != null)
                {
                    AddWhere(TABLE_ISSUES, COLUMN_ISSUES_POINTS, "<=", ":pointsto");
                    _parameters.Add("pointsto", _filter.PointsTo.Value);
                }

                if (_filter.Repeat.HasValue() && _filter.Repeat != ParseDateString.RECENTUNKNOWN)
                {
                    if (_filter.Repeat == ParseDateString.RECENTHASVALUE)
                    {
                        // The repeat markers select items with a non-empty or an empty repeat
                        // value. Any other text is matched anywhere in the value.
                        _where.Add(string.Format("{0}.{1} != ''", TABLE_ISSUES, COLUMN_ISSUES_REPEAT));
                    }
                    else if (_filter.Repeat == ParseDateString.RECENTHASNOVALUE)
                    {
                        _where.Add(string.Format("{0}.{1} = ''", TABLE_ISSUES, COLUMN_ISSUES_REPEAT));
                    }
                    else
                    {
                        AddWhere(TABLE_ISSUES, COLUMN_ISSUES_REPEAT, "LIKE", ":repeat");
                        _parameters.Add("repeat", string.Format("%{0}%", _filter.Repeat));
                    }
                }
            }

            /// <summary>
            /// Adds conditions on assignees, components, affected versions, watchers and time
            /// entries. Each one filters a LEFT-joined table, so an issue with several related rows
            /// can appear on several rows. With notNull set, a negated list becomes NOT IN OR IS
            /// NULL, which lets issues with no such rows pass.
            /// </summary>
            public void AddCollectionsFilter()
            {
                // Resources
                // NOTE: We don't include issue reporter / creator in this list anymore
                var resources = _filter.GetResources();

                // AssignedTo always includes the current user. The list returned by the filter is
                // added to in place.
                if (_filter.SystemFilter == IssuesFilter.SystemFilterTypes.AssignedTo && !resources.Contains(_context.User.Entity.Id))
                {
                    resources.Add(_context.User.Entity.Id);
                }

                // A lone 0 means "unassigned". It maps to IS NULL on the left-joined table, or to
                // IS NOT NULL when negated. A 0 mixed with other ids becomes "NULL or in list".
                if (resources.Count == 1 && resources[0] == 0)
                {
                    // Provide for NOT and normal unassigned logic
                    if (_filter.ResourcesNot)
                    {
                        // Negated unassigned means at least one assignee row exists.
                        AddIsNotNull(TABLE_RESOURCES, COLUMN_RESOURCES_USERID);
                    }
                    else
                    {
                        AddIsNull(TABLE_RESOURCES, COLUMN_RESOURCES_USERID);
                    }
                }
                else if (resources.Count > 1 && resources.Contains(0))
                {
                    // A list mixing 0 and real ids becomes (userid IS NULL OR userid in (...)).
                    // With ResourcesNot it becomes (userid IS NOT NULL AND userid NOT in (...)).
                    AddWhereWithNull(TABLE_RESOURCES, COLUMN_RESOURCES_USERID, "LISTresources", resources, _filter.ResourcesNot);
                }
                else
                {
                    // An empty list adds nothing, so no assignee condition is applied.
                    AddWhere(TABLE_RESOURCES, COLUMN_RESOURCES_USERID, "LISTresources", resources, _filter.ResourcesNot, true);
                }

                // Components
                var components = _filter.GetComponents();

                // Components follow the same three cases as assignees, on the issue-components
                // table.
                if (components.Count == 1 && components[0] == 0)
                {
                    // Provide for NOT and normal unassigned logic
                    if (_filter.ComponentsNot)
                    {
                        AddIsNotNull(TABLE_ISSUE_COMPONENTS, COLUMN_COMPONENTS_COMPONENTID);
                    }
                    else
                    {
                        AddIsNull(TABLE_ISSUE_COMPONENTS, COLUMN_COMPONENTS_COMPONENTID);
                    }
                }
                else if (components.Count > 1 && components.Contains(0))
                {
                    AddWhereWithNull(TABLE_ISSUE_COMPONENTS, COLUMN_COMPONENTS_COMPONENTID, "LISTcomponents", components, _filter.ComponentsNot);
                }
                else
                {
                    AddWhere(TABLE_ISSUE_COMPONENTS, COLUMN_COMPONENTS_COMPONENTID, "LISTcomponents", components, _filter.ComponentsNot, true);

                }

                // Affected Versions
                var affectedVersions = _filter.GetAffectedVersions();

                // Affected versions follow the same three cases, on gemini_affectedversions.
                if (affectedVersions.Count == 1 && affectedVersions[0] == 0)
                {
                    // Provide for NOT and normal unassigned logic
                    if (_filter.AffectedVersionsNot)
                    {
                        AddIsNotNull(TABLE_AFFECTED_VERSIONS, COLUMN_AFFECTED_VERSIONS_VERSIONID);
                    }
                    else
                    {
                        AddIsNull(TABLE_AFFECTED_VERSIONS, COLUMN_AFFECTED_VERSIONS_VERSIONID);
                    }
                }
                else if (affectedVersions.Count > 1 && affectedVersions.Contains(0))
                {
                    AddWhereWithNull(TABLE_AFFECTED_VERSIONS, COLUMN_AFFECTED_VERSIONS_VERSIONID, "LISTaffectedversions", affectedVersions, _filter.AffectedVersionsNot);
                }
                else
                {
                    AddWhere(TABLE_AFFECTED_VERSIONS, COLUMN_AFFECTED_VERSIONS_VERSIONID, "LISTaffectedversions", affectedVersions, _filter.AffectedVersionsNot, true);
                }

                // Watchers
                if (_filter.SystemFilter == IssuesFilter.SystemFilterTypes.CurrentlyWatching && !_filter.Watchers.Contains(_context.User.Entity.Id))
                {
                    // CurrentlyWatching adds the current user to the filter's own Watchers list,
                    // which stays changed after the builder is built.
                    _filter.Watchers.Add(_context.User.Entity.Id);
                }

                // Watchers by user id, by email, or by both are OR-ed together. The first entry
                // being 0 means no user was chosen.
                if ((_filter.EmailWatchers.HasValue() || _filter.Watchers.Count > 0))
                {
                    if (_filter.Watchers.Count > 0 && _filter.Watchers[0] != 0 && _filter.EmailWatchers.IsEmpty())
                    {
                        // User ids only: AddWhere adds the join to gemini_watchissues.
                        AddWhere(TABLE_WATCHERS, "userid", "LISTwatchedby", _filter.Watchers);
                    }
                    else if ((_filter.Watchers.Count == 0 || _filter.Watchers[0] == 0) && _filter.EmailWatchers.HasValue())
                    {
                        // Email addresses only: the string overload binds the address list under
                        // the same parameter name, since only one of these branches runs.
                        AddWhere(TABLE_WATCHERS, COLUMN_WATCHERS_EMAIL, "LISTwatchedby", _filter.GetEmailWatchers(), false);
                    }
                    else if (_filter.Watchers.Count > 0 && _filter.Watchers[0] != 0 && _filter.EmailWatchers.HasValue())
                    {
                        AddJoin(TABLE_WATCHERS, TABLE_ISSUES);

                        // The user ids and the addresses are bound as two separate lists, and an
                        // issue passes when either one matches.
                        _where.Add(string.Format(" ( {0}.{1} in (:LISTwatchedby) OR {0}.{2} in (:LISTwatchedbyemail) ) ", TABLE_WATCHERS, "userid", COLUMN_WATCHERS_EMAIL));

                        _parameters.Add("LISTwatchedby", _filter.Watchers);
                        // The combined user and email watcher filter joins the watchers table
                        // explicitly, because it bypasses AddWhere.
                        _parameters.Add("LISTwatchedbyemail", _filter.GetEmailWatchers());
                    }
                }
                // Time Logging
                var timeLogged = _filter.GetTimeLoggedBy();

                if (_filter.SystemFilter == IssuesFilter.SystemFilterTypes.TimeLoggedByMe && !timeLogged.Contains(_context.User.Entity.Id))
                {
                    // TimeLoggedByMe adds the current user to the list returned by the filter.
                    timeLogged.Add(_context.User.Entity.Id);
                }

                // Each time-entry condition is skipped when its list is empty.
                AddWhere(TABLE_TIMETRACKING, "userid", "LISTtimeloggers", timeLogged); // Gets by user
                // A negated time type list also keeps issues that have no time entries.
                AddWhere(TABLE_TIMETRACKING, COLUMN_TIMETRACKING_TIMETYPE, "LISTtimetypes", _filter.GetTimeTypes(), _filter.TimeTypesNot, true);
            }


            /// <summary>
            /// Limits items by the visibility groups in the current user's ProjectGroups. For
            /// example, if group 3 has a membership with no project and group 8 has one for project
            /// 5, the clause reads ((visibility IN (:LISTvisibility)) OR ((projectid = 5 AND
            /// visibility = 8) )), with LISTvisibility bound to [3].
            /// </summary>
            public void AddVisibilityFilter()
            {
                // Groups that have a membership with no project apply across all projects, so
                // their ids are matched on visibility alone. Groups that have only project-scoped
                // memberships are matched per (project, group) pair.
                List<int> projectsAllUsersAdmin = _context.User.ProjectGroups.Where(p => p.Members.Find(m => !m.ProjectId.HasValue) != null).Select(p => p.Id).ToList();

                // For each group that has any project-scoped membership, all of its memberships
                // are taken.
                List<List<ProjectGroupMembership>> allTheRest = _context.User.ProjectGroups.Where(p => p.Members.Find(m => m.ProjectId.HasValue) != null).Select(p => p.Members).ToList();

                StringBuilder groups = new StringBuilder(" (");
                bool found = false;

                foreach (List<ProjectGroupMembership> memberships in allTheRest)
                {
                    foreach (ProjectGroupMembership m in memberships)
                    {
                        // Groups already matched on visibility alone need no per-project pairs.
                        if (!projectsAllUsersAdmin.Contains(m.ProjectGroupId))
                        {
                            // The project and group ids are integers written straight into the
                            // SQL, so this part binds no parameters.
                            groups.AppendFormat("({0}.{1} = {3} AND {0}.{2} = {4}) OR ", TABLE_ISSUES, COLUMN_ISSUES_PROJECTID, COLUMN_ISSUES_VISIBILITY, m.ProjectId, m.ProjectGroupId);
                            found = true;
                        }
                    }
                }

                if (projectsAllUsersAdmin.Count > 0)
                {
                    if (!found)
                    {
                        // Without any project pairs, the visibility list stands alone as the
                        // clause.
                        _where.Add(string.Format(" ({0}.{1} IN (:LISTvisibility)) ", TABLE_ISSUES, COLUMN_ISSUES_VISIBILITY));
                    }
                    else
                    {
                        // Inserting at the front opens one more bracket, which the extra ) below
                        // closes.
                        groups.Insert(0, string.Format(" (({0}.{1} IN (:LISTvisibility)) OR ", TABLE_ISSUES, COLUMN_ISSUES_VISIBILITY));
                    }

                    _parameters.Add("LISTvisibility", projectsAllUsersAdmin);
                }

                if (found)
                {

                    // Cutting three characters removes the trailing "OR " (the space before it
                    // stays). When the all-projects clause was inserted in front, an extra ")" is
                    // appended to close its outer parenthesis.
                    _where.Add(groups.ToString(0, groups.Length - 3) + (projectsAllUsersAdmin.Count > 0 ? "))" : ")"));
                }
            }

            /// <summary>
            /// For projects in ViewOwnProjects, only items the user reported, created or is
            /// assigned to are kept, and items in other projects are not affected.
            /// ViewOrganizationProjects works the same way for items the user reported or that
            /// belong to one of the user's organizations. A plain organization filter follows.
            /// </summary>
            public void AddViewOwnFilter()
            {
                if(_filter.ViewOwnProjects.Count > 0)
                {
                    // If resources are already left-joined, the join column is reused. Otherwise a
                    // correlated subquery checks assignment, so that no join is added that would
                    // multiply rows.
                    if (_joins.Find(j => j.Table  == TABLE_RESOURCES) != null)
                    {
                        _where.Add("(gemini_issues.projectid NOT IN (:LISTViewOwnProjects) OR (gemini_issues.projectid IN (:LISTViewOwnProjects) AND (gemini_issues.reportedby = :userid OR gemini_issues.creator = :userid OR gemini_issueresources.userid = :userid)))");
                    }
                    else
                    {
                        _where.Add("(gemini_issues.projectid NOT IN (:LISTViewOwnProjects) OR (gemini_issues.projectid IN (:LISTViewOwnProjects) AND (gemini_issues.reportedby = :userid OR gemini_issues.creator = :userid OR :userid IN (SELECT r.userid FROM gemini_issueresources r WHERE r.issueid = gemini_issues.issueid))))");
                    }
                    
                    // The same list is bound once and referenced twice in the clause.
                    _parameters.Add("LISTViewOwnProjects", _filter.ViewOwnProjects);

                    // userid may already have been added by the ParticipatingIn system filter.
                    // Adding it again would throw on the duplicate dictionary key.
                    if (!_parameters.ContainsKey("userid"))
                    {
                        _parameters.Add("userid", _context.User.Entity.Id);
                    }

                }
                
                if (_filter.ViewOrganizationProjects.Count > 0)
                {
                    // Same pattern for organization-limited projects. Here the user's organization
                    // ids are bound as LISTOrganizations.
                    _where.Add("(gemini_issues.projectid NOT IN (:LISTViewOrganizationProjects) OR (gemini_issues.projectid IN (:LISTViewOrganizationProjects) AND (gemini_issues.reportedby = :userid OR gemini_issues.organizationid IN (:LISTOrganizations))))");
                    _parameters.Add("LISTViewOrganizationProjects", _filter.ViewOrganizationProjects);

                    // These are the current user's organizations, not the ones chosen in the
                    // filter.
                    var userOrganizations = _context.User.Organizations.Select(c => c.Id).ToList();

                    if (userOrganizations.Count == 0)
                    {
                        // An empty list would produce an invalid IN (). The 0 keeps the SQL valid
                        // and matches no organization.
                        userOrganizations.Add(0);
                    }
                    
                    _parameters.Add("LISTOrganizations", userOrganizations);

                    if (!_parameters.ContainsKey("userid"))
                    {
                        _parameters.Add("userid", _context.User.Entity.Id);
                    }
                }

                var organizations = _filter.GetOrganizations();

                if (organizations.Count > 0)
                {
                    // Negating the organization filter also keeps issues with no organization,
                    // through the IS NULL branch that notNull adds.
                    AddWhere(TABLE_ISSUES, "organizationid", "LISTFOrganizations", organizations, _filter.OrganizationsNot, true);
                }
                
            }

            /// <summary>
            /// Adds title, description, comment and general keyword conditions. With full-text
            /// search on, each one becomes a CONTAINS call on prepared text. Otherwise the text is
            /// tokenised by StringParser, and each term becomes a LOWER(...) LIKE condition.
            /// Comment and keyword subqueries reuse :LISTprojectid from AddStandardFilter, or write
            /// the project ids as literals when there are more than 100.
            /// </summary>
            public void AddKeywordFilter()
            {
                var fullTextSearch = _context.Config.FullTextSearch;
                
                // Filter title
                if (_filter.Title.HasValue() && _filter.Title != ParseDateString.RECENTUNKNOWN)
                {
                    // Full text search
                    if (fullTextSearch)
                    {
                        // The prepared text replaces Title on the filter object itself.
                        _filter.Title = StringParser.CreateSafeFullTextString(_filter.Title);

                        AddWhere(string.Format("(CONTAINS(({0}.{1}),:title))", TABLE_ISSUES, COLUMN_ISSUES_SUMMARY));

                        // Bound as title. The non-full-text branch uses title0, title1 and so on
                        // instead, so the two never clash.
                        _parameters.Add("title", _filter.Title);
                    }
                    else
                    {
                        var tokens = StringParser.ParseSearchString(_filter.Title);
                        // The title terms are keyed by token position, for example title0 and
                        // title2 for a, or, b.
                        AddWhere("(" + StringParser.CreateWhereClause(string.Format("{0}.{1}", TABLE_ISSUES, COLUMN_ISSUES_SUMMARY), tokens, ref _parameters, "title") + ")");
                    }
                }

                // Filter description
                if (_filter.Description.HasValue() && _filter.Description != ParseDateString.RECENTUNKNOWN)
                {
                    // Full text search
                    if (fullTextSearch)
                    {
                        _filter.Description = StringParser.CreateSafeFullTextString(_filter.Description);
                        // Same treatment as the title, on the long description column.
                        AddWhere(string.Format("(CONTAINS(({0}.{1}),:description))", TABLE_ISSUES, COLUMN_ISSUES_DESCRIPTION));

                        _parameters.Add("description", _filter.Description);
                    }
                    else
                    {
                        var tokens = StringParser.ParseSearchString(_filter.Description);
                        AddWhere("(" + StringParser.CreateWhereClause(string.Format("{0}.{1}", TABLE_ISSUES, COLUMN_ISSUES_DESCRIPTION), tokens, ref _parameters, "description") + ")");
                    }
                }

                // Comments

                // Local storage helpers
                string sql = string.Empty;
                // This is the same ProjectsIn list that AddStandardFilter used, so the threshold
                // test below picks the same form it did.
                List<int> projectsIn = _filter.ProjectsIn;

                // Filter comments
                if (_filter.Comments.HasValue() && _filter.Comments != ParseDateString.RECENTUNKNOWN)
                {
                    // Above MAX_PARAMETER_COUNT, project ids are inlined as literals rather than
                    // bound, to stay under the parameter limit. Below it, the :LISTprojectid
                    // parameter added by AddStandardFilter is reused.
                    if (projectsIn.Count > MAX_PARAMETER_COUNT)
                    {
                        sql = string.Format("({0}.{1} IN (SELECT DISTINCT {2}.{3} FROM {2} WHERE {2}.{4} IN ({5}) AND visibility IN ({6}) AND ",
                            TABLE_ISSUES, COLUMN_ISSUES_ISSUEID, TABLE_COMMENTS, COLUMN_COMMENTS_ISSUEID, COLUMN_ISSUES_PROJECTID, projectsIn.ToDelimited(",").TrimEnd(','), _context.User.ProjectGroups.Select(p => p.Id).ToList().ToDelimited(",").TrimEnd(','));
                    }
                    else
                    {
                        // A comment counts only if its visibility is one of the user's group ids,
                        // written into the SQL as literals. With ProjectsIn empty, LISTprojectid
                        // is bound to the single id -999, so this subquery finds no comments.
                        sql = string.Format("({0}.{1} IN (SELECT DISTINCT {2}.{3} FROM {2} WHERE {2}.{4} IN (:LISTprojectid) AND visibility IN ({5}) AND ",
                            TABLE_ISSUES, COLUMN_ISSUES_ISSUEID, TABLE_COMMENTS, COLUMN_COMMENTS_ISSUEID, COLUMN_ISSUES_PROJECTID, _context.User.ProjectGroups.Select(p => p.Id).ToList().ToDelimited(",").TrimEnd(','));
                    }

                    if (fullTextSearch)
                    {
                        _filter.Comments = StringParser.CreateSafeFullTextString(_filter.Comments);

                        // The four closing brackets end the CONTAINS call, its group, the IN
                        // subquery and the outer bracket opened above.
                        sql += string.Format("(CONTAINS({0}.{1},:comments))))",
                             TABLE_COMMENTS, COLUMN_COMMENTS_COMMENT);

                        _parameters.Add("comments", _filter.Comments);
                    }
                    else
                    {
                        var tokens = StringParser.ParseSearchString(_filter.Comments);
                        // The comment terms are bound as comments0, comments1 and so on, keyed by
                        // token position.
                        sql += string.Format("({0})))", StringParser.CreateWhereClause(string.Format("{0}.{1}", TABLE_COMMENTS, COLUMN_COMMENTS_COMMENT), tokens, ref _parameters, "comments"));
                    }

                    AddWhere(sql);
                }

                // Search keywords (specifically for summary and issue description)
                if (_filter.SearchKeywords.HasValue() && _filter.SearchKeywords != ParseDateString.RECENTUNKNOWN)
                {
                    List<SearchToken> tokens = null;
                    if (!fullTextSearch)
                    {
                        // Tokens are parsed once here and reused for every field searched below.
                        tokens = StringParser.ParseSearchString(_filter.SearchKeywords);
                    }


                    StringBuilder sqlWhereSearchKeywords = new StringBuilder();
                    sqlWhereSearchKeywords.Append('(');

                    if (fullTextSearch)
                    {
                        //If no quotes, add ors or it will do an AND search
                        if (_filter.SearchKeywords.Contains(' ') && !(_filter.SearchKeywords.Contains('\"')) && !(_filter.SearchKeywords.Contains(" or ", StringComparison.InvariantCultureIgnoreCase)) && !_filter.SearchKeywords.Contains(" and "))
                        {
                            _filter.SearchKeywords = _filter.SearchKeywords.Replace(" ", " or ");
                        }
                        //Check to see if there is an odd number of quotes. If so, append one at the end, because it crashes the bottom two statements.
                        if (_filter.SearchKeywords.Count(k => k == '"') % 2 != 0)
                        {
                            _filter.SearchKeywords = _filter.SearchKeywords + '"';
                        }

                        // Summary and description are searched together, in one CONTAINS call over
                        // both columns.
                        sqlWhereSearchKeywords.Append(string.Format("(CONTAINS(({0}.{1},{0}.{2}),:keywords1))", TABLE_ISSUES, COLUMN_ISSUES_SUMMARY, COLUMN_ISSUES_DESCRIPTION));
                        // The same keywords1 value is bound once and referenced by the summary,
                        // comment and custom-field CONTAINS clauses below.
                        _parameters.Add("keywords1", _filter.SearchKeywords);
                    }
                    else
                    {
                        // Summary and description use the default paramName keyword, and so do the
                        // comment and custom field clauses below. All four therefore share
                        // keyword0, keyword1 and so on for the same tokens, and only the first
                        // call adds them.
                        sqlWhereSearchKeywords.Append(string.Format("({0})", StringParser.CreateWhereClause(string.Format("{0}.{1}", TABLE_ISSUES, COLUMN_ISSUES_SUMMARY), tokens, ref _parameters)));
                        sqlWhereSearchKeywords.Append(" OR ");
                        sqlWhereSearchKeywords.Append(string.Format("({0})", StringParser.CreateWhereClause(string.Format("{0}.{1}", TABLE_ISSUES, COLUMN_ISSUES_DESCRIPTION), tokens, ref _parameters)));
                    }

                    // The comment subquery is joined with OR, so a match in any comment is enough.
                    sqlWhereSearchKeywords.Append(" OR ");

                    if (projectsIn.Count > MAX_PARAMETER_COUNT)
                    {
                        sqlWhereSearchKeywords.Append(string.Format("({0}.{1} IN (SELECT DISTINCT {2}.{3} FROM {2} WHERE {2}.{4} IN ({5}) AND ",
                          TABLE_ISSUES, COLUMN_ISSUES_ISSUEID, TABLE_COMMENTS, COLUMN_COMMENTS_ISSUEID, COLUMN_ISSUES_PROJECTID, projectsIn.ToDelimited(",").TrimEnd(',')));

                    }
                    else
                    {
                        sqlWhereSearchKeywords.Append(string.Format("({0}.{1} IN (SELECT DISTINCT {2}.{3} FROM {2} WHERE {2}.{4} IN (:LISTprojectid) AND ",
                           TABLE_ISSUES, COLUMN_ISSUES_ISSUEID, TABLE_COMMENTS, COLUMN_COMMENTS_ISSUEID, COLUMN_ISSUES_PROJECTID));
                    }

                    if (fullTextSearch)
                    {
                        sqlWhereSearchKeywords.Append(string.Format("(CONTAINS({0}.{1},:keywords1))))",
                             TABLE_COMMENTS, COLUMN_COMMENTS_COMMENT));
                    }
                    else
                    {
                        sqlWhereSearchKeywords.Append(string.Format("({0})))", StringParser.CreateWhereClause(string.Format("{0}.{1}", TABLE_COMMENTS, COLUMN_COMMENTS_COMMENT), tokens, ref _parameters, "keyword")));
                    }

                    // Custom field data is searched as a third alternative.
                    sqlWhereSearchKeywords.Append(" OR ");

                    if (projectsIn.Count > MAX_PARAMETER_COUNT)
                    {
                        sqlWhereSearchKeywords.Append(string.Format("({0}.{1} IN (SELECT DISTINCT {2}.{3} FROM {2} WHERE {2}.{4} IN ({5}) AND ",
                            TABLE_ISSUES, COLUMN_ISSUES_ISSUEID, TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_ISSUEID, COLUMN_ISSUES_PROJECTID, projectsIn.ToDelimited(",").TrimEnd(',')));
                    }
                    else
                    {
                        sqlWhereSearchKeywords.Append(string.Format("({0}.{1} IN (SELECT DISTINCT {2}.{3} FROM {2} WHERE {2}.{4} IN (:LISTprojectid) AND ",
                            TABLE_ISSUES, COLUMN_ISSUES_ISSUEID, TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_ISSUEID, COLUMN_ISSUES_PROJECTID));
                    }
                    if (fullTextSearch)
                    {
                        // Only the text column fielddata is searched, not the date or number
                        // columns.
                        sqlWhereSearchKeywords.Append(string.Format("(CONTAINS({0}.{1},:keywords1))))",
                             TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_DATA));
                    }
                    else
                    {
                        sqlWhereSearchKeywords.Append(string.Format("({0})))", StringParser.CreateWhereClause(string.Format("{0}.{1}", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_DATA), tokens, ref _parameters, "keyword")));
                    }

                    // This bracket closes the OR group over summary and description, comments and
                    // custom field data.
                    sqlWhereSearchKeywords.Append(')');

                    _where.Add(sqlWhereSearchKeywords.ToString());
                }
            }

            /// <summary>
            /// This builds a single subquery over custom-field data: one OR branch for each field,
            /// plus a HAVING clause. The clause is added only when at least one field contributed a
            /// condition.
            /// </summary>
            public void AddCustomFieldFilter()
            {
                // HasCustomFields being false means no custom field conditions at all, so the
                // subquery is not built.
                if (!_filter.HasCustomFields)
                {
                    return;
                }

                StringBuilder customFieldFilter = new StringBuilder();

                // Now look up any filters
                List<int> projectsIn = _filter.ProjectsIn;

                if (projectsIn.Count > MAX_PARAMETER_COUNT)
                {
                    // e.g issue is in list of issues that contains a customfield with a specific value
                    customFieldFilter.AppendFormat("{0}.{1} IN (SELECT {2}.{3} FROM {2} WHERE {2}.{4} IN ({5}) AND ( ", TABLE_ISSUES, COLUMN_ISSUES_ISSUEID, TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_ISSUEID, COLUMN_ISSUES_PROJECTID, projectsIn.ToDelimited(",").TrimEnd(','));
                }
                else
                {
                    // The subquery reads only the custom field rows of the filtered projects,
                    // through the same :LISTprojectid that AddStandardFilter bound.
                    customFieldFilter.AppendFormat("{0}.{1} IN (SELECT {2}.{3} FROM {2} WHERE {2}.{4} IN (:LISTprojectid) AND ( ", TABLE_ISSUES, COLUMN_ISSUES_ISSUEID, TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_ISSUEID, COLUMN_ISSUES_PROJECTID);
                }

                // customFieldOk becomes true once any listed field is found in _customFields.
                // fieldsNotUsed counts the fields whose value asks for no filtering.
                bool customFieldOk = false;
                int fieldsNotUsed = 0;

                // The loop index i is built into each parameter name, so the conditions for
                // different fields never clash.
                for (int i = 0; i < _filter.CustomFieldsAcrossTemplates.Count; i++)
                {
                    Pair<string, string> pair = _filter.CustomFieldsAcrossTemplates[i];

                    // Keys are either "cf_" followed by ids separated by dashes, or a
                    // pipe-delimited id list. ids[0] selects the field definition used for typing.
                    var ids = pair.Key.StartsWith("cf_", StringComparison.InvariantCultureIgnoreCase) ? pair.Key.Substring(3).Replace('-', '|').SplitEntries(0) : pair.Key.SplitEntries(0);

                    // Confirm type exists
                    CustomField cf = _customFields.Find(c => c.Id == ids[0]);

                    if (cf != null)
                    {
                        // The field counts as found here even if its case later marks it unused.
                        customFieldOk = true;

                        // Get custom field type
                        string cfType = cf.Type;

                        // Types M, V and U are treated as C when the field is a combo and as L
                        // otherwise, so they share the combo and list matching below.
                        if (cfType == "M" || cfType == "V" || cfType == "U")
                        {
                            if (cf.IsCombo)
                            {
                                cfType = "C";
                            }
                            else
                            {
                                cfType = "L";
                            }
                        }

                        switch (cfType)
                        {
                            // Complete text type is *contains* (escape)
                            case "T":
                            case "R":
                                {
                                    // The unknown marker, optionally followed by a trailing pipe,
                                    // means the field was left unset in the filter and is skipped.
                                    if ((pair.Value == ParseDateString.RECENTUNKNOWN) || (pair.Value == ParseDateString.RECENTUNKNOWN + "|"))
                                    {
                                        fieldsNotUsed++;
                                        
                                        // If the only custom field is unused, no filter is emitted
                                        // at all. With several fields, an unused one just lowers
                                        // the HAVING count.
                                        if (_filter.CustomFieldsAcrossTemplates.Count == 1)
                                        {
                                            customFieldOk = false;
                                        }

                                        continue;
                                    }

                                    // For text, "*" and the has-value marker both mean non-empty
                                    // data.
                                    if ((pair.Value == "*") || (pair.Value == ParseDateString.RECENTHASVALUE))
                                    {
                                        // For example, field index 0 with ids [12, 15] binds
                                        // LISTcustomfieldid0 to [12, 15], so one condition covers
                                        // each listed id.
                                        customFieldFilter.Append(string.Format("({0}.{1} IN (:LISTcustomfieldid{2}) AND {0}.{3} != '')", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, i, COLUMN_CUSTOM_FIELDS_DATA));
                                        _parameters.Add("LISTcustomfieldid" + i, ids);
                                        break;
                                    }

                                    if (pair.Value == ParseDateString.RECENTHASNOVALUE)
                                    {
                                        customFieldFilter.Append(string.Format("({0}.{1} IN (:LISTcustomfieldid{2}) AND {0}.{3} = '')", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, i, COLUMN_CUSTOM_FIELDS_DATA));
                                        _parameters.Add("LISTcustomfieldid" + i, ids);
                                        break;
                                    }

                                    // Any other text matches anywhere in the stored value: abc
                                    // becomes %abc%, bound as customfieldvalue0 for field index 0.
                                    customFieldFilter.Append(string.Format("({0}.{1} IN (:LISTcustomfieldid{2}) AND {0}.{3} LIKE :customfieldvalue{2})", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, i, COLUMN_CUSTOM_FIELDS_DATA));
                                    _parameters.Add("LISTcustomfieldid" + i, ids);
                                    _parameters.Add("customfieldvalue" + i, string.Format("%{0}%", pair.Value));
                                }
                                break;

                            // A follows the same unknown, has-value and has-no-value rules as
                            // text, but has no * shortcut.
                            case "A":
                                {
                                    if ((pair.Value == ParseDateString.RECENTUNKNOWN) || (pair.Value == ParseDateString.RECENTUNKNOWN + "|"))
                                    {
                                        fieldsNotUsed++;

                                        if (_filter.CustomFieldsAcrossTemplates.Count == 1)
                                        {
                                            customFieldOk = false;
                                        }

                                        continue;
                                    }

                                    if (pair.Value == ParseDateString.RECENTHASVALUE)
                                    {
                                        customFieldFilter.Append(string.Format("({0}.{1} IN (:LISTcustomfieldid{2}) AND {0}.{3} != '')", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, i, COLUMN_CUSTOM_FIELDS_DATA));
                                        _parameters.Add("LISTcustomfieldid" + i, ids);
                                        break;
                                    }

                                    if (pair.Value == ParseDateString.RECENTHASNOVALUE)
                                    {
                                        customFieldFilter.Append(string.Format("({0}.{1} IN (:LISTcustomfieldid{2}) AND {0}.{3} = '')", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, i, COLUMN_CUSTOM_FIELDS_DATA));
                                        _parameters.Add("LISTcustomfieldid" + i, ids);
                                        break;
                                    }

                                    customFieldFilter.Append(string.Format("({0}.{1} IN (:LISTcustomfieldid{2}) AND {0}.{3} LIKE :customfieldvalue{2})", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, i, COLUMN_CUSTOM_FIELDS_DATA));
                                    _parameters.Add("LISTcustomfieldid" + i, ids);
                                    // Values of type A are stored as pipe-separated parts. The
                                    // pattern matches the search text inside the first part. For
                                    // example, "abc" becomes "%abc%|%|%".
                                    _parameters.Add("customfieldvalue" + i, string.Format("%{0}%|%|%", pair.Value));
                                }
                                break;

                            case "C":
                                {
                                    string temp = pair.Value;
                                    bool not = false;

                                    // The ~! prefix is stripped before the unknown check, so a
                                    // negated unknown value also counts as unused.
                                    if (temp.StartsWith("~!"))
                                    {
                                        temp = temp.Substring(2);
                                        not = true;
                                    }

                                    if ((temp == ParseDateString.RECENTUNKNOWN) || (temp == ParseDateString.RECENTUNKNOWN + "|"))
                                    {
                                        fieldsNotUsed++;
                                        
                                        if (_filter.CustomFieldsAcrossTemplates.Count == 1)
                                        {
                                            customFieldOk = false;
                                        }

                                        continue;
                                    }

                                    customFieldFilter.Append(string.Format("({0}.{1} IN (:LISTcustomfieldid{2}) AND {0}.{3} {4} IN (:LISTcustomfieldvalue{2}))", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, i, COLUMN_CUSTOM_FIELDS_DATA, not ? "NOT" : string.Empty));
                                    _parameters.Add("LISTcustomfieldid" + i, ids);
                                    // Combo values are matched exactly against the stored data,
                                    // and a "~!" prefix negates the match.
                                    _parameters.Add("LISTcustomfieldvalue" + i, temp.SplitEntries(string.Empty));
                                }
                                break;
                            case "Y":
                                {
                                    if ((pair.Value == ParseDateString.RECENTUNKNOWN) || (pair.Value == ParseDateString.RECENTUNKNOWN + "|"))
                                    {
                                        fieldsNotUsed++;

                                        if (_filter.CustomFieldsAcrossTemplates.Count == 1)
                                        {
                                            customFieldOk = false;
                                        }

                                        continue;
                                    }

                                    // In yes/no values, "N" is turned into the empty string so
                                    // that fields that were never set match a "no" selection.
                                    List<string> options = pair.Value.SplitEntries("0");
                                    int indexOf = options.IndexOf("N");

                                    if (indexOf != -1)
                                    {
                                        options[indexOf] = "";
                                    }

                                    // The values go through IN, so the blank that stands for N
                                    // matches fielddata = ''.
                                    customFieldFilter.Append(string.Format("({0}.{1} IN (:LISTcustomfieldid{2}) AND {0}.{3} IN (:LISTcustomfieldvalue{2}))", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, i, COLUMN_CUSTOM_FIELDS_DATA));
                                    _parameters.Add("LISTcustomfieldid" + i, ids);
                                    _parameters.Add("LISTcustomfieldvalue" + i, options);
                                }
                                break;

                            case "D":
                                {
                                    if ((pair.Value == ParseDateString.RECENTUNKNOWN) || (pair.Value == ParseDateString.RECENTUNKNOWN + "|"))
                                    {
                                        fieldsNotUsed++;

                                        if (_filter.CustomFieldsAcrossTemplates.Count == 1)
                                        {
                                            customFieldOk = false;
                                        }

                                        continue;
                                    }

                                    if (pair.Value == ParseDateString.RECENTHASVALUE)
                                    {
                                        // Date fields test datedata rather than fielddata for the
                                        // has-value and has-no-value markers.
                                        customFieldFilter.Append(string.Format("({0}.{1} IN (:LISTcustomfieldid{2}) AND ({0}.{3} IS NOT NULL))", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, i, COLUMN_CUSTOM_FIELDS_DATE));
                                        _parameters.Add("LISTcustomfieldid" + i, ids);
                                        break;
                                    }

                                    if (pair.Value == ParseDateString.RECENTHASNOVALUE)
                                    {
                                        customFieldFilter.Append(string.Format("({0}.{1} IN (:LISTcustomfieldid{2}) AND ({0}.{3} IS NULL))", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, i, COLUMN_CUSTOM_FIELDS_DATE));
                                        _parameters.Add("LISTcustomfieldid" + i, ids);
                                        break;
                                    }

                                    // The value is split on | into a from part and a to part.
                                    string[] options = pair.Value.Split('|');

                                    customFieldFilter.Append(string.Format("({0}.{1} IN (:LISTcustomfieldid{2}) AND (", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, i));
                                    _parameters.Add("LISTcustomfieldid" + i, ids);

                                    // Each part goes through ParseDateString, and a part that does
                                    // not parse adds no bound.
                                    DateTime? fromDate = ParseDateString.GetDateForString(options[0]);

                                    string and = string.Empty;

                                    if (fromDate != null)
                                    {
                                        // and records that a from-bound was written, so the
                                        // to-bound is joined with AND only when needed.
                                        and = " AND ";
                                        customFieldFilter.AppendFormat("{0}.{1} >= :customfieldvalue{2}", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_DATE, i);
                                        _parameters.Add("customfieldvalue" + i, fromDate.Value.ClearTime());
                                    }

                                    DateTime? toDate = ParseDateString.GetDateForString(options[1]);

                                    if (toDate != null)
                                    {
                                        // The {3} slot holds the AND, or nothing when there is no
                                        // from-bound.
                                        customFieldFilter.AppendFormat("{3}{0}.{1} < :customfieldvalueto{2}", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_DATE, i, and);
                                        // The upper bound is exclusive at the next midnight, so
                                        // the to-date is included in full. The same applies to the
                                        // issue date filters.
                                        _parameters.Add("customfieldvalueto" + i, toDate.Value.ClearTime().AddDays(1));
                                    }
                                    else if (string.IsNullOrEmpty(and))
                                    {
                                        fieldsNotUsed++;
                                    }

                                    customFieldFilter.Append("))");
                                }
                                break;

                            case "N":
                                {
                                    if ((pair.Value == ParseDateString.RECENTUNKNOWN) || (pair.Value == ParseDateString.RECENTUNKNOWN + "|"))
                                    {
                                        fieldsNotUsed++;

                                        if (_filter.CustomFieldsAcrossTemplates.Count == 1)
                                        {
                                            customFieldOk = false;
                                        }

                                        continue;
                                    }

                                    if (pair.Value == ParseDateString.RECENTHASVALUE)
                                    {
                                        // Number fields test numericdata for the has-value and
                                        // has-no-value markers.
                                        customFieldFilter.Append(string.Format("({0}.{1} IN (:LISTcustomfieldid{2}) AND ({0}.{3} IS NOT NULL))", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, i, COLUMN_CUSTOM_FIELDS_NUMERIC));
                                        _parameters.Add("LISTcustomfieldid" + i, ids);
                                        break;
                                    }

                                    if (pair.Value == ParseDateString.RECENTHASNOVALUE)
                                    {
                                        customFieldFilter.Append(string.Format("({0}.{1} IN (:LISTcustomfieldid{2}) AND ({0}.{3} IS NULL))", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, i, COLUMN_CUSTOM_FIELDS_NUMERIC));
                                        _parameters.Add("LISTcustomfieldid" + i, ids);
                                        break;
                                    }

                                    string[] options = pair.Value.Split('|');

                                    customFieldFilter.Append(string.Format("({0}.{1} IN (:LISTcustomfieldid{2}) AND (", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, i));
                                    _parameters.Add("LISTcustomfieldid" + i, ids);

                                    string and = string.Empty;

                                    // Example: 5| gives only >= 5, |10 gives only < 10, and 1|5
                                    // matches from 1 up to but not including 5.
                                    if (options[0].HasValue())
                                    {
                                        and = " AND ";
                                        customFieldFilter.AppendFormat("{0}.{1} >= :customfieldvalue{2}", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_NUMERIC, i);
                                        _parameters.Add("customfieldvalue" + i, options[0].ToDouble());
                                    }

                                    if (options[1].HasValue())
                                    {
                                        customFieldFilter.AppendFormat("{3}{0}.{1} < :customfieldvalueto{2}", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_NUMERIC, i, and);
                                        _parameters.Add("customfieldvalueto" + i, options[1].ToDouble());
                                    }
                                    else if (string.IsNullOrEmpty(and))
                                    {
                                        // A range with neither bound still emits an empty "()"
                                        // group in the SQL. It is counted as not used so that the
                                        // HAVING count does not require it.
                                        fieldsNotUsed++;
                                    }

                                    customFieldFilter.Append("))");
                                }
                                break;

                            case "L":
                                {
                                    string temp = pair.Value;
                                    bool not = false;

                                    if (temp.StartsWith("~!"))
                                    {
                                        temp = temp.Substring(2);
                                        not = true;
                                    }

                                    if ((temp == ParseDateString.RECENTUNKNOWN) || (temp == ParseDateString.RECENTUNKNOWN + "|"))
                                    {
                                        fieldsNotUsed++;

                                        if (_filter.CustomFieldsAcrossTemplates.Count == 1)
                                        {
                                            customFieldOk = false;
                                        }

                                        continue;
                                    }

                                    // The NOT, when present, negates the whole group of value
                                    // tests that follows.
                                    customFieldFilter.Append(string.Format("({0}.{1} IN (:LISTcustomfieldid{2}) AND {3} (", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, i, not ? "NOT" : string.Empty));
                                    _parameters.Add("LISTcustomfieldid" + i, ids);

                                    if (cf.CanMultiSelect)
                                    {
                                        // inner numbers the selected values, so each value gets
                                        // its own parameter pair, such as customfieldvalue_0_2 and
                                        // customfieldvaluex_0_2 for the first value of field index
                                        // 2.
                                        int inner = 0;

                                        foreach (string c in temp.SplitEntries(string.Empty))
                                        {
                                            if (inner > 0)
                                            {
                                                customFieldFilter.Append(" OR ");
                                            }

                                            customFieldFilter.AppendFormat("{0}.{1} LIKE :customfieldvalue_{3}_{2}", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_DATA, i, inner);
                                            // Multi-select data is pipe-delimited. "%|c|%" matches
                                            // c as an inner entry, and "c|%" matches it as the
                                            // first entry. Exact delimiters stop 2 from matching
                                            // 22.
                                            _parameters.Add("customfieldvalue_" + inner + '_' + i, string.Format("%|{0}|%", c)); // first column
                                            customFieldFilter.AppendFormat(" OR {0}.{1} LIKE :customfieldvaluex_{3}_{2} ", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_DATA, i, inner);
                                            _parameters.Add("customfieldvaluex_" + inner + '_' + i, string.Format("{0}|%", c)); // single column

                                            inner++;
                                        }

                                        // The two brackets close the OR group of LIKE tests and
                                        // the condition that opened with the field id test.
                                        customFieldFilter.Append("))");
                                    }
                                    else
                                    {
                                        customFieldFilter.AppendFormat("{0}.{1} IN (:LISTcustomfieldvalue{2}) ))", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_DATA, i);

                                        // We need to be careful to append | to both the start and end of these, since it could signify the start or end of a set of LISTS
                                        // ie. |2|22|1|, where 2 == 22
                                        List<string> cv = temp.SplitEntries(string.Empty);

                                        for (var x = 0; x < cv.Count; x++)
                                        {
                                            // Each single-select value gets a trailing pipe so
                                            // that it matches the stored form exactly.
                                            cv[x] += '|';
                                        }

                                        // These are bound as a list, so an exact IN match is made
                                        // against the stored text.
                                        _parameters.Add("LISTcustomfieldvalue" + i, cv);
                                    }
                                }
                                break;
                        }

                        // Cases that left through continue wrote nothing and add no OR here.
                        customFieldFilter.Append(" OR ");
                    }
                }

                // customFieldOk stays false when no listed field was found, or when the only field
                // was unused. In that case no clause is added.
                if (customFieldOk && (_filter.CustomFieldsAcrossTemplates.Count - fieldsNotUsed) > 0)
                {
                    // This removes the trailing OR left after the last condition.
                    customFieldFilter.Remove(customFieldFilter.Length - 4, 4);
                    // The subquery keeps only issues whose matching rows cover every used field.
                    // With 3 used fields, COUNT(DISTINCT customfieldid) must equal 3, which gives
                    // AND semantics across fields.
                    customFieldFilter.AppendFormat(") GROUP BY {0}.{1} HAVING COUNT(DISTINCT {2})={3})", TABLE_CUSTOM_FIELDS, COLUMN_CUSTOM_FIELDS_ISSUEID, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, _filter.CustomFieldsAcrossTemplates.Count - fieldsNotUsed);

                    // The finished clause is one IN subquery on gemini_issues.issueid.
                    _where.Add(customFieldFilter.ToString());
                }
            }

            #endregion

            #region Helper Methods

            /// <summary>
            /// Stores a value for a :name placeholder. Dictionary.Add throws if the name is already
            /// used, for example by one of the filters the constructor applied.
            /// </summary>
            public void AddParameter(string name, object value)
            {
                _parameters.Add(name, value);
            }

            /// <summary>
            /// Adds a raw condition without any join, so the caller must add any join the condition
            /// needs.
            /// </summary>
            internal void AddWhere(string where)
            {
                _where.Add(where);
            }

            /// <summary>
            /// Adds table.column op param, for example gemini_versions.versionreleased =
            /// :versiondreleased. When param has no value, nothing is added.
            /// </summary>
            public void AddWhere(string table, string column, string op, string param)
            {
                if (param.HasValue())
                {
                    _where.Add(string.Format("{0}.{1} {2} {3}", table, column, op, param));

                    // Filters on any table other than the issues table add the matching LEFT JOIN
                    // automatically.
                    if (table != TABLE_ISSUES)
                    {
                        AddJoin(table, TABLE_ISSUES);
                    }
                }
            }

            /// <summary>
            /// Plain IN over the list, with no negation and no null branch.
            /// </summary>
            public void AddWhere(string table, string column, string param, List<int> values)
            {
                AddWhere(table, column, param, values, false);
            }

            /// <summary>
            /// Combines a null test with a list test on a LEFT-joined column, as in the examples in
            /// AddCollectionsFilter. An empty list adds nothing.
            /// </summary>
            public void AddWhereWithNull(string table, string column, string param, List<int> values, bool notIn)
            {
                if (values.Count > 0)
                {
                    // op joins the null test and the list test. It is OR normally and AND when
                    // negated, so the negated form needs a value that is present and outside the
                    // list.
                    var op = notIn ? "AND" : "OR";

                    // With more than 100 ids, the list is written into the SQL as literals and no
                    // parameter is stored.
                    if (values.Count > MAX_PARAMETER_COUNT)
                    {
                        _where.Add(string.Format("({0}.{1} IS {2} NULL {4} {0}.{1} {2} in ({3}))", table, column, notIn ? "NOT" : string.Empty, values.ToDelimited(",").TrimEnd(','), op));
                    }
                    else
                    {
                        _where.Add(string.Format("({0}.{1} IS {2} NULL {4} {0}.{1} {2} in (:{3}))", table, column, notIn ? "NOT" : string.Empty, param, op));
                        _parameters.Add(param, values);
                    }

                    if (table != TABLE_ISSUES)
                    {
                        AddJoin(table, TABLE_ISSUES);
                    }
                }
            }

            /// <summary>
            /// Keeps rows with no value as well as rows that match the list, or, with notIn, rows
            /// that do not match it.
            /// </summary>
            public void AddIsNullOrIn(string table, string column, string param, List<int> values, bool notIn)
            {
                if (values.Count > 0)
                {
                    if (values.Count > MAX_PARAMETER_COUNT)
                    {
                        _where.Add(string.Format("({0}.{1} IS NULL OR {0}.{1} {2} in ({3}))", table, column, notIn ? "NOT" : string.Empty, values.ToDelimited(",").TrimEnd(',')));
                    }
                    else
                    {
                        _where.Add(string.Format("({0}.{1} IS NULL OR {0}.{1} {2} in (:{3}))", table, column, notIn ? "NOT" : string.Empty, param));
                        _parameters.Add(param, values);
                    }

                    if (table != TABLE_ISSUES)
                    {
                        AddJoin(table, TABLE_ISSUES);
                    }
                }
            }

            /// <summary>
            /// The table is joined when it is not the issues table, so the null test sees the LEFT
            /// JOIN's missing rows.
            /// </summary>
            public void AddIsNull(string table, string column)
            {
                _where.Add(string.Format("{0}.{1} IS NULL", table, column));

                if (table != TABLE_ISSUES)
                {
                    AddJoin(table, TABLE_ISSUES);
                }
            }

            public void AddIsNotNull(string table, string column)
            {
                _where.Add(string.Format("{0}.{1} IS NOT NULL", table, column));

                if (table != TABLE_ISSUES)
                {
                    AddJoin(table, TABLE_ISSUES);
                }
            }

            /// <summary>
            /// Binds one integer under param and compares the column with it.
            /// </summary>
            public void AddEquals(string table, string column, string param, int value)
            {
                _where.Add(string.Format("{0}.{1} = :{2}", table, column, param));
                _parameters.Add(param, value);

                if (table != TABLE_ISSUES)
                {
                    AddJoin(table, TABLE_ISSUES);
                }
            }

            /// <summary>
            /// Example: status ids [1, 2] with notIn false give a clause that tests issuestatusid
            /// in (:LISTstatuses) and binds the list. With 150 ids, the ids are written into the
            /// SQL and nothing is bound. An empty list adds nothing.
            /// </summary>
            public void AddWhere(string table, string column, string param, List<int> values, bool notIn, bool notNull = false)
            {
                if (values.Count > 0)
                {
                    // When the filter is negated and the table is left-joined, "OR column IS NULL"
                    // is added, so that items with no related rows still pass the NOT IN.
                    string chec = notIn && notNull ? string.Format(" OR {0}.{1} IS {2} NULL", table, column, notIn ? String.Empty : "NOT") : String.Empty;


                    if (values.Count > MAX_PARAMETER_COUNT)
                    {
                        _where.Add(string.Format("({0}.{1} {2} in ({3}) {4})", table, column, notIn ? "NOT" : string.Empty, values.ToDelimited(",").TrimEnd(','), chec));
                    }
                    else
                    {
                        _where.Add(string.Format("({0}.{1} {2} in (:{3}) {4})", table, column, notIn ? "NOT" : string.Empty, param, chec));
                        _parameters.Add(param, values);
                    }

                    if (table != TABLE_ISSUES)
                    {
                        AddJoin(table, TABLE_ISSUES);
                    }
                }
            }

            /// <summary>
            /// The same values are matched against two columns of one table, and one parameter
            /// serves both.
            /// </summary>
            public void AddWhere2Columns(string table, string column, string column2, string param, List<int> values, bool notIn)
            {
                if (values.Count > 0)
                {
                    if (values.Count > MAX_PARAMETER_COUNT)
                    {
                        _where.Add(string.Format(" {2} ({0}.{1} in ({3}) OR {0}.{4} in ({3}) )", table, column, notIn ? "NOT" : string.Empty, values.ToDelimited(",").TrimEnd(','), column2));
                    }
                    else
                    {
                        _where.Add(string.Format(" {2} ({0}.{1} in (:{3}) OR {0}.{4} in (:{3}) )", table, column, notIn ? "NOT" : string.Empty, param, column2));
                        _parameters.Add(param, values);
                    }

                    if (table != TABLE_ISSUES)
                    {
                        AddJoin(table, TABLE_ISSUES);
                    }
                }
            }

            /// <summary>
            /// String lists are always bound, with no literal fallback above 100 values.
            /// </summary>
            public void AddWhere(string table, string column, string param, List<string> values, bool notIn)
            {
                if (values.Count > 0)
                {
                    _where.Add(string.Format("{0}.{1} {2} in (:{3})", table, column, notIn ? "NOT" : string.Empty, param));
                    _parameters.Add(param, values);

                    if (table != TABLE_ISSUES)
                    {
                        AddJoin(table, TABLE_ISSUES);
                    }
                }
            }

            /// <summary>
            /// Unlike AddJoin, this adds a join every time, without checking for an existing one.
            /// </summary>
            public void AddCustomJoin(List<int> customFieldId)
            {
                Join j = new Join();

                j.Table = TABLE_CUSTOM_FIELDS;
                // The alias carries the first field id, so AddCustomOrder can refer to this join
                // by name.
                j.TableAlias = string.Format("{0}_{1}", TABLE_CUSTOM_FIELDS, customFieldId[0]);
                j.Column = COLUMN_CUSTOM_FIELDS_ISSUEID;

                j.OtherTable = TABLE_ISSUES;
                j.OtherTableAlias = TABLE_ISSUES;
                // The extra custom-field condition is embedded in the ON clause through
                // OtherColumn. The alias is suffixed with the first id so that several custom
                // sorts can join separately.
                j.OtherColumn = string.Format("{0} AND {1}.{2} IN ({3})", COLUMN_ISSUES_ISSUEID, j.TableAlias, COLUMN_CUSTOM_FIELDS_CUSTOMFIELDID, customFieldId.ToDelimited(",").TrimEnd(','));

                _joins.Add(j);
            }

            /// <summary>
            /// Creates a LEFT JOIN for a known table, joining from fromTable. Most tables join on
            /// the issue id, while the meta tables join on the issue's foreign key column.
            /// </summary>
            public void AddJoin(string table, string fromTable)
            {
                // Joins are de-duplicated by table and source table, so repeated filters and
                // orders add each LEFT JOIN only once.
                if (table != TABLE_ISSUES && _joins.Find(j => j.Table == table && j.OtherTable == fromTable) == null)
                {
                    Join j = new Join();
                    switch (table)
                    {
                        case TABLE_TYPES:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_TYPES_TYPEID;
                            j.OtherTable = TABLE_ISSUES;
                            j.OtherTableAlias = TABLE_ISSUES;
                            j.OtherColumn = COLUMN_ISSUES_TYPEID;
                            break;
                        case TABLE_PRIORITIES:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_PRIORITIES_PRIORITY_ID;
                            j.OtherTable = TABLE_ISSUES;
                            j.OtherTableAlias = TABLE_ISSUES;
                            j.OtherColumn = COLUMN_ISSUES_PRIORITYID;
                            break;
                        case TABLE_SEVERITIES:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_SEVERITIES_SEVERITY_ID;
                            j.OtherTable = TABLE_ISSUES;
                            j.OtherTableAlias = TABLE_ISSUES;
                            j.OtherColumn = COLUMN_ISSUES_SEVERITYID;
                            break;
                        case TABLE_STATUSES:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_STATUS_STATUS_ID;
                            j.OtherTable = TABLE_ISSUES;
                            j.OtherTableAlias = TABLE_ISSUES;
                            j.OtherColumn = COLUMN_ISSUES_STATUSID;
                            break;
                        case TABLE_RESOLUTIONS:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_RESOLUTIONS_RESOLUTION_ID;
                            j.OtherTable = TABLE_ISSUES;
                            j.OtherTableAlias = TABLE_ISSUES;
                            j.OtherColumn = COLUMN_ISSUES_RESOLUTIONID;
                            break;
                        case TABLE_PROJECTS:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_ISSUES_PROJECTID;
                            j.OtherTable = TABLE_ISSUES;
                            j.OtherTableAlias = TABLE_ISSUES;
                            j.OtherColumn = COLUMN_ISSUES_PROJECTID;
                            break;
                        case TABLE_ISSUE_COMPONENTS:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_ISSUE_COMPONENTS_ISSUEID;
                            j.OtherTable = TABLE_ISSUES;
                            j.OtherTableAlias = TABLE_ISSUES;
                            j.OtherColumn = COLUMN_ISSUES_ISSUEID;
                            break;
                        case TABLE_COMPONENTS:
                            // The component names table joins through gemini_issuecomponents, so
                            // that join is added first and appears earlier in the FROM clause.
                            AddJoin(TABLE_ISSUE_COMPONENTS, TABLE_ISSUES);
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_ISSUE_COMPONENTS_COMPONENTID;
                            j.OtherTable = TABLE_ISSUE_COMPONENTS;
                            j.OtherTableAlias = TABLE_ISSUE_COMPONENTS;
                            j.OtherColumn = COLUMN_ISSUE_COMPONENTS_COMPONENTID;
                            break;
                        case TABLE_RESOURCES:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_RESOURCES_ISSUEID;
                            j.OtherTable = TABLE_ISSUES;
                            j.OtherTableAlias = TABLE_ISSUES;
                            j.OtherColumn = COLUMN_ISSUES_ISSUEID;
                            break;
                        case TABLE_COMMENTS:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_COMMENTS_ISSUEID;
                            j.OtherTable = TABLE_ISSUES;
                            j.OtherTableAlias = TABLE_ISSUES;
                            j.OtherColumn = COLUMN_ISSUES_ISSUEID;
                            break;
                        case TABLE_AFFECTED_VERSIONS:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_AFFECTED_VERSIONS_ISSUEID;
                            j.OtherTable = TABLE_ISSUES;
                            j.OtherTableAlias = TABLE_ISSUES;
                            j.OtherColumn = COLUMN_ISSUES_ISSUEID;
                            break;
                        // From assignees, users join on the assignee user id under the alias
                        // gemini_users_resource. From any other table they join on the issue's
                        // reportedby column.
                        case TABLE_USERS:
                            j.Table = table;
                            j.Column = COLUMN_USERS_USERID;
                            j.OtherTable = fromTable;
                            j.OtherTableAlias = fromTable;
                            switch (fromTable)
                            {
                                case TABLE_RESOURCES:
                                    j.TableAlias = TABLE_ALIAS_USER_RESOURCE;
                                    j.OtherColumn = COLUMN_RESOURCES_USERID;
                                    break;
                                default:
                                    j.OtherColumn = COLUMN_ISSUES_REPORTEDBY;
                                    j.TableAlias = table;
                                    break;
                            }
                            break;
                        // From affected versions, versions join under the alias
                        // gemini_versions_affected. Otherwise they join on the issue's fixed-in
                        // version, so both joins can exist together.
                        case TABLE_VERSIONS:
                            j.Table = table;
                            j.Column = COLUMN_VERSIONS_VERSIONID;
                            j.OtherTable = fromTable;
                            j.OtherTableAlias = fromTable;
                            switch (fromTable)
                            {
                                case TABLE_AFFECTED_VERSIONS:
                                    j.TableAlias = TABLE_ALIAS_VERSIONS_AFFECTED;
                                    j.OtherColumn = COLUMN_AFFECTED_VERSIONS_VERSIONID;
                                    break;
                                default:
                                    j.TableAlias = table;
                                    j.OtherColumn = COLUMN_ISSUES_FIXEDINVERSIONID;
                                    break;
                            }
                            break;
                        // Watchers join on their issueid column against the same-named column of
                        // fromTable.
                        case TABLE_WATCHERS:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_WATCHERS_ISSUEID;
                            j.OtherTable = fromTable;
                            j.OtherTableAlias = fromTable;
                            j.OtherColumn = COLUMN_WATCHERS_ISSUEID;
                            break;
                        case TABLE_CUSTOM_FIELDS:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_CUSTOM_FIELDS_ISSUEID;
                            j.OtherTable = fromTable;
                            j.OtherTableAlias = fromTable;
                            j.OtherColumn = COLUMN_CUSTOM_FIELDS_ISSUEID;
                            break;
                        case TABLE_TIMETRACKING:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_TIMETRACKING_ISSUEID;
                            j.OtherTable = fromTable;
                            j.OtherTableAlias = fromTable;
                            j.OtherColumn = COLUMN_TIMETRACKING_ISSUEID;
                            break;
                        // Visibility holds a group id, so groups join on it for sorting by group
                        // name.
                        case TABLE_GROUPS:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_GROUPS_ID;
                            j.OtherTable = fromTable;
                            j.OtherTableAlias = fromTable;
                            j.OtherColumn = COLUMN_ISSUES_VISIBILITY;
                            break;
                        case TABLE_SLA:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_SLA_ID;
                            j.OtherTable = fromTable;
                            j.OtherTableAlias = fromTable;
                            j.OtherColumn = COLUMN_ISSUES_SLAID;
                            break;
                        // Organization membership rows join on the reporter's user id.
                        case TABLE_ORGANIZATION_MEMBERS:
                            j.Table = table;
                            j.TableAlias = table;
                            j.Column = COLUMN_ORGANIZATION_MEMBERS_USERID;
                            j.OtherTable = fromTable;
                            j.OtherTableAlias = fromTable;
                            j.OtherColumn = COLUMN_ISSUES_REPORTEDBY;
                            break;
                    }

                    _joins.Add(j);
                }
            }

            /// <summary>
            /// Turns the filter's sort fields into ORDER BY terms. A field that names an
            /// ItemAttributeVisibility value maps to fixed columns, and cf_ fields sort on custom
            /// field data. Any other name made only of letters, digits and underscores is used as a
            /// gemini_issues column. Each direction comes from the same position in the sort orders
            /// and defaults to ascending.
            /// </summary>
            public void AddOrders()
            {
                List<string> sortFields = _filter.GetSortFields();
                List<int> sortOrders = _filter.GetSortOrders();

                for (int x = 0; x < sortFields.Count; x++)
                {
                    SortDirection sort = SortDirection.Ascending;

                    string s = sortFields[x];

                    if (sortOrders.Count > x)
                    {
                        // The stored integer is cast straight to SortDirection.
                        sort = (SortDirection)sortOrders[x];
                    }

                    ItemAttributeVisibility attr;

                    // Standard attributes
                    if (Solvalix.Foundation.Commons.Extensions.Enum<ItemAttributeVisibility>.TryParse(s, out attr))
                    {
                        switch (attr)
                        {
                            case ItemAttributeVisibility.CreatedDate:
                            case ItemAttributeVisibility.CreatedMonth:
                            case ItemAttributeVisibility.CreatedYear:
                                // The date, month and year variants all sort on the full creation
                                // timestamp.
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_CREATED, sort);
                                break;
                            case ItemAttributeVisibility.ModifiedDate:
                            case ItemAttributeVisibility.ModifiedMonth:
                            case ItemAttributeVisibility.ModifiedYear:
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_REVISED, sort);
                                break;

                            case ItemAttributeVisibility.Type:
                                // Meta values such as type, priority, severity, status and
                                // resolution sort by their seq column, not by their name.
                                AddOrder(TABLE_TYPES, COLUMN_TYPES_SEQUENCE, sort);
                                break;

                            case ItemAttributeVisibility.Priority:
                                AddOrder(TABLE_PRIORITIES, COLUMN_PRIORITIES_SEQUENCE, sort);
                                break;

                            case ItemAttributeVisibility.Severity:
                                AddOrder(TABLE_SEVERITIES, COLUMN_SEVERITIES_SEQUENCE, sort);
                                break;

                            case ItemAttributeVisibility.Status:
                                AddOrder(TABLE_STATUSES, COLUMN_STATUS_SEQUENCE, sort);
                                break;

                            case ItemAttributeVisibility.RepeatIssueId:
                                AddOrder(IssuesSQLBuilder.TABLE_ISSUES, IssuesSQLBuilder.COLUMN_ISSUES_REPEAT, sort);
                                break;

                            case ItemAttributeVisibility.Source:
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_SOURCE, sort);
                                break;

                            case ItemAttributeVisibility.StartDate:
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_STARTDATE, sort);
                                break;
                            case ItemAttributeVisibility.DueDate:
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_DUEDATE, sort);
                                break;
                            case ItemAttributeVisibility.Title:
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_SUMMARY, sort);
                                break;
                            case ItemAttributeVisibility.Description:
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_DESCRIPTION, sort);
                                break;
                            case ItemAttributeVisibility.Votes:
                                AddOrder(IssuesSQLBuilder.TABLE_ISSUES, IssuesSQLBuilder.COLUMN_ISSUES_VOTES, sort);
                                break;
                            case ItemAttributeVisibility.ClosedDate:
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_CLOSEDDATE, sort);
                                break;
                            case ItemAttributeVisibility.ResolvedDate:
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_RESOLVEDDATE, sort);
                                break;

                            case ItemAttributeVisibility.PercentComplete:
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_PERCENT_COMPLETE, sort);
                                break;

                            case ItemAttributeVisibility.TargetMilestone:
                                // Sorts by the fixed-in version's order, then by project.
                                AddOrder(TABLE_VERSIONS, COLUMN_VERSIONS_ORDER, sort);
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_PROJECTID, sort);
                                break;

                            case ItemAttributeVisibility.Assigned:
                                AddOrder(IssuesSQLBuilder.TABLE_USERS, IssuesSQLBuilder.COLUMN_USERS_FULLNAME, sort);
                                break;
                            case ItemAttributeVisibility.Estimated:
                                // Hours first, then minutes, so 2h 50m sorts before 3h 0m.
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_ESTIMATED_HOURS, sort);
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_ESTIMATED_MINUTES, sort);
                                break;
                            case ItemAttributeVisibility.Number:
                                // Number sorts by creation date with the direction reversed.
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_CREATED, sort == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending);
                                break;
                            case ItemAttributeVisibility.ProjectCode:
                                AddOrder(IssuesSQLBuilder.TABLE_PROJECTS, IssuesSQLBuilder.COLUMN_PROJECTS_CODE, sort);
                                break;
                            case ItemAttributeVisibility.ProjectName:
                                AddOrder(IssuesSQLBuilder.TABLE_PROJECTS, IssuesSQLBuilder.COLUMN_PROJECTS_NAME, sort);
                                break;
                            case ItemAttributeVisibility.Key:
                                // Sorts by project code, then by issue id.
                                AddOrder(IssuesSQLBuilder.TABLE_PROJECTS, IssuesSQLBuilder.COLUMN_PROJECTS_CODE, sort);
                                AddOrder(IssuesSQLBuilder.TABLE_ISSUES, IssuesSQLBuilder.COLUMN_ISSUES_ISSUEID, sort);
                                break;
                            case ItemAttributeVisibility.Components:
                                // Sorts by component name, through the issue-components join and
                                // then the components join.
                                AddOrder(IssuesSQLBuilder.TABLE_COMPONENTS, IssuesSQLBuilder.COLUMN_COMPONENTS_NAME, sort);
                                break;
                            case ItemAttributeVisibility.AffectedVersion:
                                // COLUMN_VERSIONS_ORDER has the same text as
                                // COLUMN_AFFECTED_VERSIONS_VERSIONORDER, so AddOrder takes its
                                // affected-version branch and sorts through the second versions
                                // alias.
                                AddOrder(TABLE_AFFECTED_VERSIONS, COLUMN_VERSIONS_ORDER, sort);
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_PROJECTID, sort);
                                break;

                            case ItemAttributeVisibility.Assignees:
                                // Sorts by the text first name, space, surname of the assigned
                                // users, which joins assignees and then users.
                                AddOrder(TABLE_RESOURCES, COLUMN_RESOURCES_FULLNAME, sort);
                                break;

                            case ItemAttributeVisibility.Resolution:
                                AddOrder(TABLE_RESOLUTIONS, COLUMN_RESOLUTIONS_SEQUENCE, sort);
                                break;

                            case ItemAttributeVisibility.LoggedTime:
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_LOGGED, sort);
                                break;

                            case ItemAttributeVisibility.ExcessTime:
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_REMAINING, sort);
                                break;

                            case ItemAttributeVisibility.LoggedRemainingTime:
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_EXCESS, sort);
                                break;
                            case ItemAttributeVisibility.LatestComment:
                                AddOrder(TABLE_COMMENTS, COLUMN_COMMENTS_COMMENT, sort);
                                break;
                            case ItemAttributeVisibility.CommentCount:
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_CREATED, sort);
                                break;

                            case ItemAttributeVisibility.SLAStatus:
                                // Issues without an SLA status are pushed to the end whichever
                                // direction is chosen: 1000 when ascending, -1 when descending.
                                _orders.Add(string.Format("ISNULL({0}.{1}, {2}) {3}", TABLE_ISSUES, COLUMN_ISSUES_SLASTATUS, (sort == SortDirection.Ascending) ? 1000 : -1, (sort == SortDirection.Descending) ? "DESC" : "ASC"));
                                // SLA interval comes next, joined on the issue's slaid, and then
                                // the creation date breaks ties.
                                AddOrder(TABLE_SLA, COLUMN_SLA_INTERVAL, sort);
                                AddOrder(TABLE_ISSUES, COLUMN_ISSUES_CREATED, sort);
                                break;

                            default:
                                // Any other attribute name is used as a column of gemini_issues as
                                // it stands.
                                AddOrder(TABLE_ISSUES, s, sort);
                                break;
                        }
                    }
                        // Custom field
                    else if (s.StartsWith("cf_", StringComparison.InvariantCulture))
                    {
                        // The text after cf_ is read as a comma-separated list of ids.
                        List<int> ids = s.Substring(3).ToIntList(',');

                        CustomField cf = null;

                        foreach (int id in ids)
                        {
                            // The loop stops at the first id that matches a known field, which
                            // decides the data type.
                            cf = _customFields.Find(c => c.Id == id);

                            if (cf != null)
                                break;
                        }

                        // A sort on fields that are not known adds nothing.
                        if (cf == null) continue;

                        // add order based on data type
                        switch (cf.Type)
                        {
                            // Text-like types sort on fielddata, dates on datedata and numbers on
                            // numericdata.
                            case "T":
                            case "R":
                            case "A":
                            case "Y":
                                AddCustomOrder(ids, COLUMN_CUSTOM_FIELDS_DATA, sort);
                                break;
                            case "D":
                                AddCustomOrder(ids, COLUMN_CUSTOM_FIELDS_DATE, sort);
                                break;
                            case "N":
                                AddCustomOrder(ids, COLUMN_CUSTOM_FIELDS_NUMERIC, sort);
                                break;
                            case "C":
                            case "L":
                            case "M":
                            case "V":
                            case "U":
                                AddCustomOrder(ids, COLUMN_CUSTOM_FIELDS_DATA, sort);
                                break;
                        }
                    }
                        // We assume any alias is for a table issue
                    else if (s.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                    {
                        AddOrder(TABLE_ISSUES, s, sort);
                    }
                }
            }

            /// <summary>
            /// The join and the order use the same alias, built from the first id, so both must be
            /// given the same list.
            /// </summary>
            public void AddCustomOrder(List<int> customFieldId, string column, SortDirection sortOrder)
            {
                AddCustomJoin(customFieldId);

                // The sort uses the per-field alias created by AddCustomJoin.
                _orders.Add(string.Format("{0}_{1}.{2} {3}", TABLE_CUSTOM_FIELDS, customFieldId[0], column, sortOrder == SortDirection.Descending ? "DESC" : "ASC"));
            }

            /// <summary>
            /// Adds the join for table first, then the ORDER BY term. Some tables and columns get
            /// special expressions.
            /// </summary>
            public void AddOrder(string table, string column, SortDirection sortOrder)
            {
                // AddJoin ignores the issues table, so plain issue columns add no join.
                AddJoin(table, TABLE_ISSUES);

                switch (table)
                {
                    case TABLE_USERS:
                        // COLUMN_USERS_FULLNAME is a static string built at run time, not a
                        // constant, so it is compared here instead of being used as a case label.
                        if (string.Compare(column, COLUMN_USERS_FULLNAME, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            _orders.Add(string.Format("{0}.{1} {4} ' ' {4} {0}.{2} {3}", TABLE_USERS, COLUMN_USERS_FIRSTNAME, COLUMN_USERS_SURNAME, sortOrder == SortDirection.Descending ? "DESC" : "ASC", SessionManager.Syntax.StringPlus));
                        }
                        else
                        {
                            // Any other users column sorts through the users join, which from the
                            // issues table is on reportedby.
                            _orders.Add(string.Format("{0}.{1} {2}", table, column, sortOrder == SortDirection.Descending ? "DESC" : "ASC"));
                        }
                        break;
                    case TABLE_AFFECTED_VERSIONS:
                        // special cases
                        switch (column)
                        {
                            case COLUMN_AFFECTED_VERSIONS_VERSIONNUMBER: // versionnumber
                                // Sorting by affected version goes through a second alias of the
                                // versions table, so it does not clash with the join on fixed-in
                                // version.
                                _orders.Add(string.Format("{0}_affected.{1} {2}", TABLE_VERSIONS, COLUMN_VERSIONS_VERSIONNUMBER, sortOrder == SortDirection.Descending ? "DESC" : "ASC"));
                                // The versions join goes from affected versions. It comes after
                                // the affected versions join that AddJoin added at the top of this
                                // method.
                                AddJoin(TABLE_VERSIONS, TABLE_AFFECTED_VERSIONS);
                                break;
                            case COLUMN_AFFECTED_VERSIONS_VERSIONORDER: // versionorder
                                // Sorting by affected version order uses the same second alias as
                                // the version number case.
                                _orders.Add(string.Format("{0}_affected.{1} {2}", TABLE_VERSIONS, COLUMN_VERSIONS_ORDER, sortOrder == SortDirection.Descending ? "DESC" : "ASC"));
                                AddJoin(TABLE_VERSIONS, TABLE_AFFECTED_VERSIONS);
                                break;
                            default:
                                _orders.Add(string.Format("{0}.{1} {2}", table, column, sortOrder == SortDirection.Descending ? "DESC" : "ASC"));
                                break;
                        }
                        break;
                    case TABLE_RESOURCES:
                        // special cases
                        switch (column)
                        {
                            case COLUMN_RESOURCES_FULLNAME:
                                // The name is built from the gemini_users_resource alias, first
                                // name then surname.
                                _orders.Add(string.Format("{0}_resource.{1} {4} ' ' {4} {0}_resource.{2} {3}", TABLE_USERS, COLUMN_USERS_FIRSTNAME, COLUMN_USERS_SURNAME, sortOrder == SortDirection.Descending ? "DESC" : "ASC", SessionManager.Syntax.StringPlus));
                                // Users are joined from assignees, after the assignees join added
                                // at the top of this method.
                                AddJoin(TABLE_USERS, TABLE_RESOURCES);
                                break;
                            default:
                                _orders.Add(string.Format("{0}.{1} {2}", table, column, sortOrder == SortDirection.Descending ? "DESC" : "ASC"));
                                break;
                        }
                        break;
                    case TABLE_ISSUES:
                        switch (column)
                        {
                            case COLUMN_ISSUES_LOGGED: // Logged Hours and Minutes
                                // Times are compared as total minutes, hours * 60 + minutes. For
                                // example, 2h 30m becomes 150.
                                _orders.Add(String.Format("{0}.loggedhours * 60 + {0}.loggedminutes {1}", IssuesSQLBuilder.TABLE_ISSUES, sortOrder == SortDirection.Descending ? "DESC" : "ASC"));
                                break;
                            case COLUMN_ISSUES_REMAINING: // Remaining Time
                                // Remaining time is the estimate minus the logged time, in
                                // minutes. An estimate of 3h 0m with 2h 30m logged gives 180 - 150
                                // = 30.
                                _orders.Add(String.Format("({0}.{1} * 60 + {0}.{2}) - ({0}.loggedhours * 60 + {0}.loggedminutes) {3}", IssuesSQLBuilder.TABLE_ISSUES, IssuesSQLBuilder.COLUMN_ISSUES_ESTIMATED_HOURS, IssuesSQLBuilder.COLUMN_ISSUES_ESTIMATED_MINUTES, sortOrder == SortDirection.Descending ? "DESC" : "ASC"));
                                break;
                            case COLUMN_ISSUES_EXCESS: // Excess time
                                // Excess time is the reverse, logged minus estimate, so the same
                                // item gives -30.
                                _orders.Add(String.Format("({0}.loggedhours * 60 + {0}.loggedminutes) - ({0}.{1} * 60 + {0}.{2})  {3}", IssuesSQLBuilder.TABLE_ISSUES, IssuesSQLBuilder.COLUMN_ISSUES_ESTIMATED_HOURS, IssuesSQLBuilder.COLUMN_ISSUES_ESTIMATED_MINUTES, sortOrder == SortDirection.Descending ? "DESC" : "ASC"));
                                break;

                            case COLUMN_ISSUES_VISIBILITY: // visibility is a group
                                // Visibility holds a group id, so the sort is by the group's name
                                // rather than by the id.
                                _orders.Add(string.Format("{0}.{1} {2}", TABLE_GROUPS, COLUMN_GROUPS_NAME, sortOrder == SortDirection.Descending ? "DESC" : "ASC"));

                                AddJoin(TABLE_GROUPS, TABLE_ISSUES);

                                break;
                            default:
                                // Any other issue column sorts as it stands.
                                _orders.Add(string.Format("{0}.{1} {2}", table, column, sortOrder == SortDirection.Descending ? "DESC" : "ASC"));
                                break;
                        }
                        break;
                    case TABLE_SLA:
                        switch(column)
                        {
                            case COLUMN_SLA_INTERVAL:
                                // A missing SLA interval sorts last: 99999999 when ascending, -1
                                // when descending.
                                _orders.Add(string.Format("ISNULL({0}.{1}, {3}) {2}", table, column, (sortOrder == SortDirection.Descending) ? "DESC" : "ASC", (sortOrder == SortDirection.Descending) ? -1 : 99999999));
                                break;
                            default:
                                _orders.Add(string.Format("{0}.{1} {2}", table, column, sortOrder == SortDirection.Descending ? "DESC" : "ASC"));
                                break;
                        }
                        break;
                    default:
                        // Tables with no special case sort on table.column directly.
                        _orders.Add(string.Format("{0}.{1} {2}", table, column, sortOrder == SortDirection.Descending ? "DESC" : "ASC"));
                        break;
                }
            }

            /// <summary>
            /// Parameters are dropped together with the clauses that used them, so any clause added
            /// afterwards must bind its own.
            /// </summary>
            public void ClearWhere()
            {
                _where.Clear();
                _parameters.Clear();
            }

            /// <summary>
            /// Removes every ORDER BY term. Joins that sorting added stay in place.
            /// </summary>
            public void ClearOrder()
            {
                _orders.Clear();
            }
            #endregion
        }
    }
}
