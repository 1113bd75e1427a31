/*
 * Runs plugin listeners for the before and after stages of create, update and delete on several
 * entity kinds: test types, link types, time types, shared views, issue time tracking, versions,
 * components and project groups. Each private RaiseBefore builds one event-args object, calls
 * every enabled handler in subscription order, lets each handler swap in a new entity, and throws
 * OperationCanceledException as soon as one sets Cancel. Each private RaiseAfter shares one args
 * object with the enabled handlers through PluginDelegateInvoker and returns nothing. The public
 * Before/After overloads only pick the matching delegate and decide what to pass as the previous
 * state.
 */
using System;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Extensibility.Events;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
      
        /// <summary>
        /// Runs the before-handlers as a chain and returns the entity the caller should go on to
        /// use. With two enabled handlers A then B, A returns E1, args.Entity becomes E1, B reads
        /// E1 and returns E2, and E2 is returned.
        /// </summary>
        TestTypeOLD RaiseBefore(User user, TestTypeOLD entity, TestTypeOLD previous, BeforeTestTypeDelegate del)
        {
            // With no subscribers, no args are built, GeminiApp.GeminiContext() is never called,
            // and the entity comes back as it was passed in.
            if (del != null && del.GetInvocationList().Length > 0)
            {
                // One args object is shared by the whole chain, so each handler can see the Entity
                // and Cancel values left by earlier handlers; previous never changes during the
                // chain.
                var args = new TestTypeEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                // Delegates are immutable, so this array is a snapshot: handlers added or removed
                // while the loop runs do not change this dispatch.
                var delegates = del.GetInvocationList();

                foreach (var handler in delegates)
                {
                    // Only handlers whose target is an enabled plugin listener run. A handler
                    // whose target is not an IGeminiListener reaches IsPluginEnabled as null, and
                    // that method alone decides whether it is skipped.
                    if (!IsPluginEnabled(handler.Target as IGeminiListener))
                        continue;

                    var d = (BeforeTestTypeDelegate)handler;
                    // The handler's return value replaces the working entity outright. A handler
                    // that returns null therefore passes null to every later handler and to the
                    // caller.
                    entity = d(args);

                    // Cancel is checked after every handler, so the first handler that sets it
                    // stops the chain. No later handler runs, the caller gets no entity, and
                    // CancelMessage becomes the exception message.
                    if (args.Cancel)
                        throw new OperationCanceledException(args.CancelMessage);

                    // This write is what lets the next handler see the replacement entity; without
                    // it each handler would read the original entity again.
                    args.Entity = entity;
                }
            }

            // This is either the untouched input or the last enabled handler's return value.
            return entity;
        }

        public TestTypeOLD BeforeCreated(User user, TestTypeOLD entity)
        {
            // A create has no prior state, so the new entity is also passed as previous and
            // handlers see the same object in both slots.
            return RaiseBefore(user, entity, entity, BeforeTestTypeCreatedEvent);
        }

        public TestTypeOLD BeforeUpdated(User user, TestTypeOLD entity, TestTypeOLD previous)
        {
            // Only updates pass a distinct previous, which lets handlers compare the old and new
            // state before the change goes ahead.
            return RaiseBefore(user, entity, previous, BeforeTestTypeUpdatedEvent);
        }

        public TestTypeOLD BeforeDeleted(User user, TestTypeOLD entity)
        {
            // A delete also passes the entity as its own previous, because the entity is the only
            // state there is to report.
            return RaiseBefore(user, entity, entity, BeforeTestTypeDeletedEvent);
        }

        /// <summary>
        /// Runs after-handlers for link types. They return nothing, so they cannot replace the
        /// entity, and the Cancel flag is not read here.
        /// </summary>
        void RaiseAfter(Action<LinkTypeEventArgs> del, User user, IssueLinkType entity, IssueLinkType previous)
        {
            // With no subscribers, this returns without building args.
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new LinkTypeEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                var delegates = del.GetInvocationList();

                foreach (var handler in delegates)
                {
                    // The target cast produces null for handlers that are not plugin listeners,
                    // and IsPluginEnabled decides whether those handlers run.
                    var listener = (handler.Target as IGeminiListener);
                    if (!IsPluginEnabled(listener)) continue;
                    var d = (Action<LinkTypeEventArgs>)handler;
                    // Each handler is called through PluginDelegateInvoker rather than directly,
                    // together with a label that names this event kind.
                    PluginDelegateInvoker.Invoke(d, args, "After Link Type Event");
                }
            }
        }

        public void AfterCreated(User user, IssueLinkType entity)
        {
            // As with the before stage, the created entity also fills the previous slot.
            RaiseAfter(AfterLinkTypeCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(User user, IssueLinkType entity, IssueLinkType previous)
        {
            // Handlers receive both the stored state and the prior state.
            RaiseAfter(AfterLinkTypeUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(User user, IssueLinkType entity)
        {
            // The deleted entity fills both slots.
            RaiseAfter(AfterLinkTypeDeletedEvent, user, entity, entity);
        }
      
        /// <summary>
        /// Link-type version of the before chain: each enabled handler may return a replacement,
        /// and a set Cancel aborts by throwing.
        /// </summary>
        IssueLinkType RaiseBefore(User user, IssueLinkType entity, IssueLinkType previous, BeforeLinkTypeDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new LinkTypeEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                var delegates = del.GetInvocationList();

                foreach (var handler in delegates)
                {
                    if (!IsPluginEnabled(handler.Target as IGeminiListener))
                        continue;

                    var d = (BeforeLinkTypeDelegate)handler;
                    // The returned link type becomes the working value and is passed on to later
                    // handlers through args.Entity.
                    entity = d(args);

                    // The chain stops at the first handler that cancels, and the exception carries
                    // its CancelMessage.
                    if (args.Cancel)
                        throw new OperationCanceledException(args.CancelMessage);

                    args.Entity = entity;
                }
            }

            return entity;
        }

        public IssueLinkType BeforeCreated(User user, IssueLinkType entity)
        {
            return RaiseBefore(user, entity, entity, BeforeLinkTypeCreatedEvent);
        }

        public IssueLinkType BeforeUpdated(User user, IssueLinkType entity, IssueLinkType previous)
        {
            return RaiseBefore(user, entity, previous, BeforeLinkTypeUpdatedEvent);
        }

        public IssueLinkType BeforeDeleted(User user, IssueLinkType entity)
        {
            return RaiseBefore(user, entity, entity, BeforeLinkTypeDeletedEvent);
        }

        /// <summary>
        /// Time-type after-handlers share one args object and cannot change what was stored.
        /// </summary>
        void RaiseAfter(Action<TimeTypeEventArgs> del, User user, TimeType entity, TimeType previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new TimeTypeEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                var delegates = del.GetInvocationList();

                foreach (var handler in delegates)
                {
                    var listener = (handler.Target as IGeminiListener);
                    if (!IsPluginEnabled(listener)) continue;
                    var d = (Action<TimeTypeEventArgs>)handler;
                    // The label passed here names the event kind for PluginDelegateInvoker.
                    PluginDelegateInvoker.Invoke(d, args, "After Time Type Event");
                }
            }
        }

        public void AfterCreated(User user, TimeType entity)
        {
            RaiseAfter(AfterTimeTypeCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(User user, TimeType entity, TimeType previous)
        {
            RaiseAfter(AfterTimeTypeUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(User user, TimeType entity)
        {
            RaiseAfter(AfterTimeTypeDeletedEvent, user, entity, entity);
        }
      
        /// <summary>
        /// Time-type before chain: the result is whatever the last enabled handler returned, or the
        /// input if no handler ran.
        /// </summary>
        TimeType RaiseBefore(User user, TimeType entity, TimeType previous, BeforeTimeTypeDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new TimeTypeEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                var delegates = del.GetInvocationList();

                foreach (var handler in delegates)
                {
                    if (!IsPluginEnabled(handler.Target as IGeminiListener))
                        continue;

                    var d = (BeforeTimeTypeDelegate)handler;
                    // Replacing the entity here changes both what later handlers see and what the
                    // caller saves.
                    entity = d(args);

                    if (args.Cancel)
                        throw new OperationCanceledException(args.CancelMessage);

                    args.Entity = entity;
                }
            }

            return entity;
        }

        public TimeType BeforeCreated(User user, TimeType entity)
        {
            return RaiseBefore(user, entity, entity, BeforeTimeTypeCreatedEvent);
        }

        public TimeType BeforeUpdated(User user, TimeType entity, TimeType previous)
        {
            return RaiseBefore(user, entity, previous, BeforeTimeTypeUpdatedEvent);
        }

        public TimeType BeforeDeleted(User user, TimeType entity)
        {
            return RaiseBefore(user, entity, entity, BeforeTimeTypeDeletedEvent);
        }

        /// <summary>
        /// Shared-view after-handlers follow the same skip-disabled, invoke-through-invoker path as
        /// the other kinds.
        /// </summary>
        void RaiseAfter(Action<SharedViewEventArgs> del, User user, SharedView entity, SharedView previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new SharedViewEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                var delegates = del.GetInvocationList();

                foreach (var handler in delegates)
                {
                    var listener = (handler.Target as IGeminiListener);
                    if (!IsPluginEnabled(listener)) continue;
                    var d = (Action<SharedViewEventArgs>)handler;
                    // The label passed here identifies shared-view events for
                    // PluginDelegateInvoker.
                    PluginDelegateInvoker.Invoke(d, args, "After SharedView Event");
                }
            }
        }

        public void AfterCreated(User user, SharedView entity)
        {
            // For shared views the delegate is read from an underscore-named member instead of a
            // public event name.
            RaiseAfter(_afterSharedViewCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(User user, SharedView entity, SharedView previous)
        {
            RaiseAfter(_afterSharedViewUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(User user, SharedView entity)
        {
            RaiseAfter(_afterSharedViewDeletedEvent, user, entity, entity);
        }
      
        /// <summary>
        /// Shared-view before chain, with the same replacement and cancellation rules as the other
        /// kinds.
        /// </summary>
        SharedView RaiseBefore(User user, SharedView entity, SharedView previous, BeforeSharedViewDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new SharedViewEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                var delegates = del.GetInvocationList();

                foreach (var handler in delegates)
                {
                    if (!IsPluginEnabled(handler.Target as IGeminiListener))
                        continue;

                    var d = (BeforeSharedViewDelegate)handler;
                    // A null returned here moves on as the working entity.
                    entity = d(args);

                    if (args.Cancel)
                        throw new OperationCanceledException(args.CancelMessage);

                    args.Entity = entity;
                }
            }

            return entity;
        }

        public SharedView BeforeCreated(User user, SharedView entity)
        {
            // Create passes the new shared view as its own previous.
            return RaiseBefore(user, entity, entity, _beforeSharedViewCreatedEvent);
        }

        public SharedView BeforeUpdated(User user, SharedView entity, SharedView previous)
        {
            return RaiseBefore(user, entity, previous, _beforeSharedViewUpdatedEvent);
        }

        public SharedView BeforeDeleted(User user, SharedView entity)
        {
            return RaiseBefore(user, entity, entity, _beforeSharedViewDeletedEvent);
        }

        /// <summary>
        /// Time-tracking after-handlers receive the stored entry and its prior state.
        /// </summary>
        void RaiseAfter(Action<IssueTimeTrackingEventArgs> del, User user, IssueTimeTracking entity, IssueTimeTracking previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new IssueTimeTrackingEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                var delegates = del.GetInvocationList();

                foreach (var handler in delegates)
                {
                    var listener = (handler.Target as IGeminiListener);
                    if (!IsPluginEnabled(listener)) continue;
                    var d = (Action<IssueTimeTrackingEventArgs>)handler;
                    // The label passed here identifies time-tracking events for
                    // PluginDelegateInvoker.
                    PluginDelegateInvoker.Invoke(d, args, "After IssueTimeTracking Event");
                }
            }
        }

        public void AfterCreated(User user, IssueTimeTracking entity)
        {
            RaiseAfter(AfterIssueTimeTrackingCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(User user, IssueTimeTracking entity, IssueTimeTracking previous)
        {
            RaiseAfter(AfterIssueTimeTrackingUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(User user, IssueTimeTracking entity)
        {
            RaiseAfter(AfterIssueTimeTrackingDeletedEvent, user, entity, entity);
        }
      
        /// <summary>
        /// Time-tracking before chain: each enabled handler sees the entry as left by the handler
        /// before it.
        /// </summary>
        IssueTimeTracking RaiseBefore(User user, IssueTimeTracking entity, IssueTimeTracking previous, BeforeIssueTimeTrackingDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new IssueTimeTrackingEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                var delegates = del.GetInvocationList();

                foreach (var handler in delegates)
                {
                    if (!IsPluginEnabled(handler.Target as IGeminiListener))
                        continue;

                    var d = (BeforeIssueTimeTrackingDelegate)handler;
                    // The working entry is replaced by each handler's return value in turn.
                    entity = d(args);

                    if (args.Cancel)
                        throw new OperationCanceledException(args.CancelMessage);

                    args.Entity = entity;
                }
            }

            return entity;
        }

        public IssueTimeTracking BeforeCreated(User user, IssueTimeTracking entity)
        {
            return RaiseBefore(user, entity, entity, BeforeIssueTimeTrackingCreatedEvent);
        }

        public IssueTimeTracking BeforeUpdated(User user, IssueTimeTracking entity, IssueTimeTracking previous)
        {
            return RaiseBefore(user, entity, previous, BeforeIssueTimeTrackingUpdatedEvent);
        }

        public IssueTimeTracking BeforeDeleted(User user, IssueTimeTracking entity)
        {
            return RaiseBefore(user, entity, entity, BeforeIssueTimeTrackingDeletedEvent);
        }

        /// <summary>
        /// Version is written with its full name throughout, so that it names the entity type and
        /// not another type called Version.
        /// </summary>
        void RaiseAfter(Action<VersionEventArgs> del, User user, Solvalix.Gemini.Commons.Entity.Version entity, Solvalix.Gemini.Commons.Entity.Version previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new VersionEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                var delegates = del.GetInvocationList();

                foreach (var handler in delegates)
                {
                    var listener = (handler.Target as IGeminiListener);
                    if (!IsPluginEnabled(listener)) continue;
                    var d = (Action<VersionEventArgs>)handler;
                    // The label passed here identifies version events for PluginDelegateInvoker.
                    PluginDelegateInvoker.Invoke(d, args, "After Version Event");
                }
            }
        }

        public void AfterCreated(User user, Solvalix.Gemini.Commons.Entity.Version entity)
        {
            // As with shared views, the version delegates come from underscore-named members.
            RaiseAfter(_afterVersionCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(User user, Solvalix.Gemini.Commons.Entity.Version entity, Solvalix.Gemini.Commons.Entity.Version previous)
        {
            RaiseAfter(_afterVersionUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(User user, Solvalix.Gemini.Commons.Entity.Version entity)
        {
            RaiseAfter(_afterVersionDeletedEvent, user, entity, entity);
        }
      
        /// <summary>
        /// Version before chain: if any enabled handler cancels, the whole call ends in an
        /// exception and returns nothing.
        /// </summary>
        Solvalix.Gemini.Commons.Entity.Version RaiseBefore(User user, Solvalix.Gemini.Commons.Entity.Version entity, Solvalix.Gemini.Commons.Entity.Version previous, BeforeVersionDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new VersionEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                var delegates = del.GetInvocationList();

                foreach (var handler in delegates)
                {
                    if (!IsPluginEnabled(handler.Target as IGeminiListener))
                        continue;

                    var d = (BeforeVersionDelegate)handler;
                    // Each enabled handler's result replaces the working version.
                    entity = d(args);

                    if (args.Cancel)
                        throw new OperationCanceledException(args.CancelMessage);

                    args.Entity = entity;
                }
            }

            return entity;
        }

        public Solvalix.Gemini.Commons.Entity.Version BeforeCreated(User user, Solvalix.Gemini.Commons.Entity.Version entity)
        {
            // Create passes the new version in both slots.
            return RaiseBefore(user, entity, entity, _beforeVersionCreatedEvent);
        }

        public Solvalix.Gemini.Commons.Entity.Version BeforeUpdated(User user, Solvalix.Gemini.Commons.Entity.Version entity, Solvalix.Gemini.Commons.Entity.Version previous)
        {
            return RaiseBefore(user, entity, previous, _beforeVersionUpdatedEvent);
        }

        public Solvalix.Gemini.Commons.Entity.Version BeforeDeleted(User user, Solvalix.Gemini.Commons.Entity.Version entity)
        {
            return RaiseBefore(user, entity, entity, _beforeVersionDeletedEvent);
        }

        /// <summary>
        /// Component after-handlers cannot alter the component; they only observe it.
        /// </summary>
        void RaiseAfter(Action<ComponentEventArgs> del, User user, Component entity, Component previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new ComponentEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                var delegates = del.GetInvocationList();

                foreach (var handler in delegates)
                {
                    var listener = (handler.Target as IGeminiListener);
                    if (!IsPluginEnabled(listener)) continue;
                    var d = (Action<ComponentEventArgs>)handler;
                    // The label passed here identifies component events for PluginDelegateInvoker.
                    PluginDelegateInvoker.Invoke(d, args, "After Component Event");
                }
            }
        }

        public void AfterCreated(User user, Component entity)
        {
            RaiseAfter(_afterComponentCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(User user, Component entity, Component previous)
        {
            RaiseAfter(_afterComponentUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(User user, Component entity)
        {
            RaiseAfter(_afterComponentDeletedEvent, user, entity, entity);
        }
      
        /// <summary>
        /// Same chain as the other before-raisers; the working value is held in the parameter named
        /// component.
        /// </summary>
        Component RaiseBefore(User user, Component component, Component previous, BeforeComponentDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new ComponentEventArgs(GeminiApp.GeminiContext(), user, component, previous);

                var delegates = del.GetInvocationList();

                foreach (var handler in delegates)
                {
                    if (!IsPluginEnabled(handler.Target as IGeminiListener))
                        continue;

                    var d = (BeforeComponentDelegate)handler;
                    // Reassigning the parameter is what carries one handler's result on to the
                    // next handler and to the return value.
                    component = d(args);

                    if (args.Cancel)
                        throw new OperationCanceledException(args.CancelMessage);

                    args.Entity = component;
                }
            }

            return component;
        }

        public Component BeforeCreated(User user, Component entity)
        {
            return RaiseBefore(user, entity, entity, _beforeComponentCreatedEvent);
        }

        public Component BeforeUpdated(User user, Component entity, Component previous)
        {
            return RaiseBefore(user, entity, previous, _beforeComponentUpdatedEvent);
        }

        public Component BeforeDeleted(User user, Component entity)
        {
            return RaiseBefore(user, entity, entity, _beforeComponentDeletedEvent);
        }

        /// <summary>
        /// Project-group after-handlers use the fully qualified security ProjectGroup type.
        /// </summary>
        void RaiseAfter(Action<ProjectGroupEventArgs> del, User user, Solvalix.Gemini.Commons.Entity.Security.ProjectGroup entity, Solvalix.Gemini.Commons.Entity.Security.ProjectGroup previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new ProjectGroupEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                var delegates = del.GetInvocationList();

                foreach (var handler in delegates)
                {
                    var listener = (handler.Target as IGeminiListener);
                    if (!IsPluginEnabled(listener)) continue;
                    var d = (Action<ProjectGroupEventArgs>)handler;
                    // The label passed here identifies project-group events for
                    // PluginDelegateInvoker.
                    PluginDelegateInvoker.Invoke(d, args, "After ProjectGroup Event");
                }
            }
        }

        public void AfterCreated(User user, Solvalix.Gemini.Commons.Entity.Security.ProjectGroup entity)
        {
            RaiseAfter(AfterProjectGroupCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(User user, Solvalix.Gemini.Commons.Entity.Security.ProjectGroup entity, Solvalix.Gemini.Commons.Entity.Security.ProjectGroup previous)
        {
            RaiseAfter(AfterProjectGroupUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(User user, Solvalix.Gemini.Commons.Entity.Security.ProjectGroup entity)
        {
            RaiseAfter(AfterProjectGroupDeletedEvent, user, entity, entity);
        }
      
        /// <summary>
        /// Project-group before chain; its working value is held in a parameter whose name matches
        /// its type.
        /// </summary>
        Solvalix.Gemini.Commons.Entity.Security.ProjectGroup RaiseBefore(User user, Solvalix.Gemini.Commons.Entity.Security.ProjectGroup ProjectGroup, Solvalix.Gemini.Commons.Entity.Security.ProjectGroup previous, BeforeProjectGroupDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var args = new ProjectGroupEventArgs(GeminiApp.GeminiContext(), user, ProjectGroup, previous);

                var delegates = del.GetInvocationList();

                foreach (var handler in delegates)
                {
                    if (!IsPluginEnabled(handler.Target as IGeminiListener))
                        continue;

                    var d = (BeforeProjectGroupDelegate)handler;
                    // The handler's return value becomes the working project group.
                    ProjectGroup = d(args);

                    if (args.Cancel)
                        throw new OperationCanceledException(args.CancelMessage);

                    // Updating args lets the next enabled handler see this handler's replacement.
                    args.Entity = ProjectGroup;
                }
            }

            // This is the input, or the last enabled handler's result if none cancelled.
            return ProjectGroup;
        }

    }
}
