/*
 * Declares three hooks named for project creation, update and deletion, each taking
 * ProjectEventArgs and returning a Project.
 */
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeProjectListener : IGeminiListener
    {
        Project BeforeProjectCreated(ProjectEventArgs args);

        Project BeforeProjectUpdated(ProjectEventArgs args);

        Project BeforeProjectDeleted(ProjectEventArgs args);
    }
}
