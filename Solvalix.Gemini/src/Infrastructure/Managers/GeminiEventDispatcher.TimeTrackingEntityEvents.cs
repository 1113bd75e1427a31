/*
 * Declares events that subscribers can attach to around creating, updating and deleting
 * time-tracking entries, issue types and generic Base entities, with before hooks and after
 * notifications.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Extensibility.Events;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
        /// <summary>
        /// Field-like events stay null until a handler subscribes, so any code raising them must
        /// check for null first.
        /// </summary>
        public event Action<IssueTimeTrackingEventArgs> AfterIssueTimeTrackingCreatedEvent;
        public event Action<IssueTimeTrackingEventArgs> AfterIssueTimeTrackingUpdatedEvent;
        public event Action<IssueTimeTrackingEventArgs> AfterIssueTimeTrackingDeletedEvent;

        public event BeforeIssueTimeTrackingDelegate BeforeIssueTimeTrackingCreatedEvent;
        public event BeforeIssueTimeTrackingDelegate BeforeIssueTimeTrackingUpdatedEvent;
        public event BeforeIssueTimeTrackingDelegate BeforeIssueTimeTrackingDeletedEvent;

        public event Action<GeminiEventArgs<Base>> AfterCreatedEvent;
        public event Action<GeminiEventArgs<Base>> AfterUpdatedEvent;
        public event Action<GeminiEventArgs<Base>> AfterDeletedEvent;

        /// <summary>
        /// Handlers return a Base; when several subscribe and the delegate is invoked as one, only
        /// the last handler's return value comes back.
        /// </summary>
        public event Func<GeminiEventArgs<Base>, Base> BeforeCreatedEvent;
        public event Func<GeminiEventArgs<Base>, Base> BeforeUpdatedEvent;
        public event Func<GeminiEventArgs<Base>, Base> BeforeDeletedEvent;

        public event Action<IssueTypeEventArgs> AfterIssueTypeCreatedEvent;
        public event Action<IssueTypeEventArgs> AfterIssueTypeUpdatedEvent;
        public event Action<IssueTypeEventArgs> AfterIssueTypeDeletedEvent;

        public event BeforeIssueTypeDelegate BeforeIssueTypeCreatedEvent;
        public event BeforeIssueTypeDelegate BeforeIssueTypeUpdatedEvent;
    }
}
