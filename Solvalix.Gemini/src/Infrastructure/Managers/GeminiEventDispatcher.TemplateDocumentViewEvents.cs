/*
 * Exposes plugin-facing events for project templates, project documents, shared views and issues.
 * Each event has explicit add and remove accessors that combine the handler into, or remove it
 * from, a private delegate field with the same name and a leading underscore. Subscribing here
 * only records handlers: a handler runs only when some code invokes the matching field. Each
 * entity has After events typed as an Action of its event-args class. Every entity except issues
 * also has Before events typed by its own delegate.
 */
using Solvalix.Gemini.Extensibility.Events;
using System;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    /// <summary>
    /// Global event dispatcher for gemini plugins to use when subscribing
    /// to global events.
    /// </summary>
    public sealed partial class GeminiEventDispatcher
    {       
        /*
           Project Template Events
        */
        public event Action<ProjectTemplateEventArgs> AfterProjectTemplateCreatedEvent
        {
            // Delegate += appends to the invocation list, so adding the same handler twice makes
            // it run twice per raise; adding null leaves the field unchanged.
            add { _afterProjectTemplateCreatedEvent += value; }
            // Delegate -= removes only the last matching occurrence, so one of two identical
            // subscriptions survives. Removing a handler that was never added does nothing, and
            // removing the final one sets the field back to null.
            remove { _afterProjectTemplateCreatedEvent -= value; }
        }

        public event Action<ProjectTemplateEventArgs> AfterProjectTemplateUpdatedEvent
        {
            add { _afterProjectTemplateUpdatedEvent += value; }
            remove { _afterProjectTemplateUpdatedEvent -= value; }
        }

        public event Action<ProjectTemplateEventArgs> AfterProjectTemplateDeletedEvent
        {
            add { _afterProjectTemplateDeletedEvent += value; }
            remove { _afterProjectTemplateDeletedEvent -= value; }
        }

        /// <summary>
        /// Before events use a dedicated delegate type rather than Action, so handlers must match
        /// that type's signature; the same combine and remove rules apply.
        /// </summary>
        public event BeforeProjectTemplateDelegate BeforeProjectTemplateCreatedEvent
        {
            add { _beforeProjectTemplateCreatedEvent += value; }
            remove { _beforeProjectTemplateCreatedEvent -= value; }
        }

        public event BeforeProjectTemplateDelegate BeforeProjectTemplateUpdatedEvent
        {
            add { _beforeProjectTemplateUpdatedEvent += value; }
            remove { _beforeProjectTemplateUpdatedEvent -= value; }
        }

        public event BeforeProjectTemplateDelegate BeforeProjectTemplateDeletedEvent
        {
            add { _beforeProjectTemplateDeletedEvent += value; }
            remove { _beforeProjectTemplateDeletedEvent -= value; }
        }

        /*
          Project Document Events
        */
        public event Action<ProjectDocumentEventArgs> AfterProjectDocumentCreatedEvent
        {
            // Document events follow the template pattern: each public event maps one to one onto
            // its own field, so a handler added to Created never receives Updated or Deleted
            // raises.
            add { _afterProjectDocumentCreatedEvent += value; }
            remove { _afterProjectDocumentCreatedEvent -= value; }
        }

        public event Action<ProjectDocumentEventArgs> AfterProjectDocumentUpdatedEvent
        {
            add { _afterProjectDocumentUpdatedEvent += value; }
            remove { _afterProjectDocumentUpdatedEvent -= value; }
        }

        public event Action<ProjectDocumentEventArgs> AfterProjectDocumentDeletedEvent
        {
            add { _afterProjectDocumentDeletedEvent += value; }
            remove { _afterProjectDocumentDeletedEvent -= value; }
        }

        public event BeforeProjectDocumentDelegate BeforeProjectDocumentCreatedEvent
        {
            add { _beforeProjectDocumentCreatedEvent += value; }
            remove { _beforeProjectDocumentCreatedEvent -= value; }
        }

        public event BeforeProjectDocumentDelegate BeforeProjectDocumentUpdatedEvent
        {
            add { _beforeProjectDocumentUpdatedEvent += value; }
            remove { _beforeProjectDocumentUpdatedEvent -= value; }
        }

        public event BeforeProjectDocumentDelegate BeforeProjectDocumentDeletedEvent
        {
            add { _beforeProjectDocumentDeletedEvent += value; }
            remove { _beforeProjectDocumentDeletedEvent -= value; }
        }

        /*
          Shared View Events
         */

        public event Action<SharedViewEventArgs> AfterSharedViewCreatedEvent
        {
            add { _afterSharedViewCreatedEvent += value; }
            remove { _afterSharedViewCreatedEvent -= value; }
        }

        public event Action<SharedViewEventArgs> AfterSharedViewUpdatedEvent
        {
            add { _afterSharedViewUpdatedEvent += value; }
            remove { _afterSharedViewUpdatedEvent -= value; }
        }

        public event Action<SharedViewEventArgs> AfterSharedViewDeletedEvent
        {
            add { _afterSharedViewDeletedEvent += value; }
            remove { _afterSharedViewDeletedEvent -= value; }
        }

        /// <summary>
        /// Shared views, like templates and documents, keep Before and After lists apart, so
        /// subscribing to one phase never subscribes to the other.
        /// </summary>
        public event BeforeSharedViewDelegate BeforeSharedViewCreatedEvent
        {
            add { _beforeSharedViewCreatedEvent += value; }
            remove { _beforeSharedViewCreatedEvent -= value; }
        }

        public event BeforeSharedViewDelegate BeforeSharedViewUpdatedEvent
        {
            add { _beforeSharedViewUpdatedEvent += value; }
            remove { _beforeSharedViewUpdatedEvent -= value; }
        }

        public event BeforeSharedViewDelegate BeforeSharedViewDeletedEvent
        {
            add { _beforeSharedViewDeletedEvent += value; }
            remove { _beforeSharedViewDeletedEvent -= value; }
        }

        /*
          Issue Events
        */
        public event Action<IssueEventArgs> AfterIssueCreatedEvent
        {
            // Issues expose only the three After events here, with no Before counterparts among
            // these accessors.
            add { _afterIssueCreatedEvent += value; }
            remove { _afterIssueCreatedEvent -= value; }
        }

        public event Action<IssueEventArgs> AfterIssueUpdatedEvent
        {
            add { _afterIssueUpdatedEvent += value; }
            remove { _afterIssueUpdatedEvent -= value; }
        }

        public event Action<IssueEventArgs> AfterIssueDeletedEvent
        {
            // To unsubscribe, pass the same handler instance to this event's remove; removing it
            // from Created or Updated leaves this list untouched.
            add { _afterIssueDeletedEvent += value; }
            remove { _afterIssueDeletedEvent -= value; }
        }
    }
}
