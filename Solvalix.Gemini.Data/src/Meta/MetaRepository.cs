/*
 * Collects eight kinds of issue lookup data behind one object, each backed by its own
 * RepositoryImpl built in the constructor. Every method forwards to the matching repository, so
 * the only logic here is the choice of sort order for list reads. The Context property fans one
 * UserContext out to several of the repositories and reads it back from the status one.
 */
using System;
using System.Collections.Generic;
using NHibernate.Criterion;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;

namespace Solvalix.Gemini.Data.Meta
{
    public class MetaRepository : IMetaRepository
    {
        /// <summary>
        /// One repository per lookup kind. Each is assigned once in the constructor and never
        /// reassigned in this class, so none is null once an instance exists.
        /// </summary>
        private RepositoryImpl<IssueStatus, UserContext> _status;
        private RepositoryImpl<IssueType, UserContext> _type;
        private RepositoryImpl<IssuePriority, UserContext> _priority;
        private RepositoryImpl<IssueSeverity, UserContext> _severity;
        private RepositoryImpl<IssueResolution, UserContext> _resolution;
        private RepositoryImpl<IssueLinkType, UserContext> _linkType;
        private RepositoryImpl<TimeType, UserContext> _timeType;
        private RepositoryImpl<TestTypeOLD, UserContext> _testType;

        public MetaRepository()
        {
            _status = new RepositoryImpl<IssueStatus, UserContext>();
            _type = new RepositoryImpl<IssueType, UserContext>();
            _priority = new RepositoryImpl<IssuePriority, UserContext>();
            _severity = new RepositoryImpl<IssueSeverity, UserContext>();
            _resolution = new RepositoryImpl<IssueResolution, UserContext>();
            _linkType = new RepositoryImpl<IssueLinkType, UserContext>();
            _timeType = new RepositoryImpl<TimeType, UserContext>();
            _testType = new RepositoryImpl<TestTypeOLD, UserContext>();
        }

        /// <summary>
        /// The getter reports the status repository's context. It stands for the whole object
        /// because the setter writes that repository along with the others.
        /// </summary>
        public UserContext Context
        {
            get
            {
                return _status.Context;
            }
            // Writes the same context into the status, type, priority, severity and resolution
            // repositories. The link type, time type and test type repositories are not touched
            // here.
            set
            {
                _status.Context = value;
                _type.Context = value;
                _priority.Context = value;
                _severity.Context = value;
                _resolution.Context = value;
            }
        }

        #region Status

        public IssueStatus StatusGet(int id)
        {
            return _status.Get(id);
        }

        /// <summary>
        /// Statuses come back ascending by their Sequence property. For example, rows with Sequence
        /// 3, 1 and 2 are returned in the order 1, 2, 3.
        /// </summary>
        public List<IssueStatus> StatusGet()
        {
            return _status.FindAll(Order.Asc("Sequence"));
        }

        /// <summary>
        /// Create goes through the repository's Save, while StatusUpdate goes through SaveOrUpdate.
        /// This split between the two calls is repeated in every lookup region below.
        /// </summary>
        public IssueStatus StatusCreate(IssueStatus entity)
        {
            return _status.Save(entity);
        }

        public IssueStatus StatusUpdate(IssueStatus entity)
        {
            return _status.SaveOrUpdate(entity);
        }

        /// <summary>
        /// Deletes by id alone, so the caller doesn't need to load the entity first.
        /// </summary>
        public void StatusDelete(int id)
        {
            _status.Delete(id);
        }

        #endregion

        #region Type

        public IssueType TypeCreate(IssueType entity)
        {
            return _type.Save(entity);
        }

        public IssueType TypeGet(int id)
        {
            return _type.Get(id);
        }

        /// <summary>
        /// Issue types use the same ascending Sequence ordering as statuses.
        /// </summary>
        public List<IssueType> TypeGet()
        {
            return _type.FindAll(Order.Asc("Sequence"));
        }

        public IssueType TypeUpdate(IssueType entity)
        {
            return _type.SaveOrUpdate(entity);
        }

        public void TypeDelete(int id)
        {
            _type.Delete(id);
        }
        #endregion

