/*
 * Keeps eight lists of issue metadata (statuses, resolutions, types, priorities, severities, link
 * types, time types and test types) in two layers: a field on this instance and an entry in the
 * injected cache manager under a prefix plus "All". A read tries the field, then the cache
 * manager, and on a miss loads the list from the IMeta business object and stores it in the cache
 * manager. A write clears the field, edits a copy of the whole list by Id and stores that list
 * again, so the next read refills the field from the cache manager. Invalidate reloads all eight
 * lists from the business object.
 */
using Solvalix.Foundation.Contracts;
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Contracts.Business;

namespace Solvalix.Gemini.Caching
{
    /// <summary>
    /// Each of the eight kinds has the same set of members: a key property, a Get by id, a Get of
    /// the whole list, Add, Set, Remove, RemoveAll and two Invalidate overloads, so a change to how
    /// one kind is cached has to be repeated in the other seven to keep them alike.
    /// </summary>
    public class MetaCache : IMetaCache
    {
        /// <summary>
        /// Cache manager passed in by the caller; it holds each whole list under one key, and
        /// Dispose disposes it, so disposing this instance also disposes the manager that was
        /// passed in.
        /// </summary>
        ICacheManager _cacheManager;
        /// <summary>
        /// Source of each list on a cache miss and on every Invalidate call.
        /// </summary>
        IMeta _business;

        /// <summary>
        /// Key prefixes; each full list is stored under its prefix followed by "All", for example
        /// "S_All" for statuses or "TESTTYPE_All" for test types.
        /// </summary>
        static readonly string _statusCacheKey = "S_";
        static readonly string _resolutionCacheKey = "R_";
        static readonly string _typeCacheKey = "T_";
        static readonly string _priorityCacheKey = "PR_";
        static readonly string _severityCacheKey = "V_";
        static readonly string _linkTypeCacheKey = "LT_";
        static readonly string _timeTypeCacheKey = "TT_";
        static readonly string _testTypeCacheKey = "TESTTYPE_";

        /// <summary>
        /// Per-instance copies of the stored lists; null means not loaded yet or cleared by a
        /// write, and the next Get call refills the field from the cache manager.
        /// </summary>
        List<IssueStatus> _statuses;
        List<IssueResolution> _resolutions;
        List<IssueType> _types;
        List<IssuePriority> _priority;
        List<IssueSeverity> _sevrity;
        List<IssueLinkType> _linkType;
        List<TimeType> _timeType;
        List<TestTypeOLD> _testType;

        /// <summary>
        /// Only stores both dependencies; nothing is read from either until the first Get call.
        /// </summary>
        public MetaCache(ICacheManager cacheManager, IMeta business)
        {
            _cacheManager = cacheManager;
            _business = business;
        }

        public virtual void Dispose()
        {
            _cacheManager.Dispose();
        }

        /// <summary>
        /// Exposes the prefix only, not the full "S_All" key the list is stored under.
        /// </summary>
        public string StatusCacheKey
        {
            get { return _statusCacheKey; }
        }

        /// <summary>
        /// Looks up by Id in a copy of the full list, so a call can run the whole load path of
        /// StatusGet; Find returns null when no status has that Id.
        /// </summary>
        public virtual IssueStatus StatusGet(int id)
        {
            var statuses = StatusGet();

            return statuses.Find(s => s.Id == id);
        }

        public virtual List<IssueStatus> StatusGet()
        {
            // Every call returns a copy, so a caller that changes the returned list does not
            // change the in-memory cache for others using this instance.
            if (_statuses != null)
                return new List<IssueStatus>(_statuses);

            // Second layer: a hit here skips the business call and only refills the field.
            var entities = _cacheManager.Get<List<IssueStatus>>(_statusCacheKey + "All");

            if (entities == null)
            {
                // On a miss the list comes from the business object and is stored through
                // StatusAdd, so later reads through the same cache manager find it.
                entities = _business.StatusGet();

                // StatusAdd clears _statuses, so the field has to be assigned after this call;
                // assigned before it, the field would stay null and the next call would go back to
                // the cache manager.
                StatusAdd(entities);
            }

            // After a miss, the field and the list handed to the cache manager are the same
            // object.
            _statuses = entities;
            // A copy is returned here so that the caller's list and the in-memory field are
            // separate objects, in the same way as a hit above.
            return new List<IssueStatus>(entities);
        }

