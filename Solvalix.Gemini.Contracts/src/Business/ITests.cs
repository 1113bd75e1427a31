/*
 * Declares the business contract for test management on top of issues. Plans and cases are handled
 * as Issue objects, while runs, steps, time logs, history, attachments and custom field data have
 * their own entity types. Plans and cases are linked through TestPlanTestCase mappings, runs and
 * cases through TestRunCase records, and cases and issues through TestCaseTestIssue records. Most
 * groups follow a create, get, list, update and delete pattern, and delete usually has overloads
 * that take either an id or the entity. Because the interface extends IBusiness<Issue,
 * UserContext>, the generic members it inherits work on Issue.
 */
using System.Collections.Generic;

using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;


namespace Solvalix.Gemini.Contracts.Business
{
	public interface ITests : IBusiness<Issue, UserContext>
	{
        // Test Plans
        
        /// <summary>
        /// Delete a test plan and all related child items
        /// </summary>
        void TestPlanDelete(int id);

		/// <summary>
		/// Returns the cases of a plan as Issue objects rather than as a dedicated case type.
		/// </summary>
		List<Issue> GetPlanCases(int planId);

		/// <summary>
		/// Returns TestRun entities, unlike the plan and case lookups around it, which return Issue
		/// lists.
		/// </summary>
		List<TestRun> GetPlanRuns(int planId);

		// Test Cases
		
		/// <summary>
		/// Delete a test case and all related child items
		/// </summary>
		void TestCaseDelete(int id);
		/// <summary>
		/// Overload taking the case entity instead of its id.
		/// </summary>
		void TestCaseDelete(Issue entity);

		/// <summary>
		/// Inverse of GetPlanCases: lists the plans that hold a case, again as Issue objects.
		/// </summary>
		List<Issue> GetCasePlans(int caseId);

        /// <summary>
        /// Takes a list of steps and returns a list of steps instead of looking them up by id, so
        /// the caller must already hold the starting steps.
        /// </summary>
        List<TestCaseStep> GetAllSteps(List<TestCaseStep> steps);

        // Test Runs

        List<Issue> GetIssueCases(int issueId);

		/// <summary>
		/// Lists the cases of a run as Issue objects, whereas GetTestRunCases returns the
		/// TestRunCase mapping records for the same run id.
		/// </summary>
		List<Issue> GetRunCases(int runId);
		
		/// <summary>
		/// GetPlanIssues and GetCaseIssues both return Issue lists, keyed by plan id and case id
		/// respectively.
		/// </summary>
		List<Issue> GetPlanIssues(int planId);

		List<Issue> GetCaseIssues(int caseId);

		/// <summary>
		/// Get the list of steps run in all runs of a case
		/// </summary>
		List<TestRunStep> GetCaseRuns(int caseId);


		/// <summary>
        /// Insert a test run and all related child items
        /// </summary>
		TestRun TestRunCreate(TestRun entity);

        /// <summary>
        /// Delete a test run and all related child items
        /// </summary>
        void TestRunDelete(int id);
		/// <summary>
		/// Like the case delete, the run delete has both an id overload and an entity overload.
		/// </summary>
		void TestRunDelete(TestRun entity);
        TestRun TestRunGet(int id);
        List<TestRun> TestRunGetAll();
        /// <summary>
        /// The max argument bounds how many runs the returned list may hold.
        /// </summary>
        List<TestRun> TestRunGetLatest(int max);
        TestRun TestRunUpdate(TestRun entity);
		/// <summary>
		/// TestCaseTestIssue records link a case to an issue. Besides create, get, update and
		/// delete by id or entity, they can be removed by a case and issue id pair or in bulk for
		/// one case.
		/// </summary>
		TestCaseTestIssue TestCaseTestIssueCreate(TestCaseTestIssue entity);
		void TestCaseTestIssueDelete(int id);
		void TestCaseTestIssueDelete(TestCaseTestIssue entity);
		/// <summary>
		/// Removes a mapping between a test case and a Test Issue
		/// </summary>
		void TestCaseTestIssueDelete(int caseId, int issueId);
		/// <summary>
		/// Remove multiple Test Issue - Test Case mappings by its issue Ids
		/// </summary>
		void DeleteTestCaseTestIssues(int caseId, string issueIds);
		TestCaseTestIssue TestCaseTestIssueGet(int id);
		List<TestCaseTestIssue> TestCaseTestIssueGetAllByCase(int caseId);
		/// <summary>
		/// These mappings can be listed by plan id as well as by case id.
		/// </summary>
		List<TestCaseTestIssue> TestCaseTestIssueGetAllByPlan(int planId);
		List<TestCaseTestIssue> TestCaseTestIssueGetAll();
		List<TestCaseTestIssue> TestCaseTestIssueGetLatest(int max);
		TestCaseTestIssue TestCaseTestIssueUpdate(TestCaseTestIssue entity);

