namespace Solvalix.Gemini.Controllers
{
    /// <summary>
    /// The answer of an import that did not run: its outcome only. Sent with ToJson().
    /// </summary>
    internal sealed class fd<T>
    {
        public fd(T success)
        {
            this.success = success;
        }

        public T success { get; private set; }
    }

    /// <summary>
    /// The answer of an import that ran: whether lookups were added, the outcome, the failure and
    /// success texts, the rows not imported (by data row number), and the counts of imported and
    /// not imported rows. Sent with ToJson().
    /// </summary>
    internal sealed class fe<T1, T2, T3, T4, T5, T6, T7>
    {
        public fe(T1 metaChanged, T2 success, T3 failed, T4 successful, T5 errored, T6 imported, T7 erroredCount)
        {
            this.metaChanged = metaChanged;
            this.success = success;
            this.failed = failed;
            this.successful = successful;
            this.errored = errored;
            this.imported = imported;
            this.erroredCount = erroredCount;
        }

        public T1 metaChanged { get; private set; }

        public T2 success { get; private set; }

        public T3 failed { get; private set; }

        public T4 successful { get; private set; }

        public T5 errored { get; private set; }

        public T6 imported { get; private set; }

        public T7 erroredCount { get; private set; }
    }
}
