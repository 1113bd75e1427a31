/*
 * Drains the messages stored for this web node and acts on each one on every timer tick. Run reads
 * all entries for the node's GUID. Entries keyed "cache" carry a cache key as their value, and the
 * matching cache on issueManager is invalidated. The other entries are grouped by key, and each
 * key is used as a type name whose instance receives all of its group's values in one call. After
 * that every fetched entry id is deleted and older data is cleared, so a message is handled once;
 * the schedule asks for a run every five seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Infrastructure.TimerJobs;


namespace Solvalix.Gemini.Infrastructure.Apps
{
    /// <summary>
    /// The GUID attribute reuses APPID, so the registration identifier and the public constant
    /// cannot drift apart.
    /// </summary>
    [AppNameAttribute("Web Node Worker")]
    [AppTypeAttribute(AppTypeEnum.System)]
    [AppGuidAttribute(APPID)]
    [AppDescriptionAttribute("Web Node Worker")]
    public class WebNodeWorker : TimerJob
    {
        public const string APPID = "9382B193-C3F4-4CBF-A2DE-0499FC690091";

        #region ITimerJob Members
        /// <summary>
        /// Returns false without reading or deleting anything when the node has no GUID. Otherwise
        /// it returns true, including when no messages were found.
        /// </summary>
        public override bool Run(IssueManager issueManager)
        {
            if (GeminiApp.GUID.IsEmpty())
            {
                return false;
            }

            // The same webNodes instance is used both to read the messages here and to delete them
            // at the end.
            IWebNodes webNodes = GeminiApp.GetWebNode();

            List<Commons.Entity.WebNodeData> data = webNodes.GetWebNodeData(GeminiApp.GUID);

            // With no messages there is no invalidation, no job and no DeleteOldData call on this
            // tick.
            if (data.Count > 0)
            {
                // Cache messages are separated first so their key is not treated as a job type
                // name in the grouping below. This list is kept because their ids still have to be
                // deleted.
                List<Commons.Entity.WebNodeData> caches = data.FindAll(w => w.Key.Equals("cache", StringComparison.InvariantCultureIgnoreCase));

                if (caches.Count > 0)
                {
                    // Removing them from data leaves only job messages for the grouping step.
                    data.RemoveAll(w => w.Key.Equals("cache", StringComparison.InvariantCultureIgnoreCase));

                    foreach (var cache in caches)
                    {
                        // Every entry kept by the filter lowers to exactly "cache", so each of
                        // them passes this check.
                        string key = cache.Key.ToLower();

                        if (key == "cache")
                        {
                            // The value is compared with each cache's key in turn, ignoring case,
                            // and only the first match is invalidated. For example, a value equal
                            // to the Users cache key invalidates just the Users cache and nothing
                            // else.
                            if (issueManager.Cache.Components.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.Components.Invalidate();
                            }
                            else if (issueManager.Cache.CustomFields.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.CustomFields.Invalidate();
                            }
                            else if (issueManager.Cache.Meta.StatusCacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.Meta.StatusInvalidate();
                            }
                            else if (issueManager.Cache.Meta.LinkTypeCacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.Meta.LinkTypeInvalidate();
                            }
                            else if (issueManager.Cache.Meta.PriorityCacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.Meta.PriorityInvalidate();
                            }
                            else if (issueManager.Cache.Meta.ResolutionCacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.Meta.ResolutionInvalidate();
                            }
                            else if (issueManager.Cache.Meta.SeverityCacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.Meta.SeverityInvalidate();
                            }
                            else if (issueManager.Cache.Meta.TestTypeCacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.Meta.TestTypeInvalidate();
                            }
                            else if (issueManager.Cache.Meta.TimeTypeCacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.Meta.TimeTypeInvalidate();
                            }
                            else if (issueManager.Cache.Meta.TypeCacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.Meta.TypeInvalidate();
                            }
                            else if (issueManager.Cache.NavigationCards.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.NavigationCards.Invalidate();
                            }
                            else if (issueManager.Cache.Permissions.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.Permissions.Invalidate();
                            }
                            else if (issueManager.Cache.ReportPermissions.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.ReportPermissions.Invalidate();
                            }
                            else if (issueManager.Cache.ProjectDefaultValues.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.ProjectDefaultValues.Invalidate();
                            }
                            else if (issueManager.Cache.ProjectGroups.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.ProjectGroups.Invalidate();
                            }
                            else if (issueManager.Cache.ProjectLabels.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.ProjectLabels.Invalidate();
                            }
                            else if (issueManager.Cache.Projects.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.Projects.Invalidate();
                            }
                            else if (issueManager.Cache.ProjectTemplates.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.ProjectTemplates.Invalidate();
                            }
                            else if (issueManager.Cache.SharedViews.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.SharedViews.Invalidate();
                            }
                            else if (issueManager.Cache.Users.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.Users.Invalidate();
                            }
                            else if (issueManager.Cache.Versions.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.Versions.Invalidate();
                            }
                            else if (issueManager.Cache.SLA.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.SLA.Invalidate();
                            }
                            else if (issueManager.Cache.RulesActions.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.RulesActions.Invalidate();
                            }
                            else if (issueManager.Cache.Calendars.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.Calendars.Invalidate();
                            }
                            else if (issueManager.Cache.Organizations.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.Organizations.Invalidate();
                            }
                            else if (issueManager.Cache.TemplateContentCache.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.TemplateContentCache.Invalidate();
                            }
                            else if (issueManager.Cache.TranslationContents.CacheKey.Equals(cache.Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                issueManager.Cache.TranslationContents.Invalidate();
                            }
                            else
                            {
                                // An unmatched value is only logged. Its message is still deleted
                                // below with all the others.
                                LogDebugMessage("Cannot find cache key: " + cache.Value);
                            }
                        }
                    }
                }

                // Grouping uses the default case-sensitive string comparer, so keys that differ
                // only in case form separate groups. For example, the entries (Key "X", Value "a")
                // and (Key "X", Value "b") become one group X with values [a, b], which gives one
                // job instance and one Run call.
                var data2 = 
                    from i in data
                    group i by i.Key into g
                    select new {Key = g.Key, Values = g.ToList()};

                //Process other IGeminiJob objects
                foreach (var item in data2)
                {
                    // The message key is used as a type name, and a null assembly name makes
                    // Activator look in the calling assembly. A key naming a type that cannot be
                    // found or created is logged and skipped, and its messages are still deleted
                    // below with the rest.
                    IGeminiJob job = null;
                    try
                    {
                        job = Activator.CreateInstance(null, item.Key).Unwrap() as IGeminiJob;
                    }
                    catch (Exception ex)
                    {
                        LogException(ex);
                    }

                    // The as cast also gives null when the created type does not implement
                    // IGeminiJob, so such keys are logged and skipped here as well.
                    if (job == null)
                    {
                        LogException(new ArgumentException("Cannot use {0} as Gemini job".FormatWith(item.Key)));
                        continue;
                    }

                    // Values are passed in the order GetWebNodeData returned them. If the job's
                    // Run throws, the exception leaves this method before the delete step, so none
                    // of this tick's messages are removed and the next tick reads them again.
                    job.Run(issueManager, item.Values.Select(v => v.Value).ToList());
                }

                // After RemoveAll, data no longer holds the cache entries, so their ids are added
                // back from caches. Together the two lists cover every entry fetched at the start.
                List<int> idsToDelete = data.Select(m => m.Id).ToList();

                idsToDelete.AddRange(caches.Select(c => c.Id));

                // Once data was non-empty at the start, this list holds at least one id, so the
                // delete call runs on every tick that found messages.
                if (idsToDelete.Count > 0)
                {
                    webNodes.DeleteWebNodeData(idsToDelete);
                }

                // Runs after the targeted delete on each tick that found messages. What counts as
                // old is decided inside the web node store.
                webNodes.DeleteOldData();
            }

            return true;
        }

        /// <summary>
        /// The class holds no state beyond the constant, so there is nothing to release on
        /// shutdown.
        /// </summary>
        public override void Shutdown()
        {

        }

        public override TimerJobSchedule GetInterval(IGlobalConfigurationWidgetStore dataStore)
        {
            // The interval is fixed at five seconds and does not depend on the configuration store
            // passed in. A message posted for this node is therefore picked up on the next tick.
            return new TimerJobSchedule()
            {
                IntervalInSeconds = 5
            };
        }
        #endregion
    }
}
