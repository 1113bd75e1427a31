/*
 * Declares three hooks named for permission set creation, update and deletion, each mapping
 * PermissionSetEventArgs to a PermissionSet value.
 */
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforePermissionSetListener : IGeminiListener
    {
        PermissionSet BeforePermissionSetCreated(PermissionSetEventArgs args);

        PermissionSet BeforePermissionSetUpdated(PermissionSetEventArgs args);

        PermissionSet BeforePermissionSetDeleted(PermissionSetEventArgs args);
    }
}
