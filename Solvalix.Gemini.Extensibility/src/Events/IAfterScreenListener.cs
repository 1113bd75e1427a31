/*
 * Declares listener callbacks for after a screen is created, updated or deleted; each takes
 * ScreenEventArgs and returns nothing.
 */
namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IAfterScreenListener : IGeminiListener
    {
        void AfterScreenCreated(ScreenEventArgs args);
        void AfterScreenUpdated(ScreenEventArgs args);
        void AfterScreenDeleted(ScreenEventArgs args);
    }
}
