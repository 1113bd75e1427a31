/*
 * Declares the events this dispatcher offers for working day calendars, link types, time types and
 * permission sets, one partial of the class. After events are Action delegates carrying the
 * entity's event args, while Before events use a separate delegate type per entity.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Extensibility.Events;
using System;
using System.Diagnostics.CodeAnalysis;
using EventButtonItemClickEventArgs = Solvalix.Gemini.Extensibility.Events.ButtonItemClickEventArgs;
using CustomLinkClickEventArgs = Solvalix.Gemini.Extensibility.Events.LinkClickEventArgs;
using Solvalix.Gemini.Commons.Entity;
using System.Runtime.CompilerServices;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
        /// <summary>
        /// Field-like events keep a null backing delegate until a handler is added with +=, so
        /// raising one needs a null-conditional invoke.
        /// </summary>
        public event Action<WorkingDayCalendarEventArgs> AfterWorkingDayCalendarDeletedEvent;
        /// <summary>
        /// Create, update and delete share one delegate type, so a single handler method can be
        /// attached to all three.
        /// </summary>
        public event BeforeWorkingDayCalendarDelegate BeforeWorkingDayCalendarCreatedEvent;
        public event BeforeWorkingDayCalendarDelegate BeforeWorkingDayCalendarUpdatedEvent;
        public event BeforeWorkingDayCalendarDelegate BeforeWorkingDayCalendarDeletedEvent;

        /// <summary>
        /// Invoking the multicast delegate runs handlers in subscription order, and an exception
        /// from one skips the rest.
        /// </summary>
        public event Action<LinkTypeEventArgs> AfterLinkTypeCreatedEvent;
        public event Action<LinkTypeEventArgs> AfterLinkTypeUpdatedEvent;
        public event Action<LinkTypeEventArgs> AfterLinkTypeDeletedEvent;
        public event BeforeLinkTypeDelegate BeforeLinkTypeCreatedEvent;
        public event BeforeLinkTypeDelegate BeforeLinkTypeUpdatedEvent;
        public event BeforeLinkTypeDelegate BeforeLinkTypeDeletedEvent;

        public event Action<TimeTypeEventArgs> AfterTimeTypeCreatedEvent;
        public event Action<TimeTypeEventArgs> AfterTimeTypeUpdatedEvent;
        public event Action<TimeTypeEventArgs> AfterTimeTypeDeletedEvent;
        public event BeforeTimeTypeDelegate BeforeTimeTypeCreatedEvent;
        public event BeforeTimeTypeDelegate BeforeTimeTypeUpdatedEvent;
        public event BeforeTimeTypeDelegate BeforeTimeTypeDeletedEvent;

        public event Action<PermissionSetEventArgs> AfterPermissionSetCreatedEvent;
        public event Action<PermissionSetEventArgs> AfterPermissionSetUpdatedEvent;
        public event Action<PermissionSetEventArgs> AfterPermissionSetDeletedEvent;
        public event BeforePermissionSetDelegate BeforePermissionSetCreatedEvent;
        public event BeforePermissionSetDelegate BeforePermissionSetUpdatedEvent;
    }
}
