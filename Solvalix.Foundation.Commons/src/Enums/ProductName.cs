namespace Solvalix.Foundation.Commons.Enums
{
    /// <summary>
    /// The products a licence can be issued for; licence files name them by these member names.
    /// </summary>
    public enum ProductName
    {
        Gemini,
        GeminiExec,
        HelpDesk,
        ProjectManagement,
        Deployment
    }
}
