namespace Solvalix.Gemini.Contracts.Managers
{
    /// <summary>
    /// Outcome of a test run, as offered in the testing filter. The values are those of
    /// BaseFilter.TestFilterTypes, so a chosen outcome is stored in the filter as its own id.
    /// </summary>
    public enum TestResult
    {
        Failed = 3,
        Passed = 4,
        Pending = 5
    }
}
