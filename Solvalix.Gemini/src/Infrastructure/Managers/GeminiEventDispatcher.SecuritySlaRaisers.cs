/*
 * Runs plugin listeners around the create, update and delete operations of project groups,
 * organizations, rules and actions, SLAs, working-day calendars, permission sets, report
 * permissions and issues. Each entity type has a private "before" raiser and a private "after"
 * raiser, and public BeforeX/AfterX methods that pick the matching event and call them. A before
 * raiser passes the entity through each enabled handler in turn, feeding each result to the next.
 * It throws OperationCanceledException when a handler sets Cancel, and returns the final entity
 * for the caller to use. An after raiser returns nothing and hands each enabled handler to
 * PluginDelegateInvoker with a descriptive label.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Solvalix.Gemini;
using Solvalix.Gemini.Commons;
namespace Solvalix.Gemini.Infrastructure.Managers {
    public sealed partial class GeminiEventDispatcher {
        /// <summary>
        /// Forwards to the RaiseBefore overload for ProjectGroup. The overload is chosen by the
        /// delegate type of BeforeProjectGroupCreatedEvent. Callers should keep the returned
        /// instance, because a listener may replace the group.
        /// </summary>
        public Solvalix.Gemini.Commons.Entity.Security.ProjectGroup BeforeCreated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.ProjectGroup entity) {
            // On create there is no earlier state, so the new entity is passed as both the current
            // value and the previous one.
            return this.RaiseBefore (user, entity, entity, this.BeforeProjectGroupCreatedEvent);
        }
        /// <summary>
        /// Unlike create and delete, update passes the caller's prior state separately, so
        /// listeners can compare the two.
        /// </summary>
        public Solvalix.Gemini.Commons.Entity.Security.ProjectGroup BeforeUpdated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.ProjectGroup entity, Solvalix.Gemini.Commons.Entity.Security.ProjectGroup previous) {
            return this.RaiseBefore (user, entity, previous, this.BeforeProjectGroupUpdatedEvent);
        }
        /// <summary>
        /// On delete the entity being removed is also passed as previous, as on create.
        /// </summary>
        public Solvalix.Gemini.Commons.Entity.Security.ProjectGroup BeforeDeleted (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.ProjectGroup entity) {
            return this.RaiseBefore (user, entity, entity, this.BeforeProjectGroupDeletedEvent);
        }
        /// <summary>
        /// Fires the Organization after-events once the change has been made. A single
        /// OrganizationEventArgs is built and shared by every handler, so a change one handler
        /// makes to it is visible to the handlers after it.
        /// </summary>
        private void RaiseAfter (Action<Solvalix.Gemini.Extensibility.Events.OrganizationEventArgs> del, Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.Organization entity, Solvalix.Gemini.Commons.Entity.Security.Organization previous) {
            // With no subscribers the method returns at once, and the Gemini context is never
            // fetched.
            if (del != null && del.GetInvocationList ().Length > 0) {
                var e = new Solvalix.Gemini.Extensibility.Events.OrganizationEventArgs (GeminiApp.GeminiContext (), user, entity, previous);
                // GetInvocationList returns a snapshot array, so handlers added or removed while
                // this loop runs do not affect the current pass.
                var actions = del.GetInvocationList ();
                foreach (var item in actions) {
                    // Each handler is checked on its own. A target that is not an IGeminiListener
                    // reaches IsPluginEnabled as null, and that method decides whether the handler
                    // runs.
                    if (IsPluginEnabled (item.Target as Solvalix.Gemini.Extensibility.Events.IGeminiListener)) {
                        // Every entry in the invocation list of an Action<OrganizationEventArgs>
                        // has that same type, so this cast matches what the event holds.
                        Action<Solvalix.Gemini.Extensibility.Events.OrganizationEventArgs> action = (Action<Solvalix.Gemini.Extensibility.Events.OrganizationEventArgs>)item;
                        // The call goes through PluginDelegateInvoker instead of invoking
                        // directly, with a label naming the event kind. The before raisers call
                        // their handlers directly.
                        GeminiEventDispatcher.PluginDelegateInvoker.Invoke (action, e, "After Organization Event");
                    }
                }
            }
        }
        /// <summary>
        /// The created organization is passed as previous as well, so after-create listeners see
        /// identical current and previous values.
        /// </summary>
        public void AfterCreated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.Organization entity) {
            this.RaiseAfter (this.AfterOrganizationCreatedEvent, user, entity, entity);
        }
        /// <summary>
        /// Listeners get both states, which lets them detect which fields changed.
        /// </summary>
        public void AfterUpdated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.Organization entity, Solvalix.Gemini.Commons.Entity.Security.Organization previous) {
            this.RaiseAfter (this.AfterOrganizationUpdatedEvent, user, entity, previous);
        }
        public void AfterDeleted (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.Organization entity) {
            this.RaiseAfter (this.AfterOrganizationDeletedEvent, user, entity, entity);
        }
        /// <summary>
        /// Runs the Organization before-handlers as a pipeline. For example, with enabled handlers
        /// A and B, A receives the caller's organization and returns X. e.Entity becomes X, B
        /// returns Y, and Y is returned. A disabled handler is skipped, and the value passes it
        /// unchanged.
        /// </summary>
        private Solvalix.Gemini.Commons.Entity.Security.Organization RaiseBefore (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.Organization organization, Solvalix.Gemini.Commons.Entity.Security.Organization previous, GeminiEventDispatcher.BeforeOrganizationDelegate del) {
            // With no subscribers the organization passed in is returned as is.
            if (del != null && del.GetInvocationList ().Length > 0) {
                var e = new Solvalix.Gemini.Extensibility.Events.OrganizationEventArgs (GeminiApp.GeminiContext (), user, organization, previous);
                var actions = del.GetInvocationList ();
                foreach (var item in actions) {
                    if (IsPluginEnabled (item.Target as Solvalix.Gemini.Extensibility.Events.IGeminiListener)) {
                        GeminiEventDispatcher.BeforeOrganizationDelegate f = (GeminiEventDispatcher.BeforeOrganizationDelegate)item;
                        // The handler's return value replaces the running organization. If a
                        // handler returns null, the next handler sees null and null is returned.
                        organization = f (e);
                        // Cancel is checked after each handler. The first handler that cancels
                        // stops the chain, and its CancelMessage becomes the exception message.
                        // Later handlers do not run, and the caller gets no entity back.
                        if (e.Cancel) {
                            throw new OperationCanceledException (e.CancelMessage);
                        }
                        // This makes the next handler receive the previous handler's output rather
                        // than the original input.
                        e.Entity = organization;
                    }
                }
            }
            // The result is the output of the last enabled handler, or the input when no handler
            // ran.
            return organization;
        }
        /// <summary>
        /// Callers should continue with the returned organization, since before-create listeners
        /// may substitute or alter it.
        /// </summary>
        public Solvalix.Gemini.Commons.Entity.Security.Organization BeforeCreated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.Organization entity) {
            return this.RaiseBefore (user, entity, entity, this.BeforeOrganizationCreatedEvent);
        }
        /// <summary>
        /// The previous state stays fixed in the event args through the chain. Only Entity is
        /// replaced between handlers.
        /// </summary>
        public Solvalix.Gemini.Commons.Entity.Security.Organization BeforeUpdated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.Organization entity, Solvalix.Gemini.Commons.Entity.Security.Organization previous) {
            return this.RaiseBefore (user, entity, previous, this.BeforeOrganizationUpdatedEvent);
        }
        public Solvalix.Gemini.Commons.Entity.Security.Organization BeforeDeleted (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.Organization entity) {
            // Reads the _beforeOrganizationDeletedEvent field where create and update use
            // properties. A null field yields the input unchanged.
            return this.RaiseBefore (user, entity, entity, this._beforeOrganizationDeletedEvent);
        }
        /// <summary>
        /// The RulesActions counterpart of the Organization after raiser, with the same filtering
        /// and shared args, logged as "After Rules and Actions Event".
        /// </summary>
        private void RaiseAfter (Action<Solvalix.Gemini.Extensibility.Events.RulesActionsEventArgs> del, Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.RulesActions entity, Solvalix.Gemini.Commons.Entity.SLA.RulesActions previous) {
            if (del != null && del.GetInvocationList ().Length > 0) {
                var e = new Solvalix.Gemini.Extensibility.Events.RulesActionsEventArgs (GeminiApp.GeminiContext (), user, entity, previous);
                var actions = del.GetInvocationList ();
                foreach (var item in actions) {
                    if (IsPluginEnabled (item.Target as Solvalix.Gemini.Extensibility.Events.IGeminiListener)) {
                        Action<Solvalix.Gemini.Extensibility.Events.RulesActionsEventArgs> action = (Action<Solvalix.Gemini.Extensibility.Events.RulesActionsEventArgs>)item;
                        GeminiEventDispatcher.PluginDelegateInvoker.Invoke (action, e, "After Rules and Actions Event");
                    }
                }
            }
        }
        /// <summary>
        /// The created rule set is passed as its own previous value.
        /// </summary>
        public void AfterCreated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.RulesActions entity) {
            this.RaiseAfter (this._afterRulesActionsCreatedEvent, user, entity, entity);
        }
        /// <summary>
        /// Both the new and prior RulesActions reach listeners through the event args.
        /// </summary>
        public void AfterUpdated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.RulesActions entity, Solvalix.Gemini.Commons.Entity.SLA.RulesActions previous) {
            this.RaiseAfter (this._afterRulesActionsUpdatedEvent, user, entity, previous);
        }
        /// <summary>
        /// The deleted rule set is passed as both current and previous.
        /// </summary>
        public void AfterDeleted (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.RulesActions entity) {
            this.RaiseAfter (this._afterRulesActionsDeletedEvent, user, entity, entity);
        }
        /// <summary>
        /// Chains enabled RulesActions before-handlers. Each handler's returned value becomes the
        /// input of the next, and the final value is returned to the caller.
        /// </summary>
        private Solvalix.Gemini.Commons.Entity.SLA.RulesActions RaiseBefore (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.RulesActions entity, Solvalix.Gemini.Commons.Entity.SLA.RulesActions previous, GeminiEventDispatcher.BeforeRulesActionsDelegate del) {
            if (del != null && del.GetInvocationList ().Length > 0) {
                var e = new Solvalix.Gemini.Extensibility.Events.RulesActionsEventArgs (GeminiApp.GeminiContext (), user, entity, previous);
                var actions = del.GetInvocationList ();
                foreach (var item in actions) {
                    if (IsPluginEnabled (item.Target as Solvalix.Gemini.Extensibility.Events.IGeminiListener)) {
                        GeminiEventDispatcher.BeforeRulesActionsDelegate f = (GeminiEventDispatcher.BeforeRulesActionsDelegate)item;
                        // A handler may return a different RulesActions instance, which replaces
                        // the one being saved.
                        entity = f (e);
                        // A cancel aborts the whole operation with OperationCanceledException.
                        // Nothing is returned in that case.
                        if (e.Cancel) {
                            throw new OperationCanceledException (e.CancelMessage);
                        }
                        e.Entity = entity;
                    }
                }
            }
            return entity;
        }
        /// <summary>
        /// The caller should persist the returned rule set, not the one it passed in.
        /// </summary>
        public Solvalix.Gemini.Commons.Entity.SLA.RulesActions BeforeCreated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.RulesActions entity) {
            return this.RaiseBefore (user, entity, entity, this._beforeRulesActionsCreatedEvent);
        }
        public Solvalix.Gemini.Commons.Entity.SLA.RulesActions BeforeUpdated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.RulesActions entity, Solvalix.Gemini.Commons.Entity.SLA.RulesActions previous) {
            // The previous value comes from the caller and is not changed by the handlers.
            return this.RaiseBefore (user, entity, previous, this._beforeRulesActionsUpdatedEvent);
        }
        public Solvalix.Gemini.Commons.Entity.SLA.RulesActions BeforeDeleted (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.RulesActions entity) {
            return this.RaiseBefore (user, entity, entity, this._beforeRulesActionsDeletedEvent);
        }
        /// <summary>
        /// The SLA counterpart of the after raiser. Handlers are filtered through IsPluginEnabled
        /// and run via PluginDelegateInvoker with the label "After SLA Event".
        /// </summary>
        private void RaiseAfter (Action<Solvalix.Gemini.Extensibility.Events.SLAEventArgs> del, Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.SLAData entity, Solvalix.Gemini.Commons.Entity.SLA.SLAData previous) {
            if (del != null && del.GetInvocationList ().Length > 0) {
                var e = new Solvalix.Gemini.Extensibility.Events.SLAEventArgs (GeminiApp.GeminiContext (), user, entity, previous);
                var actions = del.GetInvocationList ();
                foreach (var item in actions) {
                    if (IsPluginEnabled (item.Target as Solvalix.Gemini.Extensibility.Events.IGeminiListener)) {
                        Action<Solvalix.Gemini.Extensibility.Events.SLAEventArgs> action = (Action<Solvalix.Gemini.Extensibility.Events.SLAEventArgs>)item;
                        GeminiEventDispatcher.PluginDelegateInvoker.Invoke (action, e, "After SLA Event");
                    }
                }
            }
        }
        public void AfterCreated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.SLAData entity) {
            // On create, previous is the new SLA itself.
            this.RaiseAfter (this._afterSLACreatedEvent, user, entity, entity);
        }
        public void AfterUpdated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.SLAData entity, Solvalix.Gemini.Commons.Entity.SLA.SLAData previous) {
            // Listeners can compare the updated SLA with the prior one the caller supplies.
            this.RaiseAfter (this._afterSLAUpdatedEvent, user, entity, previous);
        }
        public void AfterDeleted (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.SLAData entity) {
            this.RaiseAfter (this._afterSLADeletedEvent, user, entity, entity);
        }
        /// <summary>
        /// Chains enabled SLA before-handlers in invocation-list order. The running sla value is
        /// replaced by each result and written back to e.Entity.
        /// </summary>
        private Solvalix.Gemini.Commons.Entity.SLA.SLAData RaiseBefore (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.SLAData sla, Solvalix.Gemini.Commons.Entity.SLA.SLAData previous, GeminiEventDispatcher.BeforeSLADelegate del) {
            if (del != null && del.GetInvocationList ().Length > 0) {
                var e = new Solvalix.Gemini.Extensibility.Events.SLAEventArgs (GeminiApp.GeminiContext (), user, sla, previous);
                var actions = del.GetInvocationList ();
                foreach (var item in actions) {
                    if (IsPluginEnabled (item.Target as Solvalix.Gemini.Extensibility.Events.IGeminiListener)) {
                        GeminiEventDispatcher.BeforeSLADelegate f = (GeminiEventDispatcher.BeforeSLADelegate)item;
                        // The returned SLA, which may be null or a new instance, is what the next
                        // handler and the caller receive.
                        sla = f (e);
                        // Checking right after each handler means a cancelling handler's returned
                        // value is discarded.
                        if (e.Cancel) {
                            throw new OperationCanceledException (e.CancelMessage);
                        }
                        e.Entity = sla;
                    }
                }
            }
            return sla;
        }
        public Solvalix.Gemini.Commons.Entity.SLA.SLAData BeforeCreated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.SLAData entity) {
            // Callers must use the return value, since before-create listeners may alter the SLA.
            return this.RaiseBefore (user, entity, entity, this._beforeSLACreatedEvent);
        }
        public Solvalix.Gemini.Commons.Entity.SLA.SLAData BeforeUpdated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.SLAData entity, Solvalix.Gemini.Commons.Entity.SLA.SLAData previous) {
            // Update runs the same pipeline, with the caller's prior SLA as Previous.
            return this.RaiseBefore (user, entity, previous, this._beforeSLAUpdatedEvent);
        }
        public Solvalix.Gemini.Commons.Entity.SLA.SLAData BeforeDeleted (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.SLAData entity) {
            // A handler that sets Cancel here stops the delete by throwing
            // OperationCanceledException.
            return this.RaiseBefore (user, entity, entity, this._beforeSLADeletedEvent);
        }
        /// <summary>
        /// The WorkingDayCalendar counterpart of the after raiser, labelled "After Working Day
        /// Calendar Event".
        /// </summary>
        private void RaiseAfter (Action<Solvalix.Gemini.Extensibility.Events.WorkingDayCalendarEventArgs> del, Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar entity, Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar previous) {
            if (del != null && del.GetInvocationList ().Length > 0) {
                var e = new Solvalix.Gemini.Extensibility.Events.WorkingDayCalendarEventArgs (GeminiApp.GeminiContext (), user, entity, previous);
                var actions = del.GetInvocationList ();
                foreach (var item in actions) {
                    if (IsPluginEnabled (item.Target as Solvalix.Gemini.Extensibility.Events.IGeminiListener)) {
                        Action<Solvalix.Gemini.Extensibility.Events.WorkingDayCalendarEventArgs> action = (Action<Solvalix.Gemini.Extensibility.Events.WorkingDayCalendarEventArgs>)item;
                        GeminiEventDispatcher.PluginDelegateInvoker.Invoke (action, e, "After Working Day Calendar Event");
                    }
                }
            }
        }
        public void AfterCreated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar entity) {
            // The new calendar is passed as both current and previous.
            this.RaiseAfter (this._afterWorkingDayCalendarCreatedEvent, user, entity, entity);
        }
        public void AfterUpdated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar entity, Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar previous) {
            this.RaiseAfter (this._afterWorkingDayCalendarUpdatedEvent, user, entity, previous);
        }
        public void AfterDeleted (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar entity) {
            // Reads the AfterWorkingDayCalendarDeletedEvent property where create and update read
            // fields. Either way, a null delegate means nothing runs.
            this.RaiseAfter (this.AfterWorkingDayCalendarDeletedEvent, user, entity, entity);
        }
        /// <summary>
        /// Chains enabled calendar before-handlers. Each receives the previous handler's calendar
        /// through e.Entity, and the last result is returned.
        /// </summary>
        private Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar RaiseBefore (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar calendar, Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar previous, GeminiEventDispatcher.BeforeWorkingDayCalendarDelegate del) {
            if (del != null && del.GetInvocationList ().Length > 0) {
                var e = new Solvalix.Gemini.Extensibility.Events.WorkingDayCalendarEventArgs (GeminiApp.GeminiContext (), user, calendar, previous);
                var actions = del.GetInvocationList ();
                foreach (var item in actions) {
                    if (IsPluginEnabled (item.Target as Solvalix.Gemini.Extensibility.Events.IGeminiListener)) {
                        GeminiEventDispatcher.BeforeWorkingDayCalendarDelegate f = (GeminiEventDispatcher.BeforeWorkingDayCalendarDelegate)item;
                        // The handler's returned calendar replaces the running value, even when it
                        // is null.
                        calendar = f (e);
                        // The first cancel ends the chain with OperationCanceledException carrying
                        // CancelMessage.
                        if (e.Cancel) {
                            throw new OperationCanceledException (e.CancelMessage);
                        }
                        e.Entity = calendar;
                    }
                }
            }
            return calendar;
        }
        public Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar BeforeCreated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar entity) {
            // Returns the calendar as the enabled before-create listeners left it.
            return this.RaiseBefore (user, entity, entity, this.BeforeWorkingDayCalendarCreatedEvent);
        }
        public Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar BeforeUpdated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar entity, Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar previous) {
            // Passes the caller's prior calendar as Previous for listeners to compare against.
            return this.RaiseBefore (user, entity, previous, this.BeforeWorkingDayCalendarUpdatedEvent);
        }
        public Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar BeforeDeleted (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.SLA.WorkingDayCalendar entity) {
            return this.RaiseBefore (user, entity, entity, this.BeforeWorkingDayCalendarDeletedEvent);
        }
        /// <summary>
        /// The PermissionSet counterpart of the after raiser, labelled "After PermissionSet Event".
        /// </summary>
        private void RaiseAfter (Action<Solvalix.Gemini.Extensibility.Events.PermissionSetEventArgs> del, Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.PermissionSet entity, Solvalix.Gemini.Commons.Entity.Security.PermissionSet previous) {
            if (del != null && del.GetInvocationList ().Length > 0) {
                var e = new Solvalix.Gemini.Extensibility.Events.PermissionSetEventArgs (GeminiApp.GeminiContext (), user, entity, previous);
                var actions = del.GetInvocationList ();
                foreach (var item in actions) {
                    if (IsPluginEnabled (item.Target as Solvalix.Gemini.Extensibility.Events.IGeminiListener)) {
                        Action<Solvalix.Gemini.Extensibility.Events.PermissionSetEventArgs> action = (Action<Solvalix.Gemini.Extensibility.Events.PermissionSetEventArgs>)item;
                        GeminiEventDispatcher.PluginDelegateInvoker.Invoke (action, e, "After PermissionSet Event");
                    }
                }
            }
        }
        public void AfterCreated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.PermissionSet entity) {
            // Create passes the new permission set as its own previous value.
            this.RaiseAfter (this.AfterPermissionSetCreatedEvent, user, entity, entity);
        }
        public void AfterUpdated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.PermissionSet entity, Solvalix.Gemini.Commons.Entity.Security.PermissionSet previous) {
            // Listeners receive both the updated and the prior permission set.
            this.RaiseAfter (this.AfterPermissionSetUpdatedEvent, user, entity, previous);
        }
        public void AfterDeleted (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.PermissionSet entity) {
            this.RaiseAfter (this.AfterPermissionSetDeletedEvent, user, entity, entity);
        }
        /// <summary>
        /// Chains enabled PermissionSet before-handlers. The parameter named PermissionSet holds
        /// the running value, not the type, and each handler's result is written back to e.Entity.
        /// </summary>
        private Solvalix.Gemini.Commons.Entity.Security.PermissionSet RaiseBefore (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.PermissionSet PermissionSet, Solvalix.Gemini.Commons.Entity.Security.PermissionSet previous, GeminiEventDispatcher.BeforePermissionSetDelegate del) {
            if (del != null && del.GetInvocationList ().Length > 0) {
                var e = new Solvalix.Gemini.Extensibility.Events.PermissionSetEventArgs (GeminiApp.GeminiContext (), user, PermissionSet, previous);
                var actions = del.GetInvocationList ();
                foreach (var item in actions) {
                    if (IsPluginEnabled (item.Target as Solvalix.Gemini.Extensibility.Events.IGeminiListener)) {
                        GeminiEventDispatcher.BeforePermissionSetDelegate f = (GeminiEventDispatcher.BeforePermissionSetDelegate)item;
                        // The handler's return value replaces the permission set passed to later
                        // handlers and returned to the caller.
                        PermissionSet = f (e);
                        // Checked after every handler, so a cancel stops the chain before e.Entity
                        // is updated.
                        if (e.Cancel) {
                            throw new OperationCanceledException (e.CancelMessage);
                        }
                        e.Entity = PermissionSet;
                    }
                }
            }
            return PermissionSet;
        }
        public Solvalix.Gemini.Commons.Entity.Security.PermissionSet BeforeCreated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.PermissionSet entity) {
            // The returned permission set may differ from the one supplied.
            return this.RaiseBefore (user, entity, entity, this.BeforePermissionSetCreatedEvent);
        }
        public Solvalix.Gemini.Commons.Entity.Security.PermissionSet BeforeUpdated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.PermissionSet entity, Solvalix.Gemini.Commons.Entity.Security.PermissionSet previous) {
            return this.RaiseBefore (user, entity, previous, this.BeforePermissionSetUpdatedEvent);
        }
        public Solvalix.Gemini.Commons.Entity.Security.PermissionSet BeforeDeleted (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.PermissionSet entity) {
            // A cancelling before-delete listener makes this throw instead of returning.
            return this.RaiseBefore (user, entity, entity, this.BeforePermissionSetDeletedEvent);
        }
        /// <summary>
        /// The ReportPermission counterpart of the after raiser, labelled "After ReportPermission
        /// Event".
        /// </summary>
        private void RaiseAfter (Action<Solvalix.Gemini.Extensibility.Events.ReportPermissionEventArgs> del, Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.ReportPermission entity, Solvalix.Gemini.Commons.Entity.Security.ReportPermission previous) {
            if (del != null && del.GetInvocationList ().Length > 0) {
                var e = new Solvalix.Gemini.Extensibility.Events.ReportPermissionEventArgs (GeminiApp.GeminiContext (), user, entity, previous);
                var actions = del.GetInvocationList ();
                foreach (var item in actions) {
                    if (IsPluginEnabled (item.Target as Solvalix.Gemini.Extensibility.Events.IGeminiListener)) {
                        Action<Solvalix.Gemini.Extensibility.Events.ReportPermissionEventArgs> action = (Action<Solvalix.Gemini.Extensibility.Events.ReportPermissionEventArgs>)item;
                        GeminiEventDispatcher.PluginDelegateInvoker.Invoke (action, e, "After ReportPermission Event");
                    }
                }
            }
        }
        public void AfterCreated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.ReportPermission entity) {
            // The created report permission is passed as both current and previous.
            this.RaiseAfter (this.AfterReportPermissionCreatedEvent, user, entity, entity);
        }
        public void AfterUpdated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.ReportPermission entity, Solvalix.Gemini.Commons.Entity.Security.ReportPermission previous) {
            // Listeners get the new and prior report permission.
            this.RaiseAfter (this.AfterReportPermissionUpdatedEvent, user, entity, previous);
        }
        public void AfterDeleted (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.ReportPermission entity) {
            this.RaiseAfter (this.AfterReportPermissionDeletedEvent, user, entity, entity);
        }
        /// <summary>
        /// Chains enabled ReportPermission before-handlers. Each handler's returned value feeds the
        /// next through e.Entity, and a cancel throws OperationCanceledException.
        /// </summary>
        private Solvalix.Gemini.Commons.Entity.Security.ReportPermission RaiseBefore (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.ReportPermission reportPermission, Solvalix.Gemini.Commons.Entity.Security.ReportPermission previous, GeminiEventDispatcher.BeforeReportPermissionDelegate del) {
            if (del != null && del.GetInvocationList ().Length > 0) {
                var e = new Solvalix.Gemini.Extensibility.Events.ReportPermissionEventArgs (GeminiApp.GeminiContext (), user, reportPermission, previous);
                var actions = del.GetInvocationList ();
                foreach (var item in actions) {
                    if (IsPluginEnabled (item.Target as Solvalix.Gemini.Extensibility.Events.IGeminiListener)) {
                        GeminiEventDispatcher.BeforeReportPermissionDelegate f = (GeminiEventDispatcher.BeforeReportPermissionDelegate)item;
                        // The running reportPermission is replaced by each handler's result. After
                        // the last enabled handler, that value is the return value.
                        reportPermission = f (e);
                        if (e.Cancel) {
                            throw new OperationCanceledException (e.CancelMessage);
                        }
                        e.Entity = reportPermission;
                    }
                }
            }
            return reportPermission;
        }
        public Solvalix.Gemini.Commons.Entity.Security.ReportPermission BeforeCreated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.ReportPermission entity) {
            // Callers should continue with the returned report permission.
            return this.RaiseBefore (user, entity, entity, this.BeforeReportPermissionCreatedEvent);
        }
        public Solvalix.Gemini.Commons.Entity.Security.ReportPermission BeforeUpdated (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.ReportPermission entity, Solvalix.Gemini.Commons.Entity.Security.ReportPermission previous) {
            // Previous is fixed for the whole chain, while the current value may be replaced by
            // each handler.
            return this.RaiseBefore (user, entity, previous, this.BeforeReportPermissionUpdatedEvent);
        }
        public Solvalix.Gemini.Commons.Entity.Security.ReportPermission BeforeDeleted (Solvalix.Gemini.Commons.Entity.User user, Solvalix.Gemini.Commons.Entity.Security.ReportPermission entity) {
            return this.RaiseBefore (user, entity, entity, this.BeforeReportPermissionDeletedEvent);
        }
        /// <summary>
        /// Raises issue after-events from an IssueDto and a UserContext instead of an entity and a
        /// user. The user's entity is read through user.User.Entity, so user and user.User must be
        /// non-null when there are subscribers. The previous DTO is optional.
        /// </summary>
        private void RaiseAfterIssue (Solvalix.Gemini.Commons.UserContext user, Solvalix.Gemini.Commons.Dto.IssueDto issue, Action<Solvalix.Gemini.Extensibility.Events.IssueDtoEventArgs> del, Solvalix.Gemini.Commons.Dto.IssueDto previous = null) {
            if (del != null && del.GetInvocationList ().Length > 0) {
                // The args constructor takes only the current issue. Previous is assigned on the
                // next line.
                var e = new Solvalix.Gemini.Extensibility.Events.IssueDtoEventArgs (GeminiApp.GeminiContext (), user.User.Entity, issue);
                e.Previous = previous;
                // Adds the caller's URL tagged with the Home URL type, so listeners have a base
                // address to build links from.
                e.GeminiUrls.Add (new Solvalix.Gemini.Commons.Entity.Pair<string, List<int>> (user.Url, new List<int> () { (int)Constants.UrlType.Home }));
                var actions = del.GetInvocationList ();
                foreach (var item in actions) {
                    if (IsPluginEnabled (item.Target as Solvalix.Gemini.Extensibility.Events.IGeminiListener)) {
                        Action<Solvalix.Gemini.Extensibility.Events.IssueDtoEventArgs> action = (Action<Solvalix.Gemini.Extensibility.Events.IssueDtoEventArgs>)item;
                        // Handlers run through PluginDelegateInvoker with the label "After Issue
                        // Dto Event", like the entity after raisers.
                        GeminiEventDispatcher.PluginDelegateInvoker.Invoke (action, e, "After Issue Dto Event");
                    }
                }
            }
        }
        public void AfterIssueCreatedDispatcher (Solvalix.Gemini.Commons.UserContext user, Solvalix.Gemini.Commons.Dto.IssueDto issue) {
            // Create passes null as previous, unlike the entity AfterCreated methods, which pass
            // the entity itself.
            this.RaiseAfterIssue (user, issue, this._afterIssueDtoCreatedEvent, null);
        }
        public void AfterIssueUpdatedDispatcher (Solvalix.Gemini.Commons.UserContext user, Solvalix.Gemini.Commons.Dto.IssueDto issue, Solvalix.Gemini.Commons.Dto.IssueDto previous) {
            // Update passes the prior DTO so listeners can see what changed.
            this.RaiseAfterIssue (user, issue, this._afterIssueDtoUpdatedEvent, previous);
        }
        /// <summary>
        /// Chains enabled IssueDto before-handlers. It works like the entity RaiseBefore methods,
        /// but the running value is written back to e.Issue instead of e.Entity. Previous defaults
        /// to null.
        /// </summary>
        private Solvalix.Gemini.Commons.Dto.IssueDto RaiseBeforeIssue (Solvalix.Gemini.Commons.UserContext user, Solvalix.Gemini.Commons.Dto.IssueDto issue, GeminiEventDispatcher.BeforeIssueDtoDelegate del, Solvalix.Gemini.Commons.Dto.IssueDto previous = null) {
            if (del != null && del.GetInvocationList ().Length > 0) {
                var e = new Solvalix.Gemini.Extensibility.Events.IssueDtoEventArgs (GeminiApp.GeminiContext (), user.User.Entity, issue);
                // The home URL and Previous are set before any handler runs, so each handler sees
                // the same context.
                e.GeminiUrls.Add (new Solvalix.Gemini.Commons.Entity.Pair<string, List<int>> (user.Url, new List<int> () { (int)Constants.UrlType.Home }));
                e.Previous = previous;
                var actions = del.GetInvocationList ();
                foreach (var item in actions) {
                    if (IsPluginEnabled (item.Target as Solvalix.Gemini.Extensibility.Events.IGeminiListener)) {
                        GeminiEventDispatcher.BeforeIssueDtoDelegate f = (GeminiEventDispatcher.BeforeIssueDtoDelegate)item;
                        // The handler's returned DTO replaces the running issue, and the next
                        // handler receives it.
                        issue = f (e);
                        // The first handler that sets Cancel stops the chain with
                        // OperationCanceledException carrying CancelMessage.
                        if (e.Cancel) {
                            throw new OperationCanceledException (e.CancelMessage);
                        }
                        e.Issue = issue;
                    }
                }
            }
            // Returns the last enabled handler's DTO, or the input when there are no subscribers
            // or every handler was skipped.
            return issue;
        }
    }
}
