using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Solvalix.Gemini.Commons.System
{
    /// <summary>
    /// Encrypts the secrets the site stores (mail and directory passwords, client secrets, reset
    /// links). AES-256 with key and IV derived from the password, text as UTF-16, result as Base64.
    /// The same text and password always give the same result, which the settings screens rely on
    /// to tell a changed secret from the one they showed.
    /// </summary>
    public static class SecretsHelper
    {
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("Solvalix.Gemini.Secrets");

        private const string PasswordCharacters = "abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        /// <summary>
        /// The site's key for stored secrets: appSettings "gemini.secrets.key" when it is set, else
        /// the machine-independent default, so stored secrets survive a restart or a move.
        /// </summary>
        public static string EncryptionKey
        {
            get
            {
                var key = ConfigurationManager.AppSettings["gemini.secrets.key"];

                return string.IsNullOrEmpty(key) ? "Solvalix.Gemini" : key;
            }
        }

        public static string Encrypt(this string text, string password)
        {
            return Convert.ToBase64String(Transform(Encoding.Unicode.GetBytes(text ?? string.Empty), password, true));
        }

        /// <summary>
        /// Throws on text that is not Base64 or was encrypted with another password.
        /// </summary>
        public static string Decrypt(string text, string password)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            return Encoding.Unicode.GetString(Transform(Convert.FromBase64String(text), password, false));
        }

        /// <summary>
        /// The same for binary secrets such as stored OAuth token caches.
        /// </summary>
        public static byte[] Encrypt(byte[] data, string password)
        {
            return Transform(data ?? new byte[0], password, true);
        }

        public static byte[] Decrypt(byte[] data, string password)
        {
            return data == null || data.Length == 0 ? new byte[0] : Transform(data, password, false);
        }

        private static byte[] Transform(byte[] data, string password, bool encrypt)
        {
            using (var derived = new Rfc2898DeriveBytes(password ?? string.Empty, Salt, 1000))
            using (var aes = Aes.Create())
            {
                aes.Key = derived.GetBytes(32);
                aes.IV = derived.GetBytes(16);

                using (var output = new MemoryStream())
                {
                    using (var crypto = new CryptoStream(output, encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(data, 0, data.Length);
                    }

                    return output.ToArray();
                }
            }
        }

        /// <summary>
        /// A random 10-character password of letters and digits that cannot be mistaken for one
        /// another (no 0/O, 1/l/I).
        /// </summary>
        public static string GeneratePassword()
        {
            var bytes = new byte[10];

            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(bytes);
            }

            var password = new StringBuilder(bytes.Length);

            foreach (var b in bytes)
            {
                password.Append(PasswordCharacters[b % PasswordCharacters.Length]);
            }

            return password.ToString();
        }
    }
}
