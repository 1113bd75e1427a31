/*
 * Serves the admin screens for working-day calendars used by SLAs: listing, adding, editing,
 * copying, inline property edits and deletion. Add and Editor render the Calendar partial view
 * with a form that posts to the SaveData path. SaveData rebuilds the calendar's working weekdays
 * and non-working dates from that form, then merges in or replaces dates from an uploaded CSV
 * through ProcessCsvFile before creating or updating. DeleteMessage checks whether any SLA
 * references the calendar to pick its confirmation text, and DeleteAction removes it.
 */
namespace Solvalix.Gemini.Models.Admin
{
    using Solvalix.Foundation.Commons.Extensions;
    using static Solvalix.Gemini.Commons.Constants;
    using Solvalix.Gemini.Commons.Dto;
    using Solvalix.Gemini.Commons.Entity.SLA;
    using Solvalix.Gemini.Infrastructure;
    using Solvalix.Gemini.Infrastructure.Managers;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Web;

    public class RulesSLACalendarModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            return new CalendarAdminModel
            {
                Calendars = new CalendarManager(Controller.IssueManager).GetAll(),
                SLAs = new SLAManager(Controller.IssueManager).GetAll()
            };
        }

        public override string Add()
        {
            // Path is the SaveData URL under the user context's base URL, so the form posts back
            // to SaveData.
            var model = new CalendarModel()
            {
                WorkingDayCalendar = new WorkingDayCalendar(),
                Path = string.Format("{0}configure/RulesSLA/Calendar/SaveData", Controller.UserContext.Url)
            };

            string output = BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/Calendar.cshtml", model);

            return output;
        }

        public override string Editor()
        {
            int id = Controller.Request["Id"].ToInt();

            var manager = new CalendarManager(Controller.IssueManager);

            // Copy mode saves a duplicate and returns "OK" instead of rendering the editor.
            if (Controller.Request["mode"] == "copy")
            {
                CalendarDto cal = manager.Get(id);

                // Id is cleared to 0, the value SaveData also treats as a new calendar, and the
                // Copy resource text is appended to the name before the entity goes to Create.
                cal.Entity.Id = 0;
                cal.Entity.Name += Controller.GetResource(ResourceKeys.Copy);

                manager.Create(cal.Entity);

                return "OK";
            }

            var model = new CalendarModel()
            {
                WorkingDayCalendar = manager.Get(id).Entity,
                Path = string.Format("{0}configure/RulesSLA/Calendar/SaveData", Controller.UserContext.Url)
            };

            string output = BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/Calendar.cshtml", model);

            return output;
        }

        public override object SaveData()
        {
            int id = Controller.Request["id"].ToInt();

            var manager = new CalendarManager(Controller.IssueManager);

            // An id of 0 means a new calendar; otherwise the stored one is loaded and edited in
            // place.
            var cal = id == 0 ? new WorkingDayCalendar() : manager.Get(id).Entity;

            // append-dates is a checkbox that posts "on" when ticked, so any other value or its
            // absence means replace.
            bool appendDates = Controller.Request["append-dates"] == "on";
            cal.Name = Controller.Request["Name"];
            cal.Description = Controller.Request["Description"];

            // DayOfWeek arrives as comma-separated enum names, e.g. "Monday,Tuesday"; Enum.Parse
            // throws on a name it does not know.
            string workingDays = Controller.Request["DayOfWeek"];

            // Clearing first makes the posted set replace the stored one; if the field is missing,
            // the calendar ends with no working days.
            cal.WorkingDays.Clear();

            if (workingDays != null)
            {
                foreach (string item in workingDays.Split(','))
                {
                    cal.WorkingDays.Add((DayOfWeek)Enum.Parse(typeof(DayOfWeek), item));
                }
            }

            // Each comma-separated entry is split on '/' into year, month and day in that order; a
            // non-numeric part makes int.Parse throw.
            string nonWorkingDays = Controller.Request["Dates"];

            cal.NonWorkingDays.Clear();

            if (nonWorkingDays != null)
            {
                foreach (var item in nonWorkingDays.Split(','))
                {
                    int[] parts = item.Split('/').Select(int.Parse).ToArray();

                    cal.NonWorkingDays.Add(new DateTime(parts[0], parts[1], parts[2]));
                }
            }

            if (Controller.Request.Files.Count > 0)
            {
                HttpPostedFileBase file = Controller.Request.Files[0];

                // The CSV runs after the form dates, so with append off its dates replace the ones
                // just read from the form.
                this.ProcessCsvFile(file, cal, appendDates);
            }

            if (id == 0)
            {
                manager.Create(cal);
            }
            else
            {
                manager.Update(cal);
            }

            return "OK";
        }

        private void ProcessCsvFile(HttpPostedFileBase file, WorkingDayCalendar calendar, bool append)
        {
            // An absent or empty upload leaves the calendar untouched, even when append is off.
            if (file == null || file.ContentLength == 0)
            {
                return;
            }

            using (var reader = new StreamReader(file.InputStream))
            {
                try
                {
                    string readData = reader.ReadToEnd();
                    
                    // Line breaks and commas both act as separators, so one date per line and
                    // comma-separated lines both work; the empty entries that CRLF pairs produce
                    // are dropped next.
                    string[] allValues = readData.Replace("\n", ",").Replace("\r", ",").Split(',');

                    string[] nonEmptyValues = allValues.Where(d => d != string.Empty).ToArray();

                    if (!append)
                    {
                        calendar.NonWorkingDays.Clear();
                    }

                    List<string> incorrectDates = new List<string>();

                    foreach (var date in nonEmptyValues)
                    {
                        DateTime parsedDate;

                        // Entries that fail DateTime.TryParse and dates already in the list both
                        // go to incorrectDates.
                        if (DateTime.TryParse(date, out parsedDate) && !calendar.NonWorkingDays.Contains(parsedDate))
                        {
                            calendar.NonWorkingDays.Add(parsedDate);
                        }
                        else
                        {
                            incorrectDates.Add(date);
                        }
                    }

                    if (incorrectDates.Any())
                    {
                        // Rejected entries are only logged at debug level; processing continues
                        // without them.
                        Controller.LogManager.LogDebug("Calendar CSV", "Unable to process the following dates from CSV File " + file.FileName + ":" + incorrectDates.Aggregate((d1, d2) => d1 + ", " + d2));
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and rethrown with its stack trace, so it escapes
                    // SaveData before Create or Update runs.
                    Controller.LogManager.LogError(ex);
                    throw;
                }
            }
        }

        public override string GetProperty(int id, string property)
        {
            // Reads the calendar from the cache rather than through CalendarManager.
            WorkingDayCalendar cal = Controller.Cache.Calendars.Get(id);

            return GetValue(cal, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            WorkingDayCalendar cal = Controller.Cache.Calendars.Get(id);

            // The cached entity is changed, then passed to Update, and the value is read back from
            // the entity Update returns.
            SetValue(cal, property, value);

            CalendarManager manager = new CalendarManager(Controller.IssueManager);

            return GetValue(manager.Update(cal).Entity, property);
        }

        public override string DeleteAction(int id)
        {
            CalendarManager calendarManager = new CalendarManager(Controller.IssueManager);

            // The calendar is loaded first and deleted by the loaded entity's Id.
            CalendarDto cal = calendarManager.Get(id);
            calendarManager.Delete(cal.Entity.Id);
            return "OK";
        }

        public override string DeleteMessage(int id)
        {
            var calendarManager = new CalendarManager(Controller.IssueManager);

            var cal = calendarManager.Get(id).Entity;

            var slas = new SLAManager(calendarManager).GetAll();

            // A calendar counts as in use when any SLA's CalendarId matches; then only an "In Use"
            // notice is returned instead of a delete prompt.
            bool hasSlas = slas.Any(m => m.Entity.CalendarId == id);

            if (hasSlas)
            {
                return "Calendar " + HttpUtility.HtmlEncode(cal.Name) + " In Use";
            }
            else
            {
                return "Delete " + HttpUtility.HtmlEncode(cal.Name) + "?";
            }
        }
    }
}
