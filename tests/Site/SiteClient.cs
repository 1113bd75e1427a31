using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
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

        /// <summary>Posts a form given as names and values in turn ("Name", "value", …); a name may repeat, as a list's choices do.</summary>
        public static HttpResponseMessage Post(HttpClient client, string url, params string[] namesAndValues)
        {
            var form = new List<KeyValuePair<string, string>>();
            for (var i = 0; i + 1 < namesAndValues.Length; i += 2) form.Add(new KeyValuePair<string, string>(namesAndValues[i], namesAndValues[i + 1]));
            return Post(client, url, form);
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

        /// <summary>Makes an active user through the REST API (its password stored as the API stores it: the base64 MD5 hash); returns its id.</summary>
        public static int CreateUser(HttpClient api, string username, string password, string email)
        {
            var hash = Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(password)));
            var created = PostJson(api, "api/users", new JObject { { "Username", username }, { "Firstname", "Site" }, { "Surname", username }, { "Email", email }, { "Password", hash }, { "Active", true } });
            if (created.StatusCode != HttpStatusCode.OK) throw new InvalidOperationException("api/users answered " + created.StatusCode + ": " + Body(created));
            return (int)Json(created)["BaseEntity"]["Id"];
        }

        public static void DeleteUser(HttpClient api, int userId)
        {
            api.DeleteAsync("api/users/" + userId).Wait();
        }

        /// <summary>
        /// Points the site's outgoing e-mail at the local SMTP server that scripts/mail-setup starts (Configure, System,
        /// E-mail), or back to none; mail to mailtest@&lt;any domain&gt; lands in /var/mail/mailtest. The switches named
        /// (AlertsEnabled, EmailResource, …) are on with it; off, every switch is off.
        /// </summary>
        public static void UseLocalMail(HttpClient adminBrowser, bool on = true, params string[] switches)
        {
            var form = new Dictionary<string, string>
            {
                { "SmtpServer", on ? "127.0.0.1" : "" }, { "SmtpPort", on ? "2525" : "" }, { "AuthMode", "None" },
                { "From", on ? "gemini@localhost" : "" }, { "DisplayName", on ? "Gemini" : "" }
            };
            foreach (var name in on ? switches : new string[0]) form[name] = "true";
            var saved = Post(adminBrowser, "configure/System/Email/savedata", form);
            if (!(bool)Json(saved)["Success"]) throw new InvalidOperationException("The e-mail settings were not saved: " + Body(saved));
        }

        /// <summary>The texts of the messages in the local mailbox that name the marker (base64 parts decoded), oldest first.</summary>
        public static List<string> Mails(string marker)
        {
            var found = new List<string>();
            if (!File.Exists("/var/mail/mailtest")) return found;
            foreach (var message in Regex.Split(File.ReadAllText("/var/mail/mailtest"), "\n(?=From )"))
            {
                var text = Regex.Replace(message, "(?<=\n\n)[A-Za-z0-9+/=\r\n]+$", part =>
                {
                    try { return Encoding.UTF8.GetString(Convert.FromBase64String(part.Value)); } catch (FormatException) { return part.Value; }
                });
                if (text.Contains(marker)) found.Add(text);
            }
            return found;
        }

        /// <summary>The text of the newest message in the local mailbox that names the marker, or null after 10 s.</summary>
        public static string WaitForMail(string marker)
        {
            for (var i = 0; i < 50; i++)
            {
                var mails = Mails(marker);
                if (mails.Count > 0) return mails[mails.Count - 1];
                Thread.Sleep(200);
            }
            return null;
        }

        /// <summary>A project code no other test run uses at the same time.</summary>
        public static string NewCode(string prefix)
        {
            return prefix + new Random().Next(1000, 9999);
        }
    }
}
