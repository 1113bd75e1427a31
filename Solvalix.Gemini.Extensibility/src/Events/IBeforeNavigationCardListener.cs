/*
 * Declares three hooks named for navigation card creation, update and deletion, each taking
 * NavigationCardEventArgs and returning a NavigationCard.
 */
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeNavigationCardListener : IGeminiListener
    {
        NavigationCard BeforeNavigationCardCreated(NavigationCardEventArgs args);

        NavigationCard BeforeNavigationCardUpdated(NavigationCardEventArgs args);

        NavigationCard BeforeNavigationCardDeleted(NavigationCardEventArgs args);
    }
}
