/*
 * Declares create, update and delete hooks for project documents, each receiving
 * ProjectDocumentEventArgs and returning a ProjectDocument instance.
 */
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeProjectDocumentListener : IGeminiListener
    {
        ProjectDocument BeforeProjectDocumentCreated(ProjectDocumentEventArgs args);

        ProjectDocument BeforeProjectDocumentUpdated(ProjectDocumentEventArgs args);

        ProjectDocument BeforeProjectDocumentDeleted(ProjectDocumentEventArgs args);
    }
}
