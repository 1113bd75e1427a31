/*
 * Holds one issue's fields, including four pipe-delimited ID lists (components, affected versions,
 * resources, watchers), each kept both as a string and as a private List<int>. For components,
 * affected versions and resources, the public string setter reparses the text into its list
 * through PopulateCollection, so assigning the string is how the list gets rebuilt. The Add and
 * Remove methods edit the list and then rewrite the string, which reparses again and keeps the two
 * in step. Watchers is a plain property, so its list is maintained only by the watcher methods and
 * the copy constructor, and the string can also hold email entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Extensions;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Commons.Entity
{
    /// <summary>
    /// Issue entity; every ID-list string uses the form "|4|7|": a leading pipe, then each ID
    /// followed by a pipe, or empty when there are no entries.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(Issue))]
    public class Issue: BaseEntity
    {
        /// <summary>
        /// The strings start empty rather than null because the Add and Remove methods call
        /// Contains and Replace on them directly.
        /// </summary>
        public Issue()
            : base()
        {
            this.Title = String.Empty;
            this.Description = String.Empty;
            this.Tag1 = String.Empty;
            this.Tag2 = String.Empty;
            this.Tag3 = String.Empty;
            this.HierarchyKey = String.Empty;
            this.Repeated = String.Empty;
            this.Components = String.Empty;
            this.AffectedVersions = String.Empty;
            this.Resources = String.Empty;
            this.Watchers = String.Empty;

            // The setters above already built fresh lists, but _watchers has no setter behind it,
            // so it gets its list only here.
            this._components = new List<int>();
            this._affectedVersions = new List<int>();
            this._resources = new List<int>();
            this._watchers = new List<int>();

            Attachments  = new List<IssueAttachment>();

            //Default to visible
            Visibility = 1;
        }

        /// <summary>
        /// Copy constructor: scalar fields are assigned across, while the ID lists and Attachments
        /// get new list objects, so editing the copy's lists leaves the source's lists unchanged.
        /// </summary>
        public Issue(Issue source)
        {
            this._components = new List<int>();
            this._affectedVersions = new List<int>();
            this._resources = new List<int>();
            // Watchers does not reparse its string, so the watcher list is copied straight from
            // the source's list instead.
            this._watchers = new List<int>(source._watchers);

            this.Title = source.Title;
            this.Description = source.Description;
            this.Tag1 = source.Tag1;
            this.Tag2 = source.Tag2;
            this.Tag3 = source.Tag3;
            this.HierarchyKey = source.HierarchyKey;
            this.Repeated = source.Repeated;
            // Each of these three assignments runs PopulateCollection, which replaces the empty
            // list created above with one parsed from the source string.
            this.Components = source.Components;
            this.AffectedVersions = source.AffectedVersions;
            this.Resources = source.Resources;
            this.Watchers = source.Watchers;
            this.ProjectId = source.ProjectId;
            this.MailboxId = source.MailboxId;
            this.ReportedBy = source.ReportedBy;
            this.Creator = source.Creator;
            this.OriginatorType = source.OriginatorType;
            this.OriginatorReply = source.OriginatorReply;
            this.OriginatorData = source.OriginatorData;
            this.OriginatorProcessed = source.OriginatorProcessed;
            this.IsParent = source.IsParent;
            this.ParentIssueId = source.ParentIssueId;
            this.FixedInVersionId = source.FixedInVersionId;
            this.TypeId = source.TypeId;
            this.PriorityId = source.PriorityId;
            this.SeverityId = source.SeverityId;
            this.StatusId = source.StatusId;
            this.ResolutionId = source.ResolutionId;
            this.SLAId = source.SLAId;
            this.SLAStatus = source.SLAStatus;
            this.SLAStatusDate = source.SLAStatusDate;
            this.SLAStatusTimePassed = source.SLAStatusTimePassed;
            this.SLAResolution = source.SLAResolution;
            this.SLAResolutionDate = source.SLAResolutionDate;
            this.Votes = source.Votes;
            this.Points = source.Points;
            this.PercentComplete = source.PercentComplete;
            this.EstimatedHours = source.EstimatedHours;
            this.EstimatedMinutes = source.EstimatedMinutes;
            this.LoggedHours = source.LoggedHours;
            this.LoggedMinutes = source.LoggedMinutes;
            this.StartDate = source.StartDate;
            this.DueDate = source.DueDate;
            this.ResolvedDate = source.ResolvedDate != null ? source.ResolvedDate : null;
            this.ClosedDate = source.ClosedDate != null ? new DateTime?(source.ClosedDate.Value) : null;
     
            this.Id = source.Id;
            this.Active = source.Active;
            this.Archived = source.Archived;
            this.Created = source.Created;
            this.Deleted = source.Deleted;
            this.Errors = source.Errors;
            this.Revised = source.Revised;
            this.Timestamp = source.Timestamp;
            // A new list is built from the source's entries, so adding or removing attachments on
            // the copy does not change the source's list.
            this.Attachments = new List<IssueAttachment>(source.Attachments);
            this.Visibility = source.Visibility;
            this.OrganizationId = source.OrganizationId;
        }

        public int ProjectId { get; set; }
        public int? OrganizationId { get; set; }
        public int ReportedBy { get; set; } //User
        public int Creator { get; set; } //User if logged in
        public int? MailboxId { get; set; }
        public IssueOriginatorType OriginatorType { get; set; }
        public IssueOriginatorReply OriginatorReply { get; set; }
        public string OriginatorData { get; set; }
        public DateTime? OriginatorProcessed { get; set; }
        public bool IsParent { get; set; }
        public int? ParentIssueId { get; set; }
        public string HierarchyKey { get; set; }
        public string Repeated { get; set; }
        public int? FixedInVersionId { get; set; }
        public int TypeId { get; set; }
        public int PriorityId { get; set; }
        public int SeverityId { get; set; }
        public int StatusId { get; set; }
        public int ResolutionId { get; set; }
        //Stats
        public int? SLAId { get; set; }
        public int? SLAStatus { get; set; }
        public int? SLAStatusTimePassed { get; set; }
        public DateTime? SLAStatusDate { get; set; }
        public int? SLAResolution { get; set; }
        public DateTime? SLAResolutionDate { get; set; }

        public List<IssueAttachment> Attachments { get; set; }

        private string _componentsString;
        private List<int> _components;
        /// <summary>
        /// Setting this replaces _affectedVersions with a list parsed from the new value; the
        /// components and resources properties work the same way.
        /// </summary>
        public string AffectedVersions 
        {
            get { return _affectedVersionsString; }
            set
            {
                _affectedVersionsString = value;
                PopulateCollection(value, ref _affectedVersions); 
            }
        }

        private string _affectedVersionsString;
        private List<int> _affectedVersions;
        public string Resources 
        {
            get { return _resourcesString; }
            set
            {
                _resourcesString = value;
                PopulateCollection(value, ref _resources);
            }
        }
        private string _resourcesString;
        private List<int> _resources;
        public string Components 
        {
            get { return _componentsString; }
            set
            {
                _componentsString = value;
                PopulateCollection(value, ref _components);
            }
        }

        /// <summary>
        /// Unlike the other three lists, assigning this string does not rebuild _watchers, and
        /// AddWatcher(string) can append email entries that never appear in that list.
        /// </summary>
        public string Watchers { get; set; }
        
        private List<int> _watchers;

        public int Votes { get; set; }
        public int Points { get; set; }
        public int PercentComplete { get; set; }
        public int EstimatedHours { get; set; }
        public int EstimatedMinutes { get; set; }
        public int LoggedHours { get; set; }
        public int LoggedMinutes { get; set; }
        public int Visibility { get; set; }
        public String Title { get; set; }
        public String Description { get; set; }
        public String Tag1 { get; set; }
        public String Tag2 { get; set; }
        public String Tag3 { get; set; }

        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? ResolvedDate { get; set; }
        public DateTime? ClosedDate { get; set; }

        /// <summary>
        /// A null parent and a parent ID of 0 both count as no parent.
        /// </summary>
        public bool IsSubIssue
        {
            get {
                return ParentIssueId.HasValue && ParentIssueId.Value != 0;
            }
        }

        /// <summary>
        /// Always assigns a fresh list through ref, so empty input leaves an empty list, and
        /// duplicates and entries that convert to 0 are skipped. Example: "|3|5||3|0|" splits into
        /// "3","5","3","0", giving [3,5].
        /// </summary>
        private void PopulateCollection(string values, ref List<int> collection)
        {
            collection = new List<int>();

            //Ensure collections are pipe separated
            if (!values.HasValue())
                return;

            string[] components = values.Split(new char[]{'|'}, StringSplitOptions.RemoveEmptyEntries);

            foreach (string comp in components)
            {
                int id = comp.ToInt();

                if (id != 0 && !collection.Contains(id))
                    collection.Add(id);
            }
        }

        /// <summary>
        /// Assigning the empty string reparses into a new empty list as well.
        /// </summary>
        public void ClearComponents()
        {
            _components.Clear();

            Components = string.Empty;
        }

        /// <summary>
        /// Example: on an empty string, adding 4 sets "|" (which reparses to an empty list) and
        /// then "|4|", which reparses to [4]; adding 7 then gives "|4|7|". Because each assignment
        /// reparses, the list ends up matching the string. Wrapping the ID in pipes keeps 1 from
        /// matching inside "|12|".
        /// </summary>
        public void AddComponent(int id)
        {
            if (!_components.Contains(id))
            {
                _components.Add(id);  

                if (!Components.Contains(String.Format("|{0}|", id)))
                {
                    //Ensure string handles IDs correctly
                    if (!Components.HasValue())
                        Components = "|";

                    Components = Components + id + '|';
                }
            }
        }

        public void AddComponents(List<int> list)
        {
            // Each item goes through AddComponent, so IDs already present are skipped.
            list.ForEach(c => AddComponent(c));
        }

        /// <summary>
        /// Replacing "|4|" with "|" turns "|4|7|" into "|7|". Removing 7 then leaves "|", whose
        /// length of 1 triggers the reset to empty. An ID that is not present leaves the string
        /// unchanged.
        /// </summary>
        public void RemoveComponent(int id)
        {
            _components.Remove(id);

            //Ensure clean removal
            Components = Components.Replace(String.Format("|{0}|", id), "|");

            //Clear string if no collection
            if (Components.Length == 1)
                Components = String.Empty;

        }

        /// <summary>
        /// Returns a copy, so callers cannot change the internal list without going through the Add
        /// and Remove methods.
        /// </summary>
        public List<int> GetComponents()
        {
            return new List<int>(_components);
        }

        /// <summary>
        /// Same pattern as ClearComponents, applied to affected versions.
        /// </summary>
        public void ClearAffectedVersions()
        {
            _affectedVersions.Clear();

            AffectedVersions = string.Empty;
        }

        /// <summary>
        /// Same string-and-list steps as AddComponent; each assignment to AffectedVersions reparses
        /// the list from the string.
        /// </summary>
        public void AddAffectedVersion(int id)
        {
            if (!_affectedVersions.Contains(id))
            {
                _affectedVersions.Add(id);

                if (!AffectedVersions.Contains(String.Format("|{0}|", id)))
                {
                    //Ensure string handles IDs correctly
                    if (!AffectedVersions.HasValue())
                        AffectedVersions = "|";

                    AffectedVersions = AffectedVersions + id + '|';
                }
            }
        }

        public void AddAffectedVersions(List<int> list)
        {
            list.ForEach(v => AddAffectedVersion(v));
        }

        /// <summary>
        /// Same as RemoveComponent: the pipe-wrapped match is collapsed to a single pipe, and a
        /// lone "|" becomes empty.
        /// </summary>
        public void RemoveAffectedVersion(int id)
        {
            _affectedVersions.Remove(id);

            //Ensure clean removal
            AffectedVersions = AffectedVersions.Replace(String.Format("|{0}|", id), "|");

            //Clear string if no collection
            if (AffectedVersions.Length == 1)
                AffectedVersions = String.Empty;

        }

        public List<int> GetAffectedVersions()
        {
            return new List<int>(_affectedVersions);
        }
       

        /// <summary>
        /// Same pattern as ClearComponents, applied to resources.
        /// </summary>
        public void ClearResources()
        {
            _resources.Clear();

            Resources = string.Empty;
        }

        /// <summary>
        /// Same steps as AddComponent, applied to the resources string and list.
        /// </summary>
        public void AddResource(int id)
        {
            if (!_resources.Contains(id))
            {
                _resources.Add(id);

                if (!Resources.Contains(String.Format("|{0}|", id)))
                {
                    //Ensure string handles IDs correctly
                    if (!Resources.HasValue())
                        Resources = "|";

                    Resources = Resources + id + '|';
                }
            }
        }

        public void AddResources(List<int> list)
        {
            list.ForEach(r => AddResource(r));
        }

        /// <summary>
        /// Same removal steps as RemoveComponent, applied to resources.
        /// </summary>
        public void RemoveResource(int id)
        {
            _resources.Remove(id);

            //Ensure clean removal
            Resources = Resources.Replace(String.Format("|{0}|", id), "|");

            //Clear string if no collection
            if (Resources.Length == 1)
                Resources = String.Empty;

        }

        public List<int> GetResources()
        {
            return new List<int>(_resources);
        }

        /// <summary>
        /// The Watchers setter does not reparse, so the list entry added here and the string append
        /// below are the only places the two are kept in step. An ID of 0 is accepted and later
        /// filtered out by GetWatchers.
        /// </summary>
        public void AddWatcher(int id)
        {
            if (!_watchers.Contains(id))
            {
                _watchers.Add(id);

                if (!Watchers.Contains(String.Format("|{0}|", id)))
                {
                    //Ensure string handles IDs correctly
                    if (!Watchers.HasValue())
                        Watchers = "|";

                    Watchers = Watchers + id + '|';
                }
            }
        }

        /// <summary>
        /// Touches only the string, never _watchers. The presence check is a case-insensitive
        /// substring match over the whole string, not a per-entry comparison.
        /// </summary>
        public void AddWatcher(string email)
        {
            if (!Watchers.Contains(email, StringComparison.InvariantCultureIgnoreCase))
            {
                //Ensure string handles IDs correctly
                if (!Watchers.HasValue())
                    Watchers = "|";

                Watchers += email + '|';
            }
        }

        public void AddWatchers(List<int> list)
        {

            // Each ID goes through the int overload of AddWatcher, so duplicates are skipped.
            list.ForEach(w => AddWatcher(w));
        }

        /// <summary>
        /// Edits the list and the string separately, because assigning Watchers does not rebuild
        /// the list.
        /// </summary>
        public void RemoveWatcher(int id)
        {
            _watchers.Remove(id);

            //Ensure clean removal
            Watchers = Watchers.Replace(String.Format("|{0}|", id), "|");

            //Clear string if no collection
            if (Watchers.Length == 1)
                Watchers = String.Empty;

        }

        /// <summary>
        /// String.Replace is case-sensitive here, so the email must match the stored entry's casing
        /// exactly to be removed.
        /// </summary>
        public void RemoveWatcher(string email)
        {
            Watchers = Watchers.Replace(String.Format("|{0}|", email), "|");

            //Clear string if no collection
            if (Watchers.Length == 1)
                Watchers = String.Empty;
         }

        public List<int> GetWatchers()
        {
            //Remove anonymous users
            List<int> watcherCopy = new List<int>(_watchers);
            // 0 entries can be present because AddWatcher(int) does not skip them and the copy
            // constructor copies the list as is.
            watcherCopy.RemoveAll(w => w == 0);
            return watcherCopy;

        }

        /// <summary>
        /// Requires both conditions: the originator data has a value and the originator type
        /// matches the requested type.
        /// </summary>
        public bool HasOriginator(IssueOriginatorType type)
        {

            return OriginatorData.HasValue() && OriginatorType == type;

        }

        /// <summary>
        /// Returns true without checking any field; the edit check below does the same.
        /// </summary>
        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
    }


}
