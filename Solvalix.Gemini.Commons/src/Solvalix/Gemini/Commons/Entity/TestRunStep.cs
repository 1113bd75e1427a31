/*
 * Holds one step of a test run as a serializable entity: its text fields, pass state, test date,
 * creator id, custom field data and attachments. The constructor fills every string, the array and
 * the list, so a new step has no null members except HasPassed and TestDate. Both validity checks
 * always return true, so nothing is enforced on ids or ordering.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Commons.Entity
{
    [global::System.Xml.Serialization.XmlInclude(typeof(TestRunStep))]
    [Serializable]
    public class TestRunStep : Solvalix.Foundation.Commons.Entity.BaseEntity
    {
        public TestRunStep()
        {
            Description = string.Empty;
            ExpectedResult = string.Empty;
            ActualResult = string.Empty;
            Data = string.Empty;
            // Empty array and list rather than null, so callers can enumerate them without null
            // checks.
            CustomFields = new TestCustomFieldData[] { };
            Attachments = new List<TestAttachment>();
        }

        public int TestRunId { get; set; }
        public int TestCaseId { get; set; }

        /// <summary>
        /// StepId and StepOrder are separate values, so a step's position can change without
        /// changing its id.
        /// </summary>
        public int StepId { get; set; }
        public int StepOrder { get; set; }
        public string Description { get; set; }
        public string ExpectedResult { get; set; }
        public string ActualResult { get; set; }
        public string Data { get; set; }
        /// <summary>
        /// Null means the step has not been run, as distinct from failed (false).
        /// </summary>
        public bool? HasPassed { get; set; }
        /// <summary>
        /// The constructor leaves this null, so an untested step has no date.
        /// </summary>
        public DateTime? TestDate { get; set; }
        public int CreatedBy { get; set; }

        public TestCustomFieldData[] CustomFields { get; set; }
        public List<TestAttachment> Attachments { get; set; }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }

        public int TestCaseOrder { get; set; }
    }
}
