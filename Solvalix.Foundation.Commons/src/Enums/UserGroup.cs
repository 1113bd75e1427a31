namespace Solvalix.Foundation.Commons.Enums
{
    /// <summary>
    /// Built-in user groups, by the id of their row (group 1 holds every user).
    /// </summary>
    public enum UserGroup
    {
        Everyone = 1
    }
}
