/*
 * Builds the axis labels for a planner board and works out its cell sizes. GetSeriesLabels picks a
 * builder by filter field name. Each builder returns LabelIndex entries (display label, sort key
 * and sometimes a sequence), keeps only the ids in TransformedFilter, and sorts with its own
 * comparer. Several builders first add a bench entry for items with no value.
 * CellContainedInSequence maps a cell id back to a label in Axis1Labels or Axis2Labels. The
 * numeric and date builders reload the shared _filteredIssues field, while the text builder reads
 * it as it stands.
 */
using Solvalix.Foundation.Commons;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class PlannerManager : BaseManager
    {
        /// <summary>
        /// Reports whether the issue's resources or components include the id behind the label of
        /// the given cell. Cells are laid out with NumberOfSwimlanes cells per row: axis 1 takes
        /// cellId % NumberOfSwimlanes and axis 2 takes cellId / NumberOfSwimlanes. For example,
        /// with 4 swimlanes, cell 9 maps to axis-1 label 1 and axis-2 label 2. Any property other
        /// than "Resource" or "Component" leaves found false.
        /// </summary>
        private bool CellContainedInSequence(Issue issue, int cellId, string property, bool axis1)
        {
            bool found = false;
            int seriesIndex = axis1 ? cellId % NumberOfSwimlanes : cellId / NumberOfSwimlanes;
            LabelIndex axisOnLabel = axis1 ? Axis1Labels[seriesIndex] : Axis2Labels[seriesIndex];

            switch (property)
            {
                case "Resource":
                    // The label's sort key is read as the resource id; ResourceLabels stores the
                    // entity id there.
                    var id = (int)axisOnLabel.SortKey;
                    foreach (var item in issue.GetResources())
                    {
                        if (item == id) { found = true; break; }
                    }
                    break;
                case "Component":
                    // For component labels the sort key is the component id, as stored by
                    // ComponentLabels.
                    var id2 = (int)axisOnLabel.SortKey;
                    foreach (var item in issue.GetComponents())
                    {
                        if (item == id2) { found = true; break; }
                    }
                    break;
            }
            return found;
        }

        /// <summary>
        /// Only Resource and Component are treated as multi-valued; for any other property the
        /// answer is false, even when a list would hold several values.
        /// </summary>
        private bool AxisHasMultipleValues(IssueDto issue, string property)
        {
            if (property == "Resource") return issue.Resources.Count > 1;
            else if (property == "Component") return issue.Components.Count > 1;
            return false;
        }

        public void IssueMovingProject(Issue issue, string property)
        {
        }

        /// <summary>
        /// Sets _columnWidth from the zoom level, the number of axis-1 labels and _viewPortWidth.
        /// Worked example: zoom 0 with 5 labels gives fixedWidth 5*118+9 = 599. A viewport of 1200
        /// then leaves 1200-599-102 = 499, and with 4 swimlanes extraWidth is 499/4-20 = 124-20 =
        /// 104 using integer division. The column width comes out as 118+104 = 222.
        /// </summary>
        private void CalculateWidth()
        {
            // Starts at 0, so the following check takes Axis1Labels.Count whenever axis 1 exists
            // and has labels; otherwise fixedWidth is just 9.
            int totalSeriesWidth = 0;
            // calculate the min size for a cell as defined by the zoom level
            var cellWidth = 204;
            // Every zoom level other than 0 keeps the 204 base width.
            if (PlannerView.ZoomLevel == 0) cellWidth = 118;

            // calculate the largest number of sequences, that will be used as columns
            if (totalSeriesWidth == 0 && HasAxis1 && Axis1Labels != null) totalSeriesWidth = Axis1Labels.Count;

            // calculate the min width of all the cells in a row
            var fixedWidth = (totalSeriesWidth * cellWidth) + 9;
            // Treats zero or negative swimlane counts as 1 so the division below cannot divide by
            // zero.
            var numberOfSwimlanes = NumberOfSwimlanes > 0 ? NumberOfSwimlanes : 1;
            var extraWidth = 0;

            // if we haven't used up all available space...
            if (fixedWidth < _viewPortWidth)
            {
                // then use the spare for column width
                var remainingWidth = _viewPortWidth - fixedWidth - 102;
                // The spare space is shared per swimlane, not per axis-1 label.
                extraWidth = (remainingWidth / numberOfSwimlanes) - 20;
                // When each swimlane's share is under 20 pixels the result goes negative, so the
                // cell falls back to its base width. A row that already fills the viewport also
                // leaves extraWidth at 0.
                if (extraWidth < 0) extraWidth = 0;
            }

            _columnWidth = cellWidth + extraWidth;
        }

        /// <summary>
        /// Returns the minimum column height in pixels for a number of cards at the current zoom.
        /// </summary>
        private int CalculateHeight(int numberOfCards)
        {
            var columnHeight = 0;
            // One extra card slot is added, so an empty column still gets one card's height. For
            // example, 3 cards at zoom 1 give 4*60 = 240.
            numberOfCards++;

            // calculate the min requied height for this column
            switch (PlannerView.ZoomLevel)
            {
                case 0: columnHeight = 45 * numberOfCards; break;
                case 1: columnHeight = 60 * numberOfCards; break;
                case 2: columnHeight = 129 * numberOfCards; break;
                case 3: columnHeight = 212 * numberOfCards; break;
                // Zoom levels outside 0 to 3 use the largest card height.
                default: columnHeight = 246 * numberOfCards; break;
            }

            return columnHeight;
        }

        /// <summary>
        /// Chooses the label builder for a property. Custom1 to Custom4 fall into the default
        /// branch, so they and any unlisted property are grouped as plain text values from the
        /// loaded issues.
        /// </summary>
        private List<LabelIndex> GetSeriesLabels(string property, bool ascending)
        {
            var labels = new List<LabelIndex>();
            switch (property)
            {
                case IssueFilterFieldName.IssueType:
                    labels = TypeLabels();
                    break;

                case IssueFilterFieldName.Status:
                    labels = StatusLabels();
                    break;

                case IssueFilterFieldName.Priority:
                    labels = PriorityLabels();
                    break;

                case IssueFilterFieldName.Severity:
                    labels = SeverityLabels();
                    break;

                case IssueFilterFieldName.Project:
                    labels = ProjectLabels();
                    break;

                case IssueFilterFieldName.Resource:
                    labels = ResourceLabels();
                    break;

                case IssueFilterFieldName.Component:
                    labels = ComponentLabels();
                    break;

                case IssueFilterFieldName.FixedInVersion:
                    labels = FixedInVersionLabels();
                    break;

                case IssueFilterFieldName.DueDate:
                case IssueFilterFieldName.Revised:
                case IssueFilterFieldName.StartDate:
                    labels = DateValueLabels(property);
                    break;

                case IssueFilterFieldName.Points:
                case IssueFilterFieldName.Votes:
                    labels = NumericValueLabels(property);
                    break;

                case IssueFilterFieldName.Custom1:
                case IssueFilterFieldName.Custom2:
                case IssueFilterFieldName.Custom3:
                case IssueFilterFieldName.Custom4:
                default: labels = TextValueLabels(property); break;
            }

            // Each builder has already sorted ascending, so descending order is the same list
            // reversed in place, bench entry included.
            if (!ascending) labels.Reverse();
            return labels;
        }

        /// <summary>
        /// Builds the entry for items with no value. The label is customLabel, or BENCH_STRING when
        /// none is given; the sort key is the given value, and Sequence is BENCH_INT.
        /// </summary>
        private static void AddLabelForBench<T>(List<LabelIndex> labels, string property, T value, string customLabel = null)
        {
            var item = new LabelIndex { Property = property, Label = customLabel == null ? BENCH_STRING : customLabel, SortKey = value, Sequence = BENCH_INT };
            labels.Add(item);
        }

        /// <summary>
        /// Takes the types the meta manager returns for the transformed filter. When the filter
        /// lists type ids, it keeps only those. A type whose label matches an already kept label,
        /// ignoring case, is skipped, so same-named types share one label keyed by the first one's
        /// id. The result is sorted by Sequence.
        /// </summary>
        private List<LabelIndex> TypeLabels()
        {
            var map = new List<LabelIndex>();
            var types = _metaManager.TypeGetAll(TransformedFilter);
            var ids = TransformedFilter.GetTypes();
            foreach (var meta in types)
            {
                if (ids.Count > 0 && !ids.Contains(meta.Entity.Id)) continue;
                if (map.Find(l => string.Compare(l.Label, meta.Entity.Label, StringComparison.InvariantCultureIgnoreCase) == 0) == null)
                {
                    var item = new LabelIndex { Property = "Type", Label = meta.Entity.Label.Trim(), SortKey = meta.Entity.Id, Sequence = meta.Entity.Sequence };
                    map.Add(item);
                }
            }
            map.Sort(new SequenceComparer());
            return map;
        }

        /// <summary>
        /// Same pattern as TypeLabels for statuses: filter by the status ids when any are given,
        /// merge labels that match ignoring case, sort by Sequence.
        /// </summary>
        private List<LabelIndex> StatusLabels()
        {
            var map = new List<LabelIndex>();
            var statuses = _metaManager.StatusGetAll(TransformedFilter);
            var ids = TransformedFilter.GetStatuses();
            foreach (var meta in statuses)
            {
                if (ids.Count > 0 && !ids.Contains(meta.Entity.Id)) continue;
                if (map.Find(l => string.Compare(l.Label, meta.Entity.Label, StringComparison.InvariantCultureIgnoreCase) == 0) == null)
                {
                    var item = new LabelIndex { Property = "Status", Label = meta.Entity.Label.Trim(), SortKey = meta.Entity.Id, Sequence = meta.Entity.Sequence };
                    map.Add(item);
                }
            }
            map.Sort(new SequenceComparer());
            return map;
        }

        /// <summary>
        /// Same pattern for priorities, keyed by the first priority id seen for each label.
        /// </summary>
        private List<LabelIndex> PriorityLabels()
        {
            var map = new List<LabelIndex>();
            var priorities = _metaManager.PriorityGetAll(TransformedFilter);
            var ids = TransformedFilter.GetPriorities();
            foreach (var meta in priorities)
            {
                if (ids.Count > 0 && !ids.Contains(meta.Entity.Id)) continue;
                if (map.Find(l => string.Compare(l.Label, meta.Entity.Label, StringComparison.InvariantCultureIgnoreCase) == 0) == null)
                {
                    var item = new LabelIndex { Property = "Priority", Label = meta.Entity.Label.Trim(), SortKey = meta.Entity.Id, Sequence = meta.Entity.Sequence };
                    map.Add(item);
                }
            }
            map.Sort(new SequenceComparer());
            return map;
        }

        /// <summary>
        /// Same pattern for severities, filtered by the filter's severity ids.
        /// </summary>
        private List<LabelIndex> SeverityLabels()
        {
            var map = new List<LabelIndex>();
            var severities = _metaManager.SeverityGetAll(TransformedFilter);
            var ids = TransformedFilter.GetSeverities();
            foreach (var meta in severities)
            {
                if (ids.Count > 0 && !ids.Contains(meta.Entity.Id)) continue;
                if (map.Find(l => string.Compare(l.Label, meta.Entity.Label, StringComparison.InvariantCultureIgnoreCase) == 0) == null)
                {
                    var item = new LabelIndex { Property = "Severity", Label = meta.Entity.Label.Trim(), SortKey = meta.Entity.Id, Sequence = meta.Entity.Sequence };
                    map.Add(item);
                }
            }
            map.Sort(new SequenceComparer());
            return map;
        }

        /// <summary>
        /// Uses every cached project, or only those in ProjectsIn when that list is non-empty.
        /// There is no name check and no Sequence, so the list is sorted by label through
        /// LabelComparer.
        /// </summary>
        private List<LabelIndex> ProjectLabels()
        {
            var map = new List<LabelIndex>();
            var projects = Cache.Projects.GetAll();
            var ids = TransformedFilter.ProjectsIn;
            foreach (var project in projects)
            {
                if (ids.Count > 0 && !ids.Contains(project.Id)) continue;
                var item = new LabelIndex { Property = "Project", Label = project.Name.Trim(), SortKey = project.Id };
                map.Add(item);
            }
            var comparer = new LabelComparer();
            map.Sort(comparer);
            return map;
        }

        /// <summary>
        /// Adds a bench entry when the filter names no resources or includes id 0, so unassigned
        /// items have a column. It then adds resources of the filtered projects.
        /// </summary>
        private List<LabelIndex> ResourceLabels()
        {
            var map = new List<LabelIndex>();
            var ids = TransformedFilter.GetResources();
            if (ids.Count == 0 || ids.Contains(0))
                AddLabelForBench(map, "Resource", BENCH_INT, UserContext.GetResource(ResourceKeys.ResourceUnassigned));

            var resources = new UserManager(this).GetProjectResources(TransformedFilter.ProjectsIn, false);
            foreach (var resource in resources)
            {
                if (ids.Count > 0 && !ids.Contains(resource.Entity.Id)) continue;
                // Duplicates are found by id rather than by label, so two people with the same
                // name still get separate labels. Only the first entry per id is kept.
                var doesExist = map.Any(x => IsEqual(x.SortKey, resource.Entity.Id));
                if (!doesExist)
                {
                    // With NameFormat "Informal" the label is the user's full name; any other
                    // value gives "Surname, Firstname".
                    var item = new LabelIndex { Property = "Resource", Label = NameFormat == "Informal" ? resource.User.Fullname.Trim() : string.Format("{0}, {1}", resource.Entity.Surname.Trim(), resource.Entity.Firstname.Trim()), SortKey = resource.Entity.Id };
                    map.Add(item);
                }
            }
            var comparer = new LabelComparer();
            map.Sort(comparer);
            return map;
        }

        /// <summary>
        /// Adds the unassigned bench entry when the filter lists no components or includes 0. It
        /// then adds project components, merging names that match ignoring case, and sorts by
        /// Sequence.
        /// </summary>
        private List<LabelIndex> ComponentLabels()
        {
            var map = new List<LabelIndex>();
            var ids = TransformedFilter.GetComponents();
            if (ids.Count == 0 || ids.Contains(0))
                AddLabelForBench(map, "Component", BENCH_INT, UserContext.GetResource(ResourceKeys.Unassigned));

            var components = new ComponentManager(this).GetProjectsComponents(TransformedFilter.ProjectsIn, false);
            foreach (var component in components)
            {
                if (ids.Count > 0 && !ids.Contains(component.Entity.Id)) continue;
                if (map.Find(l => string.Compare(l.Label, component.Entity.Name, StringComparison.InvariantCultureIgnoreCase) == 0) == null)
                {
                    var item = new LabelIndex { Property = "Component", Label = component.Entity.Name, SortKey = component.Entity.Id, Sequence = component.Entity.Sequence };
                    map.Add(item);
                }
            }
            map.Sort(new SequenceComparer());
            return map;
        }

        private List<LabelIndex> FixedInVersionLabels()
        {
            var map = new List<LabelIndex>();
            var projects = TransformedFilter.ProjectsIn;
            // Archived versions are dropped before any id filtering, so an archived version never
            // gets a label even if the filter names it.
            var versions = new VersionManager(this).GetProjectsVersions(projects, false).FindAll(v => !v.Entity.Archived);
            var ids = TransformedFilter.GetVersions();
            // The bench entry here is keyed -1 rather than BENCH_INT and uses the unscheduled
            // text.
            if (ids.Count == 0 || ids.Contains(0))
                AddLabelForBench(map, "FixedInVersion", -1, UserContext.GetResource(ResourceKeys.VersionUnscheduled));

            foreach (var version in versions)
            {
                if (ids.Count > 0 && !ids.Contains(version.Entity.Id)) continue;
                if (map.Find(l => string.Compare(l.Label, version.Entity.Name, StringComparison.InvariantCultureIgnoreCase) == 0) == null)
                {
                    var item = new LabelIndex { Property = "FixedInVersion", Label = version.Entity.Name.Trim(), SortKey = version.Entity.Id, Sequence = version.Entity.Sequence };
                    map.Add(item);
                }
            }
            map.Sort(new SequenceComparer());
            return map;
        }

        /// <summary>
        /// Groups the issues already held in _filteredIssues by the property's value. This method
        /// does not reload that field, so the labels reflect whatever list was loaded last.
        /// </summary>
        private List<LabelIndex> TextValueLabels(string property)
        {
            var map = new List<LabelIndex>();
            var issues = _filteredIssues.OrderBy(property);
            var groupByIssues = issues.GroupByMany(property);
            foreach (var group in groupByIssues)
            {
                // A null group key becomes BENCH_STRING, which then serves as both label and sort
                // key.
                string text = group.Key != null ? group.Key.ToString().Trim() : BENCH_STRING;
                var item = new LabelIndex { Property = property, Label = text, SortKey = text };
                map.Add(item);
            }
            var comparer = new AlphaComparer();
            map.Sort(comparer);
            return map;
        }

        /// <summary>
        /// Reloads _filteredIssues from the issue manager, replacing the shared list, then makes
        /// one label per distinct value. Sort keys are the text converted with ToInt, and the list
        /// is sorted numerically.
        /// </summary>
        private List<LabelIndex> NumericValueLabels(string property)
        {
            var map = new List<LabelIndex>();
            _filteredIssues = _issueManager.GetFiltered(TransformedFilter, false);
            var issues = _filteredIssues.OrderBy(property);
            var groupByIssues = issues.GroupByMany(property);
            foreach (var group in groupByIssues)
            {
                string text = group.Key != null ? group.Key.ToString().Trim() : BENCH_STRING;
                var item = new LabelIndex { Property = property, Label = text, SortKey = text.ToInt() };
                map.Add(item);
            }
            var comparer = new NumericComparer();
            map.Sort(comparer);
            return map;
        }

        /// <summary>
        /// Reloads _filteredIssues, then builds date labels keyed by ticks and sorts them with
        /// DateComparer.
        /// </summary>
        private List<LabelIndex> DateValueLabels(string property)
        {
            var map = new List<LabelIndex>();
            _filteredIssues = _issueManager.GetFiltered(TransformedFilter, false);
            var issues = _filteredIssues.OrderBy(property);
            var groupByIssues = issues.GroupByMany(property);
            // When no range mode is set, or it is "AsIs", only dates that occur get a label. Any
            // other mode fills the labels from the span the grouped dates cover, via
            // GetAllTicksInRange.
            if (PlannerView.DateRangeProperty == null || PlannerView.DateRangeProperty == "AsIs")
            {
                foreach (var group in groupByIssues)
                {
                    // A null date is keyed 0L, so all issues without that date share one label.
                    var ticks = group.Key != null ? FormatDateTicks((DateTime)group.Key) : 0L;
                    // Several group keys may yield the same ticks value after FormatDateTicks;
                    // only the first one creates a label.
                    if (!map.Any(ls => IsEqual(ls.SortKey, ticks)))
                    {
                        var text = FormatDateLabel(ticks);
                        var item = new LabelIndex { Property = property, Label = text, SortKey = ticks };
                        map.Add(item);
                    }
                }
            }
            else
            {
                var results = GetAllTicksInRange(groupByIssues);
                foreach (var tick in results)
                {
                    var text = FormatDateLabel(tick);
                    var item = new LabelIndex { Property = property, Label = text, SortKey = tick };
                    map.Add(item);
                }
            }
            var comparer = new DateComparer();
            map.Sort(comparer);
            return map;
        }
    }
}
