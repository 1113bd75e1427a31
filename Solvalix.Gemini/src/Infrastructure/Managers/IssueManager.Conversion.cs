/*
 * Turns issue entities into IssueDto view objects: it looks up labels and images for status,
 * priority, severity, type and resolution, joins the names of components, resources and affected
 * versions into display strings, and works out how much SLA time is left. The private Convert does
 * all of this. The public overloads first gather each issue's comments, attachments, time entries
 * and custom field data, either current or as of a date, and pass them in. The list overload
 * fetches this data in batches of 400 ids. Existing issues that have been converted are stored in
 * the shared _issues dictionary. GetSlaBreach reads the SLATimeLeftMinutes that Convert sets and
 * walks through working time to estimate when the SLA is or was breached.
 */
using Solvalix.Foundation.Commons.Core;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Search;
using Solvalix.Gemini.Infrastructure.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class IssueManager : BaseManager
    {
		#region Private
        // Issue Converter
        private IssueDto Convert(Issue entity, List<IssueComment> comments, List<IssueAttachment> attachments, List<IssueTimeTracking> timeEntries, List<CustomFieldData> customFields, List<Solvalix.Gemini.Commons.Entity.SLA.SLAData> slas, DateTime? asOf)
        {
            var status = _metaManager.StatusGet(entity.StatusId); // get status entity
            var priority = _metaManager.PriorityGet(entity.PriorityId); // get priority entity
            var severity = _metaManager.SeverityGet(entity.SeverityId); // get severity entity
            var type = _metaManager.TypeGet(entity.TypeId); // get type entity
            var resolution = _metaManager.ResolutionGet(entity.ResolutionId); // resolution entity
            // A card Id of 0 means there is no card, so an empty sequence is used. A null result
            // from the card manager is also replaced with an empty sequence, so the Find below
            // never runs on null.
            var navCard = UserContext.Card.Id == 0 ? new WorkspaceIssueSequence() : _cardManager.GetSequencedIssues(UserContext.Card);
            if (navCard == null)
            {
                navCard = new WorkspaceIssueSequence();
            }
            // seq is null when the issue is not in the card's sequence, and then Sequence is left
            // unset further down.
            var seq = navCard.Sequence.Find(s => s.Key == entity.Id);
            var project = _projectManager.Get(entity.ProjectId);

            var issueDto = new IssueDto
            {
                Entity = entity,
                Project = project.Entity,
                Status = status.Entity.Label,
                StatusImage = status.FullImagePath,
                Resolution = resolution.Label,
                Type = type.Entity.Label,
                TypeImage = type.FullImagePath,
                Priority = priority.Entity.Label,
                PriorityImage = priority.FullImagePath,
                Severity = severity.Entity.Label,
                SeverityImage = severity.FullImagePath,
            };

            // FixedInVersionId is nullable. The lifted comparison is false for null, so no version
            // lookup happens when it has no value.
            if (entity.FixedInVersionId > 0)
                issueDto.FixedInVersion = _versionManager.Get(entity.FixedInVersionId.Value).Entity.Name;

            issueDto.Reporter =_userManager.Get(entity.ReportedBy).Fullname;
            
            // The reporter's name is reused when Creator is 0 or is the same user as the reporter.
            // This saves a second user lookup.
            if (entity.Creator != entity.ReportedBy && entity.Creator != 0)

                issueDto.Creator = _userManager.Get(entity.Creator).Fullname;

            else

                issueDto.Creator = issueDto.Reporter;

            issueDto.AsOf = asOf;

            if (entity.OrganizationId != null)
            {
                var organization = _organizationManager.Get(entity.OrganizationId.Value);
                if (organization != null)
                    issueDto.Organization = organization;
            }

            issueDto.IsClosed = status.Entity.IsFinal;
            issueDto.IsResolved = resolution.IsResolved;

            if (seq != null)
            {
                issueDto.Sequence = seq.Value;
            }

            ConvertDates(entity);

            // These dates are converted to the user's time zone in place on the entity, which is
            // the same object exposed as issueDto.Entity.
            entity.ClosedDate = entity.ClosedDate.ToLocal(UserContext.User.TimeZone);
            entity.ResolvedDate = entity.ResolvedDate.ToLocal(UserContext.User.TimeZone);

            var state = Cache.ProjectGroups.Get(entity.Visibility);
            if (state != null)
                issueDto.Visibility = state.Name;

            entity.AddComponents(issueDto.GetCollectionIds(entity.Components));
            entity.AddAffectedVersions(issueDto.GetCollectionIds(entity.AffectedVersions));
            entity.AddResources(issueDto.GetCollectionIds(entity.Resources));
            entity.AddWatchers(issueDto.GetCollectionIds(entity.Watchers));

            // GET COMPONENTS
            var sb = new StringBuilder();

            // Component ids are resolved through the cache. Any id with no cache entry is skipped
            // silently.
            foreach (var id in entity.GetComponents())
            {
                var component = Cache.Components.Get(id);

                if (component != null)
                    issueDto.Components.Add(new ComponentDto(component, project));
            }

            // Sorting happens before the join, so ComponentNames follows the same order as the
            // Components collection.
            issueDto.Components.Sort();

            foreach (var comp in issueDto.Components)
            {
                sb.Append(comp.Entity.Name);
                sb.Append(", ");
            }

            // This trims the trailing separator. For example, "Api, Web, " becomes "Api, Web".
            // With no components the builder is empty and the result is "".
            if (sb.Length > 0)
                sb.Remove(sb.Length - 2, 2);

            issueDto.ComponentNames = sb.ToString();
         
            // GET RESOURCES
            sb = new StringBuilder();

            // Resource ids that the user manager cannot resolve are dropped. The names are then
            // sorted and joined with the same trailing-separator trim used for components.
            foreach (var resource in entity.GetResources())
            {
                var u = _userManager.Get(resource);

                if (u != null)
                    issueDto.Resources.Add(new IssueResourceDto(u));
            }

            issueDto.Resources.Sort();

            foreach (var resource in issueDto.Resources)
            {
                sb.Append(resource.User.Fullname);
                sb.Append(", ");
            }

            if (sb.Length > 0)
                sb.Remove(sb.Length - 2, 2);

            issueDto.ResourceNames = sb.ToString();
          
            // GET AFFECTED VERSIONS
            sb = new StringBuilder();
            // Affected versions go into a local list. Only their joined names are kept on the DTO.
            var affectedVersions = new List<VersionDto>();

            foreach (var version in entity.GetAffectedVersions())
            {
                var v = _versionManager.Get(version);

                if (v != null)
                    affectedVersions.Add(v);
            }

            affectedVersions.Sort();

            foreach (var v in affectedVersions)
            {
                sb.Append(v.Entity.Name);
                sb.Append(", ");
            }

            if (sb.Length > 0)
                sb.Remove(sb.Length - 2, 2);

            issueDto.AffectedVersionNumbers = sb.ToString();

            // Every attachment passed in is converted and added. The light path passes an empty
            // shared list, so it adds none.
            attachments.ForEach(a => {

                issueDto.Attachments.Add(Convert(a));
            });

            issueDto.Watchers = GetWatchersDto(entity);
            issueDto.TimeEntries = GetTimeEntriesDto(timeEntries);

            issueDto.CustomFields = _customFieldManager.GetCustomFieldsDto(issueDto, customFields);

            issueDto.Comments = GetCommentsDto(issueDto, comments);

            // Only saved issues are cached. The first DTO stored for an id is kept, and later
            // conversions of the same id do not replace it.
            if (entity.IsExisting && !_issues.ContainsKey(entity.Id))
            {
                _issues.Add(entity.Id, issueDto);
            }             

            //https://nhibernate.jira.com/browse/NH-3643
            var session = new SessionManager().GetSession();

            // Eviction runs after every DTO field has been built from these rows. It detaches them
            // from the current session.
            comments.ForEach(c => session.Evict(c));
            attachments.ForEach(c => session.Evict(c));
            timeEntries.ForEach(c => session.Evict(c));
            customFields.ForEach(c => session.Evict(c));

            // The SLA fields stay unset when the issue has no SLA.
            if (issueDto.Entity.SLAId != null)
            {
                // The SLA is looked up in the list passed in, not queried. An id missing from that
                // list gives SLATimeLeftMinutes 0.
                var sla = slas.Find(s => s.Id == entity.SLAId.Value);

                if (sla != null)
                {
                    issueDto.SLA = sla;
                    issueDto.SlaStatusCode = issueDto.Entity.SLAStatus;

                    Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar calendar = null;
                    // A non-24x7 SLA with no CalendarId looks up calendar id 0 in the cache. A
                    // 24x7 SLA with no calendar id uses the built-in 24x7 calendar.
                    if (sla.CalendarId > 0 || !sla.Is24x7)
                    {
                        calendar = Cache.Calendars.Get(sla.CalendarId.GetValueOrDefault());
                    }
                    else if (sla.Is24x7)
                    {
                        calendar = CalendarManager.Get247Calendar().Entity;
                    }

                    var totalSlaMinutes = sla.Time;

                    // Paused and Breached SLAs use only the stored elapsed minutes, with no live
                    // clock. For example, Time 480 with 500 minutes passed gives -20.
                    switch (entity.SLAStatus)
                    {
                        case IssueSLAStatus.Paused:
                        case IssueSLAStatus.Breached:
                            issueDto.SLATimeLeftMinutes = totalSlaMinutes - entity.SLAStatusTimePassed.GetValueOrDefault();
                            break;
                        
                        default:
                            // calc time diff
                            var tz = sla.TimeZoneData;

                            DateTime slaStarted, now;

                            if (tz == null || sla.Is24x7)
                            {
                                // The clock starts at SLAStatusDate when it is set, otherwise at
                                // Created. On this path Created is used as is.
                                slaStarted = entity.SLAStatusDate == null ? entity.Created : entity.SLAStatusDate.Value.ToLocal(UserContext.User.TimeZone);
                            }
                            else
                            {
                                // When the SLA has its own zone, Created is treated as user-local
                                // time, converted to UTC, and then shifted into the SLA's zone so
                                // both ends of the interval share one zone.
                                slaStarted = entity.SLAStatusDate == null ? entity.Created.ToUtc(UserContext.User.TimeZone).ToLocal(tz) : entity.SLAStatusDate.Value.ToLocal(tz);
                            }

                            // "Now" uses the user's zone when the SLA has no zone of its own or is
                            // 24x7, matching the zone of the start above.
                            now = DateTime.UtcNow.ToLocal((tz == null || sla.Is24x7) ? UserContext.User.TimeZone : tz);

                            // With no calendar, no days are treated as non-working.
                            var calendarDays = calendar == null ? new List<DateTime>() : calendar.CombinedNonWorkingDays;

                            // Time left is the budget minus the business minutes from the start to
                            // now, minus minutes stored from earlier running periods. For example,
                            // 480 - 120 - 60 gives 300.
                            issueDto.SLATimeLeftMinutes = (totalSlaMinutes - DateHelper.BusinessMinutesBetween(slaStarted, now, sla.StartDayHour, sla.StartDayMinute, sla.EndDayHour, sla.EndDayMinute, sla.Is24x7, calendarDays.ToArray()))
                                                            - entity.SLAStatusTimePassed.GetValueOrDefault();

                            // Outside SLA hours, the status code gets the out-of-hours prefix. A
                            // null status stays null.
                            if (DateHelper.IsInHours(sla, calendarDays) == false)
                                issueDto.SlaStatusCode = issueDto.Entity.SLAStatus == null ? null : Constants.SLAStatusOutHoursClock + issueDto.Entity.SLAStatus;
                               
                            break;
                    }
                }
                else
                {
                    issueDto.SLATimeLeftMinutes = 0;
                }

                // The magnitude is split into parts and the sign is added separately. So -90 and
                // +90 share the same day/hour/minute parts and differ only in their leading "-" or
                // "+".
                var d = DateHelper.GetDaysHoursMinutes(Math.Abs(issueDto.SLATimeLeftMinutes.GetValueOrDefault()));
                issueDto.SLATimeLeftFull = String.Format("{3}{0}d {1}h {2}m", d[0], d[1], d[2], issueDto.SLATimeLeftMinutes.GetValueOrDefault() < 0 ? "-" : "+");

            }        

            return issueDto;
        }
        #endregion

        /// <summary>
        /// Returns null when the DTO has no SLA. A positive time left is walked forward to a future
        /// breach moment, a negative one backward to when the breach happened, and 0 returns the
        /// current time. Convert must have set SLATimeLeftMinutes first.
        /// </summary>
        public DateTime? GetSlaBreach(Solvalix.Gemini.Commons.Entity.SLA.SLAData sla, IssueDto dto, Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar calendar)
        {
            if (dto.Entity.SLAId == null)
                return null;

            // Now is taken in the SLA's zone, or in the user's zone when the SLA has none. This
            // matches the zone Convert used.
            var now = sla.TimeZoneData == null ? DateTime.UtcNow.ToLocal(UserContext.User.TimeZone) : DateTime.UtcNow.ToLocal(sla.TimeZoneData);

            var timeLeftMinutes = dto.SLATimeLeftMinutes.GetValueOrDefault();

            var calendarDays = calendar == null ? new DateTime[] {} : calendar.CombinedNonWorkingDays.ToArray();

            if (timeLeftMinutes > 0)
            {
                while (timeLeftMinutes > 0)
                {
                    // Each pass jumps the remaining minutes in clock time and counts how many of
                    // them are business minutes. Only those are subtracted. For example, with
                    // hours 09:00–17:00 and 60 minutes left at 16:30, the first pass counts 30 and
                    // snaps to 09:00 the next day. The second pass lands at 09:30.
                    var potential = now.AddMinutes(timeLeftMinutes);

                    var diff = DateHelper.BusinessMinutesBetween(now, potential, sla.StartDayHour, sla.StartDayMinute, sla.EndDayHour, sla.EndDayMinute, sla.Is24x7, calendarDays);

                    if (sla.Is24x7 == false) // For 24x7 we dont have to worry about non working hours
                    {
                        // A landing point at or after the end of the day moves to the next day's
                        // start. One before the start moves to the same day's start.
                        if (potential.Hour > sla.EndDayHour ||
                            (potential.Hour == sla.EndDayHour && potential.Minute >= sla.EndDayMinute)) //after end of working day
                        {
                            var next = potential.AddDays(1);
                            potential = new DateTime(next.Year, next.Month, next.Day, sla.StartDayHour, sla.StartDayMinute, 0);
                        }
                        else if (potential.Hour < sla.StartDayHour ||
                            (potential.Hour == sla.StartDayHour && potential.Minute < sla.StartDayMinute)) //before start of working day
                        {
                            potential = new DateTime(potential.Year, potential.Month, potential.Day, sla.StartDayHour, sla.StartDayMinute, 0);
                        }
                    }

                    now = potential;

                    // Only business minutes are subtracted, so time skipped outside working hours
                    // does not use up the budget.
                    timeLeftMinutes = timeLeftMinutes - diff;
                }
            }
            else if (timeLeftMinutes < 0)
            {
                // This mirrors the forward walk. The negative remainder is moved back in clock
                // time, and the business minutes covered are added back until it reaches zero or
                // above.
                while (timeLeftMinutes < 0)
                {
                    //work backward to find out when SLA was breached
                    var potential = now.AddMinutes(timeLeftMinutes);

                    var diff = DateHelper.BusinessMinutesBetween(potential, now, sla.StartDayHour, sla.StartDayMinute, sla.EndDayHour, sla.EndDayMinute, sla.Is24x7, calendarDays);

                    if (sla.Is24x7 == false) // For 24x7 we dont have to worry about non working hours
                    {
                        // Walking backward, a point after the end of the day snaps to that day's
                        // end. A point before the start snaps to the previous day's end.
                        if (potential.Hour > sla.EndDayHour ||
                            (potential.Hour == sla.EndDayHour && potential.Minute >= sla.EndDayMinute)) //after end of working day
                        {
                            potential = new DateTime(potential.Year, potential.Month, potential.Day, sla.EndDayHour, sla.EndDayMinute, 0);
                        }
                        else if (potential.Hour < sla.StartDayHour ||
                            (potential.Hour == sla.StartDayHour && potential.Minute < sla.StartDayMinute)) //before start of working day
                        {
                            var prev = potential.AddDays(-1);
                            potential = new DateTime(prev.Year, prev.Month, prev.Day, sla.EndDayHour, sla.EndDayMinute, 0);
                        }
                    }

                    now = potential;

                    timeLeftMinutes = timeLeftMinutes + diff;
                }
            }

            // now holds the last snapped position, which is the estimated breach moment.
            return now;
        }

        // Convert for single issue
        public IssueDto Convert(Issue entity, string asOf)
        {
            if (entity == null)
                return null;

            // A string that does not parse to a date falls back to converting the current state.
            var dt = asOf.GetDateForString();

            if (dt == null)
                return Convert(entity);

            // An Id of 0 means an unsaved issue. It gets empty lists and no queries. The as-of
            // queries load each collection as it was at that date.
            var comments = entity.Id == 0 ? new List<IssueComment>() : GeminiContext.IssueComments.GetAllLazy(entity.Id, dt.Value);
            var attachments = entity.Id == 0 ? new List<IssueAttachment>() : GeminiContext.Issues.GetAllIssueAttachmentsLazy(entity.Id, dt.Value);
            var timeEntries = entity.Id == 0 ? new List<IssueTimeTracking>() : GeminiContext.Issues.GetAllIssueTimesLazy(entity.Id, dt.Value);
            var customFields = entity.Id == 0 ? new List<CustomFieldData>() : GeminiContext.CustomFields.GetAllIssueCustomFieldsLazy(entity.Id, dt.Value);

            // Each result is copied into a new List so the private Convert can iterate and evict
            // over concrete lists.
            return Convert(entity, new List<IssueComment>(comments), new List<IssueAttachment>(attachments), new List<IssueTimeTracking>(timeEntries), new List<CustomFieldData>(customFields), Cache.SLA.GetAll(), dt);
        }

        // Convert for single issue
        public IssueDto Convert(Issue entity)
        {
            if (entity == null)
                return null;

            // Same as the dated overload, but it loads the current comments, attachments, times
            // and custom fields.
            var comments = entity.Id == 0 ? new List<IssueComment>() : GeminiContext.IssueComments.GetAllLazy(entity.Id);
            var attachments = entity.Id == 0 ? new List<IssueAttachment>() : GeminiContext.Issues.GetAllIssueAttachmentsLazy(entity.Id);
            var timeEntries = entity.Id == 0 ? new List<IssueTimeTracking>() : GeminiContext.Issues.GetAllIssueTimesLazy(entity.Id);
            var customFields = entity.Id == 0 ? new List<CustomFieldData>() : GeminiContext.CustomFields.GetAllIssueCustomFieldsLazy(entity.Id);

            return Convert(entity, new List<IssueComment>(comments), new List<IssueAttachment>(attachments), new List<IssueTimeTracking>(timeEntries), new List<CustomFieldData>(customFields), Cache.SLA.GetAll(), null);
        }

        // Convert for multiple issues
        public List<IssueDto> Convert(List<Issue> issues, bool light)
        {
            return Convert(issues, light, null);
        }        

        // Convert for multiple issues
        public List<IssueDto> Convert(List<Issue> issues, bool light, DateTime? asOf)
        {
            // The light mode skips all child queries. Every issue shares the same empty lists, so
            // its DTO has no comments, attachments, time entries or custom field data. SLAs are
            // read from the cache once for the whole list.
            if (!light)
                return Convert(issues, asOf);

            var dtos = new List<IssueDto>(issues.Count);
            var comments = new List<IssueComment>();
            var attachments = new List<IssueAttachment>();
            var timeEntries = new List<IssueTimeTracking>();
            var customFields = new List<CustomFieldData>();
            var slas = Cache.SLA.GetAll();

            issues.ForEach(i =>
            {
                dtos.Add(Convert(i, comments, attachments, timeEntries, customFields, slas, asOf));
            });

            return dtos;
        }

        public List<IssueDto> Convert(List<Issue> issues)
        {
            // A null as-of date means the current state of the child data.
            return Convert(issues, (DateTime?)null);
        }

        public List<IssueDto> Convert(List<Issue> issues, DateTime? asOf)
        {
            var dtos = new List<IssueDto>(issues.Count);
            // The capacities assume about three children per issue. They are only a preallocation
            // hint.
            var comments = new List<IssueComment>(issues.Count * 3);
            var attachments = new List<IssueAttachment>(issues.Count * 3);
            var sourceFiles = new List<SourceControlFile>(issues.Count * 3);
            var timeEntries = new List<IssueTimeTracking>(issues.Count * 3);
            var customFields = new List<CustomFieldData>(issues.Count*3);

            // Ensure less load on server
            int offset = 0;
            // Ids are sent in batches of 400. For example, 1000 issues give batches 0–399, 400–799
            // and 800–999, after which offset reaches 1200 and the loop ends.
            int take = 400;
            var slas = Cache.SLA.GetAll();
            while (offset < issues.Count)
            {
                var ids = new List<int>(take);
                // The same bounds are used again below, so each batch converts exactly the issues
                // whose ids it queried.
                for (int i = offset; i < issues.Count && i - offset < take; i++)
                {
                    ids.Add(issues[i].Id);
                }
                if (ids.Count > 0)
                {
                    var subComments = GeminiContext.IssueComments.GetAllLazy(ids, asOf);
                    var subAttachments = GeminiContext.Issues.GetAllIssueAttachmentsLazy(ids, asOf);
                    var subTimes = GeminiContext.Issues.GetAllIssueTimesLazy(ids, asOf);
                    var subCustoms = GeminiContext.CustomFields.GetAllIssueCustomFieldsLazy(ids, asOf);

                    comments.AddRange(subComments);
                    attachments.AddRange(subAttachments);
                    timeEntries.AddRange(subTimes);
                    customFields.AddRange(subCustoms);

                    for (int i = offset; i < issues.Count && i - offset < take; i++)
                    {
                        var issue = issues[i];
                        // FindAll builds a fresh list per issue, so each conversion sees and
                        // evicts only that issue's rows.
                        dtos.Add(Convert(issue,
                           comments.FindAll(c => c.IssueId == issue.Id),
                           attachments.FindAll(a => a.IssueId == issue.Id),
                           timeEntries.FindAll(t => t.IssueId == issue.Id),
                           customFields.FindAll(c => c.IssueId == issue.Id),
                           slas,
                           asOf
                           ));
                    }
                    // The lists are cleared after each batch, so FindAll scans only the current
                    // batch's rows.
                    comments.Clear();
                    attachments.Clear();
                    sourceFiles.Clear();
                    timeEntries.Clear();
                    customFields.Clear();
                }
                offset += take;
            }
            return dtos;
        }
    };
};
