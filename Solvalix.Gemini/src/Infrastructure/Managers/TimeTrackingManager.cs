/*
 * Handles time entries logged against issues: it reads, creates, updates and deletes them, and
 * turns them into DTOs. Each change runs the event dispatcher's before-hook, then the data context
 * call, then the after-hook. It then adjusts the parent issue's separate LoggedHours and
 * LoggedMinutes totals, saves the issue and writes an audit entry under the TIME attribute.
 * Convert adds the user's full name and the time type label to each entry.
 * GetWorkingDayHoursMinutes gives the length of a working day in minutes, read from config or
 * defaulted.
 */
using System;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Foundation.Commons.Extensions;
using System.Collections.Generic;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class TimeTrackingManager : BaseManager
    {
        /// <summary>
        /// Built in the constructor with this manager, so they share its cache, user and data
        /// context.
        /// </summary>
        IssueManager _issueManager;
        UserManager _userManager;
        MetaManager _metaManager;

        /// <summary>
        /// Reuses another manager's cache, user context and data context, so both work within the
        /// same request context.
        /// </summary>
        public TimeTrackingManager(BaseManager manager)
            : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {

        }

        public TimeTrackingManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext)
        {
            _issueManager = new IssueManager(this);
            _userManager = new UserManager(this);
            _metaManager = new MetaManager(this);
        }

        /// <summary>
        /// Convert maps a null entity to null, so a missing entry yields null rather than a DTO.
        /// </summary>
        public IssueTimeTrackingDto Get(int Id)
        {
            return Convert(GeminiContext.Issues.GetIssueTimeTracking(Id));
        }

        public List<IssueTimeTrackingDto> GetIssueTimes(int issueId)
        {
            return Convert(GeminiContext.Issues.GetAllIssueTimes(issueId));
        }       

        public IssueTimeTrackingDto Create(IssueTimeTracking entity)
        {
            // The issue is loaded before the entry is saved so its totals can be adjusted
            // afterwards.
            IssueDto issue = _issueManager.Get(entity.IssueId);
            
            // Whatever the before-hook returns replaces the caller's entity and is what gets
            // stored.
            entity = GeminiEventDispatcher.Instance.BeforeCreated(UserContext.User.Entity, entity);

            entity = GeminiContext.Issues.CreateIssueTimeTracking(entity);

            GeminiEventDispatcher.Instance.AfterCreated(UserContext.User.Entity, entity);

            // Hours and minutes are added separately with no carrying: 0h 20m added to an issue at
            // 1h 50m gives 1 hour and 70 minutes.
            issue.Entity.LoggedMinutes += entity.Minutes;
            issue.Entity.LoggedHours += entity.Hours;

            _issueManager.Update(issue.Entity, true);

            //log to audit
            IssueAuditManager issueAuditManager = new IssueAuditManager(this);
            IssueAudit history = issueAuditManager.GetIssueAuditObject(issue.Entity.Id, issue.Entity.ProjectId);

            // The old value is empty because the entry did not exist before.
            issueAuditManager.LogChange(history, ItemAttributeVisibility.TIME, string.Empty, String.Concat(entity.Hours, "h ", entity.Minutes, "m "));           

            return Convert(entity);
        }

        public IssueTimeTrackingDto Update(IssueTimeTracking entity)
        {
            // The stored entry is read before saving, because the totals and the audit both need
            // the old values.
            IssueTimeTracking previous = GeminiContext.Issues.GetIssueTimeTracking(entity.Id);
            IssueDto issue = _issueManager.Get(entity.IssueId);

            entity = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, entity, previous);            

            entity = GeminiContext.Issues.UpdateIssueTimeTracking(entity);

            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, entity, previous);            

            // Only the difference is applied: changing 2h 15m to 1h 45m adds -1 to hours and +30
            // to minutes.
            issue.Entity.LoggedMinutes += entity.Minutes - previous.Minutes;
            issue.Entity.LoggedHours += entity.Hours - previous.Hours;

            _issueManager.Update(issue.Entity, true);            

            //log to audit
            CreateAudit(entity, previous, issue);

            return Convert(entity);
        }

        void CreateAudit(IssueTimeTracking entity, IssueTimeTracking previous, IssueDto issue)
        {
            IssueAuditManager issueAuditManager = new IssueAuditManager(this);

            // Each changed field gets its own audit object and log entry, so one update can write
            // up to four entries.
            if (previous.Hours != entity.Hours || previous.Minutes != entity.Minutes)
            {
                IssueAudit history = issueAuditManager.GetIssueAuditObject(issue.Entity.Id, issue.Entity.ProjectId);
                issueAuditManager.LogChange(history, ItemAttributeVisibility.TIME, string.Concat(previous.Hours, "h ", previous.Minutes, "m "), String.Concat(entity.Hours, "h ", entity.Minutes, "m "));
            }

            if (!string.Equals(previous.Comment, entity.Comment))
            {
                IssueAudit history = issueAuditManager.GetIssueAuditObject(issue.Entity.Id, issue.Entity.ProjectId);
                issueAuditManager.LogChange(history, ItemAttributeVisibility.TIME, previous.Comment, entity.Comment);
            }

            if (previous.TimeTypeId != entity.TimeTypeId)
            {
                IssueAudit history = issueAuditManager.GetIssueAuditObject(issue.Entity.Id, issue.Entity.ProjectId);

                // An entry with no time type is logged as an empty label.
                string previousTime = previous.TimeTypeId.HasValue ?  _metaManager.TimeTypeGet(previous.TimeTypeId.Value).Label: string.Empty;
                string newTime = entity.TimeTypeId.HasValue ? _metaManager.TimeTypeGet(entity.TimeTypeId.Value).Label : string.Empty;

                issueAuditManager.LogChange(history, ItemAttributeVisibility.TIME,
                    previousTime, newTime);
            }

            if (previous.UserId != entity.UserId)
            {
                IssueAudit history = issueAuditManager.GetIssueAuditObject(issue.Entity.Id, issue.Entity.ProjectId);

                // User ids are logged by full name, so the audit shows who the time moved from and
                // to.
                string previousTime = _userManager.Get(previous.UserId).Fullname;
                string newTime = _userManager.Get(entity.UserId).Fullname;

                issueAuditManager.LogChange(history, ItemAttributeVisibility.TIME,
                    previousTime, newTime);
            }
        }

        public void Delete(int Id)
        {
            // The entry is read first, so its issue and amounts are known once the row is gone.
            IssueTimeTrackingDto time = Get(Id);
            IssueDto issue = _issueManager.Get(time.Entity.IssueId);  

            time = Convert(GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, time.Entity));

            GeminiContext.Issues.DeleteIssueTimeTracking(Id);

            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, time.Entity);

            // Subtracts the values returned by the before-hook, not the ones originally read.
            issue.Entity.LoggedMinutes -= time.Entity.Minutes;
            issue.Entity.LoggedHours -= time.Entity.Hours;

            _issueManager.Update(issue.Entity, true); 

            IssueAuditManager issueAuditManager = new IssueAuditManager(this);

            IssueAudit history = issueAuditManager.GetIssueAuditObject(issue.Entity.Id, issue.Entity.ProjectId);

            // The old value includes the entry date, so the deleted entry can be told apart from
            // others of the same length.
            issueAuditManager.LogChange(history, ItemAttributeVisibility.TIME, string.Concat(time.Entity.EntryDate, " - ", time.Entity.Hours, "h ", time.Entity.Minutes, "m "), string.Empty);

            

        }

        public List<IssueTimeTrackingDto> Convert(List<IssueTimeTracking> enteties)
        {
            List<IssueTimeTrackingDto> dtos = new List<IssueTimeTrackingDto>(enteties.Count);
            // Keeps the input order; a null element becomes a null DTO.
            enteties.ForEach(e => dtos.Add(Convert(e)));
            return dtos;
        }

        public IssueTimeTrackingDto Convert(IssueTimeTracking entity)
        {
            if (entity == null) return null;

            // Each entity triggers a user lookup, plus a time type lookup when TimeTypeId is set.
            IssueTimeTrackingDto issueTime = new IssueTimeTrackingDto() { Entity = entity , Fullname = _userManager.Get(entity.UserId).Fullname, TimeType = entity.TimeTypeId == null ? String.Empty : _metaManager.TimeTypeGet(entity.TimeTypeId.Value).Label };

            return issueTime;
        }

        public int GetWorkingDayHoursMinutes()
        {
            // Fallback of 450 minutes, used when no config value is set or it fails to parse.
            int workingDayMinutes = 7*60 + 30; //7 hours 30 minutes; 

            if (UserContext.Config.TimeInWorkingDay != null)
            {
                try
                {
                    // A value such as "08:00" parses to 480 total minutes.
                    TimeSpan timeInWorkingDay = TimeSpan.Parse(UserContext.Config.TimeInWorkingDay);
                    return System.Convert.ToInt32(timeInWorkingDay.TotalMinutes);
                }
                catch (Exception e)
                {
                    // A parse failure is logged without notifying the admin, and control falls
                    // through to the 450-minute default.
                    GeminiApp.LogException(new Exception(e.Message) { Source = "Working Hours in Day" }, notifyAdmin: false);
                }
            }

            return workingDayMinutes;
        }
    }
}
