/*
 * Publishes subscription points for change notifications about components, navigation cards,
 * project labels, enquiry queues and enquiry SMTP servers. Each event has explicit add and remove
 * accessors that combine handlers into, or remove them from, a private delegate field named after
 * it, so the dispatcher holds the subscriber lists itself and can raise them by invoking those
 * fields. Before events use their own delegate types, and after events use Action with an
 * event-args type.
 */
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Extensibility.Events;
using System;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
        /// <summary>
        /// Subscribing combines the handler into the backing field with a plain combine-and-store
        /// and no locking. Adding the same handler twice makes it run twice when raised. Adding
        /// null leaves the list unchanged.
        /// </summary>
        public event BeforeComponentDelegate BeforeComponentUpdatedEvent
        {
            add { _beforeComponentUpdatedEvent += value; }
            remove { _beforeComponentUpdatedEvent -= value; }
        }

        /// <summary>
        /// Removing a handler that was added twice takes out only its last occurrence, so it still
        /// runs once. Removing one that was never added changes nothing.
        /// </summary>
        public event BeforeComponentDelegate BeforeComponentDeletedEvent
        {
            add { _beforeComponentDeletedEvent += value; }
            remove { _beforeComponentDeletedEvent -= value; }
        }

        /// <summary>
        /// The after events for navigation cards cover created, updated and deleted, and each
        /// passes a NavigationCardEventArgs to every subscribed handler.
        /// </summary>
        public event Action<NavigationCardEventArgs> AfterNavigationCardCreatedEvent
        {
            add { _afterNavigationCardCreatedEvent += value; }
            remove { _afterNavigationCardCreatedEvent -= value; }
        }

        public event Action<NavigationCardEventArgs> AfterNavigationCardUpdatedEvent
        {
            add { _afterNavigationCardUpdatedEvent += value; }
            remove { _afterNavigationCardUpdatedEvent -= value; }
        }

        public event Action<NavigationCardEventArgs> AfterNavigationCardDeletedEvent
        {
            add { _afterNavigationCardDeletedEvent += value; }
            remove { _afterNavigationCardDeletedEvent -= value; }
        }

        /// <summary>
        /// The before hooks for navigation cards mirror the three after events but use the
        /// BeforeNavigationCardDelegate type, so their handlers need its signature rather than
        /// Action's.
        /// </summary>
        public event BeforeNavigationCardDelegate BeforeNavigationCardCreatedEvent
        {
            add { _beforeNavigationCardCreatedEvent += value; }
            remove { _beforeNavigationCardCreatedEvent -= value; }
        }

        public event BeforeNavigationCardDelegate BeforeNavigationCardUpdatedEvent
        {
            add { _beforeNavigationCardUpdatedEvent += value; }
            remove { _beforeNavigationCardUpdatedEvent -= value; }
        }

        public event BeforeNavigationCardDelegate BeforeNavigationCardDeletedEvent
        {
            add { _beforeNavigationCardDeletedEvent += value; }
            remove { _beforeNavigationCardDeletedEvent -= value; }
        }

        /// <summary>
        /// The project label events follow the same created, updated and deleted split, carrying a
        /// ProjectLabelEventArgs.
        /// </summary>
        public event Action<ProjectLabelEventArgs> AfterProjectLabelCreatedEvent
        {
            add { _afterProjectLabelCreatedEvent += value; }
            remove { _afterProjectLabelCreatedEvent -= value; }
        }

        public event Action<ProjectLabelEventArgs> AfterProjectLabelUpdatedEvent
        {
            add { _afterProjectLabelUpdatedEvent += value; }
            remove { _afterProjectLabelUpdatedEvent -= value; }
        }

        public event Action<ProjectLabelEventArgs> AfterProjectLabelDeletedEvent
        {
            add { _afterProjectLabelDeletedEvent += value; }
            remove { _afterProjectLabelDeletedEvent -= value; }
        }

        /// <summary>
        /// Handlers for these before events must match BeforeProjectLabelDelegate, and each event
        /// forwards to its own field, so the lists stay independent.
        /// </summary>
        public event BeforeProjectLabelDelegate BeforeProjectLabelCreatedEvent
        {
            add { _beforeProjectLabelCreatedEvent += value; }
            remove { _beforeProjectLabelCreatedEvent -= value; }
        }

        public event BeforeProjectLabelDelegate BeforeProjectLabelUpdatedEvent
        {
            add { _beforeProjectLabelUpdatedEvent += value; }
            remove { _beforeProjectLabelUpdatedEvent -= value; }
        }

        public event BeforeProjectLabelDelegate BeforeProjectLabelDeletedEvent
        {
            add { _beforeProjectLabelDeletedEvent += value; }
            remove { _beforeProjectLabelDeletedEvent -= value; }
        }

        /// <summary>
        /// The enquiry queue after events pass an EnquiryQueueEventArgs, with one backing field per
        /// operation.
        /// </summary>
        public event Action<EnquiryQueueEventArgs> AfterEnquiryQueueCreatedEvent
        {
            add { _afterEnquiryQueueCreatedEvent += value; }
            remove { _afterEnquiryQueueCreatedEvent -= value; }
        }

        public event Action<EnquiryQueueEventArgs> AfterEnquiryQueueUpdatedEvent
        {
            add { _afterEnquiryQueueUpdatedEvent += value; }
            remove { _afterEnquiryQueueUpdatedEvent -= value; }
        }

        public event Action<EnquiryQueueEventArgs> AfterEnquiryQueueDeletedEvent
        {
            add { _afterEnquiryQueueDeletedEvent += value; }
            remove { _afterEnquiryQueueDeletedEvent -= value; }
        }

        /// <summary>
        /// The enquiry queue before events use BeforeEnquiryQueueDelegate. Subscribing to the
        /// created event does not subscribe to updated or deleted.
        /// </summary>
        public event BeforeEnquiryQueueDelegate BeforeEnquiryQueueCreatedEvent
        {
            add { _beforeEnquiryQueueCreatedEvent += value; }
            remove { _beforeEnquiryQueueCreatedEvent -= value; }
        }

        public event BeforeEnquiryQueueDelegate BeforeEnquiryQueueUpdatedEvent
        {
            add { _beforeEnquiryQueueUpdatedEvent += value; }
            remove { _beforeEnquiryQueueUpdatedEvent -= value; }
        }

        public event BeforeEnquiryQueueDelegate BeforeEnquiryQueueDeletedEvent
        {
            add { _beforeEnquiryQueueDeletedEvent += value; }
            remove { _beforeEnquiryQueueDeletedEvent -= value; }
        }

        /// <summary>
        /// Only the after-created event for enquiry SMTP servers is declared here. It stores
        /// handlers in its own field like the others.
        /// </summary>
        public event Action<EnquirySmtpServerEventArgs> AfterEnquirySmtpServerCreatedEvent
        {
            add { _afterEnquirySmtpServerCreatedEvent += value; }
            remove { _afterEnquirySmtpServerCreatedEvent -= value; }
        }
    }
}
