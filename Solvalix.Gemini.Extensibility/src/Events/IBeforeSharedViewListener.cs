/*
 * Declares create, update and delete hooks for shared views, each receiving SharedViewEventArgs
 * and returning a SharedView instance.
 */
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeSharedViewListener : IGeminiListener
    {
        SharedView BeforeSharedViewCreated(SharedViewEventArgs args);

        SharedView BeforeSharedViewUpdated(SharedViewEventArgs args);

        SharedView BeforeSharedViewDeleted(SharedViewEventArgs args);
    }
}
