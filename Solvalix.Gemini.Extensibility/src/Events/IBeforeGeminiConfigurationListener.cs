/*
 * Declares update, create and delete hooks for Gemini configuration, each taking
 * GeminiConfigurationEventArgs and returning a GeminiConfiguration; implementers also supply the
 * inherited Description, Name and AppGuid.
 */
using Solvalix.Gemini.Commons;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeGeminiConfigurationListener : IGeminiListener
    {
        GeminiConfiguration BeforeGeminiConfigurationUpdated(GeminiConfigurationEventArgs args);

        GeminiConfiguration BeforeGeminiConfigurationCreated(GeminiConfigurationEventArgs args);

        GeminiConfiguration BeforeGeminiConfigurationDeleted(GeminiConfigurationEventArgs args);
    }
}
