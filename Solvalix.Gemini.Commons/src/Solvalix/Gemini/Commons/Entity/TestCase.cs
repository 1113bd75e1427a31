/*
 * Wraps an issue, held in Item, as a test case and gathers its plans, linked issues, steps, custom
 * fields, attachments, runs and history. Id, BindingText and BindingValue all read through
 * Item.Entity, so Item must be set before any of them is used. The caller assigns the run counts,
 * and the three percentages are derived from them on each read.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(TestCase))]
    public class TestCase : BaseEntity
    {
        /// <summary>
        /// Comes from the wrapped issue rather than stored state, so it throws a
        /// NullReferenceException while Item or Item.Entity is null.
        /// </summary>
        public override int Id
        {
            get
            {
                return Item.Entity.Id;
            }
        }
        public string BindingText
        {
            get
            {
                return Item.Entity.Title;
            }
        }

        public string BindingValue
        {
            get
            {
                return Item.Entity.Id.ToString();
            }
        }  

        public List<TestPlan> TestPlans { get; set; }

        public List<Issue> IssuesTesting { get; set; }

        public List<TestCaseStep> Steps { get; set; }

        public List<TestCustomFieldData> CustomFields { get; set; }

        public List<TestAttachment> Attachments { get; set; }

        public List<TestRun> TestRuns { get; set; }

        public List<TestHistory> History { get; set; }

        public int PendingRuns { get; set; }

        public int FailedRuns { get; set; }

        public int PassedRuns { get; set; }

        /// <summary>
        /// Integer percent of all runs, truncated: 1 pending, 1 failed and 1 passed give 33 each,
        /// so the three can sum to less than 100. A total of zero is replaced by 1, so a case with
        /// no runs reports 0 instead of dividing by zero.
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

        public IssueDto Item { get; set; }

        /// <summary>
        /// Every list starts empty, so callers can add to them without null checks.
        /// </summary>
        public TestCase()
        {
            TestPlans = new List<TestPlan>();
            IssuesTesting = new List<Issue>();
            Steps = new List<TestCaseStep>();
            CustomFields = new List<TestCustomFieldData>();
            Attachments = new List<TestAttachment>();
            TestRuns = new List<TestRun>();
            History = new List<TestHistory>();
        }
        
        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
        
    }
}
