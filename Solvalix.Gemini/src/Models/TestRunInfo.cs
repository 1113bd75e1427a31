/*
 * Same shape as CaseInfo, except that Cases holds TestCase entities rather than DTOs; nothing
 * initialises these, so every property starts null.
 */
using Solvalix.Gemini.Commons.Dto;
using System.Collections.Generic;

namespace Solvalix.Gemini.Models
{
    public class TestRunInfo
    {
        public BaseTestInfo Info { get; set; }
        public List<Commons.Entity.TestCase> Cases { get; set; }
        public List<IssueDto> MatchedCases { get; set; }
        public List<Commons.Entity.TestRunStep> RunSteps { get; set; }
        public List<TestRunnerInfo> RunInfo { get; set; }
    }
}
