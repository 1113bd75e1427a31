/*
 * Declares public events that let outside code hook into changes to enquiry mail settings: SMTP
 * servers, mailboxes, match expressions and reply options. There are two kinds of event, named as
 * running before or after a create, update or delete. Each is a field-like event, so its delegate
 * stays null until a handler subscribes, and handlers run in the order they subscribed.
 */
using Solvalix.Gemini.Extensibility.Events;
using System;
using System.Collections.Concurrent;
using Solvalix.Gemini.Caching;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Managers;
using Solvalix.Gemini.Extensibility;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Apps;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
        /// <summary>
        /// After-events use Action&lt;T&gt;, so handlers receive only the event args and return
        /// nothing.
        /// </summary>
        public event Action<EnquirySmtpServerEventArgs> AfterEnquirySmtpServerUpdatedEvent;
        public event Action<EnquirySmtpServerEventArgs> AfterEnquirySmtpServerDeletedEvent;

        /// <summary>
        /// Before-events use their own delegate type, and that signature decides what handlers
        /// receive and can return.
        /// </summary>
        public event BeforeEnquirySmtpServerDelegate BeforeEnquirySmtpServerCreatedEvent;
        public event BeforeEnquirySmtpServerDelegate BeforeEnquirySmtpServerUpdatedEvent;
        public event BeforeEnquirySmtpServerDelegate BeforeEnquirySmtpServerDeletedEvent;


        public event Action<EnquiryMailboxEventArgs> AfterEnquiryMailboxCreatedEvent;
        public event Action<EnquiryMailboxEventArgs> AfterEnquiryMailboxUpdatedEvent;
        public event Action<EnquiryMailboxEventArgs> AfterEnquiryMailboxDeletedEvent;

        public event BeforeEnquiryMailboxDelegate BeforeEnquiryMailboxCreatedEvent;
        public event BeforeEnquiryMailboxDelegate BeforeEnquiryMailboxUpdatedEvent;
        public event BeforeEnquiryMailboxDelegate BeforeEnquiryMailboxDeletedEvent;

        public event Action<MatchExpressionEventArgs> AfterMatchExpressionCreatedEvent;
        public event Action<MatchExpressionEventArgs> AfterMatchExpressionUpdatedEvent;
        public event Action<MatchExpressionEventArgs> AfterMatchExpressionDeletedEvent;

        public event BeforeMatchExpressionDelegate BeforeMatchExpressionCreatedEvent;
        public event BeforeMatchExpressionDelegate BeforeMatchExpressionUpdatedEvent;
        public event BeforeMatchExpressionDelegate BeforeMatchExpressionDeletedEvent;


        /// <summary>
        /// Whoever raises these events must check for null first, because an event may have no
        /// handler attached.
        /// </summary>
        public event Action<BreezeReplyOptionsEventArgs> AfterBreezeReplyOptionsCreatedEvent;
        public event Action<BreezeReplyOptionsEventArgs> AfterBreezeReplyOptionsUpdatedEvent;
        public event Action<BreezeReplyOptionsEventArgs> AfterBreezeReplyOptionsDeletedEvent;
    }
}
