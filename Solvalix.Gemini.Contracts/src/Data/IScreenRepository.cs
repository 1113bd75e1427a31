using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Contracts.Data
{
    /// <summary>
    /// IScreenRepository Basic Repository Definition
    /// </summary>
    public interface IScreenRepository : IRepository<Screen, UserContext>
    {
    }
}
