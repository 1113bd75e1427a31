/*
 * Declares the project default values contract on IBusiness, adding a lookup by project id with a
 * nullable type id.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface IProjectDefaultValues : IBusiness<ProjectDefaultValues, UserContext>
    {
        ProjectDefaultValues Get(int projectId, int? typeId);
    }
}
