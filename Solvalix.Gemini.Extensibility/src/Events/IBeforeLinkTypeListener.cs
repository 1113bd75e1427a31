/*
 * Declares three link type hooks for creation, update and deletion; each takes LinkTypeEventArgs
 * but returns an IssueLinkType.
 */
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeLinkTypeListener : IGeminiListener
    {
        IssueLinkType BeforeLinkTypeCreated(LinkTypeEventArgs args);

        IssueLinkType BeforeLinkTypeUpdated(LinkTypeEventArgs args);

        IssueLinkType BeforeLinkTypeDeleted(LinkTypeEventArgs args);
    }
}
