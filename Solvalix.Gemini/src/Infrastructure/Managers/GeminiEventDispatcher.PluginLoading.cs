/*
 * Turns a plugin type into a live listener for the dispatcher's events. LoadPlugins walks the
 * interfaces t implements. For each listener contract it recognizes, it obtains one shared
 * instance, creating it through Create the first time one is needed, and adds that instance's
 * methods as handlers to the matching before and after events. Once an instance exists, each later
 * pass records it by AppGuid in GeminiApp.Config.Plugins and in LoadedPlugins. Failures are logged
 * under "Load Plugins". A failure for one contract is logged and the loop goes on; a failure for
 * the whole call is logged and null is returned.
 */
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Extensibility.Events;
using System;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
        /// <summary>
        /// Creates at most one shared instance of t and subscribes it to the before and after
        /// events of every listener contract that t implements. It returns that instance, or null
        /// when t implements none of these contracts or when reading its interfaces fails. Each
        /// call adds handlers again, and nothing here removes them.
        /// </summary>
        internal IGeminiListener LoadPlugins(Type t)
        {
            // Exceptions thrown inside this try are caught below. Apart from anything the logging
            // call itself throws, a caller therefore receives the shared instance, which may be
            // null, rather than an exception.
            try
            {
                // result stays null until a contract block obtains an instance. Its null state
                // decides two things: whether a block calls Create or reuses the instance, and
                // whether the registration step at the end of each pass does anything. Example:
                // for a type implementing only IAfterUserListener and IAfterProjectListener, the
                // first of the two met creates the instance, the second reuses it, and that one
                // object is returned.
                IGeminiListener result = null;

                // The order of GetInterfaces is not fixed. Whichever matching contract comes first
                // creates the instance, and later matching contracts reuse it through result.
                // Interfaces that match no block are passed over.
                foreach (Type i in t.GetInterfaces())
                {
                    // Each interface gets its own try. A failure while creating or wiring for one
                    // contract is logged and the loop moves on to the next interface. Handlers
                    // added before the throw stay subscribed.
                    try
                    {
                        // This block calls Create only when result is still null, and otherwise
                        // reuses the shared instance.
                        if (i.Equals(typeof(IIssueAfterListener)))
                        {
                            // On the Create path the explicit cast throws InvalidCastException
                            // when the created object is not an IIssueAfterListener. The
                            // per-interface catch logs it and result stays null. The next matching
                            // contract then calls Create again, so Create can run more than once
                            // for one type when the early attempts fail.
                            IIssueAfterListener plugin = result == null ? (IIssueAfterListener)Create(t) : result as IIssueAfterListener;

                            // Assigning plugin to result compiles only because IIssueAfterListener
                            // converts implicitly to IGeminiListener, which means it inherits from
                            // it. The same holds for every contract handled below. If Create
                            // returned null, result stays null and the next matching contract
                            // tries Create again.
                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            // Each += builds a delegate bound to this plugin instance and appends
                            // it to the event's invocation list, behind handlers from plugins
                            // loaded by earlier calls. When the event is raised, this plugin's
                            // handler runs after theirs, and a handler ahead of it that throws
                            // keeps it from running.
                            AfterIssueCreatedEvent += plugin.AfterCreate;

                            AfterIssueUpdatedEvent += plugin.AfterUpdate;

                            AfterIssueDeletedEvent += plugin.AfterDelete;

                            // Status and resolution changes of an issue have their own events
                            // here. These are distinct from AfterIssueStatusCreatedEvent and
                            // AfterIssueResolutionCreatedEvent, which belong to the status and
                            // resolution contracts further down.
                            AfterIssueStatusChangeEvent += plugin.AfterStatusChange;

                            AfterIssueResolutionChangeEvent += plugin.AfterResolutionChange;

                            AfterIssueCommentedEvent += plugin.AfterComment;

                            AfterIssueAssignedEvent += plugin.AfterAssign;

                            AfterIssueClosedEvent += plugin.AfterClose;

                            // The watcher event is bound to AfterWatcherAdd. The method name
                            // carries Add while the event name does not, so searching by one name
                            // will not find the other.
                            AfterIssueWatcherEvent += plugin.AfterWatcherAdd;

                            // The Dto events are the "Full" variants of create and update. They
                            // are wired separately from AfterCreate and AfterUpdate, so a listener
                            // receives both kinds of notice.
                            AfterIssueDtoCreatedEvent += plugin.AfterCreateFull;

                            // AfterIssueDtoUpdatedEvent is bound to AfterUpdateFull, and
                            // AfterIssueUpdatedEvent is bound to AfterUpdate above. If both events
                            // are raised for one update, the plugin hears of it through two
                            // methods.
                            AfterIssueDtoUpdatedEvent += plugin.AfterUpdateFull;

                            // The copy notice binds AfterIssueCopy to AfterIssueDtoCopyEvent. On
                            // the before side, BeforeIssueCopy is bound to BeforeIssueCopyEvent,
                            // whose name has no Dto in it.
                            AfterIssueDtoCopyEvent += plugin.AfterIssueCopy;
                        }

                        // Only exact matches count, because i.Equals compares Type objects.
                        // GetInterfaces also lists interfaces inherited through other interfaces,
                        // so a class that implements a contract derived from IIssueBeforeListener
                        // still reaches this block.
                        if (i.Equals(typeof(IIssueBeforeListener)))
                        {
                            // Create runs only when no earlier contract has produced an instance
                            // yet. Otherwise the shared instance is cast with as. t implements i,
                            // so the cast matches the interface being handled here.
                            IIssueBeforeListener plugin = result == null ? (IIssueBeforeListener)Create(t) : result as IIssueBeforeListener;

                            // The first contract that creates the instance makes it the shared
                            // result for every later contract of the same type.
                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            // These twelve lines and the CopyIssueComplete line run in order. A
                            // throw partway through stops the block at that line, so the lines
                            // nearer the end, CopyIssueComplete included, are the ones left
                            // unbound.
                            BeforeIssueCreatedEvent += plugin.BeforeCreate;

                            BeforeIssueUpdatedEvent += plugin.BeforeUpdate;

                            BeforeIssueDeletedEvent += plugin.BeforeDelete;

                            BeforeIssueStatusChangeEvent += plugin.BeforeStatusChange;

                            BeforeIssueResolutionChangeEvent += plugin.BeforeResolutionChange;

                            BeforeIssueCommentedEvent += plugin.BeforeComment;

                            BeforeIssueAssignedEvent += plugin.BeforeAssign;

                            BeforeIssueClosedEvent += plugin.BeforeClose;

                            BeforeIssueWatcherEvent += plugin.BeforeWatcherAdd;

                            // BeforeCreateFull and BeforeUpdateFull are bound to the Dto events,
                            // matching AfterCreateFull and AfterUpdateFull in the after-issue
                            // block.
                            BeforeIssueDtoCreatedEvent += plugin.BeforeCreateFull;

                            BeforeIssueDtoUpdatedEvent += plugin.BeforeUpdateFull;

                            BeforeIssueCopyEvent += plugin.BeforeIssueCopy;

                            // CopyIssueComplete is subscribed through the before-listener
                            // contract, not the after one. A type that implements only
                            // IIssueAfterListener never receives it.
                            CopyIssueCompleteEvent += plugin.CopyIssueComplete;
                        }

                        // From this block on, each contract has the same shape: create or reuse
                        // the instance, then bind three methods to that entity's Created, Updated
                        // and Deleted events. Each bound method must match its event's delegate
                        // type, or the file does not compile.
                        if (i.Equals(typeof(IAfterUserListener)))
                        {
                            // When the issue contracts have already produced result, this as cast
                            // reuses that object. Fields the plugin sets in an issue handler are
                            // then visible in its user handlers, because both run on the same
                            // instance.
                            IAfterUserListener plugin = result == null ? (IAfterUserListener)Create(t) : result as IAfterUserListener;

                            if( result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            // += does not look for an identical handler already in the list.
                            // Calling LoadPlugins twice for one type therefore leaves two handlers
                            // here, and each raise of these user events calls the plugin's method
                            // twice, once per binding.
                            AfterUserCreatedEvent += plugin.AfterUserCreated;
                            AfterUserUpdatedEvent += plugin.AfterUserUpdated;
                            AfterUserDeletedEvent += plugin.AfterUserDeleted;
                        }

                        // Before and after contracts are checked separately, so a type may
                        // implement IBeforeUserListener alone. It then receives only these three
                        // before-user events and none of the after-user ones.
                        if (i.Equals(typeof(IBeforeUserListener)))
                        {
                            IBeforeUserListener plugin = result == null ? (IBeforeUserListener)Create(t) : result as IBeforeUserListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeUserCreatedEvent += plugin.BeforeUserCreated;
                            BeforeUserUpdatedEvent += plugin.BeforeUserUpdated;
                            BeforeUserDeletedEvent += plugin.BeforeUserDeleted;
                        }

                        // The order of interfaces decides where Create runs. Example:
                        // GetInterfaces yields IAfterProjectListener and then IAfterUserListener.
                        // Create runs once, here, on the first pass, and the user block reuses the
                        // object on the second pass. The method still returns one instance bound
                        // to six events.
                        if (i.Equals(typeof(IAfterProjectListener)))
                        {
                            IAfterProjectListener plugin = result == null ? (IAfterProjectListener)Create(t) : result as IAfterProjectListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterProjectCreatedEvent += plugin.AfterProjectCreated;
                            AfterProjectUpdatedEvent += plugin.AfterProjectUpdated;
                            AfterProjectDeletedEvent += plugin.AfterProjectDeleted;
                        }

                        // On the reuse path the as cast gives null instead of throwing when result
                        // does not implement IBeforeProjectListener. The += on the next lines then
                        // throws on the null plugin, the per-interface catch logs it, and no
                        // before-project handlers are added.
                        if (i.Equals(typeof(IBeforeProjectListener)))
                        {
                            IBeforeProjectListener plugin = result == null ? (IBeforeProjectListener)Create(t) : result as IBeforeProjectListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeProjectCreatedEvent += plugin.BeforeProjectCreated;
                            BeforeProjectUpdatedEvent += plugin.BeforeProjectUpdated;
                            BeforeProjectDeletedEvent += plugin.BeforeProjectDeleted;
                        }

                        // Each interface of t is compared with all sixty-eight contracts in turn,
                        // because the blocks are plain ifs with no else or continue. A type with
                        // five interfaces runs 340 comparisons. Any single interface matches at
                        // most one block, since the contract types all differ.
                        if (i.Equals(typeof(IAfterVersionListener)))
                        {
                            IAfterVersionListener plugin = result == null ? (IAfterVersionListener)Create(t) : result as IAfterVersionListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            // Each of the three version methods is bound to its own event. Raising
                            // AfterVersionDeletedEvent reaches AfterVersionDeleted but not the
                            // created or updated methods of the same plugin.
                            AfterVersionCreatedEvent += plugin.AfterVersionCreated;
                            AfterVersionUpdatedEvent += plugin.AfterVersionUpdated;
                            AfterVersionDeletedEvent += plugin.AfterVersionDeleted;
                        }

                        if (i.Equals(typeof(IBeforeVersionListener)))
                        {
                            IBeforeVersionListener plugin = result == null ? (IBeforeVersionListener)Create(t) : result as IBeforeVersionListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeVersionCreatedEvent += plugin.BeforeVersionCreated;
                            BeforeVersionUpdatedEvent += plugin.BeforeVersionUpdated;
                            BeforeVersionDeletedEvent += plugin.BeforeVersionDeleted;
                        }

                        // A type implementing both custom field contracts ends up with six
                        // handlers across the six custom field events, all bound to the one shared
                        // instance in result.
                        if (i.Equals(typeof(IAfterCustomFieldListener)))
                        {
                            IAfterCustomFieldListener plugin = result == null ? (IAfterCustomFieldListener)Create(t) : result as IAfterCustomFieldListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterCustomFieldCreatedEvent += plugin.AfterCustomFieldCreated;
                            AfterCustomFieldUpdatedEvent += plugin.AfterCustomFieldUpdated;
                            AfterCustomFieldDeletedEvent += plugin.AfterCustomFieldDeleted;
                        }

                        if (i.Equals(typeof(IBeforeCustomFieldListener)))
                        {
                            IBeforeCustomFieldListener plugin = result == null ? (IBeforeCustomFieldListener)Create(t) : result as IBeforeCustomFieldListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeCustomFieldCreatedEvent += plugin.BeforeCustomFieldCreated;
                            BeforeCustomFieldUpdatedEvent += plugin.BeforeCustomFieldUpdated;
                            BeforeCustomFieldDeletedEvent += plugin.BeforeCustomFieldDeleted;
                        }

                        // Within a before and after pair, GetInterfaces may list either contract
                        // first. That order only decides which of the two blocks calls Create; the
                        // handlers bound afterwards are the same either way.
                        if (i.Equals(typeof(IAfterNavigationCardListener)))
                        {
                            IAfterNavigationCardListener plugin = result == null ? (IAfterNavigationCardListener)Create(t) : result as IAfterNavigationCardListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterNavigationCardCreatedEvent += plugin.AfterNavigationCardCreated;
                            AfterNavigationCardUpdatedEvent += plugin.AfterNavigationCardUpdated;
                            AfterNavigationCardDeletedEvent += plugin.AfterNavigationCardDeleted;
                        }

                        if (i.Equals(typeof(IBeforeNavigationCardListener)))
                        {
                            IBeforeNavigationCardListener plugin = result == null ? (IBeforeNavigationCardListener)Create(t) : result as IBeforeNavigationCardListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeNavigationCardCreatedEvent += plugin.BeforeNavigationCardCreated;
                            BeforeNavigationCardUpdatedEvent += plugin.BeforeNavigationCardUpdated;
                            BeforeNavigationCardDeletedEvent += plugin.BeforeNavigationCardDeleted;
                        }

                        if (i.Equals(typeof(IAfterProjectLabelListener)))
                        {
                            IAfterProjectLabelListener plugin = result == null ? (IAfterProjectLabelListener)Create(t) : result as IAfterProjectLabelListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterProjectLabelCreatedEvent += plugin.AfterProjectLabelCreated;
                            AfterProjectLabelUpdatedEvent += plugin.AfterProjectLabelUpdated;
                            AfterProjectLabelDeletedEvent += plugin.AfterProjectLabelDeleted;
                        }

                        if (i.Equals(typeof(IBeforeProjectLabelListener)))
                        {
                            IBeforeProjectLabelListener plugin = result == null ? (IBeforeProjectLabelListener)Create(t) : result as IBeforeProjectLabelListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeProjectLabelCreatedEvent += plugin.BeforeProjectLabelCreated;
                            BeforeProjectLabelUpdatedEvent += plugin.BeforeProjectLabelUpdated;
                            BeforeProjectLabelDeletedEvent += plugin.BeforeProjectLabelDeleted;
                        }

                        // Queues, SMTP servers and mailboxes each have their own pair of contracts
                        // with their own events. Implementing one pair binds nothing to the events
                        // of the others.
                        if (i.Equals(typeof(IAfterEnquiryQueueListener)))
                        {
                            IAfterEnquiryQueueListener plugin = result == null ? (IAfterEnquiryQueueListener)Create(t) : result as IAfterEnquiryQueueListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterEnquiryQueueCreatedEvent += plugin.AfterEnquiryQueueCreated;
                            AfterEnquiryQueueUpdatedEvent += plugin.AfterEnquiryQueueUpdated;
                            AfterEnquiryQueueDeletedEvent += plugin.AfterEnquiryQueueDeleted;
                        }

                        if (i.Equals(typeof(IBeforeEnquiryQueueListener)))
                        {
                            IBeforeEnquiryQueueListener plugin = result == null ? (IBeforeEnquiryQueueListener)Create(t) : result as IBeforeEnquiryQueueListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeEnquiryQueueCreatedEvent += plugin.BeforeEnquiryQueueCreated;
                            BeforeEnquiryQueueUpdatedEvent += plugin.BeforeEnquiryQueueUpdated;
                            BeforeEnquiryQueueDeletedEvent += plugin.BeforeEnquiryQueueDeleted;
                        }

                        // Each block repeats the reuse-or-create step in full rather than calling
                        // a shared helper. A change to how the instance is obtained has to be made
                        // in every block to keep them alike.
                        if (i.Equals(typeof(IAfterEnquirySmtpServerListener)))
                        {
                            IAfterEnquirySmtpServerListener plugin = result == null ? (IAfterEnquirySmtpServerListener)Create(t) : result as IAfterEnquirySmtpServerListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterEnquirySmtpServerCreatedEvent += plugin.AfterEnquirySmtpServerCreated;
                            AfterEnquirySmtpServerUpdatedEvent += plugin.AfterEnquirySmtpServerUpdated;
                            AfterEnquirySmtpServerDeletedEvent += plugin.AfterEnquirySmtpServerDeleted;
                        }

                        if (i.Equals(typeof(IBeforeEnquirySmtpServerListener)))
                        {
                            IBeforeEnquirySmtpServerListener plugin = result == null ? (IBeforeEnquirySmtpServerListener)Create(t) : result as IBeforeEnquirySmtpServerListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeEnquirySmtpServerCreatedEvent += plugin.BeforeEnquirySmtpServerCreated;
                            BeforeEnquirySmtpServerUpdatedEvent += plugin.BeforeEnquirySmtpServerUpdated;
                            BeforeEnquirySmtpServerDeletedEvent += plugin.BeforeEnquirySmtpServerDeleted;
                        }

                        if (i.Equals(typeof(IAfterEnquiryMailboxListener)))
                        {
                            IAfterEnquiryMailboxListener plugin = result == null ? (IAfterEnquiryMailboxListener)Create(t) : result as IAfterEnquiryMailboxListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterEnquiryMailboxCreatedEvent += plugin.AfterEnquiryMailboxCreated;
                            AfterEnquiryMailboxUpdatedEvent += plugin.AfterEnquiryMailboxUpdated;
                            AfterEnquiryMailboxDeletedEvent += plugin.AfterEnquiryMailboxDeleted;
                        }

                        if (i.Equals(typeof(IBeforeEnquiryMailboxListener)))
                        {
                            IBeforeEnquiryMailboxListener plugin = result == null ? (IBeforeEnquiryMailboxListener)Create(t) : result as IBeforeEnquiryMailboxListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeEnquiryMailboxCreatedEvent += plugin.BeforeEnquiryMailboxCreated;
                            BeforeEnquiryMailboxUpdatedEvent += plugin.BeforeEnquiryMailboxUpdated;
                            BeforeEnquiryMailboxDeletedEvent += plugin.BeforeEnquiryMailboxDeleted;
                        }

                        if (i.Equals(typeof(IAfterMatchExpressionListener)))
                        {
                            IAfterMatchExpressionListener plugin = result == null ? (IAfterMatchExpressionListener)Create(t) : result as IAfterMatchExpressionListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterMatchExpressionCreatedEvent += plugin.AfterMatchExpressionCreated;
                            AfterMatchExpressionUpdatedEvent += plugin.AfterMatchExpressionUpdated;
                            AfterMatchExpressionDeletedEvent += plugin.AfterMatchExpressionDeleted;
                        }

                        if (i.Equals(typeof(IBeforeMatchExpressionListener)))
                        {
                            IBeforeMatchExpressionListener plugin = result == null ? (IBeforeMatchExpressionListener)Create(t) : result as IBeforeMatchExpressionListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeMatchExpressionCreatedEvent += plugin.BeforeMatchExpressionCreated;
                            BeforeMatchExpressionUpdatedEvent += plugin.BeforeMatchExpressionUpdated;
                            BeforeMatchExpressionDeletedEvent += plugin.BeforeMatchExpressionDeleted;
                        }

                        if (i.Equals(typeof(IAfterBreezeReplyOptionsListener)))
                        {
                            IAfterBreezeReplyOptionsListener plugin = result == null ? (IAfterBreezeReplyOptionsListener)Create(t) : result as IAfterBreezeReplyOptionsListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterBreezeReplyOptionsCreatedEvent += plugin.AfterBreezeReplyOptionsCreated;
                            AfterBreezeReplyOptionsUpdatedEvent += plugin.AfterBreezeReplyOptionsUpdated;
                            AfterBreezeReplyOptionsDeletedEvent += plugin.AfterBreezeReplyOptionsDeleted;
                        }

                        if (i.Equals(typeof(IBeforeBreezeReplyOptionsListener)))
                        {
                            IBeforeBreezeReplyOptionsListener plugin = result == null ? (IBeforeBreezeReplyOptionsListener)Create(t) : result as IBeforeBreezeReplyOptionsListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeBreezeReplyOptionsCreatedEvent += plugin.BeforeBreezeReplyOptionsCreated;
                            BeforeBreezeReplyOptionsUpdatedEvent += plugin.BeforeBreezeReplyOptionsUpdated;
                            BeforeBreezeReplyOptionsDeletedEvent += plugin.BeforeBreezeReplyOptionsDeleted;
                        }

                        if (i.Equals(typeof(IAfterGeminiConfigurationListener)))
                        {
                            IAfterGeminiConfigurationListener plugin = result == null ? (IAfterGeminiConfigurationListener)Create(t) : result as IAfterGeminiConfigurationListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            // Here Updated is subscribed before Created. The order of these three
                            // subscriptions has no effect, because each goes to a different event.
                            AfterGeminiConfigurationUpdatedEvent += plugin.AfterGeminiConfigurationUpdated;
                            AfterGeminiConfigurationCreatedEvent += plugin.AfterGeminiConfigurationCreated;
                            AfterGeminiConfigurationDeletedEvent += plugin.AfterGeminiConfigurationDeleted;
                        }

                        if (i.Equals(typeof(IBeforeGeminiConfigurationListener)))
                        {
                            IBeforeGeminiConfigurationListener plugin = result == null ? (IBeforeGeminiConfigurationListener)Create(t) : result as IBeforeGeminiConfigurationListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            // The before-configuration block also binds Updated first. Each line
                            // targets a different event, so this order makes no difference when
                            // the events are raised.
                            BeforeGeminiConfigurationUpdatedEvent += plugin.BeforeGeminiConfigurationUpdated;
                            BeforeGeminiConfigurationCreatedEvent += plugin.BeforeGeminiConfigurationCreated;
                            BeforeGeminiConfigurationDeletedEvent += plugin.BeforeGeminiConfigurationDeleted;
                        }

                        if (i.Equals(typeof(IAfterAlertTemplateListener)))
                        {
                            IAfterAlertTemplateListener plugin = result == null ? (IAfterAlertTemplateListener)Create(t) : result as IAfterAlertTemplateListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterAlertTemplateCreatedEvent += plugin.AfterAlertTemplateCreated;
                            AfterAlertTemplateUpdatedEvent += plugin.AfterAlertTemplateUpdated;
                            AfterAlertTemplateDeletedEvent += plugin.AfterAlertTemplateDeleted;
                        }

                        if (i.Equals(typeof(IBeforeAlertTemplateListener)))
                        {
                            IBeforeAlertTemplateListener plugin = result == null ? (IBeforeAlertTemplateListener)Create(t) : result as IBeforeAlertTemplateListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeAlertTemplateCreatedEvent += plugin.BeforeAlertTemplateCreated;
                            BeforeAlertTemplateUpdatedEvent += plugin.BeforeAlertTemplateUpdated;
                            BeforeAlertTemplateDeletedEvent += plugin.BeforeAlertTemplateDeleted;
                        }

                        if (i.Equals(typeof(IAfterTemplatedContentListener)))
                        {
                            IAfterTemplatedContentListener plugin = result == null ? (IAfterTemplatedContentListener)Create(t) : result as IAfterTemplatedContentListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterTemplatedContentCreatedEvent += plugin.AfterTemplatedContentCreated;
                            AfterTemplatedContentUpdatedEvent += plugin.AfterTemplatedContentUpdated;
                            AfterTemplatedContentDeletedEvent += plugin.AfterTemplatedContentDeleted;
                        }

                        if (i.Equals(typeof(IBeforeTemplatedContentListener)))
                        {
                            IBeforeTemplatedContentListener plugin = result == null ? (IBeforeTemplatedContentListener)Create(t) : result as IBeforeTemplatedContentListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeTemplatedContentCreatedEvent += plugin.BeforeTemplatedContentCreated;
                            BeforeTemplatedContentUpdatedEvent += plugin.BeforeTemplatedContentUpdated;
                            BeforeTemplatedContentDeletedEvent += plugin.BeforeTemplatedContentDeleted;
                        }

                        // Project documents, labels, templates and groups each have their own pair
                        // of contracts, separate from the project contracts above.
                        // AfterProjectCreatedEvent is bound only through IAfterProjectListener.
                        if (i.Equals(typeof(IAfterProjectDocumentListener)))
                        {
                            IAfterProjectDocumentListener plugin = result == null ? (IAfterProjectDocumentListener)Create(t) : result as IAfterProjectDocumentListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterProjectDocumentCreatedEvent += plugin.AfterProjectDocumentCreated;
                            AfterProjectDocumentUpdatedEvent += plugin.AfterProjectDocumentUpdated;
                            AfterProjectDocumentDeletedEvent += plugin.AfterProjectDocumentDeleted;
                        }

                        if (i.Equals(typeof(IBeforeProjectDocumentListener)))
                        {
                            IBeforeProjectDocumentListener plugin = result == null ? (IBeforeProjectDocumentListener)Create(t) : result as IBeforeProjectDocumentListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeProjectDocumentCreatedEvent += plugin.BeforeProjectDocumentCreated;
                            BeforeProjectDocumentUpdatedEvent += plugin.BeforeProjectDocumentUpdated;
                            BeforeProjectDocumentDeletedEvent += plugin.BeforeProjectDocumentDeleted;
                        }

                        // The issue type, priority, status, severity and resolution contracts bind
                        // to events for those entities themselves. These are separate from the
                        // issue events wired in the first two blocks.
                        if (i.Equals(typeof(IAfterIssueTypeListener)))
                        {
                            IAfterIssueTypeListener plugin = result == null ? (IAfterIssueTypeListener)Create(t) : result as IAfterIssueTypeListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterIssueTypeCreatedEvent += plugin.AfterIssueTypeCreated;
                            AfterIssueTypeUpdatedEvent += plugin.AfterIssueTypeUpdated;
                            AfterIssueTypeDeletedEvent += plugin.AfterIssueTypeDeleted;
                        }

                        if (i.Equals(typeof(IBeforeIssueTypeListener)))
                        {
                            IBeforeIssueTypeListener plugin = result == null ? (IBeforeIssueTypeListener)Create(t) : result as IBeforeIssueTypeListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeIssueTypeCreatedEvent += plugin.BeforeIssueTypeCreated;
                            BeforeIssueTypeUpdatedEvent += plugin.BeforeIssueTypeUpdated;
                            BeforeIssueTypeDeletedEvent += plugin.BeforeIssueTypeDeleted;
                        }

                        if (i.Equals(typeof(IAfterIssuePriorityListener)))
                        {
                            IAfterIssuePriorityListener plugin = result == null ? (IAfterIssuePriorityListener)Create(t) : result as IAfterIssuePriorityListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterIssuePriorityCreatedEvent += plugin.AfterIssuePriorityCreated;
                            AfterIssuePriorityUpdatedEvent += plugin.AfterIssuePriorityUpdated;
                            AfterIssuePriorityDeletedEvent += plugin.AfterIssuePriorityDeleted;
                        }

                        if (i.Equals(typeof(IBeforeIssuePriorityListener)))
                        {
                            IBeforeIssuePriorityListener plugin = result == null ? (IBeforeIssuePriorityListener)Create(t) : result as IBeforeIssuePriorityListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeIssuePriorityCreatedEvent += plugin.BeforeIssuePriorityCreated;
                            BeforeIssuePriorityUpdatedEvent += plugin.BeforeIssuePriorityUpdated;
                            BeforeIssuePriorityDeletedEvent += plugin.BeforeIssuePriorityDeleted;
                        }

                        // These status events differ from AfterIssueStatusChangeEvent, which the
                        // after-issue block binds to AfterStatusChange. A plugin needs
                        // IIssueAfterListener for that event and IAfterIssueStatusListener for
                        // these.
                        if (i.Equals(typeof(IAfterIssueStatusListener)))
                        {
                            IAfterIssueStatusListener plugin = result == null ? (IAfterIssueStatusListener)Create(t) : result as IAfterIssueStatusListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterIssueStatusCreatedEvent += plugin.AfterIssueStatusCreated;
                            AfterIssueStatusUpdatedEvent += plugin.AfterIssueStatusUpdated;
                            AfterIssueStatusDeletedEvent += plugin.AfterIssueStatusDeleted;
                        }

                        if (i.Equals(typeof(IBeforeIssueStatusListener)))
                        {
                            IBeforeIssueStatusListener plugin = result == null ? (IBeforeIssueStatusListener)Create(t) : result as IBeforeIssueStatusListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeIssueStatusCreatedEvent += plugin.BeforeIssueStatusCreated;
                            BeforeIssueStatusUpdatedEvent += plugin.BeforeIssueStatusUpdated;
                            BeforeIssueStatusDeletedEvent += plugin.BeforeIssueStatusDeleted;
                        }

                        if (i.Equals(typeof(IAfterProjectTemplateListener)))
                        {
                            IAfterProjectTemplateListener plugin = result == null ? (IAfterProjectTemplateListener)Create(t) : result as IAfterProjectTemplateListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterProjectTemplateCreatedEvent += plugin.AfterProjectTemplateCreated;
                            AfterProjectTemplateUpdatedEvent += plugin.AfterProjectTemplateUpdated;
                            AfterProjectTemplateDeletedEvent += plugin.AfterProjectTemplateDeleted;
                        }

                        if (i.Equals(typeof(IBeforeProjectTemplateListener)))
                        {
                            IBeforeProjectTemplateListener plugin = result == null ? (IBeforeProjectTemplateListener)Create(t) : result as IBeforeProjectTemplateListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeProjectTemplateCreatedEvent += plugin.BeforeProjectTemplateCreated;
                            BeforeProjectTemplateUpdatedEvent += plugin.BeforeProjectTemplateUpdated;
                            BeforeProjectTemplateDeletedEvent += plugin.BeforeProjectTemplateDeleted;
                        }

                        if (i.Equals(typeof(IAfterIssueSeverityListener)))
                        {
                            IAfterIssueSeverityListener plugin = result == null ? (IAfterIssueSeverityListener)Create(t) : result as IAfterIssueSeverityListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterIssueSeverityCreatedEvent += plugin.AfterIssueSeverityCreated;
                            AfterIssueSeverityUpdatedEvent += plugin.AfterIssueSeverityUpdated;
                            AfterIssueSeverityDeletedEvent += plugin.AfterIssueSeverityDeleted;
                        }

                        if (i.Equals(typeof(IBeforeIssueSeverityListener)))
                        {
                            IBeforeIssueSeverityListener plugin = result == null ? (IBeforeIssueSeverityListener)Create(t) : result as IBeforeIssueSeverityListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeIssueSeverityCreatedEvent += plugin.BeforeIssueSeverityCreated;
                            BeforeIssueSeverityUpdatedEvent += plugin.BeforeIssueSeverityUpdated;
                            BeforeIssueSeverityDeletedEvent += plugin.BeforeIssueSeverityDeleted;
                        }

                        // These resolution events are likewise separate from
                        // AfterIssueResolutionChangeEvent, which only IIssueAfterListener binds,
                        // through AfterResolutionChange.
                        if (i.Equals(typeof(IAfterIssueResolutionListener)))
                        {
                            IAfterIssueResolutionListener plugin = result == null ? (IAfterIssueResolutionListener)Create(t) : result as IAfterIssueResolutionListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterIssueResolutionCreatedEvent += plugin.AfterIssueResolutionCreated;
                            AfterIssueResolutionUpdatedEvent += plugin.AfterIssueResolutionUpdated;
                            AfterIssueResolutionDeletedEvent += plugin.AfterIssueResolutionDeleted;
                        }

                        if (i.Equals(typeof(IBeforeIssueResolutionListener)))
                        {
                            IBeforeIssueResolutionListener plugin = result == null ? (IBeforeIssueResolutionListener)Create(t) : result as IBeforeIssueResolutionListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeIssueResolutionCreatedEvent += plugin.BeforeIssueResolutionCreated;
                            BeforeIssueResolutionUpdatedEvent += plugin.BeforeIssueResolutionUpdated;
                            BeforeIssueResolutionDeletedEvent += plugin.BeforeIssueResolutionDeleted;
                        }

                        if (i.Equals(typeof(IAfterTestTypeListener)))
                        {
                            IAfterTestTypeListener plugin = result == null ? (IAfterTestTypeListener)Create(t) : result as IAfterTestTypeListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterTestTypeCreatedEvent += plugin.AfterTestTypeCreated;
                            AfterTestTypeUpdatedEvent += plugin.AfterTestTypeUpdated;
                            AfterTestTypeDeletedEvent += plugin.AfterTestTypeDeleted;
                        }

                        if (i.Equals(typeof(IBeforeTestTypeListener)))
                        {
                            IBeforeTestTypeListener plugin = result == null ? (IBeforeTestTypeListener)Create(t) : result as IBeforeTestTypeListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeTestTypeCreatedEvent += plugin.BeforeTestTypeCreated;
                            BeforeTestTypeUpdatedEvent += plugin.BeforeTestTypeUpdated;
                            BeforeTestTypeDeletedEvent += plugin.BeforeTestTypeDeleted;
                        }

                        // The link type events bound in this block and the next are declared on
                        // this class: the after ones as Action<LinkTypeEventArgs>, the before ones
                        // as BeforeLinkTypeDelegate.
                        if (i.Equals(typeof(IAfterLinkTypeListener)))
                        {
                            IAfterLinkTypeListener plugin = result == null ? (IAfterLinkTypeListener)Create(t) : result as IAfterLinkTypeListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            // AfterLinkTypeCreatedEvent is an Action<LinkTypeEventArgs>. For this
                            // line to compile, AfterLinkTypeCreated must return void and take one
                            // parameter that a LinkTypeEventArgs can be passed to. The same holds
                            // for the updated and deleted methods.
                            AfterLinkTypeCreatedEvent += plugin.AfterLinkTypeCreated;
                            AfterLinkTypeUpdatedEvent += plugin.AfterLinkTypeUpdated;
                            AfterLinkTypeDeletedEvent += plugin.AfterLinkTypeDeleted;
                        }

                        if (i.Equals(typeof(IBeforeLinkTypeListener)))
                        {
                            IBeforeLinkTypeListener plugin = result == null ? (IBeforeLinkTypeListener)Create(t) : result as IBeforeLinkTypeListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            // The before link type events use BeforeLinkTypeDelegate rather than
                            // Action. BeforeLinkTypeCreated and its siblings must match that
                            // delegate's signature, not the one-argument void shape of the after
                            // methods.
                            BeforeLinkTypeCreatedEvent += plugin.BeforeLinkTypeCreated;
                            BeforeLinkTypeUpdatedEvent += plugin.BeforeLinkTypeUpdated;
                            BeforeLinkTypeDeletedEvent += plugin.BeforeLinkTypeDeleted;
                        }

                        if (i.Equals(typeof(IAfterTimeTypeListener)))
                        {
                            IAfterTimeTypeListener plugin = result == null ? (IAfterTimeTypeListener)Create(t) : result as IAfterTimeTypeListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            // The same signature rule applies with TimeTypeEventArgs: each after
                            // time type method must fit Action<TimeTypeEventArgs> for its += to
                            // compile.
                            AfterTimeTypeCreatedEvent += plugin.AfterTimeTypeCreated;
                            AfterTimeTypeUpdatedEvent += plugin.AfterTimeTypeUpdated;
                            AfterTimeTypeDeletedEvent += plugin.AfterTimeTypeDeleted;
                        }

                        if (i.Equals(typeof(IBeforeTimeTypeListener)))
                        {
                            IBeforeTimeTypeListener plugin = result == null ? (IBeforeTimeTypeListener)Create(t) : result as IBeforeTimeTypeListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            // These three lines bind to events declared with
                            // BeforeTimeTypeDelegate, so the before time type methods must match
                            // that delegate.
                            BeforeTimeTypeCreatedEvent += plugin.BeforeTimeTypeCreated;
                            BeforeTimeTypeUpdatedEvent += plugin.BeforeTimeTypeUpdated;
                            BeforeTimeTypeDeletedEvent += plugin.BeforeTimeTypeDeleted;
                        }

                        if (i.Equals(typeof(IAfterSharedViewListener)))
                        {
                            IAfterSharedViewListener plugin = result == null ? (IAfterSharedViewListener)Create(t) : result as IAfterSharedViewListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterSharedViewCreatedEvent += plugin.AfterSharedViewCreated;
                            AfterSharedViewUpdatedEvent += plugin.AfterSharedViewUpdated;
                            AfterSharedViewDeletedEvent += plugin.AfterSharedViewDeleted;
                        }

                        if (i.Equals(typeof(IBeforeSharedViewListener)))
                        {
                            IBeforeSharedViewListener plugin = result == null ? (IBeforeSharedViewListener)Create(t) : result as IBeforeSharedViewListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeSharedViewCreatedEvent += plugin.BeforeSharedViewCreated;
                            BeforeSharedViewUpdatedEvent += plugin.BeforeSharedViewUpdated;
                            BeforeSharedViewDeletedEvent += plugin.BeforeSharedViewDeleted;
                        }

                        // Time tracking on issues and the time types above are separate contracts
                        // with separate events. A plugin that handles both must implement both
                        // pairs, and it is still one instance.
                        if (i.Equals(typeof(IAfterIssueTimeTrackingListener)))
                        {
                            IAfterIssueTimeTrackingListener plugin = result == null ? (IAfterIssueTimeTrackingListener)Create(t) : result as IAfterIssueTimeTrackingListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterIssueTimeTrackingCreatedEvent += plugin.AfterIssueTimeTrackingCreated;
                            AfterIssueTimeTrackingUpdatedEvent += plugin.AfterIssueTimeTrackingUpdated;
                            AfterIssueTimeTrackingDeletedEvent += plugin.AfterIssueTimeTrackingDeleted;
                        }

                        if (i.Equals(typeof(IBeforeIssueTimeTrackingListener)))
                        {
                            IBeforeIssueTimeTrackingListener plugin = result == null ? (IBeforeIssueTimeTrackingListener)Create(t) : result as IBeforeIssueTimeTrackingListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeIssueTimeTrackingCreatedEvent += plugin.BeforeIssueTimeTrackingCreated;
                            BeforeIssueTimeTrackingUpdatedEvent += plugin.BeforeIssueTimeTrackingUpdated;
                            BeforeIssueTimeTrackingDeletedEvent += plugin.BeforeIssueTimeTrackingDeleted;
                        }

                        // Handlers from plugins loaded earlier sit ahead of these in each
                        // component event's list. If one of those throws when the event is raised,
                        // this plugin's component methods are not called for that raise.
                        if (i.Equals(typeof(IAfterComponentListener)))
                        {
                            IAfterComponentListener plugin = result == null ? (IAfterComponentListener)Create(t) : result as IAfterComponentListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterComponentCreatedEvent += plugin.AfterComponentCreated;
                            AfterComponentUpdatedEvent += plugin.AfterComponentUpdated;
                            AfterComponentDeletedEvent += plugin.AfterComponentDeleted;
                        }

                        if (i.Equals(typeof(IBeforeComponentListener)))
                        {
                            IBeforeComponentListener plugin = result == null ? (IBeforeComponentListener)Create(t) : result as IBeforeComponentListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeComponentCreatedEvent += plugin.BeforeComponentCreated;
                            BeforeComponentUpdatedEvent += plugin.BeforeComponentUpdated;
                            BeforeComponentDeletedEvent += plugin.BeforeComponentDeleted;
                        }

                        if (i.Equals(typeof(IAfterProjectGroupListener)))
                        {
                            IAfterProjectGroupListener plugin = result == null ? (IAfterProjectGroupListener)Create(t) : result as IAfterProjectGroupListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterProjectGroupCreatedEvent += plugin.AfterProjectGroupCreated;
                            AfterProjectGroupUpdatedEvent += plugin.AfterProjectGroupUpdated;
                            AfterProjectGroupDeletedEvent += plugin.AfterProjectGroupDeleted;
                        }

                        if (i.Equals(typeof(IBeforeProjectGroupListener)))
                        {
                            IBeforeProjectGroupListener plugin = result == null ? (IBeforeProjectGroupListener)Create(t) : result as IBeforeProjectGroupListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeProjectGroupCreatedEvent += plugin.BeforeProjectGroupCreated;
                            BeforeProjectGroupUpdatedEvent += plugin.BeforeProjectGroupUpdated;
                            BeforeProjectGroupDeletedEvent += plugin.BeforeProjectGroupDeleted;
                        }

                        if (i.Equals(typeof(IAfterOrganizationListener)))
                        {
                            IAfterOrganizationListener plugin = result == null ? (IAfterOrganizationListener)Create(t) : result as IAfterOrganizationListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterOrganizationCreatedEvent += plugin.AfterOrganizationCreated;
                            AfterOrganizationUpdatedEvent += plugin.AfterOrganizationUpdated;
                            AfterOrganizationDeletedEvent += plugin.AfterOrganizationDeleted;
                        }

                        if (i.Equals(typeof(IBeforeOrganizationListener)))
                        {
                            IBeforeOrganizationListener plugin = result == null ? (IBeforeOrganizationListener)Create(t) : result as IBeforeOrganizationListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeOrganizationCreatedEvent += plugin.BeforeOrganizationCreated;
                            BeforeOrganizationUpdatedEvent += plugin.BeforeOrganizationUpdated;
                            BeforeOrganizationDeletedEvent += plugin.BeforeOrganizationDeleted;
                        }

                        if (i.Equals(typeof(IAfterRulesActionsListener)))
                        {
                            IAfterRulesActionsListener plugin = result == null ? (IAfterRulesActionsListener)Create(t) : result as IAfterRulesActionsListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterRulesActionsCreatedEvent += plugin.AfterRulesActionsCreated;
                            AfterRulesActionsUpdatedEvent += plugin.AfterRulesActionsUpdated;
                            AfterRulesActionsDeletedEvent += plugin.AfterRulesActionsDeleted;
                        }

                        if (i.Equals(typeof(IBeforeRulesActionsListener)))
                        {
                            IBeforeRulesActionsListener plugin = result == null ? (IBeforeRulesActionsListener)Create(t) : result as IBeforeRulesActionsListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeRulesActionsCreatedEvent += plugin.BeforeRulesActionsCreated;
                            BeforeRulesActionsUpdatedEvent += plugin.BeforeRulesActionsUpdated;
                            BeforeRulesActionsDeletedEvent += plugin.BeforeRulesActionsDeleted;
                        }

                        if (i.Equals(typeof(IAfterSLAListener)))
                        {
                            IAfterSLAListener plugin = result == null ? (IAfterSLAListener)Create(t) : result as IAfterSLAListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterSLACreatedEvent += plugin.AfterSLACreated;
                            AfterSLAUpdatedEvent += plugin.AfterSLAUpdated;
                            AfterSLADeletedEvent += plugin.AfterSLADeleted;
                        }

                        if (i.Equals(typeof(IBeforeSLAListener)))
                        {
                            IBeforeSLAListener plugin = result == null ? (IBeforeSLAListener)Create(t) : result as IBeforeSLAListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeSLACreatedEvent += plugin.BeforeSLACreated;
                            BeforeSLAUpdatedEvent += plugin.BeforeSLAUpdated;
                            BeforeSLADeletedEvent += plugin.BeforeSLADeleted;
                        }

                        if (i.Equals(typeof(IAfterPermissionSetListener)))
                        {
                            IAfterPermissionSetListener plugin = result == null ? (IAfterPermissionSetListener)Create(t) : result as IAfterPermissionSetListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            // AfterPermissionSetCreatedEvent and its siblings are declared on this
                            // class as Action<PermissionSetEventArgs>. Each of these three methods
                            // must therefore return void and take one parameter that a
                            // PermissionSetEventArgs can be passed to.
                            AfterPermissionSetCreatedEvent += plugin.AfterPermissionSetCreated;
                            AfterPermissionSetUpdatedEvent += plugin.AfterPermissionSetUpdated;
                            AfterPermissionSetDeletedEvent += plugin.AfterPermissionSetDeleted;
                        }

                        if (i.Equals(typeof(IBeforePermissionSetListener)))
                        {
                            IBeforePermissionSetListener plugin = result == null ? (IBeforePermissionSetListener)Create(t) : result as IBeforePermissionSetListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            // BeforePermissionSetCreatedEvent and BeforePermissionSetUpdatedEvent
                            // are declared with BeforePermissionSetDelegate, so the methods bound
                            // to them must match that delegate.
                            BeforePermissionSetCreatedEvent += plugin.BeforePermissionSetCreated;
                            BeforePermissionSetUpdatedEvent += plugin.BeforePermissionSetUpdated;
                            BeforePermissionSetDeletedEvent += plugin.BeforePermissionSetDeleted;
                        }

                        // Report permissions are distinct from the permission sets above. They use
                        // separate contracts and separate events, and a type needs
                        // IAfterReportPermissionListener to receive these three.
                        if (i.Equals(typeof(IAfterReportPermissionListener)))
                        {
                            IAfterReportPermissionListener plugin = result == null ? (IAfterReportPermissionListener)Create(t) : result as IAfterReportPermissionListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            AfterReportPermissionCreatedEvent += plugin.AfterReportPermissionCreated;
                            AfterReportPermissionUpdatedEvent += plugin.AfterReportPermissionUpdated;
                            AfterReportPermissionDeletedEvent += plugin.AfterReportPermissionDeleted;
                        }

                        // All contract blocks sit above the registration step at the end of the
                        // loop body, and a new block belongs there too. A block placed below that
                        // step would still bind its handlers, but an instance it created would be
                        // registered only on a later pass, or never if it came from the last
                        // interface.
                        if (i.Equals(typeof(IBeforeReportPermissionListener)))
                        {
                            IBeforeReportPermissionListener plugin = result == null ? (IBeforeReportPermissionListener)Create(t) : result as IBeforeReportPermissionListener;

                            if (result == null)
                            {
                                // new instance
                                result = plugin;
                            }

                            BeforeReportPermissionCreatedEvent += plugin.BeforeReportPermissionCreated;
                            BeforeReportPermissionUpdatedEvent += plugin.BeforeReportPermissionUpdated;
                            BeforeReportPermissionDeletedEvent += plugin.BeforeReportPermissionDeleted;
                        }

                        // This runs on every pass of the loop, once for each interface of t, and
                        // not only once at the end. The ContainsKey guards make the repeated
                        // passes do nothing after the first registration under an id.
                        if (result != null)
                        {
                            // A newly seen AppGuid is registered in the configuration with false.
                            // An entry that already exists keeps its stored value.
                            if (!GeminiApp.Config.Plugins.ContainsKey(result.AppGuid))
                            {
                                // A throw in a contract block jumps to the catch and skips this
                                // step for that pass, even when the block had just set result. A
                                // later pass registers the instance. If the throw happened on the
                                // last interface, the instance is returned but appears in neither
                                // Config.Plugins nor LoadedPlugins.
                                GeminiApp.Config.Plugins.Add(result.AppGuid, false);
                            }

                            // The first instance stored under an AppGuid is kept. A later instance
                            // with the same AppGuid is not stored, but its handlers stay
                            // subscribed.
                            if (!LoadedPlugins.ContainsKey(result.AppGuid))
                            {
                                // LoadedPlugins stores the same object whose methods were bound
                                // above, so it can be looked up by AppGuid. A type whose contracts
                                // all failed to produce an instance leaves LoadedPlugins
                                // untouched.
                                LoadedPlugins.Add(result.AppGuid, result);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Logged with the same "Load Plugins" tag as the outer catch. From the log
                        // alone, a failure for one interface looks the same as a failure for the
                        // whole type.
                        GeminiApp.LogException(ex, true, "Load Plugins");
                    }
                }

                // The instance is returned even when wiring for some of its contracts failed and
                // was only logged.
                return result;
            }
            catch (Exception ex)
            {
                // This covers failures outside the per-interface try, such as t being null or
                // GetInterfaces throwing. In that case nothing is subscribed or registered, and
                // the method returns null.
                GeminiApp.LogException(ex, true, "Load Plugins");

                // A type that implements no recognized contract also returns null. From the return
                // value alone, a caller cannot tell this logged failure apart from a type that
                // simply has no listener contracts.
                return null;
            }
        }
   }
}
