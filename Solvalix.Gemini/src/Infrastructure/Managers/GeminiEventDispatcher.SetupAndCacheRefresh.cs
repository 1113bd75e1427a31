/*
 * Maintains the dispatcher's plugin registry and keeps cached lookup data consistent after
 * administrative changes. A private constructor creates the empty plugin dictionary and attaches a
 * RefreshCache overload to each after-change event it lists. Each handler resolves a disposable
 * ICacheContainer, invalidates the cache section the event affects, and sends that section's cache
 * key to every other web node with this node's GUID attached. Navigation cards are cleared through
 * a separate retrying helper, and edits to issue types, priorities, statuses or severities also
 * reinitialise ScriptManager. Create builds one listener instance from a type and copies its app
 * metadata attributes onto it.
 */
using System;
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Foundation.Data;
using System.Threading;
using Unity;
using Version = Solvalix.Gemini.Commons.Entity.Version;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    /// <summary>
    /// The event handler for Gemini based events such as issue created
    /// </summary>
    /// <remarks>
    /// This class is a singleton and has a list of all plugins listening for event hooks
    /// </remarks>
    public sealed partial class GeminiEventDispatcher
    {
        /// <summary>
        /// Builds a listener through the type's parameterless constructor, then copies metadata
        /// from its attributes. Activator throws if no usable constructor exists, and the cast
        /// throws InvalidCastException if the type does not implement IGeminiListener. For a type
        /// marked only with an AppNameAttribute of "Mail", the result has Name "Mail" and keeps its
        /// constructor-set AppGuid and Description.
        /// </summary>
        private IGeminiListener Create(Type t)
        {
            var obj = (IGeminiListener)Activator.CreateInstance(t);

            // The filter argument returns only attributes assignable to App2Attribute, and passing
            // true includes ones inherited from base types. Any other attribute kind is skipped.
            // If one kind appears more than once, the last in enumeration order overwrites the
            // others.
            foreach (object o in t.GetCustomAttributes(typeof(App2Attribute), true))
            {
                if (o is AppGuidAttribute)
                {
                    obj.AppGuid = ((AppGuidAttribute)o).Value;
                }
                else if (o is AppDescriptionAttribute)
                {
                    obj.Description = ((AppDescriptionAttribute)o).Value;
                }
                else if (o is AppNameAttribute)
                {
                    obj.Name = ((AppNameAttribute)o).Value;
                }
            }

            return obj;
        }

        private List<Pair<string, Action<IGeminiContext, object>>> _subscriptions = new List<Pair<string, Action<IGeminiContext, object>>>();

        /// <summary>
        /// Private, so only code inside the class can create the singleton the remarks describe,
        /// and the handlers are attached exactly once for that instance. For each event, the
        /// compiler picks the RefreshCache overload whose parameter type matches the event's
        /// argument type.
        /// </summary>
        private GeminiEventDispatcher()
        {
            // Starts as an empty registry, so lookups made before any plugin is registered find
            // nothing rather than failing on null.
            LoadedPlugins = new Dictionary<string, IGeminiListener>();

            // For issues, only deletion is wired here, because issue creates and updates do not
            // change the cached lookup sections. Each other entity kind subscribes to its created,
            // updated and deleted events.
            AfterIssueDeletedEvent += RefreshCache;

            AfterUserUpdatedEvent += RefreshCache;
            AfterUserCreatedEvent += RefreshCache;

            AfterProjectCreatedEvent += RefreshCache;
            AfterProjectUpdatedEvent += RefreshCache;
            AfterProjectDeletedEvent += RefreshCache;

            AfterVersionCreatedEvent += RefreshCache;
            AfterVersionUpdatedEvent += RefreshCache;
            AfterVersionDeletedEvent += RefreshCache;

            AfterCustomFieldCreatedEvent += RefreshCache;
            AfterCustomFieldUpdatedEvent += RefreshCache;
            AfterCustomFieldDeletedEvent += RefreshCache;

            AfterNavigationCardCreatedEvent += RefreshCache;
            AfterNavigationCardUpdatedEvent += RefreshCache;
            AfterNavigationCardDeletedEvent += RefreshCache;

            AfterProjectLabelCreatedEvent += RefreshCache;
            AfterProjectLabelUpdatedEvent += RefreshCache;
            AfterProjectLabelDeletedEvent += RefreshCache;

            AfterProjectTemplateCreatedEvent += RefreshCache;
            AfterProjectTemplateUpdatedEvent += RefreshCache;
            AfterProjectTemplateDeletedEvent += RefreshCache;

            AfterIssueTypeCreatedEvent += RefreshCache;
            AfterIssueTypeUpdatedEvent += RefreshCache;
            AfterIssueTypeDeletedEvent += RefreshCache;

            AfterIssuePriorityCreatedEvent += RefreshCache;
            AfterIssuePriorityUpdatedEvent += RefreshCache;
            AfterIssuePriorityDeletedEvent += RefreshCache;

            AfterIssueStatusCreatedEvent += RefreshCache;
            AfterIssueStatusUpdatedEvent += RefreshCache;
            AfterIssueStatusDeletedEvent += RefreshCache;

            AfterIssueSeverityCreatedEvent += RefreshCache;
            AfterIssueSeverityUpdatedEvent += RefreshCache;
            AfterIssueSeverityDeletedEvent += RefreshCache;

            AfterIssueResolutionCreatedEvent += RefreshCache;
            AfterIssueResolutionUpdatedEvent += RefreshCache;
            AfterIssueResolutionDeletedEvent += RefreshCache;

            AfterTestTypeCreatedEvent += RefreshCache;
            AfterTestTypeUpdatedEvent += RefreshCache;
            AfterTestTypeDeletedEvent += RefreshCache;

            AfterLinkTypeCreatedEvent += RefreshCache;
            AfterLinkTypeUpdatedEvent += RefreshCache;
            AfterLinkTypeDeletedEvent += RefreshCache;
            
            AfterTimeTypeCreatedEvent += RefreshCache;
            AfterTimeTypeUpdatedEvent += RefreshCache;
            AfterTimeTypeDeletedEvent += RefreshCache;

            AfterSharedViewCreatedEvent += RefreshCache;
            AfterSharedViewUpdatedEvent += RefreshCache;
            AfterSharedViewDeletedEvent += RefreshCache;

            AfterComponentCreatedEvent += RefreshCache;
            AfterComponentUpdatedEvent += RefreshCache;
            AfterComponentDeletedEvent += RefreshCache;

            AfterProjectGroupCreatedEvent += RefreshCache;
            AfterProjectGroupUpdatedEvent += RefreshCache;
            AfterProjectGroupDeletedEvent += RefreshCache;

            AfterOrganizationCreatedEvent += RefreshCache;
            AfterOrganizationUpdatedEvent += RefreshCache;
            AfterOrganizationDeletedEvent += RefreshCache;

            AfterRulesActionsCreatedEvent += RefreshCache;
            AfterRulesActionsUpdatedEvent += RefreshCache;
            AfterRulesActionsDeletedEvent += RefreshCache;

            AfterSLACreatedEvent += RefreshCache;
            AfterSLAUpdatedEvent += RefreshCache;
            AfterSLADeletedEvent += RefreshCache;

            AfterWorkingDayCalendarCreatedEvent += RefreshCache;
            AfterWorkingDayCalendarUpdatedEvent += RefreshCache;
            AfterWorkingDayCalendarDeletedEvent += RefreshCache;

            AfterPermissionSetCreatedEvent += RefreshCache;
            AfterPermissionSetUpdatedEvent += RefreshCache;
            AfterPermissionSetDeletedEvent += RefreshCache;

            AfterReportPermissionCreatedEvent += RefreshCache;
            AfterReportPermissionUpdatedEvent += RefreshCache;
            AfterReportPermissionDeletedEvent += RefreshCache;

            AfterTemplatedContentCreatedEvent += RefreshCache;
            AfterTemplatedContentUpdatedEvent += RefreshCache;
            AfterTemplatedContentDeletedEvent += RefreshCache;
        }

        /// <summary>
        /// Clears the navigation card cache and retries up to ten times when invalidation throws.
        /// It resolves its own container, so callers can use it alongside their own container
        /// scope. After the tenth failure the loop just ends. No exception reaches the caller, and
        /// the only trace is the logged errors.
        /// </summary>
        private void RefreshNavigationCards()
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                for (var i = 0; i < 10; i++)
                {
                    try
                    {
                        container.NavigationCards.Invalidate();
                        // Leaving the loop here is what stops a successful invalidation from being
                        // repeated.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Closes the current session before the next attempt, so a retry does not
                        // reuse the session that was active when the exception was thrown. For
                        // example, two failures followed by a success produce two log entries,
                        // about 400 ms of sleep, and a break on the third attempt.
                        new SessionManager().CloseSession();
                        GeminiApp.LogException(ex, false, "");
                        // The fixed 200 ms pause spaces out attempts. With every attempt failing,
                        // that adds up to roughly two seconds of sleeping in total.
                        Thread.Sleep(200);
                    }
                }
            }
        }

        /// <summary>
        /// Handles issue deletion. The local navigation card cache is cleared first, and only then
        /// are other nodes told. Their notice therefore follows a local invalidation that either
        /// succeeded or was retried and logged.
        /// </summary>
        private void RefreshCache(IssueEventArgs args)
        {
            RefreshNavigationCards();

            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                // Sends a "cache" entry carrying the navigation card cache key to every node
                // except this one. NodeGuid marks this node as the source of the change.
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.NavigationCards.CacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        /// <summary>
        /// Clears this node's user cache, then passes the user cache key to the other nodes so they
        /// can drop their own copy.
        /// </summary>
        private void RefreshCache(UserEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.Users.Invalidate();

                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.Users.CacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        /// <summary>
        /// Project changes affect two sections. The project cache is invalidated here, and both the
        /// project key and the navigation card key are broadcast inside the container scope.
        /// </summary>
        private void RefreshCache(ProjectEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.Projects.Invalidate();

                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.Projects.CacheKey, NodeGuid = GeminiApp.GUID });
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.NavigationCards.CacheKey, NodeGuid = GeminiApp.GUID });
            }

            // Runs after the container scope has been disposed, and after the other nodes have
            // been notified. The local navigation card invalidation therefore comes last and uses
            // its own container and retry loop.
            RefreshNavigationCards(); //bt number may contain project name;
        }

        private void RefreshCache(VersionEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.Versions.Invalidate();

                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.Versions.CacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        private void RefreshCache(CustomFieldEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.CustomFields.Invalidate();

                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.CustomFields.CacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        /// <summary>
        /// Refreshes navigation cards through the retrying helper, then also clears custom fields.
        /// Two notices are broadcast: custom fields first, then navigation cards.
        /// </summary>
        private void RefreshCache(NavigationCardEventArgs args)
        {
            RefreshNavigationCards();

            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.CustomFields.Invalidate(); //bt number may contain a field
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.CustomFields.CacheKey, NodeGuid = GeminiApp.GUID });
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.NavigationCards.CacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        private void RefreshCache(ProjectLabelEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.ProjectLabels.Invalidate();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.ProjectLabels.CacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        private void RefreshCache(ProjectTemplateEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.ProjectTemplates.Invalidate();

                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.ProjectTemplates.CacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        /// <summary>
        /// Meta holds several lookup types in one object, so each has its own Invalidate method and
        /// cache key. Only the type section is cleared here.
        /// </summary>
        private void RefreshCache(IssueTypeEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.Meta.TypeInvalidate();
                // Runs after the type cache is cleared and before the other nodes are notified, so
                // scripts are rebuilt from the updated types. The priority, status and severity
                // handlers do the same. The resolution, test type, link type and time type
                // handlers skip this step.
                ScriptManager.ReInitialize();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.Meta.TypeCacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        private void RefreshCache(IssuePriorityEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.Meta.PriorityInvalidate();
                ScriptManager.ReInitialize();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.Meta.PriorityCacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        private void RefreshCache(IssueStatusEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.Meta.StatusInvalidate();
                ScriptManager.ReInitialize();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.Meta.StatusCacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        private void RefreshCache(IssueSeverityEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.Meta.SeverityInvalidate();
                ScriptManager.ReInitialize();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.Meta.SeverityCacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        /// <summary>
        /// Follows the same Meta pattern for resolutions but does not reinitialise ScriptManager.
        /// It only invalidates the resolution section and broadcasts its key.
        /// </summary>
        private void RefreshCache(IssueResolutionEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.Meta.ResolutionInvalidate();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.Meta.ResolutionCacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        private void RefreshCache(TestTypeEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.Meta.TestTypeInvalidate();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.Meta.TestTypeCacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        private void RefreshCache(LinkTypeEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.Meta.LinkTypeInvalidate();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.Meta.LinkTypeCacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        private void RefreshCache(TimeTypeEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.Meta.TimeTypeInvalidate();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.Meta.TimeTypeCacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        /// <summary>
        /// Clears shared views locally and tells the other nodes through the shared view cache key.
        /// </summary>
        private void RefreshCache(SharedViewEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.SharedViews.Invalidate();

                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.SharedViews.CacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        /// <summary>
        /// Invalidates components and broadcasts the component cache key to the other nodes.
        /// </summary>
        private void RefreshCache(ComponentEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.Components.Invalidate();

                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.Components.CacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        /// <summary>
        /// A project group change clears both the group cache and the user cache. Both sections are
        /// invalidated before either notice goes out.
        /// </summary>
        private void RefreshCache(ProjectGroupEventArgs args)
        {
            using (var container = GeminiApp.Container.Resolve<ICacheContainer>())
            {
                container.ProjectGroups.Invalidate();
                container.Users.Invalidate();
                // The users key is sent before the project groups key. Each call adds a separate
                // "cache" entry for the other nodes.
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.Users.CacheKey, NodeGuid = GeminiApp.GUID });
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { Key = "cache", Value = container.ProjectGroups.CacheKey, NodeGuid = GeminiApp.GUID });
            }
        }
    }
}
