/*
 * Declares the system message contract on IBusiness. It adds truncation, error and source
 * listings, and a message search bounded by source, dates and a filter string.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface ISystemMessages : IBusiness<SystemMessage, UserContext>
    {
        void Truncate();

        List<SystemMessage> GetErrors(int max);

        /// <summary>
        /// Each entry is a tuple of two strings and a DateTime.
        /// </summary>
        List<System.Tuple<string, string, System.DateTime>> GetCID();

        /// <summary>
        /// maxResults defaults to 100 when omitted.
        /// </summary>
        List<SystemMessage> GetBySource(string source, string filter, int maxResults = 100);

        List<string> ListSources();

        /// <summary>
        /// from and to are nullable, and maxResult also defaults to 100.
        /// </summary>
        List<SystemMessage> GetMessages(string source, System.DateTime? from, System.DateTime? to, string filter, int maxResult = 100);
    }
}