        // Test Plan-Test Case Mappings
        
		TestPlanTestCase TestPlanTestCaseMappingCreate(TestPlanTestCase mapping);
        /// <summary>
        /// Plan-to-case mappings follow the same pattern, and also offer a delete by plan and case
        /// id pair and a bulk delete of every case mapping for one plan.
        /// </summary>
        TestPlanTestCase TestPlanTestCaseMappingGet(int id);
		/// <summary>
		/// Returns the mapping records for a plan, while GetPlanCases returns the case issues
		/// themselves.
		/// </summary>
		List<TestPlanTestCase> GetTestPlanTestCaseMappings(int planId);
		TestPlanTestCase TestPlanTestCaseMappingUpdate(TestPlanTestCase mapping);
        void TestPlanTestCaseMappingDelete(TestPlanTestCase mapping);
        void TestPlanTestCaseMappingDelete(int id);
        /// <summary>
        /// Remove mapping of a case from a plan
        /// </summary>
        void TestPlanTestCaseMappingDelete(int planId, int caseId);
		/// <summary>
		/// Remove all mappings of any cases with a plan
		/// </summary>
		void DeleteTestPlanTestCaseMappings(int planId);

		/// <summary>
		/// Steps belong to a case: GetTestCaseSteps and both order moves are keyed by case id.
		/// </summary>
		TestCaseStep TestCaseStepCreate(TestCaseStep step);
		TestCaseStep TestCaseStepGet(int stepId);
		List<TestCaseStep> GetTestCaseSteps(int caseId);
		/// <summary>
		/// Takes a project id in addition to the plan id, unlike the per-case GetTestCaseSteps.
		/// </summary>
		List<TestCaseStep> GetTestPlanCaseSteps(int planId, int projectId);
		TestCaseStep TestCaseStepUpdate(TestCaseStep step);
		void TestCaseStepDelete(TestCaseStep step);
		/// <summary>
		/// Each order move takes the case id alongside the step id, so a step's position is set
		/// relative to the other steps of that case.
		/// </summary>
		void MoveTestCaseStepOrderUp(int stepId, int caseId);
		void MoveTestCaseStepOrderDown(int stepId, int caseId);

		/// <summary>
		/// TestRunCase records map a case into a run. The two-argument TestRunCaseGet finds one by
		/// its run and case ids instead of by its own id.
		/// </summary>
		TestRunCase TestRunCaseCreate(TestRunCase runCase);
		TestRunCase TestRunCaseGet(int id);
        
		/// <summary>
        /// Get a test run - test case mapping
        /// </summary>
		TestRunCase TestRunCaseGet(int runId, int caseId);
		List<TestRunCase> GetTestRunCases(int runId);
		TestRunCase TestRunCaseUpdate(TestRunCase runCase);
        void TestRunCaseDelete(TestRunCase runCase);
        void TestRunCaseDelete(int id);

		TestRunStep TestRunStepCreate(TestRunStep step);
		TestRunStep TestRunStepGet(int id);
		/// <summary>
		/// Finds a run step by its run id and case step id, as opposed to TestRunStepGet, which
		/// takes the run step's own id.
		/// </summary>
		TestRunStep GetTestRunStep(int runId, int caseStepId);
		List<TestRunStep> GetTestRunSteps(int runId);
		/// <summary>
		/// Keyed by case id rather than run id. GetCaseRuns has the same parameter and the same
		/// return type.
		/// </summary>
		List<TestRunStep> GetTestCaseRunSteps(int caseId);
		TestRunStep TestRunStepUpdate(TestRunStep step);
        void TestRunStepDelete(TestRunStep step);
        void TestRunStepDelete(int id);

