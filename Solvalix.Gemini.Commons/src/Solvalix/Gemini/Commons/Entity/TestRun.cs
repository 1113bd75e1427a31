/*
 * One execution of a test plan within a project: summary, description, duration, whether it was
 * automated, whether it passed and whether it is closed. It also holds its steps, cases, custom
 * fields, attachments, time entries and history. Text fields start empty and every list starts
 * empty.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    /// <summary>
    /// Represents a test run
    /// </summary>
    /// 
    [Serializable]
    [XmlInclude(typeof(TestRun))]
    public class TestRun : BaseEntity
    {
        public TestRun()
        {
            Summary = string.Empty;
            Description = string.Empty;
            Steps = new List<TestRunStep>();
            Cases = new List<TestRunCase>();
            CustomFields = new List<TestCustomFieldData>();
            Attachments = new List<TestAttachment>();
            TimeLogged = new List<TestRunTimeLog>();
            History = new List<TestHistory>();
        }

        public int TestPlanId { get; set; }
        public int ProjectId { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public int Duration { get; set; }
        public bool IsAutomated { get; set; }

        /// <summary>
        /// TestPlan's run totals count null as pending, false as failed and true as passed.
        /// </summary>
        public bool? HasPassed { get; set; }
        
        /// <summary>
        /// Tracked separately from HasPassed, so a closed run can still carry a null result.
        /// </summary>
        public bool IsClosed { get; set; }
        public int CreatedBy { get; set; }

        public List<TestRunStep> Steps { get; set; }
        public List<TestRunCase> Cases { get; set; }

        public List<TestCustomFieldData> CustomFields { get; set; }

        public List<TestAttachment> Attachments { get; set; }

        public List<TestRunTimeLog> TimeLogged { get; set; }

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
