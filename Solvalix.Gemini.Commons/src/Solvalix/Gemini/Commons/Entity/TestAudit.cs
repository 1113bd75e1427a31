/*
 * Records one change to test data within a project. It holds the plan, case, run or step touched
 * (each optional), the author as an optional user id plus a name, the field changed, and the value
 * and id before and after, all kept as text.
 */
using System;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Commons.Entity
{
    [global::System.Xml.Serialization.XmlInclude(typeof(TestAudit))]
    [Serializable]
    public class TestAudit : Solvalix.Foundation.Commons.Entity.BaseEntity
    {
        public TestAudit()
        {
            // Every string starts empty, so a new record holds no null strings even when only one
            // side of a change is filled in.
            Fullname = string.Empty;
            FieldChanged = string.Empty;
            ValueBefore = string.Empty;
            ValueAfter = string.Empty;
            IdBefore = string.Empty;
            IdAfter = string.Empty;
        }

        public int? TestPlanId { get; set; }

        public int? TestCaseId { get; set; }

        public int? TestRunId { get; set; }

        public int? StepId { get; set; }

        public int ProjectId { get; set; }

        public int? UserId { get; set; }

        public string Fullname { get; set; }

        public string FieldChanged { get; set; }

        public string ValueBefore { get; set; }

        public string ValueAfter { get; set; }

        public string IdBefore { get; set; }

        public string IdAfter { get; set; }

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
