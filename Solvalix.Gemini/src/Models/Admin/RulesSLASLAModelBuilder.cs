/*
 * Administers SLA definitions: listing them, inline property editing, form saves, editors,
 * deletion and resequencing. SLADataModel copies an SLAData and adds four rule-action sets and
 * select lists for time zones and calendars. GetModel builds the list from cached SLAs, attaching
 * each SLA's working-day calendar, its matching rule-action sets and its own time-zone list.
 * GetProperty returns edit values, including option maps written as single-quoted object text for
 * the time-zone and calendar pickers, and SaveProperty and SaveData write values back through
 * SLAManager. The time-zone list is sorted by UTC offset and then by name, with a "None" entry
 * placed first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;

namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// View model around SLAData. The four RulesActions start as empty instances, so views can read
    /// them even when no matching rule set is found.
    /// </summary>
    public class SLADataModel : SLAData
    {
        public RulesActions EntryRulesActions { get; set; }

        public RulesActions PauseRulesActions { get; set; }

        public RulesActions ResumeRulesActions { get; set; }

        public RulesActions StopRulesActions { get; set; }

        public System.Web.Mvc.SelectList TimeZones { get; set; }

        public WorkingDayCalendar WorkingDayCalendar { get; set; }

        public System.Web.Mvc.SelectList Calendars { get; set; }

        /// <summary>
        /// Only the properties assigned here carry over from data; the select lists and the
        /// calendar are filled in later by GetModel, Editor or Add.
        /// </summary>
        public SLADataModel(SLAData data)
        {
            Created = data.Created;
            Description = data.Description;
            EndDayHour = data.EndDayHour;
            EndDayMinute = data.EndDayMinute;
            Id = data.Id;
            Is24x7 = data.Is24x7;
            Name = data.Name;
            Revised = data.Revised;
            Sequence = data.Sequence;
            StartDayHour = data.StartDayHour;
            StartDayMinute = data.StartDayMinute;
            Time = data.Time;
            Timestamp = data.Timestamp;
            EntryRules = data.EntryRules;
            PauseRules = data.PauseRules;
            ResumeRules = data.ResumeRules;
            StopRules = data.StopRules;
            TimeZone = data.TimeZone;
            CalendarId = data.CalendarId;

            EntryRulesActions = new RulesActions();
            PauseRulesActions = new RulesActions();
            ResumeRulesActions = new RulesActions();
            StopRulesActions = new RulesActions();
        }

        /// <summary>
        /// Wraps each SLA in a model and keeps the list order; a null list throws when list.Count
        /// is read.
        /// </summary>
        public static List<SLADataModel> Convert(List<SLAData> list)
        {
            var data = new List<SLADataModel>(list.Count);

            list.ForEach(l =>
            {
                data.Add(new SLADataModel(l));
            });

            return data;
        }
    }

    public class SLAAdminModel : BaseAdminModel
    {
        public List<SLADataModel> SLAs { get; set; }
    }

    /// <summary>
    /// Id and display-name pair, used both as a select-list item and for the time-zone option
    /// string.
    /// </summary>
    public class TimeZoneId
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }
    }

    public class RulesSLASLAModelBuilder : BaseAdminModelBuilder
    {
        /// <summary>
        /// Sorts the system zones by base UTC offset and breaks ties with an ordinal comparison of
        /// DisplayName, so two +01:00 zones are ordered by the character codes of their names.
        /// </summary>
        private List<TimeZoneId> GetTimeZones() 
        {
            var zones = new List<TimeZoneInfo>(TimeZoneInfo.GetSystemTimeZones());
            zones.Sort((left, right) =>                 
            {
                int diff = left.BaseUtcOffset.CompareTo(right.BaseUtcOffset);

                if (diff == 0)
                {
                    return string.CompareOrdinal(left.DisplayName, right.DisplayName);
                }

                return diff;
            });

            List<TimeZoneId> timeZoneIds = new List<TimeZoneId>(zones.Count);

            zones.ForEach(t =>
            {
                timeZoneIds.Add(new TimeZoneId { Id = t.Id, DisplayName = t.DisplayName });
            });

            // "None" with an empty Id goes at index 0, after sorting, so an SLA with no time zone
            // selects it.
            timeZoneIds.Insert(0, new TimeZoneId { Id = string.Empty, DisplayName = "None" });

            return timeZoneIds;
        }

        private List<CalendarDto> GetCalendars()
        {
            var calendarManager = new CalendarManager(Controller.IssueManager);

            // OrderBy on s.Id == 0 sorts false before true, so any calendar with Id 0 goes last;
            // the others are ordered by Name.
            var list = calendarManager.GetAll().OrderBy(s => s.Id == 0).ThenBy(s => s.Name).ToList();
            return list;
        }

        public override BaseAdminModel GetModel()
        {
            var adminModel = new SLAAdminModel();
            
            adminModel.SLAs = SLADataModel.Convert(Controller.Cache.SLA.GetAll());
            
            var calendarManager = new CalendarManager(Controller.IssueManager);
            
            foreach (SLADataModel sla in adminModel.SLAs)
            {
                // A null CalendarId becomes 0 and is looked up as calendar 0; when the lookup
                // returns null, WorkingDayCalendar stays null.
                var calendar = calendarManager.Get(sla.CalendarId.GetValueOrDefault());
                sla.WorkingDayCalendar = calendar != null ? calendar.Entity : null;
            }

            // Only cached rule sets that have an SLAId are candidates. Each of the four rule
            // references below is matched by Id, with null treated as 0, and when nothing matches
            // the empty set from the constructor is kept.
            var rulesActions = Controller.Cache.RulesActions.FindAll(r => r.SLAId.HasValue);

            var timezones = GetTimeZones();
                    
            foreach (SLADataModel sla in adminModel.SLAs)
            {
                var rulesActionsSet = rulesActions.Find(r => r.Id == sla.EntryRules.GetValueOrDefault());
                if (rulesActionsSet != null) { sla.EntryRulesActions = rulesActionsSet; }

                rulesActionsSet = rulesActions.Find(r => r.Id == sla.PauseRules.GetValueOrDefault());
                if (rulesActionsSet != null) { sla.PauseRulesActions = rulesActionsSet; }

                rulesActionsSet = rulesActions.Find(r => r.Id == sla.ResumeRules.GetValueOrDefault());
                if (rulesActionsSet != null) { sla.ResumeRulesActions = rulesActionsSet; }

                rulesActionsSet = rulesActions.Find(r => r.Id == sla.StopRules.GetValueOrDefault());
                if (rulesActionsSet != null) { sla.StopRulesActions = rulesActionsSet; }

                // The zone list is built once, but each SLA gets its own SelectList so that its
                // own TimeZone is preselected.
                sla.TimeZones = new System.Web.Mvc.SelectList(timezones, "Id", "DisplayName", sla.TimeZone);
            }

            return adminModel;
        }

        /// <summary>
        /// Display text per property. Matching is case-sensitive here, Is24x7 uses literal
        /// "No"/"Yes" rather than resources, and Calendar is empty when no calendar is found for
        /// the id (null counts as 0).
        /// </summary>
        protected string GetValue(SLAData entity, string property)
        {
            switch (property)
            {
                case "Is24x7": return !entity.Is24x7 ? "No" : "Yes";
                case "Time": return entity.FormattedTime;
                case "Start": return entity.StartOfDay;
                case "End": return entity.EndOfDay;
                case "TimeZone": return entity.TimeZoneData != null ? entity.TimeZoneData.DisplayName : string.Empty;
                case "Calendar":
                {
                    var calendarManager = new CalendarManager(Controller.IssueManager);

                    var model = calendarManager.Get(entity.CalendarId.GetValueOrDefault());
                    if (model == null)
                    {
                        return string.Empty;
                    }

                    return model.Entity.Name;
                }
            }

            return base.GetValue(entity, property);
        }
        
        /// <summary>
        /// Values for the inline editor. TimeZone and Calendar return the whole option map with a
        /// 'selected' key, for example "{'':'None',...,'selected': ''}" when no time zone is set.
        /// </summary>
        public override string GetProperty(int id, string property)
        {
            var sla = Controller.Cache.SLA.Get(id);

            switch (property)
            {
                case "Is24x7": return sla.Is24x7.ToString();
                case "Time": return sla.FormattedTime3;
                case "TimeZone":
                {
                    var timezones = GetTimeZones();

                    var builder = new StringBuilder("{");

                    foreach (TimeZoneId zone in timezones)
                        builder.AppendFormat("'{0}':'{1}',", zone.Id, zone.DisplayName.Replace("'", "\""));

                    // The doubled brace in the format string yields one closing brace; an SLA
                    // whose TimeZone has no value selects the empty "None" key.
                    builder.AppendFormat("'selected': '{0}'}}", (sla.TimeZone.HasValue() ? sla.TimeZone : string.Empty));

                    return builder.ToString();
                }
                case "Calendar":
                {
                    var calendarManager = new CalendarManager(Controller.IssueManager);

                    var builder = new StringBuilder("{");

                    // Key '0' with the localized None label comes first; SaveProperty turns 0 back
                    // into a null CalendarId.
                    builder.AppendFormat("'0':'{0}',", Controller.GetResource(ResourceKeys.None));

                    foreach (var model in calendarManager.GetAll())
                        builder.AppendFormat("'{0}':'{1}',", model.Entity.Id, model.Entity.Name.Replace("'", "\\'"));

                    // A null CalendarId is formatted as an empty string, giving 'selected': ''.
                    builder.AppendFormat("'selected': '{0}'}}", sla.CalendarId);

                    return builder.ToString();
                }
            }

            return GetValue(sla, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            var sla = Controller.Cache.SLA.Get(id);

            switch (property)
            {
                case "Time":
                    // The text is converted to a number of minutes by DateHelper.GetMinutes.
                    sla.Time = DateHelper.GetMinutes(value);
                    break;

                case "Start":
                    // GetHourMinute gives the hour at index 0 and the minute at index 1; End
                    // reuses the same variable.
                    var timeParts = DateHelper.GetHourMinute(value);
                    sla.StartDayHour = timeParts[0];
                    sla.StartDayMinute = timeParts[1];
                    break;

                case "End":
                    timeParts = DateHelper.GetHourMinute(value);
                    sla.EndDayHour = timeParts[0];
                    sla.EndDayMinute = timeParts[1];
                    break;

                case "Calendar":
                    int calendarId;
                    // Non-numeric text leaves the calendar unchanged; 0 or a negative number
                    // clears it and a positive number sets it.
                    if (int.TryParse(value, out calendarId))
                    {
                        if (calendarId > 0)
                        {
                            sla.CalendarId = calendarId;
                        }
                        else
                        {
                            sla.CalendarId = null;
                        }
                    }
                    break;

                default:
                    SetValue(sla, property, value);
                    break;
            }

            // The SLA is persisted by SLAManager.Update, and the display text of the stored entity
            // is returned.
            var slaManager = new SLAManager(Controller.IssueManager);
            
            return GetValue(slaManager.Update(sla).Entity, property);
        }

        /// <summary>
        /// Form save; id 0 creates a new SLA. Time is always parsed, but start, end, time zone and
        /// calendar are read only for SLAs that are not 24x7. A 24x7 SLA has its TimeZone cleared
        /// while its start, end and calendar keep their old values.
        /// </summary>
        public override object SaveData()
        {
            int id = Controller.Request["id"].ToInt();

            var slaManager = new SLAManager(Controller.IssueManager);
            
            SLAData sla;

            if (id == 0)
            {
                sla = new SLAData();
            }
            else
            {
                sla = slaManager.Get(id).Entity;
            }

            sla.Name = Controller.Request["Name"];
            sla.Description = Controller.Request["Description"];
            sla.Is24x7 = Controller.Request["Is24x7"].ToBool();
            sla.Time = DateHelper.GetMinutes(Controller.Request["Time"]);            

            if (!sla.Is24x7)
            {
                int[] time = DateHelper.GetHourMinute(Controller.Request["StartOfDay"]);
                sla.StartDayHour = time[0];
                sla.StartDayMinute = time[1];

                time = DateHelper.GetHourMinute(Controller.Request["EndOfDay"]);
                sla.EndDayHour = time[0];
                sla.EndDayMinute = time[1];

                sla.TimeZone = Controller.Request["Timezone"];

                sla.CalendarId = Controller.Request["Calendar"].ToInt();

                // A posted calendar of 0 is stored as null, so "no calendar" is kept as null
                // rather than 0.
                if (sla.CalendarId == 0 && sla.CalendarId != null)
                {
                    sla.CalendarId = null;
                }
            }
            else
            {
                sla.TimeZone = null;
            }
            
            if (id == 0)
            {
                slaManager.Create(sla);
            }
            else
            {
                slaManager.Update(sla);
            }

            // Returns "OK" on success, where the queue builder's SaveData returns an empty string.
            return "OK";
        }

        /// <summary>
        /// Loads the SLA through SLAManager and preselects its time zone and its calendar, with
        /// null mapped to 0.
        /// </summary>
        public override string Editor()
        {
            var id = Controller.Request["Id"].ToInt();

            var slaManager = new SLAManager(Controller.IssueManager);
            var dto = slaManager.Get(id);

            var sla = new SLADataModel(dto.Entity)
            {
                TimeZones = new System.Web.Mvc.SelectList(GetTimeZones(), "Id", "DisplayName", dto.Entity.TimeZone),
                Calendars = new System.Web.Mvc.SelectList(GetCalendars(), "Id", "Name", dto.Entity.CalendarId.GetValueOrDefault())
            };

            var content = BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/SLA.cshtml", sla);
            return content;
        }

        public override string Add()
        {
            // A new SLA preselects the configured default time-zone Id and calendar 0.
            var sla = new SLADataModel(new SLAData())
            {
                TimeZones = new System.Web.Mvc.SelectList(GetTimeZones(), "Id", "DisplayName", Controller.Config.DefaultTimeZoneId.Id),
                Calendars = new System.Web.Mvc.SelectList(GetCalendars(), "Id", "Name", 0)
            };
            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/SLA.cshtml", sla);
        }

        public override string DeleteMessage(int id)
        {            
            var slaManager = new SLAManager(Controller.IssueManager);
            var sla = slaManager.Get(id);
            return string.Format("Delete {0}?", sla.Entity.Name);
        }

        public override string DeleteAction(int id)
        {
            var slaManager = new SLAManager(Controller.IssueManager);
            // The SLA is fetched first, and its entity's Id is passed to Delete.
            var sla = slaManager.Get(id);
            slaManager.Delete(sla.Entity.Id);
            return string.Empty;
        }

        /// <summary>
        /// Passes every SLA entity from the context, SLAManager.Update as the save step and a
        /// setter for Sequence to the base Resequence, which assigns the order.
        /// </summary>
        public override string Resequence()
        {
            var slaManager = new SLAManager(Controller.IssueManager);
            var entities = Controller.GeminiContext.SLAs.GetAll();

            return Resequence(entities, slaManager.Update, (entity, sequence) =>  { entity.Sequence = sequence; });
        }
    }
}
