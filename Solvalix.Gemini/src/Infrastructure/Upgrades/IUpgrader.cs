/*
 * Internal by default; it takes a version string and returns a string.
 */
using Solvalix.Gemini.Infrastructure.Managers;
using System.Web;

namespace Solvalix.Gemini.Infrastructure.Upgrades
{
    interface IUpgrader
    {
        string Upgrade(string version);
    }
}