        /// <summary>
        /// Clearing the field first stops the in-memory list from outliving the list just stored;
        /// the result is whatever the cache manager's Set reports.
        /// </summary>
        public virtual bool StatusAdd(List<IssueStatus> entities)
        {
            _statuses = null;
            return _cacheManager.Set(_statusCacheKey + "All", entities);
        }

        public virtual bool StatusSet(IssueStatus entity)
        {
            // Clearing the field makes StatusGet read the stored list from the cache manager, not
            // the in-memory one, so the edit starts from the stored state.
            _statuses = null;
            // The list read here is a copy of the one held in _statuses, so the update below
            // changes only that copy before StatusAdd clears the field and writes the list back.
            var statuses = StatusGet();

            if (statuses == null)
                statuses = new List<IssueStatus>();

            // Upsert by Id: with stored Ids [3, 5, 7], an entity with Id 5 replaces the element at
            // index 1, while Id 9 is appended to give four entries.
            int index = statuses.FindIndex(s => s.Id == entity.Id);
            if (index != -1)
                statuses[index] = entity;//update
            else
                statuses.Add(entity); //add

            // Stores the whole edited list under "S_All"; the method returns true whatever
            // StatusAdd reports.
            StatusAdd(statuses);
            return true;
        }

        public virtual bool StatusRemove(IssueStatus entity)
        {
            // Clears the field for the same reason as in StatusSet, so the removal works on the
            // stored list.
            _statuses = null;
            var statuses = StatusGet();

            if (statuses == null)
                statuses = new List<IssueStatus>();

            int index = statuses.FindIndex(s => s.Id == entity.Id);
            // When no element has the entity's Id, for example Id 9 in [3, 5, 7], nothing is
            // written and the method still returns true.
            if (index != -1)
            {
                statuses.RemoveAt(index);

                StatusAdd(statuses);
            }

            return true;
        }

        /// <summary>
        /// Drops the stored list; the next StatusGet finds nothing and reloads from the business
        /// object.
        /// </summary>
        public virtual bool StatusRemoveAll()
        {
            _statuses = null;
            return _cacheManager.Remove(_statusCacheKey + "All");
        }

        /// <summary>
        /// The entity is not used; the whole status list is reloaded.
        /// </summary>
        public virtual void StatusInvalidate(IssueStatus entity)
        {
            _statuses = null;

            StatusInvalidate();
        }

        /// <summary>
        /// Unlike RemoveAll, this reloads at once: it calls the business object every time and
        /// overwrites the stored list, even when the cache manager still holds one.
        /// </summary>
        public virtual void StatusInvalidate()
        {
            _statuses = null;

            var entities = _business.StatusGet();

            StatusAdd(entities);
        }

        // resolutions

        public string ResolutionCacheKey
        {
            get { return _resolutionCacheKey; }
        }

        /// <summary>
        /// Same lookup as StatusGet(int), with a null guard before Find; returns null when no
        /// resolution has the Id.
        /// </summary>
        public virtual IssueResolution ResolutionGet(int id)
        {
            var resolutions = ResolutionGet();

            if (resolutions == null)
                resolutions = new List<IssueResolution>();

            return resolutions.Find(r => r.Id == id);
        }

        /// <summary>
        /// Same three layers as StatusGet: the field, then the "R_All" entry, then the business
        /// object.
        /// </summary>
        public virtual List<IssueResolution> ResolutionGet()
        {
            if (_resolutions != null)
                return new List<IssueResolution>(_resolutions);

            var entities = _cacheManager.Get<List<IssueResolution>>(_resolutionCacheKey + "All");

            if (entities == null)
            {
                entities = _business.ResolutionGet();

                // ResolutionAdd clears _resolutions, which is why the field is assigned only after
                // this call.
                ResolutionAdd(entities);
            }

            _resolutions = entities;
            return new List<IssueResolution>(entities);
        }

        public virtual bool ResolutionAdd(List<IssueResolution> entities)
        {
            _resolutions = null;
            return _cacheManager.Set(_resolutionCacheKey + "All", entities);
        }

        /// <summary>
        /// Clears the field so the upsert by Id starts from the stored list; returns true whatever
        /// ResolutionAdd reports.
        /// </summary>
        public virtual bool ResolutionSet(IssueResolution entity)
        {
            _resolutions = null;
            var resolutions = ResolutionGet();

            if (resolutions == null)
                resolutions = new List<IssueResolution>();

            int index = resolutions.FindIndex(r => r.Id == entity.Id);
            if (index != -1)
                resolutions[index] = entity;//update
            else
                resolutions.Add(entity); //add

            ResolutionAdd(resolutions);
            return true;
        }

