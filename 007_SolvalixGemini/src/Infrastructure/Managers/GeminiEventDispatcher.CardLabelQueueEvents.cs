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
        /// Custom add/remove accessors store each handler in a private delegate field instead of a
        /// compiler-generated backing field, so raising code elsewhere in this partial class reads
        /// that field directly; an event with no subscribers leaves its field null.
        /// </summary>
        public event BeforeComponentDelegate BeforeComponentUpdatedEvent
        {
            // Delegate += builds a new combined delegate and assigns it back; this is not atomic,
            // so concurrent subscriptions from different threads can lose a handler.
            add { bwj += value; }
            // Removing a handler that was never added leaves the field unchanged, and removing the
            // last one sets it back to null.
            remove { bwj -= value; }
        }

        public event BeforeComponentDelegate BeforeComponentDeletedEvent
        {
            add { bwk += value; }
            remove { bwk -= value; }
        }

        /// <summary>
        /// After-events carry only the event arguments and return nothing, so they are
        /// notifications; unlike the Before delegates they have no way to veto the change.
        /// </summary>
        public event Action<NavigationCardEventArgs> AfterNavigationCardCreatedEvent
        {
            add { bwl += value; }
            remove { bwl -= value; }
        }

        public event Action<NavigationCardEventArgs> AfterNavigationCardUpdatedEvent
        {
            add { bwm += value; }
            remove { bwm -= value; }
        }

        public event Action<NavigationCardEventArgs> AfterNavigationCardDeletedEvent
        {
            add { bwn += value; }
            remove { bwn -= value; }
        }

        /// <summary>
        /// Each entity has its own Before and After field per operation, so a handler subscribed to
        /// Created is never invoked for Updated or Deleted.
        /// </summary>
        public event BeforeNavigationCardDelegate BeforeNavigationCardCreatedEvent
        {
            add { bwo += value; }
            remove { bwo -= value; }
        }

        public event BeforeNavigationCardDelegate BeforeNavigationCardUpdatedEvent
        {
            add { bwp += value; }
            remove { bwp -= value; }
        }

        public event BeforeNavigationCardDelegate BeforeNavigationCardDeletedEvent
        {
            add { bwq += value; }
            remove { bwq -= value; }
        }

        public event Action<ProjectLabelEventArgs> AfterProjectLabelCreatedEvent
        {
            add { bwr += value; }
            remove { bwr -= value; }
        }

        public event Action<ProjectLabelEventArgs> AfterProjectLabelUpdatedEvent
        {
            add { bws += value; }
            remove { bws -= value; }
        }

        public event Action<ProjectLabelEventArgs> AfterProjectLabelDeletedEvent
        {
            add { bwt += value; }
            remove { bwt -= value; }
        }

        public event BeforeProjectLabelDelegate BeforeProjectLabelCreatedEvent
        {
            add { bwu += value; }
            remove { bwu -= value; }
        }

        public event BeforeProjectLabelDelegate BeforeProjectLabelUpdatedEvent
        {
            add { bwv += value; }
            remove { bwv -= value; }
        }

        public event BeforeProjectLabelDelegate BeforeProjectLabelDeletedEvent
        {
            add { bww += value; }
            remove { bww -= value; }
        }

        public event Action<EnquiryQueueEventArgs> AfterEnquiryQueueCreatedEvent
        {
            add { bwx += value; }
            remove { bwx -= value; }
        }

        public event Action<EnquiryQueueEventArgs> AfterEnquiryQueueUpdatedEvent
        {
            add { bwy += value; }
            remove { bwy -= value; }
        }

        public event Action<EnquiryQueueEventArgs> AfterEnquiryQueueDeletedEvent
        {
            add { bwz += value; }
            remove { bwz -= value; }
        }

        public event BeforeEnquiryQueueDelegate BeforeEnquiryQueueCreatedEvent
        {
            add { bxa += value; }
            remove { bxa -= value; }
        }

        public event BeforeEnquiryQueueDelegate BeforeEnquiryQueueUpdatedEvent
        {
            add { bxb += value; }
            remove { bxb -= value; }
        }

        public event BeforeEnquiryQueueDelegate BeforeEnquiryQueueDeletedEvent
        {
            add { bxc += value; }
            remove { bxc -= value; }
        }

        /// <summary>
        /// Only the Created after-event for enquiry mail servers is declared in this part of the
        /// class.
        /// </summary>
        public event Action<EnquirySmtpServerEventArgs> AfterEnquirySmtpServerCreatedEvent
        {
            add { bxd += value; }
            remove { bxd -= value; }
        }
    }
}
