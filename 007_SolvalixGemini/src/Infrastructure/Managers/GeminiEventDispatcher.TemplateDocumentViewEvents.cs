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
            // Each event stores its handlers in its own field, so subscribing to one operation
            // never affects another. Adding the same handler twice registers it twice, and it then
            // runs twice for each raise.
            add { byt += value; }
            // Removing a handler takes out its last registration only. Removing a handler that was
            // never added leaves the list unchanged and throws nothing. When the last handler is
            // removed, the field becomes null.
            remove { byt -= value; }
        }

        public event Action<ProjectTemplateEventArgs> AfterProjectTemplateUpdatedEvent
        {
            add { byu += value; }
            remove { byu -= value; }
        }

        public event Action<ProjectTemplateEventArgs> AfterProjectTemplateDeletedEvent
        {
            add { byv += value; }
            remove { byv -= value; }
        }

        public event BeforeProjectTemplateDelegate BeforeProjectTemplateCreatedEvent
        {
            // The Before events use a separate delegate type from the After events, so a plugin
            // cannot pass an After handler to a Before event. The compiler rejects the mismatched
            // signature.
            add { byw += value; }
            remove { byw -= value; }
        }

        public event BeforeProjectTemplateDelegate BeforeProjectTemplateUpdatedEvent
        {
            add { byx += value; }
            remove { byx -= value; }
        }

        public event BeforeProjectTemplateDelegate BeforeProjectTemplateDeletedEvent
        {
            add { byy += value; }
            remove { byy -= value; }
        }

        /*
          Project Document Events
        */
        public event Action<ProjectDocumentEventArgs> AfterProjectDocumentCreatedEvent
        {
            // Document handlers receive ProjectDocumentEventArgs rather than the template
            // arguments. A handler written for templates therefore cannot be attached here.
            add { byz += value; }
            remove { byz -= value; }
        }

        public event Action<ProjectDocumentEventArgs> AfterProjectDocumentUpdatedEvent
        {
            add { bza += value; }
            remove { bza -= value; }
        }

        public event Action<ProjectDocumentEventArgs> AfterProjectDocumentDeletedEvent
        {
            add { bzb += value; }
            remove { bzb -= value; }
        }

        public event BeforeProjectDocumentDelegate BeforeProjectDocumentCreatedEvent
        {
            add { bzc += value; }
            remove { bzc -= value; }
        }

        public event BeforeProjectDocumentDelegate BeforeProjectDocumentUpdatedEvent
        {
            add { bzd += value; }
            remove { bzd -= value; }
        }

        public event BeforeProjectDocumentDelegate BeforeProjectDocumentDeletedEvent
        {
            add { bze += value; }
            remove { bze -= value; }
        }

        /*
          Shared View Events
         */

        public event Action<SharedViewEventArgs> AfterSharedViewCreatedEvent
        {
            add { bzf += value; }
            remove { bzf -= value; }
        }

        public event Action<SharedViewEventArgs> AfterSharedViewUpdatedEvent
        {
            add { bzg += value; }
            remove { bzg -= value; }
        }

        public event Action<SharedViewEventArgs> AfterSharedViewDeletedEvent
        {
            add { bzh += value; }
            remove { bzh -= value; }
        }

        public event BeforeSharedViewDelegate BeforeSharedViewCreatedEvent
        {
            add { bzi += value; }
            remove { bzi -= value; }
        }

        public event BeforeSharedViewDelegate BeforeSharedViewUpdatedEvent
        {
            add { bzj += value; }
            remove { bzj -= value; }
        }

        public event BeforeSharedViewDelegate BeforeSharedViewDeletedEvent
        {
            add { bzk += value; }
            remove { bzk -= value; }
        }

        /*
          Issue Events
        */
        public event Action<IssueEventArgs> AfterIssueCreatedEvent
        {
            // Issues have only After events. There is no Before hook to subscribe to ahead of an
            // issue being created, updated or deleted.
            add { bzl += value; }
            remove { bzl -= value; }
        }

        public event Action<IssueEventArgs> AfterIssueUpdatedEvent
        {
            add { bzm += value; }
            remove { bzm -= value; }
        }

        public event Action<IssueEventArgs> AfterIssueDeletedEvent
        {
            add { bzn += value; }
            remove { bzn -= value; }
        }
    }
}
