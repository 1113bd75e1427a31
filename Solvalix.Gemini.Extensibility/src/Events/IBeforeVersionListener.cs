/*
 * Declares create, update and delete hooks for versions; return types are fully qualified as
 * Solvalix.Gemini.Commons.Entity.Version, and each takes VersionEventArgs.
 */
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeVersionListener : IGeminiListener
    {
        Solvalix.Gemini.Commons.Entity.Version BeforeVersionCreated(VersionEventArgs args);

        Solvalix.Gemini.Commons.Entity.Version BeforeVersionUpdated(VersionEventArgs args);

        Solvalix.Gemini.Commons.Entity.Version BeforeVersionDeleted(VersionEventArgs args);
    }
}
