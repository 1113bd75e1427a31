/*
 * One history entry for a test plan, case, run or step, with its project id, the entry text and a
 * full name. Any of the four owner ids may be null, and text fields start empty instead of null.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(TestHistory))]
    public class TestHistory : BaseEntity
    {
        public TestHistory()
        {
            History = string.Empty;
            Fullname = string.Empty;
        }

        public int? TestPlanId { get; set; }

        public int? TestCaseId { get; set; }

        public int? TestRunId { get; set; }

        public int? StepId { get; set; }

        public int ProjectId { get; set; }

        public string History { get; set; }

        public string Fullname { get; set; }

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
