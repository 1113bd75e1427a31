/*
 * End-to-end tests that drive a running site's item-page actions over HTTP and check the HTML
 * fragments the answers carry. Each test builds a Setup, which makes a fresh project with two
 * items, and sends requests with its signed-in browser client. Read-backs use the API client or
 * further page calls. Get and Ajax turn answers into JSON, Parts maps the fragments by key, and
 * Ids pulls numeric ids out of that HTML. Disposing Setup deletes every project recorded in its
 * Projects list, including any a test adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure.Helpers;
using Xunit;
using static Gemini.Tests.Site.SiteClient;

namespace Gemini.Tests.Site
{
    /// <summary>
    /// The item page's actions through the running site, as item-actions.js calls them (project/{id}/item/...?issueid=):
    /// comments and canned replies, files, time, links and hierarchy, watchers, pins and votes, source-control files,
    /// copy and move, the app pane popup; each answer carries the parts (Item/Issue* partials) the page puts back.
    /// </summary>
    public class ItemActionsTests
    {
        /// <summary>
        /// Blocks on the GET with Result, so tests stay synchronous, and parses the answer through
        /// SiteClient.Json.
        /// </summary>
        private static JObject Get(HttpClient browser, string url)
        {
            return Json(browser.GetAsync(url).Result);
        }

        /// <summary>
        /// Posts the form and parses the answer; call sites pass the form as alternating name and
        /// value strings, or nothing at all.
        /// </summary>
        private static JObject Ajax(HttpClient browser, string url, params string[] form)
        {
            return Json(Post(browser, url, form));
        }

        /// <summary>The parts of an answer by their keys: Result, Result.data.Result or Result.data.Items.</summary>
        private static Dictionary<string, string> Parts(JObject response)
        {
            // Checks Success first, so every caller of Parts also asserts that the action
            // succeeded; the failing answer is printed as the message.
            Assert.True((bool)response["Success"], response.ToString());
            var result = response["Result"];
            // Tries the three answer shapes in turn: a bare array, data.Result, then data.Items.
            // If none is present, the empty array makes any later key lookup throw
            // KeyNotFoundException. A repeated Key would make ToDictionary throw.
            var list = result as JArray ?? result["data"]?["Result"] as JArray ?? result["data"]?["Items"] as JArray ?? new JArray();
            return list.ToDictionary(p => (string)p["Key"], p => (string)p["Value"]);
        }

        private static List<int> Ids(string html, string attribute)
        {
            // Collects each attribute="digits" value in document order, e.g. data-comment="7" and
            // data-comment="9" give [7, 9]. Values that are not digits, such as an email address,
            // are skipped.
            return Regex.Matches(html, attribute + "=\"(\\d+)\"").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
        }

        /// <summary>A project of template 1 with two items; deleted again by Dispose.</summary>
        private sealed class Setup : IDisposable
        {
            /// <summary>
            /// Api is used for setup, teardown and read-backs, while Browser makes the page
            /// requests as the signed-in admin.
            /// </summary>
            public readonly HttpClient Api = SiteClient.Api();
            public readonly HttpClient Browser = AdminBrowser();
            /// <summary>
            /// A list rather than one id, so a test can add a second project and still have Dispose
            /// remove it.
            /// </summary>
            public readonly List<int> Projects = new List<int>();
            public readonly int ProjectId, A, B;
            public readonly string Code, Item;

            public Setup()
            {
                Code = NewCode("IX");
                ProjectId = CreateProject(Api, Code);
                Projects.Add(ProjectId);
                A = CreateItem(Api, ProjectId, "Item A of " + Code);
                B = CreateItem(Api, ProjectId, "Item B of " + Code);
                // Prefix of every item action route; each call appends the action and the issueid
                // query.
                Item = "project/" + ProjectId + "/item/";
            }

            public void Dispose()
            {
                // Projects are deleted before the browser is disposed; the items go with their
                // project.
                Projects.ForEach(p => DeleteProject(Api, p));
                Browser.Dispose();
            }
        }

        [Fact]
        public void Comments_are_added_edited_and_deleted_and_a_canned_reply_fills_the_editor()
        {
            using (var s = new Setup())
            {
                var url = "project/" + s.ProjectId + "/settings/templatedcontent/";
                // Creates the canned reply with id 0 and keeps the new id from data.Id; the
                // finally block below deletes it even when an assertion fails.
                var canned = (int)Ajax(s.Browser, url + "save", "id", "0", "Name", "Thanks", "Response", "Thanks for telling us.", "Project", s.ProjectId.ToString(), "Area", "16", "Group", "1")["Result"]["data"]["Id"];
                try
                {
                    Ajax(s.Browser, s.Item + "addcomment?issueid=" + s.A, "issueId", s.A.ToString(), "commentsWysiwygContent", "<p>First note</p>");
                    // The second answer re-renders the whole comment list, so both notes appear
                    // and exactly two ids are expected.
                    var comments = Parts(Ajax(s.Browser, s.Item + "addcomment?issueid=" + s.A, "issueId", s.A.ToString(), "commentsWysiwygContent", "<p>Second note</p>"))["Comments"];
                    var ids = Ids(comments, "data-comment");
                    Assert.Equal(2, ids.Count);

                    // The editor popup, its canned replies (area 16, Issue: the editors' choice "Comment") and the text one gives
                    var popup = (string)Get(s.Browser, s.Item + "editcommenteditor/popup?issueid=" + s.A)["Result"]["Popup"];
                    Assert.Contains("name=\"commentsWysiwygContent\"", popup);
                    // The data-list attribute holds an HTML-encoded URL, so it is decoded before
                    // being requested.
                    var list = (JArray)Get(s.Browser, System.Net.WebUtility.HtmlDecode(Regex.Match(popup, "data-list=\"([^\"]+)\"").Groups[1].Value))["Result"]["data"];
                    Assert.Contains(list, t => (int)t["Id"] == canned && (string)t["Name"] == "Thanks");
                    // This endpoint answers with the plain reply text rather than JSON, so the raw
                    // body is compared.
                    Assert.Equal("Thanks for telling us.", Body(s.Browser.GetAsync(s.Item + "gettemplatedcontent/" + s.ProjectId + "/" + canned + "?issueid=" + s.A).Result));

                    // The smaller id is taken as the first note, and the edited text showing up
                    // confirms it.
                    var edited = Parts(Ajax(s.Browser, s.Item + "updatecomment?issueid=" + s.A + "&commentId=" + ids.Min(), "issueId", s.A.ToString(), "commentsWysiwygContent", "<p>First note, edited</p>"))["Comments"];
                    Assert.Contains("First note, edited", edited);

                    // A GET deletes the comment, and the answer echoes the id it removed.
                    Assert.Equal(ids.Max(), (int)Get(s.Browser, s.Item + "deletecomment?issueid=" + s.A + "&commentId=" + ids.Max())["Result"]["data"]["Id"]);
                    // The comments endpoint puts the HTML straight into data rather than in a
                    // parts list, so Parts is not used.
                    var left = (string)Get(s.Browser, s.Item + "comments?issueid=" + s.A)["Result"]["data"];
                    Assert.Equal(new List<int> { ids.Min() }, Ids(left, "data-comment"));
                    Assert.DoesNotContain("Second note", left);
                }
                finally
                {
                    Ajax(s.Browser, url + "delete?templatedContentId=" + canned);
                }
            }
        }

        [Fact]
        public void File_is_uploaded_listed_downloaded_previewed_and_deleted()
        {
            using (var s = new Setup())
            {
                // A 3 x 2 PNG
                var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAIAAAASFvFNAAAAD0lEQVR4nGNgaPgPRXAWAFPeCPtx0iu3AAAAAElFTkSuQmCC");
                // The file goes as multipart content, which Ajax's name/value form cannot carry,
                // so it is posted directly and parsed with Json.
                var upload = new MultipartFormDataContent();
                var file = new ByteArrayContent(png);
                file.Headers.ContentType = new MediaTypeHeaderValue("image/png");
                upload.Add(file, "file", "dot.png");
                var parts = Parts(Json(s.Browser.PostAsync(s.Item + "uploadattachment?issueid=" + s.A, upload).Result));
                // Single also asserts that exactly one attachment is listed after the upload.
                var id = Ids(parts["Attachments"], "data-attachment").Single();
                Assert.Contains(">dot.png</a>", parts["Attachments"]);

                Assert.Contains("data-attachment=\"" + id + "\"", Parts(Get(s.Browser, s.Item + "attachments?issueid=" + s.A))["Attachments"]);
                // The download must match the uploaded bytes exactly.
                Assert.Equal(png, s.Browser.GetByteArrayAsync(s.Item + "attachment?issueid=" + s.A + "&fileId=" + id).Result);

                // The preview route is built from the project code and id, then the item and file
                // ids, then two numbers.
                var preview = s.Browser.GetAsync("project/" + s.Code + "/" + s.ProjectId + "/item/" + s.A + "/" + id + "/2/1").Result;
                Assert.Equal("image/png", preview.Content.Headers.ContentType.MediaType);
                var image = preview.Content.ReadAsByteArrayAsync().Result;
                // Bytes 16 to 19 of a PNG are the IHDR width, big-endian; bytes 00 00 00 02 give
                // (0<<24)|(0<<16)|(0<<8)|2 = 2, the width the preview must have.
                Assert.Equal(2, (image[16] << 24) | (image[17] << 16) | (image[18] << 8) | image[19]);

                Assert.Equal(id, (int)Get(s.Browser, s.Item + "deleteattachment?issueid=" + s.A + "&attachmentId=" + id)["Result"]["data"]["Id"]);
                // With no files left, the list shows its empty text.
                Assert.Contains("No files.", Parts(Get(s.Browser, s.Item + "attachments?issueid=" + s.A))["Attachments"]);
            }
        }

        [Fact]
        public void Time_is_logged_twice_and_one_entry_deleted_and_the_total_follows()
        {
            using (var s = new Setup())
            {
                // The form's time type as the popup offers it (the template's own)
                var popup = (string)Get(s.Browser, s.Item + "edittimeentry/popup?issueid=" + s.A + "&timeid=0")["Result"]["Popup"];
                // Takes the value of the first option in the time-type select. The empty check
                // below fails the test if the popup markup no longer matches.
                var timeType = Regex.Match(popup, "<select name=\"issueTimeTimeType\">\\s*<option value=\"(\\d+)\"").Groups[1].Value;
                Assert.NotEqual("", timeType);

                // Builds a new entry's form (id 0) for today, with resource 1 and the time type
                // from the popup; only hours and minutes vary.
                string[] Entry(string hours, string minutes) => new[] { "id", "0", "issueTimeEntryDate", DateTime.Today.ToString("yyyy-MM-dd"), "issueTimeEntryHours", hours,
                    "issueTimeEntryMinute", minutes, "issueTimeResource", "1", "issueTimeTimeType", timeType, "issueTimeComment", "work" };
                // The first answer is read for its TimeId, which is needed to delete that entry
                // later.
                var first = (int)Ajax(s.Browser, s.Item + "addtimeentry?issueid=" + s.A, Entry("1", "30"))["Result"]["data"]["TimeId"];
                var second = Parts(Ajax(s.Browser, s.Item + "addtimeentry?issueid=" + s.A, Entry("0", "45")));
                // 1h 30m plus 0h 45m is 2h 15m; the list and the progress pane format the total
                // differently.
                Assert.Contains("time-total\">2h 15m<", second["TimeEntries"]);
                Assert.Contains("<dt>Logged</dt><dd>2 h 15 m</dd>", second["ProgressPane"]);

                var left = Parts(Get(s.Browser, s.Item + "deletetimeentry?issueid=" + s.A + "&timeId=" + first))["TimeEntries"];
                // Removing the 1h 30m entry leaves 0h 45m and a single data-time row.
                Assert.Contains("time-total\">0h 45m<", left);
                Assert.Single(Ids(left, "data-time"));
            }
        }

        [Fact]
        public void Items_are_linked_and_made_parent_and_child_and_taken_apart_again()
        {
            using (var s = new Setup())
            {
                // The link type as the item page's Link form offers it (the template's own)
                var choice = Regex.Match(Parts(Get(s.Browser, "project/" + s.ProjectId + "/items/renderdependencies?issueid=" + s.A))["Dependencies"],
                    "<select name=\"linkType\">\\s*<option value=\"(\\d+)\">([^<]+)<").Groups;
                string linkType = choice[1].Value, label = choice[2].Value;
                Assert.NotEqual("", linkType);

                var found = (JArray)Get(s.Browser, s.Item + "getissuesdropdown?issueid=" + s.A + "&itemAction=link&term=Item B of " + s.Code)["Result"]["data"];
                // The search returns items keyed as project code, dash, item id, and only B
                // matches its own title.
                Assert.Equal(s.Code + "-" + s.B, (string)found.Single()["Key"]);

                // A link is added by item key rather than by id.
                var links = Parts(Get(s.Browser, s.Item + "addlink?issueid=" + s.A + "&linkIssueKey=" + s.Code + "-" + s.B + "&linkType=" + linkType))["Links"];
                Assert.Contains("data-link=\"" + s.B + "\"", links);
                Assert.Contains(label, links);
                // B shows the link to A
                Assert.Contains("data-link=\"" + s.A + "\"", Parts(Get(s.Browser, "project/" + s.ProjectId + "/items/renderdependencies?issueid=" + s.B))["Dependencies"]);

                // The hierarchy route lives under items rather than item; A is the parent and B,
                // given by key, the child.
                var hierarchy = Parts(Get(s.Browser, "project/" + s.ProjectId + "/items/adddependency?issueid=" + s.A + "&parentIssueId=" + s.A + "&childIssueKey=" + s.Code + "-" + s.B))["Dependencies"];
                Assert.Contains("data-child=\"" + s.B + "\"", hierarchy);
                Assert.Contains("Child of", Parts(Get(s.Browser, "project/" + s.ProjectId + "/items/renderdependencies?issueid=" + s.B))["Dependencies"]);

                // The child relation is removed first, then the link, and each answer must show
                // none left.
                Assert.DoesNotContain("data-child=", Parts(Get(s.Browser, "project/" + s.ProjectId + "/items/deletedependency?issueid=" + s.A + "&removeIssueId=" + s.B))["Dependencies"]);
                Assert.DoesNotContain("data-link=", Parts(Get(s.Browser, s.Item + "deletelink?issueid=" + s.A + "&linkIssueId=" + s.B))["Links"]);
            }
        }

        [Fact]
        public void Watchers_are_added_and_removed_and_pin_and_vote_toggle()
        {
            using (var s = new Setup())
            {
                var users = (JArray)Get(s.Browser, "project/" + s.ProjectId + "/account/getusersdropdown?term=Gemini")["Result"]["data"];
                // Takes the first user matching "Gemini" as the admin; the history check below
                // names that user.
                var admin = (int)users.First()["value"];

                // The path form takes the user id; the email form below posts an address instead.
                var added = Parts(Get(s.Browser, s.Item + "addwatcher/" + s.A + "/" + admin));
                Assert.Contains("data-watcher=\"" + admin + "\"", added["Watchers"]);
                // The history tells the change in words, not by the stored attribute name
                Assert.Matches("<td>Followers added</td>\\s*<td>now &#39;Gemini Administrator&#39;</td>", added["History"]);
                Assert.DoesNotContain("data-watcher=", Parts(Get(s.Browser, s.Item + "deletewatcher?issueid=" + s.A + "&userid=" + admin))["Watchers"]);
                Assert.Contains("data-watcher=\"mailtest@example.com\"", Parts(Ajax(s.Browser, s.Item + "addwatcher/" + s.A, "email", "mailtest@example.com"))["Watchers"]);
                Assert.DoesNotContain("data-watcher=", Parts(Ajax(s.Browser, s.Item + "deletewatcher?issueid=" + s.A, "email", "mailtest@example.com"))["Watchers"]);
                // The follow address of an item follows it for the signed-in user
                var follow = NavigationHelper.GetFollowUrl(new UserContext(), new IssueDto(new Issue { Id = s.B, ProjectId = s.ProjectId }, new Project { Id = s.ProjectId }));
                Assert.Contains("data-watcher=\"" + admin + "\"", Parts(Get(s.Browser, follow))["Watchers"]);

                // PinCount is read after the first toggle; re-rendering the watchers pane then
                // shows the item as pinned.
                var pinned = (int)Get(s.Browser, s.Item + "togglepin/" + s.A)["Result"]["data"]["PinCount"];
                Assert.Contains("data-pinned=\"true\"", Parts(Get(s.Browser, s.Item + "addwatcher/" + s.A + "/0"))["Watchers"]);
                // A second toggle unpins, so the count falls by one.
                Assert.Equal(pinned - 1, (int)Get(s.Browser, s.Item + "togglepin/" + s.A)["Result"]["data"]["PinCount"]);

                // The vote answers with the side pane and its count
                Assert.Matches("Votes</span> <span class=\"value\">1<", (string)Get(s.Browser, s.Item + "vote/" + s.A)["Result"]["data"]["Result"]);
                // Voting again takes the vote back, so the count returns from 1 to 0.
                Assert.Matches("Votes</span> <span class=\"value\">0<", (string)Get(s.Browser, s.Item + "vote/" + s.A)["Result"]["data"]["Result"]);
            }
        }

        [Fact]
        public void Source_control_file_is_added_and_deleted()
        {
            using (var s = new Setup())
            {
                Assert.Contains("name=\"sc-file-name\"", (string)Get(s.Browser, s.Item + "editsourcecontrol/popup?issueid=" + s.A)["Result"]["Popup"]);
                // The posted form uses the popup's field names, and the listed entry joins
                // repository, path and name with spaces.
                var added = Parts(Ajax(s.Browser, s.Item + "addsourcecontrol?issueid=" + s.A, "sc-file-name", "Program.cs", "sc-file-path", "src/app", "sc-repository", "svn://example/repo"))["SourceControl"];
                Assert.Contains("svn://example/repo src/app Program.cs", added);
                var id = Ids(added, "data-source-file").Single();
                // Deleting by the listed id must leave no source file in the re-rendered part.
                Assert.DoesNotContain("data-source-file=", Parts(Get(s.Browser, s.Item + "deletesourcecontrol?issueid=" + s.A + "&scid=" + id))["SourceControl"]);
            }
        }

        [Fact]
        public void Item_is_copied_to_a_second_project_and_moved_there()
        {
            using (var s = new Setup())
            {
                var second = CreateProject(s.Api, NewCode("IY"));
                // Recorded in Projects so that Dispose also deletes it.
                s.Projects.Add(second);
                // A comment on A, so that copying with comments=1 can be seen to carry it along.
                Ajax(s.Browser, s.Item + "addcomment?issueid=" + s.A, "issueId", s.A.ToString(), "commentsWysiwygContent", "<p>Copied along</p>");

                var popup = (string)Get(s.Browser, s.Item + "copy/popup?issueid=" + s.A + "&newprojectid=" + second)["Result"]["Popup"];
                Assert.Contains("<option value=\"" + second + "\" selected>", popup);
                var url = (string)Ajax(s.Browser, s.Item + "copy?issueid=" + s.A, "ProjectId", second.ToString(), "TypeId", "1", "comments", "1")["Result"]["data"]["Url"];
                // The copy's id is read from the /item/{id} part of the returned URL.
                var copy = int.Parse(Regex.Match(url, @"/item/(\d+)").Groups[1].Value);
                // Read back through the API: the copy must be in the second project and hold the
                // comment.
                var copied = Json(s.Api.GetAsync("api/items/" + copy).Result);
                Assert.Equal(second, (int)copied["BaseEntity"]["ProjectId"]);
                Assert.Contains("Copied along", (string)copied["Comments"][0]["BaseEntity"]["Comment"]);

                // Move: the edit form with its project selector, saved with the other project
                var form = Body(Post(s.Browser, s.Item + "edit?viewtype=69&includeProjectsField=true", new Dictionary<string, string> { { "id", s.B.ToString() } }));
                Assert.Contains("name=\"ProjectSelector\"", form);
                // Saving with ProjectSelector set to the other project moves B, which the API read
                // below confirms.
                var saved = Ajax(s.Browser, s.Item + "edit/save?viewtype=69", "id", s.B.ToString(), "ProjectSelector", second.ToString(), "TYPE", "1");
                Assert.True((bool)saved["Success"], saved.ToString());
                Assert.Equal(second, (int)Json(s.Api.GetAsync("api/items/" + s.B).Result)["BaseEntity"]["ProjectId"]);
            }
        }

        [Fact]
        public void Item_is_deleted_from_its_page_which_leads_on_to_the_item_list()
        {
            using (var s = new Setup())
            {
                var page = Body(s.Browser.GetAsync(s.Item + s.A).Result);
                // Finds the page's delete link in an href and decodes entities such as &amp;
                // before posting to it.
                var delete = System.Net.WebUtility.HtmlDecode(Regex.Match(page, "href=\"([^\"]*/item/deleteissue\\?[^\"]*)\"").Groups[1].Value);
                // The answer sends the browser on to the project's item list, and the API then
                // answers 404 for the item.
                var url = (string)Ajax(s.Browser, delete)["Result"]["data"]["Url"];
                Assert.EndsWith("/items", url);
                Assert.Equal(System.Net.HttpStatusCode.NotFound, s.Api.GetAsync("api/items/" + s.A).Result.StatusCode);
            }
        }

        [Fact]
        public void App_pane_popup_without_an_app_is_empty_and_directory_details_without_a_mapping_are_refused()
        {
            using (var s = new Setup())
            {
                // Path segments name an app and control that do not exist; the answer still
                // succeeds, with an empty PMBVPopup.
                var pane = Ajax(s.Browser, "issue/apps/submit/popup/" + s.A + "/no-app/no-control/show");
                Assert.True((bool)pane["Success"]);
                Assert.Equal("", (string)pane["Result"]["PMBVPopup"]);
                // Directory details for user 1 are refused, so Success is false.
                Assert.False((bool)Get(s.Browser, "project/" + s.ProjectId + "/user/action/addetails?userId=1&projectId=" + s.ProjectId + "&issueId=" + s.A)["Success"]);
            }
        }

        [Fact]
        public void Empty_comment_and_time_of_nothing_get_the_codes_answer_and_change_nothing()
        {
            using (var s = new Setup())
            {
                // Empty comment content is refused with the MissingData code, and no comment is
                // added.
                var empty = Ajax(s.Browser, s.Item + "addcomment?issueid=" + s.A, "issueId", s.A.ToString(), "commentsWysiwygContent", "");
                Assert.False((bool)empty["Success"]);
                Assert.Equal("MissingData", (string)empty["Message"]);

                var id = Ids(Parts(Ajax(s.Browser, s.Item + "addcomment?issueid=" + s.A, "issueId", s.A.ToString(), "commentsWysiwygContent", "<p>Kept</p>"))["Comments"], "data-comment").Single();
                // Emptying an existing comment is refused too, and the stored text stays as it
                // was.
                var emptied = Ajax(s.Browser, s.Item + "updatecomment?issueid=" + s.A + "&commentId=" + id, "issueId", s.A.ToString(), "commentsWysiwygContent", "");
                Assert.False((bool)emptied["Success"]);
                Assert.Contains("<p>Kept</p>", (string)Get(s.Browser, s.Item + "comments?issueid=" + s.A)["Result"]["data"]);

                // Zero hours and zero minutes, with no time type posted.
                var nothing = Ajax(s.Browser, s.Item + "addtimeentry?issueid=" + s.A, "id", "0", "issueTimeEntryDate", DateTime.Today.ToString("yyyy-MM-dd"),
                    "issueTimeEntryHours", "0", "issueTimeEntryMinute", "0", "issueTimeResource", "1", "issueTimeComment", "");
                // TimeId 0 means no entry was stored. Parts still finds Success true and a
                // TimeEntries part that shows the empty text.
                Assert.Equal(0, (int)nothing["Result"]["data"]["TimeId"]);
                Assert.Contains("No time logged.", Parts(nothing)["TimeEntries"]);
            }
        }

        [Fact]
        public void Watcher_with_a_wrong_address_and_a_copy_into_an_unknown_project_are_refused()
        {
            using (var s = new Setup())
            {
                // An address that does not parse is refused with this message.
                var watcher = Ajax(s.Browser, s.Item + "addwatcher/" + s.A, "email", "not an address");
                Assert.False((bool)watcher["Success"]);
                Assert.Equal("No Permissions", (string)watcher["Message"]);

                // A target project id that does not exist makes the copy fail.
                Assert.False((bool)Ajax(s.Browser, s.Item + "copy?issueid=" + s.A, "ProjectId", "999999", "TypeId", "1")["Success"]);
            }
        }
    }
}
