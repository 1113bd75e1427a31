/*
 * Drives the item page end to end over HTTP. Each test builds a Setup, which creates a project,
 * any custom fields passed in, a type whose create and edit screens list the standard fields and
 * those custom fields, and an extra priority. The test then uses Setup's Api client for REST calls
 * and its Browser client for the signed-in pages and Ajax actions. Items are made through the REST
 * API by NewItem and read back by Item, so a test can check that a form or inline post changed the
 * stored item. Setup sits in a using block, so Dispose deletes everything it made even when an
 * assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Permissions;
using Xunit;
using static Gemini.Tests.Site.SiteClient;

namespace Gemini.Tests.Site
{
    /// <summary>
    /// The item page (Item/Item, item.js) through the running site: view an item, make one with the form, edit it
    /// with the form and inline, and the cascading lookups. The seeded template's only type has no screen, so each
    /// test adds a type of its own to template 1 whose create and edit screens name the fields, and a second priority.
    /// </summary>
    public class ItemTests
    {
        // The ids the site gives these attributes (their enum names, as the screens store them).
        static readonly string TitleId = ItemAttributeVisibility.Title.ToString();
        static readonly string TypeId = ItemAttributeVisibility.Type.ToString();
        static readonly string StatusId = ItemAttributeVisibility.Status.ToString();
        static readonly string PriorityId = ItemAttributeVisibility.Priority.ToString();
        static readonly string DescriptionId = ItemAttributeVisibility.Description.ToString();
        /// <summary>
        /// AssignedTo is the enum name the screens store for the resources field, so the form's
        /// inputs for resources carry this name.
        /// </summary>
        static readonly string ResourcesId = ItemAttributeVisibility.AssignedTo.ToString();
        static readonly string ComponentId = ItemAttributeVisibility.Component.ToString();

        /// <summary>A project, a type with create/edit screens, a second priority; removed again by Dispose.</summary>
        sealed class Setup : IDisposable
        {
            /// <summary>
            /// Api makes the REST calls that build and inspect data; Browser is the signed-in
            /// administrator session that loads pages and posts the forms.
            /// </summary>
            public readonly HttpClient Api = SiteClient.Api();
            public readonly HttpClient Browser = AdminBrowser();
            /// <summary>
            /// Type and High hold the ids of the type and priority the constructor creates, for
            /// NewItem, the tests and Dispose.
            /// </summary>
            public int ProjectId, Type, High;
            /// <summary>
            /// Custom field ids in the order they were made, so Fields[0] is the first JObject
            /// given to the constructor; a test that creates another field adds it here so Dispose
            /// deletes it.
            /// </summary>
            public readonly List<int> Fields = new List<int>();
            /// <summary>
            /// Starts with the Setup project; a test that creates another project adds it here for
            /// Dispose.
            /// </summary>
            public readonly List<int> Projects = new List<int>();

            public Setup(params JObject[] customFields)
            {
                // The same code is appended to the type and priority labels below.
                var code = NewCode("IT");
                ProjectId = CreateProject(Api, code);
                Projects.Add(ProjectId);

                // Title is the only required field; "AssignedTo" and "Component" are the same
                // strings ResourcesId and ComponentId hold.
                var screen = new JArray(
                    Field(TitleId, true), Field(TypeId), Field(StatusId), Field(PriorityId), Field(DescriptionId), Field("AssignedTo"), Field("Component"));
                // Each custom field must be created with status OK; its id is kept for Dispose and
                // appended to the screen after the standard fields, as a string and with Type 1.
                foreach (var customField in customFields)
                {
                    var made = PostJson(Api, "api/customfields", customField);
                    Assert.Equal(HttpStatusCode.OK, made.StatusCode);
                    var id = (int)Json(made)["BaseEntity"]["Id"];
                    Fields.Add(id);
                    screen.Add(new JObject { { "Id", id.ToString() }, { "Type", 1 } });
                }

                // One JArray serves as both the Create and the Edit screen, so both forms show the
                // same fields; the type endpoint answers with Entity rather than BaseEntity.
                Type = (int)Json(PostJson(Api, "api/type", new JObject {
                    { "Label", "Item test " + code }, { "TemplateId", 1 },
                    { "Workflow", new JObject { { "AllowAll", true } } },
                    { "Screen", new JObject { { "Create", screen }, { "Edit", screen } } } }))["Entity"]["Id"];
                // The second priority, which the edit tests choose in place of the one a new item
                // gets.
                High = (int)Json(PostJson(Api, "api/priority", new JObject { { "Label", "High " + code }, { "TemplateId", 1 } }))["Entity"]["Id"];
            }

            /// <summary>
            /// A standard attribute entry on a screen, with Type 0 and not required unless asked.
            /// </summary>
            static JObject Field(string id, bool required = false)
            {
                return new JObject { { "Id", id }, { "Type", 0 }, { "Required", required } };
            }

            /// <summary>
            /// Items go to the Setup project unless another is given; the description is "Said of "
            /// plus the title, which the page test looks for.
            /// </summary>
            public int NewItem(string title, int? projectId = null)
            {
                var created = PostJson(Api, "api/items", new JObject { { "ProjectId", projectId ?? ProjectId }, { "Title", title }, { "TypeId", Type }, { "Description", "Said of " + title } });
                Assert.Equal(HttpStatusCode.OK, created.StatusCode);
                return (int)Json(created)["BaseEntity"]["Id"];
            }

            /// <summary>
            /// Each call reads the item again through the REST API, so it shows what a preceding
            /// form or inline save stored.
            /// </summary>
            public JObject Item(int id)
            {
                return (JObject)Json(Api.GetAsync("api/items/" + id).Result)["BaseEntity"];
            }

            /// <summary>
            /// For example, with ProjectId 12, "item/5" becomes "project/12/item/5".
            /// </summary>
            public string Url(string path)
            {
                return "project/" + ProjectId + "/" + path;
            }

            /// <summary>
            /// The delete calls are waited on but their status is not asserted, so one failed
            /// deletion does not stop the rest.
            /// </summary>
            public void Dispose()
            {
                foreach (var project in Projects) DeleteProject(Api, project);
                Api.DeleteAsync("api/type/" + Type).Wait();
                Api.DeleteAsync("api/priority/" + High).Wait();
                foreach (var field in Fields) Api.DeleteAsync("api/customfields/" + field).Wait();
                Api.Dispose();
                Browser.Dispose();
            }
        }

        /// <summary>
        /// Names and values alternate, so Form("id", "0", "Type", "7") gives id=0 and Type=7. A
        /// repeated name keeps only its last value, so posts that must repeat a name pass their
        /// pairs to Post directly.
        /// </summary>
        static Dictionary<string, string> Form(params string[] pairs)
        {
            var form = new Dictionary<string, string>();
            for (var i = 0; i < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            return form;
        }

        [Fact]
        public void Item_page_shows_the_item_its_neighbours_and_who_is_viewing()
        {
            using (var setup = new Setup())
            {
                // Made in this order, so the first item is the one before the second in the
                // filter.
                var first = setup.NewItem("First of two");
                var second = setup.NewItem("Second of two");

                var page = Body(setup.Browser.GetAsync(setup.Url("item/" + second)).Result);

                Assert.Contains("Second of two", page);
                Assert.Contains("Said of Second of two", page);
                // A new item made by NewItem shows the Open status and Normal priority, since
                // NewItem sets neither.
                Assert.Contains("<span class=\"value\">Open</span>", page);
                Assert.Contains("<span class=\"value\">Normal</span>", page);
                Assert.Contains("Reported by", page);
                Assert.Contains("History", page);
                Assert.Contains("assets/scripts/item.js", page);

                // item.js: previous in the filter, and the viewing panel
                var navigator = Body(setup.Browser.GetAsync(setup.Url("item/FilterNavigator?issueid=" + second)).Result);
                Assert.Contains("/item/" + first + "\"", navigator);
                // The viewing panel's HTML names the signed-in administrator as a viewer of the
                // second item.
                var viewing = Json(Post(setup.Browser, setup.Url("item/viewing"), Form("IssueIds[]", second.ToString(), "viewing", "true")));
                Assert.Contains("Gemini Administrator", (string)viewing["Result"]["data"]["Html"]);
            }
        }

        [Fact]
        public void New_item_made_through_the_form_with_resources_and_a_component_is_listed_and_they_change_inline()
        {
            // The one custom field becomes Fields[0] and appears on both screens.
            using (var setup = new Setup(new JObject { { "Name", "Ref " + NewCode("R") }, { "ScreenLabel", "Ref" }, { "Type", "T" }, { "TemplateId", 1 }, { "UsedIn", 1 } }))
            {
                var name = NewCode("res").ToLowerInvariant();
                // A user to assign besides user 1; the finally deletes it before Setup's Dispose
                // runs.
                var userId = CreateUser(setup.Api, name, "secret1", "mailtest@" + name + ".example");
                try
                {
                    // The whole project is read, its assignment mode set to Multiple and the
                    // object put back, which is what makes the form's resources select a multiple
                    // one.
                    var project = (JObject)Json(setup.Api.GetAsync("api/projects/" + setup.ProjectId).Result)["BaseEntity"];
                    project["ResourceAssignmentMode"] = (int)AssignmentMode.Multiple;
                    setup.Api.PutAsync("api/projects", new StringContent(project.ToString(), Encoding.UTF8, "application/json")).Wait();
                    // Component ids are kept as strings, as they go into option values and form
                    // fields.
                    var components = new[] { "Screens", "Printers" }.Select(c => (string)Json(PostJson(setup.Api, "api/projects/" + setup.ProjectId + "/components",
                        new JObject { { "ProjectId", setup.ProjectId }, { "Name", c } }))["BaseEntity"]["Id"]).ToArray();

                    // Id 0 asks for the form of a new item of the Setup type.
                    var form = Body(Post(setup.Browser, setup.Url("item/edit?viewtype=69"), Form("id", "0", "Type", setup.Type.ToString())));
                    // The screen's required Title is marked so: the browser refuses to send it empty (the server
                    // fills an empty title from the project defaults, it does not refuse it)
                    Assert.Contains("name=\"" + TitleId + "\" value=\"\" required=\"required\"", form);
                    Assert.Contains("<select id=\"" + ResourcesId + "\" name=\"" + ResourcesId + "\" multiple=\"multiple\"", form);
                    Assert.Contains("<option value=\"" + components[1] + "\">Printers</option>", form);
                    // A text field saved with no maximum length takes any text
                    Assert.Matches("name=\"cf_" + setup.Fields[0] + "\"(?![^>]*maxlength)", form);

                    // The pairs go straight to Post because ResourcesId repeats, sending user 1
                    // and the new user.
                    var saved = Json(Post(setup.Browser, setup.Url("item/edit/save?viewtype=69"), "id", "0", TitleId, "Made by the form", TypeId, setup.Type.ToString(), StatusId, "1",
                        PriorityId, setup.High.ToString(), DescriptionId, "Typed in", ResourcesId, "1", ResourcesId, userId.ToString(), ComponentId, components[0]));
                    Assert.True((bool)saved["Success"]);
                    var id = (int)saved["Result"]["itemId"]["id"];

                    var listed = JArray.Parse(Body(PostJson(setup.Api, "api/items/filtered", new JObject { { "Projects", setup.ProjectId.ToString() } })));
                    Assert.Contains(listed, i => (int)i["BaseEntity"]["Id"] == id && (string)i["BaseEntity"]["Title"] == "Made by the form");
                    // Resources are stored as ids between pipes; with userId 40 this is "|1|40|".
                    Assert.Equal("|1|" + userId + "|", (string)setup.Item(id)["Resources"]);
                    Assert.Equal("|" + components[0] + "|", (string)setup.Item(id)["Components"]);
                    Assert.Contains("Made by the form", Body(setup.Browser.GetAsync(setup.Url("item/" + id)).Result));

                    // Inline on the item page: the side pane's resources and component
                    foreach (var property in new[] { ResourcesId, ComponentId })
                        Assert.True((bool)Json(Post(setup.Browser, setup.Url("inline/get?viewtype=69"), Form("property", property, "id", id.ToString())))["Success"]);
                    // This answer's flag is the lower-case "success", unlike the form and editor
                    // answers.
                    Assert.True((bool)Json(Post(setup.Browser, setup.Url("inline/save?viewtype=69"), Form("itemid", id.ToString(), ResourcesId, userId.ToString())))["success"]);
                    Assert.True((bool)Json(Post(setup.Browser, setup.Url("inline/save?viewtype=69"), Form("itemid", id.ToString(), ComponentId, components[1])))["success"]);
                    // The inline save replaced the resources: user 1 is gone and only the new user
                    // remains.
                    Assert.Equal("|" + userId + "|", (string)setup.Item(id)["Resources"]);
                    Assert.Equal("|" + components[1] + "|", (string)setup.Item(id)["Components"]);
                }
                finally
                {
                    DeleteUser(setup.Api, userId);
                }
            }
        }

        [Fact]
        public void Quick_add_makes_an_item_with_its_child_and_refuses_a_blank_title()
        {
            using (var setup = new Setup())
            {
                // One parent with one nested child, each with a text that becomes the item title.
                var added = Json(Post(setup.Browser, setup.Url("items/dump/saveitemdump"), Form(
                    "items", "[{\"text\":\"Quick parent\",\"children\":[{\"text\":\"Quick child\",\"children\":[]}]}]")));
                Assert.True((bool)added["Success"]);

                var listed = JArray.Parse(Body(PostJson(setup.Api, "api/items/filtered", new JObject { { "Projects", setup.ProjectId.ToString() } })));
                var parent = listed.Single(i => (string)i["BaseEntity"]["Title"] == "Quick parent");
                // The child's ParentIssueId must be the parent's id, so the tree's nesting was
                // kept.
                Assert.Equal((int)parent["BaseEntity"]["Id"], (int)listed.Single(i => (string)i["BaseEntity"]["Title"] == "Quick child")["BaseEntity"]["ParentIssueId"]);

                // A title of only spaces counts as none.
                var blank = Json(Post(setup.Browser, setup.Url("items/dump/saveitemdump"), Form("items", "[{\"text\":\"  \",\"children\":[]}]")));
                Assert.False((bool)blank["Success"]);
                Assert.Equal("No Items", (string)blank["Message"]);
                // Still only the parent and child, so the refused post saved nothing.
                Assert.Equal(2, JArray.Parse(Body(PostJson(setup.Api, "api/items/filtered", new JObject { { "Projects", setup.ProjectId.ToString() } }))).Count);
            }
        }

        [Fact]
        public void Form_and_inline_edits_change_the_item_and_its_history()
        {
            using (var setup = new Setup())
            {
                var id = setup.NewItem("To be edited");

                // Posts every screen field for the existing id, setting status and priority to 1.
                var saved = Json(Post(setup.Browser, setup.Url("item/edit/save?viewtype=69"), Form(
                    "id", id.ToString(), TitleId, "Edited in the form", TypeId, setup.Type.ToString(), StatusId, "1", PriorityId, "1", DescriptionId, "New words")));
                Assert.True((bool)saved["Success"]);
                Assert.Equal("Edited in the form", (string)setup.Item(id)["Title"]);

                // Inline: status, then priority
                var editor = Json(Post(setup.Browser, setup.Url("inline/get?viewtype=69"), Form("property", StatusId, "id", id.ToString())));
                Assert.Contains("<select id=\"" + StatusId + "\"", (string)editor["Result"]["View"]);
                var status = Json(Post(setup.Browser, setup.Url("inline/save?viewtype=69"), Form("itemid", id.ToString(), StatusId, "2")));
                Assert.True((bool)status["success"]);
                // The answer carries the new view of the priority, which must show the High label.
                var priority = Json(Post(setup.Browser, setup.Url("inline/save?viewtype=69"), Form("itemid", id.ToString(), PriorityId, setup.High.ToString())));
                Assert.Contains("High", (string)priority["result"]["view"]);

                var item = setup.Item(id);
                Assert.Equal(2, (int)item["StatusId"]);
                Assert.Equal(setup.High, (int)item["PriorityId"]);

                // result.status is a list of Key/Value pairs; the History entry's value holds the
                // history HTML, which must show the form title change and both inline changes.
                var history = (string)((JArray)priority["result"]["status"]).First(p => (string)p["Key"] == "History")["Value"];
                Assert.Contains("Edited in the form", history);
                Assert.Contains("Closed", history);
                Assert.Contains("High", history);
            }
        }

        [Fact]
        public void Inline_edit_of_a_property_not_on_the_screen_is_refused()
        {
            using (var setup = new Setup())
            {
                var id = setup.NewItem("Not on the screen");

                // Severity is not on the screen Setup builds, so its inline editor is refused.
                var editor = Json(Post(setup.Browser, setup.Url("inline/get?viewtype=69"), Form("property", ItemAttributeVisibility.Severity.ToString(), "id", id.ToString())));

                Assert.False((bool)editor["Success"]);
                Assert.Equal("No Permissions", (string)editor["Message"]);
            }
        }

        [Fact]
        public void Missing_item_is_not_shown()
        {
            using (var setup = new Setup())
            {
                // The status code is not checked, only that the page has no item-page element for
                // this id.
                var response = setup.Browser.GetAsync(setup.Url("item/999999")).Result;

                Assert.DoesNotContain("id=\"item-page\"", Body(response));
            }
        }

        [Fact]
        public void Cascading_field_offers_the_child_values_of_the_parent_chosen()
        {
            // Parent: a project (gemini_projects); child: a component of it (gemini_components.projectid)
            var parent = new JObject { { "Name", "Parent " + NewCode("P") }, { "ScreenLabel", "Project of it" }, { "Type", "C" }, { "TemplateId", 1 }, { "UsedIn", 1 },
                { "LookupName", "gemini_projects" }, { "LookupValueField", "projectid" }, { "LookupTextField", "projectname" }, { "LookupSortField", "projectname" }, { "AllowNoSelection", true } };

            // The parent lookup field becomes Fields[0].
            using (var setup = new Setup(parent))
            {
                // The child field names the parent as its cascading parent, matching its projectid
                // column to the parent's value.
                var child = PostJson(setup.Api, "api/customfields", new JObject { { "Name", "Child " + NewCode("C") }, { "ScreenLabel", "Component of it" }, { "Type", "C" }, { "TemplateId", 1 }, { "UsedIn", 1 },
                    { "LookupName", "gemini_components" }, { "LookupValueField", "componentid" }, { "LookupTextField", "componentname" }, { "LookupSortField", "componentname" },
                    { "CascadingParentField", setup.Fields[0] }, { "CascadingLookupValueField", "projectid" }, { "AllowNoSelection", true } });
                var childId = (int)Json(child)["BaseEntity"]["Id"];
                // Added so Dispose deletes the child field too.
                setup.Fields.Add(childId);

                var other = CreateProject(setup.Api, NewCode("IO"));
                // Added so Dispose deletes the second project as well.
                setup.Projects.Add(other);
                // One component per project, so the child values shown reveal which project the
                // cascade used.
                PostJson(setup.Api, "api/projects/" + setup.ProjectId + "/components", new JObject { { "ProjectId", setup.ProjectId }, { "Name", "Mine" } });
                PostJson(setup.Api, "api/projects/" + other + "/components", new JObject { { "ProjectId", other }, { "Name", "Theirs" } });
                var id = setup.NewItem("Cascading");

                // Asks for the child values when the parent is set to the second project, not the
                // item's own.
                var cascade = Json(setup.Browser.GetAsync(setup.Url("cascade?fieldid=" + setup.Fields[0] + "&value=" + other + "&projectId=" + setup.ProjectId + "&issueId=" + id)).Result);

                // Result.data holds Key/Value pairs; the child's entry is keyed "cf_" plus its id
                // and holds options with a Text.
                var offered = ((JArray)cascade["Result"]["data"]).Single(c => (string)c["Key"] == "cf_" + childId)["Value"].Select(o => (string)o["Text"]).ToList();
                Assert.Contains("Theirs", offered);
                Assert.DoesNotContain("Mine", offered);
            }
        }
    }
}
