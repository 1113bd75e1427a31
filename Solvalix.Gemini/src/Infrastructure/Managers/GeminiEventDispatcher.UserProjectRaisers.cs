/*
 * Invalidates shared caches for several entity kinds and broadcasts each invalidation to the other
 * web nodes. It also exposes the dispatcher as a lazily created singleton and raises user, custom
 * field, navigation card, project, project label and project document events to plugin handlers.
 * Every raiser checks IsPluginEnabled on each handler's target before calling it. "Before" raisers
 * chain the handlers: each one may return a replacement entity, which the next handler then sees,
 * and setting Cancel aborts the operation with an OperationCanceledException. "After" raisers
 * build one args object and pass it to every enabled handler through PluginDelegateInvoker.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Web.Mvc.Razor;
using Solvalix.Gemini.Commons;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Gemini.Extensibility;
using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Gemini.Infrastructure;
using System;
using System.Security.Cryptography;
using System.Web;
using Unity;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
        /// <summary>
        /// Resolves a cache container inside a using block so it is disposed afterwards. It
        /// invalidates this node's organizations cache, then queues a WebNodeData entry keyed
        /// "cache" that carries the organizations cache key and this node's GUID. Other nodes can
        /// use that entry to drop their own copy.
        /// </summary>
        private void RefreshCache(OrganizationEventArgs args)
        {
            using (var cc = GeminiApp.Container.Resolve<Contracts.Caching.ICacheContainer>())
            {
                cc.Organizations.Invalidate();
                // The GUID marks this node as the sender of the entry, matching the "all nodes but
                // me" target, since this node has already invalidated its copy on the previous
                // line.
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new Gemini.Commons.Entity.WebNodeData { Key = "cache", Value = cc.Organizations.CacheKey, NodeGuid = GeminiApp.GUID });                
            }
        }

        /// <summary>
        /// Same invalidate-then-broadcast sequence as the organization overload, applied to the
        /// rules and actions cache.
        /// </summary>
        private void RefreshCache(RulesActionsEventArgs args)
        {
            using (var cc = GeminiApp.Container.Resolve<Contracts.Caching.ICacheContainer>())
            {
                cc.RulesActions.Invalidate();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new Gemini.Commons.Entity.WebNodeData { Key = "cache", Value = cc.RulesActions.CacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        /// <summary>
        /// Same invalidate-then-broadcast sequence, applied to the SLA cache.
        /// </summary>
        private void RefreshCache(SLAEventArgs args)
        {
            using (var cc = GeminiApp.Container.Resolve<Contracts.Caching.ICacheContainer>())
            {
                cc.SLA.Invalidate();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new Gemini.Commons.Entity.WebNodeData { Key = "cache", Value = cc.SLA.CacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        /// <summary>
        /// Same invalidate-then-broadcast sequence, applied to the working-day calendars cache.
        /// </summary>
        private void RefreshCache(WorkingDayCalendarEventArgs args)
        {
            using (var cc = GeminiApp.Container.Resolve<Contracts.Caching.ICacheContainer>())
            {
                cc.Calendars.Invalidate();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new Gemini.Commons.Entity.WebNodeData { Key = "cache", Value = cc.Calendars.CacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        /// <summary>
        /// Same invalidate-then-broadcast sequence, applied to the permissions cache.
        /// </summary>
        private void RefreshCache(PermissionSetEventArgs args)
        {
            using (var cc = GeminiApp.Container.Resolve<Contracts.Caching.ICacheContainer>())
            {
                cc.Permissions.Invalidate();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new Gemini.Commons.Entity.WebNodeData { Key = "cache", Value = cc.Permissions.CacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        /// <summary>
        /// Same invalidate-then-broadcast sequence, applied to the report permissions cache.
        /// </summary>
        private void RefreshCache(ReportPermissionEventArgs args)
        {
            using (var cc = GeminiApp.Container.Resolve<Contracts.Caching.ICacheContainer>())
            {
                cc.ReportPermissions.Invalidate();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new Gemini.Commons.Entity.WebNodeData { Key = "cache", Value = cc.ReportPermissions.CacheKey, NodeGuid = GeminiApp.GUID });
            }
        }

        /// <summary>
        /// Invalidates and broadcasts the templated content cache like the other overloads, then
        /// also evicts a Razor cache entry for this one template.
        /// </summary>
        private void RefreshCache(TemplatedContentEventArgs args)
        {
            using (var cc = GeminiApp.Container.Resolve<Contracts.Caching.ICacheContainer>())
            {
                cc.TemplateContentCache.Invalidate();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new Gemini.Commons.Entity.WebNodeData { Key = "cache", Value = cc.TemplateContentCache.CacheKey, NodeGuid = GeminiApp.GUID });

                // The Razor entry key is "canned-" followed by the entity id, so an entity with Id
                // 42 evicts "canned-42". args.Entity must be non-null here, or this line throws.
                RazorCacheManager.Instance.RemoveFromCache("canned-" + args.Entity.Id);
            }
        }

        /// <summary>
        /// Singleton Instance.
        /// </summary>
        public static GeminiEventDispatcher Instance
        {
            // Double-checked locking: the outer null test skips the lock once the instance exists.
            // The inner test stops a second thread, which waited on the lock, from building
            // another instance after the first thread has built one.
            get
            {
                if (_instance == null)
                {
                    lock (m_sobjSyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new GeminiEventDispatcher();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Decides whether a handler may run. A null listener returns true, which covers handlers
        /// whose target is not an IGeminiListener and static handlers whose Target is null. A
        /// listener without an app guid throws. A guid missing from the configured plugin map
        /// returns false. Otherwise the method returns the flag stored for that guid.
        /// </summary>
        private bool IsPluginEnabled(IGeminiListener listener)
        {            
            if (listener == null)
                return true;

            // A listener that reaches this point without an app guid is treated as a setup error
            // and stops the whole raise, not just this handler.
            if (!listener.AppGuid.HasValue())
                throw new ArgumentNullException("Listener " + listener.Name + " does not have an app guid set");

            if (!GeminiApp.Config.Plugins.ContainsKey(listener.AppGuid))
                return false;

            return GeminiApp.Config.Plugins[listener.AppGuid];
        }

        #region User
        /// <summary>
        /// Raises a user "after" event to each enabled handler. A handler's return value cannot
        /// change the entity here, and the caller gets nothing back.
        /// </summary>
        private void RaiseAfter(Action<UserEventArgs> del, User user, User entity, User previous)
        {
            // An event with no subscribers is a null delegate, so the null test guards the
            // GetInvocationList calls.
            if (del != null && del.GetInvocationList().Length > 0)
            {
                // One args object is shared by all handlers, so anything an earlier handler sets
                // on it is visible to later handlers.
                var args = new UserEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                // Walking the invocation list, instead of calling del once, lets each handler be
                // filtered and wrapped separately by PluginDelegateInvoker under the given label.
                foreach (Delegate handler in del.GetInvocationList())
                {
                    if (IsPluginEnabled(handler.Target as IGeminiListener))
                        PluginDelegateInvoker.Invoke((Action<UserEventArgs>)handler, args, "After User Event");
                }
            }
        }

        public void AfterCreated(User user, User entity)
        {
            // On create there is no earlier state, so the new entity is also passed as previous.
            RaiseAfter(AfterUserCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(User user, User entity, User previous)
        {
            RaiseAfter(AfterUserUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(User user, User entity)
        {
            // On delete the removed entity is passed as both entity and previous.
            RaiseAfter(AfterUserDeletedEvent, user, entity, entity);
        }

        /// <summary>
        /// Runs the enabled handlers in order and returns the entity the last of them produced. For
        /// example, if handler A returns X and handler B then returns Y, B sees X in args.Entity
        /// and the method returns Y. If no handler is enabled, the input entity comes back
        /// unchanged.
        /// </summary>
        private User RaiseBefore(User user, User entity, User previous, BeforeUserDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new UserEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                foreach (Delegate handler in del.GetInvocationList())
                {
                    if (IsPluginEnabled(handler.Target as IGeminiListener))
                    {
                        // The handler is called directly, not through PluginDelegateInvoker, so
                        // any exception it throws reaches the caller and the later handlers do not
                        // run.
                        entity = ((BeforeUserDelegate)handler)(args);

                        // Cancel is checked right after each handler. The entity that handler
                        // returned is then discarded, and none of the later handlers run.
                        if (args.Cancel)
                            throw new OperationCanceledException(args.CancelMessage);

                        // Feeds this handler's result to the next handler. Without this line each
                        // handler would see the original entity, and only the last handler's
                        // changes would survive.
                        args.Entity = entity;
                    }
                }
            }

            return entity;
        }

        public User BeforeCreated(User user, User entity)
        {
            // The result must be used in place of the passed entity, because handlers may have
            // replaced it.
            return RaiseBefore(user, entity, entity, BeforeUserCreatedEvent);
        }

        public User BeforeUpdated(User user, User entity, User previous )
        {
            // previous holds the stored state before the update, so handlers can compare it with
            // the incoming entity.
            return RaiseBefore(user, entity, previous, BeforeUserUpdatedEvent);
        }

        public User BeforeDeleted(User user, User entity)
        {
            return RaiseBefore(user, entity, entity, BeforeUserDeletedEvent);
        }

        #endregion

        #region CustomField
        /// <summary>
        /// Custom field counterpart of the user "after" raiser, with the same shared args,
        /// per-handler filtering and invoker wrapping.
        /// </summary>
        private void RaiseAfter(Action<CustomFieldEventArgs> del, User user, CustomField entity, CustomField previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new CustomFieldEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                foreach (Delegate handler in del.GetInvocationList())
                {
                    if (IsPluginEnabled(handler.Target as IGeminiListener))
                        PluginDelegateInvoker.Invoke((Action<CustomFieldEventArgs>)handler, args, "After CustomField Event");
                }
            }
        }

        public void AfterCreated(User user, CustomField entity)
        {
            // Create and delete pass the entity as previous as well, as for users.
            RaiseAfter(_afterCustomFieldCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(User user, CustomField entity, CustomField previous)
        {
            RaiseAfter(_afterCustomFieldUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(User user, CustomField entity)
        {
            RaiseAfter(_afterCustomFieldDeletedEvent, user, entity, entity);
        }

        /// <summary>
        /// Custom field counterpart of the user "before" chain: each enabled handler's result
        /// replaces the entity, and Cancel throws OperationCanceledException with the handler's
        /// message.
        /// </summary>
        private CustomField RaiseBefore(User user, CustomField CustomField, CustomField previous, BeforeCustomFieldDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new CustomFieldEventArgs(GeminiApp.GeminiContext(), user, CustomField, previous);

                foreach (Delegate handler in del.GetInvocationList())
                {
                    if (IsPluginEnabled(handler.Target as IGeminiListener))
                    {
                        CustomField = ((BeforeCustomFieldDelegate)handler)(args);

                        // A cancel stops the chain before args.Entity is updated with this
                        // handler's result.
                        if (args.Cancel)
                            throw new OperationCanceledException(args.CancelMessage);

                        args.Entity = CustomField;
                    }
                }
            }

            return CustomField;
        }

        public CustomField BeforeCreated(User user, CustomField entity)
        {
            // Callers should persist the returned custom field, not their original argument.
            return RaiseBefore(user, entity, entity, _beforeCustomFieldCreatedEvent);
        }

        public CustomField BeforeUpdated(User user, CustomField entity, CustomField previous)
        {
            return RaiseBefore(user, entity, previous, _beforeCustomFieldUpdatedEvent);
        }

        public CustomField BeforeDeleted(User user, CustomField entity)
        {
            return RaiseBefore(user, entity, entity, _beforeCustomFieldDeletedEvent);
        }

        #endregion

        #region Navigation Card

        /// <summary>
        /// Navigation card counterpart of the user "after" raiser.
        /// </summary>
        private void RaiseAfter(Action<NavigationCardEventArgs> del, User user, NavigationCard entity, NavigationCard previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new NavigationCardEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                foreach (Delegate handler in del.GetInvocationList())
                {
                    if (IsPluginEnabled(handler.Target as IGeminiListener))
                        PluginDelegateInvoker.Invoke((Action<NavigationCardEventArgs>)handler, args, "After NavigationCard Event");
                }
            }
        }

        public void AfterCreated(User user, NavigationCard entity)
        {
            // The new card doubles as previous, since nothing existed before creation.
            RaiseAfter(_afterNavigationCardCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(User user, NavigationCard entity, NavigationCard previous)
        {
            RaiseAfter(_afterNavigationCardUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(User user, NavigationCard entity)
        {
            RaiseAfter(_afterNavigationCardDeletedEvent, user, entity, entity);
        }

        /// <summary>
        /// Navigation card counterpart of the user "before" chain. The returned card reflects every
        /// enabled handler's replacement, in invocation order.
        /// </summary>
        private NavigationCard RaiseBefore(User user, NavigationCard navigationCard, NavigationCard previous, BeforeNavigationCardDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new NavigationCardEventArgs(GeminiApp.GeminiContext(), user, navigationCard, previous);

                foreach (Delegate handler in del.GetInvocationList())
                {
                    if (IsPluginEnabled(handler.Target as IGeminiListener))
                    {
                        // The handler's return value becomes the current card even when the
                        // handler hands back the same instance it received.
                        navigationCard = ((BeforeNavigationCardDelegate)handler)(args);

                        if (args.Cancel)
                            throw new OperationCanceledException(args.CancelMessage);

                        args.Entity = navigationCard;
                    }
                }
            }

            return navigationCard;
        }

        public NavigationCard BeforeCreated(User user, NavigationCard entity)
        {
            return RaiseBefore(user, entity, entity, _beforeNavigationCardCreatedEvent);
        }

        public NavigationCard BeforeUpdated(User user, NavigationCard entity, NavigationCard previous)
        {
            return RaiseBefore(user, entity, previous, _beforeNavigationCardUpdatedEvent);
        }

        public NavigationCard BeforeDeleted(User user, NavigationCard entity)
        {
            return RaiseBefore(user, entity, entity, _beforeNavigationCardDeletedEvent);
        }

        #endregion

        #region Project
        /// <summary>
        /// Project counterpart of the user "after" raiser.
        /// </summary>
        private void RaiseAfter(Action<ProjectEventArgs> del, User user, Project entity, Project previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new ProjectEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                foreach (Delegate handler in del.GetInvocationList())
                {
                    if (IsPluginEnabled(handler.Target as IGeminiListener))
                        PluginDelegateInvoker.Invoke((Action<ProjectEventArgs>)handler, args, "After Project Event");
                }
            }
        }

        public void AfterCreated(User user, Project entity)
        {
            RaiseAfter(_afterProjectCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(User user, Project entity, Project previous)
        {
            // Update is the only project "after" event where previous can differ from entity.
            RaiseAfter(_afterProjectUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(User user, Project entity)
        {
            RaiseAfter(_afterProjectDeletedEvent, user, entity, entity);
        }

        /// <summary>
        /// Project counterpart of the user "before" chain. It throws OperationCanceledException as
        /// soon as any enabled handler sets Cancel.
        /// </summary>
        private Project RaiseBefore(User user, Project project, Project previous, BeforeProjectDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new ProjectEventArgs(GeminiApp.GeminiContext(), user, project, previous);

                foreach (Delegate handler in del.GetInvocationList())
                {
                    if (IsPluginEnabled(handler.Target as IGeminiListener))
                    {
                        project = ((BeforeProjectDelegate)handler)(args);

                        if (args.Cancel)
                            throw new OperationCanceledException(args.CancelMessage);

                        // Keeps args.Entity in step with the running result, so each later handler
                        // works on the latest project.
                        args.Entity = project;
                    }
                }
            }

            return project;
        }

        public Project BeforeCreated(User user, Project entity)
        {
            return RaiseBefore(user, entity, entity, _beforeProjectCreatedEvent);
        }

        public Project BeforeUpdated(User user, Project entity, Project previous)
        {
            // The previous project is fixed in the args and is not changed by the chain; only
            // Entity moves.
            return RaiseBefore(user, entity, previous, _beforeProjectUpdatedEvent);
        }

        public Project BeforeDeleted(User user, Project entity)
        {
            return RaiseBefore(user, entity, entity, _beforeProjectDeletedEvent);
        }

        #endregion

        #region ProjectLabel

        /// <summary>
        /// Project label counterpart of the user "after" raiser.
        /// </summary>
        private void RaiseAfter(Action<ProjectLabelEventArgs> del, User user, ProjectLabel entity, ProjectLabel previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new ProjectLabelEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                foreach (Delegate handler in del.GetInvocationList())
                {
                    if (IsPluginEnabled(handler.Target as IGeminiListener))
                        PluginDelegateInvoker.Invoke((Action<ProjectLabelEventArgs>)handler, args, "After ProjectLabel Event");
                }
            }
        }

        public void AfterCreated(User user, ProjectLabel entity)
        {
            RaiseAfter(_afterProjectLabelCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(User user, ProjectLabel entity, ProjectLabel previous)
        {
            RaiseAfter(_afterProjectLabelUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(User user, ProjectLabel entity)
        {
            RaiseAfter(_afterProjectLabelDeletedEvent, user, entity, entity);
        }

        /// <summary>
        /// Project label counterpart of the user "before" chain.
        /// </summary>
        private ProjectLabel RaiseBefore(User user, ProjectLabel projectLabel, ProjectLabel previous, BeforeProjectLabelDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new ProjectLabelEventArgs(GeminiApp.GeminiContext(), user, projectLabel, previous);

                foreach (Delegate handler in del.GetInvocationList())
                {
                    if (IsPluginEnabled(handler.Target as IGeminiListener))
                    {
                        projectLabel = ((BeforeProjectLabelDelegate)handler)(args);

                        // The cancel message set by the handler becomes the exception message.
                        if (args.Cancel)
                            throw new OperationCanceledException(args.CancelMessage);

                        args.Entity = projectLabel;
                    }
                }
            }

            return projectLabel;
        }

        public ProjectLabel BeforeCreated(User user, ProjectLabel entity)
        {
            // Returns the label after every enabled handler has had a chance to replace it.
            return RaiseBefore(user, entity, entity, _beforeProjectLabelCreatedEvent);
        }

        public ProjectLabel BeforeUpdated(User user, ProjectLabel entity, ProjectLabel previous)
        {
            return RaiseBefore(user, entity, previous, _beforeProjectLabelUpdatedEvent);
        }

        public ProjectLabel BeforeDeleted(User user, ProjectLabel entity)
        {
            return RaiseBefore(user, entity, entity, _beforeProjectLabelDeletedEvent);
        }

        #endregion

        #region ProjectDocument
        /// <summary>
        /// Project document counterpart of the user "after" raiser. This region contains only
        /// "after" raisers, with no "before" chain for documents.
        /// </summary>
        private void RaiseAfter(Action<ProjectDocumentEventArgs> del, User user, ProjectDocument entity, ProjectDocument previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new ProjectDocumentEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                foreach (Delegate handler in del.GetInvocationList())
                {
                    if (IsPluginEnabled(handler.Target as IGeminiListener))
                        PluginDelegateInvoker.Invoke((Action<ProjectDocumentEventArgs>)handler, args, "After Project Docuemtn Event");
                }
            }
        }

        public void AfterCreated(User user, ProjectDocument entity)
        {
            // The created document is passed as previous too, following the same create
            // convention.
            RaiseAfter(_afterProjectDocumentCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(User user, ProjectDocument entity, ProjectDocument previous)
        {
            RaiseAfter(_afterProjectDocumentUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(User user, ProjectDocument entity)
        {
            // The deleted document is passed as both entity and previous.
            RaiseAfter(_afterProjectDocumentDeletedEvent, user, entity, entity);
        }
        #endregion
    }
}
