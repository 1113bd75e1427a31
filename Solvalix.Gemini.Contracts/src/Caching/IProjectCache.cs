/*
 * Adds a lookup of a cached project by its string project code.
 */
using Solvalix.Foundation.Commons.Entity;
using System;

using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Caching
{
	public interface IProjectCache : IBaseCache<Project>, IDisposable
	{
		Project Get(string projectCode);
	}
}
