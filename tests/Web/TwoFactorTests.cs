using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Data.Users;
using Solvalix.Gemini.Infrastructure.Managers;
using Unity;
using Xunit;

namespace Gemini.Tests.Web
{
    /// <summary>
    /// The two-factor sign-in on gemini_test: the profile stores the secret in the user's settings
    /// (UserManager.UpdateSettings), and AccountController.MultiFactorAuth reads it back through
    /// UserManager.Get and checks the posted code with UserManager.CheckOnetimePasswordCode.
    /// </summary>
    public class TwoFactorTests : IDisposable
    {
        public void Dispose()
        {
            new SessionManager().CloseSession();
        }

        [Fact]
        public void The_sign_in_accepts_the_current_code_of_the_stored_secret_and_refuses_a_wrong_one()
        {
            var repository = new UserRepository();
            var user = repository.Save(new User { Username = "mfa" + Guid.NewGuid().ToString("N"), Firstname = "Two", Surname = "Factor" });
            var context = new UserContext { User = new UserDto(repository.Get(1)) };
            var cache = Site.Container.Resolve<ICacheContainer>();
            cache.Users.Invalidate();

            // The profile page offers a Guid as the secret; an authenticator app gets its UTF-8 bytes.
            var secret = Guid.NewGuid().ToString();
            new UserManager(cache, context, GeminiApp.GeminiContext()).UpdateSettings(user.Id, new UserSettings { MFASecret = secret });
            new SessionManager().CloseSession();
            cache.Users.Invalidate();

            // AccountController.MultiFactorAuth: the posted code against the stored secret.
            var manager = new UserManager(cache, context, GeminiApp.GeminiContext());
            var stored = manager.Get(user.Id).GetSettings().MFASecret;
            var current = Code(secret, DateTime.UtcNow);
            string error;

            Assert.True(manager.CheckOnetimePasswordCode(stored, current.Substring(0, 3) + " " + current.Substring(3), out error));
            Assert.Equal(string.Empty, error);

            Assert.False(manager.CheckOnetimePasswordCode(stored, WrongCode(secret), out error));
            Assert.Equal("Two Factor Authentication Failed - Please Retry", error);
        }

        /// <summary>
        /// RFC 6238 as authenticator apps compute it: HMAC-SHA1 of the 30-second step, 6 digits.
        /// </summary>
        internal static string Code(string secret, DateTime utc)
        {
            var step = BitConverter.GetBytes((long)(utc - new DateTime(1970, 1, 1)).TotalSeconds / 30);
            Array.Reverse(step);
            var hash = new HMACSHA1(Encoding.UTF8.GetBytes(secret)).ComputeHash(step);
            var offset = hash[hash.Length - 1] & 0x0f;
            var value = ((hash[offset] & 0x7f) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            return (value % 1000000).ToString("D6");
        }

        /// <summary>
        /// A code that no step within an hour either side of now gives.
        /// </summary>
        private static string WrongCode(string secret)
        {
            var codes = new HashSet<string>();
            for (var seconds = -3600; seconds <= 3600; seconds += 30)
            {
                codes.Add(Code(secret, DateTime.UtcNow.AddSeconds(seconds)));
            }

            var wrong = 0;
            while (codes.Contains(wrong.ToString("D6")))
            {
                wrong++;
            }

            return wrong.ToString("D6");
        }
    }
}
