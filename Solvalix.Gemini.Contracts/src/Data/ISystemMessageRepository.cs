/*
 * Declares system message storage: truncation, recent errors capped by max, messages by source or
 * by source and date range with a text filter, and the list of sources.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface ISystemMessageRepository : IRepository<SystemMessage, UserContext>
	{
		void Truncate();
		List<SystemMessage> GetErrors(int max);
		List<Tuple<string, string, DateTime>> GetCID();
		List<SystemMessage> GetBySource(string source, string filter, int maxResults = 100);
		/// <summary>
		/// Both ends of the date range are nullable, and maxResults defaults to 100 as in
		/// GetBySource.
		/// </summary>
		List<SystemMessage> GetMessages(string source, DateTime? from, DateTime? to, string filter, int maxResults = 100);
		List<string> ListSources();
	} 
}
