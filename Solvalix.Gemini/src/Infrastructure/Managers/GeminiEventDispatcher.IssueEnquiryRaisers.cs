/*
 * Passes changes to issues, issue comments, enquiry queues, SMTP servers, mailboxes and match
 * expressions to plugin handlers stored in the dispatcher's event fields, in two phases. The
 * "Before" raisers take a snapshot of a handler list and skip any handler whose target fails
 * IsPluginEnabled. Each enabled handler's returned entity is fed to the next handler through
 * eventArgs.Entity, so the caller gets back the entity as rewritten by the whole chain. A handler
 * can set Cancel, which stops the chain by throwing OperationCanceledException with CancelMessage,
 * so a Before raiser must run before the change is committed if plugins are to veto it. The
 * "After" raisers only notify: they pass each enabled handler to PluginDelegateInvoker.Invoke with
 * a label and read nothing back. The public dispatchers are thin wrappers that pick the event
 * field and decide what goes in as the previous value.
 */
namespace Solvalix.Gemini.Infrastructure.Managers
{
    using Solvalix.Gemini.Commons;
    using Solvalix.Gemini.Commons.Breeze;
    using Solvalix.Gemini.Commons.Dto;
    using Solvalix.Gemini.Commons.Entity;
    using Solvalix.Gemini.Extensibility.Events;
    using System;

    public sealed partial class GeminiEventDispatcher
    {
        /// <summary>
        /// Calls the RaiseBeforeIssue overload that takes the event ahead of the previous value.
        /// The cast on null gives that argument the IssueDto type, so overload resolution can pick
        /// the matching method.
        /// </summary>
        public IssueDto BeforeIssueCreatedDispatcher(UserContext user,IssueDto issue)
        {
            return RaiseBeforeIssue(user, issue, _beforeIssueDtoCreatedEvent, (IssueDto)null);
        }

        public IssueDto BeforeIssueUpdatedDispatcher(UserContext user, IssueDto issue, IssueDto previous)
        {
            // Same overload as the create case, but the caller's previous DTO goes in instead of
            // null, so update handlers get both the old and the new value.
            return RaiseBeforeIssue(user, issue, _beforeIssueDtoUpdatedEvent, previous);
        }

        public IssueDto BeforeIssueCopyDispatcher(UserContext user, IssueDto issue)
        {
            // Like the DTO create dispatcher, this passes a typed null as the previous issue; only
            // the event field differs.
            return RaiseBeforeIssue(user, issue, _beforeIssueCopyEvent, (IssueDto)null);
        }

        public IssueDto CopyIssueCompleteDispatcher(UserContext user, IssueDto previous, IssueDto newIssue)
        {
            // The parameters come in as previous then newIssue, but the raiser gets newIssue as
            // the entity and previous last. Handlers therefore treat the new copy as the entity
            // being changed, and the result the caller gets back is that possibly rewritten copy.
            return RaiseBeforeIssue(user, newIssue, _copyIssueCompleteEvent, previous);
        }

        /// <summary>
        /// Notifies every enabled after-issue handler through one shared IssueEventArgs. Unlike the
        /// before raisers, it reads no return value and never checks Cancel, so handlers here
        /// cannot change or stop the operation.
        /// </summary>
        private void RaiseAfterIssue(UserContext user, Issue issue, Issue previous, Action<IssueEventArgs> del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                // Handlers get a new Issue built from issue rather than the caller's own instance,
                // while previous is handed over as it is.
                var eventArgs = new IssueEventArgs(GeminiApp.GeminiContext(), user.User.Entity, new Issue(issue), previous);
                // The requesting user's URL is added to GeminiUrls once, before the loop, so every
                // handler sees the same single entry.
                eventArgs.GeminiUrls.Add(new Pair<string, System.Collections.Generic.List<int>>(user.Url, new System.Collections.Generic.List<int>() { 1 }));
                // The invocation list is an array taken at this moment, so handlers added or
                // removed while the loop runs don't change which ones are called.
                Delegate[] invocationList = del.GetInvocationList();

                foreach (Delegate handler in invocationList)
                {
                    // Target is null for static handlers, and the cast gives null for methods on
                    // types that don't implement IGeminiListener; in both cases IsPluginEnabled
                    // receives null and alone decides whether the handler runs.
                    var listener = handler.Target as IGeminiListener;

                    if (IsPluginEnabled(listener))
                    {
                        var issueDel = (Action<IssueEventArgs>)handler;
                        // After handlers go through PluginDelegateInvoker with a label naming the
                        // event, instead of being called directly as the before handlers are.
                        PluginDelegateInvoker.Invoke(issueDel, eventArgs, "After Issue Event");
                    }
                }
            }
        }

