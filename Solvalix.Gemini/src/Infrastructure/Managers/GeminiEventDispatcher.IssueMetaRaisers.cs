/*
 * Runs plugin listeners around the create, update and delete of project documents, project
 * templates, issue types, priorities, statuses, severities, resolutions and test types. Each
 * Before method passes its entity to a RaiseBefore overload. That overload calls the registered
 * handlers one at a time through a single shared args object, and each enabled handler's returned
 * entity goes on to the next one. The overload throws OperationCanceledException as soon as a
 * handler sets Cancel. The returned entity, not the argument, carries the handlers' replacements.
 * Each After method passes its entity to a RaiseAfter overload, which calls every enabled handler
 * through PluginDelegateInvoker and offers no result or cancel.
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
        /// Runs a project document through the before-handlers in invocation-list order and returns
        /// the entity as the last enabled handler left it. Example: handlers A, B and C, with B
        /// disabled. A returns X, so args.Entity becomes X. C reads X and returns Y, and Y is
        /// returned. If C sets Cancel instead, the exception is thrown and Y is dropped. With a
        /// null delegate the input entity comes back unchanged.
        /// </summary>
        ProjectDocument RaiseBefore(User user, ProjectDocument entity, ProjectDocument previous, BeforeProjectDocumentDelegate del)
        {
            // A null delegate means nothing subscribed. Skipping here avoids calling
            // GetInvocationList on null and building an args object that no handler reads.
            if (del != null && del.GetInvocationList().Length > 0)
            {
                // One args instance is shared by every handler in the loop, so anything a handler
                // sets on it, including Cancel, is seen by the handlers after it. Previous is
                // fixed here and does not follow the entity as handlers replace it.
                ProjectDocumentEventArgs beforeArgs = new ProjectDocumentEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                // Walking the invocation list, instead of invoking the multicast delegate, lets
                // each handler be filtered on its own and lets each return value be captured. A
                // direct multicast call would keep only the last handler's return.
                Delegate[] handlers = del.GetInvocationList();
                foreach (Delegate delg in handlers)
                {
                    // The as-cast yields null when the target is not an IGeminiListener, which
                    // includes static-method handlers whose Target is null. How that null is
                    // judged is left to IsPluginEnabled. A disabled handler is skipped and leaves
                    // the entity untouched.
                    if (IsPluginEnabled(delg.Target as IGeminiListener))
                    {
                        BeforeProjectDocumentDelegate d = (BeforeProjectDocumentDelegate)delg;
                        // The handler's return replaces the working entity outright. If a handler
                        // returns null, null is passed to the next handler and returned to the
                        // caller.
                        entity = d(beforeArgs);
                        // Cancel is read only after the handler has returned. The first handler to
                        // set it stops the chain: later handlers never run, that handler's
                        // returned entity is not forwarded, and the caller receives CancelMessage
                        // in the exception. Otherwise args.Entity is updated so the next handler
                        // sees the replacement.
                        if (true == beforeArgs.Cancel)
                            throw new OperationCanceledException(beforeArgs.CancelMessage);
                        else
                            beforeArgs.Entity = entity;
                    }
                }
            }

            // Reached only when no handler cancelled. The value has every enabled handler's
            // replacement applied in order.
            return entity;
        }

        /// <summary>
        /// Creation has no prior state, so the new entity is also passed as previous. Handlers
        /// comparing Entity with Previous find the same reference until an earlier handler replaces
        /// Entity.
        /// </summary>
        public ProjectDocument BeforeCreated(User user, ProjectDocument entity)
        {
            return RaiseBefore(user, entity, entity, _beforeProjectDocumentCreatedEvent);

        }

        /// <summary>
        /// Only update supplies a distinct previous, so handlers can compare the stored state with
        /// the proposed one.
        /// </summary>
        public ProjectDocument BeforeUpdated(User user, ProjectDocument entity, ProjectDocument previous)
        {
            return RaiseBefore(user, entity, previous, _beforeProjectDocumentUpdatedEvent);

        }

        /// <summary>
        /// For delete, the entity is passed as its own previous. A handler can still substitute the
        /// returned entity, and a cancel surfaces as OperationCanceledException from this call.
        /// </summary>
        public ProjectDocument BeforeDeleted(User user, ProjectDocument entity)
        {
            return RaiseBefore(user, entity, entity, _beforeProjectDocumentDeletedEvent);
        }

        /// <summary>
        /// Same chaining for installed project templates. The handler's return becomes both the
        /// working entity and args.Entity for the next handler, and a Cancel after any handler
        /// throws.
        /// </summary>
        InstalledProjectTemplate RaiseBefore(User user, InstalledProjectTemplate entity, InstalledProjectTemplate previous, BeforeProjectTemplateDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                ProjectTemplateEventArgs beforeArgs = new ProjectTemplateEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                Delegate[] handlers = del.GetInvocationList();
                foreach (Delegate delg in handlers)
                {
                    if (IsPluginEnabled(delg.Target as IGeminiListener))
                    {
                        BeforeProjectTemplateDelegate d = (BeforeProjectTemplateDelegate)delg;
                        entity = d(beforeArgs);
                        if (true == beforeArgs.Cancel)
                            throw new OperationCanceledException(beforeArgs.CancelMessage);
                        else
                            beforeArgs.Entity = entity;
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// Template create and delete pass the entity as previous. The returned template reflects
        /// any replacements made by enabled handlers.
        /// </summary>
        public InstalledProjectTemplate BeforeCreated(User user, InstalledProjectTemplate entity)
        {
            return RaiseBefore(user, entity, entity, _beforeProjectTemplateCreatedEvent);

        }

        public InstalledProjectTemplate BeforeUpdated(User user, InstalledProjectTemplate entity, InstalledProjectTemplate previous)
        {
            return RaiseBefore(user, entity, previous, _beforeProjectTemplateUpdatedEvent);

        }

        public InstalledProjectTemplate BeforeDeleted(User user, InstalledProjectTemplate entity)
        {
            return RaiseBefore(user, entity, entity, _beforeProjectTemplateDeletedEvent);
        }

        /// <summary>
        /// Notifies template after-handlers. Each enabled handler is called through
        /// PluginDelegateInvoker with a label naming the event kind. Nothing comes back to the
        /// caller and Cancel is never read, so these handlers cannot stop or alter the operation.
        /// </summary>
        void RaiseAfter(Action<ProjectTemplateEventArgs> del,
            User user, InstalledProjectTemplate entity, InstalledProjectTemplate previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                // As in the before path, the args are built only when handlers exist, and one
                // instance is shared by all of them.
                ProjectTemplateEventArgs afterArgs = new ProjectTemplateEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                Delegate[] handlers = del.GetInvocationList();
                foreach (Delegate delg in handlers)
                {
                    // The same IsPluginEnabled filter as the before path decides which handlers
                    // run.
                    if (IsPluginEnabled(delg.Target as IGeminiListener))
                    {
                        Action<ProjectTemplateEventArgs> d = (Action<ProjectTemplateEventArgs>)delg;
                        // The label differs per overload alongside the args type. Keep it matched
                        // to the entity kind when adding an overload.
                        PluginDelegateInvoker.Invoke(d, afterArgs, "After Project Template Event");
                    }
                }
            }
        }

        /// <summary>
        /// Created and deleted pass the entity as previous. Updated passes the prior state so
        /// handlers can see what changed.
        /// </summary>
        public void AfterCreated(User user, InstalledProjectTemplate entity)
        {
            RaiseAfter(_afterProjectTemplateCreatedEvent,
                user, entity, entity);
        }

        public void AfterUpdated(User user, InstalledProjectTemplate entity, InstalledProjectTemplate previous)
        {
            RaiseAfter(_afterProjectTemplateUpdatedEvent,
                user, entity, previous);
        }

        public void AfterDeleted(User user, InstalledProjectTemplate entity)
        {
            RaiseAfter(_afterProjectTemplateDeletedEvent,
                user, entity, entity);
        }

        /// <summary>
        /// Issue type overload of the before chain. Its parameter is named issueType, but it
        /// follows the same replace-and-forward rule, and the result reflects every enabled handler
        /// that ran.
        /// </summary>
        IssueType RaiseBefore(User user, IssueType issueType, IssueType previous, BeforeIssueTypeDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                IssueTypeEventArgs beforeArgs = new IssueTypeEventArgs(GeminiApp.GeminiContext(), user, issueType, previous);

                Delegate[] handlers = del.GetInvocationList();
                foreach (Delegate delg in handlers)
                {
                    if (IsPluginEnabled(delg.Target as IGeminiListener))
                    {
                        BeforeIssueTypeDelegate d = (BeforeIssueTypeDelegate)delg;
                        // Whatever the handler returns is forwarded. A handler that means to leave
                        // the issue type unchanged has to return the value it received.
                        issueType = d(beforeArgs);
                        if (true == beforeArgs.Cancel)
                            throw new OperationCanceledException(beforeArgs.CancelMessage);
                        else
                            beforeArgs.Entity = issueType;
                    }
                }
            }

            return issueType;
        }

        /// <summary>
        /// Issue type create and delete pass the entity as previous, matching the other kinds.
        /// </summary>
        public IssueType BeforeCreated(User user, IssueType entity)
        {
            return RaiseBefore(user, entity, entity, BeforeIssueTypeCreatedEvent);

        }

        public IssueType BeforeUpdated(User user, IssueType entity, IssueType previous)
        {
            return RaiseBefore(user, entity, previous, BeforeIssueTypeUpdatedEvent);

        }

        public IssueType BeforeDeleted(User user, IssueType entity)
        {
            return RaiseBefore(user, entity, entity, BeforeIssueTypeDeletedEvent);
        }

        /// <summary>
        /// Issue type after-handlers use the same loop as the template overload with their own
        /// label. Any Cancel a handler sets on these args is ignored.
        /// </summary>
        void RaiseAfter(Action<IssueTypeEventArgs> del,
            User user, IssueType entity, IssueType previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                IssueTypeEventArgs afterArgs = new IssueTypeEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                Delegate[] handlers = del.GetInvocationList();
                foreach (Delegate delg in handlers)
                {
                    if (IsPluginEnabled(delg.Target as IGeminiListener))
                    {
                        Action<IssueTypeEventArgs> d = (Action<IssueTypeEventArgs>)delg;
                        PluginDelegateInvoker.Invoke(d, afterArgs, "After IssueType Event");
                    }
                }
            }
        }

        public void AfterCreated(User user, IssueType entity)
        {
            RaiseAfter(AfterIssueTypeCreatedEvent,
                user, entity, entity);
        }

        public void AfterUpdated(User user, IssueType entity, IssueType previous)
        {
            RaiseAfter(AfterIssueTypeUpdatedEvent,
                user, entity, previous);
        }

        public void AfterDeleted(User user, IssueType entity)
        {
            RaiseAfter(AfterIssueTypeDeletedEvent,
                user, entity, entity);
        }

        /// <summary>
        /// Priority overload, chosen by the IssuePriority and BeforeIssuePriorityDelegate parameter
        /// types. The chain, the cancel rule and the pass-through with no handlers match the
        /// project document overload.
        /// </summary>
        IssuePriority RaiseBefore(User user, IssuePriority entity, IssuePriority previous, BeforeIssuePriorityDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                IssuePriorityEventArgs beforeArgs = new IssuePriorityEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                Delegate[] handlers = del.GetInvocationList();
                foreach (Delegate delg in handlers)
                {
                    if (IsPluginEnabled(delg.Target as IGeminiListener))
                    {
                        BeforeIssuePriorityDelegate d = (BeforeIssuePriorityDelegate)delg;
                        // Cancel is checked only after this call returns, so a handler that sets
                        // it still runs to completion before the exception.
                        entity = d(beforeArgs);
                        if (true == beforeArgs.Cancel)
                            throw new OperationCanceledException(beforeArgs.CancelMessage);
                        else
                            beforeArgs.Entity = entity;
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// Priority create and delete reuse the entity as previous. Only update differs.
        /// </summary>
        public IssuePriority BeforeCreated(User user, IssuePriority entity)
        {
            return RaiseBefore(user, entity, entity, BeforeIssuePriorityCreatedEvent);

        }

        public IssuePriority BeforeUpdated(User user, IssuePriority entity, IssuePriority previous)
        {
            return RaiseBefore(user, entity, previous, BeforeIssuePriorityUpdatedEvent);

        }

        public IssuePriority BeforeDeleted(User user, IssuePriority entity)
        {
            return RaiseBefore(user, entity, entity, BeforeIssuePriorityDeletedEvent);
        }

        /// <summary>
        /// Priority after-handlers run through PluginDelegateInvoker once per enabled handler.
        /// There is no return value or cancel to act on.
        /// </summary>
        void RaiseAfter(Action<IssuePriorityEventArgs> del,
            User user, IssuePriority entity, IssuePriority previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                IssuePriorityEventArgs afterArgs = new IssuePriorityEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                Delegate[] handlers = del.GetInvocationList();
                foreach (Delegate delg in handlers)
                {
                    if (IsPluginEnabled(delg.Target as IGeminiListener))
                    {
                        Action<IssuePriorityEventArgs> d = (Action<IssuePriorityEventArgs>)delg;
                        PluginDelegateInvoker.Invoke(d, afterArgs, "After Issue Priority Event");
                    }
                }
            }
        }

        /// <summary>
        /// Previous equals entity for create and delete, as in the other kinds.
        /// </summary>
        public void AfterCreated(User user, IssuePriority entity)
        {
            RaiseAfter(AfterIssuePriorityCreatedEvent,
                user, entity, entity);
        }

        public void AfterUpdated(User user, IssuePriority entity, IssuePriority previous)
        {
            RaiseAfter(AfterIssuePriorityUpdatedEvent,
                user, entity, previous);
        }

        public void AfterDeleted(User user, IssuePriority entity)
        {
            RaiseAfter(AfterIssuePriorityDeletedEvent,
                user, entity, entity);
        }

        /// <summary>
        /// Status overload of the before chain with the same rules. A cancel from any status
        /// handler ends the call with OperationCanceledException, and no entity is returned.
        /// </summary>
        IssueStatus RaiseBefore(User user, IssueStatus entity, IssueStatus previous, BeforeIssueStatusDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                IssueStatusEventArgs beforeArgs = new IssueStatusEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                Delegate[] handlers = del.GetInvocationList();
                foreach (Delegate delg in handlers)
                {
                    if (IsPluginEnabled(delg.Target as IGeminiListener))
                    {
                        BeforeIssueStatusDelegate d = (BeforeIssueStatusDelegate)delg;
                        entity = d(beforeArgs);
                        if (true == beforeArgs.Cancel)
                            throw new OperationCanceledException(beforeArgs.CancelMessage);
                        else
                            beforeArgs.Entity = entity;
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// Create and delete pass the status as its own previous. Update passes the stored one.
        /// </summary>
        public IssueStatus BeforeCreated(User user, IssueStatus entity)
        {
            return RaiseBefore(user, entity, entity, BeforeIssueStatusCreatedEvent);

        }

        public IssueStatus BeforeUpdated(User user, IssueStatus entity, IssueStatus previous)
        {
            return RaiseBefore(user, entity, previous, BeforeIssueStatusUpdatedEvent);

        }

        public IssueStatus BeforeDeleted(User user, IssueStatus entity)
        {
            return RaiseBefore(user, entity, entity, BeforeIssueStatusDeletedEvent);
        }

        /// <summary>
        /// Status after-handlers are filtered and invoked with the status label. Their outcome does
        /// not reach the caller.
        /// </summary>
        void RaiseAfter(Action<IssueStatusEventArgs> del,
            User user, IssueStatus entity, IssueStatus previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                IssueStatusEventArgs afterArgs = new IssueStatusEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                Delegate[] handlers = del.GetInvocationList();
                foreach (Delegate delg in handlers)
                {
                    if (IsPluginEnabled(delg.Target as IGeminiListener))
                    {
                        Action<IssueStatusEventArgs> d = (Action<IssueStatusEventArgs>)delg;
                        PluginDelegateInvoker.Invoke(d, afterArgs, "After Issue Status Event");
                    }
                }
            }
        }

        /// <summary>
        /// As for other kinds, previous is the entity itself on create and delete.
        /// </summary>
        public void AfterCreated(User user, IssueStatus entity)
        {
            RaiseAfter(AfterIssueStatusCreatedEvent,
                user, entity, entity);
        }

        public void AfterUpdated(User user, IssueStatus entity, IssueStatus previous)
        {
            RaiseAfter(AfterIssueStatusUpdatedEvent,
                user, entity, previous);
        }

        public void AfterDeleted(User user, IssueStatus entity)
        {
            RaiseAfter(AfterIssueStatusDeletedEvent,
                user, entity, entity);
        }

        /// <summary>
        /// Severity overload. Handlers see the previous severity unchanged while Entity advances
        /// through their replacements.
        /// </summary>
        IssueSeverity RaiseBefore(User user, IssueSeverity entity, IssueSeverity previous, BeforeIssueSeverityDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                IssueSeverityEventArgs beforeArgs = new IssueSeverityEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                Delegate[] handlers = del.GetInvocationList();
                foreach (Delegate delg in handlers)
                {
                    if (IsPluginEnabled(delg.Target as IGeminiListener))
                    {
                        BeforeIssueSeverityDelegate d = (BeforeIssueSeverityDelegate)delg;
                        entity = d(beforeArgs);
                        if (true == beforeArgs.Cancel)
                            throw new OperationCanceledException(beforeArgs.CancelMessage);
                        else
                            beforeArgs.Entity = entity;
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// The returned severity may be a different object from the argument if any enabled handler
        /// replaced it.
        /// </summary>
        public IssueSeverity BeforeCreated(User user, IssueSeverity entity)
        {
            return RaiseBefore(user, entity, entity, BeforeIssueSeverityCreatedEvent);

        }

        public IssueSeverity BeforeUpdated(User user, IssueSeverity entity, IssueSeverity previous)
        {
            return RaiseBefore(user, entity, previous, BeforeIssueSeverityUpdatedEvent);

        }

        public IssueSeverity BeforeDeleted(User user, IssueSeverity entity)
        {
            return RaiseBefore(user, entity, entity, BeforeIssueSeverityDeletedEvent);
        }

        /// <summary>
        /// Severity after-handlers share one args instance. Changes one handler makes to it are
        /// visible to the next.
        /// </summary>
        void RaiseAfter(Action<IssueSeverityEventArgs> del,
            User user, IssueSeverity entity, IssueSeverity previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                IssueSeverityEventArgs afterArgs = new IssueSeverityEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                Delegate[] handlers = del.GetInvocationList();
                foreach (Delegate delg in handlers)
                {
                    if (IsPluginEnabled(delg.Target as IGeminiListener))
                    {
                        Action<IssueSeverityEventArgs> d = (Action<IssueSeverityEventArgs>)delg;
                        PluginDelegateInvoker.Invoke(d, afterArgs, "After Issue Severity Event");
                    }
                }
            }
        }

        /// <summary>
        /// Create and delete pass the entity as previous. Update keeps the prior severity separate.
        /// </summary>
        public void AfterCreated(User user, IssueSeverity entity)
        {
            RaiseAfter(AfterIssueSeverityCreatedEvent,
                user, entity, entity);
        }

        public void AfterUpdated(User user, IssueSeverity entity, IssueSeverity previous)
        {
            RaiseAfter(AfterIssueSeverityUpdatedEvent,
                user, entity, previous);
        }

        public void AfterDeleted(User user, IssueSeverity entity)
        {
            RaiseAfter(AfterIssueSeverityDeletedEvent,
                user, entity, entity);
        }

        /// <summary>
        /// Resolution overload of the before chain. It has the same order, the same per-handler
        /// plugin filter and the same stop on the first Cancel.
        /// </summary>
        IssueResolution RaiseBefore(User user, IssueResolution entity, IssueResolution previous, BeforeIssueResolutionDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                IssueResolutionEventArgs beforeArgs = new IssueResolutionEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                Delegate[] handlers = del.GetInvocationList();
                foreach (Delegate delg in handlers)
                {
                    if (IsPluginEnabled(delg.Target as IGeminiListener))
                    {
                        BeforeIssueResolutionDelegate d = (BeforeIssueResolutionDelegate)delg;
                        entity = d(beforeArgs);
                        if (true == beforeArgs.Cancel)
                            throw new OperationCanceledException(beforeArgs.CancelMessage);
                        else
                            beforeArgs.Entity = entity;
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// Resolution create and delete reuse the entity as previous.
        /// </summary>
        public IssueResolution BeforeCreated(User user, IssueResolution entity)
        {
            return RaiseBefore(user, entity, entity, BeforeIssueResolutionCreatedEvent);

        }

        public IssueResolution BeforeUpdated(User user, IssueResolution entity, IssueResolution previous)
        {
            return RaiseBefore(user, entity, previous, BeforeIssueResolutionUpdatedEvent);

        }

        public IssueResolution BeforeDeleted(User user, IssueResolution entity)
        {
            return RaiseBefore(user, entity, entity, BeforeIssueResolutionDeletedEvent);
        }

        /// <summary>
        /// Resolution after-handlers are notification only, each invoked through
        /// PluginDelegateInvoker with the resolution label.
        /// </summary>
        void RaiseAfter(Action<IssueResolutionEventArgs> del,
            User user, IssueResolution entity, IssueResolution previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                IssueResolutionEventArgs afterArgs = new IssueResolutionEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                Delegate[] handlers = del.GetInvocationList();
                foreach (Delegate delg in handlers)
                {
                    if (IsPluginEnabled(delg.Target as IGeminiListener))
                    {
                        Action<IssueResolutionEventArgs> d = (Action<IssueResolutionEventArgs>)delg;
                        PluginDelegateInvoker.Invoke(d, afterArgs, "After Issue Resolution Event");
                    }
                }
            }
        }

        /// <summary>
        /// Previous is the entity itself here and on delete. Update passes the stored resolution.
        /// </summary>
        public void AfterCreated(User user, IssueResolution entity)
        {
            RaiseAfter(AfterIssueResolutionCreatedEvent,
                user, entity, entity);
        }

        public void AfterUpdated(User user, IssueResolution entity, IssueResolution previous)
        {
            RaiseAfter(AfterIssueResolutionUpdatedEvent,
                user, entity, previous);
        }

        public void AfterDeleted(User user, IssueResolution entity)
        {
            RaiseAfter(AfterIssueResolutionDeletedEvent,
                user, entity, entity);
        }

        /// <summary>
        /// Test types have only an after path here. Handlers receive TestTypeEventArgs built from
        /// TestTypeOLD entities and are called through PluginDelegateInvoker with the test type
        /// label. None of them can cancel or replace the entity.
        /// </summary>
        void RaiseAfter(Action<TestTypeEventArgs> del,
            User user, TestTypeOLD entity, TestTypeOLD previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                TestTypeEventArgs afterArgs = new TestTypeEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

                Delegate[] handlers = del.GetInvocationList();
                foreach (Delegate delg in handlers)
                {
                    if (IsPluginEnabled(delg.Target as IGeminiListener))
                    {
                        Action<TestTypeEventArgs> d = (Action<TestTypeEventArgs>)delg;
                        PluginDelegateInvoker.Invoke(d, afterArgs, "After Test Type Event");
                    }
                }
            }
        }

        /// <summary>
        /// Creation passes the test type as its own previous.
        /// </summary>
        public void AfterCreated(User user, TestTypeOLD entity)
        {
            RaiseAfter(AfterTestTypeCreatedEvent,
                user, entity, entity);
        }

        /// <summary>
        /// Update is the only test type call with a distinct previous.
        /// </summary>
        public void AfterUpdated(User user, TestTypeOLD entity, TestTypeOLD previous)
        {
            RaiseAfter(AfterTestTypeUpdatedEvent,
                user, entity, previous);
        }

        /// <summary>
        /// Deletion passes the entity as previous, so handlers see the removed test type in both
        /// places.
        /// </summary>
        public void AfterDeleted(User user, TestTypeOLD entity)
        {
            RaiseAfter(AfterTestTypeDeletedEvent,
                user, entity, entity);
        }
    }
}
