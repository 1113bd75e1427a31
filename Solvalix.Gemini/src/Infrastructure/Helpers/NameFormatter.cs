using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    /// <summary>
    /// The name a user is shown by: first name and surname, or the user name when both are empty.
    /// </summary>
    public static class NameFormatter
    {
        public static string Fullname(User user)
        {
            string name = string.Format("{0} {1}", user.Firstname, user.Surname).Trim();

            return name.Length == 0 ? user.Username : name;
        }
    }
}
