/*
 * Declares create, update and delete hooks for test cases, each taking TestCaseEventArgs and
 * returning a TestCase.
 */
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeTestCaseListener : IGeminiListener
    {
        TestCase BeforeTestCaseCreated(TestCaseEventArgs args);

        TestCase BeforeTestCaseUpdated(TestCaseEventArgs args);

        TestCase BeforeTestCaseDeleted(TestCaseEventArgs args);
    }
}
