/*
 * Declares the events that subscribers attach handlers to for user changes, issue status, link and
 * comment changes, payment sync, planner reschedules, quick DTO updates, and generic create,
 * update and delete of Base entities. After events for users, issues and Base entities are Actions
 * that return nothing, while before events use delegate types, and the generic ones return a Base.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Extensibility.Events;
using System;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
        /// <summary>
        /// Static, so a single reference is shared by all users of the class; volatile, so a
        /// reference written on one thread is seen by reads on other threads.
        /// </summary>
        private static volatile GeminiEventDispatcher _instance;

        public event Action<UserEventArgs> AfterUserCreatedEvent;
        public event Action<UserEventArgs> AfterUserUpdatedEvent;
        public event Action<UserEventArgs> AfterUserDeletedEvent;

        public event BeforeUserDelegate BeforeUserCreatedEvent;
        public event BeforeUserDelegate BeforeUserUpdatedEvent;
        public event BeforeUserDelegate BeforeUserDeletedEvent;

        public event Action<IssueEventArgs> AfterIssueStatusChangedEvent;
        public event Action<IssueCommentEventArgs> AfterIssueCommentCreatedEvent;
        public event Action<IssueEventArgs> AfterIssueLinksChangedEvent;
        public event Action<IssueEventArgs> AfterSolvalixPaySyncComplete;
        public event Action<IssueEventArgs> AfterPlannerServiceReschedule;

        public event Action<IssueDtoEventArgs> AfterIssueDtoQuickUpdatedEvent;

        public event BeforeIssueDelegate BeforeIssueStatusChangedEvent;
        public event BeforeIssueDelegate BeforeIssueLinksChangedEvent;
        /// <summary>
        /// This name has no Event suffix either. It pairs with AfterSolvalixPaySyncComplete, and
        /// renaming it breaks existing subscribers in the same way.
        /// </summary>
        public event BeforeIssueDelegate BeforeSolvalixPaySyncComplete;
        public event BeforeIssueDelegate BeforePlannerServiceReschedule;
        public event BeforeIssueCommentDelegate BeforeIssueCommentCreatedEvent;
        public event BeforeIssueDtoDelegate BeforeIssueDtoQuickUpdatedEvent;
        /// <summary>
        /// Although named as an After event, it uses the Before DTO delegate type, so its handlers
        /// take that signature.
        /// </summary>
        public event BeforeIssueDtoDelegate AfterIssueDtoFetchedEvent;

        public event Action<GeminiEventArgs<Base>> AfterCreateEvent;
        public event Action<GeminiEventArgs<Base>> AfterUpdateEvent;
        public event Action<GeminiEventArgs<Base>> AfterDeleteEvent;
        /// <summary>
        /// As a multicast Func, invoking it with several handlers yields only the last handler's
        /// Base result; earlier results are discarded.
        /// </summary>
        public event Func<GeminiEventArgs<Base>, Base> BeforeCreateEvent;
        public event Func<GeminiEventArgs<Base>, Base> BeforeUpdateEvent;
        public event Func<GeminiEventArgs<Base>, Base> BeforeDeleteEvent;

    }
}
