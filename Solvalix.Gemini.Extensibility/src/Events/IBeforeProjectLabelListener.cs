/*
 * Declares create, update and delete hooks for project labels, each taking ProjectLabelEventArgs
 * and returning a ProjectLabel instance.
 */
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeProjectLabelListener : IGeminiListener
    {
        ProjectLabel BeforeProjectLabelCreated(ProjectLabelEventArgs args);

        ProjectLabel BeforeProjectLabelUpdated(ProjectLabelEventArgs args);

        ProjectLabel BeforeProjectLabelDeleted(ProjectLabelEventArgs args);
    }
}
