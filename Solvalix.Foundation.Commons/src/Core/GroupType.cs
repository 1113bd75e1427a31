namespace Solvalix.Foundation.Commons.Core
{
    /// <summary>
    /// The built-in global groups by the id of their row: 2 Administrators, 3 every signed-in
    /// user.
    /// </summary>
    public enum GroupType
    {
        Admin = 2,
        User = 3
    }
}
