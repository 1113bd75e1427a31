/*
 * Checks the browser-facing sign-in flow through Browser(), an HttpClient with its own cookie jar
 * that follows redirects, so PathOf reports the page a request finally landed on. A request that
 * needs sign-in counts as refused when it lands on /account/login showing the password field.
 * Tests that need data make it through the REST API as the administrator and delete it in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static Gemini.Tests.Site.SiteClient;

namespace Gemini.Tests.Site
{
    /// <summary>
    /// Sign-in and sign-out through the running site (SiteClient).
    /// </summary>
    public class SignInTests
    {
        [Fact]
        public void Root_shows_the_sign_in_page()
        {
            using (var browser = Browser())
            {
                // An empty relative URL asks for the site root.
                var response = browser.GetAsync("").Result;

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("name=\"regular-password\"", Body(response));
            }
        }

        [Fact]
        public void Wrong_password_is_refused_with_the_sites_message()
        {
            using (var browser = Browser())
            {
                // The wrong password is the right one with a prefix, so only the password differs.
                var response = SignIn(browser, Admin, "not-" + AdminPassword);
                var body = Body(response);

                // The answer stays on account/login with the message instead of moving on.
                Assert.Equal("/account/login", PathOf(response));
                Assert.Contains("The user name or password is not correct.", body);
                Assert.Contains("name=\"regular-password\"", body);
                // No sign-in cookie was kept, so the dashboard sends the same browser to the login
                // page.
                Assert.Equal("/account/login", PathOf(browser.GetAsync("dashboard").Result));
            }
        }

        [Fact]
        public void The_user_list_of_a_project_asks_for_sign_in_first()
        {
            using (var api = Api())
            {
                var projectId = CreateProject(api, NewCode("SA"));
                try
                {
                    using (var browser = Browser())
                    {
                        // The list the item's follower box reads (its path holds "account/"), asked for without signing in.
                        var response = browser.GetAsync("project/" + projectId + "/account/getusersdropdown?term=adm").Result;

                        Assert.Equal("/account/login", PathOf(response));
                        Assert.Contains("name=\"regular-password\"", Body(response));
                    }
                }
                finally
                {
                    DeleteProject(api, projectId);
                }
            }
        }

        [Fact]
        public void A_posted_facebook_profile_signs_nobody_in_while_facebook_sign_in_is_off()
        {
            using (var api = Api())
            {
                var name = NewCode("fb");
                // The user exists with this e-mail address, so the refusal cannot come from an
                // unknown address.
                var userId = CreateUser(api, name, "pass-" + name, name + "@example.com");
                try
                {
                    using (var browser = Browser())
                    {
                        // The fields the Facebook script posts, naming the user's e-mail address
                        var answer = Json(Post(browser, "account/registerfb", "user[verified]", "true", "user[email]", name + "@example.com", "user[link]", "https://www.facebook.com/" + name));

                        // Both the false Success and the dashboard still landing on login show
                        // that no session was made.
                        Assert.False((bool)answer["Success"]);
                        Assert.Equal("/account/login", PathOf(browser.GetAsync("dashboard").Result));
                    }
                }
                finally
                {
                    DeleteUser(api, userId);
                }
            }
        }

        [Fact]
        public void Administrator_signs_in_to_the_dashboard_that_lists_the_projects_and_signs_out()
        {
            // A project made through the site's REST API, as the administrator (password hash as the secret)
            var code = SiteClient.NewCode("ST");

            using (var api = SiteClient.Api())
            {
                // Posted without a TemplateId, unlike CreateProject, and the status is asserted
                // here instead of thrown.
                var created = api.PostAsync("api/projects", new StringContent(new JObject { { "Code", code }, { "Name", "Site test " + code }, { "Active", true } }.ToString(), Encoding.UTF8, "application/json")).Result;
                Assert.Equal(HttpStatusCode.OK, created.StatusCode);
                var projectId = (int)JObject.Parse(Body(created))["BaseEntity"]["Id"];

                try
                {
                    using (var browser = Browser())
                    {
                        // SignIn follows the redirect, so its answer is the dashboard page itself.
                        var dashboard = SignIn(browser, Admin, AdminPassword);

                        Assert.Equal(HttpStatusCode.OK, dashboard.StatusCode);
                        Assert.Equal("/dashboard", PathOf(dashboard));
                        Assert.Contains("Site test " + code, Body(dashboard));
                        // The page's icon, as a browser asks for it (a missing one went on to /500, and the next page answered 500)
                        Assert.Equal("image/x-icon", browser.GetAsync("favicon.ico").Result.Content.Headers.ContentType.MediaType);
                        // The next page must still answer 200 after the icon request.
                        Assert.Equal(HttpStatusCode.OK, browser.GetAsync("dashboard").Result.StatusCode);

                        // Signing out lands on the login page, and the dashboard requested
                        // afterwards lands there too.
                        var signedOut = browser.GetAsync("account/logout").Result;

                        Assert.Equal("/account/login", PathOf(signedOut));
                        Assert.Contains("name=\"regular-password\"", Body(signedOut));
                        Assert.Equal("/account/login", PathOf(browser.GetAsync("dashboard").Result));
                    }
                }
                finally
                {
                    // Waits for the delete but ignores its status.
                    api.DeleteAsync("api/projects/" + projectId).Wait();
                }
            }
        }
    }
}
