/*
 * Tests the site's e-mail alerts end to end over HTTP. Each alert test runs inside WithResource,
 * which creates a user and a project, switches mail to the local SMTP server with resource alerts
 * on, and undoes all of it in finally. The tests change items through the API, the item form or
 * the inline pane, then wait for mail carrying a unique title. Two tests stand alone: one reads
 * alert templates, and one expects Forbidden from the e-mail-in endpoints.
 */
using System;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;
using static Gemini.Tests.Site.SiteClient;

namespace Gemini.Tests.Site
{
    /// <summary>
    /// E-mail alerts of the running site: with alerts switched on (Configure, System, E-mail) and its SMTP at the local
    /// server, an item's new resource gets the "assigned" alert built from the first alert templates
    /// (App_Data/notifications/Resourced.html); e-mail in (api/breeze/*) stays behind the licence check.
    /// </summary>
    public class MailAlertsTests
    {
        /// <summary>
        /// The user and project exist before mail is switched on; finally switches mail off and
        /// then deletes the project and the user, so cleanup runs even when an assertion in the
        /// test throws.
        /// </summary>
        private static void WithResource(Action<Setup> test)
        {
            // The code is reused lowercased as the user name and mail domain, which the tests look
            // for again in the alert's address and in the assignee change line.
            var code = NewCode("AL");
            using (var admin = AdminBrowser())
            using (var api = Api())
            {
                var userId = CreateUser(api, code.ToLowerInvariant(), "alerts123", "mailtest@" + code.ToLowerInvariant() + ".example");
                var projectId = CreateProject(api, code);
                // The local SMTP server, with e-mail alerts on and alerts to an item's new resources
                UseLocalMail(admin, true, "AlertsEnabled", "EmailResource");
                try
                {
                    test(new Setup { Api = api, Browser = admin, Code = code, ProjectId = projectId, UserId = userId });
                }
                finally
                {
                    UseLocalMail(admin, false);
                    DeleteProject(api, projectId);
                    DeleteUser(api, userId);
                }
            }
        }

        private class Setup
        {
            public System.Net.Http.HttpClient Api;
            public System.Net.Http.HttpClient Browser;
            public string Code;
            public int ProjectId;
            public int UserId;
        }

        [Fact]
        public void An_item_made_with_a_resource_sends_the_resource_an_alert_that_names_the_item()
        {
            WithResource(t =>
            {
                // The "N" format gives 32 hex digits with no hyphens, so WaitForMail(title) picks
                // out only this test's alert.
                var title = "Printer jam " + Guid.NewGuid().ToString("N");
                var created = PostJson(t.Api, "api/items", new JObject { { "ProjectId", t.ProjectId }, { "Title", title }, { "Resources", "|" + t.UserId + "|" } });
                Assert.Equal(HttpStatusCode.OK, created.StatusCode);
                // The key is the project code, a hyphen and the item's id, so code C and id 42
                // give "C-42".
                var key = t.Code + "-" + (int)Json(created)["BaseEntity"]["Id"];

                var mail = WaitForMail(title);
                Assert.NotNull(mail);
                Assert.Contains("Subject: [" + key + "] " + title, mail);
                Assert.Contains("@" + t.Code.ToLowerInvariant() + ".example>", mail);
                Assert.Contains("<p><b>" + key + "</b> " + title + "</p>", mail);
                Assert.Contains("You have been assigned to this Task in Site test " + t.Code, mail);
                Assert.Contains("item/" + (int)Json(created)["BaseEntity"]["Id"] + "'>View " + key + "</a>", mail);
            });
        }

        [Fact]
        public void Adding_a_resource_to_an_item_sends_the_assigned_alert_with_the_change()
        {
            WithResource(t =>
            {
                var title = "Screen flickers " + Guid.NewGuid().ToString("N");
                var created = Json(PostJson(t.Api, "api/items", new JObject { { "ProjectId", t.ProjectId }, { "Title", title } }));
                var item = (JObject)created["BaseEntity"];
                // With no resource there must be no alert, so the mail found after the update can
                // only come from adding the resource.
                Assert.Null(WaitForMail(title));

                // The whole item from the create answer is sent back with only Resources changed,
                // so the PUT keeps the other fields.
                item["Resources"] = "|" + t.UserId + "|";
                var updated = t.Api.PutAsync("api/items", new System.Net.Http.StringContent(item.ToString(), System.Text.Encoding.UTF8, "application/json")).Result;
                Assert.Equal(HttpStatusCode.OK, updated.StatusCode);

                var mail = WaitForMail(title);
                Assert.NotNull(mail);
                Assert.Contains("You have been assigned to this Task", mail);
                // The change line shows the old assignees, empty here, then the arrow, hence two
                // spaces after the colon.
                Assert.Contains("<li>Assignees:  &rarr; Site " + t.Code.ToLowerInvariant() + "</li>", mail);
            });
        }

        [Fact]
        public void The_item_form_and_an_inline_change_of_resources_send_the_resource_one_alert_each()
        {
            WithResource(t =>
            {
                // The New item form's save with the user as resource, and the side pane's inline save of an item's resources
                var made = "Form made " + Guid.NewGuid().ToString("N");
                // The form posts id 0 for a new item and Resources as a bare id without pipes. Its
                // flag is "Success", but the inline save's is "success", and JObject lookups are
                // case-sensitive.
                Assert.True((bool)Json(Post(t.Browser, "project/" + t.ProjectId + "/item/edit/save?viewtype=69", "id", "0", "Title", made, "Resources", t.UserId.ToString()))["Success"]);
                var changed = "Inline changed " + Guid.NewGuid().ToString("N");
                var id = CreateItem(t.Api, t.ProjectId, changed);
                Assert.True((bool)Json(Post(t.Browser, "project/" + t.ProjectId + "/inline/save?viewtype=69", "itemid", id.ToString(), "Resources", t.UserId.ToString()))["success"]);

                Assert.NotNull(WaitForMail(made));
                Assert.NotNull(WaitForMail(changed));
                // The pause lets a duplicate alert arrive, so Assert.Single catches a save that
                // alerts twice.
                System.Threading.Thread.Sleep(2000); // time for a second alert, which comes right after the first
                Assert.Single(Mails(made));
                Assert.Single(Mails(changed));
            });
        }

        [Fact]
        public void The_alert_template_editor_starts_from_the_shipped_notification_file()
        {
            using (var admin = AdminBrowser())
            {
                var created = Json(admin.GetAsync("configure/System/AlertTemplates/getemailtemplate?alertType=Created").Result);
                Assert.StartsWith("<p><b>@Model.TheItem.IssueKey</b> @Model.TheItem.Title</p>", (string)created["Result"]["Message"]);

                var reply = Json(admin.GetAsync("configure/System/AlertTemplates/getemailtemplate?alertType=BreezeReply").Result);
                Assert.Contains("@Model.ResponseTo", (string)reply["Result"]["Message"]);
            }
        }

        [Fact]
        public void The_free_edition_refuses_an_enquiry_from_the_mailbox_poller()
        {
            using (var api = Api())
            {
                // EnquiryData is a JSON string nested in the JSON body; both calls must answer
                // 403.
                var posted = PostJson(api, "api/breeze/enquiry", new JObject { { "Source", 1 }, { "EnquiryData", "{\"SubjectLine\":\"Hello\"}" } });
                Assert.Equal(HttpStatusCode.Forbidden, posted.StatusCode);
                Assert.Equal(HttpStatusCode.Forbidden, api.GetAsync("api/breeze/mailbox").Result.StatusCode);
            }
        }
    }
}
