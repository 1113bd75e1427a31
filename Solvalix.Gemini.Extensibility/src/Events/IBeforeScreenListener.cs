/*
 * Declares listener callbacks for before a screen is created, updated or deleted; each takes
 * ScreenEventArgs and returns a Screen.
 */
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeScreenListener : IGeminiListener
    {
        Screen BeforeScreenCreated(ScreenEventArgs args);
        Screen BeforeScreenUpdated(ScreenEventArgs args);
        Screen BeforeScreenDeleted(ScreenEventArgs args);
    }
}
