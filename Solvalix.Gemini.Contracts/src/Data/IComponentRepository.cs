/*
 * Declares the data contract for components, extending the generic repository with a lookup by
 * project.
 */
namespace Solvalix.Gemini.Contracts.Data
{
    using global::System.Collections.Generic;

    using Solvalix.Foundation.Contracts;
    using Solvalix.Gemini.Commons;
    using Solvalix.Gemini.Commons.Entity;

    /// <summary>
    /// The second type argument, UserContext, is the same one the chat repository contract uses.
    /// </summary>
    public interface IComponentRepository : IRepository<Component, UserContext>
    {
        /// <summary>
        /// Components that belong to the project.
        /// </summary>
        List<Component> GetForProject(int projectId);
    }
}
