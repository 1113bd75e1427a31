/*
 * Declares create, update and delete hooks for test runs, each taking TestRunEventArgs and
 * returning a TestRun.
 */
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeTestRunListener : IGeminiListener
    {
        TestRun BeforeTestRunCreated(TestRunEventArgs args);

        TestRun BeforeTestRunUpdated(TestRunEventArgs args);

        TestRun BeforeTestRunDeleted(TestRunEventArgs args);
    }
}
