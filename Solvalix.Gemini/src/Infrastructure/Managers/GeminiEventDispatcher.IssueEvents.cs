/*
 * Exposes issue lifecycle events that plugins subscribe to. After-events are Action<T> over
 * IssueEventArgs, IssueCommentEventArgs or IssueDtoEventArgs, and before-events use the
 * BeforeIssueDelegate, BeforeIssueCommentDelegate and BeforeIssueDtoDelegate types. Each event's
 * add and remove accessors only combine or subtract the handler on its own private backing
 * delegate field. These accessors neither raise the events nor inspect what a handler returns.
 */
using System;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Extensibility.Events;
using System.Web;
using System.Web.SessionState;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Gemini.Commons.Utility;
using Solvalix.Gemini.Extensibility;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Data;
using System.Security.Principal;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    /// <summary>
    /// Use by both internal and external pulgins to receive events
    /// </summary>
    public sealed partial class GeminiEventDispatcher
    {
        public event Action<IssueEventArgs> AfterIssueStatusChangeEvent
        {
            // Delegate combination appends, so a handler added twice runs twice each time the
            // event is raised, while adding null leaves the field unchanged.
            add { _afterIssueStatusChangeEvent += value; }
            // Subtraction removes only the last matching occurrence of the handler and does
            // nothing if it was never added. Once the last handler is removed, the field becomes
            // null, so whatever raises the event must allow for null.
            remove { _afterIssueStatusChangeEvent -= value; }
        }

        public event Action<IssueEventArgs> AfterIssueResolutionChangeEvent
        {
            add { _afterIssueResolutionChangeEvent += value; }
            remove { _afterIssueResolutionChangeEvent -= value; }
        }

        public event Action<IssueCommentEventArgs> AfterIssueCommentedEvent
        {
            add { _afterIssueCommentedEvent += value; }
            remove { _afterIssueCommentedEvent -= value; }
        }

        public event Action<IssueEventArgs> AfterIssueAssignedEvent
        {
            add { _afterIssueAssignedEvent += value; }
            remove { _afterIssueAssignedEvent -= value; }
        }

        public event Action<IssueEventArgs> AfterIssueClosedEvent
        {
            add { _afterIssueClosedEvent += value; }
            remove { _afterIssueClosedEvent -= value; }
        }

        public event Action<IssueEventArgs> AfterIssueWatcherEvent
        {
            add { _afterIssueWatcherEvent += value; }
            remove { _afterIssueWatcherEvent -= value; }
        }

        /// <summary>
        /// The three DTO after-events pass IssueDtoEventArgs rather than IssueEventArgs, so their
        /// handlers need the DTO-typed parameter and cannot be shared with the plain issue
        /// after-events.
        /// </summary>
        public event Action<IssueDtoEventArgs> AfterIssueDtoCreatedEvent
        {
            add { _afterIssueDtoCreatedEvent += value; }
            remove { _afterIssueDtoCreatedEvent -= value; }
        }

        public event Action<IssueDtoEventArgs> AfterIssueDtoUpdatedEvent
        {
            add { _afterIssueDtoUpdatedEvent += value; }
            remove { _afterIssueDtoUpdatedEvent -= value; }
        }

        public event Action<IssueDtoEventArgs> AfterIssueDtoCopyEvent
        {
            add { _afterIssueDtoCopyEvent += value; }
            remove { _afterIssueDtoCopyEvent -= value; }
        }

        /// <summary>
        /// Before-events use named delegate types instead of Action&lt;T&gt;. The accessor pattern
        /// is the same, and each event reads and writes only its own field, so subscribing to one
        /// never affects another.
        /// </summary>
        public event BeforeIssueDelegate BeforeIssueCreatedEvent
        {
            add { _beforeIssueCreatedEvent += value; }
            remove { _beforeIssueCreatedEvent -= value; }
        }

        public event BeforeIssueDelegate BeforeIssueUpdatedEvent
        {
            add { _beforeIssueUpdatedEvent += value; }
            remove { _beforeIssueUpdatedEvent -= value; }
        }

        public event BeforeIssueDelegate BeforeIssueDeletedEvent
        {
            add { _beforeIssueDeletedEvent += value; }
            remove { _beforeIssueDeletedEvent -= value; }
        }

        public event BeforeIssueDelegate BeforeIssueStatusChangeEvent
        {
            add { _beforeIssueStatusChangeEvent += value; }
            remove { _beforeIssueStatusChangeEvent -= value; }
        }

        public event BeforeIssueDelegate BeforeIssueResolutionChangeEvent
        {
            add { _beforeIssueResolutionChangeEvent += value; }
            remove { _beforeIssueResolutionChangeEvent -= value; }
        }

        public event BeforeIssueDelegate BeforeIssueAssignedEvent
        {
            add { _beforeIssueAssignedEvent += value; }
            remove { _beforeIssueAssignedEvent -= value; }
        }

        public event BeforeIssueDelegate BeforeIssueClosedEvent
        {
            add { _beforeIssueClosedEvent += value; }
            remove { _beforeIssueClosedEvent -= value; }
        }

        public event BeforeIssueDelegate BeforeIssueWatcherEvent
        {
            add { _beforeIssueWatcherEvent += value; }
            remove { _beforeIssueWatcherEvent -= value; }
        }

        /// <summary>
        /// This is the only event typed by BeforeIssueCommentDelegate, so its handlers must match
        /// that signature rather than BeforeIssueDelegate's.
        /// </summary>
        public event BeforeIssueCommentDelegate BeforeIssueCommentedEvent
        {
            add { _beforeIssueCommentedEvent += value; }
            remove { _beforeIssueCommentedEvent -= value; }
        }

        public event BeforeIssueDtoDelegate BeforeIssueDtoCreatedEvent
        {
            add { _beforeIssueDtoCreatedEvent += value; }
            remove { _beforeIssueDtoCreatedEvent -= value; }
        }

        public event BeforeIssueDtoDelegate BeforeIssueDtoUpdatedEvent
        {
            add { _beforeIssueDtoUpdatedEvent += value; }
            remove { _beforeIssueDtoUpdatedEvent -= value; }
        }

        /// <summary>
        /// The before-copy event uses the DTO delegate type, like the DTO create and update
        /// before-events, while its after counterpart is AfterIssueDtoCopyEvent.
        /// </summary>
        public event BeforeIssueDtoDelegate BeforeIssueCopyEvent
        {
            add { _beforeIssueCopyEvent += value; }
            remove { _beforeIssueCopyEvent -= value; }
        }

        /// <summary>
        /// This event shares BeforeIssueDtoDelegate with the DTO before-events, so one handler
        /// method can be attached both here and to BeforeIssueCopyEvent.
        /// </summary>
        public event BeforeIssueDtoDelegate CopyIssueCompleteEvent
        {
            add { _copyIssueCompleteEvent += value; }
            remove { _copyIssueCompleteEvent -= value; }
        }
    }
}
