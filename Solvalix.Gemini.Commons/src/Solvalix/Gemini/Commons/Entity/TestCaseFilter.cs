/*
 * Test case and test run filters built on BaseFilter, whose list criteria this code fills with
 * pipe-terminated id strings such as "5|". Every factory starts from a blank filter with "-1|" for
 * resources, components and versions and ExcludeClosed on. It then fills in the user, the project
 * and, for the version and component factories, that one id. TestRunFilter repeats the factories
 * so they return its own type, and it can also be built by copying a TestCaseFilter field by
 * field.
 */
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Entity
{
    [global::System.Xml.Serialization.XmlInclude(typeof(TestCaseFilter))]
    [Serializable]
    public class TestCaseFilter : Entity.BaseFilter
    {
        public TestCaseFilter()
        {
            Plans = string.Empty;
        }
        
        public string Plans { get; set; }

        /// <summary>
        /// The factories here never set Plans, so it stays empty unless a caller assigns it. The
        /// inherited SplitEntries converts it to ids.
        /// </summary>
        public List<int> GetPlans()
        {
            return SplitEntries(Plans, 0);
        }

        private static TestCaseFilter CreateBlankFilter()
        {
            return new TestCaseFilter() { Resources = string.Format("{0}|", -1), Components = string.Format("{0}|", -1), ExcludeClosed = true, Versions = string.Format("{0}|", -1) };
        }

        public static TestCaseFilter CreateProjectFilter(int userId, int projectId)
        {
            TestCaseFilter filter = CreateBlankFilter();

            // A project id of 0 leaves Projects as the base class set it. For example,
            // CreateProjectFilter(5, 0) carries only UserId 5 and the blank defaults.
            if (projectId != 0)
            {
                filter.Projects = string.Format("{0}|", projectId);
            }

            filter.UserId = userId;

            return filter;
        }

        public static TestCaseFilter CreateVersionFilter(int userId, int projectId, int versionId)
        {
            TestCaseFilter filter = CreateBlankFilter();

            // Unlike the project factory, this always writes Projects, so a project id of 0
            // becomes "0|". Versions changes from "-1|" to, say, "12|", while Components stays
            // "-1|".
            filter.Projects = string.Format("{0}|", projectId);
            filter.UserId = userId;
            filter.Versions = string.Format("{0}|", versionId);

            return filter;
        }

        public static TestCaseFilter CreateComponentFilter(int userId, int projectId, int componentId)
        {
            TestCaseFilter filter = CreateBlankFilter();

            filter.Projects = string.Format("{0}|", projectId);
            filter.UserId = userId;
            // Same pattern as the version factory, but it narrows Components and leaves Versions
            // at "-1|".
            filter.Components = string.Format("{0}|", componentId);

            return filter;
        }

        public TestCaseFilter Clone()
        {
            // MemberwiseClone keeps the runtime type, so called on a TestRunFilter it returns a
            // TestRunFilter. Reference-typed fields are shared with the original, not copied.
            return (TestCaseFilter)MemberwiseClone();
        }
    }

    [global::System.Xml.Serialization.XmlInclude(typeof(TestRunFilter))]
    [Serializable]
    public class TestRunFilter : TestCaseFilter
    {
        /// <summary>
        /// Copies only the members listed here; any other property keeps the value this object's
        /// constructors gave it. A new filter property must therefore be added here to survive the
        /// conversion.
        /// </summary>
        public TestRunFilter(TestCaseFilter filter)
        {
            SortField = filter.SortField;
            SortOrder = filter.SortOrder;

            Projects = filter.Projects;
            Components = filter.Components;
            Versions = filter.Versions;
            Resources = filter.Resources;
            CreatedAfter = filter.CreatedAfter;
            CreatedBefore = filter.CreatedBefore;
            FilterName = filter.FilterName;
            Ids = filter.Ids;
            SearchKeywords = filter.SearchKeywords;
            RevisedAfter = filter.RevisedAfter;
            RevisedBefore = filter.RevisedBefore;
            TestFilter = filter.TestFilter;
            Plans = filter.Plans;
            // The cast reads Id as declared on Base.
            Id = ((Solvalix.Foundation.Commons.Entity.Base)filter).Id;
            Created = filter.Created;
            ExcludeClosed = filter.ExcludeClosed;
            SavedCustomFieldValues = filter.SavedCustomFieldValues;
            SavedFromProjectId = filter.SavedFromProjectId;
            UserId = filter.UserId;
        }

        public TestRunFilter()
        {
        }

        /// <summary>
        /// These private static members shadow the TestCaseFilter ones of the same name. They apply
        /// the same defaults but create TestRunFilter instances, so the factories below return the
        /// derived type.
        /// </summary>
        private static TestRunFilter CreateBlankFilter()
        {
            return new TestRunFilter() { Resources = string.Format("{0}|", -1), Components = string.Format("{0}|", -1), ExcludeClosed = true, Versions = string.Format("{0}|", -1) };
        }

        public static TestRunFilter CreateProjectFilter(int userId, int projectId)
        {
            TestRunFilter filter = CreateBlankFilter();

            if (projectId != 0)
            {
                filter.Projects = string.Format("{0}|", projectId);
            }

            filter.UserId = userId;

            return filter;
        }

        public static TestRunFilter CreateVersionFilter(int userId, int projectId, int versionId)
        {
            TestRunFilter filter = CreateBlankFilter();

            filter.Projects = string.Format("{0}|", projectId);
            filter.UserId = userId;
            filter.Versions = string.Format("{0}|", versionId);

            return filter;
        }

        public static TestRunFilter CreateComponentFilter(int userId, int projectId, int componentId)
        {
            TestRunFilter filter = CreateBlankFilter();

            filter.Projects = string.Format("{0}|", projectId);
            filter.UserId = userId;
            filter.Components = string.Format("{0}|", componentId);

            return filter;
        }
    }
}
