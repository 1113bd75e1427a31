/*
 * Extends the base custom field cache with a lookup of the fields that belong to one template id.
 */
using Solvalix.Gemini.Commons.Entity;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Caching
{
	public interface ICustomFieldCache : IBaseCache<CustomField>, IDisposable
	{
		List<CustomField> GetByTemplate(int templateId);
	}
}
