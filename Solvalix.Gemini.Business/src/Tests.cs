/*
 * Business-layer facade for test plans, cases, runs, steps, time logs, history, attachments and
 * custom-field data, all stored through one ITestRepository. Plans and cases are handled as Issue
 * records, and the links, runs and steps have their own entity types. Every public method except
 * TestCaseStepCreate forwards its arguments unchanged to the repository method of the same name
 * and returns that result. So lookups, cascading deletes and not-found behaviour are decided in
 * the repository. TestCaseStepCreate first reads the case's current steps and assigns the new
 * step's order before saving.
 */
using Solvalix.Foundation.Business;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Gemini.Mailer;
using Microsoft.Exchange.WebServices.Data;
using System.Collections.Generic;
using System.Linq;

namespace Solvalix.Gemini.Business
{
    /// <summary>
    /// Issue is the entity type argument given to BaseBusiness. Every other entity type below is
    /// reached only through explicit ITestRepository calls.
    /// </summary>
    public class Tests : BaseBusiness<Issue, ITestRepository, UserContext>, ITests
    {
        /// <summary>
        /// Both dependencies go to the base constructor and nothing is stored here. Every method
        /// reaches the store through the inherited Repository property.
        /// </summary>
        public Tests(ITestRepository repository, UserContext userContext) : base(repository, userContext) { }

        
        /// <summary>
        /// Goes from one case to the plans it belongs to. GetPlanCases goes the other way, from a
        /// plan to its cases.
        /// </summary>
        public List<Issue> GetCasePlans(int caseId)
        {
            return Repository.GetCasePlans(caseId);
        }

        
        /// <summary>
        /// Goes from an issue to the cases linked to it. GetCaseIssues goes from a case to its
        /// issues, and GetCasesContainingIssue returns the link records rather than the cases.
        /// </summary>
        public List<Issue> GetIssueCases(int issueId)
        {
            return Repository.GetIssueCases(issueId);
        }
        
        public List<Issue> GetPlanCases(int planId)
        {
            return Repository.GetPlanCases(planId);
        }

        
        /// <summary>
        /// The id and entity overloads both forward unchanged, so the choice depends only on
        /// whether the caller already holds the loaded Issue.
        /// </summary>
        public void TestCaseDelete(int id)
        {
            Repository.TestCaseDelete(id);
        }

        public void TestCaseDelete(Issue entity)
        {
            Repository.TestCaseDelete(entity);
        }

        
        /// <summary>
        /// Plans can only be deleted by id. What happens to the plan's mappings, runs or steps is
        /// left entirely to the repository. DeleteTestPlanTestCaseMappings is the explicit way to
        /// clear mappings.
        /// </summary>
        public void TestPlanDelete(int id)
        {
            Repository.TestPlanDelete(id);
        }


        
        /// <summary>
        /// Returns the cases of a run as Issue records. GetTestRunCases returns the per-run
        /// TestRunCase records instead.
        /// </summary>
        public List<Issue> GetRunCases(int runId)
        {
            return Repository.GetRunCases(runId);
        }

        
        /// <summary>
        /// Despite the name, this yields TestRunStep records for the case. GetPlanRuns is the
        /// method that returns TestRun objects.
        /// </summary>
        public List<TestRunStep> GetCaseRuns(int caseId)
        {
            return Repository.GetCaseRuns(caseId);
        }

        
        public List<TestRun> GetPlanRuns(int planId)
        {
            return Repository.GetPlanRuns(planId);
        }

        
        /// <summary>
        /// Returns the repository's result rather than the argument, so callers should keep the
        /// returned reference.
        /// </summary>
        public TestRun TestRunCreate(TestRun entity)
        {
            return Repository.TestRunCreate(entity);
        }

        
        public void TestRunDelete(int id)
        {
            Repository.TestRunDelete(id);
        }

        /// <summary>
        /// Entity overload of the id-based delete above, forwarded in the same way.
        /// </summary>
        public void TestRunDelete(TestRun entity)
        {
            Repository.TestRunDelete(entity);
        }

        
        public TestRun TestRunGet(int id)
        {
            return Repository.TestRunGet(id);
        }

        
        public List<TestRun> TestRunGetAll()
        {
            return Repository.TestRunGetAll();
        }

        
        /// <summary>
        /// max goes to the repository unchanged. Zero or negative values get no checking at this
        /// layer.
        /// </summary>
        public List<TestRun> TestRunGetLatest(int max)
        {
            return Repository.TestRunGetLatest(max);
        }

        
        public TestRun TestRunUpdate(TestRun entity)
        {
            return Repository.TestRunUpdate(entity);
        }


        
        /// <summary>
        /// Issues linked at plan level. GetCaseIssues below is the case-level counterpart.
        /// </summary>
        public List<Issue> GetPlanIssues(int planId)
        {
            return Repository.GetPlanIssues(planId);
        }

        
        public List<Issue> GetCaseIssues(int caseId)
        {
            return Repository.GetCaseIssues(caseId);
        }

        
        /// <summary>
        /// Creates one case-to-issue link record and returns whatever the repository hands back.
        /// </summary>
        public TestCaseTestIssue TestCaseTestIssueCreate(TestCaseTestIssue entity)
        {
            return Repository.TestCaseTestIssueCreate(entity);
        }

        
        public void TestCaseTestIssueDelete(int id)
        {
            Repository.TestCaseTestIssueDelete(id);
        }

