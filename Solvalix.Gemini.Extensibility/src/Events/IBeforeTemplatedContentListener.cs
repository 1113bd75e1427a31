/*
 * Declares three hooks named for templated content creation, update and deletion, each taking
 * TemplatedContentEventArgs and returning a TemplatedContent from the system namespace.
 */
using Solvalix.Gemini.Commons.System;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeTemplatedContentListener : IGeminiListener
    {
        TemplatedContent BeforeTemplatedContentCreated(TemplatedContentEventArgs args);

        TemplatedContent BeforeTemplatedContentUpdated(TemplatedContentEventArgs args);

        TemplatedContent BeforeTemplatedContentDeleted(TemplatedContentEventArgs args);
    }
}
