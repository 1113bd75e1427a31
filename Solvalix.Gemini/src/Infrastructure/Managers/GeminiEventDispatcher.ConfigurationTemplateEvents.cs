/*
 * Declares the create, update and delete notification events for Breeze reply options, Gemini
 * configurations, alert templates and templated content as one part of the partial dispatcher
 * class. Each kind has Before events typed by its own delegate. All but Breeze reply options also
 * have After events that take an Action of that kind's event args. Outside code subscribes with
 * +=, but only code inside this class can raise them.
 */
namespace Solvalix.Gemini.Infrastructure.Managers
{
    using System;

    public sealed partial class GeminiEventDispatcher
    {
        /// <summary>
        /// Only Before events exist here for Breeze reply options, unlike the other three kinds.
        /// </summary>
        public event BeforeBreezeReplyOptionsDelegate BeforeBreezeReplyOptionsCreatedEvent;
        public event BeforeBreezeReplyOptionsDelegate BeforeBreezeReplyOptionsUpdatedEvent;
        public event BeforeBreezeReplyOptionsDelegate BeforeBreezeReplyOptionsDeletedEvent;

        /// <summary>
        /// A field-like event stays null until something subscribes, so raising one needs a null
        /// check or ?.Invoke.
        /// </summary>
        public event Action<Extensibility.Events.GeminiConfigurationEventArgs> AfterGeminiConfigurationCreatedEvent;
        public event Action<Extensibility.Events.GeminiConfigurationEventArgs> AfterGeminiConfigurationUpdatedEvent;
        public event Action<Extensibility.Events.GeminiConfigurationEventArgs> AfterGeminiConfigurationDeletedEvent;
        public event BeforeGeminiConfigurationDelegate BeforeGeminiConfigurationUpdatedEvent;
        public event BeforeGeminiConfigurationDelegate BeforeGeminiConfigurationCreatedEvent;
        public event BeforeGeminiConfigurationDelegate BeforeGeminiConfigurationDeletedEvent;

        public event Action<Extensibility.Events.AlertTemplateEventArgs> AfterAlertTemplateCreatedEvent;
        public event Action<Extensibility.Events.AlertTemplateEventArgs> AfterAlertTemplateUpdatedEvent;
        public event Action<Extensibility.Events.AlertTemplateEventArgs> AfterAlertTemplateDeletedEvent;
        public event BeforeAlertTemplateDelegate BeforeAlertTemplateCreatedEvent;
        public event BeforeAlertTemplateDelegate BeforeAlertTemplateUpdatedEvent;
        public event BeforeAlertTemplateDelegate BeforeAlertTemplateDeletedEvent;

        public event Action<Extensibility.Events.TemplatedContentEventArgs> AfterTemplatedContentCreatedEvent;
        public event Action<Extensibility.Events.TemplatedContentEventArgs> AfterTemplatedContentUpdatedEvent;
        public event Action<Extensibility.Events.TemplatedContentEventArgs> AfterTemplatedContentDeletedEvent;
        public event BeforeTemplatedContentDelegate BeforeTemplatedContentCreatedEvent;
        public event BeforeTemplatedContentDelegate BeforeTemplatedContentUpdatedEvent;
        public event BeforeTemplatedContentDelegate BeforeTemplatedContentDeletedEvent;
    }
}
