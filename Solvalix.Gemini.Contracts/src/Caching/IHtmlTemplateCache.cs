/*
 * Returns a cached HTML template by its pathAndTemplate string, with an optional debug flag.
 */
namespace Solvalix.Gemini.Contracts.Caching
{
	public interface IHtmlTemplateCache : System.IDisposable
	{
		string Get(string pathAndTemplate, bool debug = false);
	}
}
