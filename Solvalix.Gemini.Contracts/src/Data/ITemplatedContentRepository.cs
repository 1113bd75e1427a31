using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;

namespace Solvalix.Gemini.Contracts.Data
{
    /// <summary>
    /// ITemplatedContentRepository Basic Repository Definition
    /// </summary>
    public interface ITemplatedContentRepository : IRepository<TemplatedContent, UserContext>
    {
    }
}
