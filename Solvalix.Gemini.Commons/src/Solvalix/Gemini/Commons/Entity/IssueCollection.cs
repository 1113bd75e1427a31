namespace SolvaLix.Gemini.Commons.Entity
{
    /// <summary>
    /// Simple list to contain just issues
    ///
    /// No extra functionality here.
    /// </summary>
    public class IssueCollection : EntityCollection<IssueEN>
    {

        public IssueCollection(IssueEN[] issues)
            : base(issues)
        {
        }

        public IssueCollection()
            : base()
        {
        }
    }
}
