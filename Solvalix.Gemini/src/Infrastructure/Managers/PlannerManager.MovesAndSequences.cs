/*
 * Handles a card dropped in the planner grid. The dropped label's property and key are written
 * onto the issue, and per-axis flags record whether the drop is a move, shift or clone. The stored
 * per-cell card orders in PlannerView.ItemSequence are then rebuilt. A cell is a single integer:
 * its remainder by NumberOfSwimlanes is the column (axis 1) and its quotient is the row (axis 2).
 * Removing a card renumbers the remaining cards from zero and drops cells left empty; inserting
 * rebuilds the whole cell entry, replaces entries with the same label keys or cell id, and marks
 * the planner dirty. Axis keys may be boxed int or long, so key matching compares those
 * numerically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Models;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class PlannerManager : BaseManager
    {
        /// <summary>
        /// Applies one planner label to the issue: label.Property picks the field and label.SortKey
        /// carries the new value, usually an id. For Type, Status, Priority and Severity, a value
        /// from another template is mapped by case-insensitive label to the project's template. For
        /// Component and FixedInVersion, a value from another project is mapped by name. A break
        /// inside an if leaves the whole switch, so an unmatched mapping leaves the field
        /// unchanged.
        /// </summary>
        void UpdateEntityProperty(Solvalix.Gemini.Commons.Entity.Issue issue, LabelIndex label)
        {
            Int32 id = 0;

            // Any conversion failure is swallowed and id stays 0; the date and version cases read
            // SortKey directly instead of using id.
            try 
		    {
                id = Convert.ToInt32(label.SortKey);
            }
            catch { }                      

            // The converted DTO supplies the project, its template and the current entity for
            // permission checks and cross-project mapping; it is taken before any field changes.
            var previous = _issueManager.Convert(issue);

            string property = label.Property;

            switch(property)
            {
                case "Type":

                    // CanSeeAttribute with ItemAction.Edit gates most fields, so without edit
                    // rights the case does nothing; Project, Revised and Votes are written with no
                    // such check.
                    if (UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Edit, ItemAttributeVisibility.Type, previous.Project, previous))
                    {
                        Predicate<IssueTypeDto> predicate = null;

                        var type = _metaManager.TypeGet(id);

                        // Example: a type dragged from a board with a different template is looked
                        // up by label in this project's template; if no type there has that label,
                        // the break leaves TypeId as it was.
                        if (type.Entity.TemplateId != previous.Project.TemplateId)
                        {
                            var types = _metaManager.TypeGetAll(previous.Project.TemplateId);
                            predicate = s => s.Entity.Label.Equals(type.Entity.Label, StringComparison.InvariantCultureIgnoreCase);

                            type = types.Find(predicate);

                            if (type == null)                                                     
                                break;

                            else
                                id = type.Entity.Id;
                        }

                        issue.TypeId = id;
                    }

                    break;

                case "Status":

                    if (UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Edit, ItemAttributeVisibility.Status, previous.Project, previous))
                    {
                        Predicate<IssueStatusDto> predicate = null;

                        var type = _metaManager.StatusGet(id);

                        if (type.Entity.TemplateId != previous.Project.TemplateId)
                        {
                            var types = _metaManager.StatusGetAll(previous.Project.TemplateId);
                            predicate = s => s.Entity.Label.Equals(type.Entity.Label, StringComparison.InvariantCultureIgnoreCase);

                            type = types.Find(predicate);

                            // Unlike the other meta fields, an unmatched status keeps the original
                            // id and still goes on to the transition check.
                            if (type != null)
                                id = type.Entity.Id;
                        }

                        // The status changes only if CanStatusMove allows moving the issue to that
                        // id; otherwise StatusId stays as it was.
                        if (_metaManager.CanStatusMove(issue, id)) 
                            issue.StatusId = id;

                        else 
                            break;
                    }

                    break;

                case "Priority":

                    if (UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Edit, ItemAttributeVisibility.Priority, previous.Project, previous))
                    {
                        Predicate<IssuePriorityDto> predicate = null;

                        var type = _metaManager.PriorityGet(id);

                        if (type.Entity.TemplateId != previous.Project.TemplateId)
                        {
                            var types = _metaManager.PriorityGetAll(previous.Project.TemplateId);
                            predicate = s => s.Entity.Label.Equals(type.Entity.Label, StringComparison.InvariantCultureIgnoreCase);

                            type = types.Find(predicate);

                            if (type == null)
                                break;

                            else
                                id = type.Entity.Id;
                        }

                        issue.PriorityId = id;
                    }

                    break;

                case "Severity":

                    if (UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Edit, ItemAttributeVisibility.Severity, previous.Project, previous))
                    {
                        Predicate<IssueSeverityDto> predicate = null;

                        var type = _metaManager.SeverityGet(id);

                        if (type.Entity.TemplateId != previous.Project.TemplateId)
                        {
                            var types = _metaManager.SeverityGetAll(previous.Project.TemplateId);
                            predicate = s => s.Entity.Label.Equals(type.Entity.Label, StringComparison.InvariantCultureIgnoreCase);

                            type = types.Find(predicate);

                            if (type == null)
                                break;

                            else
                                id = type.Entity.Id;
                        }

                        issue.SeverityId = id;
                    }

                    break;

                case "Project":

                    // Project takes the raw converted id with no mapping.
                    issue.ProjectId = id;

                    break;

                case "Resource":

                    if (UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Edit, ItemAttributeVisibility.AssignedTo, previous.Project, previous))
                    {
                        // The BENCH_INT key clears all resources; any other id is passed to
                        // AddResource.
                        if (id == BENCH_INT)
                            issue.ClearResources();
                        else
                            issue.AddResource(id);
                    }

                    break;

                case "Component":

                    if (UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Edit, ItemAttributeVisibility.Component, previous.Project, previous))
                    {
                        if (id == BENCH_INT)
                            issue.ClearComponents();
                        else
                        {
                            Predicate<ComponentDto> predicate = null;

                            var type = _componentManager.Get(id);

                            // A component from another project is matched by name among this
                            // project's components; no match leaves the components unchanged.
                            if (type.Entity.ProjectId != previous.Entity.ProjectId)
                            {
                                var types = _componentManager.GetProjectsComponents(previous.Entity.ProjectId, false);
                                predicate = c => c.Entity.Name.Equals(type.Entity.Name, StringComparison.InvariantCultureIgnoreCase);

                                type = types.Find(predicate);

                                if (type == null)
                                    break;

                                else
                                    id = type.Entity.Id;
                            }

                            issue.AddComponent(id);
                        }
                    }

                    break;

                case "FixedInVersion":

                    if (UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Edit, ItemAttributeVisibility.FixedInVersion, previous.Project, previous))
                    {
                        // The key is unboxed directly as an int, with -1 meaning no version; the
                        // lookup below uses id, which was converted from the same key.
                        int? fixedInVersionId = (int?)label.SortKey;

                        if (fixedInVersionId != -1)
                        {
                            Predicate<VersionDto> predicate = null;

                            var type = _versionManager.Get(id);

                            if (type.Entity.ProjectId != previous.Entity.ProjectId)
                            {
                                var types = _versionManager.GetProjectsVersions(previous.Entity.ProjectId, false, false);
                                predicate = c => c.Entity.Name.Equals(type.Entity.Name, StringComparison.InvariantCultureIgnoreCase);

                                type = types.Find(predicate);

                                if (type == null)
                                    break;

                                else
                                    fixedInVersionId = type.Entity.Id;
                            }
                        }

                        // -1 clears the version; any other value, possibly remapped by name to
                        // this project's version, is stored.
                        issue.FixedInVersionId = fixedInVersionId == -1 ? null : fixedInVersionId;
                    }

                    break;

                case "DateDue":

                    if (UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Edit, ItemAttributeVisibility.DueDate, previous.Project, previous))
                    {
                        // Dates travel as DateTime ticks in a long key: a key of 0 sets DueDate to
                        // null, and any other value becomes new DateTime(ticks).
                        var time = (long)label.SortKey;
                        issue.DueDate = time == 0 ? null : (DateTime?)new DateTime(time);
                    }

                    break;

                case "StartDate":

                    if (UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Edit, ItemAttributeVisibility.StartDate, previous.Project, previous))
                    {
                        var time = (long)label.SortKey;
                        issue.StartDate = time == 0 ? null : (DateTime?)new DateTime(time);
                    }

                    break;

                case "Revised":

                    // Revised is set from ticks with no zero check.
                    issue.Revised = new DateTime((long)label.SortKey);

                    break;

                case "Points":

                    if (UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Edit, ItemAttributeVisibility.Points, previous.Project, previous))                    
                        issue.Points = id;

                    break;

                case "Votes":

                    issue.Votes = id;

                    break;
            }        
        }

        /// <summary>
        /// Decides, per axis, how the drop should change the property that axis shows, storing the
        /// result in _updateOfProperty1Allowed (columns) and _updateOfProperty2Allowed (rows). A
        /// changed column or row is a Move, or a Shift when _shiftCard is set. Clone wins only when
        /// _cloneCard is set and the axis shows Component or Resource on a project that allows
        /// multiple assignments. An unchanged column or row is None unless the multi-value case
        /// applies.
        /// </summary>
        void SetAxisUpdateFlags(Gemini.Commons.Entity.Issue issue, int oldCellId, int newCellId)
        {
            // A newly created card takes every existing axis value, so each present axis is marked
            // Clone and the cell comparison is skipped.
            if (_createCard)
            {
                _updateOfProperty1Allowed = HasAxis1 ? CloneShiftMove.Clone : CloneShiftMove.None;
                _updateOfProperty2Allowed = HasAxis2 ? CloneShiftMove.Clone : CloneShiftMove.None;

                return;
            }

            // Example: with NumberOfSwimlanes 4, cell 9 is column 1, row 2; dropping on cell 13
            // keeps column 1 and moves to row 3, so only axis 2 changes.
            int oldCol = oldCellId % NumberOfSwimlanes;
            int oldRow = oldCellId / NumberOfSwimlanes;

            int newCol = newCellId % NumberOfSwimlanes;
            int newRow = newCellId / NumberOfSwimlanes;

            // Only Component and Resource can hold several values, so these two flags decide
            // whether a clone or a within-cell move is possible.
            bool projectComponentMultiSelect = _projectManager.Get(issue.ProjectId).Entity.ComponentAssignmentMode == AssignmentMode.Multiple;
            bool projectResourceMultiSelect = _projectManager.Get(issue.ProjectId).Entity.ResourceAssignmentMode == AssignmentMode.Multiple;



            #region Column changed

            _updateOfProperty1Allowed = CloneShiftMove.None;

            if (newCol != oldCol)
            {
                _updateOfProperty1Allowed = CloneShiftMove.Move;

                if (_shiftCard)
                    _updateOfProperty1Allowed = CloneShiftMove.Shift;

                // If cloning is requested but the axis property is single-valued, the Move or
                // Shift set above stays.
                if (_cloneCard)
                {
                    var property = HasAxis1 ? PlannerView.Axis1Property : string.Empty;

                    if ((property == "Component" && projectComponentMultiSelect)
                        || (property == "Resource" && projectResourceMultiSelect))
                       _updateOfProperty1Allowed = CloneShiftMove.Clone;
                }
            }
            else
            {
                var property = HasAxis1 ? PlannerView.Axis1Property : string.Empty;

                // The column hasn't changed. However, it's possible that the axis is set up for a
                // property that can have multiple values, and one of those values has been removed.
                // In that case, it's logically a move

                if ((property == "Component" && projectComponentMultiSelect)
                    || (property == "Resource" && projectResourceMultiSelect))

                    if (!_shiftCard && !_cloneCard && CellContainedInSequence(issue, newCellId, property, true))
                        _updateOfProperty1Allowed = CloneShiftMove.Move;
            }

            #endregion

            #region Row changed

            _updateOfProperty2Allowed = CloneShiftMove.None;

            if (newRow != oldRow)
            {
                _updateOfProperty2Allowed = CloneShiftMove.Move;

                if (_shiftCard)
                    _updateOfProperty2Allowed = CloneShiftMove.Shift;

                if (_cloneCard)
                {
                    var property = HasAxis2 ? PlannerView.Axis2Property : string.Empty;

                    if ((property == "Component" && projectComponentMultiSelect)
                        || (property == "Resource" && projectResourceMultiSelect))
                        _updateOfProperty2Allowed = CloneShiftMove.Clone;
                }
            }
            else
            {
                var property = HasAxis2 ? PlannerView.Axis2Property : string.Empty;

                // The row hasn't changed. However, it's possible that the axis is set up for a
                // property that can have multiple values, and one of those values has been removed.
                // In that case, it's logically a move

                if ((property == "Component" && projectComponentMultiSelect)
                    || (property == "Resource" && projectResourceMultiSelect))

                    if (!_shiftCard && !_cloneCard && CellContainedInSequence(issue, newCellId, property, false))
                        _updateOfProperty2Allowed = CloneShiftMove.Move;
            }

            #endregion
        }

        /// <summary>
        /// Reorders a card within one cell: the card is first taken out of that cell's stored
        /// sequence, then reinserted at dropIndex by ResequenceCell. Removing it first keeps the
        /// card from appearing twice in the rebuilt sequence.
        /// </summary>
        void UpdateSequencingForCell(IssueDto dto, int cellId, int dropIndex)
        {
            #region Remove the card from the old cell and ensure the sequences are renumbered

            // SingleOrDefault expects at most one stored entry per cell id and throws if there are
            // more.
            PlannerCellInfo oldCell = PlannerView.ItemSequence.Cells.SingleOrDefault(x => x.Cell == cellId);

            if (oldCell != null)
            {
                oldCell.Sequence.RemoveAll(x => x.IssueId == dto.Entity.Id);
                oldCell.Sequence = RenumberSequence(oldCell.Sequence);

                // If the old cell is now empty, remove it

                if (oldCell.Sequence.Count == 0)
                {
                    PlannerView.ItemSequence.Cells.RemoveAll(x => x.Cell == cellId);
                    // Passing null tells ResequenceCell there are no stored cards to keep, so it
                    // builds the order from the filtered issues alone.
                    oldCell = null;
                }
            }
            #endregion

            // Now add the card to the end or in the middle of some new cell and renumber what's after it

            ResequenceCell(cellId, dropIndex, dto.Entity.Id, oldCell);

        }

        /// <summary>
        /// Takes the issue out of stored cell sequences: every cell when clear is true; otherwise
        /// only cells matching both label keys when axis2Label is given, or the axis-1 key alone.
        /// With clear false and no labels nothing is touched. When axis2Label is given, axis1Label
        /// must also be non-null because both keys are compared.
        /// </summary>
        void RemoveIssueFromAllSequences(IssueDto issue, bool clear = true, LabelIndex axis1Label = null, LabelIndex axis2Label = null)
        {
            IEnumerable<PlannerCellInfo> cells;

            int issueId = issue.Entity.Id;

            if (clear)
                cells = PlannerView.ItemSequence.Cells;

            else if (axis2Label != null)
                cells = PlannerView.ItemSequence.Cells.Where(x => IsEqual(x.Axis2Key, axis2Label.SortKey) && IsEqual(x.Axis1Key, axis1Label.SortKey));

            else if (axis1Label != null)
                cells = PlannerView.ItemSequence.Cells.Where(x => IsEqual(x.Axis1Key, axis1Label.SortKey));

            else
                cells = new List<PlannerCellInfo>();

            foreach (PlannerCellInfo cell in cells)
            {
                // Each visited cell is reported through AddCellUpdate, even if the issue was not
                // in it.
                AddCellUpdate(cell.Cell);

                cell.Sequence.RemoveAll(x => x.IssueId == issueId);

                // After having removed the card from the sequence, renumber the sequence numbers for the remaining cards

                if (cell.Sequence.Count > 0)
                    cell.Sequence = RenumberSequence(cell.Sequence);

                else
                {
                    // Empty cells are only marked here, because removing entries from
                    // ItemSequence.Cells while enumerating it, directly or through the Where
                    // query, would make the enumeration throw; the RemoveAll after the loop
                    // deletes every cell whose keys are both the marker.
                    cell.Axis1Key = "DELETE";
                    cell.Axis2Key = "DELETE";
                }
            }

            PlannerView.ItemSequence.Cells.RemoveAll(x => x.Axis1Key.Equals("DELETE") && x.Axis2Key.Equals("DELETE"));
        }

        /// <summary>
        /// Rebuilds the stored sequence for one cell with issueId at the drop position and replaces
        /// whatever entry the cell had. Axis1Labels is indexed unconditionally, so an axis 1 is
        /// assumed; the axis-2 key is an empty string when there is no second axis.
        /// </summary>
        void ResequenceCell(int cellId, int dropIndex, int issueId, PlannerCellInfo cellnfo)
        {
            int row = cellId / NumberOfSwimlanes;
            int col = cellId % NumberOfSwimlanes;

            var newInfo = new PlannerCellInfo
            {
                Axis1Key = Axis1Labels[col].SortKey,
                Axis2Key = HasAxis2 ? Axis2Labels[row].SortKey : string.Empty,
                Cell = cellId,
                Sequence = new List<PlannerCellSequence>()
            };

            var issues = _filteredIssues;

            var pageInfo = PlannerView.PagingInfo.Cells.FirstOrDefault(x => x.Cell == cellId);

            // dropIndex is relative to the cell's visible page, and adding the page offset makes
            // it a position in the full sequence. Example: offset 20 and dropIndex 3 give
            // globalIndex 23.
            int globalIndex = pageInfo != null ? pageInfo.PageOffset + dropIndex : dropIndex;

            int i = 0;
            var added = false;

            // Stored cards are copied in order and renumbered, and cards no longer among
            // _filteredIssues are dropped without using a number. Example: stored A, B, C with
            // globalIndex 1 and moved card X yields A 0, X 1, B 2, C 3.
            if (cellnfo != null)
                foreach (var card in cellnfo.Sequence)
                {
                    // Validate the id due to reloading

                    if (issues.Any(x => x.Entity.Id == card.IssueId))
                    {
                        // put in new card

                        if (i == globalIndex)
                        {
                            // If the card already sits at the drop position, it is added once, as
                            // the existing card below, but still counts as placed.
                            if (card.IssueId != issueId)
                                newInfo.Sequence.Add(new PlannerCellSequence { IssueId = issueId, Sequence = i++ /* in */ });

                            added = true;
                        }

                        // put in existing card

                        newInfo.Sequence.Add(new PlannerCellSequence { IssueId = card.IssueId, Sequence = i++ /* in */ });
                    }
                }

            // now insert the remainder

            int j = 0;
            int total = issues.Count();

            // If the stored sequence is shorter than the drop position, the gap is filled with
            // other filtered issues in list order, skipping the moved card and any already placed.
            // Example: no stored cards, globalIndex 2, issues P, Q, R and moved card X gives P 0,
            // Q 1, X 2.
            while (i < globalIndex && j < total)
            {
                var issue = issues[j++];
                int id = issue.Entity.Id;

                if (id != issueId && !newInfo.Sequence.Any(x => x.IssueId == id))
                    newInfo.Sequence.Add(new PlannerCellSequence { IssueId = issue.Entity.Id, Sequence = i++ /* out */ });
            }

            // add new issue, if not previously added

            if (!added)
                newInfo.Sequence.Add(new PlannerCellSequence { IssueId = issueId, Sequence = i++ /* out */ });

            // Old entries are matched both by label keys and by cell id, so after these removals
            // the new entry is the only one for either.
            if (HasAxis2)
                PlannerView.ItemSequence.Cells.RemoveAll(x => FindCells(x, Axis1Labels[col].SortKey, Axis2Labels[row].SortKey));
            else if (HasAxis1)
                PlannerView.ItemSequence.Cells.RemoveAll(x => FindCells(x, Axis1Labels[col].SortKey));

            if (PlannerView.ItemSequence.Cells.Any(c => c.Cell == newInfo.Cell))
                PlannerView.ItemSequence.Cells.RemoveAll(s => s.Cell == newInfo.Cell);

            PlannerView.ItemSequence.Cells.Add(newInfo);

            _plannerIsDirty = true;
        }

        /// <summary>
        /// Compares two axis keys numerically when x is a boxed int or long, so int 5 and long 5
        /// match where boxed Equals would not. If the numbers differ, or x is not numeric, it falls
        /// back to x.Equals(y).
        /// </summary>
        bool IsEqual(object x, object y)
        {
            if (x is long || x is int)
            {
                if (Convert.ToInt64(x) == Convert.ToInt64(y))
                    return true;
            }
 
            return x.Equals(y);
        }
        
        /// <summary>
        /// Matches a stored cell by its axis-1 key, comparing int or long keys as Int64 in the same
        /// way as IsEqual.
        /// </summary>
        bool FindCells(PlannerCellInfo info, object axis1)
        {
            if (axis1 is long || axis1 is int)
            {
                if (Convert.ToInt64(info.Axis1Key) == Convert.ToInt64(axis1))
                    return true;
            }

            return info.Axis1Key.Equals(axis1);
        }        

        /// <summary>
        /// Matches by both keys. The numeric comparison is used only when both given keys are int
        /// or long; otherwise both fall back to Equals and must then match in type as well as
        /// value.
        /// </summary>
        bool FindCells(PlannerCellInfo info, object axis1, object axis2)
        {
            if (axis1 is long || axis1 is int)
            {
                if (axis2 is long || axis2 is int)
                {
                    if (Convert.ToInt64(info.Axis1Key) == Convert.ToInt64(axis1) &&
                        Convert.ToInt64(info.Axis2Key) == Convert.ToInt64(axis2))
                        return true;
                }
            }

            return info.Axis1Key.Equals(axis1) && info.Axis2Key.Equals(axis2);
        }        

        /// <summary>
        /// Numbers the cards 0, 1, 2 and so on in their current list order, changing the items in
        /// place, and returns a new list holding the same items. Example: numbers 0, 2, 3 left
        /// after removing the card at 1 become 0, 1, 2.
        /// </summary>
        List<PlannerCellSequence> RenumberSequence(List<PlannerCellSequence> sequence)
        {
            int index = 0;

            foreach (var item in sequence)
                item.Sequence = index++;

            return sequence.ToList();
        }
    }
}
