/*
 * Handles drag-and-drop of issue cards in a planner grid whose cells are addressed by one id, row
 * * NumberOfSwimlanes + column, with Axis1Labels as columns and Axis2Labels as rows. When a card
 * moves, RemoveIssueProperty takes the source cell's resource or component off the issue through
 * DeleteEntityProperty, and SetIssueProperty applies the target cell's label values; each saves
 * through _issueManager.Update. AddCellUpdateForPropertyValues and AddCellUpdate gather the ids of
 * the cells an issue touches into the shared _cellsToUpdate list. Because resources and components
 * can hold several values, one issue can sit in several cells at once. GetColumnInformationByRow
 * builds per-cell totals for one row from _grouped and _filteredIssues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Extensions;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Commons.Permissions;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    /// <summary>
    /// Planner View Manager used combine issues from a view and sort.
    /// </summary>
    public partial class PlannerManager : BaseManager
    {
        /// <summary>
        /// Splits the cell id back into grid coordinates, e.g. with NumberOfSwimlanes 4 the id 9
        /// gives row 2 and column 1. If an axis property holds several values on the issue, one
        /// cell id is queued for each value instead of only the given cell.
        /// </summary>
        private void AddCellUpdateForPropertyValues(IssueDto issue, int cellId)
        {
            int row = cellId / NumberOfSwimlanes;
            int column = cellId % NumberOfSwimlanes;

            LabelIndex axis1Label = HasAxis1 ? Axis1Labels[column] : null;
            LabelIndex axis2Label = HasAxis2 ? Axis2Labels[row] : null;

            // Both axes are multi-valued, so every resource/component pair is queued. For example,
            // 2 resources and 3 components give up to 6 cells. The Resource axis takes its index
            // from the resource and the other axis takes it from the component.
            if (axis1Label != null && AxisHasMultipleValues(issue, axis1Label.Property) && axis2Label != null && AxisHasMultipleValues(issue, axis2Label.Property))
            {
                foreach (var resource in issue.Resources)
                {
                    foreach (var component in issue.Components)
                    {
                        int axis1Index = axis1Label.Property == "Resource" ?
                                        Axis1Labels.FindIndex(x => IsEqual(x.SortKey, resource.Entity.Id)) :
                                        Axis1Labels.FindIndex(x => IsEqual(x.SortKey, component.Entity.Id));

                        int axis2Index = axis2Label.Property == "Resource" ?
                                        Axis2Labels.FindIndex(x => IsEqual(x.SortKey, resource.Entity.Id)) :
                                        Axis2Labels.FindIndex(x => IsEqual(x.SortKey, component.Entity.Id));

                        AddCellUpdate(axis2Index * NumberOfSwimlanes + axis1Index);
                    }
                }
            }
            else if (axis1Label != null && AxisHasMultipleValues(issue, axis1Label.Property))
            {
                // Only the column axis varies, so the row stays fixed and the column changes with
                // each resource or component.
                if (axis1Label.Property == "Resource")
                {
                    foreach (var resource in issue.Resources)
                    {
                        int axis1Index = Axis1Labels.FindIndex(x => IsEqual(x.SortKey, resource.Entity.Id));
                        AddCellUpdate(row * NumberOfSwimlanes + axis1Index);
                    }
                }
                else
                {
                    foreach (var component in issue.Components)
                    {
                        int axis1Index = Axis1Labels.FindIndex(x => IsEqual(x.SortKey, component.Entity.Id));
                        AddCellUpdate(row * NumberOfSwimlanes + axis1Index);
                    }
                }
            }
            else if (axis2Label != null && AxisHasMultipleValues(issue, axis2Label.Property))
            {
                // Only the row axis varies, so the column stays fixed and each value picks its own
                // row.
                if (axis2Label.Property == "Resource")
                {
                    foreach (var resource in issue.Resources)
                    {
                        int axis2Index = Axis2Labels.FindIndex(x => IsEqual(x.SortKey, resource.Entity.Id));
                        AddCellUpdate(axis2Index * NumberOfSwimlanes + column);
                    }
                }
                else
                {
                    foreach (var component in issue.Components)
                    {
                        int axis2Index = Axis2Labels.FindIndex(x => IsEqual(x.SortKey, component.Entity.Id));
                        AddCellUpdate(axis2Index * NumberOfSwimlanes + column);
                    }
                }
            }
            else
            {
                // Single-valued or no axis properties: only the cell that was passed in changes.
                AddCellUpdate(cellId);
            }
        }

        /// <summary>
        /// Creates _cellsToUpdate on first use and adds each id only once, so repeated calls for
        /// the same cell leave a single entry.
        /// </summary>
        private void AddCellUpdate(int id)
        {
            if (_cellsToUpdate == null)
            {
                _cellsToUpdate = new List<int>();
                _cellsToUpdate.Add(id);
            }
            if (!_cellsToUpdate.Contains(id))
                _cellsToUpdate.Add(id);
        }


        /// <summary>
        /// Returns one SwimLaneTotals per Axis1 label for the given row, in Axis1Labels order. With
        /// a row axis, the row is found by counting through Axis2Labels, so a rowNumber past the
        /// last label gives an empty list. Without a row axis, rowNumber is ignored and each
        /// column's totals come from the top-level groups.
        /// </summary>
        private List<SwimLaneTotals> GetColumnInformationByRow(int rowNumber)
        {
            List<SwimLaneTotals> swimLaneTotals = new List<SwimLaneTotals>();

            // Row
            if (HasAxis2)
            {
                int count = 0;
                foreach (var rowLabel in Axis2Labels)
                {
                    if (count == rowNumber)
                    {
                        // SingleOrDefault expects at most one group per row key; a missing group
                        // is handled by the empty-totals branch below.
                        var group = _grouped.SingleOrDefault(r => IsEqual(r.Key, rowLabel.SortKey));
                        if (group != null)
                        {
                            // Column
                            foreach (var label in Axis1Labels)
                            {
                                SwimLaneTotals totals = new SwimLaneTotals();
                                // Within the row's group, each column label is matched against its
                                // subgroups by sort key.
                                var subGroup = group.SubGroups.SingleOrDefault(c => IsEqual(c.Key, label.SortKey));
                                if (subGroup != null)
                                {
                                    int completeRollup = 0;
                                    foreach (IssueSortKey key in subGroup.Items)
                                    {
                                        // Items refer to issues by Id through key.Index, and only
                                        // issues still present in _filteredIssues count toward the
                                        // totals.
                                        var issue = _filteredIssues.Where(x => x.Id == key.Index).SingleOrDefault();

                                        if (issue != null)
                                        {
                                            totals.Count++;
                                            totals.Points += issue.Points;
                                            totals.Votes += issue.Votes;
                                            // Estimated and Logged are summed in minutes, e.g. 2
                                            // hours 15 minutes adds 135.
                                            totals.Estimated += issue.EstimatedMinutes + 60 * issue.EstimatedHours;
                                            totals.Logged += issue.LoggedMinutes + 60 * issue.LoggedHours;

                                            int logged = issue.LoggedMinutes + (issue.LoggedHours * 60);
                                            int estimated = issue.EstimatedMinutes + (issue.EstimatedHours * 60);

                                            // over estimated, show as minus remaining
                                            if (issue.IsExcessTime)
                                            {
                                                // Adds the negated overrun, which equals estimated
                                                // minus logged, e.g. estimated 60 and logged 90 add
                                                // -30.
                                                int remaining = logged - estimated;
                                                totals.Remaining += remaining * -1;
                                            }
                                            else
                                            {
                                                // Adds the time left, e.g. estimated 120 and logged
                                                // 45 add 75.
                                                int remaining = estimated - logged;
                                                totals.Remaining += remaining;
                                            }

                                            // The percentages are summed here and turned into an
                                            // average after the loop.
                                            totals.Complete += issue.PercentComplete;
                                            completeRollup++;
                                        }
                                    }

                                    // Complete is the average percent complete of the matched
                                    // issues. When no item matched an issue in _filteredIssues, it
                                    // is 0.
                                    totals.Complete = completeRollup > 0 ? totals.Complete / completeRollup : 0;
                                }
                                // A totals entry is added even when the column has no subgroup, so
                                // the list stays aligned one-to-one with Axis1Labels.
                                swimLaneTotals.Add(totals);
                            }
                        }
                        else
                        {
                            // group is entirely null, so we don't have any SortKeys in the swimlaneTotals collection for this rowLabel - just fill with empty values
                            foreach (var swimlanes in Axis1Labels)
                            {
                                // Empty totals for every column keep the row the same width as
                                // rows that have data.
                                SwimLaneTotals totals = new SwimLaneTotals();
                                swimLaneTotals.Add(totals);
                            }
                        }
                    }
                    count++;
                }
            }

            // column
            else
            {
                foreach (var label in Axis1Labels)
                {
                    SwimLaneTotals totals = new SwimLaneTotals();
                    // Without a row axis, each column label matches a top-level group directly.
                    var group = _grouped.SingleOrDefault(c => IsEqual(c.Key, label.SortKey));
                    if (group != null)
                    {
                        int completeRollup = 0;
                        foreach (IssueSortKey key in group.Items)
                        {
                            // As in the row branch, items that are not found in _filteredIssues
                            // are skipped.
                            var issue = _filteredIssues.Where(x => x.Id == key.Index).SingleOrDefault();

                            if (issue != null)
                            {
                                totals.Count++;
                                totals.Points += issue.Points;
                                totals.Votes += issue.Votes;
                                totals.Estimated += issue.EstimatedMinutes + 60 * issue.EstimatedHours;
                                totals.Logged += issue.LoggedMinutes + 60 * issue.LoggedHours;


                                // Logged and estimated are recomputed in minutes for the
                                // remaining-time calculation.
                                int logged = issue.LoggedMinutes + (issue.LoggedHours * 60);
                                int estimated = issue.EstimatedMinutes + (issue.EstimatedHours * 60);

                                // over estimated, show as minus remaining
                                if (issue.IsExcessTime)
                                {
                                    int remaining = logged - estimated;
                                    totals.Remaining += remaining * -1;
                                }
                                else
                                {
                                    int remaining = estimated - logged;
                                    totals.Remaining += remaining;
                                }

                                totals.Complete += issue.PercentComplete;
                                completeRollup++;
                            }
                        }

                        // Averages percent complete over the matched issues, e.g. 50 and 100 give
                        // 75; the result is 0 when no item matched.
                        totals.Complete = completeRollup > 0 ? totals.Complete / completeRollup : 0;
                    }
                    swimLaneTotals.Add(totals);
                }
            }
            return swimLaneTotals;
        }

        /// <summary>
        /// Strips the source cell's label values from the issue for each axis whose mode is neither
        /// Clone nor None. Clone leaves the source untouched because the card stays where it was.
        /// The issue is then taken out of the stored sequences and saved.
        /// </summary>
        private IssueDto RemoveIssueProperty(IssueDto issue, int cellId)
        {
            int row = cellId / NumberOfSwimlanes;
            int column = cellId % NumberOfSwimlanes;

            LabelIndex axis1Label = HasAxis1 ? Axis1Labels[column] : null;
            LabelIndex axis2Label = HasAxis2 ? Axis2Labels[row] : null;
            
            bool updateAxis = false;
            bool deleteItem = false;

            // In Move mode every value of that property is cleared; other modes remove only the
            // value named by the source label.
            if (axis1Label != null && _updateOfProperty1Allowed != CloneShiftMove.Clone && _updateOfProperty1Allowed != CloneShiftMove.None)
            {
                bool deleteIssue = _updateOfProperty1Allowed == CloneShiftMove.Move;
                issue = DeleteEntityProperty(issue, axis1Label, deleteIssue);
                // deleteItem becomes true if either axis is in Move mode and is passed on to the
                // sequence removal.
                deleteItem = deleteItem || deleteIssue;
                updateAxis = true;
            }
            if (axis2Label != null && _updateOfProperty2Allowed != CloneShiftMove.Clone && _updateOfProperty2Allowed != CloneShiftMove.None)
            {
                bool deleteIssue = _updateOfProperty2Allowed == CloneShiftMove.Move;
                issue = DeleteEntityProperty(issue, axis2Label, deleteIssue);
                deleteItem = deleteItem || deleteIssue;
                updateAxis = true;
            }

            // Sequences are only touched when at least one axis was changed.
            if (updateAxis)
            {
                RemoveIssueFromAllSequences(issue, deleteItem, axis1Label, axis2Label);
            }

            // The issue is saved even when no axis applied.
            return _issueManager.Update(issue.Entity, true);
        }

        /// <summary>
        /// Applies the target cell's label values for each axis whose mode is not None, Clone
        /// included, so a cloned card also takes the new cell's value. It then re-sequences the
        /// target cell at dropIndex and saves the issue.
        /// </summary>
        private IssueDto SetIssueProperty(Issue issue, int cellId, int dropIndex)
        {
            int column = cellId % NumberOfSwimlanes;
            int row = cellId / NumberOfSwimlanes;

            LabelIndex axis1Label = HasAxis1 ? Axis1Labels[column] : null;
            LabelIndex axis2Label = HasAxis2 ? Axis2Labels[row] : null;
            
            bool updateAxis = false;
            bool deleteItem = false;

            // The issue's own id is passed to ResequenceCell as the entry to leave out while the
            // cell's order is rebuilt.
            int excludedAxis0Index = issue.Id;
            
            if (axis1Label != null && _updateOfProperty1Allowed != CloneShiftMove.None)
            {
                bool updateIssue = _updateOfProperty1Allowed == CloneShiftMove.Move;
                UpdateEntityProperty(issue, axis1Label);
                deleteItem = deleteItem || updateIssue;
                updateAxis = true;
            }
            if (axis2Label != null && _updateOfProperty2Allowed != CloneShiftMove.None)
            {
                bool updateIssue = _updateOfProperty2Allowed == CloneShiftMove.Move;
                UpdateEntityProperty(issue, axis2Label);
                deleteItem = deleteItem || updateIssue;
                updateAxis = true;
            }

            if (updateAxis)
            {
                // The cell's stored sequence may be missing; it is still re-sequenced when there
                // are filtered issues.
                var cell = PlannerView.ItemSequence.Cells.SingleOrDefault(x=> x.Cell == cellId);
                if (cell != null || _filteredIssues.Count != 0)
                    ResequenceCell(cellId, dropIndex, excludedAxis0Index, cell);

                AddCellUpdate(cellId); // Dragging from swimlanes of 2 type AxisDisplayMode e.g (Resource and Project) and you drop back in the same cell, you would end up in the wrong cell if we only did a single cell update.
            }

             // When not creating a card, if either axis is Project, IssueMovingProject is given
             // the name of the other axis property.
             if (!_createCard)
            {
                if (PlannerView.Axis1Property == "Project" || PlannerView.Axis2Property == "Project")
                    IssueMovingProject(issue, PlannerView.Axis1Property == "Project" ? PlannerView.Axis2Property : PlannerView.Axis1Property);
            }
            

            // Saves the entity with the new axis values and returns the updated DTO.
            return _issueManager.Update(issue, true);
                
        }

         /// <summary>
        /// Remove the label's resource or component from the issue, or clear them all
        /// </summary>
        private IssueDto DeleteEntityProperty(IssueDto issue, LabelIndex label, bool clear = false)
        {
            // The key stays 0 when SortKey cannot be converted to an integer, because the
            // conversion exception is swallowed; only an entity with id 0 would then match.
            int key = 0;
            try
            {
                key = Convert.ToInt32(label.SortKey);
            }
            catch { }

            switch (label.Property)
            {
                case "Resource":
                    if (UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Edit, ItemAttributeVisibility.Resource, issue.Project, issue))
                    {
                        if (clear)
                        {
                            // With clear set, every resource is removed, not just the label's one.
                            issue.Entity.ClearResources();
                        }
                        else
                        {
                            // Without clear, only the resource whose id equals the label's key is
                            // removed from the entity.
                            foreach (var resource in issue.Resources)
                            {
                                if (resource.Entity.Id == key)
                                {
                                    issue.Entity.RemoveResource(key);
                                }
                            }
                        }
                    }
                    break;
                case "Component":
                    if (UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Edit, ItemAttributeVisibility.Component, issue.Project, issue))
                    {
                        if (clear)
                        {
                            // With clear set, every component is removed; otherwise only the
                            // component whose id equals the label's key goes.
                            issue.Entity.ClearComponents();
                        }
                        else
                        {
                            foreach (var component in issue.Components)
                            {
                                if (component.Entity.Id == key)
                                {
                                    issue.Entity.RemoveComponent(key);
                                }
                            }
                        }
                    }
                    break;
            }
            // The same DTO is returned, with its entity changed in place.
            return issue;
        }
    }

}
