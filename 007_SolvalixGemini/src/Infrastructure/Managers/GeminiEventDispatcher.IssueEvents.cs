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
        /// <summary>
        /// Each accessor combines or removes the handler on a private delegate field declared
        /// elsewhere in this partial class. Adding the same handler twice makes it run twice per
        /// event.
        /// </summary>
        public event Action<IssueEventArgs> AfterIssueStatusChangeEvent
        {
            add { bzo += value; }
            // Removal drops only the last matching subscription, and removing a handler that was
            // never added does nothing. A lambda written again at the remove site is a new
            // delegate and will not match the one that was added.
            remove { bzo -= value; }
        }

        public event Action<IssueEventArgs> AfterIssueResolutionChangeEvent
        {
            add { bzp += value; }
            remove { bzp -= value; }
        }

        public event Action<IssueCommentEventArgs> AfterIssueCommentedEvent
        {
            add { bzq += value; }
            remove { bzq -= value; }
        }

        public event Action<IssueEventArgs> AfterIssueAssignedEvent
        {
            add { bzr += value; }
            remove { bzr -= value; }
        }

        public event Action<IssueEventArgs> AfterIssueClosedEvent
        {
            add { bzs += value; }
            remove { bzs -= value; }
        }

        public event Action<IssueEventArgs> AfterIssueWatcherEvent
        {
            add { bzt += value; }
            remove { bzt -= value; }
        }

        /// <summary>
        /// The Dto events carry IssueDtoEventArgs rather than IssueEventArgs, so subscribers of the
        /// Dto and non-Dto events receive different argument types for similar actions.
        /// </summary>
        public event Action<IssueDtoEventArgs> AfterIssueDtoCreatedEvent
        {
            add { bzu += value; }
            remove { bzu -= value; }
        }

        public event Action<IssueDtoEventArgs> AfterIssueDtoUpdatedEvent
        {
            add { bzv += value; }
            remove { bzv -= value; }
        }

        public event Action<IssueDtoEventArgs> AfterIssueDtoCopyEvent
        {
            add { bzw += value; }
            remove { bzw -= value; }
        }

        /// <summary>
        /// The Before events use their own delegate types instead of Action, so their handlers have
        /// a different signature from the After handlers.
        /// </summary>
        public event BeforeIssueDelegate BeforeIssueCreatedEvent
        {
            add { bzx += value; }
            remove { bzx -= value; }
        }

        public event BeforeIssueDelegate BeforeIssueUpdatedEvent
        {
            add { bzy += value; }
            remove { bzy -= value; }
        }

        public event BeforeIssueDelegate BeforeIssueDeletedEvent
        {
            add { bzz += value; }
            remove { bzz -= value; }
        }

        public event BeforeIssueDelegate BeforeIssueStatusChangeEvent
        {
            add { caa += value; }
            remove { caa -= value; }
        }

        public event BeforeIssueDelegate BeforeIssueResolutionChangeEvent
        {
            add { cab += value; }
            remove { cab -= value; }
        }

        public event BeforeIssueDelegate BeforeIssueAssignedEvent
        {
            add { cac += value; }
            remove { cac -= value; }
        }

        public event BeforeIssueDelegate BeforeIssueClosedEvent
        {
            add { cad += value; }
            remove { cad -= value; }
        }

        public event BeforeIssueDelegate BeforeIssueWatcherEvent
        {
            add { cae += value; }
            remove { cae -= value; }
        }

        public event BeforeIssueCommentDelegate BeforeIssueCommentedEvent
        {
            add { caf += value; }
            remove { caf -= value; }
        }

        public event BeforeIssueDtoDelegate BeforeIssueDtoCreatedEvent
        {
            add { cag += value; }
            remove { cag -= value; }
        }

        public event BeforeIssueDtoDelegate BeforeIssueDtoUpdatedEvent
        {
            add { cah += value; }
            remove { cah -= value; }
        }

        public event BeforeIssueDtoDelegate BeforeIssueCopyEvent
        {
            add { cai += value; }
            remove { cai -= value; }
        }

        /// <summary>
        /// This event uses BeforeIssueDtoDelegate, so its handlers need the same signature as those
        /// of BeforeIssueCopyEvent, not the Action signature of AfterIssueDtoCopyEvent.
        /// </summary>
        public event BeforeIssueDtoDelegate CopyIssueCompleteEvent
        {
            add { caj += value; }
            remove { caj -= value; }
        }
    }
}
