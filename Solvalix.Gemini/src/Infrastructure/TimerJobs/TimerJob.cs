/*
 * Runs plugin timer jobs under Quartz and keeps a run record for each app. TimerJobManager is the
 * Quartz job. It creates the job from the type in the job data, then uses a database transaction
 * on the app's TimerApp record to decide whether this node may run it. A shared set in AppManager
 * stops a second run inside the same process, and then Run is called with a system-account
 * IssueManager. Jobs collect debug and error messages in memory, newest first, and the manager
 * merges them into the stored JSON history, capped at 20 entries each.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using NHibernate;
using Quartz;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using AppManager = Solvalix.Gemini.Infrastructure.Apps.AppManager;

namespace Solvalix.Gemini.Infrastructure.TimerJobs
{
    public class TimerJobHelper
    {
        /// <summary>
        /// Builds a readable schedule description by checking minutes first, then hours, then the
        /// cron expression; IntervalInSeconds is never consulted. For example, 0 minutes and 2
        /// hours gives "Every 2 hours".
        /// </summary>
        public static string GetSummary(TimerJobSchedule schedule)
        {
            if (schedule.IntervalInMinutes.GetValueOrDefault() > 0)
            {
                return string.Format("Every {0} minutes", schedule.IntervalInMinutes.Value);
            }
            if (schedule.IntervalInHours.GetValueOrDefault() > 0)
            {
                return string.Format("Every {0} hours", schedule.IntervalInHours.Value);
            }
            else
            {
                // Any exception from parsing or summarising the cron text becomes the returned
                // summary instead of propagating, so callers always get a string.
                try
                {
                    return TimeHelper.GetFormattedQuartzSummary(new CronExpression(schedule.Cron).GetExpressionSummary());
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
        }

        /// <summary>
        /// Turns the stored JSON history back into a list and never returns null. A null result and
        /// any parse failure both give an empty list, so Execute can insert new messages into it
        /// directly.
        /// </summary>
        public static List<MessageData> PareseMessage(string data)
        {
            try
            {
                var errmsg = data.FromJson<List<MessageData>>();
                if (errmsg == null)
                {
                    errmsg = new List<MessageData>();
                }
                return errmsg;
            }
            catch
            {
                return new List<MessageData>();
            }
        }
    }

    /// <summary>
    /// Holds either a cron expression or an interval. Each non-default constructor sets only one of
    /// them, and GetSummary decides which applies by which interval is positive.
    /// </summary>
    public class TimerJobSchedule
    {
        public string Cron { get; set; }
        public int? IntervalInMinutes { get; set; }
        public int? IntervalInHours { get; set; }
        public int? IntervalInSeconds { get; set; }
        public int UserId { get; set; }

        public TimerJobSchedule()
        {
        }

        public TimerJobSchedule(string cron)
        {
            Cron = cron;
        }

        public TimerJobSchedule(int minutes)
        {
            IntervalInMinutes = minutes;
        }
    }

    /// <summary>
    /// One timestamped log entry; this is the element type serialized into the stored debug and
    /// error history.
    /// </summary>
    public class MessageData
    {
        public string Message { get; set; }
        public DateTime Created { get; set; }

        public MessageData() : this(string.Empty)
        {
        }

        public MessageData(string message)
        {
            Message = message;
            // Timestamps are taken in UTC, and ToString(UserDto) converts them to the user's time
            // zone for display.
            Created = DateTime.UtcNow;
        }

        public MessageData(Exception ex)
        {
            // The stack trace is appended only when present, so an exception that was never thrown
            // yields only its message and source.
            if (string.IsNullOrEmpty(ex.StackTrace))
            {
                Message = string.Format("{0} {1} {2}", ex.Message, Environment.NewLine, ex.Source);
            }
            else
            {
                Message = string.Format("{0} {1} {2} {3} {4}", ex.Message, Environment.NewLine, ex.Source, Environment.NewLine, ex.StackTrace);
            }

            Created = DateTime.UtcNow;
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}", Created, Message);
        }

        public string ToString(UserDto user)
        {
            return string.Format("{0} - {1}", Created.ToLocal(user.TimeZone), Message);
        }
    }

    /// <summary>
    /// Base for plugin timer jobs. Subclasses supply Run, Shutdown and the schedule, and inherit
    /// the in-memory message lists that Execute persists after each run.
    /// </summary>
    public abstract class TimerJob : ITimerJob
    {
        public List<MessageData> DebugMessages { get; set; }

        public List<MessageData> ErrorMessages { get; set; }

        public TimerJob()
        {
            // A capacity of 20 matches the cap that Execute applies when it trims the stored
            // history.
            DebugMessages = new List<MessageData>(20);
            ErrorMessages = new List<MessageData>(20);

            // Identity comes from App2Attribute subclasses on the concrete type, inherited ones
            // included. If one kind of attribute appears more than once, the last one enumerated
            // wins.
            var atts = GetType().GetCustomAttributes(typeof(App2Attribute), true);

            foreach (App2Attribute a in atts)
            {
                switch (a)
                {
                    case AppGuidAttribute _:
                        AppGuid = a.Value;
                        break;
                    case AppDescriptionAttribute _:
                        Description = a.Value;
                        break;
                    case AppNameAttribute _:
                        Name = a.Value;
                        break;
                }
            }
        }

        public abstract bool Run(IssueManager issueManager);

        public abstract void Shutdown();

        public abstract TimerJobSchedule GetInterval(Contracts.Business.IGlobalConfigurationWidgetStore dataStore);


        public virtual void SetInterval(Contracts.Business.IGlobalConfigurationWidgetStore dataStore, TimerJobSchedule schedule)
        {
            // Schedules are stored keyed by AppGuid, so the attribute-derived guid must already be
            // set when this is called.
            dataStore.Save(this.AppGuid, schedule);
        }


        /// <summary>
        /// The default test does nothing and reports success with an empty log.
        /// </summary>
        public virtual bool Test(IssueManager issueManager, out string log)
        {
            log = string.Empty;
            return true;
        }

        #region helpers

        public string AppGuid { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }

        public string GetUrl(BaseManager manager)
        {
            return manager.UserContext.Url;
        }

        public void LogDebugMessage(string message)
        {
            try
            {
                // Inserting at index 0 keeps the newest entry first, the same order Execute uses
                // when it merges into the stored history.
                DebugMessages.Insert(0, new MessageData(message));

                // The message is always kept in memory, but it is written to the log manager only
                // in scheduler debug mode. Failures are swallowed so that logging cannot break a
                // run.
                if (GeminiApp.Config.SchedulerDebugMode)
                {
                    GeminiApp.LogManager().LogDebug(Name, message);
                }
            }
            catch
            {
            }
        }

        public void LogException(Exception ex)
        {
            try
            {
                // Unlike debug messages, errors are always both kept in memory and sent to the log
                // manager.
                ErrorMessages.Insert(0, new MessageData(ex));

                GeminiApp.LogManager().LogError(ex, Name);
            }
            catch
            {
            }
        }

        #endregion helpers
    }

    /// <summary>
    /// DisallowConcurrentExecution keeps Quartz from running two instances of this job at once for
    /// the same job key within one scheduler.
    /// </summary>
    [DisallowConcurrentExecution]
    public class TimerJobManager : IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            // The job key name is the app guid. It is used for the plugin lookup, the TimerApp
            // record and the in-process guard.
            string appGuid = context.JobDetail.Key.Name;

            // Apart from the product update worker and one hard-coded app id, a job runs only when
            // its guid is present and enabled in the plugin configuration.
            if (appGuid != ProductUpdateWorker.APPID && appGuid != "9382B193-C3F4-4CBF-A2DE-0499FC690091")
            {
                if (!GeminiApp.Config.Plugins.ContainsKey(appGuid) || !GeminiApp.Config.Plugins[appGuid])
                {
                    return Task.CompletedTask; /*this timer job is not active in this instance (plugin was disabled)*/
                }
            }

            try
            {
                TimerApp timerApp = null;
                Contracts.Business.ITimerApps timerAppsStore = null;

                var type = context.MergedJobDataMap["job"] as Type;
                // The job type is stored in the data map as a System.Type, and a fresh instance is
                // created for each execution, so a TimerJob's message lists start empty every run.
                var timerJob = (ITimerJob)Activator.CreateInstance(type);

                // The hard-coded app id skips all record keeping: no transaction, no TimerApp
                // record and no in-process guard. For that id timerApp stays null, so the post-run
                // update is also skipped.
                if (appGuid != "9382B193-C3F4-4CBF-A2DE-0499FC690091")
                {
                    //another instance (url pinged) or quartz could also update the timer app run count - use DB as sync
                    ISession session = new SessionManager().GetSession();
                    var tran = session.BeginTransaction();

                    timerAppsStore = GeminiApp.Container.Resolve<Contracts.Business.ITimerApps>();
                    timerApp = timerAppsStore.Get(appGuid);

                    if (timerApp == null)
                    {
                        //insert a record applicable to Gemini
                        timerApp = new TimerApp();
                        timerApp.AppId = appGuid;

                        try
                        {
                            timerApp = timerAppsStore.Create(timerApp); /*insert if the record doesn't yet*/
                        }
                        catch (Exception ex)
                        {
                            // When the insert fails, the transaction is rolled back and the
                            // session closed before returning. The outer finally block still runs
                            // after that return.
                            tran.RollbackSafe();

                            try
                            {
                                new SessionManager().CloseSession();
                            }
                            catch { }

                            GeminiApp.LogException(ex, false, "Error creating timer app DB record");

                            return Task.CompletedTask;
                        }
                    }

                    var nextJob = context.NextFireTimeUtc;

                    try
                    {
                        bool updateForceRun = false;

                        var kick = false;

                        // A kick is signalled only by the key's presence; its value is never read.
                        if (context.MergedJobDataMap.ContainsKey("kick"))
                        {
                            kick = true;
                        }

                        if (!kick)
                        {
                            if (timerApp.LastRunTime.HasValue)
                            {
                                // This limit holds for every non-kicked run: a last run 40 seconds
                                // ago means this fire is skipped, whatever the schedule says.
                                if ((DateTime.UtcNow - timerApp.LastRunTime.Value).TotalMinutes < 1) /*app was run less than 1 minute ago - skip. This is a hard limit*/
                                {
                                    return Task.CompletedTask;
                                }
                            }

                            if (timerApp.Status == TimerApp.RunStatus.Running)
                            {
                                //App is running - only run it again if it has been stuck in "running" state for more than 10 minutes
                                var lastTime = DateTime.UtcNow;
                                if (timerApp.LastRunTime != null)
                                    lastTime = timerApp.LastRunTime.Value;
                                if ((DateTime.UtcNow - lastTime).TotalMinutes < 10) /*App is running - skip*/
                                {
                                    return Task.CompletedTask;
                                }

                                // A record stuck in Running for 10 minutes or more is treated as
                                // abandoned, and the force flag is passed to UpdateCheckStatus.
                                updateForceRun = true;
                            }
                            else if (nextJob.HasValue) /*default timer apps have no custom settings, skip check*/
                            {
                                // Only interval-based schedules (empty cron) with a previous run
                                // get this check. For example, with the next fire in 30 minutes
                                // and the last run 10 minutes ago, 10 is less than 29, so this
                                // fire is skipped as too early.
                                if (timerApp.LastRunTime.HasValue && appGuid != ProductUpdateWorker.APPID && timerJob.GetInterval(GeminiApp.GeminiContext().GlobalConfigurationWidgetStore).Cron.IsEmpty())
                                {
                                    var minutes = (nextJob.Value - DateTime.UtcNow).TotalMinutes;

                                    if ((DateTime.UtcNow - timerApp.LastRunTime.Value).TotalMinutes < (minutes - 1))
                                    {
                                        return Task.CompletedTask;
                                    }
                                }
                            }

                            // Claims the run by stamping the time, this node's GUID and Running
                            // status on the record before the job starts.
                            timerApp.LastRunTime = DateTime.UtcNow;
                            timerApp.NextRunTime = nextJob.HasValue ? nextJob.Value.UtcDateTime : (DateTime?)null;
                            timerApp.NodeId = GeminiApp.GUID;
                            timerApp.Status = TimerApp.RunStatus.Running;
                        }

                        if (kick) //force it to happen now
                        {
                            timerApp.LastRunTime = DateTime.UtcNow;
                            timerApp.NextRunTime = nextJob.HasValue ? nextJob.Value.UtcDateTime : (DateTime?)null;
                            timerApp.NodeId = GeminiApp.GUID;
                            timerApp.Status = TimerApp.RunStatus.Running;

                            // A kicked run retries the conditional update once a second. After 20
                            // failed attempts it passes the force flag, and the loop keeps going
                            // until an update succeeds.
                            int wait = 0;

                            while (!timerAppsStore.UpdateCheckStatus(timerApp, updateForceRun) /*Update fails because the record is updated during the time I was trying to save*/)
                            {
                                Thread.Sleep(1000);
                                wait++;

                                if (wait >= 20) //after 20 secs force it.
                                {
                                    updateForceRun = true;
                                }
                            }
                        }
                        else
                        {
                            // A normal run gives up after the first failed update, because the
                            // record was changed in the meantime.
                            if (!timerAppsStore.UpdateCheckStatus(timerApp, updateForceRun) /*Update fails because the record is updated during the time I was trying to save!*/)
                                return Task.CompletedTask;
                        }
                    }
                    finally
                    {
                        // Commit runs on every path out of the try block, including the early
                        // returns above, so the transaction does not stay open.
                        tran.Commit(); /*releases the lock*/
                    }

                    bool locked = false;

                    try
                    {
                        // The shared set is locked with Monitor, so checking for the guid and
                        // adding it happen as one step for the threads of this process.
                        Monitor.Enter(Apps.AppManager.Instance._executingTimerApps, ref locked);

                        //App must be running in another instance - skip
                        if (Apps.AppManager.Instance._executingTimerApps.Contains(appGuid))
                        {
                            return Task.CompletedTask; /*This timer app is executing in another instance*/
                        }

                        Apps.AppManager.Instance._executingTimerApps.Add(appGuid);
                    }
                    finally
                    {
                        if (locked)
                        {
                            Monitor.Exit(Apps.AppManager.Instance._executingTimerApps);
                        }
                    }
                }

                var issueManager = GeminiApp.GetManager<IssueManager>(GeminiApp.GetSystemAccount());

                // The run uses the system account, the configured URL and a permissions manager
                // built from all types, permission sets and organizations.
                issueManager.UserContext.Url = GeminiApp.Config.Url; /*important - otherwise links will be full qualified with localhost */

                issueManager.UserContext.PermissionsManager = new PermissionsManager(issueManager.UserContext.User, new MetaManager(issueManager).TypeGetAll(), new PermissionSetManager(issueManager).GetAll(),
                    new OrganizationManager(issueManager).GetAll(), issueManager.UserContext.Config.HelpDeskModeGroup, false, true); /*important - need all perms available*/

                try
                {
                    // Exceptions from Run are recorded in the job's error list and logged, and
                    // record keeping then continues as normal.
                    timerJob.Run(issueManager);
                }
                catch (Exception ex)
                {

                    try
                    {
                        new SessionManager().CloseSession();
                        timerJob.ErrorMessages.Insert(0, new MessageData(ex));
                    }
                    catch { }

                    GeminiApp.LogException(ex, false, timerJob.Name);
                }

                // Merges newest first: the run's messages go ahead of the stored ones, and the
                // list is cut to 20. For example, 5 new errors plus 18 stored gives 23, which is
                // trimmed to the 20 newest.
                if (timerApp != null)
                {
                    timerApp.Status = TimerApp.RunStatus.Idle;

                    //messages
                    var errors = TimerJobHelper.PareseMessage(timerApp.LastErrorMessage);
                    errors.InsertRange(0, timerJob.ErrorMessages);

                    if (errors.Count > 20)
                    {
                        errors.RemoveRange(20, errors.Count - 20);
                    }
                    timerApp.LastErrorMessage = errors.ToJson();

                    var debugs = TimerJobHelper.PareseMessage(timerApp.LastDebugMessage);
                    debugs.InsertRange(0, timerJob.DebugMessages);

                    if (debugs.Count > 20)
                    {
                        debugs.RemoveRange(20, debugs.Count - 20);
                    }
                    timerApp.LastDebugMessage = debugs.ToJson();

                    timerAppsStore.Update(timerApp);
                }

                issueManager.Cache.Dispose();
            }
            catch (Exception ex)
            {
                // Outside debug mode a ThreadAbortException is not logged; every other exception
                // is.
                if (GeminiApp.Config.SchedulerDebugMode || !(ex is ThreadAbortException)) //weird exception - ignore
                {
                    GeminiApp.LogException(ex, false, "Timer App Error");
                }

                try
                {
                    // This best-effort reset keeps a failure that happens after the record was
                    // marked Running from leaving it Running until the 10-minute override.
                    var timerAppsStore = GeminiApp.Container.Resolve<Contracts.Business.ITimerApps>();
                    var timerApp = timerAppsStore.Get(appGuid);

                    if (timerApp != null && timerApp.Status == TimerApp.RunStatus.Running)
                    {
                        timerApp.Status = TimerApp.RunStatus.Idle;
                        timerAppsStore.Update(timerApp);
                    }
                }
                catch { }
            }
            finally
            {
                // Runs whichever way the try block was left: it takes the guid out of the shared
                // set under the same lock and then closes the session.
                bool locked = false;

                try
                {
                    Monitor.Enter(AppManager.Instance._executingTimerApps, ref locked);

                    if (AppManager.Instance._executingTimerApps.Contains(appGuid))
                    {
                        AppManager.Instance._executingTimerApps.Remove(appGuid);
                    }
                }
                finally
                {
                    if (locked)
                    {
                        Monitor.Exit(AppManager.Instance._executingTimerApps);
                    }
                }

                new SessionManager().CloseSession();
            }

            return Task.CompletedTask; /*Finished*/
        }
    }
}
