/*
 * Reads and clears system messages through ISystemMessageRepository: recent errors, messages
 * filtered by source or by a date range, the list of known sources, and the tuples GetCID returns.
 * Unlike the other business classes here, it is built without a user context.
 */
namespace Solvalix.Gemini.Business
{
    using Gemini.Contracts.Data;
    using Commons;
    using Solvalix.Foundation.Business;
    using Solvalix.Gemini.Contracts;
    using Solvalix.Gemini.Contracts.Business;
    using Commons.System;
    using System;
    using System.Collections.Generic;

    public class SystemMessages : BaseBusiness<SystemMessage, ISystemMessageRepository, UserContext>, ISystemMessages
    {
        public void Truncate()
        {
            // Truncate is forwarded to the repository with no argument, so it applies to the whole
            // message store and not to one source.
            Repository.Truncate();
        }

        public List<SystemMessage> GetErrors(int max)
        {
            return Repository.GetErrors(max);
        }

        /// <summary>
        /// Each tuple holds two strings and a DateTime, as the repository returns them.
        /// </summary>
        public List<Tuple<string, string, DateTime>> GetCID()
        {
            return Repository.GetCID();
        }

        public List<SystemMessage> GetBySource(string source, string filter, int maxResults = 100)
        {
            // maxResults defaults to 100 when the caller omits it.
            return Repository.GetBySource(source, filter, maxResults);
        }

        public List<string> ListSources()
        {
            return Repository.ListSources();
        }

        public List<SystemMessage> GetMessages(string source, DateTime? from, DateTime? to, string filter, int maxResult = 100)
        {
            // from and to are optional bounds, and maxResult also defaults to 100.
            return Repository.GetMessages(source, from, to, filter, maxResult);
        }

        public SystemMessages(ISystemMessageRepository repository)
            : base(repository, null)
        {
        }
    }
}