        /// <summary>
        /// Removes a link by its case and issue pair, for callers that lack the link's own id.
        /// </summary>
        public void TestCaseTestIssueDelete(int caseId, int issueId)
        {
            Repository.TestCaseTestIssueDelete(caseId, issueId);
        }

        public void TestCaseTestIssueDelete(TestCaseTestIssue entity)
        {
            Repository.TestCaseTestIssueDelete(entity);
        }

        
        /// <summary>
        /// issueIds is a single string handed to the repository as-is. No splitting or validation
        /// happens here, so its format is whatever the repository expects.
        /// </summary>
        public void DeleteTestCaseTestIssues(int caseId, string issueIds)
        {
            Repository.DeleteTestCaseTestIssues(caseId, issueIds);
        }

        
        public TestCaseTestIssue TestCaseTestIssueGet(int id)
        {
            return Repository.TestCaseTestIssueGet(id);
        }

        
        /// <summary>
        /// Link records can be listed per case or per plan; the plan variant spans all of that
        /// plan's cases as the repository resolves them.
        /// </summary>
        public List<TestCaseTestIssue> TestCaseTestIssueGetAllByCase(int caseId)
        {
            return Repository.TestCaseTestIssueGetAllByCase(caseId);
        }

        
        public List<TestCaseTestIssue> TestCaseTestIssueGetAllByPlan(int planId)
        {
            return Repository.TestCaseTestIssueGetAllByPlan(planId);
        }

        
        public List<TestCaseTestIssue> TestCaseTestIssueGetAll()
        {
            return Repository.TestCaseTestIssueGetAll();
        }

        
        public List<TestCaseTestIssue> TestCaseTestIssueGetLatest(int max)
        {
            return Repository.TestCaseTestIssueGetLatest(max);
        }

        
        public TestCaseTestIssue TestCaseTestIssueUpdate(TestCaseTestIssue entity)
        {
            return Repository.TestCaseTestIssueUpdate(entity);
        }


        
        /// <summary>
        /// Creates the plan-to-case mapping record, which is what GetPlanCases and GetCasePlans
        /// depend on.
        /// </summary>
        public TestPlanTestCase TestPlanTestCaseMappingCreate(TestPlanTestCase mapping)
        {
            return Repository.TestPlanTestCaseMappingCreate(mapping);
        }

        
        public TestPlanTestCase TestPlanTestCaseMappingGet(int id)
        {
            return Repository.TestPlanTestCaseMappingGet(id);
        }


        
        /// <summary>
        /// Returns the mapping records themselves, not the cases. GetPlanCases is the call that
        /// yields Issue objects.
        /// </summary>
        public List<TestPlanTestCase> GetTestPlanTestCaseMappings(int planId)
        {
            return Repository.GetTestPlanTestCaseMappings(planId);
        }

        
        public TestPlanTestCase TestPlanTestCaseMappingUpdate(TestPlanTestCase mapping)
        {
            return Repository.TestPlanTestCaseMappingUpdate(mapping);
        }


        
        public void TestPlanTestCaseMappingDelete(TestPlanTestCase mapping)
        {
            Repository.TestPlanTestCaseMappingDelete(mapping);
        }

        
        public void TestPlanTestCaseMappingDelete(int id)
        {
            Repository.TestPlanTestCaseMappingDelete(id);
        }

