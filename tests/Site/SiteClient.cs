using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Gemini.Tests.Site
{
    /// <summary>
    /// Requests to the running site, as a browser and as a REST client make them: scripts/start must have started it
    /// at http://127.0.0.1:8080/ (or at GEMINI_SITE_URL), administrator "admin" with the first password "admin".
    /// </summary>
    public static class SiteClient
    {
        public static readonly Uri Site = new Uri(Environment.GetEnvironmentVariable("GEMINI_SITE_URL") ?? "http://127.0.0.1:8080/");

        public const string Admin = "admin";

        public const string AdminPassword = "admin";

        /// <summary>A browser with its own cookies; Ajax marks its requests as the pages' scripts do.</summary>
        public static HttpClient Browser(bool ajax = false)
        {
            var browser = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true }) { BaseAddress = Site };
            if (ajax) browser.DefaultRequestHeaders.Add("X-Requested-With", "XMLHttpRequest");
            return browser;
        }

        public static HttpResponseMessage SignIn(HttpClient browser, string username = Admin, string password = AdminPassword)
        {
            return Post(browser, "account/login", new Dictionary<string, string> { { "Username", username }, { "regular-password", password } });
        }

        /// <summary>A browser signed in as the administrator.</summary>
        public static HttpClient AdminBrowser()
        {
            var browser = Browser(true);
            SignIn(browser);
            return browser;
        }

        public static HttpResponseMessage Post(HttpClient client, string url, IEnumerable<KeyValuePair<string, string>> form)
        {
            return client.PostAsync(url, new FormUrlEncodedContent(form)).Result;
        }

        public static string Body(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The JSON answer of an Ajax action ({ Success, Message, Result }) or of the REST API.</summary>
        public static JObject Json(HttpResponseMessage response)
        {
            return JObject.Parse(Body(response));
        }

        public static string PathOf(HttpResponseMessage response)
        {
            return response.RequestMessage.RequestUri.AbsolutePath.ToLowerInvariant();
        }

        /// <summary>A REST client authenticated as the user (Basic: user name and the base64 MD5 hash of the password).</summary>
        public static HttpClient Api(string username = Admin, string password = AdminPassword)
        {
            var secret = Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(password)));
            var api = new HttpClient { BaseAddress = Site };
            api.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + secret)));
            return api;
        }

        public static HttpResponseMessage PostJson(HttpClient api, string url, JObject body)
        {
            return api.PostAsync(url, new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result;
        }

        /// <summary>Makes a project of the seeded process template "basic" (id 1) through the REST API; returns its id.</summary>
        public static int CreateProject(HttpClient api, string code, string name = null)
        {
            var created = PostJson(api, "api/projects", new JObject { { "Code", code }, { "Name", name ?? "Site test " + code }, { "Active", true }, { "TemplateId", 1 } });
            if (created.StatusCode != HttpStatusCode.OK) throw new InvalidOperationException("api/projects answered " + created.StatusCode + ": " + Body(created));
            return (int)Json(created)["BaseEntity"]["Id"];
        }

        /// <summary>Makes an item in the project through the REST API; returns its id.</summary>
        public static int CreateItem(HttpClient api, int projectId, string title)
        {
            var created = PostJson(api, "api/items", new JObject { { "ProjectId", projectId }, { "Title", title } });
            if (created.StatusCode != HttpStatusCode.OK) throw new InvalidOperationException("api/items answered " + created.StatusCode + ": " + Body(created));
            return (int)Json(created)["BaseEntity"]["Id"];
        }

        public static void DeleteProject(HttpClient api, int projectId)
        {
            api.DeleteAsync("api/projects/" + projectId).Wait();
        }

        /// <summary>A project code no other test run uses at the same time.</summary>
        public static string NewCode(string prefix)
        {
            return prefix + new Random().Next(1000, 9999);
        }
    }
}
