/*
 * UserModel carries the User entity along with messages, password rules, a remember-me flag and a
 * return URL; LoginAttempt keeps an int for each string key.
 */
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Models
{
    public class UserModel : BaseModel
    {
        public string ReturnUrl;
        public User User { get; set; }
        public string ErrorMessage { get; set; }
        public string Message { get; set; }
        public string PasswordRules { get; set; }
        public bool RememberMe { get; set; }
        /// <summary>
        /// Starts with a new User and an empty ErrorMessage, so those two are not null until
        /// reassigned; Message, PasswordRules and ReturnUrl stay null.
        /// </summary>
        public UserModel()
        {
            User = new User();
            ErrorMessage = string.Empty;
        }
    }

    [System.Serializable]
    public class LoginAttempt
    {
        public System.Collections.Generic.Dictionary<string, int> LoginAttempts { get; set; }
        public LoginAttempt()
        {
            // The dictionary starts empty.
            LoginAttempts = new System.Collections.Generic.Dictionary<string, int>();
        }
    }
}