        /// <summary>
        /// Removes a single mapping by its plan and case pair. DeleteTestPlanTestCaseMappings below
        /// clears every mapping of one plan in one call.
        /// </summary>
        public void TestPlanTestCaseMappingDelete(int planId, int caseId)
        {
            Repository.TestPlanTestCaseMappingDelete(planId, caseId);
        }

        
        public void DeleteTestPlanTestCaseMappings(int planId)
        {
            Repository.DeleteTestPlanTestCaseMappings(planId);
        }


        
        /// <summary>
        /// Any StepOrder the caller set is overwritten, so new steps are always appended after the
        /// case's current highest order. Use MoveTestCaseStepOrderUp or MoveTestCaseStepOrderDown
        /// to change the position afterwards.
        /// </summary>
        public TestCaseStep TestCaseStepCreate(TestCaseStep step)
        {
            // Reads the existing steps of the same case the new step names through TestCaseId, so
            // that id must be set before calling.
            var steps = Repository.GetTestCaseSteps(step.TestCaseId);

            // Takes the largest StepOrder rather than the count, so gaps from deleted steps don't
            // cause clashes. For example, orders 1, 2 and 5 give 5. An empty list gives the type's
            // default, which for an integer order is 0.
            var lastOrder = steps.OrderByDescending(s => s.StepOrder).Select(s => s.StepOrder).FirstOrDefault();

            // With the example orders 1, 2 and 5, the new step gets 6. With no existing steps and
            // an integer order, it gets 1.
            step.StepOrder = lastOrder + 1;

            return Repository.TestCaseStepCreate(step);
        }

        
        public TestCaseStep TestCaseStepGet(int stepId)
        {
            return Repository.TestCaseStepGet(stepId);
        }
        
        public List<TestCaseStep> GetTestCaseSteps(int caseId)
        {
            return Repository.GetTestCaseSteps(caseId);
        }

        
        /// <summary>
        /// projectId is forwarded alongside planId. This layer doesn't check that the plan belongs
        /// to that project.
        /// </summary>
        public List<TestCaseStep> GetTestPlanCaseSteps(int planId, int projectId)
        {
            return Repository.GetTestPlanCaseSteps(planId,projectId);
        }


        
        /// <summary>
        /// Takes a list of steps instead of an id. The returned list comes entirely from the
        /// repository.
        /// </summary>
        public List<TestCaseStep> GetAllSteps(List<TestCaseStep> steps)
        {
            return Repository.GetAllSteps(steps);
        }

        
        public TestCaseStep TestCaseStepUpdate(TestCaseStep step)
        {
            return Repository.TestCaseStepUpdate(step);
        }

        public void TestCaseStepDelete(TestCaseStep step)
        {
             Repository.TestCaseStepDelete(step);
        }

        /// <summary>
        /// The reorder runs in the repository with both the step and case ids. No check for a first
        /// step moving up happens here.
        /// </summary>
        public void MoveTestCaseStepOrderUp(int stepId, int caseId)
        {
            Repository.MoveTestCaseStepOrderUp(stepId, caseId);
        }

        
        /// <summary>
        /// Mirror of the move-up call. Any bound handling for the last step is left to the
        /// repository.
        /// </summary>
        public void MoveTestCaseStepOrderDown(int stepId, int caseId)
        {
            Repository.MoveTestCaseStepOrderDown(stepId, caseId);
        }



        
        public TestRunCase TestRunCaseCreate(TestRunCase runCase)
        {
            return Repository.TestRunCaseCreate(runCase);
        }

        
        public TestRunCase TestRunCaseGet(int id)
        {
            return Repository.TestRunCaseGet(id);
        }

        
        /// <summary>
        /// Finds the run-case record by its run and case pair instead of its own id.
        /// </summary>
        public TestRunCase TestRunCaseGet(int runId, int caseId)
        {
            return Repository.TestRunCaseGet(runId, caseId);
        }

        
        public List<TestRunCase> GetTestRunCases(int runId)
        {
            return Repository.GetTestRunCases(runId);
        }

        
        public TestRunCase TestRunCaseUpdate(TestRunCase runCase)
        {
            return Repository.TestRunCaseUpdate(runCase);
        }

        
        public void TestRunCaseDelete(TestRunCase runCase)
        {
            Repository.TestRunCaseDelete(runCase);
        }

        public void TestRunCaseDelete(int id)
        {
            Repository.TestRunCaseDelete(id);
        }


        
        public TestRunStep TestRunStepCreate(TestRunStep step)
        {
            return Repository.TestRunStepCreate(step);
        }

        
        public TestRunStep TestRunStepGet(int id)
        {
            return Repository.TestRunStepGet(id);
        }

        
        /// <summary>
        /// Finds a run step by run id and the case step it executes, tying a test case step to its
        /// result in one run.
        /// </summary>
        public TestRunStep GetTestRunStep(int runId, int caseStepId)
        {
            return Repository.GetTestRunStep(runId, caseStepId);
        }

        
        public List<TestRunStep> GetTestRunSteps(int runId)
        {
            return Repository.GetTestRunSteps(runId);
        }

        
        /// <summary>
        /// Per-case run steps across runs, unlike GetTestRunSteps, which is limited to one run.
        /// </summary>
        public List<TestRunStep> GetTestCaseRunSteps(int caseId)
        {
            return Repository.GetTestCaseRunSteps(caseId);
        }

        
        public TestRunStep TestRunStepUpdate(TestRunStep step)
        {
            return Repository.TestRunStepUpdate(step);
        }

        
        public void TestRunStepDelete(TestRunStep step)
        {
            Repository.TestRunStepDelete(step);
        }

