/*
 * Declares one operation that takes a version string and returns a string.
 */
namespace Solvalix.Gemini.Infrastructure
{
    interface Upgrader
    {
        string Upgrade(string version);
    }
}
