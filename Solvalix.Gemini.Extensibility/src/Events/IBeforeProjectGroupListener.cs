/*
 * Declares three hooks for project groups, named for creation, update and deletion, each mapping
 * ProjectGroupEventArgs to a ProjectGroup.
 */
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeProjectGroupListener : IGeminiListener
    {
        ProjectGroup BeforeProjectGroupCreated(ProjectGroupEventArgs args);

        ProjectGroup BeforeProjectGroupUpdated(ProjectGroupEventArgs args);

        ProjectGroup BeforeProjectGroupDeleted(ProjectGroupEventArgs args);
    }
}
