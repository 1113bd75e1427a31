/*
 * Lays out filtered issues into planner swimlanes and appends a PlannerIssueDto for each placed
 * issue to SequencedIssues. Single-axis mode makes one lane per column label, and dual-axis mode
 * makes one lane per row-and-column pair. For each lane, the matching group's issues from _grouped
 * are taken first in any saved cell order from PlannerView.ItemSequence, then in group order for
 * the rest. An offset from GetCellPageOffset decides how many leading issues are skipped;
 * single-axis mode measures it in points, estimated minutes or issue count by
 * PlannerView.TottingModeProperty, while dual-axis mode counts issues only. HasReachedLimit can
 * end a lane early, and every issue lookup goes to _filteredIssues, which GetFilteredIssues fills.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Models;
using MvcMiniProfiler;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class PlannerManager : BaseManager
    {
        /// <summary>
        /// Walks the column labels in order, giving each the swimlane position equal to its index.
        /// In each lane it places the issues that fall at or past cellPageOffset. Saved cell
        /// entries are handled first, then group items the cell does not list; both passes share
        /// runningTotal, so the offset spans them together.
        /// </summary>
        private void BuildSingleAxisData()
        {
            int swimlanePosition = 0;
            foreach (LabelIndex columnLabel in Axis1Labels)
            {
                // SingleOrDefault throws if two groups match the same sort key. A column with no
                // group places nothing but still advances swimlanePosition.
                var group = _grouped.SingleOrDefault(x => IsEqual(x.Key, columnLabel.SortKey));
                if (group != null)
                {
                    var itemSequence = group.Items.Cast<IssueSortKey>();
                    var cell = PlannerView.ItemSequence.Cells.SingleOrDefault(x => FindCells(x, columnLabel.SortKey));
                    // The offset is in the unit of the totting mode: points, minutes, or one per
                    // issue otherwise.
                    var cellPageOffset = GetCellPageOffset(swimlanePosition, itemSequence.Count());
                    // Keeps the same issue from being placed twice in this lane, for example when
                    // a cell lists an id more than once.
                    var placedIssues = new List<Int32>();
                    if (cell != null)
                    {
                        int issueNumber = 0;
                        // Zeroes the shared _tottedUpLimit field together with the local total at
                        // the start of each cell.
                        int runningTotal = _tottedUpLimit = 0;

                        foreach (var cellSeq in cell.Sequence)
                        {
                            // While runningTotal is below cellPageOffset, entries are being
                            // counted toward the page start. In this phase a cell entry counts if
                            // it is found in _filteredIssues, without checking that it belongs to
                            // this column's group.
                            int itemId = cellSeq.IssueId;

                            //Append from this cell to cache
                            if (runningTotal < cellPageOffset)
                            {
                                var item = new IssueDto();

                                switch (PlannerView.TottingModeProperty)
                                {
                                    case "Points":
                                        item = _filteredIssues.SingleOrDefault(x => x.Id == itemId);
                                        if (item != null)
                                        {
                                            // Example: offset 10 with points 4, 4, 3 gives totals
                                            // 4, 8, 11, so the third issue crosses the offset and
                                            // is placed as issue 0. A total landing exactly on 10
                                            // places nothing here, and the next entry goes to the
                                            // else branch.
                                            runningTotal += item.Entity.Points;

                                            if (runningTotal > cellPageOffset && !placedIssues.Contains(itemId))
                                            {
                                                // The return value is ignored here, and the issue
                                                // that crosses the offset is placed regardless.
                                                HasReachedLimit(itemId);
                                                SequencedIssues.Add(new PlannerIssueDto(item, swimlanePosition, issueNumber));
                                                placedIssues.Add(itemId);
                                                issueNumber++;
                                            }
                                        }
                                        break;
                                    case "EstimatedEffort":
                                        item = _filteredIssues.SingleOrDefault(x => x.Id == itemId);
                                        if (item != null)
                                        {
                                            // Effort is measured in minutes, so 1 hour 30 minutes
                                            // adds 90.
                                            runningTotal += item.Entity.EstimatedHours * 60 + item.Entity.EstimatedMinutes;
                                            // Unlike points, >= also places an issue whose minutes
                                            // end exactly on the offset.
                                            if (runningTotal >= cellPageOffset && !placedIssues.Contains(itemId))
                                            {
                                                HasReachedLimit(itemId);
                                                SequencedIssues.Add(new PlannerIssueDto(item, swimlanePosition, issueNumber));
                                                placedIssues.Add(itemId);
                                                issueNumber++;
                                            }
                                        }
                                        break;
                                    default:
                                        // In count mode each entry adds one, and nothing is placed
                                        // until offset-many entries have been passed.
                                        runningTotal++;
                                        break;
                                }
                            }
                            else
                            {
                                // Past the offset, only cell entries still present in this
                                // column's group are placed. runningTotal no longer changes in
                                // this phase.
                                if (itemSequence.Any(x => x.Index.Equals(itemId)))
                                {
                                    if (HasReachedLimit(itemId))
                                        break;
                                    // Because runningTotal is frozen, this compares the overshoot
                                    // left by the crossing issue with the lane limit. For example,
                                    // offset 10, total 13 and limit 3 stop the lane.
                                    if (PlannerView.TottingModeProperty == "EstimatedEffort" && runningTotal - cellPageOffset == PlannerView.SwimLaneLimit)
                                        break;
                                    if (PlannerView.TottingModeProperty == "Points" && runningTotal - cellPageOffset == PlannerView.SwimLaneLimit)
                                        break;

                                    if (!placedIssues.Contains(itemId))
                                    {
                                        var item = _filteredIssues.SingleOrDefault(x => x.Id == itemId);
                                        // Cell-ordered issues past the offset get issue number -1,
                                        // while issueNumber still advances for items numbered
                                        // after them.
                                        SequencedIssues.Add(new PlannerIssueDto(item, swimlanePosition, -1));
                                        placedIssues.Add(itemId);
                                        issueNumber++;
                                    }

                                }
                            }
                        }

                        //Add items not in the cell
                        foreach (var subItem in itemSequence)
                        {
                            var itemId = subItem.Index;
                            // Second pass: group items absent from the saved cell order, taken in
                            // group order, continuing the same runningTotal and placedIssues.
                            if (!cell.Sequence.Any(x => x.IssueId == itemId))
                            {
                                var item = new IssueDto();

                                if (runningTotal < cellPageOffset)
                                {
                                    switch (PlannerView.TottingModeProperty)
                                    {
                                        case "Points":
                                            item = _filteredIssues.SingleOrDefault(x => x.Id == itemId);
                                            if (item != null)
                                            {
                                                runningTotal += item.Entity.Points;

                                                if (runningTotal > cellPageOffset && !placedIssues.Contains(itemId))
                                                {
                                                    HasReachedLimit(itemId);
                                                    SequencedIssues.Add(new PlannerIssueDto(item, swimlanePosition, issueNumber));
                                                    placedIssues.Add(itemId);
                                                    issueNumber++;
                                                }
                                            }
                                            break;
                                        case "EstimatedEffort":
                                            item = _filteredIssues.SingleOrDefault(x => x.Id == itemId);
                                            if (item != null)
                                            {
                                                runningTotal += item.Entity.EstimatedHours * 60 + item.Entity.EstimatedMinutes;

                                                // In this pass effort uses a strict >, so an issue
                                                // ending exactly on the offset is not placed during
                                                // the skip phase.
                                                if (runningTotal > cellPageOffset && !placedIssues.Contains(itemId))
                                                {
                                                    HasReachedLimit(itemId);
                                                    SequencedIssues.Add(new PlannerIssueDto(item, swimlanePosition, issueNumber));
                                                    placedIssues.Add(itemId);
                                                    issueNumber++;
                                                }
                                            }
                                            break;
                                        default:
                                            runningTotal++;
                                            break;
                                    }
                                }
                                else
                                {
                                    // This break leaves the foreach, not a switch, and so ends the
                                    // lane.
                                    if (HasReachedLimit(itemId))
                                        break;
                                    if (PlannerView.TottingModeProperty == "EstimatedEffort" && runningTotal - cellPageOffset == PlannerView.SwimLaneLimit)
                                        break;
                                    if (PlannerView.TottingModeProperty == "Points" && runningTotal - cellPageOffset == PlannerView.SwimLaneLimit)
                                        break;

                                    if (!placedIssues.Contains(itemId))
                                    {
                                        item = _filteredIssues.SingleOrDefault(x => x.Id == itemId);
                                        // Unlike cell entries, these items get the running
                                        // issueNumber.
                                        SequencedIssues.Add(new PlannerIssueDto(item, swimlanePosition, issueNumber));
                                        placedIssues.Add(itemId);
                                        issueNumber++;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no saved cell order, the group items alone are paged by the same
                        // rules.
                        int runningTotal = 0, issueNumber = 0;

                        _tottedUpLimit = 0;

                        foreach (var subItem in itemSequence)
                        {
                            var itemId = subItem.Index;
                            var item = new IssueDto();                           

                            if (runningTotal < cellPageOffset)
                            {
                                switch (PlannerView.TottingModeProperty)
                                {
                                    case "Points":
                                        item = _filteredIssues.SingleOrDefault(x => x.Id == itemId);
                                        if (item != null)
                                        {
                                            runningTotal += item.Entity.Points;

                                            if (runningTotal > cellPageOffset && !placedIssues.Contains(itemId))
                                            {
                                                HasReachedLimit(itemId);
                                                SequencedIssues.Add(new PlannerIssueDto(item, swimlanePosition, issueNumber));
                                                placedIssues.Add(itemId);
                                                issueNumber++;
                                            }
                                        }
                                        break;
                                    case "EstimatedEffort":
                                        item = _filteredIssues.SingleOrDefault(x => x.Id == itemId);
                                        if (item != null)
                                        {
                                            runningTotal += item.Entity.EstimatedHours * 60 + item.Entity.EstimatedMinutes;

                                            if (runningTotal >= cellPageOffset && !placedIssues.Contains(itemId))
                                            {
                                                HasReachedLimit(itemId);
                                                SequencedIssues.Add(new PlannerIssueDto(item, swimlanePosition, issueNumber));
                                                placedIssues.Add(itemId);
                                                issueNumber++;
                                            }
                                        }
                                        break;
                                    default:
                                        runningTotal++;
                                        break;
                                } 
                            }
                            else
                            {
                                if (HasReachedLimit(itemId))
                                    break;
                                if (PlannerView.TottingModeProperty == "EstimatedEffort" && runningTotal - cellPageOffset == PlannerView.SwimLaneLimit)
                                    break;
                                if (PlannerView.TottingModeProperty == "Points" && runningTotal - cellPageOffset == PlannerView.SwimLaneLimit)
                                    break;

                                if (!placedIssues.Contains(itemId))
                                {
                                    item = _filteredIssues.SingleOrDefault(x => x.Id == itemId);
                                    SequencedIssues.Add(new PlannerIssueDto(item, swimlanePosition, issueNumber));
                                    placedIssues.Add(itemId);
                                    issueNumber++;
                                }
                            }
                        }
                    }

                    #region Dump anything that is larger than the lane size all at the end of the first swimlane
                    // Collects ids of issues larger than the lane limit. It is declared outside
                    // both mode blocks, though only the block matching the totting mode runs.
                    var overFlowIds = new List<Int32>();
                    if (PlannerView.TottingModeProperty == "EstimatedEffort")
                    {
                        int ltotalTime = 0, overFlowTime = 0, swimLaneIssueNum = 0;
                        var addItems = new List<PlannerIssueDto>();
                        foreach (var subItem in itemSequence)
                        {
                            if (overFlowIds.Contains(subItem.Index))
                                continue;
                            var item = _filteredIssues.Find(i => i.Entity.Id == subItem.Index);
                            if (item != null)
                            {
                                // Example with limit 60: issues of 90, 30 and 20 minutes put the
                                // 90 into addItems and sum 50 into overFlowTime.
                                int laneTime = item.Entity.EstimatedHours * 60 + item.Entity.EstimatedMinutes;
                                if (laneTime > PlannerView.SwimLaneLimit)
                                {
                                    ltotalTime += laneTime;
                                    addItems.Add(new PlannerIssueDto(item, swimlanePosition, swimLaneIssueNum));
                                    overFlowIds.Add(subItem.Index);
                                    swimLaneIssueNum++;
                                    continue;
                                }
                                else
                                {
                                    // overFlowTime totals only the issues that fit in a lane. The
                                    // oversized ones are added only if cellPageOffset equals this
                                    // total and SequencedIssues, which holds every lane built so
                                    // far, is still empty; in the example an offset of 50
                                    // qualifies.
                                    overFlowTime += laneTime;
                                }
                            }
                        }

                        //If the cell information contains a number of issues based on effort and we are paging, we need to only process the first page (cell part)
                        if (cellPageOffset == overFlowTime && SequencedIssues.Count == 0)
                        {
                            //Add items that exceed lane size
                            SequencedIssues.AddRange(addItems);
                        }
                    }
                    // Applies the same oversize handling as the effort block, measured in points.
                    if (PlannerView.TottingModeProperty == "Points")
                    {
                        int ltotalPoints = 0, overFlowPoints = 0, swimLaneIssueNum = 0;
                        var addItems = new List<PlannerIssueDto>();
                        foreach (var subItem in itemSequence)
                        {
                            if (overFlowIds.Contains(subItem.Index))
                                continue;
                            var item = _filteredIssues.Find(i => i.Entity.Id == subItem.Index);
                            if (item != null)
                            {
                                int points = item.Entity.Points;
                                // With limit 5, points 8, 3 and 2 put the 8 into addItems and give
                                // overFlowPoints 5.
                                if (points > PlannerView.SwimLaneLimit)
                                {
                                    ltotalPoints += points;
                                    addItems.Add(new PlannerIssueDto(item, swimlanePosition, swimLaneIssueNum));
                                    overFlowIds.Add(subItem.Index);
                                    swimLaneIssueNum++;
                                    continue;
                                }
                                else
                                {
                                    overFlowPoints += points;
                                }
                            }
                        }

                        //If the cell information contains a number of issues based on effort and we are paging, we need to only process the first page (cell part)
                        if (cellPageOffset == overFlowPoints && SequencedIssues.Count == 0)
                        {
                            //Add items that exceed lane size
                            SequencedIssues.AddRange(addItems);
                        }
                    }
                    #endregion
                }
                // Advances even for columns without a group, keeping positions aligned with column
                // indices.
                swimlanePosition++;
            }
        }
        /// <summary>
        /// Walks the rows of Axis2Labels and, within each row, the columns of Axis1Labels, so a
        /// lane's position is rowIndex * columnCount + columnIndex. Paging here always counts
        /// issues, whatever the totting mode.
        /// </summary>
        private void BuildDualAxisData()
        {
            int totalSwimlanes = Axis1Labels.Count;
            int swimlanePosition = 0;

            foreach (LabelIndex row in Axis2Labels)
            {
                var group = _grouped.SingleOrDefault(x => IsEqual(x.Key, row.SortKey));
                // A row with no group and no saved cell on its axis-2 key is skipped whole. Adding
                // totalSwimlanes keeps later rows at the same positions; for example, with 3
                // columns, the second row's third column gets position 5.
                if (group == null && PlannerView.ItemSequence.Cells.Any(y => IsEqual(y.Axis2Key, row.SortKey)) == false)
                {
                    swimlanePosition += totalSwimlanes;
                    continue;
                }

                // subGroup is null when only saved cells mention this row. Then no column matches,
                // and the row places nothing but still advances positions.
                var subGroup = group?.SubGroups;

                foreach (LabelIndex col in Axis1Labels)
                {
                    var subGroup2 = subGroup?.SingleOrDefault(x => IsEqual(x.Key, col.SortKey));
                    if (subGroup2 != null)
                    {
                        var itemSequence = subGroup != null ? subGroup2.Items.Cast<IssueSortKey>() : null;
                        // Cells are matched on both the column key and the row key.
                        var cell = PlannerView.ItemSequence.Cells.SingleOrDefault(x => FindCells(x, col.SortKey, row.SortKey));
                        var cellPageOffset = GetCellPageOffset(swimlanePosition, itemSequence.Count());

                        var placedIssues = new List<Int32>();
                        if (cell != null)
                        {
                            int issueNumber = 0;
                            int runningTotal = _tottedUpLimit = 0;

                            foreach (var cellSeq in cell.Sequence)
                            {
                                int itemId;

                                // The first cellPageOffset entries of the cell are skipped by
                                // count, whether or not they belong to this group.
                                if (runningTotal < cellPageOffset)
                                {
                                    runningTotal++;
                                    continue;
                                }

                                // Past the offset, entries absent from this lane's group are
                                // ignored, and matching ones get issue number -1.
                                itemId = cellSeq.IssueId;

                                //Append from this cell to cache
                                if (itemSequence.Any(x => x.Index.Equals(itemId)))
                                {
                                    // A reported limit ends the cell pass. The second pass below
                                    // still runs and checks the limit again for its first item.
                                    if (HasReachedLimit(itemId))
                                        break;

                                    if (!placedIssues.Contains(itemId))
                                    {
                                        var item = _filteredIssues.SingleOrDefault(x => x.Id == itemId);
                                        SequencedIssues.Add(new PlannerIssueDto(item, swimlanePosition, -1));
                                        placedIssues.Add(itemId);
                                        issueNumber++;
                                    }
                                }
                            }

                            if (subGroup != null)
                            {
                                foreach (var subItem in itemSequence)
                                {
                                    var itemId = subItem.Index;
                                    // Items the cell does not list continue the same count, so the
                                    // offset spans the cell entries and then these items.
                                    if (!cell.Sequence.Any(x => x.IssueId == itemId))
                                    {
                                        if (runningTotal < cellPageOffset)
                                        {
                                            runningTotal++;
                                            continue;
                                        }

                                        if (HasReachedLimit(itemId))
                                            break;

                                        if (!placedIssues.Contains(itemId))
                                        {
                                            var item = _filteredIssues.SingleOrDefault(x => x.Id == itemId);
                                            SequencedIssues.Add(new PlannerIssueDto(item, swimlanePosition, issueNumber));
                                            placedIssues.Add(itemId);
                                            issueNumber++;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            int runningTotal = 0, issueNumber = 0;

                            _tottedUpLimit = 0;
                            // With no saved cell, cellPageOffset group items are skipped, then the
                            // rest are placed in group order until the limit is reported.
                            foreach (var subItem in itemSequence)
                            {
                                int itemId;

                                if (runningTotal < cellPageOffset)
                                {
                                    runningTotal++;
                                    continue;
                                }

                                itemId = subItem.Index;

                                if (HasReachedLimit(itemId))
                                    break;

                                if (!placedIssues.Contains(itemId))
                                {
                                    var item = _filteredIssues.SingleOrDefault(x => x.Id == itemId);
                                    SequencedIssues.Add(new PlannerIssueDto(item, swimlanePosition, issueNumber));                                   
                                    placedIssues.Add(itemId);
                                    issueNumber++;
                                }
                            }
                        }
                    }
                    // Incremented for every column, including those without a matching subgroup.
                    swimlanePosition++;
                }
            }
        }
        /// <summary>
        /// Loads the issues matching TransformedFilter through the issue manager and passes them
        /// through Santize. The result goes into _filteredIssues, the list both build methods
        /// search by id.
        /// </summary>
        private void GetFilteredIssues()
        {
            // Timed as a verbose MiniProfiler step.
            using (_profiler.Step("Get Filtered Items", ProfileLevel.Verbose))
            {
                _filteredIssues = _issueManager.Santize(_issueManager.GetFiltered(TransformedFilter, false));
            }
        }
    }
}