        public void AfterIssueCreatedDispatcher(UserContext user, Issue issue, Issue previous)
        {
            RaiseAfterIssue(user, issue, previous, _afterIssueCreatedEvent);
        }

        public void AfterIssueCopyDispatcher(UserContext user, IssueDto previous, IssueDto newIssue)
        {
            // Uses a RaiseAfterIssue overload that takes IssueDto values with the event before the
            // previous value; newIssue is the entity and previous is the prior value.
            RaiseAfterIssue(user, newIssue, _afterIssueDtoCopyEvent, previous);
        }

        public void AfterIssueUpdatedDispatcher(UserContext user, Issue issue, Issue previous)
        {
            RaiseAfterIssue(user, issue, previous, _afterIssueUpdatedEvent);
        }

        public void AfterIssueDeletedDispatcher(UserContext user,Issue issue)
        {
            // The deleted issue is passed as both the current and the previous value, so handlers
            // of this event see two identical arguments.
            RaiseAfterIssue(user, issue, issue, _afterIssueDeletedEvent);
        }

        public void AfterIssueStatusChangeDispatcher(UserContext user, Issue issue, Issue previous)
        {
            RaiseAfterIssue(user, issue, previous, _afterIssueStatusChangeEvent);
        }

        public void AfterIssueResolutionChangeDispatcher(UserContext user, Issue issue, Issue previous)
        {
            RaiseAfterIssue(user, issue, previous, _afterIssueResolutionChangeEvent);
        }

        public void AfterIssueCommentedDispatcher(UserContext user, IssueComment comment, IssueDto issue)
        {
            // Reading the field once into a local means the null check and GetInvocationList act
            // on the same delegate, even if the field is reassigned in between.
            var del = _afterIssueCommentedEvent;

            if (del != null && del.GetInvocationList().Length > 0)
            {
                // Comment events carry the comment as the entity, together with the issue DTO it
                // was made on.
                var eventArgs = new IssueCommentEventArgs(GeminiApp.GeminiContext(), user.User.Entity, comment, issue);
                eventArgs.GeminiUrls.Add(new Pair<string, System.Collections.Generic.List<int>>(user.Url, new System.Collections.Generic.List<int>() { 1 }));

                Delegate[] invocationList = del.GetInvocationList();

                // Same filtering as the issue raisers: a snapshot of the list, with each handler
                // gated by IsPluginEnabled on its target.
                foreach (Delegate handler in invocationList)
                {
                    var listener = handler.Target as IGeminiListener;

                    if (IsPluginEnabled(listener))
                    {
                        var issueCommentDel = (Action<IssueCommentEventArgs>)handler;
                        // Results are ignored here, as in RaiseAfterIssue; the label tells this
                        // event apart from the issue events.
                        PluginDelegateInvoker.Invoke(issueCommentDel, eventArgs, "After Issue Comment Event");
                    }
                }
            }
        }

        public void AfterIssueAssignedDispatcher(UserContext user, Issue issue, Issue previous)
        {
            RaiseAfterIssue(user, issue, previous, _afterIssueAssignedEvent);
        }

        public void AfterIssueClosedDispatcher(UserContext user, Issue issue, Issue previous)
        {
            RaiseAfterIssue(user, issue, previous, _afterIssueClosedEvent);
        }

        public void AfterIssueWatcherDispatcher(UserContext user, int iWatcherUserID, Issue issue, Issue previous)
        {
            // Only the issue pair reaches the handlers; the event args built by RaiseAfterIssue
            // have no slot for the watcher user ID.
            RaiseAfterIssue(user, issue, previous, _afterIssueWatcherEvent);
        }