        /// <summary>
        /// The list is stored again only when an element with the entity's Id was found and
        /// removed; otherwise nothing is written.
        /// </summary>
        public virtual bool ResolutionRemove(IssueResolution entity)
        {
            _resolutions = null;
            var resolutions = ResolutionGet();

            if (resolutions == null)
                resolutions = new List<IssueResolution>();

            int index = resolutions.FindIndex(r => r.Id == entity.Id);
            if (index != -1)
            {
                resolutions.RemoveAt(index);

                ResolutionAdd(resolutions);
            }

            return true;
        }

        public virtual bool ResolutionRemoveAll()
        {
            _resolutions = null;
            return _cacheManager.Remove(_resolutionCacheKey + "All");
        }

        /// <summary>
        /// The entity is not used; all resolutions are reloaded from the business object.
        /// </summary>
        public virtual void ResolutionInvalidate(IssueResolution entity)
        {
            _resolutions = null;

            ResolutionInvalidate();
        }

        public virtual void ResolutionInvalidate()
        {
            _resolutions = null;

            var entities = _business.ResolutionGet();

            ResolutionAdd(entities);
        }

        // types

        public string TypeCacheKey
        {
            get { return _typeCacheKey; }
        }

        /// <summary>
        /// Returns null when no type has the Id; each call copies the full list first.
        /// </summary>
        public virtual IssueType TypeGet(int id)
        {
            var types = TypeGet();

            if (types == null)
                types = new List<IssueType>();

            return types.Find(t => t.Id == id);
        }

        /// <summary>
        /// Same path under "T_All"; the field is set after TypeAdd because TypeAdd clears it.
        /// </summary>
        public virtual List<IssueType> TypeGet()
        {
            if (_types != null)
                return new List<IssueType>(_types);

            var entities = _cacheManager.Get<List<IssueType>>(_typeCacheKey + "All");

            if (entities == null)
            {
                entities = _business.TypeGet();

                TypeAdd(entities);
            }
            _types = entities;
            return new List<IssueType>(entities);
        }

        public virtual bool TypeAdd(List<IssueType> entities)
        {
            _types = null;
            return _cacheManager.Set(_typeCacheKey + "All", entities);
        }

        /// <summary>
        /// Upsert by Id on a copy read from the cache manager, then the whole list is stored again
        /// under "T_All".
        /// </summary>
        public virtual bool TypeSet(IssueType entity)
        {
            _types = null;
            var types = TypeGet();

            if (types == null)
                types = new List<IssueType>();

            int index = types.FindIndex(t => t.Id == entity.Id);
            if (index != -1)
                types[index] = entity;//update
            else
                types.Add(entity); //add

            TypeAdd(types);
            return true;
        }

        /// <summary>
        /// Removes the first element whose Id matches and stores the shortened list; with no match
        /// nothing is written.
        /// </summary>
        public virtual bool TypeRemove(IssueType entity)
        {
            _types = null;
            var types = TypeGet();

            if (types == null)
                types = new List<IssueType>();

            int index = types.FindIndex(t => t.Id == entity.Id);
            if (index != -1)
            {
                types.RemoveAt(index);

                TypeAdd(types);
            }

            return true;
        }

        /// <summary>
        /// The next TypeGet finds no entry and reloads from the business object.
        /// </summary>
        public virtual bool TypeRemoveAll()
        {
            _types = null;
            return _cacheManager.Remove(_typeCacheKey + "All");
        }

        public virtual void TypeInvalidate(IssueType type)
        {
            _types = null;

            TypeInvalidate();
        }

        /// <summary>
        /// Always calls the business object and overwrites "T_All", whatever is stored.
        /// </summary>
        public virtual void TypeInvalidate()
        {
            _types = null;

            var entities = _business.TypeGet();

            TypeAdd(entities);
        }

        // priorities

        public string PriorityCacheKey
        {
            get { return _priorityCacheKey; }
        }

        /// <summary>
        /// Returns null when no priority has the Id.
        /// </summary>
        public virtual IssuePriority PriorityGet(int id)
        {
            var priority = PriorityGet();

            if (priority == null)
                priority = new List<IssuePriority>();

            return priority.Find(p => p.Id == id);
        }

