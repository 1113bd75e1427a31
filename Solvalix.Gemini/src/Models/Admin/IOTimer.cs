/*
 * Drives the admin page for timer apps. It lists each app with its schedule, last run and latest
 * messages, switches apps on or off, edits schedules and clears stored messages. Stored per-app
 * data (last run and JSON message lists) comes from ITimerApps. Schedules are read and written
 * through each job's interval in the global configuration widget store. The on/off state lives in
 * GeminiApp.Config.Plugins. After the state or the schedule changes, AppManager is told to pause,
 * resume or reschedule the job so the running scheduler matches the stored settings.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.TimerJobs;
using Solvalix.Gemini.Commons.Entity;
using Unity;

#pragma warning disable 1591

namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// Adds display strings to the plugin row: a schedule summary, a last-run time in the user's
    /// time zone, and the latest error and debug messages.
    /// </summary>
    public class TimerModel : PluginModel
    {
        public string Schedule { get; set; }
        public string LastRunTime { get; set; }
        public string LastError { get; set; }
        public string LastDebug { get; set; }
    }

    public class AppsTimerModel : BaseAdminModel
    {
        public List<TimerModel> Plugins { get; set; }

        public AppsTimerModel()
        {
            Plugins = new List<TimerModel>();
        }
    }

    /// <summary>
    /// Interval holds a number of minutes, a number of hours, or a cron string, as Type says.
    /// </summary>
    public class TimerEditModel
    {
        public enum IntervalType
        {
            Minutes,
            Hours,
            Cron
        }

        public string Id { get; set; }
        public string Interval { get; set; }
        public IntervalType Type { get; set; }   
    }

    /// <summary>
    /// Payload for the message view. Errors says whether Messages holds the error list or the debug
    /// list.
    /// </summary>
    public class TimerMessageModel{

        public string AppId { get; set; }
        public List<MessageData> Messages { get; set; }
        public bool Errors { get; set; }
    }

    public class AppsTimerModelBuilder : BaseAdminModelBuilder
    {
        /// <summary>
        /// Apps that have never stored anything get a blank TimerApp, so message parsing and
        /// last-run display still get an object.
        /// </summary>
        public override BaseAdminModel GetModel()
        {
            var model = new AppsTimerModel();

            var configWidgetStore = GeminiApp.GeminiContext().GlobalConfigurationWidgetStore;
            var timerApps = GeminiApp.Container.Resolve<Gemini.Contracts.Business.ITimerApps>();

            foreach (var job in AppManager.Instance.GetTimerApps())
            {
                var plugin = new TimerModel();

                var appEntity = timerApps.Get(job.AppGuid);

                if (appEntity == null)
                    appEntity = new TimerApp();

                plugin.GUID = job.AppGuid;
                plugin.Title = job.Name;
                plugin.Description = job.Description;
                // Without a stored run time the row shows "Never Run"; otherwise the time is
                // converted to the viewing user's time zone.
                plugin.LastRunTime = appEntity != null && appEntity.LastRunTime.HasValue ? appEntity.LastRunTime.Value.ToLocal(Controller.UserContext.User.TimeZone).ToString() : "Never Run";

                plugin.Enabled = GeminiApp.Config.Plugins.ContainsKey(job.AppGuid) && GeminiApp.Config.Plugins[job.AppGuid];
                plugin.Schedule = TimerJobHelper.GetSummary(job.GetInterval(configWidgetStore));

                var errors = TimerJobHelper.PareseMessage(appEntity.LastErrorMessage);
                // Only the first parsed message is shown in the list; the full list is opened
                // through Editor.
                plugin.LastError = errors.Count > 0 ? errors[0].ToString(Controller.UserContext.User) : string.Empty;

                var debugs = TimerJobHelper.PareseMessage(appEntity.LastDebugMessage);
                plugin.LastDebug = debugs.Count > 0 ? debugs[0].ToString(Controller.UserContext.User) : string.Empty;

                model.Plugins.Add(plugin);
            }

            model.Plugins.Sort((x, y) => x.Title.CompareTo(y.Title));

            return model;
        }

        public override string GetProperty(int id, string property)
        {
            var guid = Controller.Request["id"];
            return (GeminiApp.Config.Plugins.ContainsKey(guid) && GeminiApp.Config.Plugins[guid]).ToString();
        }

        /// <summary>
        /// Stores the new on/off value in the shared map and saves the whole map, then resumes or
        /// pauses the running job to match.
        /// </summary>
        public override string SaveProperty(int id, string property, string value)
        {
            var guid = Controller.Request["id"];
            GeminiApp.Config.Plugins[guid] = value.ToBool();
            var config = new Gemini.Commons.System.ConfigurationItem()
            {
                SettingId = Gemini.Commons.GeminiConfigurationOption.Plugins.ToString(),
                SettingValue = GeminiApp.Config.Plugins.ToJson()
            };

            var configuration = GeminiApp.Container.Resolve<Gemini.Contracts.IConfiguration>();

            configuration.Update(config);

            if (GeminiApp.Config.Plugins[guid])
                AppManager.Instance.ResumeJob(guid);
            else
                AppManager.Instance.PauseJob(guid);

            if (GeminiApp.Config.Plugins[guid] == false)
                return "No";

            return "Yes";
        }

        /// <summary>
        /// The request flags pick one of three modes: kick=1 runs the app now and returns nothing;
        /// error=1 or debug=1 renders stored messages; otherwise the schedule editor is rendered.
        /// </summary>
        public override string Editor()
        {
            var id = Controller.Request["id"];

            //kick request
            if (Controller.Request["kick"].ToInt() == 1)
            {
                Solvalix.Gemini.Infrastructure.Apps.AppManager.Instance.KickTimerApp(id);

                return string.Empty;
            }

            var configWidgetStore = GeminiApp.GeminiContext().GlobalConfigurationWidgetStore;
            var job = Solvalix.Gemini.Infrastructure.Apps.AppManager.Instance.GetTimerApps().Find(t => string.Compare(t.AppGuid, id, StringComparison.InvariantCultureIgnoreCase) == 0);

            // If both flags are set, error wins and the error list is shown.
            if (Controller.Request["error"].ToInt() == 1 || Controller.Request["debug"].ToInt() == 1)
            {
                //get serialized error or debug list
                var entity = GeminiApp.Container.Resolve<Gemini.Contracts.Business.ITimerApps>().Get(id);

                if (entity == null)
                    return string.Empty;

                var messageModel = new TimerMessageModel();
                messageModel.AppId = id;
                messageModel.Errors = (Controller.Request["error"].ToInt() == 1);
                messageModel.Messages = TimerJobHelper.PareseMessage((Controller.Request["error"].ToInt() == 1) ? entity.LastErrorMessage : entity.LastDebugMessage);

                return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Apps/Editors/TimerMessages.cshtml", messageModel);
            }
            var model = new TimerEditModel();
            model.Id = id;

            // Minutes are checked first, then hours, then cron. For example, minutes 0 and hours 3
            // give Interval "3" with Type Hours; if both are zero, the Quartz cron is turned into
            // the editor's cron format.
            var interval = job.GetInterval(configWidgetStore);

            if (interval.IntervalInMinutes.GetValueOrDefault() > 0)
            {
                model.Interval = interval.IntervalInMinutes.Value.ToString();
                model.Type = TimerEditModel.IntervalType.Minutes;
            }
            else
                if (interval.IntervalInHours.GetValueOrDefault() > 0)
                {
                    model.Interval = interval.IntervalInHours.Value.ToString();
                    model.Type = TimerEditModel.IntervalType.Hours;
                }
                else
                {
                    // Since, we don't support very complex cron statements, easier to use cron even when in textual mode
                    model.Interval = TimeHelper.QuartzToJqueryCron(interval.Cron);
                    model.Type = TimerEditModel.IntervalType.Cron;
                }            

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Apps/Editors/Timer.cshtml", model);
        }

        /// <summary>
        /// Builds a new schedule with just one of minutes, hours or cron set, based on the
        /// "interval" value, which is compared without regard to case.
        /// </summary>
        public override object SaveData()
        {
            var id = Controller.Request["id"];
            var interval = Controller.Request["interval"];
            var intervalValue = Controller.Request["intervalvalue"];

            var configWidgetStore = GeminiApp.GeminiContext().GlobalConfigurationWidgetStore;
            var job = Solvalix.Gemini.Infrastructure.Apps.AppManager.Instance.GetTimerApps().Find(t => string.Compare(t.AppGuid, id, StringComparison.InvariantCultureIgnoreCase) == 0);

            // Convert the ui to cron notation
            var newSchedule = new TimerJobSchedule();

            // For minutes and hours, 5 and 1 are passed to ToInt as its default for the posted
            // number; any other interval value takes the raw cron text.
            if (string.Compare(interval, "minutes", StringComparison.InvariantCultureIgnoreCase) == 0)
                newSchedule.IntervalInMinutes = intervalValue.ToInt(5);
            else
                if (string.Compare(interval, "hours", StringComparison.InvariantCultureIgnoreCase) == 0)
                    newSchedule.IntervalInHours = intervalValue.ToInt(1);
                else
                    newSchedule.Cron = Controller.Request["interval-cron-value"];

            // The schedule records the id of the user who changed it.
            newSchedule.UserId = Controller.UserContext.User.Entity.Id;

            job.SetInterval(configWidgetStore, newSchedule);
            // The job is rescheduled after the new interval is stored, so the scheduler picks up
            // the change.
            Solvalix.Gemini.Infrastructure.Apps.AppManager.Instance.RescheduleJob(job.AppGuid);

            return string.Empty;
        }

        /// <summary>
        /// Clears one message list for the app named by the request's "appid", storing an empty
        /// JSON list; the integer id is ignored. A missing app record does nothing.
        /// </summary>
        public override string DeleteAction(int id)
        {
            var guid = Controller.Request["appid"];
            var errors = Controller.Request["errors"].ToBool();            

            var timerService = GeminiApp.Container.Resolve<Gemini.Contracts.Business.ITimerApps>();

            var entity = timerService.Get(guid);

            if (entity == null)
                return string.Empty;

            // errors=true clears the error list; anything else clears the debug list.
            if (errors)
                entity.LastErrorMessage = new List<MessageData>().ToJson();
            else
                entity.LastDebugMessage = new List<MessageData>().ToJson();

            timerService.Update(entity);

            return string.Empty;
        }
    }
}
