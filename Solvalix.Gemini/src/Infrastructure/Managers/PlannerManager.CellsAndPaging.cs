/*
 * Maps planner grid cells to axis values, projects and filtered issues, and keeps per-cell paging,
 * sequence data and swimlane totals in step with the stored PlannerView. A cell number packs two
 * indexes: the quotient by NumberOfSwimlanes picks an Axis2 label and the remainder picks an Axis1
 * label. Those labels' sort keys are handed to ItemFilterManager to build a filter or resolve a
 * project. Paging offsets live in PlannerView.PagingInfo.Cells, one entry per cell number. Most
 * mutating methods set _plannerIsDirty, and SavePlannerView writes PlannerView only while that
 * flag is set.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Models;
using MvcMiniProfiler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class PlannerManager : BaseManager
    {
        /// <summary>
        /// Returns the issues shown in one cell: it decodes the cell into axis sort keys, has
        /// ItemFilterManager narrow TransformedFilter to those keys, then fetches and sanitizes the
        /// matching issues.
        /// </summary>
        List<IssueDto> GetFilteredCellIssues(int cell)
        {
            using (MiniProfilerExtensions.Step(_profiler, "Get Filtered Cell Items", ProfileLevel.Verbose))
            {
                // Labels are ordered before they are indexed. GetCellProject skips this step and
                // indexes the lists as they stand.
                OrderAxisLabels();

                // With NumberOfSwimlanes = 4, cell 9 gives swimlaneId 9 / 4 = 2 and axis1Id 9 % 4
                // = 1, so Axis2Labels[2] and Axis1Labels[1] are used.
                int swimlaneId = cell / NumberOfSwimlanes;
                int axis1Id = cell % NumberOfSwimlanes;
                // When an axis is absent its value stays null and is passed to the filter as null.
                object axis1Value = HasAxis1 ? Axis1Labels[axis1Id].SortKey : null;
                object axis2Value = HasAxis2 ? Axis2Labels[swimlaneId].SortKey : null;

                ItemFilterManager ifm = new ItemFilterManager(this);

                var filter = ifm.GetFilter(TransformedFilter, PlannerView.Axis1Property, axis1Value, PlannerView.Axis2Property, axis2Value);

                return _issueManager.Santize(_issueManager.GetFiltered(filter, false));
            }
        }

        /// <summary>
        /// Translates an axis item id into the equivalent item of the given project. Type, status,
        /// priority and severity are matched within the project's template, while component and
        /// version are matched within the project itself. A match is found by comparing label or
        /// name case-insensitively, so "Open" in one template maps to the id of "open" in another.
        /// The input value is returned unchanged when there is no usable project, the axis name is
        /// not handled, or no match exists.
        /// </summary>
        object GetAxisValue(string axisLabel, ProjectDto project, object value)
        {
            // A null project or one with id 0 means there is nothing to translate against.
            if (project == null || project.Entity.Id == 0)
                return value;

            switch (axisLabel)
            {
                case "Type":
                    {
                        // The value is unboxed as int, so a non-int boxed value throws
                        // InvalidCastException here.
                        IssueTypeDto type = _metaManager.TypeGet((int)value);
                        // An item already belonging to the target template needs no lookup.
                        if (type.Entity.TemplateId == project.Entity.TemplateId)
                            return type.Entity.Id;

                        var types = _metaManager.TypeGetAll(project.Entity.TemplateId);
                        type = types.Find(t => t.Entity.Label.Equals(type.Entity.Label, StringComparison.InvariantCultureIgnoreCase));
                        return type == null ? value : type.Entity.Id;
                    }
                case "Status":
                    {
                        IssueStatusDto status = _metaManager.StatusGet((int)value);
                        if (status.Entity.TemplateId == project.Entity.TemplateId)
                            return status.Entity.Id;
                        var statuses = _metaManager.StatusGetAll(project.Entity.TemplateId);
                        status = statuses.Find(t => t.Entity.Label.Equals(status.Entity.Label, StringComparison.InvariantCultureIgnoreCase));
                        return status == null ? value : status.Entity.Id;
                    }
                case "Priority":
                    {
                        IssuePriorityDto priority = _metaManager.PriorityGet((int)value);
                        if (priority.Entity.TemplateId == project.Entity.TemplateId)
                            return priority.Entity.Id;
                        var priorities = _metaManager.PriorityGetAll(project.Entity.TemplateId);
                        priority = priorities.Find(t => t.Entity.Label.Equals(priority.Entity.Label, StringComparison.InvariantCultureIgnoreCase));
                        return priority == null ? value : priority.Entity.Id;
                    }
                case "Severity":
                    {
                        IssueSeverityDto severity = _metaManager.SeverityGet((int)value);
                        if (severity.Entity.TemplateId == project.Entity.TemplateId)
                            return severity.Entity.Id;
                        var severities = _metaManager.SeverityGetAll(project.Entity.TemplateId);
                        severity = severities.Find(t => t.Entity.Label.Equals(severity.Entity.Label, StringComparison.InvariantCultureIgnoreCase));
                        return severity == null ? value : severity.Entity.Id;
                    }
                case "Component":
                    {
                        ComponentDto component = _componentManager.Get((int)value);
                        // Components belong to a project rather than a template, so ownership is
                        // checked against the project id.
                        if (component.Entity.ProjectId == project.Entity.Id)
                            return component.Entity.Id;

                        var components = _componentManager.GetProjectsComponents(project.Entity.Id, false);
                        component = components.Find(t => t.Entity.Name.Equals(component.Entity.Name, StringComparison.InvariantCultureIgnoreCase));
                        return component == null ? value : component.Entity.Id;
                    }
                case "FixedInVersion":
                    {
                        // do not translate this case
                        if ((int)value == -1)
                            return value;

                        // Any version id other than -1 is translated like a component, matching by
                        // name within the project's versions.
                        VersionDto version = _versionManager.Get((int)value);
                        if (version.Entity.ProjectId == project.Entity.Id)
                            return version.Entity.Id;

                        var versions = _versionManager.GetProjectsVersions(project.Entity.Id, false);
                        version = versions.Find(t => t.Entity.Name.Equals(version.Entity.Name, StringComparison.InvariantCultureIgnoreCase));
                        return version == null ? value : version.Entity.Id;
                    }
            }

            // Axis names not listed above, such as custom fields, pass through untranslated.
            return value;     
        }

        /// <summary>
        /// Returns a pair of key/value strings that contain the current sequence, to be rendered in a form. Firstly the project id.
        /// </summary>
        public List<Pair<string, string>> GetCellDetails(IssuesFilter filter, int cell)
        {
            // Orders the labels before the cell is decoded, as GetFilteredCellIssues does.
            OrderAxisLabels();

            int swimlaneId = cell / NumberOfSwimlanes;
            int axis1Id = cell % NumberOfSwimlanes;
            object axis1Value = HasAxis1 ? Axis1Labels[axis1Id].SortKey : null;
            object axis2Value = HasAxis2 ? Axis2Labels[swimlaneId].SortKey : null;

            // The first pair is always the project: its name and id, or an empty name with "0"
            // when none resolves.
            var values = new List<Pair<string, string>>();

            ItemFilterManager ifm = new ItemFilterManager(this);
            IssueTypeDto t;
            // The supplied filter is transformed here, rather than using the stored
            // TransformedFilter as GetCellProject does.
            var project = ifm.GetFilterProject(ifm.TransformFilter(filter), PlannerView.Axis1Property, axis1Value, PlannerView.Axis2Property, axis2Value, out t);

            if (project != null)
                values.Add(new Pair<string, string>(project.Entity.Name, project.Entity.Id.ToString()));
            else
                values.Add(new Pair<string, string>(string.Empty, "0"));

            // GetAxisValue returns its input when there is no project, so a null axis1Value is
            // passed on as an empty string rather than mapped.
            values.Add(new Pair<string, string>(PlannerView.Axis1Property, axis1Value == null ? string.Empty : GetAxisValue(PlannerView.Axis1Property,project,axis1Value).ToString()));

            // The Axis2 pair is added only when a second axis exists. The Axis1 pair is always
            // added, even if its value is empty.
            if (HasAxis2)
                values.Add(new Pair<string, string>(PlannerView.Axis2Property, GetAxisValue(PlannerView.Axis2Property, project, axis2Value).ToString()));

            return values;
        }

        /// <summary>
        /// Decodes the cell the same way as GetCellDetails and resolves its project from
        /// TransformedFilter. The matching issue type comes back through the out parameter.
        /// </summary>
        public ProjectDto GetCellProject(int cell, out IssueTypeDto type)
        {
            int swimlaneId = cell / NumberOfSwimlanes;
            int axis1Id = cell % NumberOfSwimlanes;
            object axis1Value = HasAxis1 ? Axis1Labels[axis1Id].SortKey : null;
            object axis2Value = HasAxis2 ? Axis2Labels[swimlaneId].SortKey : null;

            ItemFilterManager ifm = new ItemFilterManager(this);
            return ifm.GetFilterProject(TransformedFilter, PlannerView.Axis1Property, axis1Value, PlannerView.Axis2Property, axis2Value, out type);
        }


        /// <summary>
        /// Returns the stored page offset for a cell. It returns 0 when there is no paging info, no
        /// entry for the cell, or the offset has run past the cell's items; for example, offset 20
        /// with 15 items yields 0.
        /// </summary>
        int GetCellPageOffset(int cellNumber, int itemCount)
        {
            int offset = 0;

            // SingleOrDefault throws if two entries share the same cell number, so Cells must hold
            // at most one entry per cell.
            var cell = PlannerView.PagingInfo != null ? PlannerView.PagingInfo.Cells.SingleOrDefault(x => x.Cell.Equals(cellNumber)) : null;

            if (cell != null)
            {
                if (cell.PageOffset >= itemCount)
                    return 0;

                offset = cell.PageOffset;
            }

            return offset;
        }

        /// <summary>
        /// Runs only while limits are being adjusted. It keeps just the entries whose offset is at
        /// least the new SwimLaneLimit. With limit 10 and offsets 5, 10 and 20, only 10 and 20
        /// survive. A limit of 0 or less clears every entry.
        /// </summary>
        void UpdatePagingInfo()
        {
            if (_adjustingLimits && (PlannerView.PagingInfo != null))
            {
                int limit = PlannerView.SwimLaneLimit;
                var pagingInfo = new List<CellPageOffset>();

                if (limit > 0)
                {
                    foreach (var cell in PlannerView.PagingInfo.Cells)
                    {
                        if (limit <= cell.PageOffset)
                            pagingInfo.Add(cell);
                    }
                }

                PlannerView.PagingInfo.Cells = pagingInfo;
                _plannerIsDirty = true;
            }
        }

        /// <summary>
        /// Moves one cell's page offset up or down by SwimLaneLimit. An existing entry is bounded
        /// by the total of _filteredIssues in the current totting mode. A missing entry is created
        /// at SwimLaneLimit when paging up, or at 0 otherwise. An entry paged back to the start is
        /// removed rather than kept at 0.
        /// </summary>
        void UpdateCellPageInfo(int cell, bool pageUp)
        {
            int offset = 0;

            bool newCell = true;
            bool reset = false;

            // take paging values from cell if exists
            if (PlannerView.PagingInfo.Cells.Count > 0)
            {
                // SingleOrDefault throws if two entries share the same cell number.
                var cellInfo = PlannerView.PagingInfo.Cells.SingleOrDefault(x => x.Cell == cell);

                if (cellInfo != null)
                {
                    offset = cellInfo.PageOffset;
                    int lowerbound = 0;
                    int upperbound;

                    switch (PlannerView.TottingModeProperty)
                    {
                        // In Points mode the upper bound is the sum of points rather than an item
                        // count.
                        case "Points":
                            upperbound = _filteredIssues.Sum(i => i.Entity.Points);
                            break;
                        case "EstimatedEffort":
                            // Effort is in minutes: an issue estimated at 2 hours 30 minutes
                            // counts 150.
                            upperbound = _filteredIssues.Sum(i => i.Entity.EstimatedMinutes) + _filteredIssues.Sum(i => i.Entity.EstimatedHours) * 60;
                            break;
                        default:
                            // In count mode with 25 issues the bound is 24.
                            upperbound = Math.Max(0, _filteredIssues.Count() - 1);
                            break;
                    }

                    if (pageUp)
                    {
                        // Paging up with limit 10 and bound 24 goes from 10 to 20. It stays at 20
                        // next time because 20 + 10 exceeds 24.
                        if (cellInfo.PageOffset + PlannerView.SwimLaneLimit <= upperbound)
                            offset += PlannerView.SwimLaneLimit;
                    }
                    else
                    {
                        // Paging down from 10 gives 0, which meets the lower bound and marks the
                        // entry for removal.
                        if (offset > 0)
                            offset -= PlannerView.SwimLaneLimit;

                        if (offset <= lowerbound)
                        {
                            offset = lowerbound;
                            reset = true;
                        }
                    }

                    cellInfo.PageOffset = offset;
                    newCell = false;
                }
            }

            // if cell does not exist add one
            if (newCell)
            {
                // The first page-up on a cell lands on the second page. A first page-down stays at
                // offset 0.
                if (pageUp)
                    offset = PlannerView.SwimLaneLimit;

                PlannerView.PagingInfo.Cells.Add(new CellPageOffset { Cell = cell, PageOffset = offset });
                _plannerIsDirty = true;
            }

            if (reset)
            {
                // Removing the entry makes GetCellPageOffset fall back to 0 for this cell.
                PlannerView.PagingInfo.Cells.RemoveAll(x => x.Cell == cell);
                _plannerIsDirty = true;
            }
        }

        /// <summary>
        /// Compares the axis choices recorded in ItemSequence with the incoming model. Any
        /// difference in selected axis or sort direction discards all sequence cells and all paging
        /// offsets. Those were laid out for the old grid and no longer line up with the new one.
        /// </summary>
        void RemoveSequenceWhenOptionsChange()
        {
            if (_model == null)
                return;

            if (PlannerView.ItemSequence.Axis1Selected != _model.Axis1Selected ||
                PlannerView.ItemSequence.Axis1Sort != _model.Axis1Sort ||
                PlannerView.ItemSequence.Axis2Selected != _model.Axis2Selected ||
                PlannerView.ItemSequence.Axis2Sort != _model.Axis2Sort)
            {
                using (MiniProfilerExtensions.Step(_profiler, "Resetting all collected sequence data", ProfileLevel.Verbose))
                {
                    PlannerView.ItemSequence.Cells = new List<PlannerCellInfo>();
                    PlannerView.PagingInfo.Cells = new List<CellPageOffset>();
                    _plannerIsDirty = true;
                }
            }
        }

        /// <summary>
        /// Records the current axis properties and sort directions in ItemSequence.
        /// RemoveSequenceWhenOptionsChange compares against these recorded values.
        /// </summary>
        void UpdateSequenceData()
        {
            PlannerView.ItemSequence.Axis1Selected = PlannerView.Axis1Property;
            PlannerView.ItemSequence.Axis1Sort = PlannerView.Axis1SortDirection;
            PlannerView.ItemSequence.Axis2Selected = PlannerView.Axis2Property;
            PlannerView.ItemSequence.Axis2Sort = PlannerView.Axis2SortDirection;
            _plannerIsDirty = true;
        }


        /// <summary>
        /// Adds the given issue's share to the running _tottedUpLimit and reports whether
        /// SwimLaneLimit is now exceeded. The total is not reset here, so it grows across calls. In
        /// Points mode with limit 10 and issues worth 4, 5 and 3, the totals are 4, 9 and 12, and
        /// only the third call returns true.
        /// </summary>
        bool HasReachedLimit(int id)
        {
            // A limit of 0 means no limit, and the running total is left untouched.
            if (PlannerView.SwimLaneLimit == 0)
                return false;

            var issue = _filteredIssues.SingleOrDefault(x => x.Id == id);

            // An id not found in _filteredIssues adds nothing but is still compared against the
            // limit.
            if (issue != null)
            {
                switch (PlannerView.TottingModeProperty)
                {
                    case "Count":
                        _tottedUpLimit++;
                        break;
                    case "Points":
                        _tottedUpLimit += issue.Points;
                        break;
                    case "EstimatedEffort":
                        _tottedUpLimit += issue.EstimatedMinutes + issue.EstimatedHours * 60;
                        break;
                    default:
                        _tottedUpLimit++;
                        break;
                }
            }

            return _tottedUpLimit > PlannerView.SwimLaneLimit;
        }

        /// <summary>
        /// Writes PlannerView only when something marked it dirty, then clears the flag so repeated
        /// saves do nothing.
        /// </summary>
        void SavePlannerView()
        {
            using (MiniProfilerExtensions.Step(_profiler, "Save -> PlannerViews.Update", ProfileLevel.Verbose))
            {
                if (_plannerIsDirty)
                {
                    GeminiContext.PlannerViews.Update(PlannerView);
                    _plannerIsDirty = false;
                }
            }
        }

        /// <summary>
        /// Copies the controller model's settings onto PlannerView and marks it for saving.
        /// </summary>
        void UpdatePlannerView(PlannerModel model)
        {
            using (MiniProfilerExtensions.Step(_profiler, "Merge Model data from Controller in PlannerView", ProfileLevel.Verbose))
            {
                PlannerView.Axis1Property = model.Axis1Selected;
                PlannerView.Axis1SortDirection = model.Axis1Sort;

                PlannerView.Axis2Property = model.Axis2Selected;
                PlannerView.Axis2SortDirection = model.Axis2Sort;

                // The same property cannot serve as both axes, so a duplicate Axis2 is cleared.
                if (PlannerView.Axis1Property == PlannerView.Axis2Property)
                    PlannerView.Axis2Property = string.Empty;

                PlannerView.OrderByProperty = model.OrderBySelected;
                PlannerView.OrderBySortDirection = model.OrderBySort;

                PlannerView.ThenByProperty = model.ThenBySelected;
                PlannerView.ThenBySortDirection = model.ThenBySort;

                // A ThenBy equal to OrderBy is cleared in the same way.
                if (PlannerView.OrderByProperty == PlannerView.ThenByProperty)
                    PlannerView.ThenByProperty = string.Empty;

                PlannerView.ZoomLevel = model.PlannerLevel;
                PlannerView.SwimLaneLimit = model.SwimLaneLimits;
                PlannerView.LanesLimit = model.LaneLimits;
                PlannerView.ColorByProperty = model.ColorBySelected;
                PlannerView.AutoLimit = model.AutoLimit;
                PlannerView.DateRangeProperty = model.DateRangeSelected;
                PlannerView.TottingModeProperty = model.TottingModeSelected;

                // Called after every property is copied, so the transformed filter is built from
                // the new settings.
                SetTransformFilter();

                _plannerIsDirty = true;
            }
        }

        /// <summary>
        /// Applies a card drop. The card is looked up in _filteredIssues first, then loaded through
        /// IssueManager. A drop into a different cell changes axis properties, with both the old
        /// and the new cell queued for update. A drop inside the same cell only resequences that
        /// cell. An id that resolves to no issue changes nothing.
        /// </summary>
        void MakeTheChanges(int cardId, int oldCellId, int newCellId, int dropIndex)
        {
            var issue = _filteredIssues.SingleOrDefault(x => x.Id == cardId);

            if (issue == null)
                issue = new IssueManager(this).Get(cardId, false);

            if (issue != null)
            {
                // The cells to refresh are collected afresh for each drop.
                _cellsToUpdate = new List<int>();

                var originalProperties = issue.Entity; // cache state of card before any changes are made, we need this for axis changes

                // Update of Axis properties
                if (oldCellId != newCellId)
                {
                    _createCard = false;

                    // set flags to indicate whether axis props need updating
                    SetAxisUpdateFlags(originalProperties, oldCellId, newCellId);

                    // force a cell update in old cell, if an axis property changed
                    AddCellUpdateForPropertyValues(issue, oldCellId);

                    // clear card from old sequence
                    issue = RemoveIssueProperty(issue, oldCellId);

                    // add the new properties to card, and persist
                    issue = SetIssueProperty(originalProperties, newCellId, dropIndex);
                    
                    // force a cell update in new cell, if an axis property changed
                    AddCellUpdateForPropertyValues(issue, newCellId);

                    /****************************************************
                     * Purely sequencing where no axis values change
                     ****************************************************/
                }
                else
                {
                    // handle the sequencing for issue within a cell
                    UpdateSequencingForCell(issue, oldCellId, dropIndex);

                    // add to update collection
                    AddCellUpdate(oldCellId);
                }

                _plannerIsDirty = true;
            }
        }
    }
}
