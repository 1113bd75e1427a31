using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// Directory groups whose members Gemini imports.
    /// </summary>
    public interface IActiveDirectoryGroups : IBusiness<ActiveDirectoryGroup, UserContext>
    {
    }
}
