namespace Solvalix.Gemini.Commons.Permissions
{
    /// <summary>
    /// The fixed global groups by id: every user, and the administrators.
    /// </summary>
    public enum GroupType
    {
        User = Constants.GlobalGroupEveryone,
        Admin = Constants.GlobalGroupAdministrators
    }
}
