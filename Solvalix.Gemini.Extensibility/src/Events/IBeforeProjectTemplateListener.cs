/*
 * Declares create, update and delete hooks for project templates; each takes
 * ProjectTemplateEventArgs but returns an InstalledProjectTemplate, not a type named
 * ProjectTemplate.
 */
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeProjectTemplateListener : IGeminiListener
    {
        InstalledProjectTemplate BeforeProjectTemplateCreated(ProjectTemplateEventArgs args);

        InstalledProjectTemplate BeforeProjectTemplateUpdated(ProjectTemplateEventArgs args);

        InstalledProjectTemplate BeforeProjectTemplateDeleted(ProjectTemplateEventArgs args);
    }
}
