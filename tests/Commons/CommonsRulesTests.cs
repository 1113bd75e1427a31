/*
 * Pins rules of the commons assembly that stored data and other parts depend on. These include how
 * an IssuesFilter survives a JSON round trip, how secrets encrypt and decrypt, and how a license
 * summary decides the edition. The last test loads an older build of the commons assembly by
 * reflection and checks the XML that its REST helper writes for a request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.System;
using Xunit;

namespace Gemini.Tests.Commons
{
    public class CommonsRulesTests
    {
        [Fact]
        public void A_saved_filter_keeps_its_negations_and_system_filter_and_drops_any_markers()
        {
            // Each list uses its own marker value: 0 in Projects, -1 in Components and Resources.
            // So "0|4|7" gives 4 and 7, and "-1|12|" gives 12 alone.
            var filter = new IssuesFilter { Projects = "0|4|7", Components = "-1|12|", Resources = "3|-1|5|", SystemFilter = IssuesFilter.SystemFilterTypes.ClearIssues };
            filter.ComponentsNot = true;

            // This is the same JSON form the filter is saved in.
            var saved = filter.ToJson().FromJson<IssuesFilter>();

            Assert.True(saved.ComponentsNot);
            Assert.False(saved.ProjectsNot);
            Assert.Equal(new List<int> { 4, 7 }, saved.GetProjects());
            Assert.Equal(new List<int> { 12 }, saved.GetComponents());
            // A marker between two ids goes alone, leaving both ids apart.
            Assert.Equal(new List<int> { 3, 5 }, saved.GetResources());
            // The repository reads ClearIssues; the stored number is RecentlyClosedIssues' (15).
            Assert.Equal(15, (int)saved.SystemFilter);
        }

        [Fact]
        public void Secrets_decrypt_with_their_key_only_and_encrypt_the_same_way_each_time()
        {
            var stored = SecretsHelper.Encrypt("mail-password", SecretsHelper.EncryptionKey);

            // The same input and key give the same output on each call, so a stored value can be
            // compared by encrypting again.
            Assert.Equal(stored, SecretsHelper.Encrypt("mail-password", SecretsHelper.EncryptionKey));
            Assert.NotEqual("mail-password", stored);
            Assert.Equal("mail-password", SecretsHelper.Decrypt(stored, SecretsHelper.EncryptionKey));
            // A wrong key throws; it does not return garbled text.
            Assert.ThrowsAny<Exception>(() => SecretsHelper.Decrypt(stored, "another key"));
            Assert.Equal(10, SecretsHelper.GeneratePassword().Length);
        }

        [Fact]
        public void Without_a_key_the_free_edition_has_no_help_desk()
        {
            // A free summary with one user is the personal edition, which includes no help desk.
            var free = new LicenseSummary { IsFree = true, MaxUsersAllowed = 1 };
            Assert.True(free.IsGeminiPersonal());
            Assert.False(free.HasBreeze());

            // IsFree is left false here. A help desk product marked as a trial is enough for
            // HasBreeze and for the trial edition.
            var trial = new LicenseSummary { MaxUsersAllowed = 10 };
            trial.CoreProducts.Add(new LicensedProduct { Product = ProductName.HelpDesk, IsTrial = true });
            Assert.True(trial.HasBreeze());
            Assert.True(trial.IsGeminiTrial());
            Assert.False(trial.IsGeminiPersonal());
        }

        [Fact]
        public void The_older_api_helper_writes_a_request_and_its_header_as_xml()
        {
            // The older REST API's helper is in the hook's copy of the commons assembly.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test output folder to the folder that holds Gemini.sln. TrimEnd
            // removes the trailing slash so that GetDirectoryName moves up a level instead of only
            // dropping the separator.
            while (!File.Exists(Path.Combine(root, "Gemini.sln")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            // For a base folder such as ".../bin/Debug/net48/", the parent's name is "Debug",
            // which is used to find the matching build.
            var configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            // The assembly is loaded from its bytes and its types are reached by name. This keeps
            // its file unlocked and apart from the commons assembly the tests reference.
            var commons = Assembly.Load(File.ReadAllBytes(Path.Combine(root, "Solvalix.Gemini.Commons", "bin.SolvaLix", configuration, "net48", "SolvaLix.Gemini.Commons.dll")));
            var helper = commons.GetType("SolvaLix.Gemini.Commons.Rest.RestHelper");
            // A bare HttpContext with the query string "a=1" for a GET request. The response
            // writes to TextWriter.Null, so any output is discarded.
            var context = new HttpContext(new HttpRequest("", "http://localhost/api/issues.ashx", "a=1"), new HttpResponse(TextWriter.Null));

            Assert.Contains("<method>GET</method>", (string)helper.GetMethod("HttpHeaderXml").Invoke(null, new object[] { context.Request }));
            // GetRequestDetails takes the whole context, while HttpHeaderXml takes only the
            // request. Its result is then given to RequestXml.
            var details = helper.GetMethod("GetRequestDetails").Invoke(null, new object[] { context });
            var xml = (string)helper.GetMethod("RequestXml").Invoke(null, new[] { details });
            Assert.Contains("<QueryString>a=1</QueryString>", xml);
            Assert.Contains("<method>GET</method>", xml);
        }
    }
}
