/*
 * Three sign-in tests on gemini_test: a one-time code round trip, account lockout across sessions,
 * and the PDF renderer's header. Code computes a code from the plain secret, independently of the
 * manager under test. WrongCode builds a code that no time step within an hour of now produces, so
 * the refusal does not depend on how wide a window the check allows. The lockout test sets the
 * threshold to 3 and signs in four times, each time under a new HttpContext and session. The
 * renderer test drives AuthenticationModule through a hand-built HttpContextBase.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.SessionState;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Data.Users;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Infrastructure.Helpers;
using Unity;
using Xunit;

namespace Gemini.Tests.Web
{
    /// <summary>
    /// The two-factor sign-in on gemini_test: the profile stores the secret in the user's settings
    /// (UserManager.UpdateSettings), and AccountController.MultiFactorAuth reads it back through
    /// UserManager.Get and checks the posted code with UserManager.CheckOnetimePasswordCode. Beside it, the lockout
    /// after failed sign-ins (UserManager.AuthenticateRegular and SaveLoginAttempt) and AuthenticationModule's pass for
    /// the PDF renderer.
    /// </summary>
    public class TwoFactorTests : ManagerTests
    {
        [Fact]
        public void The_sign_in_accepts_the_current_code_of_the_stored_secret_and_refuses_a_wrong_one()
        {
            var repository = new UserRepository();
            // A Guid in "N" form keeps the username unique between runs.
            var user = repository.Save(new User { Username = "mfa" + Guid.NewGuid().ToString("N"), Firstname = "Two", Surname = "Factor" });
            var context = new UserContext { User = new UserDto(repository.Get(1)) };
            var cache = Site.Container.Resolve<ICacheContainer>();
            // The user cache is invalidated so that the managers see the user just saved.
            cache.Users.Invalidate();

            // The profile page offers a Guid as the secret; an authenticator app gets its UTF-8 bytes.
            var secret = Guid.NewGuid().ToString();
            new UserManager(cache, context, GeminiApp.GeminiContext()).UpdateSettings(user.Id, new UserSettings { MFASecret = secret });
            // The session is closed and the cache cleared, so the Get below reads the settings
            // back from the database rather than the object written.
            new SessionManager().CloseSession();
            cache.Users.Invalidate();

            // AccountController.MultiFactorAuth: the posted code against the stored secret.
            var manager = new UserManager(cache, context, GeminiApp.GeminiContext());
            var stored = manager.Get(user.Id).GetSettings().MFASecret;
            var current = Code(secret, DateTime.UtcNow);
            string error;

            // The posted code has a space after its third digit; for example, "123456" is sent as
            // "123 456". The test expects that form to be accepted and the error to be empty.
            Assert.True(manager.CheckOnetimePasswordCode(stored, current.Substring(0, 3) + " " + current.Substring(3), out error));
            Assert.Equal(string.Empty, error);

            Assert.False(manager.CheckOnetimePasswordCode(stored, WrongCode(secret), out error));
            Assert.Equal("Two Factor Authentication Failed - Please Retry", error);
        }

        [Fact]
        public void Wrong_passwords_lock_the_account_at_the_threshold_though_each_comes_in_a_new_session()
        {
            var repository = new UserRepository();
            var user = repository.Save(new User { Username = "lock" + Guid.NewGuid().ToString("N"), Firstname = "Lock", Surname = "Out", Active = true, Password = BytesHelper.GetHashedBytes("right") });
            var context = new UserContext { User = new UserDto(repository.Get(1)) };
            var cache = Site.Container.Resolve<ICacheContainer>();
            cache.Users.Invalidate();
            // The threshold lives in the shared GeminiApp.Config, so the old value is kept and
            // restored in the finally block.
            var threshold = GeminiApp.Config.AccountLockoutThreshold;
            GeminiApp.Config.AccountLockoutThreshold = 3;
            try
            {
                // Four tries: i = 0, 1 and 2 send a wrong password, and i = 3 sends the right one.
                for (var i = 0; i <= 3; i++)
                {
                    // A client that drops its session cookie: each sign-in in a session of its own.
                    HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/account/login", ""), new HttpResponse(TextWriter.Null));
                    // The session ids s0 to s3 differ, so a count kept only in the session would
                    // start again on each try.
                    SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("s" + i, new SessionStateItemCollection(), null, 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
                    var manager = new UserManager(cache, context, GeminiApp.GeminiContext());
                    User found;

                    // AccountController.RegularNext counts each refusal; the fourth try has the right password.
                    Assert.Equal(LoginResult.PasswordMismatch, manager.AuthenticateRegular("127.0.0.1", user.Username, i < 3 ? "wrong" : "right", out found));
                    manager.SaveLoginAttempt(found, "save");
                    new SessionManager().CloseSession();
                }

                // Locked is read through the repository from the database, not from the cache.
                Assert.True(repository.Get(user.Id).Locked);
            }
            finally
            {
                GeminiApp.Config.AccountLockoutThreshold = threshold;
                // HttpContext.Current is static; clearing it keeps the last fake request from
                // reaching later tests.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void The_pdf_renderers_header_passes_the_sign_in_only_on_a_request_from_this_machine()
        {
            foreach (var local in new[] { false, true })
            {
                var request = new RendererContext(local);
                new AuthenticationModule().OnAuthorizeRequest(request);

                // A remote request is redirected to the login page, with /dashboard URL-encoded as
                // returnurl. A local request gets no redirect, so Redirected stays null.
                Assert.Equal(local ? null : "~/account/login?returnurl=%2fdashboard", request.Redirected);
            }
        }

        /// <summary>A request for the dashboard with the PDF renderer's header and nobody signed in.</summary>
        private class RendererContext : HttpContextBase
        {
            private readonly RendererRequest _request;
            private readonly RendererResponse _response = new RendererResponse();

            public RendererContext(bool local) { _request = new RendererRequest(local); }

            public string Redirected { get { return _response.Redirected; } }
            public override HttpRequestBase Request { get { return _request; } }
            public override HttpResponseBase Response { get { return _response; } }
            /// <summary>
            /// A GenericIdentity with an empty name reports IsAuthenticated as false, so nobody is
            /// signed in.
            /// </summary>
            public override IPrincipal User { get; set; } = new GenericPrincipal(new GenericIdentity(""), new string[0]);
            /// <summary>
            /// HttpContextBase members that are not overridden throw NotImplementedException, so
            /// each member the module touches needs an override.
            /// </summary>
            public override HttpApplication ApplicationInstance { get; set; } = new HttpApplication();

            private class RendererRequest : HttpRequestBase
            {
                private readonly bool _local;
                public RendererRequest(bool local) { _local = local; }
                public override Uri Url { get { return new Uri("http://127.0.0.1/dashboard"); } }
                public override NameValueCollection Headers { get; } = new NameValueCollection { { "Request-for-PDF", "true" } };
                /// <summary>
                /// IsLocal is the only value that differs between the two runs; the URL and the PDF
                /// header are the same.
                /// </summary>
                public override bool IsLocal { get { return _local; } }
                public override string ApplicationPath { get { return "/"; } }
            }

            private class RendererResponse : HttpResponseBase
            {
                public string Redirected;
                public override bool TrySkipIisCustomErrors { get; set; }
                /// <summary>
                /// The redirect target is recorded instead of being followed, and endResponse is
                /// ignored.
                /// </summary>
                public override void Redirect(string url, bool endResponse) { Redirected = url; }
            }
        }

        /// <summary>
        /// RFC 6238 as authenticator apps compute it: HMAC-SHA1 of the 30-second step, 6 digits.
        /// </summary>
        internal static string Code(string secret, DateTime utc)
        {
            // The step counts whole 30-second periods since the Unix epoch; for example, 95
            // seconds after it gives step 3. RFC 6238 wants this counter big-endian, and
            // Array.Reverse gives that on a little-endian machine.
            var step = BitConverter.GetBytes((long)(utc - new DateTime(1970, 1, 1)).TotalSeconds / 30);
            Array.Reverse(step);
            var hash = new HMACSHA1(Encoding.UTF8.GetBytes(secret)).ComputeHash(step);
            // The low four bits of the last byte pick an offset from 0 to 15. The 20-byte SHA-1
            // hash always has the four bytes from that offset.
            var offset = hash[hash.Length - 1] & 0x0f;
            // Masking the top bit leaves a non-negative 31-bit number.
            var value = ((hash[offset] & 0x7f) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            // The last six decimal digits are kept and zero-padded; for example, 1234 becomes
            // "001234".
            return (value % 1000000).ToString("D6");
        }

        /// <summary>
        /// A code that no step within an hour either side of now gives.
        /// </summary>
        private static string WrongCode(string secret)
        {
            var codes = new HashSet<string>();
            // From -3600 to 3600 in 30-second steps gives 241 samples.
            for (var seconds = -3600; seconds <= 3600; seconds += 30)
            {
                codes.Add(Code(secret, DateTime.UtcNow.AddSeconds(seconds)));
            }

            var wrong = 0;
            // The smallest six-digit string not among the at most 241 codes; the loop ends by
            // wrong = 241 at the latest.
            while (codes.Contains(wrong.ToString("D6")))
            {
                wrong++;
            }

            return wrong.ToString("D6");
        }
    }
}
