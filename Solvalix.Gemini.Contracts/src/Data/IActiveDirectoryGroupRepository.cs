using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Contracts.Data
{
    /// <summary>
    /// IActiveDirectoryGroupRepository Basic Repository Definition
    /// </summary>
    public interface IActiveDirectoryGroupRepository : IRepository<ActiveDirectoryGroup, UserContext>
    {
    }
}
