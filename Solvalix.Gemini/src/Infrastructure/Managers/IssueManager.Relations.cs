/*
 * Handles the relational side of issues: custom-field change auditing, parent/child hierarchy,
 * links between issues, votes, the in-memory issue cache, originator lookups and sequenced or SLA
 * ordering of issue lists. Most mutating methods follow the same path: load issues through Get,
 * change the entity fields, persist with Update(entity, true), then write audit rows through
 * _issueAuditManager. Hierarchy is held in each issue's HierarchyKey as a pipe-delimited chain of
 * ancestor ids, such as "|2|5|" for a child of 5 whose parent is 2. AddDependency and
 * RemoveDependency rewrite these keys for the moved issue and its descendants so that substring
 * searches on "|id|" keep finding ancestors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class IssueManager : BaseManager 
	{
        #region Audit

        /// <summary>
        /// Writes one audit row when a custom field's value differs from its pre-update copy,
        /// looked up by field name; if no copy exists under that name, nothing is logged. The type
        /// code picks how the old and new values are compared and formatted.
        /// </summary>
        void AddCustomFieldAudit(CustomFieldDataDto customField, CustomFieldDataDto.CustomFieldDataList customFieldsBeforeUpdate)
        {
            var originalCustomField = customFieldsBeforeUpdate[customField.Name];

            if(originalCustomField != null)
            {
                //was value changed?
                if(originalCustomField.Entity.Data != customField.Entity.Data)
                {
                    // The audit object is only created once the raw Data strings differ, so an
                    // unchanged field costs no audit lookup.
                    var audit = _issueAuditManager.GetIssueAuditObject(customField.Entity.IssueId, customField.Entity.ProjectId);
                    
                    switch(customField.Type)
                    {
                        case "A":
                        case "Y":
                        case "R":
                        case "T":
                            if(originalCustomField.Entity.Data != customField.Entity.Data)
                            {
                                _issueAuditManager.LogChange(audit, ItemAttributeVisibility.CustomFields, customField.Entity.CustomFieldId.ToString(),string.Empty, string.Empty,customField.Name + ": " + originalCustomField.Entity.Data, customField.Entity.Data);
                            }
                        break;
                        case "C":
                        case "M":
                        case "L":
                        case "U":
                        case "V":
                            // Multi-value types keep pipes in the stored original but may arrive
                            // with commas, so commas are turned into pipes before comparing. For
                            // example, original "a|b" and new "a,b" pass the outer Data check but
                            // compare equal here, so no row is written.
                            if(originalCustomField.Entity.Data != customField.Entity.Data.Replace(',', '|'))
                            {
                                // The old value is shown with pipes turned back into commas so
                                // both sides of the audit row read the same way.
                                _issueAuditManager.LogChange(audit, ItemAttributeVisibility.CustomFields, customField.Entity.CustomFieldId.ToString(), string.Empty, string.Empty, customField.Name + ": " + originalCustomField.Entity.Data.Replace("|", ","), customField.Entity.Data);
                            }
                        break;
                        case "D":
                            var edate = customField.Entity.DateData;

                            // With a new date present, a row is written when exactly one side has
                            // a date or both have different dates; both dates appear as short date
                            // strings.
                            if(edate != null)
                            {
                                var erdate = originalCustomField.Entity.DateData;
                                var eidate = customField.Entity.DateData;

                                if(erdate != null ^ eidate != null || (erdate != null && erdate.Value != eidate.Value))
                                {
                                    _issueAuditManager.LogChange(audit, ItemAttributeVisibility.CustomFields, customField.Entity.CustomFieldId.ToString(),string.Empty, string.Empty,customField.Name + ": " + originalCustomField.Entity.DateData.ToShortDateString(), customField.Entity.DateData.ToShortDateString());
                                }
                            }
                        else
                            {
                                // No new date: this only logs when the original had a date, and it
                                // records an empty new value to show the date was cleared.
                                var d = originalCustomField.Entity.DateData;
                                var d2 = customField.Entity.DateData;

                                if(d != null ^ d2 != null || (d != null && d.Value != d2.Value))
                                {
                                    _issueAuditManager.LogChange(audit, ItemAttributeVisibility.CustomFields, customField.Entity.CustomFieldId.ToString(),string.Empty, string.Empty,customField.Name + ": " + originalCustomField.Entity.DateData.ToShortDateString(), String.Empty);
                                }
                            }
                        break;
                        case "N":
                            var n = customField.Entity.NumericData;

                            // The lifted != on nullables treats null against a value as a change,
                            // so adding a first number and changing an existing one both log here.
                            if(n != null)
                            {
                                var n1 = originalCustomField.Entity.NumericData;
                                var n2 = customField.Entity.NumericData;

                                if(n1 != n2)
                                {
                                    _issueAuditManager.LogChange(audit, ItemAttributeVisibility.CustomFields, customField.Entity.CustomFieldId.ToString() ,string.Empty, string.Empty, customField.Name + ": " + originalCustomField.Entity.NumericData, customField.Entity.NumericData.ToString());
                                }
                            }
                        else
                            {

                                var n1 = originalCustomField.Entity.NumericData;
                                var n2 = customField.Entity.NumericData;
                                // True when exactly one side has a value; since the new value is
                                // null in this branch, a row is written only when an original
                                // number is being cleared.
                                var ninv = n1.HasValue ^ n2.HasValue;

                                if((n1 != n2 && n1 != null && n2 != null) || ninv)
                                {
                                    _issueAuditManager.LogChange(audit, ItemAttributeVisibility.CustomFields, customField.Entity.CustomFieldId.ToString() ,string.Empty, string.Empty, customField.Name + ": " + originalCustomField.Entity.NumericData, string.Empty);
                                }
                            }
                        break;
                    }
                }
            }
        }

        #endregion

        #region Relations

        /// <summary>
        /// Issue link types are moved through the link store; every other meta entity is repointed
        /// through the issue store, with newId as the replacement.
        /// </summary>
        public void UpdateRelation(BaseMetaEntity relation, int newId)
        {
            if(relation is IssueLinkType)
            {
                GeminiContext.IssueLinks.MoveType(relation, newId);
                return;
            }

            GeminiContext.Issues.UpdateRelation(relation, newId);
        }

        #endregion

        #region Dependency

        /// <summary>
        /// Detaches an issue from its parent and rewrites hierarchy keys; it does nothing when the
        /// issue is missing or has no parent.
        /// </summary>
        public void RemoveDependency(int removeIssueId)
        {
            var childEntity = Get(removeIssueId);

            if(childEntity == null || childEntity.ParentIssueId == null)
            {
                return;
            }

            // The parent is loaded before the child's ParentIssueId is cleared, because that id is
            // the only way to reach it.
            var parent = this.Get(childEntity.Entity.ParentIssueId.Value);

            childEntity.Entity.ParentIssueId = null;
            childEntity.Entity.HierarchyKey = string.Empty;

            //fix up children
            var key = string.Format("|{0}|", removeIssueId);
            // Every descendant of the removed issue carries its "|id|" segment somewhere in its
            // key.
            var hierarchy = parent.Hierarchy.FindAll(x => x.Value.Entity.HierarchyKey.Contains(key));
            
            foreach(var h in hierarchy)
            {
                // Each descendant key keeps only the part from the removed issue's segment onward.
                // For example, removing 9 turns a grandchild's "|5|9|" into "|9|".
                h.Value.Entity.HierarchyKey = h.Value.Entity.HierarchyKey.Substring(h.Value.Entity.HierarchyKey.IndexOf(key));
                Update(h.Value.Entity, true);
            }

            //fix up parent
            var removeHierarchy = parent.Hierarchy.Find(h => h.Value.Entity.Id == removeIssueId);

            if(removeHierarchy != null)
            {
                // IsParent is cleared only when a single hierarchy entry has the removed entry's
                // Key.
                if(parent.Hierarchy.FindAll(h => h.Key == removeHierarchy.Key).Count == 1)
                {
                    parent.Entity.IsParent = false;
                }
                
                Update(parent.Entity, true);
            }

            Update(childEntity.Entity, true);

            //Log parent/child change

            var audit = _issueAuditManager.GetIssueAuditObject();
            
            // One audit object is reused for both rows; its IssueId is switched so each side of
            // the relation gets its own entry.
            audit.IssueId = parent.Id;

            _issueAuditManager.LogChange(audit, ItemAttributeVisibility.Hierarchy, 0, 0, string.Concat(ResourceKeys.Parent, ": ", parent.Id, " > ", ResourceKeys.Child, ": ", removeIssueId), ResourceKeys.Parent + ": " + parent.Id);
            
            audit.IssueId = removeIssueId;

            _issueAuditManager.LogChange(audit, ItemAttributeVisibility.Hierarchy, 0, 0, string.Concat(ResourceKeys.Child, ": ", removeIssueId, " < ", ResourceKeys.Parent, ": ", parent.Id), ResourceKeys.Child + ": " + removeIssueId);
        }

        /// <summary>
        /// Makes childIssueId a sub-issue of parentIssueId, returning silently on a self-reference,
        /// a missing issue, a child that already has a parent, a closed parent with an open child,
        /// or a child already in the parent's ancestor chain.
        /// </summary>
        public void AddDependency(int parentIssueId, int childIssueId)
        {
            if(parentIssueId == childIssueId)
            {
                return;
            }

            //set child as subissue with parent as parent, update hierarchy
            var parent = this.Get(parentIssueId);

            if(parent == null)
            {
                return;
            }

            var child = this.Get(childIssueId);

            if(child == null)
            {
                return;
            }

            //child already has a parent?
            if(child.ParentIssueId != null)
            {
                return;
            }

            //child already exists in our hierarchy?
            if(parent.HierarchyKey.Contains(string.Format("|{0}|", childIssueId)))
            {
                return;
            }

            //can't reference open with closed
            if(parent.IsClosed && !child.IsClosed)
            {
                return;
            }

            //fixup child
            if(child.Entity.IsParent)
            {
                var key = string.Format("|{0}|", childIssueId);
                // The child's existing descendants are found through the child's "|id|" segment in
                // their keys.
                var hierarchy = GetHierarchy(child.Entity).FindAll(i => i.Value.HierarchyKey.Contains(key));

                if(hierarchy.Count > 0)
                {
                    foreach(var c in hierarchy)
                    {
                        // The new parent's chain and id are prefixed to each descendant key; a
                        // parent without a key starts from "|". For example, parent 5 with key
                        // "|2|" turns a grandchild's "|9|" into "|2|5|9|".
                        c.Value.Entity.HierarchyKey = string.Format("{0}{1}{2}", parent.HierarchyKey.HasValue() ? parent.HierarchyKey : "|", parentIssueId, c.Value.Entity.HierarchyKey);
                        Update(c.Value.Entity, true);
                    }
                }
            }

            child.Entity.ParentIssueId = parentIssueId;
            // Produces the parent's chain plus the parent id and a closing pipe: "|2|5|" in the
            // example above, or "|5|" for a parent with no key.
            child.Entity.HierarchyKey = string.Format("{0}{1}|", parent.HierarchyKey.HasValue() ? parent.HierarchyKey : "|", parentIssueId);
            Update(child.Entity, true);

            //fixup parent
            if(!parent.Entity.IsParent)
            {
                parent.Entity.IsParent = true;
            }

            // The parent is saved even when IsParent was already true.
            Update(parent.Entity, true);

            LogAddedHierarchyAudit(parent.Entity, child.Entity);
        }

        /// <summary>
        /// Writes the "added" pair of hierarchy rows. Unlike RemoveDependency, this sets ProjectId
        /// for each side, using each issue's own project.
        /// </summary>
        void LogAddedHierarchyAudit(Issue parentIssue, Issue childIssue)
        {
            if(parentIssue==null) throw new ArgumentNullException("parentIssue");
            if(childIssue==null) throw new ArgumentNullException("childIssue");

            //Log parent/child change
            var audit = _issueAuditManager.GetIssueAuditObject();
            var parentIssueId = parentIssue.Id;
            var childIssueId = childIssue.Id;
            
            audit.IssueId = parentIssueId;
            audit.ProjectId = parentIssue.ProjectId;

            // Here the plain "Parent: id" text is the old value and the "Parent > Child" text the
            // new value; RemoveDependency logs them the other way round.
            _issueAuditManager.LogChange(
                                         audit, 
                                         ItemAttributeVisibility.Hierarchy, 
                                         0, 
                                         0, 
                                         ResourceKeys.Parent + ": " + parentIssueId,
                                         string.Concat(ResourceKeys.Parent, ": " , parentIssueId, " > ", ResourceKeys.Child, ": " , childIssueId));
            
            audit.IssueId = childIssueId;
            audit.ProjectId = childIssue.ProjectId;

            _issueAuditManager.LogChange(audit, 
                                         ItemAttributeVisibility.Hierarchy,
                                         0,
                                         0,
                                         ResourceKeys.Child + ": " + childIssueId,
                                         string.Concat(ResourceKeys.Child, ": " , childIssueId, " < " , ResourceKeys.Parent, ": " , parentIssueId));
        }

        #endregion

        #region Issue Relation

        /// <summary>
        /// Creates a link only when none exists between the two issues in either direction, and
        /// returns the new link. Self-links, missing issues and existing links give null.
        /// </summary>
        public IssueLink IssueLinkCreate(int issueId, int linkIssueId, int linkType)
        {
            if(issueId == linkIssueId)
            {
                return null;
            }

            var issue = Get(issueId);
            var linkedIssue = Get(linkIssueId);

            if(issue == null || linkedIssue == null)
            {
                return null;
            }

            // The search checks both directions, so issue A to B and issue B to A count as the
            // same link.
            var link = issue.Links.Find(l => (l.Issue.Entity.Id == issueId && l.OtherIssue.Entity.Id == linkIssueId) || (l.Issue.Entity.Id == linkIssueId && l.OtherIssue.Entity.Id == issueId));

            if(link == null)
            {
                var entity = new IssueLink {OtherIssueId = linkIssueId, IssueId = issueId, LinkTypeId = linkType};
                var link1 = GeminiContext.IssueLinks.Create(entity);

                // The issue is loaded again through Get before saving, rather than reusing the
                // copy loaded earlier.
                Update(Get(issueId).Entity, true);

                //log
                var audit = _issueAuditManager.GetIssueAuditObject();
                audit.IssueId = issueId;
                audit.ProjectId = issue.Entity.ProjectId;

                // Each issue gets its own audit row, whose new value is the other issue's id.
                _issueAuditManager.LogChange(audit, ItemAttributeVisibility.IssueLinks, 0, 0, string.Empty, string.Concat(linkIssueId));

                audit.IssueId = linkIssueId;
                audit.ProjectId = linkedIssue.Entity.ProjectId;

                _issueAuditManager.LogChange(audit, ItemAttributeVisibility.IssueLinks, 0, 0, string.Empty, string.Concat(issueId));

                return link1;
            }

            return null;
        }

        /// <summary>
        /// Deletes the link between two issues whichever issue stored it; nothing happens if either
        /// issue or the link is missing.
        /// </summary>
        public void IssueLinkDelete(int issueId, int linkIssueId)
        {
            var issue = Get(issueId);
            var linkedIssue = Get(linkIssueId);

            if(issue == null || linkedIssue == null)
            {
                return;
            }

            var link = issue.Links.Find(l => (l.Issue.Entity.Id == issueId && l.OtherIssue.Entity.Id == linkIssueId) || (l.Issue.Entity.Id == linkIssueId && l.OtherIssue.Entity.Id == issueId));
            if(link == null)
            {
                return;
            }

            var lid = link.Entity.Id;
            GeminiContext.IssueLinks.Delete(lid);

            Update(Get(issueId).Entity, true);

            //log
            var audit = _issueAuditManager.GetIssueAuditObject();
            audit.IssueId = issueId;

            // The other issue's id goes in as the old value with an empty new value, the reverse
            // of the rows IssueLinkCreate writes.
            _issueAuditManager.LogChange(audit, ItemAttributeVisibility.IssueLinks, 0, 0, string.Concat(linkIssueId), string.Empty);
            
            audit.IssueId = linkIssueId;

            _issueAuditManager.LogChange(audit, ItemAttributeVisibility.IssueLinks, 0, 0, string.Concat(issueId), string.Empty);
        }

        #endregion

        #region Issue 

        /// <summary>
        /// Evicts one cached issue by id; an id that is not cached is ignored.
        /// </summary>
        public void RemoveFromCache(int issueId)
        {
            if(_issues.ContainsKey(issueId))
            {
                _issues.Remove(issueId);
            }
        }

        public void ClearCache()
        {
            _issues.Clear();
        }

        #endregion

        #region Votes

        /// <summary>
        /// Records at most one vote per issue and user; the issue's Votes counter goes up only when
        /// a new vote row is created.
        /// </summary>
        public void IssueVoteCreate(IssueVote vote)
        {
            var v = GeminiContext.IssueVotes.GetIssueUser(vote.IssueId, vote.UserId);

            if(v == null)
            {
                GeminiContext.IssueVotes.Create(vote);

                var i = Get(vote.IssueId);

                i.Entity.Votes++;

                Update(i.Entity, true);
            }
        }

        /// <summary>
        /// Decrements Votes only when a stored vote for this issue and user exists, so deleting
        /// twice does not push the counter down twice.
        /// </summary>
        public void IssueVoteDelete(IssueVote vote)
        {
            var v = GeminiContext.IssueVotes.GetIssueUser(vote.IssueId, vote.UserId);

            if(v != null)
            {
                GeminiContext.IssueVotes.Delete(v.Id);

                var i = Get(vote.IssueId);

                i.Entity.Votes--;

                Update(i.Entity, true);
            }
        }

        #endregion

        #region ISsue Originator

        /// <summary>
        /// These originator methods pass straight through to the issue store and convert the
        /// results to DTOs.
        /// </summary>
        public bool HasRepeatIssues()
        {
            return GeminiContext.Issues.HasRepeatIssues();
        }

        public List<IssueDto> GetRepeated()
        {
            
            return Convert(GeminiContext.Issues.GetRepeated());   
        }

        public List<IssueDto> GetItemsForOriginator(IssueOriginatorType type, string name)
        {
            return Convert(GeminiContext.Issues.GetItemsForOriginator(type, name));
        }

        public IssueDto GetLastCreatedIssueForOriginator(IssueOriginatorType type, string name)
        {
            return Convert(GeminiContext.Issues.GetLastCreatedIssueForOriginator(type, name));
        }

        public List<IssueDto> GetCreatedIssuesForOriginator(IssueOriginatorType type, string name)
        {
            return Convert(GeminiContext.Issues.GetCreatedIssuesForOriginator(type, name));
        }

        #endregion       

        #region Sequence

        /// <summary>
        /// Returns the open issues in the filter's projects that match the given SLA statuses,
        /// ordered by minutes left on the SLA. Only Projects is taken from the caller's filter.
        /// </summary>
        public List<IssueDto> GetSLASequenced(IssuesFilter filter, LinkedList<IssueDto> issues=null)
        {
            var filterSLA = new IssuesFilter();
            filterSLA.Projects = filter.Projects;
            filterSLA.IncludeClosed = false;
            filterSLA.SLAStatus = "0|1";
            // Sort fields and sort orders are pipe-separated lists matched by position.
            filterSLA.SortField = "slastatus|DateRevised";
            filterSLA.SortOrder = string.Format("{0}|{1}", 1, 2);
            var slaIssues = GetFiltered(filterSLA, false);

            //do add-in sorting
            slaIssues.Sort((x, y) => (x.SLATimeLeftMinutes ?? 0).CompareTo(y.SLATimeLeftMinutes ?? 0));

            //fixup for other overrides
            if(issues != null && issues.Count > 0)
            {
                // Matches are gathered first and removed afterwards, because removing from a
                // LinkedList while enumerating it throws.
                var remove = new List<IssueDto>();

                foreach(var i in issues)
                {
                    // Any issue returned in the SLA list is taken out of the caller's list, so the
                    // same issue is not left in both lists.
                    if(slaIssues.Find(s=>s.Id == i.Id) != null)
                    {
                        remove.Add(i);
                    }
                }

                remove.ForEach((i)=>
                {
                    issues.Remove(i);
                });
            }

            return slaIssues;
        }

        /// <summary>
        /// Same as the LinkedList overload, but removes matches in place with RemoveAll.
        /// </summary>
        public List<IssueDto> GetSLASequenced(IssuesFilter filter, List<IssueDto> issues = null)
        {
            var filterSLA = new IssuesFilter();
            filterSLA.Projects = filter.Projects;
            filterSLA.IncludeClosed = false;
            filterSLA.SLAStatus = "0|1";
            filterSLA.SortField = "slastatus|DateRevised";
            filterSLA.SortOrder = string.Format("{0}|{1}", 1, 2);
            var slaIssues = GetFiltered(filterSLA, false);

            //do add-in sorting
            slaIssues.Sort((x, y) => (x.SLATimeLeftMinutes ?? 0).CompareTo(y.SLATimeLeftMinutes ?? 0));

            //fixup for other overrides
            if(issues != null && issues.Count > 0)
            {
                issues.RemoveAll(i=> slaIssues.Find(s=>s.Id == i.Id) != null);
            }

            return slaIssues;
        }

        /// <summary>
        /// Fetches the issues named in a workspace sequence, ordered by their Sequence values. A
        /// null or empty sequence yields an empty list and leaves the caller's list untouched.
        /// </summary>
        public List<IssueDto> GetSequenced(WorkspaceIssueSequence sequence, IssuesFilter filter, LinkedList<IssueDto> issues=null)
        {
            if(sequence != null && sequence.Sequence.Count > 0)
            {
                var sequenceOrder = sequence.Sequence.Select(t => t.Key).ToList();

                var buffer = new StringBuilder();

                // The ids are joined into the pipe-delimited form the Issues filter takes, such as
                // "4|7|" for keys 4 and 7.
                sequenceOrder.ForEach(i =>
                {
                    buffer.AppendFormat("{0}|", i);
                });

                // Closed issues are included unless the caller's filter asks for open sequenced
                // issues only.
                var filterTemp = new IssuesFilter() { IncludeClosed = !filter.SequencedOpen, Issues = buffer.ToString()};
                var sequencedIssues = GetFiltered(filterTemp, false);

                //do add-in sorting
                sequencedIssues.Sort((x, y) => x.Sequence.CompareTo(y.Sequence));

                //remove any items from passed in issues
                if(issues != null && issues.Count > 0)
                {
                    var remove = new List<IssueDto>();

                    foreach(var i in issues)
                    {
                        // Removal checks the sequence's keys rather than the fetched results, so
                        // an issue in the sequence is removed even when the filter dropped it as
                        // closed.
                        if(sequence.Sequence.Find(s=>s.Key == i.Id) != null)
                        {
                            remove.Add(i);
                        }
                    }

                    remove.ForEach((i)=>
                    {
                        issues.Remove(i);
                    });
                }

                if(filter.GroupDependencies || filter.GroupDependenciesOpen)
                {
                    // When dependencies are grouped, a sub-issue is dropped if any fetched issue's
                    // "|id|" appears in its key. For example, with 5 and 9 both present and 9's
                    // key "|5|", issue 9 is removed and 5 stays.
                    sequencedIssues.RemoveAll(i => i.Entity.IsSubIssue && sequencedIssues.Find(s => i.Entity.HierarchyKey.Contains(string.Format("|{0}|", s.Entity.Id))) != null);
                }

                return sequencedIssues;
            }

            return new List<IssueDto>();
        }

        #endregion
    }
}