        /// <summary>
        /// Runs enabled handlers in list order and threads the entity through them. For example,
        /// with enabled handlers A and B, A gets the caller's issue and returns X; Entity becomes
        /// X, B sees X and returns Y, and Y is returned. If A sets Cancel, X is discarded, B never
        /// runs and the caller gets only the exception.
        /// </summary>
        private Issue RaiseBeforeIssue(UserContext user, Issue issue, Issue previous, BeforeIssueDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                // Unlike RaiseAfterIssue, the caller's own issue instance goes into the args, so a
                // handler that changes it in place changes the caller's object too.
                var eventArgs = new IssueEventArgs(GeminiApp.GeminiContext(), user.User.Entity, issue, previous);
                eventArgs.GeminiUrls.Add(new Pair<string, System.Collections.Generic.List<int>>(user.Url, new System.Collections.Generic.List<int>() { 1 }));

                Delegate[] invocationList = del.GetInvocationList();

                foreach (Delegate handler in invocationList)
                {
                    var listener = handler.Target as IGeminiListener;

                    if (IsPluginEnabled(listener))
                    {
                        // The cast is valid because every entry in this invocation list comes from
                        // a delegate of type BeforeIssueDelegate.
                        var issueDel = (BeforeIssueDelegate)handler;

                        // The handler is called directly, so any exception it throws reaches the
                        // caller and ends the chain. A handler that returns null makes issue null
                        // for the later handlers and for the caller.
                        issue = issueDel(eventArgs);

                        // Cancel is checked after each handler. It is set on the shared args, so
                        // once one handler sets it, the chain stops there.
                        if (eventArgs.Cancel)
                            throw new OperationCanceledException(eventArgs.CancelMessage);

                        // Writing the result back into Entity is what lets the next handler see
                        // earlier changes; previous is not touched inside the loop.
                        eventArgs.Entity = issue;
                    }
                }
            }
            // With no subscribers, or no enabled ones, this is the issue that was passed in,
            // unchanged.
            return issue;
        }

        public Issue BeforeIssueCreatedDispatcher(UserContext user, Issue issue, Issue previous)
        {
            return RaiseBeforeIssue(user, issue, previous, _beforeIssueCreatedEvent);
        }

        public Issue BeforeIssueUpdatedDispatcher(UserContext user, Issue issue, Issue previous)
        {
            return RaiseBeforeIssue(user, issue, previous, _beforeIssueUpdatedEvent);
        }

        public Issue BeforeIssueDeletedDispatcher(UserContext user, Issue issue)
        {
            // As with the after-delete event, the issue goes in as both the entity and the
            // previous value.
            return RaiseBeforeIssue(user, issue, issue, _beforeIssueDeletedEvent);
        }

        public Issue BeforeIssueStatusChangeDispatcher(UserContext user, Issue issue, Issue previous)
        {
            return RaiseBeforeIssue(user, issue, previous, _beforeIssueStatusChangeEvent);
        }

        public Issue BeforeIssueResolutionChangeDispatcher(UserContext user, Issue issue, Issue previous)
        {
            return RaiseBeforeIssue(user, issue, previous, _beforeIssueResolutionChangeEvent);
        }

        public IssueComment BeforeIssueCommentedDispatcher(UserContext user, IssueComment comment, IssueDto issue)
        {
            // A local copy, as in AfterIssueCommentedDispatcher, so the check and the list use one
            // delegate instance.
            var del = _beforeIssueCommentedEvent;

            if (del != null && del.GetInvocationList().Length > 0)
            {
                // The args come from the same IssueCommentEventArgs constructor as the
                // after-comment event, so the comment is the entity the handlers can replace.
                var eventArgs = new IssueCommentEventArgs(GeminiApp.GeminiContext(), user.User.Entity, comment, issue);
                eventArgs.GeminiUrls.Add(new Pair<string, System.Collections.Generic.List<int>>(user.Url, new System.Collections.Generic.List<int>() { 1 }));
                Delegate[] invocationList = del.GetInvocationList();

                foreach (Delegate handler in invocationList)
                {
                    var listener = handler.Target as IGeminiListener;

                    if (IsPluginEnabled(listener))
                    {
                        var issueCommentDel = (BeforeIssueCommentDelegate)handler;

                        // Each enabled handler's returned comment replaces the current one, in the
                        // same way RaiseBeforeIssue chains issues.
                        comment = issueCommentDel(eventArgs);

                        // A cancel ends the chain with the exception and no comment is returned,
                        // so the caller never gets a partly processed comment.
                        if (eventArgs.Cancel)
                            throw new OperationCanceledException(eventArgs.CancelMessage);

                        // The next handler sees the comment as the previous handler left it.
                        eventArgs.Entity = comment;
                    }
                }
            }

            // Unchanged from the argument when no handler is subscribed or enabled.
            return comment;
        }

        public Issue BeforeIssueAssignedDispatcher(UserContext user, Issue issue, Issue previous)
        {
            return RaiseBeforeIssue(user, issue, previous, _beforeIssueAssignedEvent);
        }

        public Issue BeforeIssueClosedDispatcher(UserContext user, Issue issue, Issue previous)
        {
            return RaiseBeforeIssue(user, issue, previous, _beforeIssueClosedEvent);
        }

        public Issue BeforeIssueWatcherDispatcher(UserContext user, int iWatcherUserID, Issue issue, Issue previous)
        {
            return RaiseBeforeIssue(user, issue, previous, _beforeIssueWatcherEvent);
        }
        
        /// <summary>
        /// Enquiry queue events get the User entity directly rather than a UserContext, and no
        /// GeminiUrls entry is added to their args.
        /// </summary>
        private void RaiseAfter(Action<EnquiryQueueEventArgs> del, Solvalix.Gemini.Commons.Entity.User user, EnquiryQueue entity, EnquiryQueue previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var eventArgs = new EnquiryQueueEventArgs(GeminiApp.GeminiContext(), user, entity, previous);
                Delegate[] invocationList = del.GetInvocationList();

                foreach (Delegate handler in invocationList)
                {
                    var listener = handler.Target as IGeminiListener;

                    if (IsPluginEnabled(listener))
                    {
                        var issueDel = (Action<EnquiryQueueEventArgs>)handler;

                        // Notification only: the return value and Cancel are not looked at.
                        PluginDelegateInvoker.Invoke(issueDel, eventArgs, "After Queue Event");
                    }
                }
            }
        }

        public void AfterCreated(Solvalix.Gemini.Commons.Entity.User user, EnquiryQueue entity)
        {
            // A created queue has no earlier state, so the entity is passed as its own previous
            // value.
            RaiseAfter(_afterEnquiryQueueCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(Solvalix.Gemini.Commons.Entity.User user, EnquiryQueue entity, EnquiryQueue previous)
        {
            RaiseAfter(_afterEnquiryQueueUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(Solvalix.Gemini.Commons.Entity.User user, EnquiryQueue entity)
        {
            // The deleted queue is passed as both the entity and the previous value.
            RaiseAfter(_afterEnquiryQueueDeletedEvent, user, entity, entity);
        }

        /// <summary>
        /// Same chaining and cancel rules as RaiseBeforeIssue, applied to EnquiryQueue with
        /// BeforeEnquiryQueueDelegate handlers.
        /// </summary>
        private EnquiryQueue RaiseBefore(Solvalix.Gemini.Commons.Entity.User user, EnquiryQueue queue, EnquiryQueue previous, BeforeEnquiryQueueDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var eventArgs = new EnquiryQueueEventArgs(GeminiApp.GeminiContext(), user, queue, previous);
                Delegate[] invocationList = del.GetInvocationList();

                foreach (Delegate handler in invocationList)
                {
                    var listener = handler.Target as IGeminiListener;

                    if (IsPluginEnabled(listener))
                    {
                        var issueDel = (BeforeEnquiryQueueDelegate)handler;

                        // The returned queue replaces the one passed in and is handed on to the
                        // next handler.
                        queue = issueDel(eventArgs);

                        // Throws before Entity is updated, so no later handler runs once one
                        // cancels.
                        if (eventArgs.Cancel)
                            throw new OperationCanceledException(eventArgs.CancelMessage);

                        eventArgs.Entity = queue;
                    }
                }
            }
            // The input queue when nothing ran, or the last enabled handler's result.
            return queue;
        }

        public EnquiryQueue BeforeCreated(Solvalix.Gemini.Commons.Entity.User user, EnquiryQueue entity)
        {
            // Create and delete both pass the entity as previous, so before handlers can't tell
            // them apart by comparing the two; only the event field differs.
            return RaiseBefore(user, entity, entity, _beforeEnquiryQueueCreatedEvent);
        }

        public EnquiryQueue BeforeUpdated(Solvalix.Gemini.Commons.Entity.User user, EnquiryQueue entity, EnquiryQueue previous)
        {
            return RaiseBefore(user, entity, previous, _beforeEnquiryQueueUpdatedEvent);
        }

        public EnquiryQueue BeforeDeleted(Solvalix.Gemini.Commons.Entity.User user, EnquiryQueue entity)
        {
            return RaiseBefore(user, entity, entity, _beforeEnquiryQueueDeletedEvent);
        }
        /// <summary>
        /// Overload for EnquirySmtpServer. It is chosen by the types of the event field and the
        /// entity, and it uses the same notify-only loop as the queue version.
        /// </summary>
        private void RaiseAfter(Action<EnquirySmtpServerEventArgs> del, Solvalix.Gemini.Commons.Entity.User user, EnquirySmtpServer entity, EnquirySmtpServer previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var eventArgs = new EnquirySmtpServerEventArgs(GeminiApp.GeminiContext(), user, entity, previous);
                Delegate[] invocationList = del.GetInvocationList();

                foreach (Delegate handler in invocationList)
                {
                    var listener = handler.Target as IGeminiListener;

                    if (IsPluginEnabled(listener))
                    {
                        var issueDel = (Action<EnquirySmtpServerEventArgs>)handler;

                        // The label passed with this event is the same text the queue and match
                        // expression raisers use.
                        PluginDelegateInvoker.Invoke(issueDel, eventArgs, "After Queue Event");
                    }
                }
            }
        }

        public void AfterCreated(Solvalix.Gemini.Commons.Entity.User user, EnquirySmtpServer entity)
        {
            // The new server is passed as its own previous value, as for queues.
            RaiseAfter(_afterEnquirySmtpServerCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(Solvalix.Gemini.Commons.Entity.User user, EnquirySmtpServer entity, EnquirySmtpServer previous)
        {
            RaiseAfter(AfterEnquirySmtpServerUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(Solvalix.Gemini.Commons.Entity.User user, EnquirySmtpServer entity)
        {
            RaiseAfter(AfterEnquirySmtpServerDeletedEvent, user, entity, entity);
        }

        /// <summary>
        /// Here the parameter named queue holds an EnquirySmtpServer. Each enabled handler's result
        /// replaces it and is written back to Entity, and Cancel aborts the chain with
        /// OperationCanceledException.
        /// </summary>
        private EnquirySmtpServer RaiseBefore(Solvalix.Gemini.Commons.Entity.User user, EnquirySmtpServer queue, EnquirySmtpServer previous, BeforeEnquirySmtpServerDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var eventArgs = new EnquirySmtpServerEventArgs(GeminiApp.GeminiContext(), user, queue, previous);
                Delegate[] invocationList = del.GetInvocationList();

                foreach (Delegate handler in invocationList)
                {
                    var listener = handler.Target as IGeminiListener;

                    if (IsPluginEnabled(listener))
                    {
                        var issueDel = (BeforeEnquirySmtpServerDelegate)handler;

                        // A null returned by a handler is passed on to later handlers and may be
                        // what the method returns.
                        queue = issueDel(eventArgs);

                        if (eventArgs.Cancel)
                            throw new OperationCanceledException(eventArgs.CancelMessage);

                        eventArgs.Entity = queue;
                    }
                }
            }
            // Unchanged from the argument when no handler is subscribed or enabled.
            return queue;
        }

        public EnquirySmtpServer BeforeCreated(Solvalix.Gemini.Commons.Entity.User user, EnquirySmtpServer entity)
        {
            // Create passes the entity as previous; update passes the caller's previous value;
            // delete passes the entity again.
            return RaiseBefore(user, entity, entity, BeforeEnquirySmtpServerCreatedEvent);
        }

        public EnquirySmtpServer BeforeUpdated(Solvalix.Gemini.Commons.Entity.User user, EnquirySmtpServer entity, EnquirySmtpServer previous)
        {
            return RaiseBefore(user, entity, previous, BeforeEnquirySmtpServerUpdatedEvent);
        }

        public EnquirySmtpServer BeforeDeleted(Solvalix.Gemini.Commons.Entity.User user, EnquirySmtpServer entity)
        {
            return RaiseBefore(user, entity, entity, BeforeEnquirySmtpServerDeletedEvent);
        }

        /// <summary>
        /// Mailbox overload of the notify-only raiser, with its own label for
        /// PluginDelegateInvoker.
        /// </summary>
        private void RaiseAfter(Action<EnquiryMailboxEventArgs> del, Solvalix.Gemini.Commons.Entity.User user, EnquiryMailbox entity, EnquiryMailbox previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var eventArgs = new EnquiryMailboxEventArgs(GeminiApp.GeminiContext(), user, entity, previous);
                Delegate[] invocationList = del.GetInvocationList();

                foreach (Delegate handler in invocationList)
                {
                    var listener = handler.Target as IGeminiListener;

                    if (IsPluginEnabled(listener))
                    {
                        var issueDel = (Action<EnquiryMailboxEventArgs>)handler;

                        PluginDelegateInvoker.Invoke(issueDel, eventArgs, "After Mailbox Event");
                    }
                }
            }
        }

        public void AfterCreated(Solvalix.Gemini.Commons.Entity.User user, EnquiryMailbox entity)
        {
            // The created mailbox is passed as both the entity and the previous value.
            RaiseAfter(AfterEnquiryMailboxCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(Solvalix.Gemini.Commons.Entity.User user, EnquiryMailbox entity, EnquiryMailbox previous)
        {
            RaiseAfter(AfterEnquiryMailboxUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(Solvalix.Gemini.Commons.Entity.User user, EnquiryMailbox entity)
        {
            RaiseAfter(AfterEnquiryMailboxDeletedEvent, user, entity, entity);
        }

        /// <summary>
        /// Mailbox version of the chaining before raiser: results flow from one handler to the next
        /// through Entity, and a Cancel throws and stops the chain.
        /// </summary>
        private EnquiryMailbox RaiseBefore(Solvalix.Gemini.Commons.Entity.User user, EnquiryMailbox queue, EnquiryMailbox previous, BeforeEnquiryMailboxDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var eventArgs = new EnquiryMailboxEventArgs(GeminiApp.GeminiContext(), user, queue, previous);
                Delegate[] invocationList = del.GetInvocationList();

                foreach (Delegate handler in invocationList)
                {
                    var listener = handler.Target as IGeminiListener;

                    if (IsPluginEnabled(listener))
                    {
                        var issueDel = (BeforeEnquiryMailboxDelegate)handler;

                        // The returned mailbox becomes the current value for the handlers after
                        // this one.
                        queue = issueDel(eventArgs);

                        if (eventArgs.Cancel)
                            throw new OperationCanceledException(eventArgs.CancelMessage);

                        eventArgs.Entity = queue;
                    }
                }
            }
            // Unchanged from the argument when no handler is subscribed or enabled.
            return queue;
        }

        public EnquiryMailbox BeforeCreated(Solvalix.Gemini.Commons.Entity.User user, EnquiryMailbox entity)
        {
            // Entity doubles as previous for create and delete; only update passes a separate
            // previous value.
            return RaiseBefore(user, entity, entity, BeforeEnquiryMailboxCreatedEvent);
        }

        public EnquiryMailbox BeforeUpdated(Solvalix.Gemini.Commons.Entity.User user, EnquiryMailbox entity, EnquiryMailbox previous)
        {
            return RaiseBefore(user, entity, previous, BeforeEnquiryMailboxUpdatedEvent);
        }

        public EnquiryMailbox BeforeDeleted(Solvalix.Gemini.Commons.Entity.User user, EnquiryMailbox entity)
        {
            return RaiseBefore(user, entity, entity, BeforeEnquiryMailboxDeletedEvent);
        }
        /// <summary>
        /// MatchExpression overload of the notify-only raiser; the overloads differ only in the
        /// event-args type and the delegate cast.
        /// </summary>
        private void RaiseAfter(Action<MatchExpressionEventArgs> del, Solvalix.Gemini.Commons.Entity.User user, MatchExpression entity, MatchExpression previous)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var eventArgs = new MatchExpressionEventArgs(GeminiApp.GeminiContext(), user, entity, previous);
                Delegate[] invocationList = del.GetInvocationList();

                foreach (Delegate handler in invocationList)
                {
                    var listener = handler.Target as IGeminiListener;

                    if (IsPluginEnabled(listener))
                    {
                        var issueDel = (Action<MatchExpressionEventArgs>)handler;

                        // As with the other after raisers, the handler's outcome is not read here.
                        PluginDelegateInvoker.Invoke(issueDel, eventArgs, "After Queue Event");
                    }
                }
            }
        }

        public void AfterCreated(Solvalix.Gemini.Commons.Entity.User user, MatchExpression entity)
        {
            // The created expression is passed as its own previous value.
            RaiseAfter(AfterMatchExpressionCreatedEvent, user, entity, entity);
        }

        public void AfterUpdated(Solvalix.Gemini.Commons.Entity.User user, MatchExpression entity, MatchExpression previous)
        {
            RaiseAfter(AfterMatchExpressionUpdatedEvent, user, entity, previous);
        }

        public void AfterDeleted(Solvalix.Gemini.Commons.Entity.User user, MatchExpression entity)
        {
            RaiseAfter(AfterMatchExpressionDeletedEvent, user, entity, entity);
        }

        /// <summary>
        /// MatchExpression version of the chaining before raiser, with the same cancel-and-throw
        /// rule.
        /// </summary>
        private MatchExpression RaiseBefore(Solvalix.Gemini.Commons.Entity.User user, MatchExpression queue, MatchExpression previous, BeforeMatchExpressionDelegate del)
        {
            if (del != null && del.GetInvocationList().Length > 0)
            {
                var eventArgs = new MatchExpressionEventArgs(GeminiApp.GeminiContext(), user, queue, previous);
                Delegate[] invocationList = del.GetInvocationList();

                foreach (Delegate handler in invocationList)
                {
                    var listener = handler.Target as IGeminiListener;

                    if (IsPluginEnabled(listener))
                    {
                        var issueDel = (BeforeMatchExpressionDelegate)handler;

                        // The returned expression replaces the current one and is handed on
                        // through Entity.
                        queue = issueDel(eventArgs);

                        if (eventArgs.Cancel)
                            throw new OperationCanceledException(eventArgs.CancelMessage);

                        eventArgs.Entity = queue;
                    }
                }
            }
            // The result of the last enabled handler, or the input when none ran.
            return queue;
        }

        public MatchExpression BeforeCreated(Solvalix.Gemini.Commons.Entity.User user, MatchExpression entity)
        {
            // Create and delete pass the entity as previous; the update dispatcher below passes
            // the caller's previous expression.
            return RaiseBefore(user, entity, entity, BeforeMatchExpressionCreatedEvent);
        }

        public MatchExpression BeforeUpdated(Solvalix.Gemini.Commons.Entity.User user, MatchExpression entity, MatchExpression previous)
        {
            return RaiseBefore(user, entity, previous, BeforeMatchExpressionUpdatedEvent);
        }

        public MatchExpression BeforeDeleted(Solvalix.Gemini.Commons.Entity.User user, MatchExpression entity)
        {
            return RaiseBefore(user, entity, entity, BeforeMatchExpressionDeletedEvent);
        }
    }
}
