/*
 * Exposes create, read, update and delete operations for issue metadata (statuses, types,
 * priorities, severities, resolutions, link types, time types and TestTypeOLD records) by passing
 * each call to an IMetaRepository and returning its result unchanged. No state is kept here
 * besides the repository. The user context is stored on the repository itself, so reading or
 * writing Context goes through it, and any other holder of the same repository sees the same
 * value.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;
using System.Collections.Generic;

namespace Solvalix.Gemini.Business
{
	public class Meta : IMeta
	{
		/// <summary>
		/// Set once in the constructor and used by every member, so a null repository fails at the
		/// constructor's Context assignment.
		/// </summary>
		private IMetaRepository _repository;
		/// <summary>
		/// Has no backing field: get and set both go straight to the repository's own Context.
		/// </summary>
		public UserContext Context
		{
			get
			{
				return _repository.Context;
			}
			set {
				_repository.Context = value;
			}
		}

		public Meta(IMetaRepository repository, UserContext userContext)
		{
			_repository = repository;
			// Must come after the repository assignment, because the setter writes through
			// _repository and would throw on a null field.
			Context = userContext;
		}

		/// <summary>
		/// What comes back for an unknown id is decided by the repository, not here.
		/// </summary>
		public IssueStatus StatusGet(int id)
		{
			return _repository.StatusGet(id);
		}

		/// <summary>
		/// The parameterless overload returns the repository's list as is, with no filtering or
		/// sorting added.
		/// </summary>
		public List<IssueStatus> StatusGet()
		{
			return _repository.StatusGet();
		}

		public IssueStatus StatusCreate(IssueStatus entity)
		{
			return _repository.StatusCreate(entity);
		}

		public IssueStatus StatusUpdate(IssueStatus entity)
		{
			return  _repository.StatusUpdate(entity);
		}

		/// <summary>
		/// Returns nothing, so a failed delete surfaces only as an exception from the repository.
		/// </summary>
		public void StatusDelete(int id)
		{
			_repository.StatusDelete(id);
		}

		public IssueType TypeGet(int id)
		{
			return _repository.TypeGet(id);
		}

		public List<IssueType> TypeGet()
		{
			return _repository.TypeGet();
		}

		public IssueType TypeCreate(IssueType entity)
		{
			return _repository.TypeCreate(entity);
		}

		public IssueType TypeUpdate(IssueType entity)
		{
			return _repository.TypeUpdate(entity);
		}

		public void TypeDelete(int id)
		{
			_repository.TypeDelete(id);
		}

		public IssuePriority PriorityGet(int id)
		{
			return _repository.PriorityGet(id);
		}

		public List<IssuePriority> PriorityGet()
		{
			return _repository.PriorityGet();
		}

		public IssuePriority PriorityCreate(IssuePriority entity)
		{
			return _repository.PriorityCreate(entity);
		}

		public IssuePriority PriorityUpdate(IssuePriority entity)
		{
			return _repository.PriorityUpdate(entity);
		}

		public void PriorityDelete(int id)
		{
			_repository.PriorityDelete(id);
		}

		public IssueSeverity SeverityGet(int id)
		{
			return _repository.SeverityGet(id);
		}

		public List<IssueSeverity> SeverityGet()
		{
			return _repository.SeverityGet();
		}

		/// <summary>
		/// Delete is declared before Create and Update in this group; the order makes no difference
		/// to behaviour.
		/// </summary>
		public void SeverityDelete(int id)
		{
			_repository.SeverityDelete(id);
		}

		public IssueSeverity SeverityCreate(IssueSeverity entity)
		{
			return _repository.SeverityCreate(entity);
		}

		public IssueSeverity SeverityUpdate(IssueSeverity entity)
		{
			return _repository.SeverityUpdate(entity);
		}

		public IssueResolution ResolutionGet(int id)
		{
			return _repository.ResolutionGet(id);
		}

		public List<IssueResolution> ResolutionGet()
		{
			return _repository.ResolutionGet();
		}

		public IssueResolution ResolutionCreate(IssueResolution entity)
		{
			return _repository.ResolutionCreate(entity);
		}

		public IssueResolution ResolutionUpdate(IssueResolution entity)
		{
			return _repository.ResolutionUpdate(entity);
		}

		public void ResolutionDelete(int id)
		{
			_repository.ResolutionDelete(id);
		}

		public IssueLinkType LinkTypeGet(int id)
		{
			return _repository.LinkTypeGet(id);
		}

		public List<IssueLinkType> LinkTypeGet()
		{
			return _repository.LinkTypeGet();
		}

		public IssueLinkType LinkTypeCreate(IssueLinkType entity)
		{
			return _repository.LinkTypeCreate(entity);
		}

		public IssueLinkType LinkTypeUpdate(IssueLinkType entity)
		{
			return _repository.LinkTypeUpdate(entity);
		}

		public void LinkTypeDelete(int id)
		{
			_repository.LinkTypeDelete(id);
		}

		public TimeType TimeTypeGet(int id)
		{
			return _repository.TimeTypeGet(id);
		}

		public List<TimeType> TimeTypeGet()
		{
			return _repository.TimeTypeGet();
		}

		public TimeType TimeTypeCreate(TimeType entity)
		{
			return _repository.TimeTypeCreate(entity);
		}

		public TimeType TimeTypeUpdate(TimeType entity)
		{
			return _repository.TimeTypeUpdate(entity);
		}

		public void TimeTypeDelete(int id)
		{
			_repository.TimeTypeDelete(id);
		}

		/// <summary>
		/// TestTypeOLD is the entity type for the test-type group, which uses the same five
		/// pass-through calls as the other groups.
		/// </summary>
		public TestTypeOLD TestTypeGet(int id)
		{
			return _repository.TestTypeGet(id);
		}

		public List<TestTypeOLD> TestTypeGet()
		{
			return _repository.TestTypeGet();
		}

		public TestTypeOLD TestTypeCreate(TestTypeOLD entity)
		{
			return _repository.TestTypeCreate(entity);
		}

		public TestTypeOLD TestTypeUpdate(TestTypeOLD entity)
		{
			return _repository.TestTypeUpdate(entity);
		}

		public void TestTypeDelete(int id)
		{
			_repository.TestTypeDelete(id);
		}
	}
}
