/*
 * End-to-end tests of the svn commit hook against the running site. The constructor authenticates
 * an HTTP client as the administrator and starts the LegacyApiServer process on a free port. It
 * waits for that process's ready line, then points the hook at it with SetGeminiUrl. The base
 * class supplies root, Commit, Run and Youngest. One test creates a project and an item over the
 * API, commits with a message naming the item, and checks the stored comment and file records. The
 * other names an unknown item and expects the commit to be refused. Dispose stops the process and
 * deletes any created project.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Gemini.Tests.Hook
{
    /// <summary>
    /// The hook against the running site (scripts/start: http://127.0.0.1:8080/, administrator admin/admin)
    /// through the older-API stand-in stubs/LegacyApiServer, which this test starts on a free port.
    /// </summary>
    public class CommitToItemTests : HookTest
    {
        /// <summary>
        /// The site address, which is also passed to the process as its second argument.
        /// </summary>
        private static readonly Uri Site = new Uri("http://127.0.0.1:8080/");

        private readonly HttpClient api = new HttpClient { BaseAddress = Site };
        private readonly Process legacyApi;
        /// <summary>
        /// Set only once a test has created its project, so Dispose deletes nothing when it stays
        /// 0.
        /// </summary>
        private int projectId;

        public CommitToItemTests()
        {
            // The site takes the Base64 of the password's MD5 digest as the secret, as the stand-in passes it on
            string secret = Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("admin")));
            // The Basic credentials pair admin with that Base64 digest, not with the plain
            // password.
            api.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + secret)));

            // The prefix the process listens on, on a port from the base class's FreePort.
            string prefix = "http://127.0.0.1:" + FreePort() + "/";
            string server = Path.Combine(repoRoot, "stubs", "LegacyApiServer", "bin", configuration, "net48", "LegacyApiServer.exe");
            // Runs the built executable under mono, passing the listen prefix and the site
            // address. The path follows the build configuration and the net48 output folder.
            legacyApi = Process.Start(new ProcessStartInfo("mono", "\"" + server + "\" " + prefix + " " + Site)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // It prints one line once it listens
            Assert.StartsWith("Legacy API stand-in listening", legacyApi.StandardOutput.ReadLine());
            // Drains the rest of the output in the background so a full pipe cannot stall the
            // process. The task is not awaited.
            legacyApi.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            // The hook now sends its calls to the local process instead of to the site directly.
            SetGeminiUrl(prefix.TrimEnd('/'));
        }

        public override void Dispose()
        {
            // Stops the process only if it is still running.
            if (!legacyApi.HasExited)
                legacyApi.Kill();
            legacyApi.Dispose();
            // The refusal test creates no project, so no delete is sent for it.
            if (projectId != 0)
                api.DeleteAsync("api/projects/" + projectId).Wait();
            api.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Sends one request with an optional JSON body and parses the reply as JSON. A non-success
        /// status fails the test with the method, URL, status code and body text.
        /// </summary>
        private JToken Send(HttpMethod method, string url, JObject body = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, url);
            if (body != null)
                request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
            // Blocks on the async calls, because the tests are synchronous.
            HttpResponseMessage response = api.SendAsync(request).Result;
            string text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, method + " " + url + ": " + (int)response.StatusCode + " " + text);
            return JToken.Parse(text);
        }

        [Fact]
        public void CommitNamingAnItemGoesInAndTheItemShowsItsCommentAndFiles()
        {
            // A random four-digit suffix, such as SVN4821, for the project code.
            string code = "SVN" + new Random().Next(1000, 9999);
            // Uses the first template the API lists.
            int templateId = (int)Send(HttpMethod.Get, "api/template").First()["Id"];
            // Created objects come back with their id under BaseEntity.
            projectId = (int)Send(HttpMethod.Post, "api/projects", new JObject { { "Code", code }, { "Name", "Hook test " + code }, { "TemplateId", templateId }, { "Active", true } })["BaseEntity"]["Id"];
            int itemId = (int)Send(HttpMethod.Post, "api/items", new JObject { { "ProjectId", projectId }, { "Title", "Linked to commits" }, { "Description", "made by the hook test" } })["BaseEntity"]["Id"];
            // Adds b.txt to the working copy so the commit holds two files; the expected comment
            // lists a.txt alongside it.
            File.WriteAllText(Path.Combine(root, "wc", "b.txt"), "b");
            Run("svn", "add", "-q", Path.Combine(root, "wc", "b.txt"));

            Result commit = Commit("GEM:" + itemId + " two files");

            Assert.True(commit.ExitCode == 0, commit.Error);
            // A youngest revision of 1 means this commit made the first revision.
            Assert.Equal("1", Youngest());
            string author = Run("svnlook", "author", Path.Combine(root, "repo")).Output.Trim();
            string repository = "file://" + Path.Combine(root, "repo");

            JToken comment = Assert.Single(Send(HttpMethod.Get, "api/items/" + itemId + "/comments"))["BaseEntity"];
            // The expected HTML holds the revision, author and repository URL, then the message,
            // then each changed path with its action. CRLF is turned into LF before comparing.
            Assert.Equal("<p><b>Subversion revision 1</b> by " + author + " in " + repository + "</p>\n<p>GEM:" + itemId + " two files</p>\n"
                + "<p>/a.txt (Added)<br/>/b.txt (Added)<br/></p>", ((string)comment["Comment"]).Replace("\r\n", "\n"));

            JToken files = Send(HttpMethod.Get, "api/items/" + itemId + "/sourcecontrolfiles");
            // Names are sorted before comparing, since the API's order is not part of the check.
            Assert.Equal(new[] { "a.txt", "b.txt" }, files.Select(f => (string)f["Name"]).OrderBy(n => n));
            Assert.All(files, f => Assert.Equal(repository, (string)f["Repository"]));
            // Both files sit at the repository root, so their Path is empty.
            Assert.All(files, f => Assert.Equal("", (string)f["Path"]));
        }

        [Fact]
        public void CommitNamingAnItemThatDoesNotExistIsRefused()
        {
            Result commit = Commit("GEM:987654321 fixed");

            Assert.NotEqual(0, commit.ExitCode);
            Assert.Contains("Unknown Issue ID: 987654321. Commit Failed, ending.", commit.Error);
            // The repository still has no revision, so the refused commit stored nothing.
            Assert.Equal("0", Youngest());
        }
    }
}