        /// <summary>
        /// Time logs are listed per run, and GetProjectTestRunTimeLogs also lists them by project
        /// id.
        /// </summary>
        TestRunTimeLog TestRunTimeLogCreate(TestRunTimeLog time);
        TestRunTimeLog TestRunTimeLogGet(int id);
        List<TestRunTimeLog> GetTestRunTimeLogs(int runId);
        List<TestRunTimeLog> GetProjectTestRunTimeLogs(int projectId);
        TestRunTimeLog TestRunTimeLogUpdate(TestRunTimeLog log);
        void TestRunTimeLogDelete(TestRunTimeLog log);
        void TestRunTimeLogDelete(int id);

        /// <summary>
        /// History entries can be read by plan, case, case step and run.
        /// </summary>
        TestHistory CreateTestHistory(TestHistory history);

        TestHistory GetTestHistory(int id);
        List<TestHistory> GetTestPlanHistory(int planId);
        List<TestHistory> GetTestCaseHistory(int caseId);
        /// <summary>
        /// Needs both the case id and the step id.
        /// </summary>
        List<TestHistory> GetTestCaseStepHistory(int caseId, int stepId);
        List<TestHistory> GetTestRunHistory(int runId);

        /// <summary>
        /// Attachments can be read singly by id or listed per plan, case, run, run step or case
        /// step.
        /// </summary>
        TestAttachment CreateTestAttachment(TestAttachment attachment);
        /// <summary>
        /// Each attachment getter takes an includeData flag, which the caller passes to choose
        /// whether the attachment data comes with the result.
        /// </summary>
        TestAttachment GetTestAttachment(int id, bool includeData);
        List<TestAttachment> GetTestPlanAttachments(int planId, bool includeData);
        List<TestAttachment> GetTestCaseAttachments(int caseId, bool includeData);
        List<TestAttachment> GetTestRunAttachments(int runId, bool includeData);
        /// <summary>
        /// Run step attachments are found by run id and step id together.
        /// </summary>
        List<TestAttachment> GetTestRunStepAttachments(int runId, int stepId, bool includeData);
        List<TestAttachment> GetTestStepAttachments(int stepId, bool includeData);
        void DeleteTestAttachment(TestAttachment attachment);
        void DeleteTestAttachment(int id);

        /// <summary>
        /// Custom field data is read per plan, case, case step, run and run step. Each level offers
        /// a list of all values, a single value by custom field id, and an attachment value by
        /// custom field id.
        /// </summary>
        List<TestCustomFieldData> GetCustomFieldDataForTestPlan(int planId);
        TestCustomFieldData GetCustomFieldDataForTestPlan(int planId, int customFieldId);
        TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestPlan(int planId, int customFieldId);
        List<TestCustomFieldData> GetCustomFieldDataForTestCase(int caseId);
        TestCustomFieldData GetCustomFieldDataForTestCase(int caseId, int customFieldId);
        TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestCase(int caseId, int customFieldId);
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
        /// Accepts the abstract data type and returns a TestCustomFieldData.
        /// </summary>
        TestCustomFieldData GetCustomFieldData(AbstractTestCustomFieldData data);
        /// <summary>
        /// Overloaded by data type: plain custom field values and attachment custom field values
        /// are saved through separate overloads, and each returns the same type it was given.
        /// </summary>
        TestCustomFieldData SaveCustomFieldData(TestCustomFieldData data);
        TestAttachmentCustomFieldData SaveCustomFieldData(TestAttachmentCustomFieldData data);
		/// <summary>
		/// Returns IEnumerable rather than List, so callers that need indexing or a count must
		/// materialize it first.
		/// </summary>
		IEnumerable<TestRunStep> CaseStepGetLatestSteps(int caseId);
		/// <summary>
		/// The nullable bool gives callers three outcomes to handle: true, false and null. The
		/// planId parameter is nullable, so it may be left out.
		/// </summary>
		bool? GetCaseLastRunStatus(int caseId, int? planId);
		/// <summary>
		/// Returns the TestCaseTestIssue mapping records for an issue id, whereas GetIssueCases
		/// returns the case issues.
		/// </summary>
		List<TestCaseTestIssue> GetCasesContainingIssue(int issueId);
	}
}
