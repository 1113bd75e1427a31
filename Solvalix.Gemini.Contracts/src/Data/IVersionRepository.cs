/*
 * Defines version reporting queries: burndown and burnup data for a project version, computed at
 * the interval dates the caller supplies, and a work breakdown that takes the statuses the caller
 * counts as closed.
 */
using System;
using System.Collections.Generic;

using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Version = Solvalix.Gemini.Commons.Entity.Version;

namespace Solvalix.Gemini.Contracts.Data
{
    public interface IVersionRepository : IRepository<Version, UserContext>
    {
        /// <summary>
        /// countType chooses what is counted, and canViewOwnIssuesOnly restricts the data to the
        /// caller's own issues; GetVersionBurnupData takes the same arguments.
        /// </summary>
        List<VersionBurndown> GetVersionBurndownData(int projectId, int versionId, List<DateTime> intervalDates, CountTypes countType, bool canViewOwnIssuesOnly);

        List<VersionBurnup> GetVersionBurnupData(int projectId, int versionId, List<DateTime> intervalDates, CountTypes countType, bool canViewOwnIssuesOnly);

        List<VersionWorkBreakdown> GetVersionWorkBreakdown(int versionId, List<int> closedStatuses);
    }
}
