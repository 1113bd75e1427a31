/*
 * Link row placing a test case in a test plan by their ids, with the case's position in the plan
 * and the creating user's id.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    /// <summary>
    /// Represents a grouping of test cases grouped into a plan
    /// </summary>
    /// 
    [Serializable]
    [XmlInclude(typeof(TestPlanTestCase))]
    public class TestPlanTestCase : BaseEntity
    {
        public TestPlanTestCase()
        {

        }
        
        public int TestPlanId { get; set; }
        
        public int TestCaseId { get; set; }

        /// <summary>
        /// Position of the case within the plan. Nothing here checks that the orders are unique or
        /// contiguous.
        /// </summary>
        public int TestCaseOrder { get; set; }

        public int CreatedBy { get; set; }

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
