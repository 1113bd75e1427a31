/*
 * Drives the project pages of the running site the way the browser scripts do: a signed-in admin
 * client posts their form fields and reads the JSON or HTML each action answers. Small helpers
 * carry the shared steps. Ajax posts a form and parses the reply, View pulls the rendered markup
 * out of it, and Names and Ids scrape row names and ids from that markup. CreateWithWizard makes a
 * project, and Upload posts a file. Each test makes its own project, user, permission set or card
 * and removes it in a finally block, so cleanup runs even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;
using static Gemini.Tests.Site.SiteClient;

namespace Gemini.Tests.Site
{
    /// <summary>
    /// Projects through the running site as projects.js and wizard.js call the actions: the new-project wizard, the
    /// project settings (components, versions, defaults, templated content), the documents page, an app page and
    /// the onboarding wizard.
    /// </summary>
    public class ProjectsTests
    {
        /// <summary>
        /// The form is a flat list of alternating field names and values, such as "name", "First",
        /// "description", "one", handed to Post as is; the reply body is then parsed as JSON.
        /// </summary>
        private static JObject Ajax(HttpClient browser, string url, params string[] form)
        {
            return Json(Post(browser, url, form));
        }

        private static string View(JObject response)
        {
            // Actions put their markup under Result.View or Result.data. A missing View casts to
            // null, so ?? falls back to data, and the result is null when neither is present.
            return (string)response["Result"]["View"] ?? (string)response["Result"]["data"];
        }

        /// <summary>Projects.Wizard: the template is the {id} of project/{id}/wizard/save; answers the new home page.</summary>
        private static int CreateWithWizard(HttpClient browser, string code)
        {
            // projectId 0 asks for a new project, and the 1 in the path picks the template, which
            // the wizard form lists as Basic.
            var saved = Ajax(browser, "project/1/wizard/save", "projectId", "0", "code", code, "name", "Wizard " + code, "description", "");
            Assert.True((bool)saved["Success"], saved.ToString());
            // The id comes from the home page address in Result.data: an address containing
            // "project/57/" gives 57. Without that pattern the group is empty and int.Parse
            // throws.
            return int.Parse(Regex.Match((string)saved["Result"]["data"], @"project/(\d+)/").Groups[1].Value);
        }

        private static List<string> Names(string view)
        {
            // Matches each settings row's name input in page order and HTML-decodes it, so a name
            // rendered as "A &amp; B" compares as "A & B".
            return Regex.Matches(view, "name=\"value\" value=\"([^\"]*)\" aria-label=\"Name\"").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();
        }

        private static List<int> Ids(string view)
        {
            // Row ids in page order, taken from each table row's data-id; used for settings rows
            // and for a folder's file list alike.
            return Regex.Matches(view, "<tr data-id=\"(\\d+)\"").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
        }

        /// <summary>Its dashboard link opens its own list, also after another project's list was the last one open.</summary>
        [Fact]
        public void A_project_made_with_the_wizard_is_on_the_dashboard_and_takes_items()
        {
            var api = Api();
            using (var browser = AdminBrowser())
            {
                var form = View(Json(browser.GetAsync("project/0/wizard").Result));
                Assert.Contains("action=\"project/1/wizard/save\"", form);
                Assert.Contains("<option value=\"1\">Basic</option>", form);

                var code = NewCode("PW");
                var projectId = CreateWithWizard(browser, code);
                // A second project whose list is opened last, so the dashboard link can't lean on
                // whichever list was open before.
                var other = CreateProject(api, NewCode("PO"));
                try
                {
                    Assert.True(CreateItem(api, projectId, "First item of " + code) > 0);
                    CreateItem(api, other, "Item of the other project");
                    // Running a filter on the other project makes its list the last one open; the
                    // link below must still open the wizard project's own list.
                    Ajax(browser, "project/" + other + "/items/executefilter", "filterForm", "ProjectId=" + other);

                    var dashboard = Body(browser.GetAsync("dashboard").Result);
                    // The link is found by the code and name it shows. Its href is HTML-decoded
                    // because attribute values carry entities such as &amp; for a query string's
                    // ampersand.
                    var link = Regex.Match(dashboard, "href=\"([^\"]*)\"><span class=\"code\">" + code + "</span> Wizard " + code);
                    Assert.True(link.Success, dashboard);
                    var list = Body(browser.GetAsync(WebUtility.HtmlDecode(link.Groups[1].Value)).Result);
                    Assert.Contains("First item of " + code, list);
                    Assert.DoesNotContain("Item of the other project", list);
                }
                finally
                {
                    DeleteProject(api, other);
                    DeleteProject(api, projectId);
                }
            }
        }

        [Fact]
        public void Components_and_versions_are_added_renamed_moved_and_deleted()
        {
            var api = Api();
            using (var browser = AdminBrowser())
            {
                var projectId = CreateWithWizard(browser, NewCode("PC"));
                try
                {
                    // Components and versions share the same actions under their own settings
                    // path, so each part runs the identical steps.
                    foreach (var part in new[] { "components", "versions" })
                    {
                        var url = "project/" + projectId + "/settings/" + part + "/";
                        Assert.Contains("name=\"name\"", View(Json(browser.GetAsync(url + "add").Result)));
                        Assert.True((bool)Ajax(browser, url + "save", "name", "First", "description", "one")["Success"]);
                        Assert.True((bool)Ajax(browser, url + "save", "name", "Second", "description", "two")["Success"]);

                        // The two rows just saved are taken to be the last two, and ids[0] a row
                        // that was there before them. With rows 3, 10, 11, first is 10 and second
                        // is 11, while row 3 is moved past and then deleted.
                        var ids = Ids(View(Json(browser.GetAsync("project/" + projectId + "/settings/" + part).Result)));
                        var first = ids[ids.Count - 2];
                        var second = ids[ids.Count - 1];

                        // setproperty answers the new value as a plain body, not JSON, so Body is
                        // read here instead of Ajax.
                        Assert.Equal("First renamed", Body(Post(browser, url + "setproperty", new Dictionary<string, string> { { "id", first.ToString() }, { "property", "Name" }, { "value", "First renamed" } })));
                        Assert.True((bool)Ajax(browser, url + "sequence", "dragged", second.ToString(), "dropped", ids[0].ToString(), "mode", "before")["Success"]);
                        // Deleting the old first row leaves Second at the top and First renamed at
                        // the end. These checks need the wizard's template to give the part at
                        // least one row of its own; with none, ids[0] would be First itself.
                        Assert.True((bool)Ajax(browser, url + "delete?id=" + ids[0])["Success"]);

                        var names = Names(View(Json(browser.GetAsync("project/" + projectId + "/settings/" + part).Result)));
                        Assert.Equal("Second", names[0]);
                        Assert.Equal("First renamed", names[names.Count - 1]);
                        Assert.Equal(ids.Count - 1, names.Count);
                    }
                }
                finally
                {
                    DeleteProject(api, projectId);
                }
            }
        }

        [Fact]
        public void Defaults_saved_for_the_project_are_used_by_the_next_new_item()
        {
            var api = Api();
            using (var browser = AdminBrowser())
            {
                var projectId = CreateWithWizard(browser, NewCode("PD"));
                try
                {
                    Assert.Contains("name=\"defaulttype\"", View(Json(browser.GetAsync("project/" + projectId + "/settings/defaults").Result)));
                    // Saves the defaults with the field names the defaults form posts: type 0, a
                    // description text and a comment visibility.
                    Assert.True((bool)Ajax(browser, "project/" + projectId + "/settings/defaults/save", "defaulttype", "0", "Description", "Steps to reproduce:", "CommentVisibility", "1")["Success"]);

                    var itemId = CreateItem(api, projectId, "Starts with the defaults");
                    // An item created afterwards through the API, not the form, must start with
                    // the saved description.
                    Assert.Equal("Steps to reproduce:", (string)Json(api.GetAsync("api/items/" + itemId).Result)["BaseEntity"]["Description"]);
                }
                finally
                {
                    DeleteProject(api, projectId);
                }
            }
        }

        [Fact]
        public void Templated_content_is_added_edited_used_and_deleted()
        {
            var api = Api();
            using (var browser = AdminBrowser())
            {
                var projectId = CreateWithWizard(browser, NewCode("PT"));
                var url = "project/" + projectId + "/settings/templatedcontent/";
                // Stays 0 until the content exists and returns to 0 once it is deleted, so finally
                // deletes only content that is still there.
                int id = 0;
                try
                {
                    Assert.Contains("name=\"Response\"", View(Json(browser.GetAsync(url + "add?noadmin=true").Result)));
                    // id 0 saves new content, and its new id is read from Result.data.Id.
                    var added = Ajax(browser, url + "save", "id", "0", "Name", "Greeting", "Response", "Hello", "Project", projectId.ToString(), "Area", "16", "Group", "1");
                    id = (int)added["Result"]["data"]["Id"];

                    Assert.Contains(">Hello</textarea>", View(Json(browser.GetAsync(url + "edit?templatedContentId=" + id).Result)));
                    // A second save with the same id edits that content rather than adding
                    // another.
                    Ajax(browser, url + "save", "id", id.ToString(), "Name", "Greeting", "Response", "Hello again", "Project", projectId.ToString(), "Area", "16", "Group", "1");

                    // gettemplatedcontent answers the stored response text as the body, so "Hello
                    // again" shows the edit was saved.
                    Assert.Equal("Hello again", Body(browser.GetAsync("project/0/item/gettemplatedcontent/" + projectId + "/" + id).Result));

                    Assert.True((bool)Ajax(browser, url + "delete?templatedContentId=" + id)["Success"]);
                    id = 0;
                    // With its only entry deleted, the list page renders no data-id rows at all.
                    Assert.DoesNotContain("data-id=", View(Json(browser.GetAsync("project/" + projectId + "/settings/templatedcontent").Result)));
                }
                finally
                {
                    if (id != 0) Ajax(browser, url + "delete?templatedContentId=" + id);
                    DeleteProject(api, projectId);
                }
            }
        }

        /// <summary>documents/uploadfile as the page's upload form posts it (multipart, the file and folderId); answers the document's id.</summary>
        private static JObject Upload(HttpClient browser, string url, int folderId, string name, byte[] data)
        {
            // Two parts: the folder id as text named folderId, and the bytes under "file" with the
            // file name. No content type is set on the file part.
            var form = new MultipartFormDataContent { { new StringContent(folderId.ToString()), "folderId" }, { new ByteArrayContent(data), "file", name } };
            return JObject.Parse(Body(browser.PostAsync(url + "uploadfile", form).Result));
        }

        [Fact]
        public void A_project_admin_files_documents_in_folders_describes_downloads_and_deletes_them()
        {
            var api = Api();
            var code = NewCode("PF");
            var projectId = CreateProject(api, code);
            // Document actions sit under the project's code and id. The url ends in a slash so
            // action names can be appended.
            var url = "project/" + code + "/" + projectId + "/documents/";
            using (var browser = AdminBrowser())
            {
                try
                {
                    Assert.Contains("action=\"" + url + "rename\"", Body(browser.GetAsync(url).Result));
                    // key -1 with an empty parent makes a new top-level folder, with its id in
                    // Result.data.BaseEntity.Id. The next call, with an existing key and no
                    // parent, renames Second to Papers.
                    var first = (int)Ajax(browser, url + "rename", "key", "-1", "name", "First", "parent", "")["Result"]["data"]["BaseEntity"]["Id"];
                    var second = (int)Ajax(browser, url + "rename", "key", "-1", "name", "Second", "parent", "")["Result"]["data"]["BaseEntity"]["Id"];
                    Assert.True((bool)Ajax(browser, url + "rename", "key", second.ToString(), "name", "Papers")["Success"]);

                    // 3000 random bytes, so the download check compares the whole file byte for
                    // byte and not a fixed pattern.
                    var data = new byte[3000];
                    new Random().NextBytes(data);
                    var one = (int)Upload(browser, url, second, "one.bin", data)["documentId"];
                    var two = (int)Upload(browser, url, second, "two.txt", new byte[] { 116, 119, 111 })["documentId"];
                    Assert.True((bool)Ajax(browser, url + "savedescription", "fileId", one.ToString(), "description", "Random bytes")["Success"]);
                    var files = Body(browser.GetAsync(url + "getfoldercontents?key=" + second).Result);
                    Assert.Contains("Random bytes", files);
                    // The file list links each file to a root-relative download address, hence the
                    // slash before url.
                    Assert.Contains("/" + url + "download/" + two + "\">two.txt</a>", files);
                    Assert.Equal(data, browser.GetAsync(url + "download/" + one).Result.Content.ReadAsByteArrayAsync().Result);

                    Assert.True((bool)Ajax(browser, url + "deletedocument", "documentId", two.ToString())["Success"]);
                    // After deleting file two and folder First, the tree holds only Papers, and
                    // Papers holds only file one.
                    Assert.True((bool)Ajax(browser, url + "deletefolder", "folderId", first.ToString())["Success"]);
                    Assert.Equal(new[] { "Papers" }, JArray.Parse(Body(browser.GetAsync(url + "loadtree").Result)).Select(f => (string)f["title"]));
                    Assert.Equal(new[] { one }, Ids(Body(browser.GetAsync(url + "getfoldercontents?key=" + second).Result)));
                }
                finally
                {
                    DeleteProject(api, projectId);
                }
            }
        }

        /// <summary>
        /// A project with no permission set gives every role to everyone, so the project takes a set that lets everyone
        /// see it (CanViewProject) and gives no one else its Admin role.
        /// </summary>
        [Fact]
        public void A_user_without_the_project_admin_role_sees_the_documents_but_may_not_change_them()
        {
            var api = Api();
            var code = NewCode("PR");
            var projectId = CreateProject(api, code);
            var url = "project/" + code + "/" + projectId + "/documents/";
            var name = NewCode("docs");
            var userId = CreateUser(api, name, "pw", name + "@example.com");
            int set = 0;
            using (var admin = AdminBrowser())
            using (var user = Browser(true))
            {
                try
                {
                    // savedata with no PermissionSetId adds a new set, named after the user so its
                    // row can be found next.
                    Assert.True((bool)Ajax(admin, "configure/People/Permissions/savedata", "Name", name, "Description", "")["Success"]);
                    var page = (string)Json(admin.GetAsync("configure/tab/People/Permissions").Result)["Result"]["Page"];
                    // The set's id comes from the permissions row whose first cell is the name. If
                    // none matches, int.Parse throws and set stays 0, so finally skips deleting
                    // it.
                    set = int.Parse(Regex.Match(page, "<tr data-id=\"(\\d+)\">\\s*<td>" + name + "</td>").Groups[1].Value);
                    // Posting savedata again with the set's id updates it: everyone may view the
                    // project, and the set is assigned to this project.
                    Assert.True((bool)Ajax(admin, "configure/People/Permissions/savedata", "PermissionSetId", set.ToString(), "CanViewProject_Global", "1", "AssignedProjects", projectId.ToString())["Success"]);
                    var folder = (int)Ajax(admin, url + "rename", "key", "-1", "name", "Shared", "parent", "")["Result"]["data"]["BaseEntity"]["Id"];
                    var file = (int)Upload(admin, url, folder, "shared.txt", new byte[] { 1 })["documentId"];

                    SignIn(user, name, "pw");
                    var shown = Body(user.GetAsync(url).Result);
                    Assert.Contains(">Shared</a>", shown);
                    // Unlike the admin's page, the user's page must not contain the rename action.
                    Assert.DoesNotContain(url + "rename", shown);
                    // Each write the documents page can make is tried as the user: new folder,
                    // rename, upload, folder delete, delete by key and file description. Every
                    // one, the upload included, must answer "No Permissions".
                    foreach (var refused in new[] { Ajax(user, url + "rename", "key", "-1", "name", "Mine", "parent", ""), Ajax(user, url + "rename", "key", folder.ToString(), "name", "Mine"),
                        Upload(user, url, folder, "mine.txt", new byte[] { 1 }), Ajax(user, url + "deletefolder", "folderId", folder.ToString()), Ajax(user, url + "delete", "key", folder.ToString()),
                        Ajax(user, url + "savedescription", "fileId", file.ToString(), "description", "Mine") })
                    {
                        Assert.Equal("No Permissions", (string)refused["Message"]);
                    }
                    // Read as admin, the tree still holds only Shared, so none of the refused
                    // calls changed it.
                    Assert.Equal(new[] { "Shared" }, JArray.Parse(Body(admin.GetAsync(url + "loadtree").Result)).Select(f => (string)f["title"]));
                }
                finally
                {
                    // Deleted only if its id was found; the user and project are removed either
                    // way.
                    if (set != 0) Ajax(admin, "configure/People/Permissions/delete", "id", set.ToString());
                    DeleteUser(api, userId);
                    DeleteProject(api, projectId);
                }
            }
        }

        [Fact]
        public void An_app_page_of_a_workspace_shows_with_no_app_installed()
        {
            var api = Api();
            // A navigation card made through the API gives the workspace id that the app page
            // hangs under.
            var card = Json(PostJson(api, "api/navigationcards", new JObject { { "Key", "Apps" }, { "Title", "Apps" }, { "UserId", 1 }, { "CardType", 0 } }));
            var cardId = (int)card["Id"];
            try
            {
                using (var browser = AdminBrowser())
                {
                    var page = browser.GetAsync("workspace/" + cardId + "/custom/reports").Result;
                    // The answer's path must equal the requested path, so the app page renders in
                    // place without redirecting, even with no app installed.
                    Assert.Equal("/workspace/" + cardId + "/custom/reports", PathOf(page));
                    Assert.Contains("data-control=\"reports\"", Body(page));
                }
            }
            finally
            {
                // The card is removed through the API whatever the test's outcome.
                api.DeleteAsync("api/navigationcards/" + cardId).Wait();
            }
        }

        [Fact]
        public void The_onboarding_wizard_walks_the_issues_section_to_its_end_and_sends_feedback()
        {
            using (var browser = AdminBrowser())
            {
                try
                {
                    // Before start, the view offers the start link; after start, the view itself
                    // returns step 1, so the current step is kept between requests.
                    Assert.Contains("wizard/start?type=issues", View(Json(browser.GetAsync("wizard/view").Result)));
                    Assert.Contains("data-step=\"1\"", View(Json(browser.GetAsync("wizard/start?type=issues").Result)));
                    Assert.Contains("data-step=\"1\"", View(Json(browser.GetAsync("wizard/view").Result)));
                    Assert.Contains("data-step=\"2\"", View(Json(browser.GetAsync("wizard/step?type=issues&step=2").Result)));
                    Assert.Contains("data-step=\"3\"", View(Json(browser.GetAsync("wizard/step?type=issues&step=3").Result)));
                    // The end step holds the feedback form. Once feedback is sent, the view
                    // answers the message End instead of a step.
                    Assert.Contains("wizard/action/feedback", View(Json(browser.GetAsync("wizard/step?type=issues&step=end").Result)));

                    Assert.True((bool)Ajax(browser, "wizard/action/feedback", "comment", "Clear enough.")["Success"]);
                    Assert.Equal("End", (string)Json(browser.GetAsync("wizard/view").Result)["Message"]);
                }
                finally
                {
                    Ajax(browser, "wizard/action/download");
                }
            }
        }

        [Fact]
        public void The_onboarding_wizard_refuses_an_empty_feedback_a_wrong_contact_and_a_step_outside_its_views()
        {
            using (var browser = AdminBrowser())
            {
                try
                {
                    // An empty comment is refused with Success false and the message Missing.
                    var feedback = Ajax(browser, "wizard/action/feedback", "comment", "");
                    Assert.False((bool)feedback["Success"]);
                    Assert.Equal("Missing", (string)feedback["Message"]);

                    // A contact whose email is not an address is also answered Missing.
                    Assert.Equal("Missing", (string)Ajax(browser, "wizard/action/contact", "firstname", "Ann", "email", "not-an-address")["Message"]);

                    // The step is the URL-encoded "../../shared", a path climbing out of the
                    // wizard's step views. It must be answered Invalid with Success false, not
                    // rendered.
                    var step = Json(browser.GetAsync("wizard/step?type=issues&step=..%2F..%2Fshared").Result);
                    Assert.False((bool)step["Success"]);
                    Assert.Equal("Invalid", (string)step["Message"]);
                }
                finally
                {
                    Ajax(browser, "wizard/action/download");
                }
            }
        }
    }
}
