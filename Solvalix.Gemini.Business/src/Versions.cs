/*
 * Supplies reporting data for project versions (burndown, burnup and work breakdown) by forwarding
 * to IVersionRepository. The entity type is written as Commons.Entity.Version because the System
 * namespace is imported, and a bare Version would clash with System.Version.
 */
namespace Solvalix.Gemini.Business
{
    using Commons;
    using Commons.Dto;
    using Commons.Entity;
    using Solvalix.Foundation.Business;
    using Solvalix.Gemini.Contracts.Business;
    using Solvalix.Gemini.Contracts.Data;
    using System;
    using System.Collections.Generic;

    public class Versions : BaseBusiness<Commons.Entity.Version, IVersionRepository, UserContext>, IVersions
    {
        public Versions(IVersionRepository repository, UserContext userContext)
            : base(repository, userContext)
        {
        }

        public List<VersionBurndown> GetVersionBurndownData(int projectId, int versionId, List<DateTime> intervalDates, CountTypes countType, bool canViewOwnIssuesOnly)
        {
            // intervalDates gives the dates to report on, and countType chooses what is counted.
            // canViewOwnIssuesOnly is passed through so the repository can restrict the data to
            // the caller's own issues.
            return Repository.GetVersionBurndownData(projectId, versionId, intervalDates, countType, canViewOwnIssuesOnly);
        }

        public List<VersionBurnup> GetVersionBurnupData(int projectId, int versionId, List<DateTime> intervalDates, CountTypes countType, bool canViewOwnIssuesOnly)
        {
            // Burnup takes the same arguments as burndown and returns VersionBurnup rows instead.
            return Repository.GetVersionBurnupData(projectId, versionId, intervalDates, countType, canViewOwnIssuesOnly);
        }

        public List<VersionWorkBreakdown> GetVersionWorkBreakdown(int versionId, List<int> closedStatuses)
        {
            // The caller supplies which status ids the repository should treat as closed when it
            // breaks down work for the version.
            return Repository.GetVersionWorkBreakdown(versionId, closedStatuses);
        }
    }
}
