/*
 * Logs time a user spent on a test run in a project, as separate hours and minutes with an
 * optional time type and a comment.
 */
using Solvalix.Foundation.Commons.Extensions;
using System;

namespace Solvalix.Gemini.Commons.Entity
{
    [global::System.Xml.Serialization.XmlInclude(typeof(TestRunTimeLog))]
    [Serializable]
    public class TestRunTimeLog : Solvalix.Foundation.Commons.Entity.BaseEntity
    {
        public TestRunTimeLog()
        {
            Comment = string.Empty;
            // DateTime.Now is local time, including the time of day, taken when the object is
            // built.
            EntryDate = DateTime.Now;
        }

        public int ProjectId { get; set; }
        public int TestRunId { get; set; }
        public int UserId { get; set; }
        public int? TimeTypeId { get; set; }
        /// <summary>
        /// Hours and Minutes are never normalised here, so 90 minutes stays 90 rather than becoming
        /// 1 hour 30.
        /// </summary>
        public int Hours { get; set; }
        public int Minutes { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// The date of which the work is done, defaults to the current date.
        /// </summary>
        public DateTime EntryDate { get; set; }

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