        public void TestRunStepDelete(int id)
        {
            Repository.TestRunStepDelete(id);
        }


        
        public TestRunTimeLog TestRunTimeLogCreate(TestRunTimeLog time)
        {
            return Repository.TestRunTimeLogCreate(time);
        }

        
        public TestRunTimeLog TestRunTimeLogGet(int id)
        {
            return Repository.TestRunTimeLogGet(id);
        }

        
        public List<TestRunTimeLog> GetTestRunTimeLogs(int runId)
        {
            return Repository.GetTestRunTimeLogs(runId);
        }
        
        /// <summary>
        /// Project-wide time logs. The run-level query above is limited to one run.
        /// </summary>
        public List<TestRunTimeLog> GetProjectTestRunTimeLogs(int projectId)
        {
            return Repository.GetProjectTestRunTimeLogs(projectId);
        }

        
        public TestRunTimeLog TestRunTimeLogUpdate(TestRunTimeLog log)
        {
            return Repository.TestRunTimeLogUpdate(log);
        }

        
        public void TestRunTimeLogDelete(TestRunTimeLog log)
        {
            Repository.TestRunTimeLogDelete(log);
        }

        public void TestRunTimeLogDelete(int id)
        {
            Repository.TestRunTimeLogDelete(id);
        }


        
        /// <summary>
        /// History entries are created explicitly by callers; no method here writes history as a
        /// side effect of the other operations.
        /// </summary>
        public TestHistory CreateTestHistory(TestHistory history)
        {
            return Repository.CreateTestHistory(history);
        }

        
        public TestHistory GetTestHistory(int id)
        {
            return Repository.GetTestHistory(id);
        }

        
        public List<TestHistory> GetTestPlanHistory(int planId)
        {
            return Repository.GetTestPlanHistory(planId);
        }

        
        public List<TestHistory> GetTestCaseHistory(int caseId)
        {
            return Repository.GetTestCaseHistory(caseId);
        }

        
        /// <summary>
        /// Step history needs both the case id and the step id.
        /// </summary>
        public List<TestHistory> GetTestCaseStepHistory(int caseId, int stepId)
        {
            return Repository.GetTestCaseStepHistory(caseId, stepId);
        }

        
        public List<TestHistory> GetTestRunHistory(int runId)
        {
            return Repository.GetTestRunHistory(runId);
        }


        
        public TestAttachment CreateTestAttachment(TestAttachment attachment)
        {
            return Repository.CreateTestAttachment(attachment);
        }

        
        /// <summary>
        /// The includeData flag goes unchanged to every attachment query below, so the repository
        /// alone decides what loading the data involves.
        /// </summary>
        public TestAttachment GetTestAttachment(int id, bool includeData)
        {
            return Repository.GetTestAttachment(id, includeData);
        }

        
        public List<TestAttachment> GetTestPlanAttachments(int planId, bool includeData)
        {
            return Repository.GetTestPlanAttachments(planId, includeData);
        }

        
        public List<TestAttachment> GetTestCaseAttachments(int caseId, bool includeData)
        {
            return Repository.GetTestCaseAttachments(caseId, includeData);
        }

        
        public List<TestAttachment> GetTestRunAttachments(int runId, bool includeData)
        {
            return Repository.GetTestRunAttachments(runId, includeData);
        }

        
        /// <summary>
        /// Run-step attachments are keyed by run and step together. GetTestStepAttachments uses the
        /// step id alone.
        /// </summary>
        public List<TestAttachment> GetTestRunStepAttachments(int runId, int stepId, bool includeData)
        {
            return Repository.GetTestRunStepAttachments(runId, stepId, includeData);
        }

        
        public List<TestAttachment> GetTestStepAttachments(int stepId, bool includeData)
        {
            return Repository.GetTestStepAttachments(stepId, includeData);
        }

        
        public void DeleteTestAttachment(TestAttachment attachment)
        {
            Repository.DeleteTestAttachment(attachment);
        }

        public void DeleteTestAttachment(int id)
        {
            Repository.DeleteTestAttachment(id);
        }

