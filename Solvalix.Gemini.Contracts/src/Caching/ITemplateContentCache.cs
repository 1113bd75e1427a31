/*
 * Adds a GetAll overload that filters templated content by one or more ETemplateAssociatedAreas
 * values, passed as params.
 */
using System;
using System.Collections.Generic;
using Solvalix.Gemini.Commons.System;

namespace Solvalix.Gemini.Contracts.Caching
{
	public interface ITemplateContentCache : IBaseCache<TemplatedContent>, IDisposable
    {
	    List<TemplatedContent> GetAll(params ETemplateAssociatedAreas[] type);
    }
}
