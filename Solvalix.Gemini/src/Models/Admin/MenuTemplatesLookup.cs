namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// The names of the template lookup lists, read by member name as the object name of their
    /// delete form.
    /// </summary>
    public class MenuTemplatesLookup
    {
        public string Priority { get; set; }
    }
}
