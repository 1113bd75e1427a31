/*
 * Bundles one test's info with its case DTOs, matched issues, run steps and runner info; nothing
 * here initialises them, so every list starts null.
 */
using Solvalix.Gemini.Commons.Dto;
using System.Collections.Generic;

namespace Solvalix.Gemini.Models
{
    public class CaseInfo
    {
        public BaseTestInfo Info { get; set; }
        public List<TestCaseDto> Cases { get; set; }
        public List<IssueDto> MatchedCases { get; set; }
        public List<Commons.Entity.TestRunStep> RunSteps { get; set; }
        public List<TestRunnerInfo> RunInfo { get; set; }
    }
}
