#region

using System;
using System.Threading;
using Solvalix.Gemini.Extensibility.Events;

#endregion

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
        #region Fields

        #region Events

        public event Action<CustomFieldEventArgs> AfterCustomFieldCreatedEvent
        {
            // Each event keeps its own handler field, and the add and remove of an event must use
            // the same field or a handler could never be unsubscribed.
            add { Subscribe(ref bvn, value); }
            remove { Unsubscribe(ref bvn, value); }
        }

        public event Action<CustomFieldEventArgs> AfterCustomFieldUpdatedEvent
        {
            add { Subscribe(ref bvo, value); }
            remove { Unsubscribe(ref bvo, value); }
        }

        public event Action<CustomFieldEventArgs> AfterCustomFieldDeletedEvent
        {
            add { Subscribe(ref bvp, value); }
            remove { Unsubscribe(ref bvp, value); }
        }

        public event BeforeCustomFieldDelegate BeforeCustomFieldCreatedEvent
        {
            add { Subscribe(ref bvq, value); }
            remove { Unsubscribe(ref bvq, value); }
        }

        public event BeforeCustomFieldDelegate BeforeCustomFieldUpdatedEvent
        {
            add { Subscribe(ref bvr, value); }
            remove { Unsubscribe(ref bvr, value); }
        }

        public event BeforeCustomFieldDelegate BeforeCustomFieldDeletedEvent
        {
            add { Subscribe(ref bvs, value); }
            remove { Unsubscribe(ref bvs, value); }
        }

        public event Action<ProjectEventArgs> AfterProjectCreatedEvent
        {
            add { Subscribe(ref bvt, value); }
            remove { Unsubscribe(ref bvt, value); }
        }

        public event Action<ProjectEventArgs> AfterProjectUpdatedEvent
        {
            add { Subscribe(ref bvu, value); }
            remove { Unsubscribe(ref bvu, value); }
        }

        public event Action<ProjectEventArgs> AfterProjectDeletedEvent
        {
            add { Subscribe(ref bvv, value); }
            remove { Unsubscribe(ref bvv, value); }
        }

        public event BeforeProjectDelegate BeforeProjectCreatedEvent
        {
            add { Subscribe(ref bvw, value); }
            remove { Unsubscribe(ref bvw, value); }
        }

        public event BeforeProjectDelegate BeforeProjectUpdatedEvent
        {
            add { Subscribe(ref bvx, value); }
            remove { Unsubscribe(ref bvx, value); }
        }

        public event BeforeProjectDelegate BeforeProjectDeletedEvent
        {
            add { Subscribe(ref bvy, value); }
            remove { Unsubscribe(ref bvy, value); }
        }

        public event Action<VersionEventArgs> AfterVersionCreatedEvent
        {
            add { Subscribe(ref bvz, value); }
            remove { Unsubscribe(ref bvz, value); }
        }

        public event Action<VersionEventArgs> AfterVersionUpdatedEvent
        {
            add { Subscribe(ref bwa, value); }
            remove { Unsubscribe(ref bwa, value); }
        }

        public event Action<VersionEventArgs> AfterVersionDeletedEvent
        {
            add { Subscribe(ref bwb, value); }
            remove { Unsubscribe(ref bwb, value); }
        }

        public event BeforeVersionDelegate BeforeVersionCreatedEvent
        {
            add { Subscribe(ref bwc, value); }
            remove { Unsubscribe(ref bwc, value); }
        }

        public event BeforeVersionDelegate BeforeVersionUpdatedEvent
        {
            add { Subscribe(ref bwd, value); }
            remove { Unsubscribe(ref bwd, value); }
        }

        public event BeforeVersionDelegate BeforeVersionDeletedEvent
        {
            add { Subscribe(ref bwe, value); }
            remove { Unsubscribe(ref bwe, value); }
        }

        public event Action<ComponentEventArgs> AfterComponentCreatedEvent
        {
            add { Subscribe(ref bwf, value); }
            remove { Unsubscribe(ref bwf, value); }
        }

        public event Action<ComponentEventArgs> AfterComponentUpdatedEvent
        {
            add { Subscribe(ref bwg, value); }
            remove { Unsubscribe(ref bwg, value); }
        }

        public event Action<ComponentEventArgs> AfterComponentDeletedEvent
        {
            add { Subscribe(ref bwh, value); }
            remove { Unsubscribe(ref bwh, value); }
        }

        /// <summary>
        /// Only the created hook exists as a "before" event for components.
        /// </summary>
        public event BeforeComponentDelegate BeforeComponentCreatedEvent
        {
            add { Subscribe(ref bwi, value); }
            remove { Unsubscribe(ref bwi, value); }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Lock-free add: retries until no other thread has replaced the list between the read and
        /// the swap, so concurrent subscribes never lose a handler. Delegate.Combine builds a new
        /// multicast delegate and never changes the old one, so a raise already under way keeps the
        /// list it captured.
        /// </summary>
        private static void Subscribe<T>(ref T handlers, T value) where T : class
        {
            T current = handlers;
            T previous;
            do
            {
                previous = current;
                // Combine with a null list yields just the new handler, and with a null value
                // returns the list as is; so the first subscriber needs no special case and
                // subscribing null changes nothing.
                T combined = Delegate.Combine(previous as Delegate, value as Delegate) as T;
                // Stores the new list only if the field still holds the list we combined from; the
                // returned value tells which one was there.
                current = Interlocked.CompareExchange(ref handlers, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Same compare-and-swap retry as Subscribe, so a removal racing with an add or another
        /// removal keeps both changes.
        /// </summary>
        private static void Unsubscribe<T>(ref T handlers, T value) where T : class
        {
            T current = handlers;
            T previous;
            do
            {
                previous = current;
                // Delegate.Remove drops only the last matching occurrence, so a handler added
                // twice must be removed twice. Removing the only handler leaves null, and removing
                // one that is not there leaves the list unchanged.
                T remaining = Delegate.Remove(previous as Delegate, value as Delegate) as T;
                current = Interlocked.CompareExchange(ref handlers, remaining, previous);
            }
            while (current != previous);
        }

        #endregion

        #endregion
    }
}
