/*
 * Declares the templated content contract on IBusiness. GetByArea accepts any number of
 * ETemplateAssociatedAreas values through params, including none.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface ITemplatedContent : IBusiness<TemplatedContent, UserContext>
    {
        List<TemplatedContent> GetByArea(params ETemplateAssociatedAreas[] areas);
    }
}
