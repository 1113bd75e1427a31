/*
 * Caches issue metadata in one object, with a separate section for each of eight kinds: status,
 * resolution, type, priority, severity, link type, time type and test type. Each section repeats
 * the same shape: get by id, get all, add a list, set one, remove one, remove all, invalidate one
 * or all, and expose its own cache key. A final Invalidate with no arguments is declared alongside
 * the per-kind ones.
 */
using Solvalix.Foundation.Commons.Entity;
using System;
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Contracts.Caching
{
	public interface IMetaCache : IDisposable
	{
		// STATUS
		IssueStatus StatusGet(int id);
		
		/// <summary>
		/// The parameterless overload returns the whole status list, while the int overload picks
		/// one status by id. The same pairing recurs in every section below.
		/// </summary>
		List<IssueStatus> StatusGet();

		/// <summary>
		/// Adding takes a list, while Set and Remove take a single entity. This split repeats for
		/// each metadata kind.
		/// </summary>
		bool StatusAdd(List<IssueStatus> statuses);

		bool StatusSet(IssueStatus status);

		bool StatusRemove(IssueStatus status);

		bool StatusRemoveAll();

		void StatusInvalidate(IssueStatus entity);

		void StatusInvalidate();

		/// <summary>
		/// Each kind exposes its own key, so callers can address that kind's cached entry on its
		/// own.
		/// </summary>
		string StatusCacheKey { get; }


		// RESOLUTION
		IssueResolution ResolutionGet(int id);

		List<IssueResolution> ResolutionGet();

		bool ResolutionAdd(List<IssueResolution> resolutions);

		bool ResolutionSet(IssueResolution resolution);

		bool ResolutionRemove(IssueResolution resolution);

		bool ResolutionRemoveAll();

		void ResolutionInvalidate(IssueResolution entity);

		void ResolutionInvalidate();

		string ResolutionCacheKey { get; }


		// TYPE
		IssueType TypeGet(int id);

		List<IssueType> TypeGet();

		bool TypeAdd(List<IssueType> types);

		bool TypeSet(IssueType type);

		bool TypeRemove(IssueType type);

		bool TypeRemoveAll();

		void TypeInvalidate(IssueType entity);

		void TypeInvalidate();

		string TypeCacheKey { get; }


		// PRIORITY
		IssuePriority PriorityGet(int id);

		List<IssuePriority> PriorityGet();

		bool PriorityAdd(List<IssuePriority> priorities);

		bool PrioritySet(IssuePriority priority);

		bool PriorityRemove(IssuePriority priority);

		bool PriorityRemoveAll();

		void PriorityInvalidate(IssuePriority entity);

		void PriorityInvalidate();

		string PriorityCacheKey { get; }


		// SEVERITY
		IssueSeverity SeverityGet(int id);

		List<IssueSeverity> SeverityGet();

		bool SeverityAdd(List<IssueSeverity> severities);

		bool SeveritySet(IssueSeverity severity);

		bool SeverityRemove(IssueSeverity severity);

		bool SeverityRemoveAll();

		void SeverityInvalidate(IssueType entity);

		void SeverityInvalidate();

		string SeverityCacheKey { get; }

        // IssueLinkType
        IssueLinkType LinkTypeGet(int id);

        List<IssueLinkType> LinkTypeGet();

        bool LinkTypeAdd(List<IssueLinkType> enteties);

        bool LinkTypeSet(IssueLinkType entity);

        bool LinkTypeRemove(IssueLinkType entity);

        bool LinkTypeRemoveAll();

        void LinkTypeInvalidate(IssueLinkType entity);

        void LinkTypeInvalidate();

        string LinkTypeCacheKey { get; }

        // TimeType
        TimeType TimeTypeGet(int id);

        List<TimeType> TimeTypeGet();

        bool TimeTypeAdd(List<TimeType> enteties);

        bool TimeTypeSet(TimeType entity);

        bool TimeTypeRemove(TimeType entity);

        bool TimeTypeRemoveAll();

        void TimeTypeInvalidate(TimeType entity);

        void TimeTypeInvalidate();

        string TimeTypeCacheKey { get; }

        // Test Runs
        TestTypeOLD TestTypeGet(int id);

        /// <summary>
        /// Test types use the TestTypeOLD entity throughout this section.
        /// </summary>
        List<TestTypeOLD> TestTypeGet();

        bool TestTypeAdd(List<TestTypeOLD> types);

        bool TestTypeSet(TestTypeOLD typeOld);

        bool TestTypeRemove(TestTypeOLD typeOld);

        bool TestTypeRemoveAll();

        void TestTypeInvalidate(TestTypeOLD typeOld);

        void TestTypeInvalidate();

        string TestTypeCacheKey { get; }

        /// <summary>
        /// Declared apart from the per-kind Invalidate methods, it takes no kind and so is not tied
        /// to any one section.
        /// </summary>
        void Invalidate();
    }
}
