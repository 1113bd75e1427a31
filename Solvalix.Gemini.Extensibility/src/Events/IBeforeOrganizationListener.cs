/*
 * Declares create, update and delete hooks for organizations, each taking OrganizationEventArgs
 * and returning an Organization from the security entities.
 */
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeOrganizationListener : IGeminiListener
    {
        Organization BeforeOrganizationCreated(OrganizationEventArgs args);

        Organization BeforeOrganizationUpdated(OrganizationEventArgs args);

        Organization BeforeOrganizationDeleted(OrganizationEventArgs args);
    }
}
