/*
 * Raises before and after plugin events for several configuration entity kinds, and keeps a
 * publish and subscribe list keyed by name. For each kind, RaiseBefore calls the enabled listeners
 * one at a time on the caller's thread. Each listener receives the entity the previous one
 * returned, and the call throws OperationCanceledException when a listener sets Cancel. RaiseAfter
 * instead hands each enabled listener to PluginDelegateInvoker, which runs it on a separate task
 * after the caller's active NHibernate transaction completes. Publish calls matching subscribers
 * directly and synchronously.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Extensibility;
using Solvalix.Gemini.Extensibility.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solvalix.Foundation.Data;
using BreezeReplyOptions = Solvalix.Gemini.Commons.Breeze.BreezeReplyOptions;

namespace Solvalix.Gemini.Infrastructure.Managers
{
	public sealed partial class GeminiEventDispatcher
	{
		/// <summary>
		/// Each Before delegate receives the event args and returns the entity to carry on with.
		/// RaiseBefore feeds that return into the args for the next listener and finally hands it
		/// back to the caller in place of the original.
		/// </summary>
		public delegate AlertTemplate BeforeAlertTemplateDelegate(AlertTemplateEventArgs args);

		public delegate BreezeReplyOptions.BreezeEmailProjects BeforeBreezeReplyOptionsDelegate(BreezeReplyOptionsEventArgs args);

		public delegate Component BeforeComponentDelegate(ComponentEventArgs args);

		public delegate CustomField BeforeCustomFieldDelegate(CustomFieldEventArgs args);

		public delegate global::Solvalix.Foundation.Commons.Entity.Base BeforeDelegate(GeminiEventArgs<global::Solvalix.Foundation.Commons.Entity.Base> args);

		public delegate EnquiryMailbox BeforeEnquiryMailboxDelegate(EnquiryMailboxEventArgs args);

		public delegate EnquiryQueue BeforeEnquiryQueueDelegate(EnquiryQueueEventArgs args);

		public delegate EnquirySmtpServer BeforeEnquirySmtpServerDelegate(EnquirySmtpServerEventArgs args);

		public delegate GeminiConfiguration BeforeGeminiConfigurationDelegate(GeminiConfigurationEventArgs args);

		public delegate IssueComment BeforeIssueCommentDelegate(IssueCommentEventArgs args);

		public delegate Issue BeforeIssueDelegate(IssueEventArgs args);

		public delegate Solvalix.Gemini.Commons.Dto.IssueDto BeforeIssueDtoDelegate(IssueDtoEventArgs args);

		public delegate IssuePriority BeforeIssuePriorityDelegate(IssuePriorityEventArgs args);

		public delegate IssueResolution BeforeIssueResolutionDelegate(IssueResolutionEventArgs args);

		public delegate IssueSeverity BeforeIssueSeverityDelegate(IssueSeverityEventArgs args);

		public delegate IssueStatus BeforeIssueStatusDelegate(IssueStatusEventArgs args);

		public delegate IssueTimeTracking BeforeIssueTimeTrackingDelegate(IssueTimeTrackingEventArgs args);

		public delegate IssueType BeforeIssueTypeDelegate(IssueTypeEventArgs args);

		public delegate IssueLinkType BeforeLinkTypeDelegate(LinkTypeEventArgs args);

		public delegate MatchExpression BeforeMatchExpressionDelegate(MatchExpressionEventArgs args);

		public delegate NavigationCard BeforeNavigationCardDelegate(NavigationCardEventArgs args);

		public delegate Organization BeforeOrganizationDelegate(OrganizationEventArgs args);

		public delegate PermissionSet BeforePermissionSetDelegate(PermissionSetEventArgs args);

		public delegate Project BeforeProjectDelegate(ProjectEventArgs args);

		private static object m_sobjSyncRoot = new object();

		#region Breeze Queue

		/// <summary>
		/// Runs only when at least one handler is attached; a null del does nothing. One args
		/// object is built, and that same instance goes to every enabled listener. Each listener is
		/// queued on its own task, so listeners may see it at the same time, and nothing they
		/// change flows back here.
		/// </summary>
		private void RaiseAfter(Action<BreezeReplyOptionsEventArgs> del, User user, BreezeReplyOptions.BreezeEmailProjects entity, BreezeReplyOptions.BreezeEmailProjects previous)
		{
			if (del != null && del.GetInvocationList().Length > 0)
			{
				var args = new BreezeReplyOptionsEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

				var delegateEvents = del.GetInvocationList();
				foreach (var plugin in delegateEvents)
				{
					// Listeners are filtered by their delegate Target, so a handler whose target
					// is not an IGeminiListener reaches IsPluginEnabled as null.
					var listener = plugin.Target as IGeminiListener;
					if (IsPluginEnabled(listener))
					{
						// Invokes the delegates.
						var delegatedel = (System.Action<BreezeReplyOptionsEventArgs>)plugin;
						// Returns at once and the listener runs later with its exceptions logged
						// rather than thrown, so an After event cannot stop the operation that
						// raised it.
						PluginDelegateInvoker.Invoke(delegatedel, args, "After Breeze Reply Event");
					}
				}
			}
		}

		/// <summary>
		/// Created and deleted events pass the entity as both Entity and Previous, so listeners see
		/// the same object in both; only updates carry a distinct previous value.
		/// </summary>
		public void AfterCreated(User user, BreezeReplyOptions.BreezeEmailProjects entity)
		{
			RaiseAfter(AfterBreezeReplyOptionsCreatedEvent, user, entity, entity);
		}

		public void AfterUpdated(User user, BreezeReplyOptions.BreezeEmailProjects entity, BreezeReplyOptions.BreezeEmailProjects previous)
		{
			RaiseAfter(AfterBreezeReplyOptionsUpdatedEvent, user, entity, previous);
		}

		public void AfterDeleted(User user, BreezeReplyOptions.BreezeEmailProjects entity)
		{
			RaiseAfter(AfterBreezeReplyOptionsDeletedEvent, user, entity, entity);
		}

		/// <summary>
		/// Listeners run in invocation-list order on the caller's thread. Each sees as args.Entity
		/// what the one before it returned, while Previous stays fixed. For example, with listeners
		/// A and B, A receives x and returns y, B receives y and returns z, and z is returned. With
		/// no enabled listener the input comes back unchanged.
		/// </summary>
		private BreezeReplyOptions.BreezeEmailProjects RaiseBefore(User user, BreezeReplyOptions.BreezeEmailProjects queue, BreezeReplyOptions.BreezeEmailProjects previous, BeforeBreezeReplyOptionsDelegate del)
		{
			if (del != null && del.GetInvocationList().Length > 0)
			{
				var args = new BreezeReplyOptionsEventArgs(GeminiApp.GeminiContext(), user, queue, previous);

				var delegateEvents = del.GetInvocationList();
				foreach (var plugin in delegateEvents)
				{
					var listener = plugin.Target as IGeminiListener;
					if (IsPluginEnabled(listener))
					{
						// Invokes the delegates.
						var delegatedel = (BeforeBreezeReplyOptionsDelegate)plugin;
						// The return value replaces the entity outright, so a listener that wants
						// no change must return args.Entity, and a null return is passed on as
						// null.
						queue = delegatedel.Invoke(args);

						// Checked after each listener, so a cancel skips the later listeners and
						// throws to whoever called BeforeCreated, BeforeUpdated or BeforeDeleted,
						// discarding the entity the cancelling listener returned.
						if (args.Cancel)
						{
							throw new OperationCanceledException(args.CancelMessage);
						}

						// Keeps args in step with the running result so the next listener builds
						// on it.
						args.Entity = queue;
					}
				}
			}

			return queue;
		}

		public BreezeReplyOptions.BreezeEmailProjects BeforeCreated(User user, BreezeReplyOptions.BreezeEmailProjects entity)
		{
			return RaiseBefore(user, entity, entity, BeforeBreezeReplyOptionsCreatedEvent);
		}

		/// <summary>
		/// Update is the only Before event whose Previous differs from Entity.
		/// </summary>
		public BreezeReplyOptions.BreezeEmailProjects BeforeUpdated(User user, BreezeReplyOptions.BreezeEmailProjects entity, BreezeReplyOptions.BreezeEmailProjects previous)
		{
			return RaiseBefore(user, entity, previous, BeforeBreezeReplyOptionsUpdatedEvent);
		}

		public BreezeReplyOptions.BreezeEmailProjects BeforeDeleted(User user, BreezeReplyOptions.BreezeEmailProjects entity)
		{
			return RaiseBefore(user, entity, entity, BeforeBreezeReplyOptionsDeletedEvent);
		}

		#endregion Breeze Queue

		#region General Configuration

		/// <summary>
		/// Same deferred, fire-and-forget pattern as the Breeze reply RaiseAfter, applied to
		/// configuration entities.
		/// </summary>
		private void RaiseAfter(Action<GeminiConfigurationEventArgs> del, User user, GeminiConfiguration entity, GeminiConfiguration previous)
		{
			if (del != null && del.GetInvocationList().Length > 0)
			{
				var args = new GeminiConfigurationEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

				var delegateEvents = del.GetInvocationList();
				foreach (var plugin in delegateEvents)
				{
					var listener = plugin.Target as IGeminiListener;
					if (IsPluginEnabled(listener))
					{
						// Invokes the delegates.
						var delegatedel = (System.Action<GeminiConfigurationEventArgs>)plugin;
						PluginDelegateInvoker.Invoke(delegatedel, args, "After People User Option Event");
					}
				}
			}
		}

		public void AfterDeleted(User user, GeminiConfiguration entity)
		{
			RaiseAfter(AfterGeminiConfigurationDeletedEvent, user, entity, entity);
		}

		public void AfterCreated(User user, GeminiConfiguration entity)
		{
			RaiseAfter(AfterGeminiConfigurationCreatedEvent, user, entity, entity);
		}

		public void AfterUpdated(User user, GeminiConfiguration entity, GeminiConfiguration previous)
		{
			RaiseAfter(AfterGeminiConfigurationUpdatedEvent, user, entity, previous);
		}

		/// <summary>
		/// Configuration listeners chain and cancel as in the Breeze reply RaiseBefore, and a
		/// thrown OperationCanceledException carries the cancelling listener's CancelMessage.
		/// </summary>
		private GeminiConfiguration RaiseBefore(User user, GeminiConfiguration queue, GeminiConfiguration previous, BeforeGeminiConfigurationDelegate del)
		{
			if (del != null && del.GetInvocationList().Length > 0)
			{
				var args = new GeminiConfigurationEventArgs(GeminiApp.GeminiContext(), user, queue, previous);

				var delegateEvents = del.GetInvocationList();
				foreach (var plugin in delegateEvents)
				{
					var listener = plugin.Target as IGeminiListener;
					if (IsPluginEnabled(listener))
					{
						// Invokes the delegates.
						var delegatedel = (BeforeGeminiConfigurationDelegate)plugin;
						queue = delegatedel.Invoke(args);

						if (args.Cancel)
						{
							throw new OperationCanceledException(args.CancelMessage);
						}

						args.Entity = queue;
					}
				}
			}

			return queue;
		}

		public GeminiConfiguration BeforeCreated(User user, GeminiConfiguration entity)
		{
			return RaiseBefore(user, entity, entity, BeforeGeminiConfigurationCreatedEvent);
		}

		public GeminiConfiguration BeforeUpdated(User user, GeminiConfiguration entity, GeminiConfiguration previous)
		{
			return RaiseBefore(user, entity, previous, BeforeGeminiConfigurationUpdatedEvent);
		}

		public GeminiConfiguration BeforeDeleted(User user, GeminiConfiguration entity)
		{
			return RaiseBefore(user, entity, entity, BeforeGeminiConfigurationDeletedEvent);
		}

		#endregion General Configuration

		#region Mail Template

		/// <summary>
		/// Alert template After events run after the change through PluginDelegateInvoker, so
		/// nothing a listener does to args is returned to the caller.
		/// </summary>
		private void RaiseAfter(Action<AlertTemplateEventArgs> del, User user, AlertTemplate entity, AlertTemplate previous)
		{
			if (del != null && del.GetInvocationList().Length > 0)
			{
				var args = new AlertTemplateEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

				var delegateEvents = del.GetInvocationList();
				foreach (var plugin in delegateEvents)
				{
					var listener = plugin.Target as IGeminiListener;
					if (IsPluginEnabled(listener))
					{
						// Invokes the delegates.
						var delegatedel = (System.Action<AlertTemplateEventArgs>)plugin;
						PluginDelegateInvoker.Invoke(delegatedel, args, "After Alert Template Event");
					}
				}
			}
		}

		public void AfterCreated(User user, AlertTemplate entity)
		{
			RaiseAfter(AfterAlertTemplateCreatedEvent, user, entity, entity);
		}

		public void AfterUpdated(User user, AlertTemplate entity, AlertTemplate previous)
		{
			RaiseAfter(AfterAlertTemplateUpdatedEvent, user, entity, previous);
		}

		public void AfterDeleted(User user, AlertTemplate entity)
		{
			RaiseAfter(AfterAlertTemplateDeletedEvent, user, entity, entity);
		}

		/// <summary>
		/// Alert template listeners may swap the template before it is saved, and the last enabled
		/// listener's return wins.
		/// </summary>
		private AlertTemplate RaiseBefore(User user, AlertTemplate queue, AlertTemplate previous, BeforeAlertTemplateDelegate del)
		{
			if (del != null && del.GetInvocationList().Length > 0)
			{
				var args = new AlertTemplateEventArgs(GeminiApp.GeminiContext(), user, queue, previous);

				var delegateEvents = del.GetInvocationList();
				foreach (var plugin in delegateEvents)
				{
					var listener = plugin.Target as IGeminiListener;
					if (IsPluginEnabled(listener))
					{
						// Invokes the delegates.
						var delegatedel = (BeforeAlertTemplateDelegate)plugin;
						queue = delegatedel.Invoke(args);

						if (args.Cancel)
						{
							throw new OperationCanceledException(args.CancelMessage);
						}

						args.Entity = queue;
					}
				}
			}

			return queue;
		}

		public AlertTemplate BeforeCreated(User user, AlertTemplate entity)
		{
			return RaiseBefore(user, entity, entity, BeforeAlertTemplateCreatedEvent);
		}

		public AlertTemplate BeforeUpdated(User user, AlertTemplate entity, AlertTemplate previous)
		{
			return RaiseBefore(user, entity, previous, BeforeAlertTemplateUpdatedEvent);
		}

		public AlertTemplate BeforeDeleted(User user, AlertTemplate entity)
		{
			return RaiseBefore(user, entity, entity, BeforeAlertTemplateDeletedEvent);
		}

		#endregion Mail Template

		#region Templated Content

		/// <summary>
		/// Templated content After events follow the same deferred path as the other entity kinds.
		/// </summary>
		private void RaiseAfter(Action<TemplatedContentEventArgs> del, User user, TemplatedContent entity, TemplatedContent previous)
		{
			if (del != null && del.GetInvocationList().Length > 0)
			{
				var args = new TemplatedContentEventArgs(GeminiApp.GeminiContext(), user, entity, previous);

				var delegateEvents = del.GetInvocationList();
				foreach (var plugin in delegateEvents)
				{
					var listener = plugin.Target as IGeminiListener;
					if (IsPluginEnabled(listener))
					{
						// Invokes the delegates.
						var delegatedel = (System.Action<TemplatedContentEventArgs>)plugin;
						PluginDelegateInvoker.Invoke(delegatedel, args, "After Templated Content Event");
					}
				}
			}
		}

		public void AfterCreated(User user, TemplatedContent entity)
		{
			RaiseAfter(AfterTemplatedContentCreatedEvent, user, entity, entity);
		}

		public void AfterUpdated(User user, TemplatedContent entity, TemplatedContent previous)
		{
			RaiseAfter(AfterTemplatedContentUpdatedEvent, user, entity, previous);
		}

		public void AfterDeleted(User user, TemplatedContent entity)
		{
			RaiseAfter(AfterTemplatedContentDeletedEvent, user, entity, entity);
		}

		/// <summary>
		/// Here the running value is named templatedContent; otherwise the chain and cancel rules
		/// match the other RaiseBefore overloads.
		/// </summary>
		private TemplatedContent RaiseBefore(User user, TemplatedContent templatedContent, TemplatedContent previous, BeforeTemplatedContentDelegate del)
		{
			if (del != null && del.GetInvocationList().Length > 0)
			{
				var args = new TemplatedContentEventArgs(GeminiApp.GeminiContext(), user, templatedContent, previous);

				var delegateEvents = del.GetInvocationList();
				foreach (var plugin in delegateEvents)
				{
					var listener = plugin.Target as IGeminiListener;
					if (IsPluginEnabled(listener))
					{
						// Invokes the delegates.
						var delegatedel = (BeforeTemplatedContentDelegate)plugin;
						templatedContent = delegatedel.Invoke(args);

						if (args.Cancel)
						{
							throw new OperationCanceledException(args.CancelMessage);
						}

						args.Entity = templatedContent;
					}
				}
			}

			return templatedContent;
		}

		public TemplatedContent BeforeCreated(User user, TemplatedContent entity)
		{
			return RaiseBefore(user, entity, entity, BeforeTemplatedContentCreatedEvent);
		}

		public TemplatedContent BeforeUpdated(User user, TemplatedContent entity, TemplatedContent previous)
		{
			return RaiseBefore(user, entity, previous, BeforeTemplatedContentUpdatedEvent);
		}

		public TemplatedContent BeforeDeleted(User user, TemplatedContent entity)
		{
			return RaiseBefore(user, entity, entity, BeforeTemplatedContentDeletedEvent);
		}

		#endregion Templated Content

		#region Base Entity

		/// <summary>
		/// Base entity events build GeminiEventArgs through an object initializer rather than a
		/// typed args constructor, so Context, Entity, Previous and User are each set explicitly
		/// here.
		/// </summary>
		private void RaiseAfter(Action<GeminiEventArgs<global::Solvalix.Foundation.Commons.Entity.Base>> del, User user, Base entity, Base previous)
		{
			if (del != null && del.GetInvocationList().Length > 0)
			{
				var args = new GeminiEventArgs<global::Solvalix.Foundation.Commons.Entity.Base>
				{
					Context = GeminiApp.GeminiContext(),
					Entity = entity,
					Previous = previous,
					User = user
				};

				var delegateEvents = del.GetInvocationList();
				foreach (var plugin in delegateEvents)
				{
					var listener = plugin.Target as IGeminiListener;
					if (IsPluginEnabled(listener))
					{
						// Invokes the delegates.
						var delegatedel = (Action<GeminiEventArgs<global::Solvalix.Foundation.Commons.Entity.Base>>)plugin;
						PluginDelegateInvoker.Invoke(delegatedel, args, "After BaseEntity Event");
					}
				}
			}
		}

		public void AfterCreated(User user, Base entity)
		{
			RaiseAfter(AfterCreatedEvent, user, entity, entity);
		}

		public void AfterUpdated(User user, Base entity, Base previous)
		{
			RaiseAfter(AfterUpdatedEvent, user, entity, previous);
		}

		public void AfterDeleted(User user, Base entity)
		{
			RaiseAfter(AfterDeletedEvent, user, entity, entity);
		}

		/// <summary>
		/// Uses a Func over GeminiEventArgs of Base as its handler type, and the cast inside
		/// expects each handler to be that Func; chaining and cancel behave as in the other
		/// overloads.
		/// </summary>
		private Base RaiseBefore(User user, Base entity, Base previous, Func<GeminiEventArgs<global::Solvalix.Foundation.Commons.Entity.Base>, global::Solvalix.Foundation.Commons.Entity.Base> del)
		{
			if (del != null && del.GetInvocationList().Length > 0)
			{
				var args = new GeminiEventArgs<global::Solvalix.Foundation.Commons.Entity.Base>
				{
					Context = GeminiApp.GeminiContext(),
					Entity = entity,
					Previous = previous,
					User = user
				};

				var delegateEvents = del.GetInvocationList();
				foreach (var plugin in delegateEvents)
				{
					var listener = plugin.Target as IGeminiListener;
					if (IsPluginEnabled(listener))
					{
						// Invokes the delegates.
						var delegatedel = (Func<GeminiEventArgs<global::Solvalix.Foundation.Commons.Entity.Base>, global::Solvalix.Foundation.Commons.Entity.Base>)plugin;
						entity = delegatedel.Invoke(args);

						if (args.Cancel)
						{
							throw new OperationCanceledException(args.CancelMessage);
						}

						args.Entity = entity;
					}
				}
			}

			return entity;
		}

		public Base BeforeCreated(User user, Base entity)
		{
			return RaiseBefore(user, entity, entity, BeforeCreatedEvent);
		}

		public Base BeforeUpdated(User user, Base entity, Base previous)
		{
			return RaiseBefore(user, entity, previous, BeforeUpdatedEvent);
		}

		public Base BeforeDeleted(User user, Base entity)
		{
			return RaiseBefore(user, entity, entity, BeforeDeletedEvent);
		}

		#endregion Base Entity

		#region PubSub

		/// <summary>
		/// Subscribe for information
		/// </summary>
		/// <param name="name">Name of what you want to listen to, Custom names can be utilised to create a custom event mechanism</param>
		/// <param name="action">The action to be called</param>
		public void Subscribe(string name, System.Action<IGeminiContext, object> action)
		{
			// A pair is added only if none exists with the same name, compared ignoring case, and
			// an equal delegate. Repeating a subscribe therefore has no effect, while the same
			// action under another name, or another action under the same name, is added
			// separately.
			if (_subscriptions.Find(c => c.Key.Equals(name, StringComparison.InvariantCultureIgnoreCase) && c.Value == action) == null)
			{
				_subscriptions.Add(new Pair<string, System.Action<IGeminiContext, object>>(name, action));
			}
		}

		/// <summary>
		/// Unsubsribe for information, action must be equal to what was originally subscribed inorder to succesfully remove it
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="action">Action</param>
		public void Unsbscribe(string name, System.Action<IGeminiContext, object> action)
		{
			// Removes every pair whose name matches ignoring case and whose delegate equals
			// action. A delegate not equal to the subscribed one removes nothing, and an unmatched
			// call is a no-op.
			_subscriptions.RemoveAll(c => c.Key.Equals(name, StringComparison.InvariantCultureIgnoreCase) && c.Value == action);
		}

		/// <summary>
		/// Publish your requirement, information is passed in a fire and forget notification, Custom called can be utilised to create a custom event mechanism
		/// </summary>
		/// <param name="context">Context</param>
		/// <param name="name">Name</param>
		/// <param name="data">Data, if null just publish without data</param>
		public void Publish(IGeminiContext context, string name, object data = null)
		{
			// FindAll copies the matches into a new list first, so a subscriber that subscribes or
			// unsubscribes during the loop does not disturb the iteration.
			var subs = _subscriptions.FindAll(c => c.Key.Equals(name, StringComparison.InvariantCultureIgnoreCase));

			foreach (var s in subs)
			{
				// Unlike plugin After events, subscribers run synchronously on the caller's thread
				// in subscription order with no try/catch. An exception from one subscriber skips
				// the rest and reaches the publisher. A name with no subscribers does nothing.
				s.Value.Invoke(context, data);
			}
		}

		#endregion PubSub

		#region Invokers

		private static class PluginDelegateInvoker
		{
			/// <summary>
			/// Runs the listener on a thread-pool task and returns at once, so the caller never
			/// waits for it and never sees its exceptions. Any failure is logged under errorTitle
			/// and goes no further. Within an open transaction the task starts when it ends.
			/// </summary>
			public static void Invoke<A>(System.Action<A> del, A args, string errorTitle)
			{
				// The work is wrapped in an Action so it can either start now or be registered to
				// start after the transaction completes.
				System.Action start = () => Task.Factory.StartNew(() =>
				{
					try
					{
						del(args);

						// After a successful listener, any transaction still active on the session
						// SessionManager gives inside the task is committed and the session is
						// closed, so work the listener left open is persisted.
						var sessionManager = new SessionManager();
						var session = sessionManager.GetSession();
						if (session.Transaction != null && session.Transaction.IsActive)
						{
							session.Transaction.Commit();
						}
						sessionManager.CloseSession();
					}
					catch (Exception e)
					{
						// On failure the exception is logged under errorTitle, and any active
						// transaction is rolled back instead, so the listener's partial writes are
						// discarded before the session closes.
						GeminiApp.LogException(e, false, errorTitle);

						var sessionManager = new SessionManager();
						var session = sessionManager.GetSession();
						if (session.Transaction != null && session.Transaction.IsActive)
						{
							session.Transaction.Rollback();
						}

						sessionManager.CloseSession();
					}
				});

				// The listener reads what the raising transaction wrote (a cache reloads its list).
				// SQL Server held those reads until the transaction ended; PostgreSQL answers them
				// at once with the rows from before it, so the listener waits for its end here.
				var transaction = new SessionManager().GetSession().Transaction;

				// RegisterSynchronization defers start until the raising transaction completes.
				// The success flag is ignored, so listeners run after a rollback as well as after
				// a commit. With no active transaction the task starts immediately.
				if (transaction != null && transaction.IsActive)
					transaction.RegisterSynchronization(new NHibernate.Transaction.AfterTransactionCompletes(success => start()));
				else
					start();
			}
		}

		#endregion Invokers
	}
}