        public virtual List<IssuePriority> PriorityGet()
        {
            if (_priority != null)
                return new List<IssuePriority>(_priority);

            var entities = _cacheManager.Get<List<IssuePriority>>(_priorityCacheKey + "All");

            if (entities == null)
            {
                entities = _business.PriorityGet();

                PriorityAdd(entities);
            }

            _priority = entities;
            return new List<IssuePriority>(entities);
        }

        public virtual bool PriorityAdd(List<IssuePriority> entities)
        {
            _priority = null;
            return _cacheManager.Set(_priorityCacheKey + "All", entities);
        }

        /// <summary>
        /// Upsert by Id as in StatusSet, stored under "PR_All"; returns true whatever PriorityAdd
        /// reports.
        /// </summary>
        public virtual bool PrioritySet(IssuePriority entity)
        {
            _priority = null;
            var priority = PriorityGet();

            if (priority == null)
                priority = new List<IssuePriority>();

            int index = priority.FindIndex(p => p.Id == entity.Id);
            if (index != -1)
                priority[index] = entity;//update
            else
                priority.Add(entity); //add

            PriorityAdd(priority);
            return true;
        }

        /// <summary>
        /// Writes back only when a priority with the entity's Id was removed.
        /// </summary>
        public virtual bool PriorityRemove(IssuePriority entity)
        {
            _priority = null;
            var priority = PriorityGet();

            if (priority == null)
                priority = new List<IssuePriority>();

            int index = priority.FindIndex(p => p.Id == entity.Id);
            if (index != -1)
            {
                priority.RemoveAt(index);

                PriorityAdd(priority);
            }

            return true;
        }

        public virtual bool PriorityRemoveAll()
        {
            _priority = null;
            return _cacheManager.Remove(_priorityCacheKey + "All");
        }

        public virtual void PriorityInvalidate(IssuePriority entity)
        {
            _priority = null;

            PriorityInvalidate();
        }

        /// <summary>
        /// Reloads priorities from the business object and overwrites the stored list.
        /// </summary>
        public virtual void PriorityInvalidate()
        {
            _priority = null;

            var entities = _business.PriorityGet();

            PriorityAdd(entities);
        }

        // severitys

        public string SeverityCacheKey
        {
            get { return _severityCacheKey; }
        }

        /// <summary>
        /// Returns null when no severity has the Id; each call copies the full list first.
        /// </summary>
        public virtual IssueSeverity SeverityGet(int id)
        {
            var severity = SeverityGet();

            return severity.Find(p => p.Id == id);
        }

        /// <summary>
        /// Same layered read under "V_All"; SeverityAdd clears _sevrity, so the field is set after
        /// it.
        /// </summary>
        public virtual List<IssueSeverity> SeverityGet()
        {
            if (_sevrity != null)
                return new List<IssueSeverity>(_sevrity);

            var entities = _cacheManager.Get<List<IssueSeverity>>(_severityCacheKey + "All");

            if (entities == null)
            {
                entities = _business.SeverityGet();

                SeverityAdd(entities);
            }

            _sevrity = entities;
            return new List<IssueSeverity>(entities);
        }

        public virtual bool SeverityAdd(List<IssueSeverity> entities)
        {
            _sevrity = null;
            return _cacheManager.Set(_severityCacheKey + "All", entities);
        }

        /// <summary>
        /// Upsert by Id: a matching Id replaces that element, otherwise the entity is appended,
        /// then the whole list is stored.
        /// </summary>
        public virtual bool SeveritySet(IssueSeverity entity)
        {
            _sevrity = null;
            var severity = SeverityGet();

            int index = severity.FindIndex(p => p.Id == entity.Id);
            if (index != -1)
                severity[index] = entity;//update
            else
                severity.Add(entity); //add

            SeverityAdd(severity);
            return true;
        }

        /// <summary>
        /// With no matching Id the list is not stored again, and true is still returned.
        /// </summary>
        public virtual bool SeverityRemove(IssueSeverity entity)
        {
            _sevrity = null;
            var severity = SeverityGet();

            int index = severity.FindIndex(p => p.Id == entity.Id);
            if (index != -1)
            {
                severity.RemoveAt(index);

                SeverityAdd(severity);
            }

            return true;
        }

        public virtual bool SeverityRemoveAll()
        {
            _sevrity = null;
            return _cacheManager.Remove(_severityCacheKey + "All");
        }

