/*
 * Holds one custom-field value attached to test items, where any of the plan, case, run or step
 * ids may be absent. Data and FormattedData start empty while Type starts null, and both validity
 * checks always accept.
 */
using System;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Commons.Entity
{
    [XmlInclude(typeof(AbstractTestCustomFieldData))]
    [Serializable]
    public class AbstractTestCustomFieldData : BaseEntity
    {
        public AbstractTestCustomFieldData()
        {
            Data = string.Empty;
            FormattedData = string.Empty;
        }

        public int CustomFieldId { get; set; }
        public int UserId { get; set; }
        public int ProjectId { get; set; }
        /// <summary>
        /// Each of these is nullable, so a value can be tied to any subset of plan, case, run and
        /// step.
        /// </summary>
        public int? TestPlanId { get; set; }
        public int? TestCaseId { get; set; }
        public int? TestRunId { get; set; }
        public int? StepId { get; set; }
        public string Data { get; set; }
        public string FormattedData { get; set; }

        public double? NumericData { get; set; }
        public DateTime? DateData { get; set; }

        public string Type { get; set; }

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
