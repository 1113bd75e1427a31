/*
 * Drives the account pages of the running site over HTTP through SiteClient's helpers for clients,
 * posts and JSON. Each test names what it makes with NewCode and acts through separate clients: an
 * administrator browser, the API client and Browser clients for visitors and users. It then
 * asserts on the path a response ends on, on page markup, or on the Success and Result fields of
 * JSON answers. Site-wide settings a test turns on, the user options and local mail, are switched
 * back in a finally block, together with deleting the users it made. SaveUserOptions posts the
 * whole options form, so each call also turns off every switch it is not given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Gemini.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;
using static Gemini.Tests.Site.SiteClient;

namespace Gemini.Tests.Site
{
    /// <summary>
    /// The account jobs through the running site, as the pages post them: self-registration, a forgotten password,
    /// the profile (name, password, API key, two-factor set-up), inviting co-workers and translating a text in place.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// Saves the user options (Configure, People, User options) as their form posts them, every field present;
        /// unnamed switches are off and the password policy keeps its default minimum.
        /// </summary>
        private static void SaveUserOptions(HttpClient admin, params string[] switches)
        {
            // Every text field of the form is sent, each one empty, so the post is complete even
            // though only the switches matter to these tests.
            var form = new[] { "FacebookAppId", "ResetPasswordEmailSubjectLine", "ResetPasswordEmailMessage", "PortalWelcomeTitle", "PortalWelcomeMessage",
                "GoogleClientId", "GoogleClientSecret", "Auth0ClientId", "Auth0ClientSecretId", "Auth0Domain" }.ToDictionary(f => f, f => "");
            // MinimumLetters is sent as 6 on every call; the passwords these tests use, such as
            // pass1234 and new12345, have eight characters.
            form["MinimumLetters"] = "6";
            // A switch is sent only when it is named, as a browser leaves an unchecked box out of
            // a post; SaveUserOptions(admin) with no names is how the finally blocks undo
            // AllowRegistrations and Enable2FA.
            foreach (var name in switches) form[name] = "true";
            var saved = Post(admin, "configure/People/UserOptions/savedata", form);
            // The response body becomes the assertion's message, so a refused save shows the
            // site's own answer.
            Assert.True((bool)Json(saved)["Success"], Body(saved));
        }

        /// <summary>
        /// Looks a user up by name through the API and reads BaseEntity.Id; the name is escaped
        /// because the names passed here include e-mail addresses.
        /// </summary>
        private static int UserId(HttpClient api, string username)
        {
            return (int)Json(api.GetAsync("api/users/username/" + Uri.EscapeDataString(username)).Result)["BaseEntity"]["Id"];
        }

        [Fact]
        public void A_new_user_registers_and_signs_in_and_a_second_registration_of_the_name_is_refused()
        {
            var email = NewCode("reg") + "@example.com";
            var form = new Dictionary<string, string> { { "Firstname", "New" }, { "Surname", "User" }, { "Email", email }, { "regular-password", "pass1234" }, { "confirmpassword", "pass1234" } };

            using (var admin = AdminBrowser())
            using (var api = Api())
            using (var visitor = Browser())
            {
                // Before the options are saved, registration is off and the register page ends on
                // the sign-in page after its redirect.
                Assert.Equal("/account/login", PathOf(visitor.GetAsync("account/register").Result));
                // With AllowRegistrations on, the sign-in page is expected to offer the register
                // link and the register page to show its form, both checked by markup next.
                SaveUserOptions(admin, "AllowRegistrations");
                try
                {
                    Assert.Contains("id=\"register-link\"", Body(visitor.GetAsync("account/login").Result));
                    Assert.Contains("name=\"confirmpassword\"", Body(visitor.GetAsync("account/register").Result));

                    // A successful registration redirects to the sign-in page; posting the
                    // identical form again, with the same e-mail, stays on a page showing the
                    // duplicate message.
                    Assert.Equal("/account/login", PathOf(Post(visitor, "account/register", form)));
                    Assert.Contains("A user with this name or e-mail address already exists.", Body(Post(visitor, "account/register", form)));

                    using (var user = Browser())
                    {
                        // A separate client signs in with the e-mail as its name, so the new
                        // account is shown to work on its own, apart from the visitor's client.
                        Assert.Equal("/dashboard", PathOf(SignIn(user, email, "pass1234")));
                    }
                }
                finally
                {
                    // Registration is switched off first and the user is then removed by looking
                    // up the e-mail, so the options go back to their defaults even when an
                    // assertion above failed.
                    SaveUserOptions(admin);
                    DeleteUser(api, UserId(api, email));
                }
            }
        }

        [Fact]
        public void A_forgotten_password_is_reset_through_the_e_mailed_link_which_works_once()
        {
            var username = NewCode("forgot");
            var email = "mailtest@" + username + ".example";

            using (var admin = AdminBrowser())
            using (var api = Api())
            {
                var userId = CreateUser(api, username, "old12345", email);
                // While local mail is on, WaitForMail reads the reminder; the finally block turns
                // it off again with UseLocalMail(admin, false).
                UseLocalMail(admin);
                try
                {
                    using (var visitor = Browser())
                    {
                        Assert.Equal("/account/login", PathOf(Post(visitor, "account/password/reminder", new Dictionary<string, string> { { "email", email } })));
                    }
                    // A null from WaitForMail fails the test here, before the link is searched
                    // for.
                    var mail = WaitForMail(email);
                    Assert.NotNull(mail);
                    var link = Regex.Match(mail, "http\\S*account/password/reset\\?z=[^\\s<\"]+").Value;

                    using (var visitor = Browser())
                    {
                        var page = visitor.GetAsync(link).Result;
                        Assert.Equal("/account/password", PathOf(page));

                        // Differing the-password and confirm-password keep the visitor on the
                        // password page with an error; Id names the user whose password is being
                        // reset.
                        var mismatch = Post(visitor, "account/password", new Dictionary<string, string> { { "Id", userId.ToString() }, { "the-password", "new12345" }, { "confirm-password", "other123" } });
                        Assert.Equal("/account/password", PathOf(mismatch));
                        Assert.Contains("class=\"error\"", Body(mismatch));

                        // Matching fields save and redirect to the dashboard.
                        var saved = Post(visitor, "account/password", new Dictionary<string, string> { { "Id", userId.ToString() }, { "the-password", "new12345" }, { "confirm-password", "new12345" } });
                        Assert.Equal("/dashboard", PathOf(saved));
                    }

                    using (var user = Browser())
                    {
                        // The new password works from a fresh client signing in under the user
                        // name, not under the e-mail.
                        Assert.Equal("/dashboard", PathOf(SignIn(user, username, "new12345")));
                    }
                    using (var visitor = Browser())
                    {
                        // Opening the same link a second time now ends on the sign-in page, which
                        // shows that the link works only once.
                        Assert.Equal("/account/login", PathOf(visitor.GetAsync(link).Result));
                    }
                }
                finally
                {
                    UseLocalMail(admin, false);
                    DeleteUser(api, userId);
                }
            }
        }

        [Fact]
        public void The_profile_saves_the_name_refuses_a_wrong_current_password_and_makes_an_api_key_that_authenticates()
        {
            var username = NewCode("profile");

            using (var api = Api())
            {
                var userId = CreateUser(api, username, "pass1234", username + "@example.com");
                try
                {
                    // All of the profile calls below go through this signed-in client; the API key
                    // made here is then tried from separate clients.
                    using (var user = Browser(true))
                    {
                        SignIn(user, username, "pass1234");
                        // The profile answers with JSON whose Result.data.modal holds the popup's
                        // HTML.
                        var modal = (string)Json(user.GetAsync("account/profile").Result)["Result"]["data"]["modal"];
                        Assert.Contains("name=\"the-password\"", modal);
                        // The popup's picture: a user with none (and no Gravatar, offline) gets the shipped placeholder
                        var picture = user.GetAsync("account/picture/" + userId + "/true").Result;
                        Assert.Equal(HttpStatusCode.OK, picture.StatusCode);
                        Assert.Equal("image/png", picture.Content.Headers.ContentType.MediaType);
                        // The form posts the zone its list shows chosen, or its first one when the user's zone is not offered
                        var zones = Regex.Match(modal, "name=\"Timezone\"[^>]*>([\\s\\S]*?)</select>").Groups[1].Value;
                        var chosen = Regex.Match(zones, "<option selected=\"selected\" value=\"([^\"]+)\"");
                        // Prefers the selected option's value and falls back to the first value
                        // attribute in the list when none is selected.
                        var zone = (chosen.Success ? chosen : Regex.Match(zones, "value=\"([^\"]+)\"")).Groups[1].Value;

                        // No password fields are posted, so only the name and settings are saved;
                        // fullname in the answer joins first name and surname, here "Renamed
                        // Person".
                        var saved = Json(Post(user, "account/profile", new Dictionary<string, string> { { "Firstname", "Renamed" }, { "Surname", "Person" }, { "Timezone", zone }, { "Culture", "en-US" }, { "Language", "en-US" } }));
                        Assert.True((bool)saved["Success"]);
                        Assert.Equal("Renamed Person", (string)saved["Result"]["data"]["fullname"]);
                        // After the save, the user's stored Timezone is expected to equal the
                        // site's DefaultTimeZoneId from the admin configuration.
                        Assert.Equal((string)Json(api.GetAsync("api/admin/configuration").Result)["DefaultTimeZoneId"]["Id"], (string)Json(api.GetAsync("api/users/" + userId).Result)["BaseEntity"]["Timezone"]);

                        // A wrong current-password refuses the whole save with the message checked
                        // below, even though the two new password fields match.
                        var refused = Json(Post(user, "account/profile", new Dictionary<string, string> { { "Timezone", zone }, { "Culture", "en-US" }, { "Language", "en-US" },
                            { "current-password", "wrong" }, { "the-password", "new12345" }, { "confirm-password", "new12345" } }));
                        Assert.False((bool)refused["Success"]);
                        Assert.Equal("Current Password is incorrect", (string)refused["Message"]);

                        // Posting with no body makes a key, which the answer returns as
                        // Result.data.
                        var key = (string)Json(user.PostAsync("account/apikey", null).Result)["Result"]["data"];
                        using (var keyed = new HttpClient { BaseAddress = SiteClient.Site })
                        {
                            // Basic authentication carries base64 of name:key, with the API key in
                            // place of the password.
                            keyed.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username + ":" + key)));
                            var me = keyed.GetAsync("api/users/username/" + username).Result;
                            Assert.Equal(HttpStatusCode.OK, me.StatusCode);
                            // Firstname Renamed shows that the earlier profile save reached the
                            // user the API reads.
                            Assert.Equal("Renamed", (string)Json(me)["BaseEntity"]["Firstname"]);
                        }
                    }
                    using (var stranger = new HttpClient { BaseAddress = SiteClient.Site })
                    {
                        stranger.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username + ":not-the-key")));
                        // A wrong key is answered 403 Forbidden, and the status is compared with
                        // that code.
                        Assert.Equal(HttpStatusCode.Forbidden, stranger.GetAsync("api/users/username/" + username).Result.StatusCode);
                    }
                }
                finally
                {
                    DeleteUser(api, userId);
                }
            }
        }

        [Fact]
        public void Two_factor_set_up_in_the_profile_takes_the_first_code_and_then_the_sign_in_asks_for_one()
        {
            var username = NewCode("mfa");

            using (var admin = AdminBrowser())
            using (var api = Api())
            {
                var userId = CreateUser(api, username, "pass1234", username + "@example.com");
                // With Enable2FA on, the profile modal is expected to carry the customerSecretKey
                // field read below.
                SaveUserOptions(admin, "Enable2FA");
                try
                {
                    using (var user = Browser(true))
                    {
                        SignIn(user, username, "pass1234");
                        var modal = (string)Json(user.GetAsync("account/profile").Result)["Result"]["data"]["modal"];
                        // The secret from the customerSecretKey field is posted back with each
                        // code, so the site checks the code against that secret.
                        var secret = Regex.Match(modal, "name=\"customerSecretKey\" value=\"([^\"]+)\"").Groups[1].Value;
                        Assert.NotEmpty(secret);
                        var form = new Dictionary<string, string> { { "Timezone", "UTC" }, { "Culture", "en-US" }, { "Language", "en-US" }, { "customerSecretKey", secret } };

                        // A code certain to be wrong: 000000 unless that happens to be the current
                        // code, in which case 111111, so the refusal cannot pass by chance.
                        form["validationKey"] = "000000" == TwoFactorTests.Code(secret, DateTime.UtcNow) ? "111111" : "000000";
                        Assert.False((bool)Json(Post(user, "account/profile", form))["Success"]);

                        // The code computed from the secret for the current UTC time is accepted,
                        // which completes the set-up.
                        form["validationKey"] = TwoFactorTests.Code(secret, DateTime.UtcNow);
                        Assert.True((bool)Json(Post(user, "account/profile", form))["Success"]);
                    }
                    using (var user = Browser())
                    {
                        // A fresh client's password sign-in now returns a page asking for the
                        // one-time code, and the dashboard still sends that client to sign-in
                        // because no code was given.
                        var next = SignIn(user, username, "pass1234");
                        Assert.Contains("onetimepasswordcode", Body(next));
                        Assert.Equal("/account/login", PathOf(user.GetAsync("dashboard").Result));
                    }
                }
                finally
                {
                    SaveUserOptions(admin);
                    DeleteUser(api, userId);
                }
            }
        }

        [Fact]
        public void An_invited_co_worker_gets_the_invitation_and_is_a_user()
        {
            var email = "mailtest@" + NewCode("cowork") + ".example";

            using (var admin = AdminBrowser())
            using (var api = Api())
            {
                // The co-workers dialog's HTML sits in Result.body and is expected to hold the
                // form that posts to coworkers/add.
                Assert.Contains("action=\"/coworkers/add\"", (string)Json(admin.GetAsync("coworkers/show").Result)["Result"]["body"]);
                UseLocalMail(admin);
                try
                {
                    // Inviting by address alone makes a user: the mail and the API lookup below
                    // both use the e-mail as the username.
                    var sent = Json(Post(admin, "coworkers/add", new Dictionary<string, string> { { "to", email }, { "subject", "Join us" }, { "message", "Sign in at {url}" } }));
                    Assert.True((bool)sent["Success"]);

                    var mail = WaitForMail(email);
                    Assert.NotNull(mail);
                    Assert.Contains("Username: " + email, mail);
                    Assert.Equal(email, (string)Json(api.GetAsync("api/users/username/" + Uri.EscapeDataString(email)).Result)["BaseEntity"]["Email"]);
                }
                finally
                {
                    UseLocalMail(admin, false);
                    // Local mail is switched off first, then the invited user is found by the
                    // e-mail as username and deleted.
                    DeleteUser(api, UserId(api, email));
                }
            }
        }

        [Fact]
        public void A_text_translated_in_place_is_listed_by_the_translation_editor_and_the_texts_of_keys_are_served()
        {
            // A random number from 100000 to 999998 (Next excludes its upper bound) keeps one
            // run's key apart from another's.
            var key = "STUS_" + new Random().Next(100000, 999999) + "_Name";

            using (var admin = AdminBrowser())
            {
                // keys takes a JSON array of key names, escaped into the query; the Dashboard
                // key's text is expected to be Dashboard.
                var texts = Json(admin.GetAsync("resources/get?keys=" + Uri.EscapeDataString("[\"Dashboard\"]")).Result);
                Assert.Equal("Dashboard", (string)texts["Result"]["data"][0]["Value"]);
                // Without keys, the call answers with Success false.
                Assert.False((bool)Json(admin.GetAsync("resources/get").Result)["Success"]);

                // The editor for a key with no text yet still offers the en-US language option.
                var editor = (string)Json(admin.GetAsync("system/getbykey?key=" + key).Result)["Result"]["data"];
                Assert.Contains("<option value=\"en-US\">English</option>", editor);
                try
                {
                    // Saving the key's en-US property stores the text, and the editor then shows
                    // it as an input value.
                    Post(admin, "configure/Templates/Translation/saveproperty", new Dictionary<string, string> { { "id", key }, { "property", "en-US" }, { "value", "Waiting for customer" } });

                    editor = (string)Json(admin.GetAsync("system/getbykey?key=" + key).Result)["Result"]["data"];
                    Assert.Contains("value=\"Waiting for customer\"", editor);
                }
                finally
                {
                    // Posts an empty value for en-US, so the key does not keep the test's text
                    // after the run.
                    Post(admin, "configure/Templates/Translation/saveproperty", new Dictionary<string, string> { { "id", key }, { "property", "en-US" }, { "value", "" } });
                }
            }
        }
    }
}