        /// <summary>
        /// The parameter is not used; the whole severity list is reloaded.
        /// </summary>
        public virtual void SeverityInvalidate(IssueType type)
        {
            _sevrity = null;

            SeverityInvalidate();
        }

        public virtual void SeverityInvalidate()
        {
            _sevrity = null;

            var entities = _business.SeverityGet();

            SeverityAdd(entities);
        }

        // link types

        public string LinkTypeCacheKey
        {
            get { return _linkTypeCacheKey; }
        }

        /// <summary>
        /// Returns null when no link type has the Id.
        /// </summary>
        public virtual IssueLinkType LinkTypeGet(int id)
        {
            var severity = LinkTypeGet();

            return severity.Find(p => p.Id == id);
        }

        /// <summary>
        /// Same layered read under "LT_All"; the field is assigned after LinkTypeAdd because that
        /// call clears it.
        /// </summary>
        public virtual List<IssueLinkType> LinkTypeGet()
        {
            if (_linkType != null)
                return new List<IssueLinkType>(_linkType);

            var entities = _cacheManager.Get<List<IssueLinkType>>(_linkTypeCacheKey + "All");

            if (entities == null)
            {
                entities = _business.LinkTypeGet();

                LinkTypeAdd(entities);
            }

            _linkType = entities;
            return new List<IssueLinkType>(entities);
        }

        public virtual bool LinkTypeAdd(List<IssueLinkType> entities)
        {
            _linkType = null;
            return _cacheManager.Set(_linkTypeCacheKey + "All", entities);
        }

        /// <summary>
        /// Clearing the field makes LinkTypeGet read the stored list before the upsert by Id.
        /// </summary>
        public virtual bool LinkTypeSet(IssueLinkType entity)
        {
            _linkType = null;
            var linkType = LinkTypeGet();

            int index = linkType.FindIndex(p => p.Id == entity.Id);
            if (index != -1)
                linkType[index] = entity;//update
            else
                linkType.Add(entity); //add

            LinkTypeAdd(linkType);
            return true;
        }

        /// <summary>
        /// Writes back only when a link type with the entity's Id was removed.
        /// </summary>
        public virtual bool LinkTypeRemove(IssueLinkType entity)
        {
            _linkType = null;
            var linkType = LinkTypeGet();

            int index = linkType.FindIndex(p => p.Id == entity.Id);
            if (index != -1)
            {
                linkType.RemoveAt(index);

                LinkTypeAdd(linkType);
            }

            return true;
        }

        public virtual bool LinkTypeRemoveAll()
        {
            _linkType = null;
            return _cacheManager.Remove(_linkTypeCacheKey + "All");
        }

        /// <summary>
        /// The parameter is not used; all link types are reloaded.
        /// </summary>
        public virtual void LinkTypeInvalidate(IssueLinkType type)
        {
            _linkType = null;

            LinkTypeInvalidate();
        }

        /// <summary>
        /// Always reloads from the business object and overwrites "LT_All".
        /// </summary>
        public virtual void LinkTypeInvalidate()
        {
            _linkType = null;

            var entities = _business.LinkTypeGet();

            LinkTypeAdd(entities);
        }

        // time types

        public string TimeTypeCacheKey
        {
            get { return _timeTypeCacheKey; }
        }

        /// <summary>
        /// Returns null when no time type has the Id.
        /// </summary>
        public virtual TimeType TimeTypeGet(int id)
        {
            var timeType = TimeTypeGet();

            return timeType.Find(p => p.Id == id);
        }

        public virtual List<TimeType> TimeTypeGet()
        {
            if (_timeType != null)
                return new List<TimeType>(_timeType);

            var entities = _cacheManager.Get<List<TimeType>>(_timeTypeCacheKey + "All");

            if (entities == null)
            {
                entities = _business.TimeTypeGet();

                TimeTypeAdd(entities);
            }

            _timeType = entities;

            return new List<TimeType>(entities);
        }

        public virtual bool TimeTypeAdd(List<TimeType> entities)
        {
            _timeType = null;
            return _cacheManager.Set(_timeTypeCacheKey + "All", entities);
        }

        /// <summary>
        /// Upsert by Id on a copy of the stored list, then the whole list is stored again.
        /// </summary>
        public virtual bool TimeTypeSet(TimeType entity)
        {
            _timeType = null;
            var timeType = TimeTypeGet();

            int index = timeType.FindIndex(p => p.Id == entity.Id);
            if (index != -1)
                timeType[index] = entity;//update
            else
                timeType.Add(entity); //add

            TimeTypeAdd(timeType);
            return true;
        }

