/*
 * Result row for one test case within a test run, with the plan and project ids, pass state,
 * closed flag and its order in the run.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    /// <summary>
    /// Represents a test run case
    /// </summary>
    /// 
    [Serializable]
    [XmlInclude(typeof(TestRunCase))]
    public class TestRunCase : BaseEntity
    {
        public TestRunCase()
        {

        }
        
        public int TestRunId { get; set; }

        /// <summary>
        /// Nullable here although TestRun.TestPlanId is not, so this row can exist without a plan
        /// id.
        /// </summary>
        public int? TestPlanId { get; set; }

        public int TestCaseId { get; set; }

        public int ProjectId { get; set; }

        public bool? HasPassed { get; set; }

        public bool IsClosed { get; set; }

        public int Order { get; set; }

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
