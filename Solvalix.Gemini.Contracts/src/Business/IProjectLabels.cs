using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// Project labels.
    /// </summary>
    public interface IProjectLabels : IBusiness<ProjectLabel, UserContext>
    {
    }
}