        #region Priority

        public IssuePriority PriorityGet(int id)
        {
            return _priority.Get(id);
        }

        /// <summary>
        /// Priorities are sorted ascending by Sequence, matching the other ordered lookup lists.
        /// </summary>
        public List<IssuePriority> PriorityGet()
        {
            return _priority.FindAll(Order.Asc("Sequence"));
        }

        public IssuePriority PriorityCreate(IssuePriority entity)
        {
            return _priority.Save(entity);
        }

        public IssuePriority PriorityUpdate(IssuePriority entity)
        {
            return _priority.SaveOrUpdate(entity);
        }

        public void PriorityDelete(int id)
        {
            _priority.Delete(id);
        }
        #endregion

        #region Severity

        public IssueSeverity SeverityGet(int id)
        {
            return _severity.Get(id);
        }

        /// <summary>
        /// Severities are sorted ascending by Sequence.
        /// </summary>
        public List<IssueSeverity> SeverityGet()
        {
            return _severity.FindAll(Order.Asc("Sequence"));
        }

        public IssueSeverity SeverityCreate(IssueSeverity entity)
        {
            return _severity.Save(entity);
        }

        public IssueSeverity SeverityUpdate(IssueSeverity entity)
        {
            return _severity.SaveOrUpdate(entity);
        }

        public void SeverityDelete(int id)
        {
            _severity.Delete(id);
        }

        #endregion

        #region Resolution

        public IssueResolution ResolutionGet(int id)
        {
            return _resolution.Get(id);
        }

        /// <summary>
        /// Resolutions are sorted ascending by Sequence.
        /// </summary>
        public List<IssueResolution> ResolutionGet()
        {
            return _resolution.FindAll(Order.Asc("Sequence"));
        }

        public IssueResolution ResolutionCreate(IssueResolution entity)
        {
            return _resolution.Save(entity);
        }

        public IssueResolution ResolutionUpdate(IssueResolution entity)
        {
            return _resolution.SaveOrUpdate(entity);
        }

        public void ResolutionDelete(int id)
        {
            _resolution.Delete(id);
        }

        #endregion

        #region LinkType

        public IssueLinkType LinkTypeGet(int id)
        {
            return _linkType.Get(id);
        }

        public List<IssueLinkType> LinkTypeGet()
        {
            // No order argument is passed here, unlike most list reads in this class. The order of
            // link types is whatever FindAll returns.
            return _linkType.FindAll();
        }

        public IssueLinkType LinkTypeCreate(IssueLinkType entity)
        {
            return _linkType.Save(entity);
        }

        public IssueLinkType LinkTypeUpdate(IssueLinkType entity)
        {
            return _linkType.SaveOrUpdate(entity);
        }

        public void LinkTypeDelete(int id)
        {
            _linkType.Delete(id);
        }

        #endregion

        #region TimeTypes

        public TimeType TimeTypeGet(int id)
        {
            return _timeType.Get(id);
        }

        public List<TimeType> TimeTypeGet()
        {
            // Time types are sorted ascending by Sequence.
            return _timeType.FindAll(Order.Asc("Sequence"));
        }

        public TimeType TimeTypeCreate(TimeType entity)
        {
            return _timeType.Save(entity);
        }

        public TimeType TimeTypeUpdate(TimeType entity)
        {
            return _timeType.SaveOrUpdate(entity);
        }

        public void TimeTypeDelete(int id)
        {
            _timeType.Delete(id);
        }

        #endregion

        #region TestTypes

        public TestTypeOLD TestTypeCreate(TestTypeOLD entity)
        {
            return _testType.Save(entity);
        }

        public TestTypeOLD TestTypeGet(int id)
        {
            return _testType.Get(id);
        }

        public List<TestTypeOLD> TestTypeGet()
        {
            // Test types are read without an ordering, the same way as link types.
            return _testType.FindAll();
        }

        public TestTypeOLD TestTypeUpdate(TestTypeOLD entity)
        {
            return _testType.SaveOrUpdate(entity);
        }

        public void TestTypeDelete(int id)
        {
            _testType.Delete(id);
        }

        #endregion
    }
}
