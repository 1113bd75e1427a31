/*
 * Declares three hooks named for test case step creation, update and deletion, each mapping
 * TestCaseStepEventArgs to a TestCaseStep value.
 */
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeTestCaseStepListener : IGeminiListener
    {
        TestCaseStep BeforeTestCaseStepCreated(TestCaseStepEventArgs args);

        TestCaseStep BeforeTestCaseStepUpdated(TestCaseStepEventArgs args);

        TestCaseStep BeforeTestCaseStepDeleted(TestCaseStepEventArgs args);
    }
}