        /// <summary>
        /// Each target (plan, case, case step, run, run step) has three lookups: all values for the
        /// target, one value by custom field id, and an attachment-type value by custom field id.
        /// </summary>
        public List<TestCustomFieldData> GetCustomFieldDataForTestPlan(int planId)
        {
            return Repository.GetCustomFieldDataForTestPlan(planId);
        }

        public TestCustomFieldData GetCustomFieldDataForTestPlan(int planId, int customFieldId)
        {
            return Repository.GetCustomFieldDataForTestPlan(planId, customFieldId);
        }

        public TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestPlan(int planId, int customFieldId)
        {
            return Repository.GetAttachmentCustomFieldDataForTestPlan(planId, customFieldId);
        }

        public List<TestCustomFieldData> GetCustomFieldDataForTestCase(int caseId)
        {
            return Repository.GetCustomFieldDataForTestCase(caseId);
        }

        public TestCustomFieldData GetCustomFieldDataForTestCase(int caseId, int customFieldId)
        {
            return Repository.GetCustomFieldDataForTestCase(caseId, customFieldId);
        }

        public TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestCase(int caseId, int customFieldId)
        {
            return Repository.GetAttachmentCustomFieldDataForTestCase(caseId, customFieldId);
        }

        public List<TestCustomFieldData> GetCustomFieldDataForTestCaseStep(int caseId, int stepId)
        {
            return Repository.GetCustomFieldDataForTestCaseStep(caseId, stepId);
        }

        public TestCustomFieldData GetCustomFieldDataForTestCaseStep(int caseId, int stepId, int customFieldId)
        {
            return Repository.GetCustomFieldDataForTestCaseStep(caseId, stepId, customFieldId);
        }

        public TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestCaseStep(int caseId, int stepId, int customFieldId)
        {
            return Repository.GetAttachmentCustomFieldDataForTestCaseStep(caseId, stepId, customFieldId);
        }

        public List<TestCustomFieldData> GetCustomFieldDataForTestRun(int runId)
        {
            return Repository.GetCustomFieldDataForTestRun(runId);
        }

        public TestCustomFieldData GetCustomFieldDataForTestRun(int runId, int customFieldId)
        {
            return Repository.GetCustomFieldDataForTestRun(runId, customFieldId);
        }

        public TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestRun(int runId, int customFieldId)
        {
            return Repository.GetAttachmentCustomFieldDataForTestRun(runId, customFieldId);
        }

        public List<TestCustomFieldData> GetCustomFieldDataForTestRunStep(int runId, int stepId)
        {
            return Repository.GetCustomFieldDataForTestRunStep(runId, stepId);
        }

        public TestCustomFieldData GetCustomFieldDataForTestRunStep(int runId, int stepId, int customFieldId)
        {
            return Repository.GetCustomFieldDataForTestRunStep(runId, stepId, customFieldId);
        }

        public TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestRunStep(int runId, int stepId, int customFieldId)
        {
            return Repository.GetAttachmentCustomFieldDataForTestRunStep(runId, stepId, customFieldId);
        }

        /// <summary>
        /// Takes the abstract base type, so one call works for a field value of any target level.
        /// </summary>
        public TestCustomFieldData GetCustomFieldData(AbstractTestCustomFieldData data)
        {
            return Repository.GetCustomFieldData(data);
        }

        /// <summary>
        /// Overloads are picked by the argument's static type: plain field data goes through this
        /// one, and attachment field data through the next.
        /// </summary>
        public TestCustomFieldData SaveCustomFieldData(TestCustomFieldData data)
        {
            return Repository.SaveCustomFieldData(data);
        }

        public TestAttachmentCustomFieldData SaveCustomFieldData(TestAttachmentCustomFieldData data)
        {
            return Repository.SaveCustomFieldData(data);
        }

        /// <summary>
        /// Returns an IEnumerable rather than a List, so the enumeration behaviour depends on what
        /// the repository returns.
        /// </summary>
        public IEnumerable<TestRunStep> CaseStepGetLatestSteps(int caseId) => Repository.CaseStepGetLatestSteps(caseId);

        /// <summary>
        /// Both the nullable planId and the nullable bool result pass through unchanged, so callers
        /// must handle a null status.
        /// </summary>
        public bool? GetCaseLastRunStatus(int caseId, int? planId) => Repository.GetCaseLastRunStatus(caseId, planId);


        
        /// <summary>
        /// Returns the case-to-issue link records for an issue, not the cases themselves.
        /// </summary>
        public List<TestCaseTestIssue> GetCasesContainingIssue(int issueId)
        {
            return Repository.GetCasesContainingIssue(issueId);
        }
    }
}
