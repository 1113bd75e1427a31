using Solvalix.Gemini;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Extensibility.Events;
using System;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
        #region Event declarations

        /// <summary>
        /// Occurs just before an issue type is deleted.
        /// </summary>
        public event BeforeIssueTypeDelegate BeforeIssueTypeDeletedEvent;

        /// <summary>
        /// Occurs after an issue priority has been created.
        /// </summary>
        public event Action<IssuePriorityEventArgs> AfterIssuePriorityCreatedEvent;

        /// <summary>
        /// Occurs after a issue priority has been updated.
        /// </summary>
        public event Action<IssuePriorityEventArgs> AfterIssuePriorityUpdatedEvent;

        /// <summary>
        /// Occurs after a issue priority has been deleted.
        /// </summary>
        public event Action<IssuePriorityEventArgs> AfterIssuePriorityDeletedEvent;

        /// <summary>
        /// Occurs just before an issue priority is created.
        /// </summary>
        public event BeforeIssuePriorityDelegate BeforeIssuePriorityCreatedEvent;

        /// <summary>
        /// Occurs just before an issue priority is updated.
        /// </summary>
        public event BeforeIssuePriorityDelegate BeforeIssuePriorityUpdatedEvent;

        /// <summary>
        /// Occurs just before an issue priority is deleted.
        /// </summary>
        public event BeforeIssuePriorityDelegate BeforeIssuePriorityDeletedEvent;

        /// <summary>
        /// Occurs after an issue status has been created.
        /// </summary>
        public event Action<IssueStatusEventArgs> AfterIssueStatusCreatedEvent;

        /// <summary>
        /// Occurs after a issue status has been updated.
        /// </summary>
        public event Action<IssueStatusEventArgs> AfterIssueStatusUpdatedEvent;

        /// <summary>
        /// Occurs after a issue status has been deleted.
        /// </summary>
        public event Action<IssueStatusEventArgs> AfterIssueStatusDeletedEvent;

        /// <summary>
        /// Occurs just before an issue status is created.
        /// </summary>
        public event BeforeIssueStatusDelegate BeforeIssueStatusCreatedEvent;

        /// <summary>
        /// Occurs just before an issue status is updated.
        /// </summary>
        public event BeforeIssueStatusDelegate BeforeIssueStatusUpdatedEvent;

        /// <summary>
        /// Occurs just before an issue status is deleted.
        /// </summary>
        public event BeforeIssueStatusDelegate BeforeIssueStatusDeletedEvent;

        /// <summary>
        /// Occurs after an issue severity has been created.
        /// </summary>
        public event Action<IssueSeverityEventArgs> AfterIssueSeverityCreatedEvent;

        /// <summary>
        /// Occurs after a issue severity has been updated.
        /// </summary>
        public event Action<IssueSeverityEventArgs> AfterIssueSeverityUpdatedEvent;

        /// <summary>
        /// Occurs after a issue severity has been deleted.
        /// </summary>
        public event Action<IssueSeverityEventArgs> AfterIssueSeverityDeletedEvent;

        /// <summary>
        /// Occurs just before an issue severity is created.
        /// </summary>
        public event BeforeIssueSeverityDelegate BeforeIssueSeverityCreatedEvent;

        /// <summary>
        /// Occurs just before an issue severity is updated.
        /// </summary>
        public event BeforeIssueSeverityDelegate BeforeIssueSeverityUpdatedEvent;

        /// <summary>
        /// Occurs just before an issue severity is deleted.
        /// </summary>
        public event BeforeIssueSeverityDelegate BeforeIssueSeverityDeletedEvent;

        /// <summary>
        /// Occurs after an issue resolution has been created.
        /// </summary>
        public event Action<IssueResolutionEventArgs> AfterIssueResolutionCreatedEvent;

        /// <summary>
        /// Occurs after a issue resolution has been updated.
        /// </summary>
        public event Action<IssueResolutionEventArgs> AfterIssueResolutionUpdatedEvent;

        #endregion
    }
}
