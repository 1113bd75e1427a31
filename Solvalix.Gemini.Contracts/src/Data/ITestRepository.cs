/*
 * Declares the data-access contract for test management on top of the generic repository, with
 * Issue as the main entity, so test plans, test cases and linked issues are all handled as Issue
 * records identified by int ids. Runs, steps, run steps, time logs, history, attachments and
 * custom field values each get their own entity type and their own group of methods. Plans, cases
 * and issues are linked through separate mapping records (TestPlanTestCase and TestCaseTestIssue),
 * which can be created, read and deleted by id, by entity or by the pair of ids they join.
 */
using System.Collections.Generic;

using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
    /// <summary>
    /// Inherits the generic create, read, update and delete for Issue, and adds test-specific
    /// queries and child-entity operations.
    /// </summary>
    public interface ITestRepository : IRepository<Issue, UserContext>
    {
        #region Custom Overrides

        /// <summary>
        /// The cases of a plan come back as Issue objects, not as a separate test case type.
        /// </summary>
        List<Issue> GetPlanCases(int planId);

        List<TestRun> GetPlanRuns(int planId);

        List<Issue> GetPlanIssues(int planId);

        /// <summary>
        /// Goes from case to plan, the reverse of GetPlanCases; plans are also returned as Issue
        /// objects.
        /// </summary>
        List<Issue> GetCasePlans(int caseId);

        List<Issue> GetCaseIssues(int caseId);

        List<Issue> GetIssueCases(int issueId);

        /// <summary>
        /// Overloaded by id and by entity, as are most delete methods in this interface.
        /// </summary>
        void TestCaseDelete(int id);

        void TestCaseDelete(Issue entity);

        void TestPlanDelete(int id);

        /// <summary>
        /// Unlike most list queries here, this returns IEnumerable rather than List.
        /// </summary>
        IEnumerable<TestRunStep> CaseStepGetLatestSteps(int caseId);

        List<Issue> GetRunCases(int runId);

        List<TestRunStep> GetCaseRuns(int caseId);

        #endregion


        // ** TestRun

        #region TestRun

        TestRun TestRunCreate(TestRun entity);

        void TestRunDelete(int id);

        void TestRunDelete(TestRun entity);

        TestRun TestRunGet(int id);

        List<TestRun> TestRunGetAll();

        /// <summary>
        /// max is an int cap on how many runs the call returns.
        /// </summary>
        List<TestRun> TestRunGetLatest(int max);

        TestRun TestRunUpdate(TestRun entity);

        #endregion


        // ** TestCaseTestIssue

        #region TestCaseTestIssue

        TestCaseTestIssue TestCaseTestIssueCreate(TestCaseTestIssue entity);

        void TestCaseTestIssueDelete(int id);

        void TestCaseTestIssueDelete(TestCaseTestIssue entity);

        /// <summary>
        /// Deletes a link by the case and issue it joins, for callers that have no link id.
        /// </summary>
        void TestCaseTestIssueDelete(int caseId, int issueId);

        /// <summary>
        /// The issue ids come in one string rather than a list of ints, so callers must pass them
        /// in the format the implementation reads.
        /// </summary>
        void DeleteTestCaseTestIssues(int caseId, string issueIds);

        TestCaseTestIssue TestCaseTestIssueGet(int id);

        List<TestCaseTestIssue> TestCaseTestIssueGetAllByCase(int caseId);

        List<TestCaseTestIssue> TestCaseTestIssueGetAllByPlan(int planId);

        List<TestCaseTestIssue> TestCaseTestIssueGetAll();

        List<TestCaseTestIssue> TestCaseTestIssueGetLatest(int max);

        TestCaseTestIssue TestCaseTestIssueUpdate(TestCaseTestIssue entity);

        #endregion


        // ** TestPlanTestCase

        #region TestPlanTestCase

        TestPlanTestCase TestPlanTestCaseMappingCreate(TestPlanTestCase mapping);

        TestPlanTestCase TestPlanTestCaseMappingGet(int id);

        List<TestPlanTestCase> GetTestPlanTestCaseMappings(int planId);

        TestPlanTestCase TestPlanTestCaseMappingUpdate(TestPlanTestCase mapping);

        void TestPlanTestCaseMappingDelete(TestPlanTestCase mapping);

        void TestPlanTestCaseMappingDelete(int id);

        /// <summary>
        /// Finds the mapping by the plan and case it joins instead of by its own id.
        /// </summary>
        void TestPlanTestCaseMappingDelete(int planId, int caseId);

        /// <summary>
        /// Takes only a plan id, so it targets every case mapping of that plan at once.
        /// </summary>
        void DeleteTestPlanTestCaseMappings(int planId);

        #endregion


        // ** TestCaseStep

        #region TestCaseStep

        TestCaseStep TestCaseStepCreate(TestCaseStep step);

        TestCaseStep TestCaseStepGet(int stepId);

        List<TestCaseStep> GetTestCaseSteps(int caseId);

        /// <summary>
        /// Needs a project id as well as the plan id.
        /// </summary>
        List<TestCaseStep> GetTestPlanCaseSteps(int planId, int projectId);

        List<TestCaseStep> GetAllSteps(List<TestCaseStep> steps);

        TestCaseStep TestCaseStepUpdate(TestCaseStep step);

        void TestCaseStepDelete(TestCaseStep step);

        /// <summary>
        /// The case id is passed with the step id, so the move happens within that case's steps;
        /// MoveTestCaseStepOrderDown takes the same pair.
        /// </summary>
        void MoveTestCaseStepOrderUp(int stepId, int caseId);

        void MoveTestCaseStepOrderDown(int stepId, int caseId);

        #endregion

        // ** TestRunCase

        #region TestRunCase

        TestRunCase TestRunCaseCreate(TestRunCase runCase);

        TestRunCase TestRunCaseGet(int id);

        /// <summary>
        /// Looks up the run case by the run and case it belongs to, as an alternative to its own
        /// id.
        /// </summary>
        TestRunCase TestRunCaseGet(int runId, int caseId);

        List<TestRunCase> GetTestRunCases(int runId);

        TestRunCase TestRunCaseUpdate(TestRunCase runCase);

        void TestRunCaseDelete(TestRunCase runCase);

        void TestRunCaseDelete(int id);

        #endregion

        // ** TestRunStep

        #region TestRunStep

        TestRunStep TestRunStepCreate(TestRunStep step);

        TestRunStep TestRunStepGet(int id);

        /// <summary>
        /// Retrieves a TestRunStep
        /// </summary>
        /// <param name="runId">The TestRun ID</param>
        /// <param name="caseStepId">The TestCaseStep ID</param>
        TestRunStep GetTestRunStep(int runId, int caseStepId);

        List<TestRunStep> GetTestRunSteps(int runId);

        /// <summary>
        /// Keyed by case id, where GetTestRunSteps is keyed by run id.
        /// </summary>
        List<TestRunStep> GetTestCaseRunSteps(int caseId);

        TestRunStep TestRunStepUpdate(TestRunStep step);

        void TestRunStepDelete(TestRunStep step);

        void TestRunStepDelete(int id);

        #endregion


        // ** TestRunTimeLog

        #region TestRunTimeLog

        TestRunTimeLog TestRunTimeLogCreate(TestRunTimeLog time);

        TestRunTimeLog TestRunTimeLogGet(int id);

        List<TestRunTimeLog> GetTestRunTimeLogs(int runId);

        /// <summary>
        /// Reads time logs for a whole project rather than for a single run.
        /// </summary>
        List<TestRunTimeLog> GetProjectTestRunTimeLogs(int projectId);

        TestRunTimeLog TestRunTimeLogUpdate(TestRunTimeLog log);

        void TestRunTimeLogDelete(TestRunTimeLog log);

        void TestRunTimeLogDelete(int id);

        #endregion


        // ** TestHistory

        #region TestHistory

        TestHistory CreateTestHistory(TestHistory history);

        TestHistory GetTestHistory(int id);

        List<TestHistory> GetTestPlanHistory(int planId);

        List<TestHistory> GetTestCaseHistory(int caseId);

        /// <summary>
        /// A step's history needs both the case id and the step id.
        /// </summary>
        List<TestHistory> GetTestCaseStepHistory(int caseId, int stepId);

        List<TestHistory> GetTestRunHistory(int runId);

        #endregion


        // TestAttachment

        #region TestAttachment

        TestAttachment CreateTestAttachment(TestAttachment attachment);

        /// <summary>
        /// includeData lets callers choose whether attachment data is loaded with the record; every
        /// attachment query here takes the same flag.
        /// </summary>
        TestAttachment GetTestAttachment(int id, bool includeData);

        List<TestAttachment> GetTestPlanAttachments(int planId, bool includeData);

        List<TestAttachment> GetTestCaseAttachments(int caseId, bool includeData);

        List<TestAttachment> GetTestRunAttachments(int runId, bool includeData);

        /// <summary>
        /// Keyed by run and step together, where GetTestStepAttachments below takes only the step
        /// id.
        /// </summary>
        List<TestAttachment> GetTestRunStepAttachments(int runId, int stepId, bool includeData);
        
        List<TestAttachment> GetTestStepAttachments(int stepId, bool includeData);

        void DeleteTestAttachment(TestAttachment attachment);

        void DeleteTestAttachment(int id);

        #endregion


        // ** TestCustomFieldData

        #region TestCustomFieldData

        List<TestCustomFieldData> GetCustomFieldDataForTestPlan(int planId);

        TestCustomFieldData GetCustomFieldDataForTestPlan(int planId, int customFieldId);

        /// <summary>
        /// Attachment-type custom field values use their own type, TestAttachmentCustomFieldData,
        /// so each owner (plan, case, case step, run, run step) gets a plain getter and an
        /// attachment getter.
        /// </summary>
        TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestPlan(int planId, int customFieldId);

        List<TestCustomFieldData> GetCustomFieldDataForTestCase(int caseId);

        TestCustomFieldData GetCustomFieldDataForTestCase(int caseId, int customFieldId);

        TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestCase(int caseId, int customFieldId);

        /// <summary>
        /// Custom field data for a case step is keyed by both the case id and the step id.
        /// </summary>
        List<TestCustomFieldData> GetCustomFieldDataForTestCaseStep(int caseId, int stepId);

        TestCustomFieldData GetCustomFieldDataForTestCaseStep(int caseId, int stepId, int customFieldId);

        TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestCaseStep(int caseId, int stepId, int customFieldId);

        List<TestCustomFieldData> GetCustomFieldDataForTestRun(int runId);

        TestCustomFieldData GetCustomFieldDataForTestRun(int runId, int customFieldId);

        TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestRun(int runId, int customFieldId);

        List<TestCustomFieldData> GetCustomFieldDataForTestRunStep(int runId, int stepId);

        TestCustomFieldData GetCustomFieldDataForTestRunStep(int runId, int stepId, int customFieldId);

        TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestRunStep(int runId, int stepId, int customFieldId);

        /// <summary>
        /// Takes an AbstractTestCustomFieldData but always returns the plain TestCustomFieldData
        /// type.
        /// </summary>
        TestCustomFieldData GetCustomFieldData(AbstractTestCustomFieldData data);

        /// <summary>
        /// Overloaded on the data type, so plain and attachment custom field values are saved
        /// through the same method name.
        /// </summary>
        TestCustomFieldData SaveCustomFieldData(TestCustomFieldData data);

        TestAttachmentCustomFieldData SaveCustomFieldData(TestAttachmentCustomFieldData data);

        #endregion


        /// <summary>
        /// The nullable bool gives three possible results, true, false or null, and planId may be
        /// passed as null.
        /// </summary>
        bool? GetCaseLastRunStatus(int caseId, int? planId);

        /// <summary>
        /// Returns the case-to-issue link records rather than the cases themselves.
        /// </summary>
        List<TestCaseTestIssue> GetCasesContainingIssue(int issueId);
    }
}
