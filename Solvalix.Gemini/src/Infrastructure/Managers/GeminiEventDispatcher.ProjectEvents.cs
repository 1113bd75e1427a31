/*
 * Exposes subscription points for notifications around creating, updating and deleting custom
 * fields, projects, versions and components. After events carry an event-args object, and Before
 * events use their own delegate types. Each event's add and remove accessors pass the matching
 * delegate field by reference to one of two generic helpers. The helpers replace that field with a
 * lock-free compare-and-exchange loop, so handlers attached or detached from several threads at
 * once do not wipe out each other's changes.
 */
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

        /// <summary>
        /// A handler is never assigned to the field directly. It always goes through the helpers
        /// below, so concurrent subscriptions are merged instead of overwritten.
        /// </summary>
        public event Action<CustomFieldEventArgs> AfterCustomFieldCreatedEvent
        {
            add { Subscribe(ref _afterCustomFieldCreatedEvent, value); }
            remove { Unsubscribe(ref _afterCustomFieldCreatedEvent, value); }
        }

        public event Action<CustomFieldEventArgs> AfterCustomFieldUpdatedEvent
        {
            add { Subscribe(ref _afterCustomFieldUpdatedEvent, value); }
            remove { Unsubscribe(ref _afterCustomFieldUpdatedEvent, value); }
        }

        public event Action<CustomFieldEventArgs> AfterCustomFieldDeletedEvent
        {
            add { Subscribe(ref _afterCustomFieldDeletedEvent, value); }
            remove { Unsubscribe(ref _afterCustomFieldDeletedEvent, value); }
        }

        /// <summary>
        /// Before events use their own delegate type instead of Action. The same generic helpers
        /// still serve them, because T is inferred from the field and the handler.
        /// </summary>
        public event BeforeCustomFieldDelegate BeforeCustomFieldCreatedEvent
        {
            add { Subscribe(ref _beforeCustomFieldCreatedEvent, value); }
            remove { Unsubscribe(ref _beforeCustomFieldCreatedEvent, value); }
        }

        public event BeforeCustomFieldDelegate BeforeCustomFieldUpdatedEvent
        {
            add { Subscribe(ref _beforeCustomFieldUpdatedEvent, value); }
            remove { Unsubscribe(ref _beforeCustomFieldUpdatedEvent, value); }
        }

        public event BeforeCustomFieldDelegate BeforeCustomFieldDeletedEvent
        {
            add { Subscribe(ref _beforeCustomFieldDeletedEvent, value); }
            remove { Unsubscribe(ref _beforeCustomFieldDeletedEvent, value); }
        }

        public event Action<ProjectEventArgs> AfterProjectCreatedEvent
        {
            add { Subscribe(ref _afterProjectCreatedEvent, value); }
            remove { Unsubscribe(ref _afterProjectCreatedEvent, value); }
        }

        public event Action<ProjectEventArgs> AfterProjectUpdatedEvent
        {
            add { Subscribe(ref _afterProjectUpdatedEvent, value); }
            remove { Unsubscribe(ref _afterProjectUpdatedEvent, value); }
        }

        public event Action<ProjectEventArgs> AfterProjectDeletedEvent
        {
            add { Subscribe(ref _afterProjectDeletedEvent, value); }
            remove { Unsubscribe(ref _afterProjectDeletedEvent, value); }
        }

        public event BeforeProjectDelegate BeforeProjectCreatedEvent
        {
            add { Subscribe(ref _beforeProjectCreatedEvent, value); }
            remove { Unsubscribe(ref _beforeProjectCreatedEvent, value); }
        }

        public event BeforeProjectDelegate BeforeProjectUpdatedEvent
        {
            add { Subscribe(ref _beforeProjectUpdatedEvent, value); }
            remove { Unsubscribe(ref _beforeProjectUpdatedEvent, value); }
        }

        public event BeforeProjectDelegate BeforeProjectDeletedEvent
        {
            add { Subscribe(ref _beforeProjectDeletedEvent, value); }
            remove { Unsubscribe(ref _beforeProjectDeletedEvent, value); }
        }

        /// <summary>
        /// Version and component events follow the same accessor pattern, so any event added here
        /// needs only a new field and one more add/remove pair.
        /// </summary>
        public event Action<VersionEventArgs> AfterVersionCreatedEvent
        {
            add { Subscribe(ref _afterVersionCreatedEvent, value); }
            remove { Unsubscribe(ref _afterVersionCreatedEvent, value); }
        }

        public event Action<VersionEventArgs> AfterVersionUpdatedEvent
        {
            add { Subscribe(ref _afterVersionUpdatedEvent, value); }
            remove { Unsubscribe(ref _afterVersionUpdatedEvent, value); }
        }

        public event Action<VersionEventArgs> AfterVersionDeletedEvent
        {
            add { Subscribe(ref _afterVersionDeletedEvent, value); }
            remove { Unsubscribe(ref _afterVersionDeletedEvent, value); }
        }

        public event BeforeVersionDelegate BeforeVersionCreatedEvent
        {
            add { Subscribe(ref _beforeVersionCreatedEvent, value); }
            remove { Unsubscribe(ref _beforeVersionCreatedEvent, value); }
        }

        public event BeforeVersionDelegate BeforeVersionUpdatedEvent
        {
            add { Subscribe(ref _beforeVersionUpdatedEvent, value); }
            remove { Unsubscribe(ref _beforeVersionUpdatedEvent, value); }
        }

        public event BeforeVersionDelegate BeforeVersionDeletedEvent
        {
            add { Subscribe(ref _beforeVersionDeletedEvent, value); }
            remove { Unsubscribe(ref _beforeVersionDeletedEvent, value); }
        }

        public event Action<ComponentEventArgs> AfterComponentCreatedEvent
        {
            add { Subscribe(ref _afterComponentCreatedEvent, value); }
            remove { Unsubscribe(ref _afterComponentCreatedEvent, value); }
        }

        public event Action<ComponentEventArgs> AfterComponentUpdatedEvent
        {
            add { Subscribe(ref _afterComponentUpdatedEvent, value); }
            remove { Unsubscribe(ref _afterComponentUpdatedEvent, value); }
        }

        public event Action<ComponentEventArgs> AfterComponentDeletedEvent
        {
            add { Subscribe(ref _afterComponentDeletedEvent, value); }
            remove { Unsubscribe(ref _afterComponentDeletedEvent, value); }
        }

        public event BeforeComponentDelegate BeforeComponentCreatedEvent
        {
            add { Subscribe(ref _beforeComponentCreatedEvent, value); }
            remove { Unsubscribe(ref _beforeComponentCreatedEvent, value); }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Appends value to the invocation list held in handlers. When handlers is null the result
        /// is just value, and a null value leaves the list unchanged.
        /// </summary>
        private static void Subscribe<T>(ref T handlers, T value) where T : class
        {
            T current = handlers;
            T previous;
            do
            {
                previous = current;
                // Combine builds a new delegate and leaves previous untouched. The casts are
                // needed because T is constrained only to class, not to Delegate.
                T combined = Delegate.Combine(previous as Delegate, value as Delegate) as T;
                // Stores combined only if the field still holds previous, and returns whatever the
                // field actually held. For example, the field holds A and this thread builds A+B,
                // but another thread stores A+C first. The exchange then sees A+C rather than A,
                // leaves the field alone and returns A+C, so the loop retries and builds A+C+B.
                current = Interlocked.CompareExchange(ref handlers, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Removes value from handlers using the same retry loop as Subscribe, so a concurrent
        /// subscribe or unsubscribe is never undone.
        /// </summary>
        private static void Unsubscribe<T>(ref T handlers, T value) where T : class
        {
            T current = handlers;
            T previous;
            do
            {
                previous = current;
                // Remove takes out the last occurrence of value's invocation list. If value is
                // absent, the list comes back unchanged, and removing the only handler leaves
                // null.
                T remaining = Delegate.Remove(previous as Delegate, value as Delegate) as T;
                // The loop ends once the exchange returns the very reference it was given, meaning
                // no other thread wrote in between. The comparison is by reference, since T is a
                // class.
                current = Interlocked.CompareExchange(ref handlers, remaining, previous);
            }
            while (current != previous);
        }

        #endregion

        #endregion
    }
}
