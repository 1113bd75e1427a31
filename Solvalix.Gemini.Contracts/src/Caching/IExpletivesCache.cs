/*
 * Caches a list of expletive strings without extending IBaseCache, offering only get, bulk add and
 * remove-all.
 */
using Solvalix.Foundation.Commons.Entity;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Caching
{
    public interface IExpletivesCache : IDisposable
    {
		List<string> ExpletivesGet();

        bool ExpletivesAdd(List<string> expletives);

		bool ExpletivesRemoveAll();
    }
}
