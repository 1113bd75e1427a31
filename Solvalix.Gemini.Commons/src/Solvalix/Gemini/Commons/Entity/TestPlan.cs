/*
 * Wraps an issue, held in Item, as a test plan and gathers its test cases, runs, linked issues,
 * custom fields, attachments and history. Unlike TestCase, it derives its run counts from TestRuns
 * and caches each count in a nullable field on first read. The percentages are built on those
 * counts. It does not derive from BaseEntity and has no validity checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Permissions;
using System.Xml.Serialization;


namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(TestPlan))]
    public class TestPlan 
    {
        /// <summary>
        /// Null until the matching count is first read. Once set, the count never refreshes, so
        /// runs added to or removed from TestRuns afterwards, or a new list assigned to it, are not
        /// reflected.
        /// </summary>
        private int? _pendingRuns;
        private int? _failedRuns;
        private int? _passedRuns;

        public TestPlan()
        {
            TestCases = new List<TestCase>();
            TestRuns = new List<TestRun>();
            IssuesTesting = new List<Issue>();
            CustomFields = new List<TestCustomFieldData>();
            Attachments = new List<TestAttachment>();
            History = new List<TestHistory>();
        }

        public IssueDto Item { get; set; }

        public List<TestCase> TestCases { get; set; }

        public List<TestRun> TestRuns { get; set; }

        public List<TestCustomFieldData> CustomFields { get; set; }

        public List<TestAttachment> Attachments { get; set; }

        public List<Issue> IssuesTesting { get; set; }

        public List<TestHistory> History { get; set; }

        public int PendingRuns
        {
            get
            {
                if (!_pendingRuns.HasValue)
                {
                    // A run is pending when HasPassed is null. The failed and passed counts below
                    // take false and true, so each run falls into exactly one of the three counts.
                    _pendingRuns = TestRuns.Count(r => r.HasPassed == null);
                }

                return _pendingRuns.Value;
            }
        }
        public int FailedRuns
        {
            get
            {
                if (!_failedRuns.HasValue)
                {
                    _failedRuns = TestRuns.Count(r => r.HasPassed != null && r.HasPassed.Value == false);
                }

                return _failedRuns.Value;
            }
        }
        public int PassedRuns
        {
            get
            {
                if (!_passedRuns.HasValue)
                {
                    _passedRuns = TestRuns.Count(r => r.HasPassed != null && r.HasPassed.Value == true);
                }

                return _passedRuns.Value;
            }
        }

        /// <summary>
        /// Example: runs with HasPassed of null, true and true give PendingRuns 1 and PassedRuns 2,
        /// a total of 3, so 33 and 66 percent after integer division. With no runs, the total is
        /// forced to 1 and every percentage is 0.
        /// </summary>
        public int PendingRunsPercent
        {
            get
            {
                var total = PendingRuns + FailedRuns + PassedRuns;

                if (total == 0)
                {
                    total = 1;
                }

                return ((PendingRuns * 100) / total);
            }
        }

        public int FailedRunsPercent
        {
            get
            {
                var total = PendingRuns + FailedRuns + PassedRuns;

                if (total == 0)
                {
                    total = 1;
                }

                return ((FailedRuns * 100) / total);
            }
        }

        public int PassedRunsPercent
        {
            get
            {
                var total = PendingRuns + FailedRuns + PassedRuns;

                if (total == 0)
                {
                    total = 1;
                }

                return ((PassedRuns * 100) / total);
            }
        }        
    }

}
