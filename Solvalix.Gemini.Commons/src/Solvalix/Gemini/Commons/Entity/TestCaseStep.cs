/*
 * One step of a test case: its order, description, expected result and data, whether it passed,
 * and its own custom fields, attachments and history. All text fields start empty and all lists
 * start as empty lists.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(TestCaseStep))]
    public class TestCaseStep : BaseEntity
    {
        public TestCaseStep()
        {
            Description = string.Empty;
            ExpectedResult = string.Empty;
            Data = string.Empty;
            CustomFields = new List<TestCustomFieldData>();
            Attachments = new List<TestAttachment>();
            History = new List<TestHistory>();
        }

        public int TestCaseId { get; set; }

        public int? StepTestCaseId { get; set; }

        public int StepOrder { get; set; }

        public string Description { get; set; }    

        public string ExpectedResult { get; set; }    

        public string Data { get; set; }

        public int CreatedBy { get; set; }

        /// <summary>
        /// Left null for no result, which is distinct from false. TestPlan uses the same null,
        /// false and true split to count runs as pending, failed and passed.
        /// </summary>
        public bool? HasPassed { get; set; }

        public List<TestCustomFieldData> CustomFields { get; set; }

        public List<TestAttachment> Attachments { get; set; }

        public List<TestHistory> History { get; set; }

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
