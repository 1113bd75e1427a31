/*
 * Looks up a resource string by culture and id, optionally through a template, using standard
 * resourcing unless told otherwise.
 */
using Solvalix.Foundation.Commons.Enums;

namespace Solvalix.Gemini.Commons
{
    public interface IResourceManager
    {
        string GetResource(string culture, string id, Resourcing options = Resourcing.Standard);

        string GetResource(string template, string culture, string id, Resourcing options = Resourcing.Standard);
    }
}
