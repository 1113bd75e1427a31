/*
 * Declares three hooks named for user creation, update and deletion, each mapping UserEventArgs to
 * a User.
 */
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeUserListener : IGeminiListener
    {
        User BeforeUserCreated(UserEventArgs args);

        User BeforeUserUpdated(UserEventArgs args);

        User BeforeUserDeleted(UserEventArgs args);
    }
}
