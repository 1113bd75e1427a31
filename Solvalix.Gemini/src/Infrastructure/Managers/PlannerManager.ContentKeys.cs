/*
 * Lays out the planner board by turning the filtered issues into sort keys and then into ordered,
 * grouped and paged card data. ArrangeCards drives the pipeline: it orders the axis labels, builds
 * one or more keys per issue, sorts them, and groups them by axis value. When an auto limit is set
 * it may also lower the swimlane limit, and it then builds the sequenced data. The steps share
 * state through fields: GetKeyObject reads Axis1Labels and Axis2Labels, so labels must be ordered
 * before keys are built. Grouping reads the sorted _contentKeys, and AutoSequence reads the
 * _grouped result. SetTransformFilter and SetSelectedView separately prepare the filter and the
 * selected view id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Data;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Models;
using MvcMiniProfiler;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class PlannerManager : BaseManager
    {
        #region Method Fields
        /// <summary>
        /// Picks the filter for the current card: the filter stored in the session wins unless
        /// IsCardFilter is set; otherwise the card's own filter or a project filter is used.
        /// </summary>
        private void SetTransformFilter()
        {
            var filter = _sessionManager.GetFilter(UserContext.Card.Id);

            if (filter != null && !IsCardFilter)
            {
                Filter = filter;
                //This is needed to set the page size to the stored value for sequenced data
                _plannerIsDirty = true;
            }
            else
            {
                // A card that is not stored (a project's own board) has an empty filter, that is every
                // project; it shows its project, as the default view's filter does (GetDefaultConfiguration).
                Filter = UserContext.Card.IsExisting ? UserContext.Card.Filter : IssuesFilter.CreateProjectFilter(UserContext.User.Entity.Id, UserContext.Project.Entity.Id);
            }
            // Runs after Filter is settled in either branch, so TransformedFilter always derives
            // from the filter actually in use.
            TransformedFilter = new ItemFilterManager(this).TransformFilter(Filter);
        }

        /// <summary>
        /// Records the shared view's entity id as a string, inside a profiler step.
        /// </summary>
        private void SetSelectedView()
        {
            using (_profiler.Step("Save Selected Views"))
            {
                SelectedView = _sharedView.Entity.Id.ToString();
            }
        }

        /// <summary>
        /// Rebuilds _contentKeys from scratch on each call, in the order of _filteredIssues; one
        /// issue can contribute several keys.
        /// </summary>
        private void BuildContentsKeys()
        {
            _contentKeys = new List<IssueSortKey>();
            
            List<IssueSortKey> issueKeys;
            foreach (var issue in _filteredIssues)
            {
                issueKeys = GetSortkeys(issue);
                _contentKeys.AddRange(issueKeys);
            }
        }

        /// <summary>
        /// Produces the cross product of an issue's key values across axis 1, axis 2, order-by,
        /// then-by and default order, all carrying the issue id as Index. For example, axis 1 on
        /// Resource with resources 5 and 9 and axis 2 on Status gives two keys, (5, status) and (9,
        /// status), so the card appears in both resource lanes.
        /// </summary>
        private List<IssueSortKey> GetSortkeys(IssueDto issue)
        {
            var issueKeys = new List<IssueSortKey>();

            var axis1 = HasAxis1 ? GetKeyObject(issue, PlannerView.Axis1Property) : null;
            var axis2 = HasAxis2 ? GetKeyObject(issue, PlannerView.Axis2Property, true) : null;
            var orderBy = HasOrderBy ? GetKeyObject(issue, PlannerView.OrderByProperty, false, true) : null;
            var thenBy = HasThenBy ? GetKeyObject(issue, PlannerView.ThenByProperty, false, true) : null;
            // The default-order key is only computed when none of the four settings already uses
            // DefaultOrderValue; otherwise DefaultKey stays null on every key.
            var defaultOrder = !PlannerView.Axis1Property.Equals(DefaultOrderValue) && !PlannerView.Axis2Property.Equals(DefaultOrderValue) && !PlannerView.OrderByProperty.Equals(DefaultOrderValue) && !PlannerView.ThenByProperty.Equals(DefaultOrderValue) ? GetKeyObject(issue, DefaultOrderValue, false, true) : null;

            // A null or empty list still counts as one pass with a null key, so every issue yields
            // at least one key.
            for (int counter = 0; counter < (axis1 != null && axis1.Count > 0 ? axis1.Count : 1); counter++)
            {
                for (int counter1 = 0; counter1 < (axis2 != null && axis2.Count > 0 ? axis2.Count : 1); counter1++)
                {
                    for (int counter2 = 0; counter2 < (orderBy != null && orderBy.Count > 0 ? orderBy.Count : 1); counter2++)
                    {
                        for (int counter3 = 0; counter3 < (thenBy != null && thenBy.Count > 0 ? thenBy.Count : 1); counter3++)
                        {
                            int defaultCounter = 0;
                            // A do-while runs at least once, so even without default-order values
                            // one key is added with DefaultKey null.
                            do
                            {
                                var issueSortKey = new IssueSortKey();
                                issueSortKey.Index = issue.Id;
                                issueSortKey.Axis1Key = axis1 != null && axis1.Count > 0 ? axis1[counter] : null;
                                issueSortKey.Axis2Key = axis2 != null && axis2.Count > 0 ? axis2[counter1] : null;
                                issueSortKey.OrderByKey = orderBy != null && orderBy.Count > 0 ? orderBy[counter2] : null;
                                issueSortKey.ThenByKey = thenBy != null && thenBy.Count > 0 ? thenBy[counter3] : null;
                                issueSortKey.DefaultKey = defaultOrder != null && defaultOrder.Count > 0
                                    ? defaultOrder[defaultCounter]
                                    : null;

                                issueKeys.Add(issueSortKey);

                                defaultCounter++;
                            } while (defaultOrder != null && defaultCounter < defaultOrder.Count);
                        }
                    }
                }
            }

            return issueKeys;
        }

        //Gets an object based on the selected field in planner settings
        private List<object> GetKeyObject(IssueDto issue, string property, bool axis2 = false, bool orderBy = false)
        {
            // Returns the key values for one field of the issue. Single-valued fields give one
            // entry, Resource and Component may give several, and an unrecognised property gives
            // an empty list, which GetSortkeys turns into a null key.
            List<object> objects = new List<object>();

            string valueLabel = string.Empty;
            int valueId = 0;

            // Type, Status, Priority and Severity break out to the shared label matching below;
            // every other case returns its list directly.
            switch (property)
            {
                case "Type":
                    valueLabel = issue.Type;
                    // For ordering, the meta item's Sequence is used instead of its id, so
                    // order-by follows the configured sequence; axis calls pass orderBy false and
                    // key on the id.
                    valueId = orderBy ? _metaManager.TypeGet(issue.Entity.TypeId).Entity.Sequence : issue.Entity.TypeId;
                    break;
                case "Status":
                    valueLabel = issue.Status;
                    valueId = orderBy ? _metaManager.StatusGet(issue.Entity.StatusId).Entity.Sequence : issue.Entity.StatusId;
                    break;
                case "Priority":
                    valueLabel = issue.Priority;
                    valueId = orderBy ? _metaManager.PriorityGet(issue.Entity.PriorityId).Entity.Sequence : issue.Entity.PriorityId;                    
                    break;
                case "Severity":
                    valueLabel = issue.Severity;
                    valueId = orderBy ? _metaManager.SeverityGet(issue.Entity.SeverityId).Entity.Sequence : issue.Entity.SeverityId;
                    break;
                case "Project":
                    // Project keys are the raw ProjectId, with no label matching.
                    objects.Add(issue.Entity.ProjectId);                    
                    return objects;
                case "Resource":

                    // Issues without resources share the BENCH_INT key, and repeated resource ids
                    // are skipped so a card is not keyed twice in one lane.
                    if (issue.Resources.Count == 0)
                    {
                        objects.Add(BENCH_INT);
                    }
                    else
                    {
                        foreach (var resource in issue.Resources)
                        {
                            if (!objects.Contains(resource.Entity.Id))
                                objects.Add(resource.Entity.Id);
                        }                        
                    }
                    return objects;
                case "Component":

                    if (issue.Components.Count == 0)
                    {
                        objects.Add(BENCH_INT);
                    }
                    else
                    {

                        // Order-by and then-by calls pass axis2 false, so their components are
                        // matched against Axis1Labels. A component matches a label by SortKey
                        // equal to its id; failing that, by name ignoring case, taking that
                        // label's SortKey; failing both, by its own id.
                        var labelInfo = axis2 ? Axis2Labels : Axis1Labels;
                        foreach (var component in issue.Components)
                        {
                            if (!objects.Contains(component.Entity.Id))
                            {
                                if (labelInfo.Find(l => (int)l.SortKey == component.Entity.Id) != null)
                                {
                                    objects.Add(component.Entity.Id);
                                }
                                else
                                {
                                    var label = labelInfo.Find(l => string.Compare(l.Label, component.Entity.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
                                    if (label == null)
                                    {
                                        objects.Add(component.Entity.Id);
                                    }
                                    else
                                    {
                                        objects.Add(label.SortKey);
                                    }
                                }
                            }
                        }   
                    }
                    return objects;
                case "FixedInVersion":
                    var info = axis2 ? Axis2Labels : Axis1Labels;
                    var version = info;
                    // A missing version becomes -1 and is keyed without any label lookup.
                    var ver = issue.Entity.FixedInVersionId ?? -1;
                    if (ver == -1)
                    {
                        objects.Add(ver);
                    }
                    else
                    {
                        if (version.Find(l => (int)l.SortKey == ver) != null)
                        {
                            objects.Add(ver);
                        }
                        else
                        {
                            var label = version.Find(l => string.Compare(l.Label, issue.FixedInVersion, StringComparison.InvariantCultureIgnoreCase) == 0);
                            if (label == null)
                            {
                                // An unmatched version keys to its own id.
                                objects.Add(ver);
                            }
                            else
                            {
                                objects.Add(label.SortKey);
                            }
                        }
                    }
                    return objects;
                case "DueDate":
                    // Dates are keyed through FormatDateTicks; a missing date keys as 0.
                    objects.Add(issue.Entity.DueDate.HasValue ? FormatDateTicks(issue.Entity.DueDate.Value): 0);
                    return objects;
                case "StartDate":
                    objects.Add(issue.Entity.StartDate.HasValue ? FormatDateTicks(issue.Entity.StartDate.Value) : 0);
                    return objects;
                case "Revised":
                    // Revised has no null case here, so it is always formatted.
                    objects.Add(FormatDateTicks(issue.Entity.Revised));
                    return objects;
                case "Points":
                    objects.Add(issue.Entity.Points);
                    return objects;
                case "Votes":
                    objects.Add(issue.Entity.Votes);
                    return objects;
                default:
                    return objects;
            }

            // Shared matching for the four meta fields, using the label list of the axis being
            // keyed.
            var list = axis2 ? Axis2Labels : Axis1Labels;

            // SortKey is boxed, so it is unboxed as long or int to match its actual type before
            // comparing. For example, a label with SortKey 3 matches valueId 3 and the key is 3.
            if (list.Find(l => l.SortKey is long ? ((long)l.SortKey == valueId) : ((int)l.SortKey == valueId)) != null)
            {
                objects.Add(valueId);
            }
            else
            {
                // With no id match, a label whose text equals the value ignoring case supplies its
                // SortKey. For example, status "Open" with a label SortKey of 7 keys as 7; with no
                // label at all the key is valueId.
                var label = list.Find(l => string.Compare(l.Label, valueLabel, StringComparison.InvariantCultureIgnoreCase) == 0);
                if (label == null)
                {
                    objects.Add(valueId);
                }
                else
                {
                    objects.Add(label.SortKey);
                }
            }

            return objects;
        }

        //Orders the list of all the issue keys (issue combinations) based on the axis and order settings
        private List<IssueSortKey> OrderContentKeys(List<IssueSortKey> keys)
        {
            // Axis 2 is the primary sort and axis 1 the secondary, the same nesting ApplyGrouping
            // uses (Axis2Key outer, Axis1Key inner). Each sort uses the direction configured for
            // its own setting.
            IOrderedEnumerable<IssueSortKey> orderedKeys = null;
            if (HasAxis1)
            {
                if (HasAxis2)
                {
                    orderedKeys = IsAscending(PlannerView.Axis2SortDirection) ?
                        keys.OrderBy(x => x.Axis2Key) :
                        keys.OrderByDescending(x => x.Axis2Key);

                    orderedKeys = IsAscending(PlannerView.Axis1SortDirection) ?
                        orderedKeys.ThenBy(x => x.Axis1Key) :
                        orderedKeys.ThenByDescending(x => x.Axis1Key);
                }
                else
                {
                    orderedKeys = IsAscending(PlannerView.Axis1SortDirection) ?
                       keys.OrderBy(x => x.Axis1Key) :
                       keys.OrderByDescending(x => x.Axis1Key);
                }
            }
            else
            {
                orderedKeys = keys.OrderBy(x => 0);
            }

            // ThenBy needs orderedKeys to be non-null; with no axis it starts from a neutral,
            // stable order.
            if (HasOrderBy)
            {
                orderedKeys = IsAscending(PlannerView.OrderBySortDirection) ?
                    orderedKeys.ThenBy(x => x.OrderByKey) :
                    orderedKeys.ThenByDescending(x => x.OrderByKey);

                // Then-by is only applied inside the order-by branch, so a then-by setting without
                // an order-by has no effect.
                if (HasThenBy)
                    orderedKeys = IsAscending(PlannerView.ThenBySortDirection) ?
                        orderedKeys.ThenBy(x => x.ThenByKey) :
                        orderedKeys.ThenByDescending(x => x.ThenByKey);
            }

            // DefaultKey is always the last tiebreaker; where it is null for all keys, ties keep
            // their earlier order because LINQ ordering is stable.
            orderedKeys = orderedKeys.ThenBy(x => x.DefaultKey);
            return orderedKeys.ToList();
        }

        //Orders the axis labels
        private void OrderAxisLabels()
        {
            // Axis2Labels is null when there is no second axis; GetKeyObject reads these lists, so
            // this must run before keys are built.
            Axis1Labels = GetSeriesLabels(PlannerView.Axis1Property, IsAscending(PlannerView.Axis1SortDirection));
            Axis2Labels = HasAxis2 ? GetSeriesLabels(PlannerView.Axis2Property, IsAscending(PlannerView.Axis2SortDirection)) : null;
        }

        private void ApplyGrouping()
        {
            // Clears the previous grouping first. Groups are nested Axis2Key then Axis1Key with
            // two axes, Axis1Key with one, and DefaultKey with none.
            _grouped = null;
            if (HasAxis1)
            {
                if (HasAxis2)
                {
                    using (_profiler.Step("Group data on 2-axis"))
                    {
                        _grouped = _contentKeys.GroupByMany(x => x.Axis2Key, x => x.Axis1Key);
                    }
                }
                else
                {
                    using (_profiler.Step("Group data on single axis"))
                    {
                        _grouped = _contentKeys.GroupByMany(x => x.Axis1Key);
                    }
                }
            }
            else
            {
                using (_profiler.Step("Group data on default"))
                {
                    _grouped = _contentKeys.GroupByMany(x => x.DefaultKey);
                }
            }
        }

        /// <summary>
        /// The step order matters: labels before keys, keys before sorting, sorting before
        /// grouping, and grouping before AutoSequence, which reads _grouped.
        /// </summary>
        private void ArrangeCards()
        {
            using (_profiler.Step("Order Axis Labels"))
            {
                OrderAxisLabels();
            }

            using (_profiler.Step("Build Content Keys"))
            {
                BuildContentsKeys();
            }

            using (_profiler.Step("Order Content Keys"))
            {
                _contentKeys = OrderContentKeys(_contentKeys);
            }

            using (_profiler.Step("ApplyGroup to Content Keys"))
            {
                ApplyGrouping();
            }

            //Check paging limit 
            if (PlannerView.AutoLimit > 0)
            {
                using (_profiler.Step("Automatic Limiting of Arrangement"))
                {
                    AutoSequence();
                }
            }

            using (_profiler.Step("Build Sequenced Data from Content Keys"))
            {
                BuildSequencedData();
            }

            // Runs after the sequenced data is built, outside any profiler step.
            UpdateSequenceData();
            CalculateWidth();
        }

        /// <summary>
        /// Looks for a per-cell card cap (swimlanes) that fits the page size, only when there are
        /// more keys than AutoLimit. It starts at pageSize / numL2 and raises the cap until the
        /// capped total reaches pageSize, then steps back by one. Example: pageSize 10, two cells
        /// holding 8 and 3 cards: the cap starts at 5 (total 8), then 6 (total 9), then 7 (total
        /// 10), and ends at 6.
        /// </summary>
        private void AutoSequence()
        {
            var numL2 = 0;
            var pageSize = PlannerView.AutoLimit;

            using (_profiler.Step("Autosequence Data"))
            {
                if (_contentKeys.Count > pageSize)
                {
                    if (HasAxis2)
                    {
                        foreach (var l1 in _grouped)
                        {
                            numL2 += l1.SubGroups.Count();
                        }
                    }
                    else
                    {
                        // Without a second axis the divisor is the number of axis-1 labels rather
                        // than the number of groups.
                        numL2 = Axis1Labels.Count();
                    }

                    var swimlanes = pageSize / numL2;

                    // When there are more cells than the page size, the cap drops to 1 and no
                    // search is done.
                    if (swimlanes == 0)
                    {
                        swimlanes = 1;
                    }
                    else
                    {
                        int dataCount;
                        do
                        {
                            dataCount = 0;

                            foreach (var labelSubGroup in _grouped)
                            {
                                if (HasAxis2)
                                {
                                    foreach (var labelSubGroup1 in labelSubGroup.SubGroups)
                                    {
                                        dataCount += labelSubGroup1.Count > swimlanes ? swimlanes : labelSubGroup1.Count;
                                    }
                                }
                                else
                                {
                                    dataCount += labelSubGroup.Count > swimlanes ? swimlanes : labelSubGroup.Count;
                                }
                            }

                            if (dataCount < pageSize)
                            {
                                swimlanes++;
                            }

                        } while (dataCount < pageSize);

                        swimlanes--;
                    }

                    // The computed cap is only stored when it tightens the current limit or no
                    // limit is set (0), and the planner is then marked dirty.
                    if (swimlanes < PlannerView.SwimLaneLimit || PlannerView.SwimLaneLimit == 0)
                    {
                        PlannerView.SwimLaneLimit = swimlanes;
                        _plannerIsDirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a new SequencedIssues list, resets paging when options change, updates paging
        /// info, and then builds either the dual-axis or the single-axis layout.
        /// </summary>
        private void BuildSequencedData()
        {
            SequencedIssues = new List<PlannerIssueDto>();

            //Resets page no if swimlane / sprints change
            RemoveSequenceWhenOptionsChange();
            UpdatePagingInfo();

            if (HasAxis2)
            {
                BuildDualAxisData();
            }
            else
            {
                BuildSingleAxisData();
            }
        }

        #endregion
    }
}
