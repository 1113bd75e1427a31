/*
 * Provides data access for custom fields: their per-issue values and attachment values go through
 * NHibernate, while the lookup tables that feed custom-field choice lists are read and changed
 * with SQL built at run time. Each lookup SQL statement puts table and column names from the
 * CustomField between the dialect's escape delimiters from SessionManager.Syntax. Reads go through
 * the session with a result-set mapping that fills CustomFieldLookupData by column alias. Writes
 * to lookup tables use raw ADO.NET commands on the session's connection and are enlisted in any
 * active session transaction. GetColumnMetadata is called before most lookup-row writes, because
 * it decides whether a key value is bound as a string or as an Int32 and whether the key column is
 * generated by the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Globalization;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Data;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using Solvalix.Foundation.Commons.Exceptions;
using Solvalix.Gemini.Commons.Dto;
using NHibernate.Linq;
using Solvalix.Foundation.Commons.Extensions;
using NHibernate.Dialect;

namespace Solvalix.Gemini.Data.CustomFields
{
	/// <summary>
	/// Repository for CustomField definitions that also owns CustomFieldData and
	/// AttachmentCustomFieldData rows and the dynamic lookup tables. The ColumnType from
	/// GetColumnMetadata controls how every key parameter is typed.
	/// </summary>
	public class CustomFieldRepository : Repository<CustomField, UserContext>, ICustomFieldRepository
	{
        /// <summary>
        /// Inner repository for per-issue custom field values. It is used for Get, FindAll,
        /// SaveOrUpdate, Delete and Evict on CustomFieldData.
        /// </summary>
        private RepositoryImpl<CustomFieldData, UserContext> _customFieldData;
        /// <summary>
        /// Inner repository for attachment-type custom field values.
        /// </summary>
        private RepositoryImpl<AttachmentCustomFieldData, UserContext> _attchmentCustomFieldData;

        /// <summary>
        /// Bit values, so Identity can be OR-ed onto Number: an identity integer key is Number |
        /// Identity = 6. Checks written as "== ColumnType.String" match only a plain string column.
        /// Checks that must ignore Number use the Identity bit mask instead.
        /// </summary>
        public enum ColumnType
        {
            String = 1,
            Number = 2,
            Identity = 4
        };

        /// <summary>
        /// Gives both inner repositories the same Context as this repository, so all three work
        /// against one user context.
        /// </summary>
        public CustomFieldRepository()
            : base()
        {
            _customFieldData = new RepositoryImpl<CustomFieldData, UserContext>();
            _attchmentCustomFieldData = new RepositoryImpl<AttachmentCustomFieldData, UserContext>();
            _customFieldData.Context = Context;
            _attchmentCustomFieldData.Context = Context;
        }

        /// <summary>
        /// Returns the single lookup row whose key column equals id. If no row matches, it returns
        /// a new, empty CustomFieldLookupData instead of null.
        /// </summary>
        public CustomFieldLookupData LoadLookupRow(CustomField cust, string id)
        {
            CustomFieldLookupData data = new CustomFieldLookupData();

            // The key column's type decides below whether :idval is bound as a string or as a
            // parsed int.
            ColumnType type = GetColumnMetadata(cust.LookupName, cust.LookupValueField);

            string sql;

            // Four SQL shapes come from two choices. ProjectIdFilter selects the real projectid
            // column or NULL. A CascadingParentField above zero selects the cascading column as
            // ParentKey or NULL. Every shape returns the aliases ProjectId, Key, Value and
            // ParentKey, which the alias-to-bean transformer maps onto properties.
            if (cust.ProjectIdFilter)
            {
                // A null CascadingParentField compares as false here, the same as
                // GetValueOrDefault() > 0 in the other branch.
                sql = cust.CascadingParentField > 0 ? string.Format("select projectid AS ProjectId, {0}{2}{1} AS {0}Key{1}, {0}{3}{1} AS Value, {0}{5}{1} as ParentKey from {0}{4}{1} where {0}{2}{1} = :idval", SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, cust.LookupValueField,
                    cust.LookupTextField, cust.LookupName, cust.CascadingLookupValueField)
                    : string.Format("select NULL AS ParentKey, projectid AS ProjectId, {0}{2}{1} AS {0}Key{1}, {0}{3}{1} AS Value from {0}{4}{1} where {0}{2}{1} = :idval", SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, cust.LookupValueField,
                    cust.LookupTextField, cust.LookupName);
            }
            else
            {
                sql = cust.CascadingParentField.GetValueOrDefault() > 0 ? string.Format("select NULL AS ProjectId, {0}{2}{1} AS {0}Key{1}, {0}{3}{1} AS Value, {0}{5}{1} as ParentKey from {0}{4}{1} where {0}{2}{1} = :idval", SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, cust.LookupValueField,
                    cust.LookupTextField, cust.LookupName, cust.CascadingLookupValueField)
                    : string.Format("select NULL AS ParentKey, NULL AS ProjectId, {0}{2}{1} AS {0}Key{1}, {0}{3}{1} AS Value from {0}{4}{1} where {0}{2}{1} = :idval", SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, cust.LookupValueField,
                    cust.LookupTextField, cust.LookupName);
            }

            // Unlike the raw ADO.NET methods, this query uses an NHibernate named parameter,
            // :idval, instead of @idval.
            ISQLQuery q = Session.CreateSQLQuery(sql);

            // Any type other than plain String, including Number | Identity, binds as an int.
            // int.Parse throws FormatException when id is not numeric.
            if (type == ColumnType.String)
                q.SetParameter<string>("idval", id);
            else
                q.SetParameter<int>("idval", int.Parse(id));


            // The named mapping and the AliasToBeanResultTransformer together require the SQL
            // aliases to match the property names of CustomFieldLookupData.
            q.SetResultSetMapping("CustomFieldLookupData");

            q.SetResultTransformer(new NHibernate.Transform.AliasToBeanResultTransformer(typeof(CustomFieldLookupData)));

            IList<CustomFieldLookupData> list = q.List<CustomFieldLookupData>();

            // Only the first row is used, even if the key column holds more than one match.
            if (list.Count > 0)
                data = list[0];

            return data;
        }

        /// <summary>
        /// Convenience overload with no search term, no limit and no selected values.
        /// </summary>
        public List<CustomFieldLookupData> LoadLookup(CustomField customField, int? projectId)
        {
            return LoadLookup(customField, projectId, null);
        }

        /// <summary>
        /// Builds and runs the SQL for one custom field's choice list. The local variable key holds
        /// the SQL text and checkKey holds the key column expression used by the selected-values
        /// union. term filters by name prefix, limit caps the row count, selected adds back the
        /// chosen keys, and issue or parentValue narrows cascading lists.
        /// </summary>
        public List<CustomFieldLookupData> LoadLookup(CustomField customField, int? projectId, string term, int limit = 0, string selected = null, IssueDto issue = null, string parentValue = null)
        {
            // A project id of 0 is treated the same as no project, so no project restriction is
            // applied.
            if ( projectId != null && projectId.Value == 0 )
            {
                projectId = null;
            }

            // Quotes are doubled and "[" is rewritten before term is pasted into LIKE '...%'
            // literals below.
            if ( StringExtensions.HasValue(term))
            {
                term = MakeSafeLike(term);
            }

            // where starts as the always-true "1 = 1", so each optional condition can be appended
            // with " AND ...".
            string key = string.Empty;    
            string where = "1 = 1";
            string checkKey=string.Empty;
            switch (customField.Type)
            {
                case "M": // milestone
                    if (projectId.HasValue) where = string.Format("{0} AND projectid={1}", where, projectId.Value);
                    // A limiter of "U" keeps rows with componentreadonly=0 and "L" keeps rows with
                    // componentreadonly=1. Any other value leaves components unfiltered.
                    switch (customField.ListLimiter)
                    {
                        case "U": where = string.Format("{0} AND componentreadonly=0", where); break;
                        case @"L": where = string.Format("{0} AND componentreadonly=1", where); break;
                    }
                    if( StringExtensions.HasValue(term) )
                    {
                        where += "AND componentname LIKE '" + term + "%' ";
                    }

                    // Milestones come from gemini_components in componentorder. ParentKey is
                    // always NULL because components do not cascade.
                    key = string.Format("select projectid AS ProjectId, componentid AS {1}Key{2},NULL AS ParentKey, componentname AS Value from gemini_components where {0} order by componentorder", where, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd);
                    // The key column used later to add selected rows back in through the union.
                    checkKey = "componentid";
                    break;

                case "V": // version
                    if (projectId.HasValue) where = string.Format("{0} AND projectid={1}", where, projectId.Value);
                    // In the two-letter limiter, the first letter sets versionarchived (A=1, U=0)
                    // and the second sets versionreleased (R=1, U=0). For example, "UR" keeps rows
                    // with archived 0 and released 1. Other values leave versions unfiltered.
                    switch (customField.ListLimiter)
                    {
                        case "UU": where = string.Format("{0} AND versionarchived=0 AND versionreleased = 0", where); break;
                        case @"UR": where = string.Format("{0} AND versionarchived=0 AND versionreleased = 1", where); break;
                        case @"AU": where = string.Format("{0} AND versionarchived=1 AND versionreleased = 0", where); break;
                        case @"AR": where = string.Format("{0} AND versionarchived=1 AND versionreleased = 1", where); break;
                    }
                    if (StringExtensions.HasValue(term))
                    {
                        where += "AND versionname LIKE '" + term + "%' ";
                    }

                    key = string.Format("select projectid AS ProjectId, versionid AS {1}Key{2},NULL AS ParentKey, versionname AS Value from gemini_versions where {0} order by versionorder", where, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd);
                    checkKey = "versionid";
                    break;

                case "U": // groups
                    // ListLimiter holds group ids separated by "|". For example, "5|9|" yields [5,
                    // 9], and the trailing empty entry is skipped.
                    string[] limiters = customField.ListLimiter.Split('|');
                    List<int> groupIds = new List<int>();
                    foreach (string limiter in limiters)
                    {
                        if (!string.IsNullOrEmpty(limiter))
                            groupIds.Add(limiter.ToInt());
                    }
                    // With no group ids, a 0 is added so that the IN(...) list below is never
                    // empty.
                    if (groupIds.Count == 0)
                        groupIds.Add(0);

                    string projectWhere;
                    // Users with no project on their membership row, or with the given project,
                    // pass this filter.
                    if (projectId.HasValue)
                    {
                        projectWhere = string.Format(@" AND ( projectid IS NULL OR projectid = {0} )", projectId.Value);
                    }
                    else
                    {
                        projectWhere = "";
                    }

                    // The dialect's string concatenation operator is used to build "firstname
                    // surname" for both the LIKE filter and the displayed Value.
                    string plus = SessionManager.Syntax.StringPlus;

                    if (StringExtensions.HasValue(term))
                    {
                        where = string.Format(" AND firstname {0} ' ' {0} surname LIKE '", plus) + term + "%' ";
                    }
                    else
                    {
                      where = string.Empty;
                    }

                    string andWhere = string.Empty;

                    if (groupIds.Contains(1)) //1=1 actually means allow ALL, drop the group restrictions.
                    {
                        projectWhere = string.Empty;
                        andWhere = "1=1 OR ";
                    }
                    else if (groupIds.Contains(3))
                    {
                        // When the list has 3 but not 1, the project filter is also dropped. The
                        // "u.userid!=-1 OR" prefix lets every user with an id other than -1 pass
                        // the group test.
                        projectWhere = string.Empty;
                        andWhere = string.Format("u.userid!={0} OR ", -1);
                    }

                    // DISTINCT is needed because the LEFT JOIN returns one row per group
                    // membership. Inactive users and the user with id -2 are always excluded. When
                    // neither 1 nor 3 is present, andWhere is empty and only the listed groups
                    // count.
                    key = string.Format(@"SELECT distinct NULL AS ProjectId, u.userid AS {4}Key{5}, firstname {0} ' ' {0} surname AS Value,NULL AS ParentKey FROM gemini_users u LEFT JOIN gemini_projectgroupmembership p ON p.userid = u.userid WHERE u.active = 1 AND u.userid != {7} AND ({6} p.projectgroupid IN({1})) {2} {3} ORDER BY firstname {0} ' ' {0} surname", plus, GetInFromList(groupIds), projectWhere, where, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, andWhere, -2);

                    // The key column is qualified with u. because userid exists in both joined
                    // tables.
                    checkKey = "u.userid";
                    break;

                default:
                    // The default case reads a custom lookup table named by LookupName, using
                    // LookupValueField as the key column and LookupTextField as the text column.
                    string parentKey = string.Empty;

                    if (customField.CascadingParentField != null)
                    {
                        if (customField.CascadingParentField.Value > 0)
                        {
                            // An explicit parentValue takes priority over the parent field's
                            // stored value on the issue. For example, "2|5" becomes " in (2,5)".
                            if ( StringExtensions.HasValue(parentValue))
                            {
                                parentKey = string.Format(" in ({0})", GetInFromValues(parentValue));
                            }
                            else
                            {
                                // Otherwise the parent field's current data is taken from the
                                // issue. With no issue, or no matching field, parentKey stays
                                // empty and the list is not narrowed.
                                CustomFieldDataDto parentField = issue == null ? null : issue.CustomFields.Find(s => s.Entity.CustomFieldId == customField.CascadingParentField.Value);

                                if (parentField != null)
                                {
                                    parentKey = string.Format(" in ({0}) ", GetInFromValues(parentField.Entity.Data));
                                }
                            }
                        }
                    }

                    // Selects the cascading column as ParentKey when one is configured, and NULL
                    // otherwise, so the alias set stays the same for the bean mapping.
                    string cascadingFilter = "";

            if (!string.IsNullOrEmpty(customField.CascadingLookupValueField))
                cascadingFilter = string.Format(" , {1}{0}{2} AS ParentKey ", customField.CascadingLookupValueField, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd);
            else
                        cascadingFilter = string.Format(" , NULL AS ParentKey ");

                    // project filter, eg. Tasks custom field source table, project filter
                    if (customField.ProjectIdFilter && projectId.HasValue)
                    {
                        // In this branch the fragment is placed between "where" and "projectid =
                        // n", so each variant ends with "AND " or is empty. The LIKE on the text
                        // column and the parent IN filter on the cascading column can apply
                        // together.
                        if( StringExtensions.HasValue(term))
                        {
                            if (StringExtensions.HasValue(parentKey))
                            {
                                where = string.Format("{0}{1}{2} LIKE '{3}%' AND {0}{4}{2} {5} AND ", SessionManager.Syntax.ColumnEscpeStart, customField.LookupTextField, SessionManager.Syntax.ColumnEscpeEnd, term, customField.CascadingLookupValueField, parentKey);
                            }
                            else
                        {
                                where = string.Format("{0}{1}{2} LIKE '", SessionManager.Syntax.ColumnEscpeStart, customField.LookupTextField, SessionManager.Syntax.ColumnEscpeEnd) + term + "%' AND ";
                            }
                        }
                        else if (StringExtensions.HasValue(parentKey))
                        {
                            where = string.Format("{0}{1}{2} {3} AND ", SessionManager.Syntax.ColumnEscpeStart, customField.CascadingLookupValueField, SessionManager.Syntax.ColumnEscpeEnd, parentKey);
                        }
                        else
                        {
                            where = string.Empty;
                        }

                        // Only rows of the given project are returned, sorted by LookupSortField.
                        key =
                        string.Format("select projectid AS ProjectId, {6}{0}{7} AS {6}Key{7}, {6}{1}{7} AS Value {5} from {6}{2}{7} where {8} projectid = {3} order by {6}{4}{7}",
                            customField.LookupValueField, customField.LookupTextField, customField.LookupName, projectId.Value, customField.LookupSortField, cascadingFilter, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, where);
                    }
                    else if (customField.ProjectIdFilter)
                    {
                        // No project is given here, so the fragment carries its own "where"
                        // keyword and rows from all projects are returned with their projectid.
                        if( StringExtensions.HasValue(term))
                        {
                            if (StringExtensions.HasValue(parentKey))
                            {
                                where = string.Format("where {0}{1}{2} LIKE '{3}%' AND {0}{4}{2} {5}", SessionManager.Syntax.ColumnEscpeStart, customField.LookupTextField, SessionManager.Syntax.ColumnEscpeEnd, term, customField.CascadingLookupValueField, parentKey);
                            }
                            else
                            {
                                where = string.Format("where {0}{1}{2} LIKE '", SessionManager.Syntax.ColumnEscpeStart, customField.LookupTextField, SessionManager.Syntax.ColumnEscpeEnd) + term + "%'";
                            }
                        }
                        else if (StringExtensions.HasValue(parentKey))
                        {
                            where = string.Format("where {0}{1}{2} {3}", SessionManager.Syntax.ColumnEscpeStart, customField.CascadingLookupValueField, SessionManager.Syntax.ColumnEscpeEnd, parentKey);
                        }
                        else
                        {
                            where = string.Empty;
                        }

                        // The same select as above without the projectid restriction. where is
                        // either empty or a full where clause.
                        key =
                            string.Format("select projectid AS ProjectId, {5}{0}{6} AS {5}Key{6}, {5}{1}{6} AS Value {4} from {5}{2}{6} {7} order by {5}{3}{6}",
                            customField.LookupValueField, customField.LookupTextField, customField.LookupName, customField.LookupSortField, cascadingFilter, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, where);
                    }
                    else
                    {
                        // Lookup tables without a project column use the same term and parent
                        // filtering as the branch above.
                        if( StringExtensions.HasValue(term))
                        {
                        if (StringExtensions.HasValue(parentKey))
                        {
                                where = string.Format("where {0}{1}{2} LIKE '{3}%' AND {0}{4}{2} {5}", SessionManager.Syntax.ColumnEscpeStart, customField.LookupTextField, SessionManager.Syntax.ColumnEscpeEnd, term, customField.CascadingLookupValueField, parentKey);
                            }
                            else
                            {
                                where = string.Format("where {0}{1}{2} LIKE '", SessionManager.Syntax.ColumnEscpeStart, customField.LookupTextField, SessionManager.Syntax.ColumnEscpeEnd) + term + "%'";
                            }
                        }
                        else if (StringExtensions.HasValue(parentKey))
                        {
                            where = string.Format("where {0}{1}{2} {3}", SessionManager.Syntax.ColumnEscpeStart, customField.CascadingLookupValueField, SessionManager.Syntax.ColumnEscpeEnd, parentKey);
                        }
                        else
                        {
                            where = string.Empty;
                        }

                        // ProjectId is selected as NULL because this table has no project column.
                        key =
                            string.Format("select NULL AS ProjectId, {5}{0}{6} AS {5}Key{6}, {5}{1}{6} AS Value {4} from {5}{2}{6} {7} order by {5}{3}{6}",
                            customField.LookupValueField, customField.LookupTextField, customField.LookupName, customField.LookupSortField, cascadingFilter, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, where);
                    }

                    // The escaped key column name is what the selected-values union compares
                    // against.
                    checkKey = string.Format("{0}{1}{2}", SessionManager.Syntax.ColumnEscpeStart, customField.LookupValueField, SessionManager.Syntax.ColumnEscpeEnd);
                    break;
            }

            // The dialect from a new session rewrites the SQL with its own row-limit syntax, using
            // limit as the row count.
            if (limit > 0)
            {
                SqlString limitQuery = new SessionManager().GetSession().GetSessionImplementation().Factory.Dialect.GetLimitString(new SqlString(key), null, new SqlString(limit.ToString()));

                key = limitQuery.ToString();
            }

            // Runs only when a limit applies and selected values were given. The limited query is
            // wrapped as "select * from (...) AS a" and UNIONed with a copy restricted to the
            // selected keys. The same filters are reused for the copy, so selected rows must still
            // match them. UNION removes rows that appear in both halves.
            if (limit > 0 && StringExtensions.HasValue(selected))
            {
                //Grab the union into another string so we don't screw it up.
                string union = " union " + key;
                // The copy is cut at the first "order by". This also removes anything the limit
                // rewrite added after that point.
                int indexOfOrderBy = union.IndexOf("order by", StringComparison.InvariantCultureIgnoreCase);

                if (indexOfOrderBy != -1)
                {
                    union = union.Substring(0, indexOfOrderBy);
                }

                // If the copy already contains "where", the IN test is joined with AND. Otherwise
                // it starts a new where clause.
                int exists = union.IndexOf("where", StringComparison.InvariantCultureIgnoreCase);

                // Selected keys are separated by "|". For example, "5|7|" becomes "5','7','" after
                // the replacements, and dropping the last three characters leaves "5','7", which
                // the format below turns into IN ('5','7').
                if (selected.EndsWith("|") )
                {
                    selected = selected.Replace("'", "''").Replace("|", "','");
                    selected = selected.Substring(0, selected.Length - 3);
                }
                else
                {
                // Without a trailing "|", "5|7" becomes "5','7" directly. Doubling the quotes
                // first keeps any quote inside a key as part of that literal.
                selected = selected.Replace("'", "''").Replace("|", "','");
                }

                if (exists != -1)
                {
                    key = @"select * from (" + key + ") AS a" + union + string.Format(" AND {0} IN ('{1}')", checkKey, selected);
                }
                else
                {
                    key = @"select * from (" + key + ") AS a" + union + string.Format(" where {0} IN ('{1}')", checkKey, selected);
                }
            }

            // The same mapping and transformer as LoadLookupRow, so every branch above must
            // produce the four expected aliases.
            ISQLQuery q = Session.CreateSQLQuery(key);

            q.SetResultSetMapping("CustomFieldLookupData");

            q.SetResultTransformer(new NHibernate.Transform.AliasToBeanResultTransformer(typeof(CustomFieldLookupData)));

            return new List<CustomFieldLookupData>(q.List<CustomFieldLookupData>());
        }

        /// <summary>
        /// Doubles single quotes so the term stays inside its quoted literal. "[" becomes "[[]",
        /// which SQL Server's LIKE reads as a literal bracket instead of the start of a character
        /// set.
        /// </summary>
        private string MakeSafeLike(string like)
        {
            return like.Replace("'", "''").Replace("[", "[[]");
        }

        /// <summary>
        /// Turns a list separated by commas or "|" into an IN list. Numeric entries are left
        /// unquoted and other entries are quoted with doubled inner quotes. For example,
        /// "3|abc|O'Neil" becomes 3,'abc','O''Neil'. Empty and whitespace-only entries are dropped.
        /// </summary>
        private string GetInFromValues(string values)
        {
            return string.Join(",", values.Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(v => v.Trim().Length > 0)
                .Select(v =>
                {
                    int number;
                    return int.TryParse(v, out number) ? number.ToString(CultureInfo.InvariantCulture) : "'" + v.Replace("'", "''") + "'";
                }));
        }

        /// <summary>
        /// A multi-project version of LoadLookup. The variable roles are swapped compared with the
        /// other overload: checkKey holds the SQL and key holds the key column. selectedProjects
        /// must not be null, because its Count is read. No parent filter is applied, and ParentKey
        /// is only selected.
        /// </summary>
        public List<CustomFieldLookupData> LoadLookup(CustomField customField, List<int> ids, List<int> selectedProjects, string term = null, int limit = 0, string selected = null)
        {
            string key = string.Empty;
            // A project restriction is added only when selectedProjects has entries. With none,
            // rows from every project are returned.
            string projectIdsString = GetInFromList(selectedProjects);
            string checkKey = string.Empty;
            string where = "1 = 1";
            if (StringExtensions.HasValue(term))
            {
                term = MakeSafeLike(term);
            }
            switch (customField.Type)
            {
                case "M": // milestone
                    if (selectedProjects.Count > 0) where = string.Format("{0} AND projectid IN({1})", where, projectIdsString);
                    switch (customField.ListLimiter)
                    {
                        case "U": where = string.Format("{0} AND componentreadonly=0", where); break;
                        case @"L": where = string.Format("{0} AND componentreadonly=1", where); break;
                    }
                    if (StringExtensions.HasValue(term))
                    {
                        where += "AND componentname LIKE '" + term + "%' ";
                    }

                    // The same milestone SQL as the single-project overload, restricted with
                    // projectid IN(...) for the chosen projects.
                    checkKey = string.Format("select projectid AS ProjectId, componentid AS {1}Key{2},NULL AS ParentKey, componentname AS Value from gemini_components where {0} order by componentorder", where, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd);
                    key = "componentid";
                    break;
                case "V": // version
                    if (selectedProjects.Count > 0) where = string.Format("{0} AND projectid IN({1})", where, projectIdsString);
                    switch (customField.ListLimiter)
                    {
                        case "UU": where = string.Format("{0} AND versionarchived=0 AND versionreleased = 0", where); break;
                        case @"UR": where = string.Format("{0} AND versionarchived=0 AND versionreleased = 1", where); break;
                        case @"AU": where = string.Format("{0} AND versionarchived=1 AND versionreleased = 0", where); break;
                        case @"AR": where = string.Format("{0} AND versionarchived=1 AND versionreleased = 1", where); break;
                    }
                    if (StringExtensions.HasValue(term))
                    {
                        where += "AND versionname LIKE '" + term + "%' ";
                    }

                    checkKey = string.Format("select projectid AS ProjectId, versionid AS {1}Key{2},NULL AS ParentKey, versionname AS Value from gemini_versions where {0} order by versionorder", where, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd);
                    key = "versionid";
                    break;
                case "U": // groups
                    // The groups limiter is parsed the same way as in the single-project overload,
                    // with 0 added when no id is present.
                    string[] limiters = customField.ListLimiter.Split('|');
                    List<int> groupIds = new List<int>();
                    foreach (string limiter in limiters)
                    {
                        if (!string.IsNullOrEmpty(limiter))
                            groupIds.Add(limiter.ToInt());
                    }
                    if (groupIds.Count == 0)
                        groupIds.Add(0);

                    string projectWhere;
                    // Users with no project on their membership row, or with any selected project,
                    // pass this filter.
                    if (selectedProjects.Count > 0)
                    {
                        projectWhere = string.Format(@" AND ( projectid IS NULL OR projectid IN ({0}) )", projectIdsString);
                    }
                    else
                    {
                        projectWhere = "";
                    }

                    string plus = SessionManager.Syntax.StringPlus;

                    if (StringExtensions.HasValue(term))
                    {
                        where = string.Format(" AND firstname {0} ' ' {0} surname LIKE '", plus) + term + "%' ";
                    }
                    else
                    {
                        where = string.Empty;
                    }

                    string andWhere = string.Empty;
                    // Unlike the single-project overload, projectWhere is kept here when group 1
                    // or 3 is present, so only the group test is relaxed.
                    if (groupIds.Contains(1)) //1=1 actually means allow ALL, drop the group restrictions.
                    {
                        andWhere = "1=1 OR ";
                    }
                    else if (groupIds.Contains(3))
                    {
                        andWhere = string.Format("u.userid!={0} OR ", -1);
                    }
                    // This user query does not exclude userid -2, which the single-project
                    // overload does.
                    checkKey = string.Format(@"SELECT distinct NULL AS ProjectId, u.userid AS {3}Key{4}, firstname {0} ' ' {0} surname AS Value,NULL AS ParentKey FROM gemini_users u LEFT JOIN gemini_projectgroupmembership p ON p.userid = u.userid WHERE u.active = 1 AND ({6} p.projectgroupid IN({1})) {2} {5} ORDER BY firstname {0} ' ' {0} surname", plus, GetInFromList(groupIds), projectWhere, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, where, andWhere);
                    key = "u.userid";
                    break;
                default:
                    string cascadingFilter = "";

                    if (!string.IsNullOrEmpty(customField.CascadingLookupValueField))
                        cascadingFilter = string.Format(" , {1}{0}{2} AS ParentKey ", customField.CascadingLookupValueField, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd);
                    else
                        cascadingFilter = string.Format(" , NULL AS ParentKey ");

                    // project filter, eg. Tasks custom field source table, project filter
                    if (customField.ProjectIdFilter && selectedProjects.Count > 0)
                    {
                        // With projects given, the fragment sits before "projectid IN (...)", so
                        // it is empty or ends with "AND ".
                        if (StringExtensions.HasValue(term))
                        {
                            where = string.Format("{0}{1}{2} LIKE '", SessionManager.Syntax.ColumnEscpeStart, customField.LookupTextField, SessionManager.Syntax.ColumnEscpeEnd) + term + "%' AND ";
                        }
                        else
                        {
                            where = string.Empty;
                        }

                        checkKey = string.Format("select projectid AS ProjectId, {6}{0}{7} AS {6}Key{7}, {6}{1}{7} AS Value {5} from {6}{2}{7} where {8} projectid IN ({3}) order by {6}{4}{7}", customField.LookupValueField, customField.LookupTextField, customField.LookupName, projectIdsString, customField.LookupSortField, cascadingFilter, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, where);
                    }
                    else if (customField.ProjectIdFilter)
                    {
                        if (StringExtensions.HasValue(term))
                        {
                            where = string.Format("where {0}{1}{2} LIKE '", SessionManager.Syntax.ColumnEscpeStart, customField.LookupTextField, SessionManager.Syntax.ColumnEscpeEnd) + term + "%'";
                        }
                        else
                        {
                            where = string.Empty;
                        }

                        checkKey = string.Format("select projectid AS ProjectId, {5}{0}{6} AS {5}Key{6}, {5}{1}{6} AS Value {4} from {5}{2}{6} {7} order by {5}{3}{6}", customField.LookupValueField, customField.LookupTextField, customField.LookupName, customField.LookupSortField, cascadingFilter, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, where);
                    }
                    else
                    {
                        if (StringExtensions.HasValue(term))
                        {
                            where = string.Format("where {0}{1}{2} LIKE '", SessionManager.Syntax.ColumnEscpeStart, customField.LookupTextField, SessionManager.Syntax.ColumnEscpeEnd) + term + "%'";
                        }
                        else
                        {
                            where = string.Empty;
                        }

                        checkKey = string.Format("select NULL AS ProjectId, {5}{0}{6} AS {5}Key{6}, {5}{1}{6} AS Value {4} from {5}{2}{6} {7} order by {5}{3}{6}", customField.LookupValueField, customField.LookupTextField, customField.LookupName, customField.LookupSortField, cascadingFilter, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, where);
                    }

                    // The escaped key column name is compared with the selected keys in the union
                    // below.
                    key = string.Format("{0}{1}{2}", SessionManager.Syntax.ColumnEscpeStart, customField.LookupValueField, SessionManager.Syntax.ColumnEscpeEnd);
                    break;
            }

            // Applies the dialect's row limit to the SQL held in checkKey.
            if (limit > 0)
            {
                SqlString limitQuery = new SessionManager().GetSession().GetSessionImplementation().Factory.Dialect.GetLimitString(new SqlString(checkKey), null, new SqlString(limit.ToString()));
                checkKey = limitQuery.ToString();
            }

            // Selected values of exactly "-|1" or "-|1|" skip the union, so only the limited query
            // runs for them.
            if (limit > 0 && StringExtensions.HasValue(selected) && selected != "-|1" && selected != "-|1|")
            {
                //Grab the union into another string so we don't screw it up.
                string union = " union " + checkKey;
                int indexOfOrderBy = union.IndexOf("order by", StringComparison.InvariantCultureIgnoreCase);

                if (indexOfOrderBy != -1)
                {
                    union = union.Substring(0, indexOfOrderBy);
                }

                // The "where" test, the handling of a trailing "|" and the quote doubling all work
                // as in the single-project overload.
                int exists = union.IndexOf("where", StringComparison.InvariantCultureIgnoreCase);

                if (selected.EndsWith("|"))
                {
                    selected = selected.Replace("'", "''").Replace("|", "','");
                    selected = selected.Substring(0, selected.Length - 3);
                }
                else
                {
                    selected = selected.Replace("'", "''").Replace("|", "','");
                }
                
                if (exists != -1)
                {
                    checkKey = @"select * from (" + checkKey + ") AS a" + union + string.Format(" AND {0} IN ('{1}')", key, selected);
                }
                else
                {
                    checkKey = @"select * from (" + checkKey + ") AS a" + union + string.Format(" where {0} IN ('{1}')", key, selected);
                }
            }

            // Runs the SQL assembled in checkKey, mapped onto CustomFieldLookupData.
            ISQLQuery q = Session.CreateSQLQuery(checkKey);

            q.SetResultSetMapping("CustomFieldLookupData");

            q.SetResultTransformer(new NHibernate.Transform.AliasToBeanResultTransformer(typeof(CustomFieldLookupData)));

            return new List<CustomFieldLookupData>(q.List<CustomFieldLookupData>());
        }

        /// <summary>
        /// Returns a deferred NHibernate future. The query is sent when the result is first
        /// enumerated, batched with other pending futures in the session.
        /// </summary>
        public IEnumerable<CustomFieldData> GetAllIssueCustomFieldsLazy(int issueId)
        {
            return Session.QueryOver<CustomFieldData>()
                        .Where(c => c.IssueId == issueId)
                        .Future<CustomFieldData>();
        }

        public IEnumerable<CustomFieldData> GetAllIssueCustomFieldsLazy(int issueId, DateTime asOf)
        {
            // Past states come from SQL Server temporal tables; the PostgreSQL schema keeps no history, so asOf is ignored and the current rows are returned.
            return GetAllIssueCustomFieldsLazy(issueId);
        }

        /// <summary>
        /// Returns all values stored for one issue, sorted by CustomFieldId in ascending order.
        /// </summary>
        public List<CustomFieldData> GetAllIssueCustomFields(int issueId)
        {
            return _customFieldData.FindAll(Order.Asc("CustomFieldId"), Restrictions.Eq("IssueId", issueId));
        }

        /// <summary>
        /// A deferred query for several issues at once, sorted by IssueId so that rows of the same
        /// issue are adjacent.
        /// </summary>
        public IEnumerable<CustomFieldData> GetAllIssueCustomFieldsLazy(List<int> issueIds)
        {
            return Session.QueryOver<CustomFieldData>().Where(c => c.IssueId.IsIn(issueIds)).OrderBy(c => c.IssueId).Asc.Future<CustomFieldData>();
        }

        public IEnumerable<CustomFieldData> GetAllIssueCustomFieldsLazy(List<int> issueIds, DateTime? asOf)
        {
            // Past states come from SQL Server temporal tables; the PostgreSQL schema keeps no history, so asOf is ignored and the current rows are returned.
            return GetAllIssueCustomFieldsLazy(issueIds);
        }

        /// <summary>
        /// Returns null when the issue has no value for this field. The result is passed through
        /// Evict, so it is detached from the session and changes to it are not tracked.
        /// </summary>
        public AttachmentCustomFieldData GetAttachmentCustomField(int customFieldId, int issueId)
        {
            return _attchmentCustomFieldData.Evict(Session.QueryOver<AttachmentCustomFieldData>()
                .Where(c => c.CustomFieldId == customFieldId && c.IssueId == issueId)
                .SingleOrDefault<AttachmentCustomFieldData>());
        }

        /// <summary>
        /// Loads the attachment value by its own row id, not by issue and field.
        /// </summary>
        public AttachmentCustomFieldData GetAttachmentCustomField(int customFieldDataId)
        {
            return _attchmentCustomFieldData.Get(customFieldDataId);
        }

        /// <summary>
        /// Counts the CustomFieldData rows that reference the field. Reading .Value runs the future
        /// at once.
        /// </summary>
        public int CountFieldUsages(int customFieldId)
        {
            return Session.QueryOver<CustomFieldData>()
               .Where(c => c.CustomFieldId == customFieldId)
               .Select(Projections.RowCount())
               .FutureValue<int>()
               .Value;
        }

        /// <summary>
        /// Returns the id of the existing value row for this issue and field, or null if there is
        /// none. UniqueResult expects at most one row per issue and field.
        /// </summary>
        private int? GetIssueCustomFieldDataId(int issueId, int customFieldId)
        {
            ICriteria criteria = Session.CreateCriteria<CustomFieldData>();

            // Only Id is projected, and the alias-to-bean transformer writes it into a bare
            // CustomFieldData.
            criteria.SetProjection(Projections.ProjectionList()
                .Add(Projections.Property<CustomFieldData>(c => c.Id)))
                .Add(Restrictions.Eq("IssueId", issueId))
                .Add(Restrictions.Eq("CustomFieldId", customFieldId))
                .SetResultTransformer(new NHibernate.Transform.AliasToBeanResultTransformer(typeof(CustomFieldData)));

            // The instance goes through the inner repository's Evict before its Id is read.
            CustomFieldData Cfde = _customFieldData.Evict(criteria.UniqueResult<CustomFieldData>());

            if (Cfde != null)
            {
                return Cfde.Id;
            }

            return null;
        }

        /// <summary>
        /// Nothing related is evicted along with a CustomField.
        /// </summary>
        protected override void EvictRelated(CustomField entity)
        {
        }

        /// <summary>
        /// When a new value (Id 0) is saved for an issue and field that already has a row, the
        /// existing Id is copied in. The save then updates that row instead of inserting a second
        /// one.
        /// </summary>
        public CustomFieldData SaveOrUpdate(CustomFieldData data)
        {
            if (data.Id == 0)
            {
                int? id = GetIssueCustomFieldDataId(data.IssueId, data.CustomFieldId);

                if (id != null)
                {
                    data.Id = id.Value;
                }
            }
            // Inserts when no row was found and Id stays 0. Otherwise updates.
            return _customFieldData.SaveOrUpdate(data);
        }

        /// <summary>
        /// The same Id reuse for attachment values. The existing row is looked up through
        /// CustomFieldData.
        /// </summary>
        public AttachmentCustomFieldData SaveOrUpdate(AttachmentCustomFieldData data)
        {
            if (data.Id == 0)
            {
                int? id = GetIssueCustomFieldDataId(data.IssueId, data.CustomFieldId);

                if (id != null)
                {
                    data.Id = id.Value;
                }
            }
            return _attchmentCustomFieldData.SaveOrUpdate(data);
        }

		/// <summary>
		/// Delegates to Delete(int) so the field's value rows are removed as well.
		/// </summary>
		public override void Delete(CustomField entity)
		{
		    Delete(entity.Id);
		}

		/// <summary>
		/// The value rows for the field are removed with an HQL delete before the field definition
		/// itself is deleted.
		/// </summary>
		public override void Delete(int id)
		{
			Session.Delete("from Solvalix.Gemini.Commons.Entity.CustomFieldData c where c.CustomFieldId= ?", id, NHibernateUtil.Int32);

			base.Delete(id);
		}

        /// <summary>
        /// Deletes a single value row by its own id. The field definition is left in place.
        /// </summary>
        public void DeleteCustomFieldData(int id)
        {
            _customFieldData.Delete(id);
        }

        /// <summary>
        /// Counts lookup rows whose key column equals id. The insert and update methods use this to
        /// reject duplicate keys.
        /// </summary>
        private int GetIdCount(CustomField cust, string id, ColumnType idType)
        {
            // An empty id on an identity key counts as 0, so inserts that let the database
            // generate the key pass the duplicate check.
            if (string.IsNullOrEmpty(id) && (idType & ColumnType.Identity) == ColumnType.Identity)
                return 0;

            // Raw ADO.NET with an @idval parameter, because the table and column names are only
            // known at run time.
            string sql = string.Format("select count(*) from  {2}{0}{3} where {2}{1}{3} = @idval", cust.LookupName, cust.LookupValueField, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd);

            var command = Session.Connection.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = sql;

            IDbDataParameter param = command.CreateParameter();
            param.ParameterName = "@idval";

            // A plain String column binds as a string. Number and Number | Identity bind as Int32,
            // and int.Parse throws on non-numeric text.
            if (idType == ColumnType.String)
            {
                param.DbType = DbType.String;
                param.Value = id;
            }
            else
            {
                param.DbType = DbType.Int32;
                param.Value = int.Parse(id);
            }
            // Raw commands are enlisted in the session's active transaction so they run inside it
            // together with the NHibernate work.
            if (Session.Transaction != null && Session.Transaction.IsActive)
                Session.Transaction.Enlist(command);
            command.Parameters.Add(param);

            // ExecuteScalar returns the count, which is converted to int.
            return Convert.ToInt32(command.ExecuteScalar());
        }

        /// <summary>
        /// The key can be edited only when the column is not an identity column. Number alone
        /// returns true, and Number | Identity returns false.
        /// </summary>
        public bool CanEditKeyField(CustomField customField)
        {
            return !((GetColumnMetadata(customField.LookupName, customField.LookupValueField) & ColumnType.Identity) == ColumnType.Identity);
        }

        // do not use a repository - uses straight ado.net since we are dealing with dynamic table and column names
        public ColumnType GetColumnMetadata(string tableName, string keyColumnName)
        {
            // Finds the key column's type by reading the schema of a query limited to one row. Any
            // type other than the listed numeric ones stays String, and the Identity bit is added
            // only for numeric columns.
            ColumnType type = ColumnType.String;

            // Get data type of field
            string sql = string.Format("SELECT {2}{0}{3} FROM {2}{1}{3}", keyColumnName, tableName, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd);

            // The dialect's limit syntax caps the probe at one row, because only the column schema
            // is needed.
            SqlString limitQuery = new SessionManager().GetSession().GetSessionImplementation().Factory.Dialect.GetLimitString(new SqlString(sql), null, new SqlString("1"));

            var command = Session.Connection.CreateCommand();
            command.CommandText = limitQuery.ToString();
            command.CommandType = CommandType.Text;
            if (Session.Transaction != null && Session.Transaction.IsActive)
                Session.Transaction.Enlist(command);
            // GetSchemaTable describes the result's columns. Its first row is the only column
            // selected.
            using (IDataReader reader = command.ExecuteReader())
            {
                DataTable schemaTable = reader.GetSchemaTable();
                // The DataType entry holds the CLR type the provider maps the column to.
                Type dataType = schemaTable.Rows[0]["DataType"] as Type;

                // For example, an int identity key gives Number | Identity, an nvarchar column
                // gives String, and a DateTime column also gives String.
                if (dataType == typeof(string))
                    type = ColumnType.String;
                else if (dataType == typeof(int) || dataType == typeof(long) || dataType == typeof(float) || dataType == typeof(decimal) || dataType == typeof(double) || dataType == typeof(short))
                {
                    type = ColumnType.Number;

                    // The Identity bit is set only when the provider's schema table has an
                    // IsIdentity column and it is true for this column.
                    if (schemaTable.Columns.Contains("IsIdentity"))
                        if ((bool)schemaTable.Rows[0]["IsIdentity"])
                            type |= ColumnType.Identity;
                }
                reader.Close();
            }

            return type;
        }

        // could use the entity, repository, uow and queryover, but it wouldn't be as fast - this is called a LOT
        public void UpdateCustomFieldLookupRow(CustomField cust, string id, string column, string data)
        {
            // Two lookups are needed: the key column's type binds @idval, and the target column's
            // type binds @newval.
            ColumnType type = GetColumnMetadata(cust.LookupName, cust.LookupValueField);
            ColumnType colType = GetColumnMetadata(cust.LookupName, column);

            // Only when the updated column is the key column itself, compared without regard to
            // case, must the new value not already exist as a key.
            if (string.Compare(column, cust.LookupValueField, true) == 0 && GetIdCount(cust, data, type) != 0)
                throw new DuplicateKeyException(string.Format("A row with the same ID ({0}) already exists", data));

            // Sets one column of one lookup row, which is found by its key value.
            string sql = string.Format("update {3}{0}{4} set {3}{1}{4} = @newval where {3}{2}{4} = @idval", cust.LookupName, column, cust.LookupValueField, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd);

            var command = Session.Connection.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = sql;

            IDbDataParameter param = command.CreateParameter();
            param.ParameterName = "@newval";

            // A target column of plain String binds the text. Any other type is parsed as Int32.
            if (colType == ColumnType.String)
            {
                param.DbType = DbType.String;
                param.Value = data;
            }
            else
            {
                param.DbType = DbType.Int32;
                param.Value = int.Parse(data);
            }

            command.Parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "@idval";

            // The key is bound using the type of the key column.
            if (type == ColumnType.String)
            {
                param.DbType = DbType.String;
                param.Value = id;
            }
            else
            {
                param.DbType = DbType.Int32;
                param.Value = int.Parse(id);
            }

            command.Parameters.Add(param);

            // The command is enlisted in the active transaction before it runs, like every other
            // raw command here.
            if (Session.Transaction != null && Session.Transaction.IsActive)
                Session.Transaction.Enlist(command);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Adds one row to a lookup table. The SQL and its parameter set depend on the same three
        /// choices: project filtering, an identity key, and a cascading parent with a non-null
        /// parentKey.
        /// </summary>
        public void InsertCustomFieldLookupRow(CustomField cust, string rowId, int? projectId, string description, string parentKey)
        {
            ColumnType columnType = GetColumnMetadata(cust.LookupName, cust.LookupValueField);

            // The duplicate check runs before the insert. For an identity key with an empty rowId
            // it passes at once.
            if (GetIdCount(cust, rowId, columnType) != 0)
                throw new DuplicateKeyException(string.Format("A row with the same ID ({0}) already exists", rowId));

            string sql;

            // For example, with ProjectIdFilter set, a non-identity key and a cascading parent
            // with a parentKey, the statement inserts key, projectid, text and parent column from
            // @id, @projectId, @desc and @parentKey.
            if (cust.ProjectIdFilter)
            {
                // A zero Identity bit means the key column has no generated value, so the caller's
                // rowId must be inserted.
                if ((columnType & ColumnType.Identity) == 0)
                {
                    if (cust.CascadingParentField != null && cust.CascadingParentField.Value > 0 && null != parentKey)
                        sql = string.Format("insert into {3}{0}{4}({3}{1}{4}, {3}projectid{4}, {3}{2}{4}, {3}{5}{4}) Values (@id, @projectId, @desc, @parentKey)", cust.LookupName, cust.LookupValueField, cust.LookupTextField, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, cust.CascadingLookupValueField);
                    else
                        sql = string.Format("insert into {3}{0}{4}({3}{1}{4}, {3}projectid{4}, {3}{2}{4}) Values (@id, @projectId, @desc)", cust.LookupName, cust.LookupValueField, cust.LookupTextField, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd);
                }
                else
                {
                    // Identity variants leave the key column out so that the database generates
                    // it.
                    if (cust.CascadingParentField != null && cust.CascadingParentField.Value > 0 && null != parentKey)
                        sql = string.Format("insert into {2}{0}{3}({2}projectid{3}, {2}{1}{3}, {2}{4}{3}) Values (@projectId, @desc, @parentKey)", cust.LookupName, cust.LookupTextField, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, cust.CascadingLookupValueField);
                    else
                        sql = string.Format("insert into {2}{0}{3}({2}projectid{3}, {2}{1}{3}) Values (@projectId, @desc)", cust.LookupName, cust.LookupTextField, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd);
                }
            }
            else
            {
                // Tables without project filtering have no projectid column in any variant.
                if ((columnType & ColumnType.Identity) == 0)
                {
                    if (cust.CascadingParentField != null && cust.CascadingParentField.Value > 0 && null != parentKey)
                        sql = string.Format("insert into {3}{0}{4}({3}{1}{4}, {3}{2}{4}, {3}{5}{4}) Values (@id, @desc, @parentKey)", cust.LookupName, cust.LookupValueField, cust.LookupTextField, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, cust.CascadingLookupValueField);
                    else
                        sql = string.Format("insert into {3}{0}{4}({3}{1}{4}, {3}{2}{4}) Values (@id, @desc)", cust.LookupName, cust.LookupValueField, cust.LookupTextField, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd);
                }
                else
                {
                    if (cust.CascadingParentField != null && cust.CascadingParentField.Value > 0 && null != parentKey)
                        sql = string.Format("insert into {2}{0}{3}({2}{1}{3}, {2}{4}{3}) Values (@desc, @parentKey)", cust.LookupName, cust.LookupTextField, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, cust.CascadingLookupValueField);
                    else
                        sql = string.Format("insert into {2}{0}{3}({2}{1}{3}) Values (@desc)", cust.LookupName, cust.LookupTextField, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd);
                }
            }

            var command = Session.Connection.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = sql;

            IDbDataParameter param = command.CreateParameter();
            param.ParameterName = "@desc";
            param.DbType = DbType.String;
            param.Value = description;
            command.Parameters.Add(param);

            // @projectId is added only when the SQL has that placeholder, which happens exactly
            // when ProjectIdFilter is set.
            if (cust.ProjectIdFilter)
            {
                param = command.CreateParameter();
                param.ParameterName = "@projectId";
                param.DbType = DbType.Int32;
                param.Value = projectId;
                command.Parameters.Add(param);
            }

            // @id is added under the same condition that put it in the SQL: the Identity bit is
            // not set.
            if ((columnType & ColumnType.Identity) != ColumnType.Identity)
            {
                param = command.CreateParameter();
                param.ParameterName = "@id";

                // Only plain Number binds the key as Int32. Number | Identity never reaches here,
                // and all other types bind as a string.
                if (columnType == ColumnType.Number)
                {
                    param.DbType = DbType.Int32;
                    param.Value = int.Parse(rowId);
                }
                else
                {
                    param.DbType = DbType.String;
                    param.Value = rowId;
                }

                command.Parameters.Add(param);
            }

            // This condition must match the one used to choose the SQL above, or the placeholder
            // and the parameter would not line up.
            if (cust.CascadingParentField != null && cust.CascadingParentField.Value > 0 && null != parentKey)
            {
                param = command.CreateParameter();
                param.ParameterName = "@parentKey";
                param.DbType = DbType.String;
                param.Value = parentKey;
                command.Parameters.Add(param);
            }

            if (Session.Transaction != null && Session.Transaction.IsActive)
                Session.Transaction.Enlist(command);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the lookup row whose key column equals id, binding the id by the key column's
        /// type as the other write methods do.
        /// </summary>
        public void DeleteCustomFieldLookupRow(CustomField cust, string id)
        {
            ColumnType type = GetColumnMetadata(cust.LookupName, cust.LookupValueField);

            string sql = string.Format("delete from {2}{0}{3} where {2}{1}{3} = @idval", cust.LookupName, cust.LookupValueField, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd);

            var command = Session.Connection.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = sql;

            IDbDataParameter param = command.CreateParameter();
            param.ParameterName = "@idval";

            if (type == ColumnType.String)
            {
                param.DbType = DbType.String;
                param.Value = id;
            }
            else
            {
                param.DbType = DbType.Int32;
                param.Value = int.Parse(id);
            }

            command.Parameters.Add(param);

            if (Session.Transaction != null && Session.Transaction.IsActive)
                Session.Transaction.Enlist(command);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Creates a lookup table. It has an integer primary key with no identity, a text column of
        /// the dialect's NVarcharType(500), and optional projectid and cascading columns.
        /// </summary>
        public void CreateCustomFieldLookupTable(string cfeTableName, string cfeKeyColumnName, string cfeValueColumnName, bool projectIdFilter, string cascadingLookupFieldName)
        {
            // A cascading column of the same text type is added only when a name is given.
            string sql = cascadingLookupFieldName.HasValue() ? string.Format("CREATE TABLE {3}{0}{4} ({3}{1}{4} integer NOT NULL PRIMARY KEY, {3}{2}{4} {5}(500), {3}{6}{4} {5}(500))", cfeTableName, cfeKeyColumnName, cfeValueColumnName, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, SessionManager.Syntax.NVarcharType, cascadingLookupFieldName) :
                string.Format("CREATE TABLE {3}{0}{4} ({3}{1}{4} integer NOT NULL PRIMARY KEY, {3}{2}{4} {5}(500))", cfeTableName, cfeKeyColumnName, cfeValueColumnName, SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, SessionManager.Syntax.NVarcharType);

            // With project filtering, this overrides the statement above with a NOT NULL projectid
            // column placed after the value column.
            if (projectIdFilter)
            {
                if (cascadingLookupFieldName.HasValue())
                {
                    sql = string.Format("CREATE TABLE {3}{0}{4} ({3}{1}{4} integer NOT NULL PRIMARY KEY, {3}{2}{4} {5}(500), projectid integer NOT NULL, {3}{6}{4} {5}(500))", cfeTableName, cfeKeyColumnName, cfeValueColumnName,
                        SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, SessionManager.Syntax.NVarcharType, cascadingLookupFieldName);
                }
                else
                {
                    sql = string.Format("CREATE TABLE {3}{0}{4} ({3}{1}{4} integer NOT NULL PRIMARY KEY, {3}{2}{4} {5}(500), projectid integer NOT NULL)", cfeTableName, cfeKeyColumnName, cfeValueColumnName,
                        SessionManager.Syntax.ColumnEscpeStart, SessionManager.Syntax.ColumnEscpeEnd, SessionManager.Syntax.NVarcharType);
                }
            }

            // Runs the DDL on the session's connection, enlisted in any active transaction.
            var command = Session.Connection.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = sql;
            if (Session.Transaction != null && Session.Transaction.IsActive)
                Session.Transaction.Enlist(command);
            command.ExecuteNonQuery();
        }
	}
}
