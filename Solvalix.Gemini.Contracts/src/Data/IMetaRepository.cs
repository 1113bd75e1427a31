/*
 * Declares one store for eight issue metadata kinds: status, type, priority, severity, resolution,
 * link type, time type and test type. Each kind gets the same five members: get by id, get all
 * through a parameterless overload, create, update and delete by id. Create and update return an
 * entity. Unlike the other repositories here, it does not extend IRepository and instead carries
 * its UserContext as a settable Context property.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IMetaRepository
	{
		/// <summary>
		/// Both readable and writable, so the context can be replaced on an existing instance.
		/// </summary>
		UserContext Context { get; set; }

		IssueStatus StatusGet(int id);
		List<IssueStatus> StatusGet();
		IssueStatus StatusCreate(IssueStatus entity);
		IssueStatus StatusUpdate(IssueStatus entity);
		void StatusDelete(int id);

		IssueType TypeGet(int id);
		List<IssueType> TypeGet();
		IssueType TypeCreate(IssueType entity);
		IssueType TypeUpdate(IssueType entity);
		void TypeDelete(int id);

		IssuePriority PriorityGet(int id);
		List<IssuePriority> PriorityGet();
		IssuePriority PriorityCreate(IssuePriority entity);
		IssuePriority PriorityUpdate(IssuePriority entity);
		void PriorityDelete(int id);

		IssueSeverity SeverityGet(int id);
		List<IssueSeverity> SeverityGet();
		IssueSeverity SeverityCreate(IssueSeverity entity);
		IssueSeverity SeverityUpdate(IssueSeverity entity);
		void SeverityDelete(int id);

		IssueResolution ResolutionGet(int id);
		List<IssueResolution> ResolutionGet();
		IssueResolution ResolutionCreate(IssueResolution entity);
		IssueResolution ResolutionUpdate(IssueResolution entity);
		void ResolutionDelete(int id);

		IssueLinkType LinkTypeGet(int id);
		List<IssueLinkType> LinkTypeGet();
		IssueLinkType LinkTypeCreate(IssueLinkType entity);
		IssueLinkType LinkTypeUpdate(IssueLinkType entity);
		void LinkTypeDelete(int id);

		TimeType TimeTypeGet(int id);
		List<TimeType> TimeTypeGet();
		TimeType TimeTypeCreate(TimeType entity);
		TimeType TimeTypeUpdate(TimeType entity);
		void TimeTypeDelete(int id);

		/// <summary>
		/// The test type kind uses the TestTypeOLD entity in all five of its members.
		/// </summary>
		TestTypeOLD TestTypeGet(int id);
		List<TestTypeOLD> TestTypeGet();
		TestTypeOLD TestTypeCreate(TestTypeOLD entity);
		TestTypeOLD TestTypeUpdate(TestTypeOLD entity);
		void TestTypeDelete(int id);
	}     
}