        /// <summary>
        /// Writes back only when a time type with the entity's Id was removed.
        /// </summary>
        public virtual bool TimeTypeRemove(TimeType entity)
        {
            _timeType = null;
            var severity = TimeTypeGet();

            int index = severity.FindIndex(p => p.Id == entity.Id);
            if (index != -1)
            {
                severity.RemoveAt(index);

                TimeTypeAdd(severity);
            }

            return true;
        }

        public virtual bool TimeTypeRemoveAll()
        {
            _timeType = null;
            return _cacheManager.Remove(_timeTypeCacheKey + "All");
        }

        public virtual void TimeTypeInvalidate(TimeType type)
        {
            _timeType = null;

            TimeTypeInvalidate();
        }

        /// <summary>
        /// Reloads time types from the business object and overwrites the stored list.
        /// </summary>
        public virtual void TimeTypeInvalidate()
        {
            _timeType = null;

            var entities = _business.TimeTypeGet();

            TimeTypeAdd(entities);
        }

        // test type

        public string TestTypeCacheKey
        {
            get { return _testTypeCacheKey; }
        }

        /// <summary>
        /// Null guard before Find; returns null when no test type has the Id.
        /// </summary>
        public virtual TestTypeOLD TestTypeGet(int id)
        {
            var testType = TestTypeGet();

            if (testType == null)
                testType = new List<TestTypeOLD>();

            return testType.Find(t => t.Id == id);
        }

        public virtual List<TestTypeOLD> TestTypeGet()
        {
            if (_testType != null)
                return new List<TestTypeOLD>(_testType);

            var entities = _cacheManager.Get<List<TestTypeOLD>>(_testTypeCacheKey + "All");

            if (entities == null)
            {
                entities = _business.TestTypeGet();

                TestTypeAdd(entities);
            }
            _testType = entities;
            return new List<TestTypeOLD>(entities);
        }

        public virtual bool TestTypeAdd(List<TestTypeOLD> entities)
        {
            _testType = null;
            return _cacheManager.Set<List<TestTypeOLD>>(_testTypeCacheKey + "All", entities);
        }

        /// <summary>
        /// Upsert by Id: a matching Id replaces that element, otherwise the entity is appended;
        /// returns true whatever TestTypeAdd reports.
        /// </summary>
        public virtual bool TestTypeSet(TestTypeOLD typeOld)
        {
            _testType = null;
            var testType = TestTypeGet();

            if (testType == null)
                testType = new List<TestTypeOLD>();

            int index = testType.FindIndex(t => t.Id == typeOld.Id);
            if (index != -1)
                testType[index] = typeOld;//update
            else
                testType.Add(typeOld); //add

            TestTypeAdd(testType);
            return true;
        }

        /// <summary>
        /// Writes back only when a test type with the entity's Id was removed.
        /// </summary>
        public virtual bool TestTypeRemove(TestTypeOLD typeOld)
        {
            _testType = null;
            var testType = TestTypeGet();

            if (testType == null)
                testType = new List<TestTypeOLD>();

            int index = testType.FindIndex(t => t.Id == typeOld.Id);
            if (index != -1)
            {
                testType.RemoveAt(index);

                TestTypeAdd(testType);
            }

            return true;
        }

        public virtual bool TestTypeRemoveAll()
        {
            _testType = null;
            return _cacheManager.Remove(_testTypeCacheKey + "All");
        }

        /// <summary>
        /// The parameter is not used; all test types are reloaded.
        /// </summary>
        public virtual void TestTypeInvalidate(TestTypeOLD typeOld)
        {
            _testType = null;

            TestTypeInvalidate();
        }

        /// <summary>
        /// Always reloads from the business object and overwrites "TESTTYPE_All".
        /// </summary>
        public virtual void TestTypeInvalidate()
        {
            _testType = null;

            var entities = _business.TestTypeGet();

            TestTypeAdd(entities);
        }

        // invalidate all meta

        public void Invalidate()
        {
            // Eight reloads in a row, each calling the business object and overwriting its stored
            // list; if one throws, the kinds before it are already written and the ones after it
            // are not reloaded.
            StatusInvalidate();
            ResolutionInvalidate();
            TypeInvalidate();
            PriorityInvalidate();
            SeverityInvalidate();
            LinkTypeInvalidate();
            TimeTypeInvalidate();
            TestTypeInvalidate();
        }
    }
}
