/*
 * Declares version queries for charts: burndown and burnup data over caller-supplied interval
 * dates, with a count type and an own-issues-only flag, and a work breakdown in which the caller
 * supplies the status ids that count as closed.
 */
using System;
using System.Collections.Generic;

using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface IVersions : IBusiness<Solvalix.Gemini.Commons.Entity.Version, UserContext>
	{
		List<VersionBurndown> GetVersionBurndownData(int projectId, int versionId, List<DateTime> intervalDates, CountTypes countType, bool canViewOwnIssuesOnly);
		List<VersionBurnup> GetVersionBurnupData(int projectId, int versionId, List<DateTime> intervalDates, CountTypes countType, bool canViewOwnIssuesOnly);

		List<VersionWorkBreakdown> GetVersionWorkBreakdown(int versionId, List<int> closedStatuses);
	}
}
