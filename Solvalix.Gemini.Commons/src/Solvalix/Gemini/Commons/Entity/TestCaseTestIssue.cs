/*
 * Link row joining a test case to an issue by their ids, with the id of the user who created it.
 * Both validity checks accept any values.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(TestCaseTestIssue))]
    public class TestCaseTestIssue : BaseEntity
    {
        public TestCaseTestIssue()
        {
            
        }
        
        public int TestCaseId { get; set; }

        public int IssueId { get; set; }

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
