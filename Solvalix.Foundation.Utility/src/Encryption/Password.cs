using System;
using System.Security.Cryptography;

namespace Solvalix.Foundation.Utility.Encryption
{
    /// <summary>
    /// Secrets made for users.
    /// </summary>
    public static class Password
    {
        /// <summary>
        /// A new random API key in the form of a GUID ("xxxxxxxx-xxxx-..."). Its dashes keep it from
        /// reading as Base64, which is how the API tells a key from a password.
        /// </summary>
        public static string GenerateApiKey()
        {
            var bytes = new byte[16];

            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(bytes);
            }

            return new Guid(bytes).ToString();
        }
    }
}
