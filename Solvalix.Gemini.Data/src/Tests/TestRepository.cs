/*
 * Stores and queries testing data: test plans and test cases, both kept as Issue rows, together
 * with plan-case and case-issue links, case steps, runs, run cases, run steps, time logs, history,
 * attachments and custom field values. The class extends the Issue repository and builds one
 * RepositoryImpl per other entity type, each given the same Context in the constructor, so plain
 * create, get, update and delete calls forward to the matching helper. Relationship reads are HQL
 * joins over the link entities. Cascading deletes run several bulk deletes on the shared Session
 * in a fixed order and then flush. Custom field saves first look up an existing row by whichever
 * scope ids are set, so they update that row rather than adding a second one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;

namespace Solvalix.Gemini.Data.Tests
{
    /// <summary>
    /// Implements ITestRepository on top of the Issue repository. The inherited Find and Session
    /// are used directly for plan lookups, raw SQL and bulk deletes, while the fields below handle
    /// the other entity types.
    /// </summary>
    public class TestRepository : Repository<Issue, UserContext>, ITestRepository
    {
        /// <summary>
        /// One typed helper per entity, so each call can use the typed Save, Get, FindAll and Find
        /// of its own entity; this one reads Issue rows that act as test cases.
        /// </summary>
        private RepositoryImpl<Issue, UserContext> _testCaseRepository;
        private RepositoryImpl<TestRun, UserContext> _testRunRepository;
        private RepositoryImpl<TestCaseTestIssue, UserContext> _testCaseIssueRepository;
        private RepositoryImpl<TestPlanTestCase, UserContext> _testPlanTestCaseRepository;
        private RepositoryImpl<TestCaseStep, UserContext> _testCaseStepRepository;
        private RepositoryImpl<TestRunCase, UserContext> _testRunCaseRepository;
        private RepositoryImpl<TestRunStep, UserContext> _testRunStepRepository;
        private RepositoryImpl<TestRunTimeLog, UserContext> _testRunTimeLogRepository;
        private RepositoryImpl<TestHistory, UserContext> _testHistoryRepository;
        private RepositoryImpl<TestAttachment, UserContext> _testAttachmentRepository;
        private RepositoryImpl<TestCustomFieldData, UserContext> _testCustomFieldDataRepository;
        /// <summary>
        /// Holds custom field values that belong to attachments. Its lookups mirror those of the
        /// plain custom field helper above.
        /// </summary>
        private RepositoryImpl<TestAttachmentCustomFieldData, UserContext> _testAttachmentCustomFieldDataRepository;

        public TestRepository()
        {
            // Each helper is created empty here and only becomes usable once the shared Context is
            // assigned below.
            _testCaseRepository = new RepositoryImpl<Issue, UserContext>();
            _testRunRepository = new RepositoryImpl<TestRun, UserContext>();
            _testCaseIssueRepository = new RepositoryImpl<TestCaseTestIssue, UserContext>();
            _testPlanTestCaseRepository = new RepositoryImpl<TestPlanTestCase, UserContext>();
            _testCaseStepRepository = new RepositoryImpl<TestCaseStep, UserContext>();
            _testRunCaseRepository = new RepositoryImpl<TestRunCase, UserContext>();
            _testRunStepRepository = new RepositoryImpl<TestRunStep, UserContext>();
            _testRunTimeLogRepository = new RepositoryImpl<TestRunTimeLog, UserContext>();
            _testHistoryRepository = new RepositoryImpl<TestHistory, UserContext>();
            _testAttachmentRepository = new RepositoryImpl<TestAttachment, UserContext>();
            _testCustomFieldDataRepository = new RepositoryImpl<TestCustomFieldData, UserContext>();
            _testAttachmentCustomFieldDataRepository = new RepositoryImpl<TestAttachmentCustomFieldData, UserContext>();

            // The chained assignment gives every helper the base repository's Context, so all
            // entity types work through the same context as the Issue queries.
            _testCaseRepository.Context = _testRunRepository.Context = _testCaseIssueRepository.Context = _testPlanTestCaseRepository.Context =
                _testCaseStepRepository.Context = _testRunCaseRepository.Context = _testRunStepRepository.Context = _testRunTimeLogRepository.Context =
                _testHistoryRepository.Context = _testAttachmentRepository.Context = _testCustomFieldDataRepository.Context =
                _testAttachmentCustomFieldDataRepository.Context = Context;
        }

        /// <summary>
        /// Plans are Issue rows joined through TestPlanTestCase on TestPlanId, so this returns
        /// every plan that lists the case, ordered by plan id. It uses the inherited Find because
        /// the result type is Issue.
        /// </summary>
        public List<Issue> GetCasePlans(int caseId)
        {
            return Find(string.Format("SELECT p from Issue p, TestPlanTestCase tpc WHERE tpc.TestCaseId = {0} AND tpc.TestPlanId = p.Id ORDER BY p.Id", caseId));
        }

        public List<Issue> GetIssueCases(int issueId)
        {
            // Follows TestCaseTestIssue from the linked issue back to its test cases, ordered by
            // case id.
            return _testCaseRepository.Find(string.Format("SELECT c from Issue c, TestCaseTestIssue i WHERE i.IssueId = {0} AND c.Id = i.TestCaseId ORDER BY c.Id", issueId));
        }

        public List<Issue> GetPlanCases(int planId)
        {
            // Unlike the other case lookups, this one is sorted by the case's position in the plan
            // (TestCaseOrder), not by id.
            return _testCaseRepository.Find(string.Format("SELECT c from Issue c, TestPlanTestCase tpc WHERE tpc.TestPlanId = {0} AND tpc.TestCaseId = c.Id ORDER BY tpc.TestCaseOrder", planId));
        }

        public List<Issue> GetRunCases(int runId)
        {
            // Returns the cases attached to a run through TestRunCase rows, ordered by case id.
            return _testCaseRepository.Find(string.Format("SELECT c from Issue c, TestRunCase trc WHERE trc.TestRunId = {0} AND trc.TestCaseId = c.Id ORDER BY c.Id", runId));
        }

        public override void Delete(int id)
        {
        }

        public override void Delete(Issue issue)
        {
            Delete(issue.Id);
        }

        public void TestCaseDelete(int id)
        {
            // Everything below runs on one session and is written out by the single Flush at the
            // end.
            var session = this.Session;

            // Collects the ids of every run that contains the case before any rows are removed,
            // because the empty-run check needs the run-case rows to still exist.
            var existRun = session.CreateSQLQuery(string.Format("select r.testrunid from gemini_testing_run_cases r where r.testcaseid={0}", id)).List<int>();

            //select id
            IList<int> existEmptyRun = new List<int>();

            // Skipping the second query when the list is empty also avoids building an "in ()"
            // clause with nothing inside.
            if (existRun.Count > 0)
            {
                // Groups the run-case rows of those runs by run. A run whose only case is this one
                // yields its id, and any other run yields 0. Example: case 7 sits in run 3 alone
                // and in run 4 with case 8, which gives [3, 0].
                existEmptyRun = session.CreateSQLQuery(string.Format("select CASE WHEN COUNT(testrunid) = 1 then testrunid ELSE 0 END from gemini_testing_run_cases where testrunid in ({0}) group by testrunid", string.Join(",", existRun))).List<int>();
            }

            //delete mapping from plans
            session.Delete(string.Format("from x in class Solvalix.Gemini.Commons.Entity.TestPlanTestCase where x.TestCaseId = {0} ", id));
            //delete run steps
            session.Delete(string.Format("from x in class Solvalix.Gemini.Commons.Entity.TestRunStep where x.TestCaseId = {0} ", id));
            //delete steps
            session.Delete(string.Format("from x in class Solvalix.Gemini.Commons.Entity.TestCaseStep where x.TestCaseId = {0} ", id));
            //delete issues
            session.Delete(string.Format("from x in class Solvalix.Gemini.Commons.Entity.TestCaseTestIssue where x.TestCaseId = {0} ", id));
            //delete runs
            session.Delete(string.Format("from x in class Solvalix.Gemini.Commons.Entity.TestRunCase where x.TestCaseId = {0} ", id));

            // delete empty runs
            foreach (int runId in existEmptyRun)
            {
                // Zero marks a run that still holds other cases, so only runs that would be left
                // with no cases are deleted. In the example above, run 3 is deleted and run 4 is
                // kept.
                if (runId != 0)
                {
                    session.Delete(string.Format("from x in class Solvalix.Gemini.Commons.Entity.TestRun where x.Id = {0} ", runId));
                }
            }
            session.Flush();
        }

        public void TestCaseDelete(Issue entity)
        {
            // Forwards to the id overload; only the entity's Id is read.
            TestCaseDelete(entity.Id);
        }

        public void TestPlanDelete(int id)
        {
            var session = this.Session;

            // Removes the plan's case links first. The run-level deletes that follow find their
            // runs through a subquery on TestRun.TestPlanId.
            session.Delete(string.Format("from x in class Solvalix.Gemini.Commons.Entity.TestPlanTestCase where x.TestPlanId = {0} ", id));
            // Run cases, run steps and time logs are deleted before the runs themselves, because
            // each of their subqueries needs the plan's TestRun rows to still exist.
            session.Delete(string.Format("from x in class Solvalix.Gemini.Commons.Entity.TestRunCase where x.TestRunId IN (SELECT r.Id FROM Solvalix.Gemini.Commons.Entity.TestRun r WHERE r.TestPlanId= {0}) ", id));
            session.Delete(string.Format("from x in class Solvalix.Gemini.Commons.Entity.TestRunStep where x.TestRunId IN (SELECT r.Id FROM Solvalix.Gemini.Commons.Entity.TestRun r WHERE r.TestPlanId= {0}) ", id));
            session.Delete(string.Format("from x in class Solvalix.Gemini.Commons.Entity.TestRunTimeLog where x.TestRunId IN (SELECT r.Id FROM Solvalix.Gemini.Commons.Entity.TestRun r WHERE r.TestPlanId= {0}) ", id));
            // The plan's runs go last. Attachments, history and custom field data of those runs
            // are not touched here.
            session.Delete(string.Format("from x in class Solvalix.Gemini.Commons.Entity.TestRun where x.TestPlanId = {0} ", id));


            session.Flush();
        }

        public List<TestRunStep> GetCaseRuns(int caseId)
        {
            // comes as list of [runId, hasPassed]
            var projections = Session.QueryOver<TestRunStep>()
                .Where(s => s.TestCaseId == caseId)
                .SelectList(c => c.SelectGroup(g => g.TestRunId)
                                    .SelectGroup(g => g.HasPassed))
                .OrderBy(c => c.TestRunId).Asc
                .List<object[]>();

            var runs = new List<TestRunStep>(projections.Count);
            foreach (var p in projections)
            {
                // The returned TestRunStep objects are plain carriers: only TestRunId and
                // HasPassed are set, and they are not loaded from the session.
                TestRunStep ts = new TestRunStep();
                ts.TestRunId = (int)p[0];
                // The nullable cast keeps steps that have no recorded result as a null HasPassed.
                ts.HasPassed = (bool?)p[1];

                runs.Add(ts);
            }

            return runs;
        }


        public List<TestRun> GetPlanRuns(int planId)
        {
            // The plan's runs are sorted by Revised ascending, so the most recently revised run
            // comes last.
            return _testRunRepository.FindAll(Order.Asc("Revised"), Restrictions.Eq("TestPlanId", planId));
        }

        public TestRun TestRunCreate(TestRun entity)
        {
            return _testRunRepository.Save(entity);
        }

        public TestRun TestRunGet(int id)
        {
            return _testRunRepository.Get(id);
        }

        public TestRun TestRunUpdate(TestRun entity)
        {
            return _testRunRepository.SaveOrUpdate(entity);
        }

        public void TestRunDelete(int id)
        {
            var session = Session;

            //delete attachments
            session.Delete(string.Format("from x in class Solvalix.Gemini.Commons.Entity.TestAttachment where x.TestRunId = {0} ", id));

            _testRunRepository.Delete(id);
        }

        public void TestRunDelete(TestRun entity)
        {
            TestRunDelete(entity.Id);
        }

        public List<TestRun> TestRunGetAll()
        {
            return _testRunRepository.FindAll();
        }

        public List<TestRun> TestRunGetLatest(int max)
        {
            return _testRunRepository.GetLatest(max);
        }


        public List<Issue> GetPlanIssues(int planId)
        {
            // Builds a fresh Issue helper on the shared Context for this query instead of using
            // the case helper field.
            var issueRepo = new RepositoryImpl<Issue, UserContext>();
            issueRepo.Context = Context;
            // Joins plan links to cases, cases to issue links, and links to issues. There is no
            // DISTINCT, so an issue linked to several cases of the plan comes back once per link.
            return issueRepo.Find(string.Format("SELECT issue from Issue issue, TestCaseTestIssue i, Issue c, TestPlanTestCase tpc WHERE tpc.TestPlanId = {0} AND c.Id = i.TestCaseId  AND tpc.TestCaseId = c.Id AND issue.Id = i.IssueId ORDER BY issue.Id", planId));
        }

        public List<Issue> GetCaseIssues(int caseId)
        {
            var issueRepo = new RepositoryImpl<Issue, UserContext>();
            issueRepo.Context = Context;
            // Returns the issues linked to one case through TestCaseTestIssue, ordered by issue
            // id.
            return issueRepo.Find(string.Format("SELECT issue from Issue issue, TestCaseTestIssue i WHERE i.TestCaseId = {0} AND issue.Id = i.IssueId ORDER BY issue.Id", caseId));
        }

        public List<TestCaseTestIssue> TestCaseTestIssueGetAllByCase(int caseId)
        {
            // Returns the link rows themselves, not the issues, sorted by link id.
            return _testCaseIssueRepository.FindAll(Order.Asc("Id"), Restrictions.Eq("TestCaseId", caseId));
        }

        public List<TestCaseTestIssue> TestCaseTestIssueGetAllByPlan(int planId)
        {
            // Returns the issue links of every case in the plan, sorted by the case's position in
            // the plan. Links of the same case keep no set order among themselves.
            return _testCaseIssueRepository.Find(string.Format("SELECT i from TestCaseTestIssue i, Issue c, TestPlanTestCase tpc WHERE tpc.TestPlanId = {0} AND c.Id = i.TestCaseId  AND tpc.TestCaseId = c.Id ORDER BY tpc.TestCaseOrder", planId));
        }

        public TestCaseTestIssue TestCaseTestIssueCreate(TestCaseTestIssue entity)
        {
            return _testCaseIssueRepository.Save(entity);
        }

        public TestCaseTestIssue TestCaseTestIssueGet(int id)
        {
            return _testCaseIssueRepository.Get(id);
        }

        public TestCaseTestIssue TestCaseTestIssueUpdate(TestCaseTestIssue entity)
        {
            return _testCaseIssueRepository.SaveOrUpdate(entity);
        }

        public void TestCaseTestIssueDelete(int caseId, int issueId)
        {
            // Uses positional parameters typed as Int32, removes every link between this case and
            // this issue, and flushes at once.
            Session.Delete("from Solvalix.Gemini.Commons.Entity.TestCaseTestIssue x where x.TestCaseId = ? and x.IssueId = ?", new object[] { caseId, issueId }, new[] { NHibernateUtil.Int32, NHibernateUtil.Int32 });
            Session.Flush();
        }

        public void TestCaseTestIssueDelete(int id)
        {
            _testCaseIssueRepository.Delete(id);
        }

        public void TestCaseTestIssueDelete(TestCaseTestIssue entity)
        {
            TestCaseTestIssueDelete(entity.Id);
        }

        public List<TestCaseTestIssue> TestCaseTestIssueGetAll()
        {
            return _testCaseIssueRepository.FindAll();
        }

        public List<TestCaseTestIssue> TestCaseTestIssueGetLatest(int max)
        {
            return _testCaseIssueRepository.GetLatest(max);
        }

        public void DeleteTestCaseTestIssues(int caseId, string issueIds)
        {
            // A single trailing comma is removed before splitting. Parts that do not parse as
            // integers after trimming are skipped, so "1, 2,x,3," becomes [1, 2, 3].
            if (issueIds.EndsWith(","))
            {
                issueIds = issueIds.Remove(issueIds.Length - 1, 1);
            }
            var ids = new List<int>();
            foreach (var part in issueIds.Split(','))
            {
                int parsed;
                if (int.TryParse(part.Trim(), out parsed))
                {
                    ids.Add(parsed);
                }
            }
            // When no id survives parsing, no delete is issued, but the session is still flushed.
            if (ids.Count > 0)
            {
                // The ids are integers that were parsed above, so the joined "in" list holds only
                // digits and commas.
                Session.Delete(string.Format("from x in class TestCaseTestIssue where x.TestCaseId = {0} and x.IssueId in ({1})", caseId, string.Join(",", ids)));
            }
            Session.Flush();
        }

        // TEST PLAN TEST CASE MAPPING
        public TestPlanTestCase TestPlanTestCaseMappingCreate(TestPlanTestCase mapping)
        {
            return _testPlanTestCaseRepository.Save(mapping);
        }

        public TestPlanTestCase TestPlanTestCaseMappingGet(int id)
        {
            return _testPlanTestCaseRepository.Get(id);
        }

        public List<TestPlanTestCase> GetTestPlanTestCaseMappings(int planId)
        {
            // Returns a plan's case links in TestCaseOrder, the same order GetPlanCases uses.
            return _testPlanTestCaseRepository.FindAll(Order.Asc("TestCaseOrder"), Restrictions.Eq("TestPlanId", planId));
        }

        public TestPlanTestCase TestPlanTestCaseMappingUpdate(TestPlanTestCase mapping)
        {
            return _testPlanTestCaseRepository.SaveOrUpdate(mapping);
        }

        public void TestPlanTestCaseMappingDelete(int planId, int caseId)
        {
            // Removes every link between the plan and the case using typed positional parameters,
            // then flushes.
            Session.Delete("from Solvalix.Gemini.Commons.Entity.TestPlanTestCase x where x.TestPlanId = ? and x.TestCaseId = ?", new object[] { planId, caseId }, new[] { NHibernateUtil.Int32, NHibernateUtil.Int32 });
            Session.Flush();
        }

        public void TestPlanTestCaseMappingDelete(TestPlanTestCase mapping)
        {
            // Passes the mapping's Id, which resolves to the int overload below.
            TestPlanTestCaseMappingDelete(mapping.Id);
        }

        public void TestPlanTestCaseMappingDelete(int id)
        {
            _testPlanTestCaseRepository.Delete(id);
        }

        public void DeleteTestPlanTestCaseMappings(int planId)
        {
            // Bulk-deletes all case links of the plan without flushing, unlike the pair overload
            // above.
            Session.Delete(string.Format("from x in class Solvalix.Gemini.Commons.Entity.TestPlanTestCase where x.TestPlanId = {0} ", planId));
        }

        // TEST CASE STEP
        public TestCaseStep TestCaseStepCreate(TestCaseStep step)
        {
            return _testCaseStepRepository.Save(step);
        }

        public TestCaseStep TestCaseStepGet(int stepId)
        {
            return _testCaseStepRepository.Get(stepId);
        }

        public List<TestCaseStep> GetTestCaseSteps(int caseId)
        {
            // Steps of one case are returned in StepOrder, the order that TestCaseStepDelete and
            // the move methods maintain.
            return _testCaseStepRepository.FindAll(Order.Asc("StepOrder"), Restrictions.Eq("TestCaseId", caseId));
        }

        public List<TestCaseStep> GetTestPlanCaseSteps(int planId, int projectId)
        {
            // Limits the cases to the given project and sorts by the case's position in the plan.
            // Steps inside the same case get no ORDER BY here.
            return _testCaseStepRepository.Find(string.Format("SELECT s from TestCaseStep s, Issue c, TestPlanTestCase tpc WHERE c.ProjectId={0} AND c.Id = s.TestCaseId  AND tpc.TestPlanId = {1} AND tpc.TestCaseId = c.Id ORDER BY tpc.TestCaseOrder", projectId, planId));
        }

        /**
         * Helper method for getting all steps after expanding for linked steps.
         * Traverse DFS
         * @param {ArrayList} steps list of steps.
         */
        public List<TestCaseStep> GetAllSteps(List<TestCaseStep> steps)
        {
            // Works on a copy, so the caller's list is never changed.
            List<TestCaseStep> flattened = new List<TestCaseStep>(steps);
            // Walks from the end so that inserting expanded steps at index i only moves entries
            // that have already been visited. Example: [A, L, B], where L links to case 9 whose
            // steps are [C, D], becomes [A, C, D, B].
            for (int i = flattened.Count - 1; i >= 0; i--)
            {
                // A null or zero StepTestCaseId means an ordinary step that is kept as it is.
                if (flattened[i].StepTestCaseId != null && flattened[i].StepTestCaseId.Value != 0)
                {
                    // The linked case's steps are loaded in StepOrder and expanded in turn, so
                    // links nested several levels deep are flattened as well.
                    List<TestCaseStep> steps1 = GetAllSteps(GetTestCaseSteps(flattened[i].StepTestCaseId.Value));
                    flattened.RemoveAt(i);
                    flattened.InsertRange(i, steps1);
                }
            }
            return flattened;
        }

        public TestCaseStep TestCaseStepUpdate(TestCaseStep step)
        {
            return _testCaseStepRepository.SaveOrUpdate(step);
        }

        public void TestCaseStepDelete(TestCaseStep step)
        {
            // StepOrder and TestCaseId are captured before the step is deleted and are then used
            // by the renumbering update.
            var session = this.Session;
            var stepOrder = step.StepOrder;
            var testCaseId = step.TestCaseId;

            // delete custom field data
            session.Delete("from Solvalix.Gemini.Commons.Entity.TestCustomFieldData x where x.TestCaseId = ? AND x.StepId = ?", new object[] { step.TestCaseId, step.Id }, new[] { NHibernateUtil.Int32, NHibernateUtil.Int32 });
            // delete attachments
            session.Delete("from Solvalix.Gemini.Commons.Entity.TestAttachment x where x.TestCaseId = ? AND x.StepId = ?", new object[] { step.TestCaseId, step.Id }, new[] { NHibernateUtil.Int32, NHibernateUtil.Int32 });
            // delete history
            session.Delete("from Solvalix.Gemini.Commons.Entity.TestHistory x where x.TestCaseId = ? AND x.StepId = ?", new object[] { step.TestCaseId, step.Id }, new[] { NHibernateUtil.Int32, NHibernateUtil.Int32 });

            // Deletes the step entity through the session after its dependent rows have been
            // removed.
            session.Delete(step);


            // update the remaining steps step order
            session.CreateQuery("UPDATE Solvalix.Gemini.Commons.Entity.TestCaseStep x SET StepOrder = StepOrder - 1 WHERE x.StepOrder > :stepOrder AND x.TestCaseId = :testCaseId")
                .SetInt32("stepOrder", stepOrder)
                .SetInt32("testCaseId", testCaseId)
                .ExecuteUpdate();


            // One flush writes the deletes and the renumbering together.
            session.Flush();
        }

        public void MoveTestCaseStepOrderUp(int stepId, int caseId)
        {
            // Passes raw table and column names to MoveItemUpDown, so renaming a step table or
            // column means updating these strings too. True moves the step up.
            _testCaseStepRepository.MoveItemUpDown(true, "gemini_testing_case_steps", "stepid", stepId, "testcaseid", caseId, "steporder");
        }

        public void MoveTestCaseStepOrderDown(int stepId, int caseId)
        {
            // Same as the move-up call, with false to move the step down.
            _testCaseStepRepository.MoveItemUpDown(false, "gemini_testing_case_steps", "stepid", stepId, "testcaseid", caseId, "steporder");
        }

        // TEST RUN CASE
        public TestRunCase TestRunCaseCreate(TestRunCase runCase)
        {
            return _testRunCaseRepository.Save(runCase);
        }

        public TestRunCase TestRunCaseGet(int id)
        {
            return _testRunCaseRepository.Get(id);
        }

        public TestRunCase TestRunCaseGet(int runId, int caseId)
        {
            // When several run-case rows exist for the same run and case, the most recently
            // created one is returned. The result goes through the helper's Evict before it is
            // returned.
            return _testRunCaseRepository.Evict(Session.QueryOver<TestRunCase>().Where(r => r.TestRunId == runId && r.TestCaseId == caseId).OrderBy(r => r.Created).Desc.Take(1).SingleOrDefault());
        }

        public List<TestRunCase> GetTestRunCases(int runId)
        {
            // Sorted by the run-case Order property, which keeps the case order within the run.
            return _testRunCaseRepository.FindAll(Order.Asc("Order"), Restrictions.Eq("TestRunId", runId));
        }

        public TestRunCase TestRunCaseUpdate(TestRunCase runCase)
        {
            return _testRunCaseRepository.SaveOrUpdate(runCase);
        }

        public void TestRunCaseDelete(TestRunCase runCase)
        {
            TestRunCaseDelete(runCase.Id);
        }

        public void TestRunCaseDelete(int id)
        {
            _testRunCaseRepository.Delete(id);
        }

        // TEST RUN STEP
        public TestRunStep TestRunStepCreate(TestRunStep step)
        {
            return _testRunStepRepository.Save(step);
        }

        public TestRunStep TestRunStepGet(int id)
        {
            return _testRunStepRepository.Get(id);
        }

        public TestRunStep GetTestRunStep(int runId, int caseStepId)
        {
            // SingleOrDefault expects at most one run step per run and case step, and returns null
            // when there is none.
            return _testRunStepRepository.Evict(Session.QueryOver<TestRunStep>().Where(t => t.TestRunId == runId && t.StepId == caseStepId).SingleOrDefault());
        }

        public List<TestRunStep> GetTestRunSteps(int runId)
        {
            // Returns the run's steps in StepOrder across all of its cases.
            return _testRunStepRepository.FindAll(Order.Asc("StepOrder"), Restrictions.Eq("TestRunId", runId));
        }

        public List<TestRunStep> GetTestCaseRunSteps(int caseId)
        {
            // Joins run steps to TestRun through TestRunId and filters on the run's TestCaseId,
            // sorting by StepOrder.
            return _testRunStepRepository.Find(string.Format("SELECT s from TestRunStep s, TestRun r WHERE r.TestCaseId = {0} AND s.TestRunId = r.Id ORDER BY s.StepOrder", caseId));
        }

        public TestRunStep TestRunStepUpdate(TestRunStep step)
        {
            return _testRunStepRepository.SaveOrUpdate(step);
        }

        public void TestRunStepDelete(TestRunStep step)
        {
            TestRunStepDelete(step.Id);
        }

        public void TestRunStepDelete(int id)
        {
            _testRunStepRepository.Delete(id);
        }

        // TEST RUN TIME LOG
        public TestRunTimeLog TestRunTimeLogCreate(TestRunTimeLog time)
        {
            return _testRunTimeLogRepository.Save(time);
        }

        public TestRunTimeLog TestRunTimeLogGet(int id)
        {
            return _testRunTimeLogRepository.Get(id);
        }

        public List<TestRunTimeLog> GetTestRunTimeLogs(int runId)
        {
            // Returns the run's time log entries in EntryDate order, oldest first.
            return _testRunTimeLogRepository.FindAll(Order.Asc("EntryDate"), Restrictions.Eq("TestRunId", runId));
        }

        public List<TestRunTimeLog> GetProjectTestRunTimeLogs(int projectId)
        {
            // Returns the same log entries for a whole project, also oldest first.
            return _testRunTimeLogRepository.FindAll(Order.Asc("EntryDate"), Restrictions.Eq("ProjectId", projectId));
        }

        public TestRunTimeLog TestRunTimeLogUpdate(TestRunTimeLog log)
        {
            return _testRunTimeLogRepository.SaveOrUpdate(log);
        }

        public void TestRunTimeLogDelete(TestRunTimeLog log)
        {
            TestRunTimeLogDelete(log.Id);
        }

        public void TestRunTimeLogDelete(int id)
        {
            _testRunTimeLogRepository.Delete(id);
        }

        // TEST HISTORY
        public TestHistory CreateTestHistory(TestHistory history)
        {
            return _testHistoryRepository.Save(history);
        }

        public TestHistory GetTestHistory(int id)
        {
            return _testHistoryRepository.Get(id);
        }

        public List<TestHistory> GetTestPlanHistory(int planId)
        {
            // Each history query sorts by Created descending, so the newest entry comes first.
            return _testHistoryRepository.FindAll(Order.Desc("Created"), Restrictions.Eq("TestPlanId", planId));
        }

        public List<TestHistory> GetTestCaseHistory(int caseId)
        {
            return _testHistoryRepository.FindAll(Order.Desc("Created"), Restrictions.Eq("TestCaseId", caseId));
        }

        public List<TestHistory> GetTestCaseStepHistory(int caseId, int stepId)
        {
            // Both filters apply, so only history of this step within this case is returned.
            return _testHistoryRepository.FindAll(Order.Desc("Created"), Restrictions.Eq("TestCaseId", caseId), Restrictions.Eq("StepId", stepId));
        }

        public List<TestHistory> GetTestRunHistory(int runId)
        {
            return _testHistoryRepository.FindAll(Order.Desc("Created"), Restrictions.Eq("TestRunId", runId));
        }

        // TEST ATTACHMENTS
        public TestAttachment CreateTestAttachment(TestAttachment attachment)
        {
            return _testAttachmentRepository.Save(attachment);
        }

        public TestAttachment GetTestAttachment(int id, bool includeData)
        {
            // With includeData the full entity is loaded by id. Otherwise a projection without the
            // content is read, which returns either one row or none for an Id filter.
            if (includeData)
            {
                return _testAttachmentRepository.Get(id);
            }
            var attachments = GetTestAttachmentNoData("Id", id);
            if (attachments.Count > 0)
            {
                return attachments[0];
            }
            return null;
        }

        /// <summary>
        /// Reads attachments matching one property, with every listed column except the stored
        /// content, newest Id first.
        /// </summary>
        private List<TestAttachment> GetTestAttachmentNoData(string idProperty, int id)
        {
            var session = Session;
            var criteria = session.CreateCriteria<TestAttachment>();
            criteria = criteria.Add(Restrictions.Eq(idProperty, id));
            criteria = criteria.AddOrder(Order.Desc("Id"));
            // Each alias must match a TestAttachment property name, because AliasToBean sets
            // properties by alias. Any column left out of this list stays at its default value in
            // the result.
            criteria = criteria.SetProjection(Projections.ProjectionList()
                                                .Add(Projections.Property("Id"), "Id")
                                                .Add(Projections.Property("TestPlanId"), "TestPlanId")
                                                .Add(Projections.Property("TestCaseId"), "TestCaseId")
                                                .Add(Projections.Property("TestRunId"), "TestRunId")
                                                .Add(Projections.Property("StepId"), "StepId")
                                                .Add(Projections.Property("ProjectId"), "ProjectId")
                                                .Add(Projections.Property("CreatedBy"), "CreatedBy")
                                                .Add(Projections.Property("ContentType"), "ContentType")
                                                .Add(Projections.Property("ContentLength"), "ContentLength")
                                                .Add(Projections.Property("FileName"), "FileName")
                                                .Add(Projections.Property("Created"), "Created")
                                                .Add(Projections.Property("Timestamp"), "Timestamp"));
            criteria = criteria.SetResultTransformer(Transformers.AliasToBean<TestAttachment>());

            // Converts the criteria result through the attachment helper's ToList into the List
            // type the callers return.
            return _testAttachmentRepository.ToList<TestAttachment>(criteria.List<TestAttachment>());
        }

        public List<TestAttachment> GetTestPlanAttachments(int planId, bool includeData)
        {
            // The two branches sort differently: ascending by Id with data, and descending by Id
            // without it through GetTestAttachmentNoData.
            if (includeData)
            {
                return _testAttachmentRepository.FindAll(Order.Asc("Id"), Restrictions.Eq("TestPlanId", planId));
            }
            return GetTestAttachmentNoData("TestPlanId", planId);
        }

        public List<TestAttachment> GetTestCaseAttachments(int caseId, bool includeData)
        {
            if (includeData)
            {
                return _testAttachmentRepository.FindAll(Order.Asc("Id"), Restrictions.Eq("TestCaseId", caseId));
            }
            return GetTestAttachmentNoData("TestCaseId", caseId);
        }

        public List<TestAttachment> GetTestRunAttachments(int runId, bool includeData)
        {
            if (includeData)
            {
                return _testAttachmentRepository.FindAll(Order.Asc("Id"), Restrictions.Eq("TestRunId", runId));
            }
            return GetTestAttachmentNoData("TestRunId", runId);
        }

        public List<TestAttachment> GetTestRunStepAttachments(int runId, int stepId, bool includeData)
        {
            if (includeData)
            {
                // Filters on both run and step. This branch returns the oldest attachment first.
                return _testAttachmentRepository.ToList(Session.QueryOver<TestAttachment>().Where(a => a.TestRunId == runId && a.StepId == stepId).OrderBy(a => a.Id).Asc.List());
            }
            var session = Session;
            var criteria = session.CreateCriteria<TestAttachment>();
            // Repeats the no-data projection with a two-property filter, because
            // GetTestAttachmentNoData accepts only one property.
            criteria = criteria.Add(Restrictions.Eq("TestRunId", runId)).Add(Restrictions.Eq("StepId", stepId));
            criteria = criteria.AddOrder(Order.Desc("Id"));
            criteria = criteria.SetProjection(Projections.ProjectionList()
                                                .Add(Projections.Property("Id"), "Id")
                                                .Add(Projections.Property("TestPlanId"), "TestPlanId")
                                                .Add(Projections.Property("TestCaseId"), "TestCaseId")
                                                .Add(Projections.Property("TestRunId"), "TestRunId")
                                                .Add(Projections.Property("StepId"), "StepId")
                                                .Add(Projections.Property("ProjectId"), "ProjectId")
                                                .Add(Projections.Property("CreatedBy"), "CreatedBy")
                                                .Add(Projections.Property("ContentType"), "ContentType")
                                                .Add(Projections.Property("ContentLength"), "ContentLength")
                                                .Add(Projections.Property("FileName"), "FileName")
                                                .Add(Projections.Property("Created"), "Created")
                                                .Add(Projections.Property("Timestamp"), "Timestamp"));
            criteria = criteria.SetResultTransformer(Transformers.AliasToBean<TestAttachment>());

            var results = _testAttachmentRepository.ToList<TestAttachment>(criteria.List<TestAttachment>());
            return results;
        }

        public List<TestAttachment> GetTestStepAttachments(int stepId, bool includeData)
        {
            if (includeData)
            {
                // Filters on the step id alone, so attachments of that step from any run or case
                // are included.
                return _testAttachmentRepository.FindAll(Order.Asc("Id"), Restrictions.Eq("StepId", stepId));
            }
            return GetTestAttachmentNoData("StepId", stepId);
        }

        public void DeleteTestAttachment(TestAttachment attachment)
        {
            DeleteTestAttachment(attachment.Id);
        }

        public void DeleteTestAttachment(int id)
        {
            _testAttachmentRepository.Delete(id);
        }

        // CUSTOM FIELD DATA
        public List<TestCustomFieldData> GetCustomFieldDataForTestPlan(int planId)
        {
            // Plan-level values sorted by custom field id. The step is not filtered here, unlike
            // the case and run lookups.
            return _testCustomFieldDataRepository.FindAll(Order.Asc("CustomFieldId"), Restrictions.Eq("TestPlanId", planId));
        }

        public TestCustomFieldData GetCustomFieldDataForTestPlan(int planId, int customFieldId)
        {
            return _testCustomFieldDataRepository.Evict(Session.QueryOver<TestCustomFieldData>().Where(c => c.CustomFieldId == customFieldId && c.TestPlanId == planId).SingleOrDefault());
        }

        public TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestPlan(int planId, int customFieldId)
        {
            return _testAttachmentCustomFieldDataRepository.Evict(Session.QueryOver<TestAttachmentCustomFieldData>().Where(c => c.CustomFieldId == customFieldId && c.TestPlanId == planId).SingleOrDefault());
        }

        public List<TestCustomFieldData> GetCustomFieldDataForTestCase(int caseId)
        {
            // IsNull on StepId keeps only case-level values, so values stored against one of the
            // case's steps are excluded.
            return _testCustomFieldDataRepository.FindAll(Order.Asc("CustomFieldId"), Restrictions.Eq("TestCaseId", caseId), Restrictions.IsNull("StepId"));
        }

        public TestCustomFieldData GetCustomFieldDataForTestCase(int caseId, int customFieldId)
        {
            // Matches one field of the case itself, with StepId null, and returns null when there
            // is none.
            return _testCustomFieldDataRepository.Evict(Session.QueryOver<TestCustomFieldData>().Where(c => c.CustomFieldId == customFieldId && c.TestCaseId == caseId && c.StepId == null).SingleOrDefault());
        }

        public TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestCase(int caseId, int customFieldId)
        {
            return _testAttachmentCustomFieldDataRepository.Evict(Session.QueryOver<TestAttachmentCustomFieldData>().Where(c => c.CustomFieldId == customFieldId && c.TestCaseId == caseId && c.StepId == null).SingleOrDefault());
        }

        public List<TestCustomFieldData> GetCustomFieldDataForTestCaseStep(int caseId, int stepId)
        {
            // Returns the values stored against one step of the case, sorted by custom field id.
            return _testCustomFieldDataRepository.FindAll(Order.Asc("CustomFieldId"), Restrictions.Eq("TestCaseId", caseId), Restrictions.Eq("StepId", stepId));
        }

        public TestCustomFieldData GetCustomFieldDataForTestCaseStep(int caseId, int stepId, int customFieldId)
        {
            return _testCustomFieldDataRepository.Evict(Session.QueryOver<TestCustomFieldData>().Where(c => c.CustomFieldId == customFieldId && c.TestCaseId == caseId && c.StepId == stepId).SingleOrDefault());
        }

        public TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestCaseStep(int caseId, int stepId, int customFieldId)
        {
            return _testAttachmentCustomFieldDataRepository.Evict(Session.QueryOver<TestAttachmentCustomFieldData>().Where(c => c.CustomFieldId == customFieldId && c.TestCaseId == caseId && c.StepId == stepId).SingleOrDefault());
        }

        public List<TestCustomFieldData> GetCustomFieldDataForTestRun(int runId)
        {
            // Like the case lookup, only run-level values with no step are returned.
            return _testCustomFieldDataRepository.FindAll(Order.Asc("CustomFieldId"), Restrictions.Eq("TestRunId", runId), Restrictions.IsNull("StepId"));
        }

        public TestCustomFieldData GetCustomFieldDataForTestRun(int runId, int customFieldId)
        {
            return _testCustomFieldDataRepository.Evict(Session.QueryOver<TestCustomFieldData>().Where(c => c.CustomFieldId == customFieldId && c.TestRunId == runId && c.StepId == null).SingleOrDefault());
        }

        public TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestRun(int runId, int customFieldId)
        {
            return _testAttachmentCustomFieldDataRepository.Evict(Session.QueryOver<TestAttachmentCustomFieldData>().Where(c => c.CustomFieldId == customFieldId && c.TestRunId == runId && c.StepId == null).SingleOrDefault());
        }

        public List<TestCustomFieldData> GetCustomFieldDataForTestRunStep(int runId, int stepId)
        {
            // Returns the values stored against one step of the run.
            return _testCustomFieldDataRepository.FindAll(Order.Asc("CustomFieldId"), Restrictions.Eq("TestRunId", runId), Restrictions.Eq("StepId", stepId));
        }

        public TestCustomFieldData GetCustomFieldDataForTestRunStep(int runId, int stepId, int customFieldId)
        {
            return _testCustomFieldDataRepository.Evict(Session.QueryOver<TestCustomFieldData>().Where(c => c.CustomFieldId == customFieldId && c.TestRunId == runId && c.StepId == stepId).SingleOrDefault());
        }

        public TestAttachmentCustomFieldData GetAttachmentCustomFieldDataForTestRunStep(int runId, int stepId, int customFieldId)
        {
            return _testAttachmentCustomFieldDataRepository.Evict(Session.QueryOver<TestAttachmentCustomFieldData>().Where(c => c.CustomFieldId == customFieldId && c.TestRunId == runId && c.StepId == stepId).SingleOrDefault());
        }

        public TestCustomFieldData GetCustomFieldData(AbstractTestCustomFieldData data)
        {
            // Picks the lookup from which scope ids are set. Five combinations are recognised:
            // plan only, case only, case and step, run only, and run and step. Example: TestCaseId
            // 12 and StepId 3 with the others null uses the case-step lookup.
            if (data.TestPlanId != null && data.TestCaseId == null && data.StepId == null && data.TestRunId == null)
            {
                return GetCustomFieldDataForTestPlan(data.TestPlanId.Value, data.CustomFieldId);
            }
            else if (data.TestPlanId == null && data.TestCaseId != null && data.StepId == null && data.TestRunId == null)
            {
                return GetCustomFieldDataForTestCase(data.TestCaseId.Value, data.CustomFieldId);
            }
            else if (data.TestPlanId == null && data.TestCaseId != null && data.StepId != null && data.TestRunId == null)
            {
                return GetCustomFieldDataForTestCaseStep(data.TestCaseId.Value, data.StepId.Value, data.CustomFieldId);
            }
            else if (data.TestPlanId == null && data.TestCaseId == null && data.StepId == null && data.TestRunId != null)
            {
                return GetCustomFieldDataForTestRun(data.TestRunId.Value, data.CustomFieldId);
            }
            else if (data.TestPlanId == null && data.TestCaseId == null && data.StepId != null && data.TestRunId != null)
            {
                return GetCustomFieldDataForTestRunStep(data.TestRunId.Value, data.StepId.Value, data.CustomFieldId);
            }
            else
            {
                // Any other combination, such as both a plan and a case, gets a new unsaved
                // instance whose Id keeps its default value.
                return new TestCustomFieldData();
            }
        }

        public TestCustomFieldData SaveCustomFieldData(TestCustomFieldData data)
        {
            // Finds the row already stored for the same scope and field.
            TestCustomFieldData oldData = GetCustomFieldData(data);
            // Copying the existing Id makes SaveOrUpdate update that row instead of adding a
            // second value for the same field and scope.
            data.Id = oldData.Id;
            return _testCustomFieldDataRepository.SaveOrUpdate(data);
        }

        public TestAttachmentCustomFieldData SaveCustomFieldData(TestAttachmentCustomFieldData data)
        {
            // Uses the same approach as the save above, but looks the value up among attachment
            // custom field rows.
            TestAttachmentCustomFieldData oldData = GetAttachmentCustomFieldData(data);
            data.Id = oldData.Id;
            return _testAttachmentCustomFieldDataRepository.SaveOrUpdate(data);
        }

        private TestAttachmentCustomFieldData GetAttachmentCustomFieldData(TestAttachmentCustomFieldData data)
        {
            // Uses the same five scope combinations as GetCustomFieldData, against the attachment
            // custom field lookups.
            if (data.TestPlanId != null && data.TestCaseId == null && data.StepId == null && data.TestRunId == null)
            {
                return GetAttachmentCustomFieldDataForTestPlan(data.TestPlanId.Value, data.CustomFieldId);
            }
            else if (data.TestPlanId == null && data.TestCaseId != null && data.StepId == null && data.TestRunId == null)
            {
                return GetAttachmentCustomFieldDataForTestCase(data.TestCaseId.Value, data.CustomFieldId);
            }
            else if (data.TestPlanId == null && data.TestCaseId != null && data.StepId != null && data.TestRunId == null)
            {
                return GetAttachmentCustomFieldDataForTestCaseStep(data.TestCaseId.Value, data.StepId.Value, data.CustomFieldId);
            }
            else if (data.TestPlanId == null && data.TestCaseId == null && data.StepId == null && data.TestRunId != null)
            {
                return GetAttachmentCustomFieldDataForTestRun(data.TestRunId.Value, data.CustomFieldId);
            }
            else if (data.TestPlanId == null && data.TestCaseId == null && data.StepId != null && data.TestRunId != null)
            {
                return GetAttachmentCustomFieldDataForTestRunStep(data.TestRunId.Value, data.StepId.Value, data.CustomFieldId);
            }
            else
            {
                return new TestAttachmentCustomFieldData();
            }
        }

        public bool? GetCaseLastRunStatus(int caseId, int? planId)
        {
            // Two SQL forms are kept because they depend on the database syntax that
            // SessionManager reports.
            string snippet;
            // When the dialect's string concatenation operator is "+", TOP 1 with ORDER BY revised
            // picks the most recently revised run.
            if (SessionManager.Syntax.StringPlus == "+")
            {
                snippet = @"SELECT * FROM gemini_testing_run_steps WHERE testcaseid=:testcaseid AND testrunid IN 
                            (SELECT TOP 1 testrunid FROM gemini_testing_runs WHERE (testplanid=:testplanid OR :testplanid = 0) AND testrunid IN 
                                (SELECT testrunid FROM gemini_testing_run_cases WHERE testcaseid=:testcaseid  ) ORDER BY revised desc)";
            }
            else
            {
                // Otherwise the last run is the one with the highest testrunid among the runs that
                // share the latest revised value.
                snippet = @"SELECT * FROM gemini_testing_run_steps WHERE testcaseid=:testcaseid AND testrunid IN 
                            (SELECT MAX(testrunid) FROM gemini_testing_runs WHERE (testplanid=:testplanid OR :testplanid = 0) AND testrunid IN 
                                (SELECT testrunid FROM gemini_testing_run_cases WHERE testcaseid=:testcaseid  ) AND revised = 
                                (SELECT MAX(revised) FROM gemini_testing_runs WHERE (testplanid=:testplanid OR :testplanid = 0) AND testrunid IN 
                                    (SELECT testrunid FROM gemini_testing_run_cases WHERE testcaseid=:testcaseid  )))";
            } 

            var query = Session.CreateSQLQuery(snippet);
            query.SetInt32("testcaseid", caseId);
            // A null planId becomes 0, and the ":testplanid = 0" branch then matches runs of any
            // plan.
            query.SetInt32("testplanid", planId.GetValueOrDefault());
            query.AddEntity(typeof(TestRunStep));
            var results = query.List<TestRunStep>();
            // Returns true when every step passed and false when at least one failed. With no
            // steps, or with some steps unrecorded and none failed, such as [true, null], it
            // returns null.
            if (results.Any())
            {
                if (results.All(s => s.HasPassed != null && s.HasPassed.Value))
                {
                    return true;
                }
                else if (results.Any(s => s.HasPassed != null && !s.HasPassed.Value))
                {
                    return false;
                }
            }
           
            return null;
        }


        public List<TestCaseTestIssue> GetCasesContainingIssue(int issueId)
        {
            // Returns link rows, not Issue entities, for every case linked to the issue.
            var tcIssues = _testCaseIssueRepository.FindWhere(t => t.IssueId == issueId);
            return tcIssues;
        }

        public IEnumerable<TestRunStep> CaseStepGetLatestSteps(int caseId)
        {
            // The latest run is the highest run Id among the runs that have steps for the case,
            // and that run's steps for the case are returned in Id order.
            return _testRunStepRepository.Find(string.Format("SELECT s from TestRunStep s WHERE s.TestCaseId = {0} AND s.TestRunId = (SELECT MAX(r.Id) FROM TestRun r WHERE r.Id IN (SELECT rs.TestRunId FROM TestRunStep rs WHERE rs.TestCaseId={0}))  ORDER BY s.Id", caseId));
        }

        protected override void EvictRelated(Issue entity)
        {
        }
    }

}
