/*
 * Drives the site's REST API end to end through an HttpClient from Api(), which sends Basic
 * credentials built from the user name and a base64 MD5 hash of the password. Three private
 * helpers turn each call into an assertion. Get demands 200 and parses any JSON token. Send
 * accepts any 2xx and parses an object unless the answer is 204. Delete only reports the status,
 * so cleanup never throws. Most tests make a throwaway project, item or user named by NewCode,
 * exercise one area and remove what they made in a finally block, and the last test checks that
 * unknown ids, missing or wrong secrets and a non-admin user's writes are refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static Gemini.Tests.Site.SiteClient;

namespace Gemini.Tests.Site
{
    /// <summary>
    /// The REST API as its clients call it (Basic authentication, JSON), one test a job, then the refusals the jobs
    /// rest on. Each test makes its own project and removes what it made.
    /// </summary>
    public class RestApiTests
    {
        /// <summary>
        /// Fails the test with the URL, the status and the body when the answer is not 200. It then
        /// parses the body as a JToken, so callers get arrays, objects or a JSON null alike.
        /// </summary>
        private static JToken Get(HttpClient api, string url)
        {
            var response = api.GetAsync(url).Result;
            Assert.True(response.StatusCode == HttpStatusCode.OK, url + " answered " + response.StatusCode + ": " + Body(response));
            return JToken.Parse(Body(response));
        }

        /// <summary>
        /// Serialises the body as UTF-8 JSON and sends it with the given verb, POST unless told
        /// otherwise, and any 2xx status passes. A 204 answer yields null, so callers must not
        /// index the result of a call that answers No Content.
        /// </summary>
        private static JObject Send(HttpClient api, string url, JObject body, string method = "POST")
        {
            var request = new HttpRequestMessage(new HttpMethod(method), url) { Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json") };
            var response = api.SendAsync(request).Result;
            Assert.True(response.IsSuccessStatusCode, url + " answered " + response.StatusCode + ": " + Body(response));
            return response.StatusCode == HttpStatusCode.NoContent ? null : Json(response);
        }

        /// <summary>
        /// Returns the status without asserting, so tests can check for 204 or 404 themselves and
        /// finally blocks can clean up even when the resource is already gone.
        /// </summary>
        private static HttpStatusCode Delete(HttpClient api, string url)
        {
            return api.DeleteAsync(url).Result.StatusCode;
        }

        [Fact]
        public void Items_are_created_read_updated_queried_and_deleted()
        {
            using (var api = Api())
            {
                var projectId = CreateProject(api, NewCode("RI"));
                try
                {
                    var first = CreateItem(api, projectId, "First item");
                    var second = CreateItem(api, projectId, "Second item");

                    // Reads the item, edits its entity object in place and PUTs the whole object
                    // back, so the update carries every field the read returned, not just the
                    // title.
                    var item = (JObject)Get(api, "api/items/" + first)["BaseEntity"];
                    Assert.Equal("First item", (string)item["Title"]);
                    item["Title"] = "First item renamed";
                    Assert.Equal("First item renamed", (string)Send(api, "api/items", item, "PUT")["BaseEntity"]["Title"]);

                    // The filter takes the project id as a string. The titles are sorted before
                    // comparing because the order of the answer is not asserted.
                    var filtered = (JArray)JToken.Parse(Body(PostJson(api, "api/items/filtered", new JObject { { "Projects", projectId.ToString() } })));
                    Assert.Equal(new[] { "First item renamed", "Second item" }, filtered.Select(i => (string)i["BaseEntity"]["Title"]).OrderBy(t => t));
                    // The first item's history must hold an entry whose FieldChanged is "Created".
                    Assert.Contains(Get(api, "api/items/" + first + "/history"), h => (string)h["BaseEntity"]["FieldChanged"] == "Created");

                    // Deleting answers 204, and a later read of the same id answers 404, so the
                    // item is no longer served.
                    Assert.Equal(HttpStatusCode.NoContent, Delete(api, "api/items/" + second));
                    Assert.Equal(HttpStatusCode.NotFound, api.GetAsync("api/items/" + second).Result.StatusCode);
                }
                finally
                {
                    // Only the project is deleted here; no separate call removes the remaining
                    // item.
                    DeleteProject(api, projectId);
                }
            }
        }

        [Fact]
        public void An_item_takes_comments_time_attachments_source_control_files_watchers_links_and_custom_field_data()
        {
            using (var api = Api())
            {
                var projectId = CreateProject(api, NewCode("RS"));
                // The template's own time and link types
                var timeTypeId = (int)Get(api, "api/timetype/template/1").First()["Id"];
                var linkTypeId = (int)Get(api, "api/linktype/template/1").First()["Id"];
                // Creates a custom field of type "T" on template 1 before the try block, so the
                // finally block can delete it by id. The answer wraps the field in BaseEntity.
                var fieldId = (int)Send(api, "api/customfields", new JObject { { "Name", "Ref" }, { "ScreenLabel", "Ref" }, { "Type", "T" }, { "TemplateId", 1 } })["BaseEntity"]["Id"];
                try
                {
                    var item = CreateItem(api, projectId, "With everything");
                    var other = CreateItem(api, projectId, "Linked");
                    var prefix = "api/items/" + item + "/";

                    // Each sub-resource is posted under the item's own URL and also names IssueId
                    // and ProjectId in its body. Only the comment's id is kept, because the
                    // comment is the one deleted later.
                    var comment = (int)Send(api, prefix + "comments", new JObject { { "IssueId", item }, { "ProjectId", projectId }, { "Comment", "Looked at it" } })["BaseEntity"]["Id"];
                    // One hour and 30 minutes, which is checked below as 90 minutes.
                    Send(api, prefix + "times", new JObject { { "IssueId", item }, { "ProjectId", projectId }, { "UserId", 1 }, { "Hours", 1 }, { "Minutes", 30 }, { "TimeTypeId", timeTypeId }, { "EntryDate", DateTime.Today } });
                    // The attachment's content travels as base64 text inside the JSON.
                    Send(api, prefix + "attachments", new JObject { { "IssueId", item }, { "ProjectId", projectId }, { "Name", "notes.txt" }, { "ContentType", "text/plain" }, { "Content", Convert.ToBase64String(Encoding.UTF8.GetBytes("hello")) } });
                    Send(api, prefix + "sourcecontrolfiles", new JObject { { "IssueId", item }, { "ProjectId", projectId }, { "FileName", "src/a.cs" }, { "Repository", "svn://local/repo" }, { "Revision", "5" } });
                    // The watcher's user id is in the path, so the body is empty; the same path
                    // deletes the watcher below.
                    Send(api, prefix + "watchers/1", new JObject());
                    // Links this item to the other one by the template's link type. The read below
                    // checks OtherIssueId.
                    Send(api, prefix + "links", new JObject { { "OtherIssueId", other }, { "LinkTypeId", linkTypeId } });
                    Send(api, prefix + "customfield/data", new JObject { { "CustomFieldId", fieldId }, { "IssueId", item }, { "ProjectId", projectId }, { "Data", "R-42" } });

                    // One read of the item returns its comments, time entries, attachments and
                    // custom field data together. Source control files, watchers and links are
                    // read from their own endpoints.
                    var read = Get(api, "api/items/" + item);
                    Assert.Equal("Looked at it", (string)read["Comments"].Single()["BaseEntity"]["Comment"]);
                    // Sums hours × 60 + minutes over all entries, giving 1 × 60 + 30 = 90, so the
                    // check holds whether the server stores one entry or several.
                    Assert.Equal(90, (int)read["TimeEntries"].Sum(t => (int)t["BaseEntity"]["Hours"] * 60 + (int)t["BaseEntity"]["Minutes"]));
                    Assert.Equal("notes.txt", (string)read["Attachments"].Single()["BaseEntity"]["Name"]);
                    Assert.Equal("svn://local/repo", (string)Get(api, prefix + "sourcecontrolfiles").Single()["Repository"]);
                    Assert.Equal(1, (int)Get(api, prefix + "watchers").Single()["BaseEntity"]["UserId"]);
                    Assert.Equal(other, (int)Get(api, prefix + "links").Single()["BaseEntity"]["OtherIssueId"]);
                    // The predicate picks this test's field among any others on the template and
                    // compares its formatted value.
                    Assert.Equal("R-42", (string)read["CustomFields"].Single(f => (int)f["BaseEntity"]["CustomFieldId"] == fieldId)["FormattedData"]);

                    // After each delete the list is read again and must be empty.
                    Assert.Equal(HttpStatusCode.NoContent, Delete(api, prefix + "comments/" + comment));
                    Assert.Empty(Get(api, prefix + "comments"));
                    Assert.Equal(HttpStatusCode.NoContent, Delete(api, prefix + "watchers/1"));
                    Assert.Empty(Get(api, prefix + "watchers"));
                }
                finally
                {
                    // The project goes first, then the custom field, which belongs to the template
                    // rather than to the project.
                    DeleteProject(api, projectId);
                    Delete(api, "api/customfields/" + fieldId);
                }
            }
        }

        [Fact]
        public void A_project_has_components_versions_and_resources()
        {
            using (var api = Api())
            {
                var code = NewCode("RP");
                var projectId = CreateProject(api, code);
                try
                {
                    // The code read back must equal the random one the project was made with.
                    Assert.Equal(code, (string)Get(api, "api/projects/" + projectId)["BaseEntity"]["Code"]);
                    // Components and versions are posted to the project's URL and also name the
                    // project in their body.
                    Send(api, "api/projects/" + projectId + "/components", new JObject { { "ProjectId", projectId }, { "Name", "Screens" } });
                    Send(api, "api/projects/" + projectId + "/versions", new JObject { { "ProjectId", projectId }, { "Name", "1.0" } });

                    Assert.Equal("Screens", (string)Get(api, "api/projects/" + projectId + "/components").Single()["BaseEntity"]["Name"]);
                    Assert.Equal("1.0", (string)Get(api, "api/projects/" + projectId + "/versions").Single()["BaseEntity"]["Name"]);
                    // The administrator who made the project is among its resources without being
                    // added explicitly.
                    Assert.Contains(Get(api, "api/projects/" + projectId + "/resources"), u => (string)u["BaseEntity"]["Email"] == "admin@example.com");
                }
                finally
                {
                    DeleteProject(api, projectId);
                }
                // Checked after the finally block, so listing all projects confirms that the
                // delete took effect.
                Assert.DoesNotContain(Get(api, "api/projects"), p => (int)p["BaseEntity"]["Id"] == projectId);
            }
        }

        [Fact]
        public void Users_join_and_leave_groups_and_organisations()
        {
            var username = NewCode("rest");

            using (var api = Api())
            {
                var userId = CreateUser(api, username, "pass1234", username + "@example.com");
                // Groups and organisations answer with their fields at the top level, not wrapped
                // in BaseEntity as users and projects are.
                var groupId = (int)Send(api, "api/groups", new JObject { { "Name", "Group " + username }, { "Description", "" } })["Id"];
                var organizationId = (int)Send(api, "api/organizations", new JObject { { "Name", "Organisation " + username } })["Id"];
                try
                {
                    Assert.Equal(username + "@example.com", (string)Get(api, "api/users/" + userId)["BaseEntity"]["Email"]);

                    // Joining posts an empty body; both the group id and the user id are in the
                    // path.
                    Send(api, "api/groups/" + groupId + "/join/" + userId, new JObject());
                    Assert.Contains(Get(api, "api/groups/" + groupId)["Members"], m => (int)m["UserId"] == userId);
                    Assert.Equal(HttpStatusCode.NoContent, Delete(api, "api/groups/" + groupId + "/leave/" + userId));
                    // The group cache is cleared by an after-event that runs once the request's transaction ends
                    for (var i = 0; i < 50 && Get(api, "api/groups/" + groupId)["Members"].Any(); i++) System.Threading.Thread.Sleep(100);
                    Assert.Empty(Get(api, "api/groups/" + groupId)["Members"]);

                    // Membership of the organisation is read back from the user's side.
                    Send(api, "api/organizations/" + organizationId + "/join/" + userId, new JObject());
                    Assert.Contains(Get(api, "api/users/" + userId + "/organizations"), o => (int)o["Id"] == organizationId);
                }
                finally
                {
                    // Cleanup runs in reverse order of creation and ignores every status.
                    Delete(api, "api/organizations/" + organizationId);
                    Delete(api, "api/groups/" + groupId);
                    DeleteUser(api, userId);
                }
            }
        }

        [Fact]
        public void Template_metadata_calendars_widget_data_and_navigation_cards_are_served()
        {
            using (var api = Api())
            {
                // These are the values of the seeded template 1: its first type, and exactly two
                // statuses in this order.
                Assert.Equal("Task", (string)Get(api, "api/type/template/1").First()["Entity"]["Label"]);
                Assert.Equal(new[] { "Open", "Closed" }, Get(api, "api/status/template/1").Select(s => (string)s["Entity"]["Label"]));
                Assert.Equal("basic", (string)Get(api, "api/template").First()["TemplateKey"]);
                Assert.NotEmpty(Get(api, "api/sla/calendar"));
                // A settings lookup for a random Guid answers 200 with a JSON null rather than
                // 404.
                Assert.Equal(JTokenType.Null, Get(api, "api/widgets/globalsettings/" + Guid.NewGuid()).Type);

                // Navigation cards answer with Id at the top level. This card belongs to user 1,
                // is deleted in the finally block and is then checked to be gone.
                var card = Send(api, "api/navigationcards", new JObject { { "UserId", 1 }, { "Title", "REST card" }, { "CardType", 0 } });
                try
                {
                    Assert.Contains(Get(api, "api/navigationcards/users/1"), c => (string)c["Title"] == "REST card");
                }
                finally
                {
                    Delete(api, "api/navigationcards/" + (int)card["Id"]);
                }
                Assert.DoesNotContain(Get(api, "api/navigationcards/users/1"), c => (string)c["Title"] == "REST card");
            }
        }

        [Fact]
        public void Administration_reads_configuration_permission_sets_version_and_the_free_licence()
        {
            using (var api = Api())
            {
                // A fresh site has anonymous access turned off.
                Assert.False((bool)Get(api, "api/admin/configuration")["AllowAnonymousAccess"]);
                Assert.Equal(JTokenType.Array, Get(api, "api/admin/permissionsets").Type);
                // The version must have four dotted parts, with the first three fixed and any
                // number last.
                Assert.Matches(@"^7\.5\.0\.\d+$", (string)Get(api, "api/admin/version"));

                // The free licence allows one user and no core products.
                var licence = Get(api, "api/licensing");
                Assert.True((bool)licence["IsFree"]);
                Assert.Equal(1, (int)licence["MaxUsersAllowed"]);
                Assert.Empty(licence["CoreProducts"]);
            }
        }

        [Fact]
        public void The_help_desk_back_end_is_refused_in_the_free_edition()
        {
            using (var api = Api())
            {
                // In the free edition, both the read and the write under api/breeze answer 403.
                Assert.Equal(HttpStatusCode.Forbidden, api.GetAsync("api/breeze/mailbox").Result.StatusCode);
                Assert.Equal(HttpStatusCode.Forbidden, PostJson(api, "api/breeze/enquiry", new JObject { { "Subject", "Help" } }).StatusCode);
            }
        }

        [Fact]
        public void A_commit_naming_an_item_is_linked_and_logs_its_time()
        {
            using (var api = Api())
            {
                var projectId = CreateProject(api, NewCode("RC"));
                try
                {
                    var item = CreateItem(api, projectId, "Fixed by a commit");

                    // The commit comment names the item as "GEM:" plus its id, followed by a time.
                    // For item 12 the text is "GEM:12 00:45 fixed the thing", and the checks below
                    // expect it to log 0 hours 45 minutes. Data is sent as a JSON string.
                    Send(api, "api/items/" + item + "/codecommits", new JObject { { "Comment", "GEM:" + item + " 00:45 fixed the thing" }, { "Fullname", "dev" }, { "Data", "{}" }, { "Provider", 0 } });

                    // Single() also proves that exactly one time entry was logged.
                    var times = Get(api, "api/items/" + item + "/times");
                    Assert.Equal(45, (int)times.Single()["BaseEntity"]["Minutes"]);
                    Assert.Equal(0, (int)times.Single()["BaseEntity"]["Hours"]);
                }
                finally
                {
                    DeleteProject(api, projectId);
                }
            }
        }

        [Fact]
        public void Unknown_items_missing_or_wrong_secrets_and_a_plain_users_admin_writes_are_refused()
        {
            var username = NewCode("plain");

            using (var api = Api())
            {
                var projectId = CreateProject(api, NewCode("RE"));
                var userId = CreateUser(api, username, "pass1234", username + "@example.com");
                try
                {
                    var item = CreateItem(api, projectId, "Guarded");
                    // An id 100000 above a fresh item is taken to be unused, so reading it must
                    // answer 404.
                    Assert.Equal(HttpStatusCode.NotFound, api.GetAsync("api/items/" + (item + 100000)).Result.StatusCode);

                    // A client with no Authorization header gets 403, not 401.
                    using (var nobody = new HttpClient { BaseAddress = SiteClient.Site })
                    {
                        Assert.Equal(HttpStatusCode.Forbidden, nobody.GetAsync("api/items/" + item).Result.StatusCode);
                    }
                    // The right user with the MD5 secret of a wrong password also gets 403.
                    using (var wrong = Api(Admin, "not-" + AdminPassword))
                    {
                        Assert.Equal(HttpStatusCode.Forbidden, wrong.GetAsync("api/items/" + item).Result.StatusCode);
                    }
                    using (var plain = Api(username, "pass1234"))
                    {
                        // The plain user is authenticated, so the two refusals differ: creating a
                        // status answers 401, while deleting a project answers 403.
                        Assert.Equal(HttpStatusCode.Unauthorized, PostJson(plain, "api/status", new JObject { { "Label", "Sneaky" }, { "TemplateId", 1 } }).StatusCode);
                        Assert.Equal(HttpStatusCode.Forbidden, plain.DeleteAsync("api/projects/" + projectId).Result.StatusCode);
                    }
                    // Reading back as the administrator confirms that neither refused write
                    // changed anything.
                    Assert.DoesNotContain(Get(api, "api/status/template/1"), s => (string)s["Entity"]["Label"] == "Sneaky");
                    Assert.Equal("Guarded", (string)Get(api, "api/items/" + item)["BaseEntity"]["Title"]);
                }
                finally
                {
                    // The user is deleted before the project, and neither status is checked.
                    DeleteUser(api, userId);
                    DeleteProject(api, projectId);
                }
            }
        }
    }
}
