/*
 * Models an issue workflow as an ordered list of items. Each item is tied to one issue status and
 * carries groups plus transitions that point at target status IDs. The helpers look items up by
 * item ID or by status, follow transitions forward (GetOutgoingItems) or backward
 * (GetIncomingItems), and trim results by group membership or by whether a status is final.
 * Lookups that miss return a new default item instead of null, and several entry points fall back
 * to the first item, so index 0 of WorkflowItems acts as the starting status.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable()]
    [XmlInclude(typeof(IssueWorkflowEN))]
    public class IssueWorkflowEN : BaseEN
    {
        private int m_WorkflowID;
        private string m_Name;
        private string m_Description;
        private IList<IssueWorkflowItemEN> m_Items;

        public IssueWorkflowEN()
        {
            m_WorkflowID = 0;
            m_Name = "";
            m_Description = "";
            m_Items = new List<IssueWorkflowItemEN>();
        }

        #region Properties
        public int WorkflowID
        {
            get { return m_WorkflowID; }
            set { m_WorkflowID = value; }
        }

        public string WorkflowName
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public string WorkflowDescription
        {
            get { return m_Description; }
            set { m_Description = GeminiHelper.ReplaceSpurious(value); }
        }

        [JsonIgnore]
        [XmlIgnore]
        protected virtual IList<IssueWorkflowItemEN> WorkflowItemsNH
        {
            get { return m_Items; }
            set { m_Items = value; }
        }

        /// <summary>
        /// Each read builds a new array, so helpers that call it repeatedly copy the list each
        /// time. Changing the returned array does not change the workflow.
        /// </summary>
        public virtual IssueWorkflowItemEN[] WorkflowItems
        {
            get {
                List<IssueWorkflowItemEN> nl = new List<IssueWorkflowItemEN>(this.m_Items);
                return nl.ToArray();
            }
            set { m_Items = value; }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns the items that have a transition into the given item's status, in WorkflowItems
        /// order. Each matching transition adds its item, so an item with two such transitions
        /// appears twice. Example: A has status 1 and a transition to 2, and B has status 2 and a
        /// transition to 2, so asking for B returns [A, B].
        /// </summary>
        public List<IssueWorkflowItemEN> GetIncomingItems(int workflowItemID)
        {
            List<IssueWorkflowItemEN> incomingItems = new List<IssueWorkflowItemEN>();
            IssueWorkflowItemEN selectedItem = this.GetWorkflowItem(workflowItemID);

            foreach (IssueWorkflowItemEN item in this.WorkflowItems)
            {
                foreach (IssueWorkflowItemTransitionEN transition in item.Transitions)
                {
                    if (transition.TargetStatusID == selectedItem.IssueStatusID)
                    {
                        incomingItems.Add(item);
                    }
                }
            }
            
            return incomingItems;
        }

        /// <summary>
        /// For each of the given item's transitions in turn, appends every item whose status is
        /// that transition's target, so the result follows the transition order. Example:
        /// transitions to status 4 and then to status 2 give [the item with status 4, the item with
        /// status 2].
        /// </summary>
        public List<IssueWorkflowItemEN> GetOutgoingItems(int workflowItemID)
        {
            List<IssueWorkflowItemEN> outgoingItems = new List<IssueWorkflowItemEN>();
            IssueWorkflowItemEN selectedItem = this.GetWorkflowItem(workflowItemID);

            foreach (IssueWorkflowItemTransitionEN transition in selectedItem.Transitions)
            {
                foreach (IssueWorkflowItemEN item in this.WorkflowItems)
                {
                    if (transition.TargetStatusID == item.IssueStatusID)
                    {
                        outgoingItems.Add(item);
                    }
                }
            }
            return outgoingItems;
        }

        /// <summary>
        /// Linear search by item ID. A miss returns a new default item, so callers always get an
        /// object rather than null.
        /// </summary>
        public IssueWorkflowItemEN GetWorkflowItem(int workflowItemID)
        {
            foreach (IssueWorkflowItemEN item in WorkflowItems)
            {
                if (item.WorkflowItemID == workflowItemID)
                {
                    return item;
                }
            }
            return new IssueWorkflowItemEN();
        }

        /// <summary>
        /// Returns the item for the status followed by its outgoing items, so the list always has
        /// at least one entry. A statusID of 0 is first replaced with the first item's status. A
        /// status not found in the workflow puts a default item at the head of the list.
        /// </summary>
        public List<IssueWorkflowItemEN> GetWorkflowItems(int statusID)
        {
            if (statusID == 0)
            {
                statusID = this.GetFirstWorkflowItem().IssueStatusID;
            }
            IssueWorkflowItemEN workflowItem = this.GetWorkflowItemByStatus(statusID);
            List<IssueWorkflowItemEN> items = new List<IssueWorkflowItemEN>();
            items.Add(workflowItem);
            items.AddRange(this.GetOutgoingItems(workflowItem.WorkflowItemID));
            return items;
        }

        /// <summary>
        /// Gets the workflow item of the status and the items after it, leaving out final ones unless the user may close issues
        /// </summary>
        public List<IssueWorkflowItemEN> GetUserWorkflowItems(int statusId, UserEN user, int projectId)
        {
            IssueWorkflowItemEN workflowItem = this.GetWorkflowItemByStatus(statusId);

            if (statusId == 0 || workflowItem.IssueStatusID == 0)
            {
                workflowItem = this.GetFirstWorkflowItem();
                statusId = workflowItem.IssueStatusID;
            }
            List<IssueWorkflowItemEN> listItems = new List<IssueWorkflowItemEN>();
            listItems.Add(workflowItem);
            List<IssueWorkflowItemEN> items = this.GetOutgoingItems(workflowItem.WorkflowItemID);

            // Users with the close-issue role in this project keep every outgoing item. Other
            // users get only the outgoing items whose status is not final.
            if (user.ProjectRole_CloseIssue(projectId))
            {
                listItems.AddRange(items);
            }
            else
            {
                foreach (IssueWorkflowItemEN item in items)
                {
                    if (!item.IssueStatusIsFinal)
                    {
                        listItems.Add(item);
                    }
                }
            }
           
            return listItems;
        }

        /// <summary>
        /// Works only on its argument, not on this workflow's items, and returns a new array
        /// holding the non-final items in their original order.
        /// </summary>
        public IssueWorkflowItemEN[] ExcludeFinalWorkflowItems(IssueWorkflowItemEN[] workflowItems)
        {
            List<IssueWorkflowItemEN> filteredItems = new List<IssueWorkflowItemEN>();
            foreach (IssueWorkflowItemEN item in workflowItems)
            {
                if (!item.IssueStatusIsFinal)
                {
                    filteredItems.Add(item);
                }
            }
            return filteredItems.ToArray();
        }

        /// <summary>
        /// Builds the current-plus-outgoing list through GetWorkflowItems and hands it to the
        /// filtering overload.
        /// </summary>
        public List<IssueWorkflowItemEN> GetUserVisibileWorkflowItems(int projectID, UserEN user, int statusID)
        {
            List<IssueWorkflowItemEN> items = this.GetWorkflowItems(statusID);

            if(items.Count == 0)
            {
                items = this.GetWorkflowItems(this.GetFirstWorkflowItem().IssueStatusID);
            }


            return this.GetUserVisibileWorkflowItems(projectID, user, items);
        }

        /// <summary>
        /// Stops at the first item, in list order, that the user can see, so the result holds at
        /// most one item. It is empty when the user is in none of the items' groups. With a list
        /// from GetWorkflowItems, the current status's item wins when it is visible, and otherwise
        /// the first visible outgoing item does.
        /// </summary>
        public List<IssueWorkflowItemEN> GetUserVisibileWorkflowItems(int projectID, UserEN user, List<IssueWorkflowItemEN> items)
        {
            List<IssueWorkflowItemEN> userItems = new List<IssueWorkflowItemEN>();

           
            foreach (IssueWorkflowItemEN item in items)
            {
                if (this.UserCanSeeWorkflowItem(projectID, user, item))
                {
                    //ok only add in the current status for 2.7
                    userItems.Add(item);
                    break;
                }
            }

            return userItems;
        }

        /// <summary>
        /// Permission comes from the groups on the current status's item. Any one group the user
        /// belongs to gives true, and an item with no groups gives false. When statusId is 0, or
        /// the item found has status 0, the first item's groups are checked instead.
        /// </summary>
        public bool UserCanChangeStatus(int projectID, UserEN user, int statusId)
        {
            IssueWorkflowItemEN workflowItem = this.GetWorkflowItemByStatus(statusId);

            if (statusId == 0 || workflowItem.IssueStatusID == 0)
            {
                //ops the status ID has not been set yet in the table so use the first one yes
                workflowItem = this.GetFirstWorkflowItem();
                statusId = workflowItem.IssueStatusID;
            }


            foreach (IssueWorkflowItemGroupEN group in workflowItem.Groups)
            {
                if (user.IsInGroup(group.MemberType, group.MemberID, projectID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the same group test as UserCanChangeStatus, but to an item the caller supplies,
        /// with no status lookup or fallback.
        /// </summary>
        public bool UserCanSeeWorkflowItem(int projectID, UserEN user, IssueWorkflowItemEN item)
        {
            foreach (IssueWorkflowItemGroupEN group in item.Groups)
            {
                if (user.IsInGroup(group.MemberType, group.MemberID, projectID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first item whose status matches wins. A miss returns a new default item rather than
        /// null.
        /// </summary>
        public IssueWorkflowItemEN GetWorkflowItemByStatus(int statusID)
        {
            foreach (IssueWorkflowItemEN item in WorkflowItems)
            {
                if (item.IssueStatusID == statusID)
                {
                    return item;
                }
            }
            return new IssueWorkflowItemEN();
        }

        /// <summary>
        /// An empty workflow gives a new default item here, while GetFirstIssueStatusID gives 0 in
        /// the same case.
        /// </summary>
        public IssueWorkflowItemEN GetFirstWorkflowItem()
        {
            if (this.WorkflowItems.Length > 0)
            {
                return this.WorkflowItems[0];
            }
            return new IssueWorkflowItemEN();
        }

        public int GetFirstIssueStatusID()
        {
            if (this.WorkflowItems.Length > 0)
            {
                return this.WorkflowItems[0].IssueStatusID;
            }
            return 0;
        }

        /// <summary>
        /// Returns the status of the first item, in list order, whose status type is Assigned, or 0
        /// when no item has that type.
        /// </summary>
        public int GetAssignedIssueStatusID()
        {
            foreach (IssueWorkflowItemEN item in WorkflowItems)
            {
                if (item.IssueStatusType == IssueStatusEN.IssueStatusType.Assigned)
                {
                    return item.IssueStatusID;
                }
            }
            return 0;
        }

        /// <summary>
        /// Both conditions must hold on the same item, so a status that is in the workflow but not
        /// of the Assigned type gives false.
        /// </summary>
        public bool IsAssignedIssueStatusID(int statusID)
        {
            foreach(IssueWorkflowItemEN item in WorkflowItems)
            {
                if (item.IssueStatusID == statusID && 
                    item.IssueStatusType == IssueStatusEN.IssueStatusType.Assigned)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsClosedIssueStatusID(int statusID)
        {
            foreach(IssueWorkflowItemEN item in WorkflowItems)
            {
                if (item.IssueStatusID == statusID && 
                    item.IssueStatusIsFinal)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsValidIssueStatusID(int statusID)
        {
            foreach (IssueWorkflowItemEN item in WorkflowItems)
            {
                if (item.IssueStatusID == statusID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the status IDs of final items in list order. An empty array means the workflow
        /// has no final status.
        /// </summary>
        public int[] GetClosedIssueStatusValues()
        {
            List<int> closedIssueItems = new List<int>();
            foreach(IssueWorkflowItemEN item in WorkflowItems)
            {
                if (item.IssueStatusIsFinal)
                {
                    closedIssueItems.Add(item.IssueStatusID);
                }
            }
            return closedIssueItems.ToArray();
        }

        /// <summary>
        /// Drops every item that carries the excluded status, not just the first one, and keeps the
        /// rest in list order.
        /// </summary>
        public List<IssueWorkflowItemEN> GetFilteredWorkflowItems(int excludedIssueStatusID)
        {
            List<IssueWorkflowItemEN> filteredItems = new List<IssueWorkflowItemEN>();

            foreach(IssueWorkflowItemEN item in WorkflowItems)
            {
                if (item.IssueStatusID != excludedIssueStatusID)
                {
                    filteredItems.Add(item);
                }
            }

            return filteredItems;
        }


        #endregion
    }
}
