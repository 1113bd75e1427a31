/*
 * Works Configure › People and Projects through the running site as an administrator, using small
 * helpers over SiteClient. Page reads a tab's HTML, Editor reads a dialog's HTML, Act posts a form
 * and asserts its Success, and RowId pulls an id from the listing row that shows a given text. A
 * test therefore makes an entity through savedata, finds its id in the listing, then edits,
 * queries and deletes by that id. PageShowing rereads the Users page until a text appears, because
 * that list comes from a cache. Tests delete what they make in finally blocks; some make projects,
 * items or users through the API client.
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
    /// Configure › People and Projects through the running site, as admin.js and the pages' forms call AjaxAdmin:
    /// configure/tab/{tab}/{subTab} (Result.Page) and configure/{tab}/{subTab}/{editor,add,savedata,saveproperty,
    /// getproperty,deletemessage,delete,download}.
    /// </summary>
    public class AdminPeopleTests
    {
        /// <summary>
        /// Returns Result.Page of configure/tab/{tab}/{subTab}, the tab's HTML, without checking
        /// Success.
        /// </summary>
        static string Page(HttpClient admin, string tabSubTab)
        {
            return (string)Json(admin.GetAsync("configure/tab/" + tabSubTab).Result)["Result"]["Page"];
        }

        /// <summary>The Result of an Ajax action posted as the page's form posts it (repeated names for a list's choices).</summary>
        static JToken Act(HttpClient admin, string url, params string[] fields)
        {
            // Callers pass the fields as name, value pairs, e.g. "id", "5" for id=5; a failed
            // action fails the test with the site's Message.
            var json = Json(Post(admin, url, fields));
            Assert.True((bool)json["Success"], (string)json["Message"]);
            return json["Result"];
        }

        /// <summary>
        /// Editors answer with JSON whose Result.Message carries the dialog's HTML; a failed answer
        /// fails the test with its Message.
        /// </summary>
        static string Editor(HttpClient admin, string url)
        {
            var json = Json(admin.GetAsync(url).Result);
            Assert.True((bool)json["Success"], (string)json["Message"]);
            return (string)json["Result"]["Message"];
        }

        /// <summary>The id of the page's row (tr data-id) that shows the text.</summary>
        static int RowId(string page, string text)
        {
            // Singleline lets a row span lines, the lazy .*? ends each match at its own </tr>, and
            // -? admits negative ids; First takes the earliest matching row and throws
            // InvalidOperationException when no row shows the text.
            var row = Regex.Matches(page, "<tr data-id=\"(-?\\d+)\">(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .First(m => m.Groups[2].Value.Contains(text));
            return int.Parse(row.Groups[1].Value);
        }

        /// <summary>The page once it shows the text (the user list is read from the site's cache; a short wait guards against a late clear).</summary>
        static string PageShowing(HttpClient admin, string tabSubTab, string text)
        {
            var page = Page(admin, tabSubTab);
            // Up to 20 rereads 250 ms apart, about five seconds; the last page is returned even
            // without the text, leaving the caller's assertion or RowId to fail.
            for (var i = 0; i < 20 && !page.Contains(text); i++)
            {
                System.Threading.Thread.Sleep(250);
                page = Page(admin, tabSubTab);
            }
            return page;
        }

        static void Delete(HttpClient admin, string tabSubTab, int id)
        {
            // A delete posts only the id, through Act, so a refused delete fails the test.
            Act(admin, "configure/" + tabSubTab + "/delete", "id", id.ToString());
        }

        [Fact]
        public void Users_are_added_edited_deactivated_merged_reported_and_deleted()
        {
            // Both users share this surname, so the rows and the final check find them by it;
            // their usernames and e-mails end in a and b.
            var name = NewCode("u");
            using (var admin = AdminBrowser())
            {
                // User.Entity.Id 0 makes a new user, and a successful add returns an empty Result.
                Assert.Equal("", (string)Act(admin, "configure/People/Users/savedata", "User.Entity.Id", "0", "Firstname", "Ann", "Surname", name,
                    "Email", name + "a@example.com", "Username", name + "a", "regular-password", "pw1", "confirmpassword", "pw1"));
                Act(admin, "configure/People/Users/savedata", "User.Entity.Id", "0", "Firstname", "Ben", "Surname", name,
                    "Email", name + "b@example.com", "Username", name + "b", "regular-password", "pw2", "confirmpassword", "pw2");
                // The wait is for Ben, the user added last; Ann's row is then read from the same
                // page.
                var page = PageShowing(admin, "People/Users", name + "b");
                int ann = RowId(page, name + "a"), ben = RowId(page, name + "b");
                try
                {
                    Assert.Contains("value=\"Ann\"", Editor(admin, "configure/People/Users/editor?id=" + ann));
                    // The edit posts Ann's id and no password fields; the listing is then awaited
                    // until it shows the new full name.
                    Act(admin, "configure/People/Users/savedata", "User.Entity.Id", ann.ToString(), "Firstname", "Anne", "Surname", name,
                        "Email", name + "a@example.com", "Username", name + "a");
                    Assert.Contains("Anne " + name, PageShowing(admin, "People/Users", "Anne " + name));

                    // The Inactive box posts Active=true to deactivate (the builder stores it inverted) and shows Yes
                    Assert.Equal("Yes", Body(Post(admin, "configure/People/Users/saveproperty", new Dictionary<string, string> { { "id", ben.ToString() }, { "property", "Active" }, { "value", "true" } })));
                    // getproperty answers with the stored value, True, after the save answered
                    // with Yes.
                    Assert.Equal("True", Body(Post(admin, "configure/People/Users/getproperty", new Dictionary<string, string> { { "id", ben.ToString() }, { "property", "Active" } })));
                    // Posting false clears the box again and answers with empty text, so Ben is
                    // active when the merge runs.
                    Assert.Equal("", Body(Post(admin, "configure/People/Users/saveproperty", new Dictionary<string, string> { { "id", ben.ToString() }, { "property", "Active" }, { "value", "false" } })));

                    Assert.Contains("Ben " + name, Editor(admin, "configure/People/Users/editor?mode=merge&id=" + ann));
                    // Merges Ben into Ann, taking along his groups and organization and disabling
                    // Ben; the Result is empty on success.
                    Assert.Equal("", (string)Act(admin, "configure/People/Users/savedata", "mode", "merge", "User.Entity.Id", ann.ToString(), "Users", ben.ToString(),
                        "mergegroups", "true", "mergeorg", "true", "disableuser", "true"));
                    // After the merge, Ben's Active box is expected to be checked, the same state
                    // the saveproperty call above produced.
                    var deactivated = "<input type=\"checkbox\" data-property=\"Active\" data-id=\"" + ben + "\" checked";
                    Assert.Contains(deactivated, PageShowing(admin, "People/Users", deactivated));

                    Assert.Contains("Security report: Anne " + name, Editor(admin, "configure/People/Users/editor?mode=report&id=" + ann));
                    var report = admin.GetAsync("configure/People/Users/download?id=" + ann).Result;
                    Assert.Equal(HttpStatusCode.OK, report.StatusCode);
                    // The header may quote the file name, so quotes are trimmed before comparing.
                    Assert.Equal("UserGroupSecurityAudit.xlsx", report.Content.Headers.ContentDisposition.FileName.Trim('"'));
                    // An .xlsx file is a ZIP package, so its first two bytes read PK.
                    Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(report.Content.ReadAsByteArrayAsync().Result, 0, 2));
                }
                finally
                {
                    Delete(admin, "People/Users", ann);
                    Delete(admin, "People/Users", ben);
                }
                // After both deletes the listing no longer mentions the shared surname; the page
                // is read once, with no wait.
                Assert.DoesNotContain(name, Page(admin, "People/Users"));
            }
        }

        [Fact]
        public void The_free_editions_limit_follows_the_users_made_active_and_inactive()
        {
            // No licence key: two active counted users at most (the licence check forgives the active system account);
            // with a third the site refuses new items (api/items 403)
            var name = NewCode("l");
            // Ids of the users made here, so the finally block deletes only those.
            var made = new List<int>();
            using (var admin = AdminBrowser())
            using (var api = Api())
            {
                var project = CreateProject(api, NewCode("LI"));
                try
                {
                    // Counted from the database: the Users page reads the user cache, which may still hold users other tests deleted
                    var active = JArray.Parse(Body(api.GetAsync("api/users/active").Result)).Count;
                    // The API's count must equal the length of the active list, so both read the
                    // same set of users.
                    Assert.Equal(active.ToString(), Body(api.GetAsync("api/users/active/count").Result));
                    // Makes users until three are active: with one active, users name1 and name2
                    // are made; with three or more, none is made.
                    for (var i = active; i < 3; i++)
                    {
                        Act(admin, "configure/People/Users/savedata", "User.Entity.Id", "0", "Firstname", "Lic", "Surname", name + i,
                            "Email", name + i + "@example.com", "Username", name + i);
                        made.Add(RowId(PageShowing(admin, "People/Users", name + i), name + i));
                    }
                    // With three active users, adding an item is refused with 403.
                    Assert.Equal(HttpStatusCode.Forbidden, PostJson(api, "api/items", new JObject { { "ProjectId", project }, { "Title", "over the limit" } }).StatusCode);

                    // Posting Active=true deactivates the last user made, which brings the count
                    // back to two, so an item can be made again.
                    Post(admin, "configure/People/Users/saveproperty", new Dictionary<string, string> { { "id", made.Last().ToString() }, { "property", "Active" }, { "value", "true" } });
                    CreateItem(api, project, "within the limit");
                }
                finally
                {
                    // Made users are deleted before the project.
                    made.ForEach(id => Delete(admin, "People/Users", id));
                    DeleteProject(api, project);
                }
            }
        }

        [Fact]
        public void A_user_name_that_exists_is_refused()
        {
            using (var admin = AdminBrowser())
            {
                // The refusal comes as a successful action whose Result is DUPE, so Act's Success
                // check still passes; Admin is an existing user name.
                Assert.Equal("DUPE", (string)Act(admin, "configure/People/Users/savedata", "User.Entity.Id", "0", "Firstname", "Again", "Surname", "Admin",
                    "Email", "again@example.com", "Username", Admin));
            }
        }

        [Fact]
        public void A_group_gets_members_for_all_projects_and_loses_them_and_its_report_lists_them()
        {
            var name = NewCode("Group ");
            using (var admin = AdminBrowser())
            {
                // id 0 makes a new group, and an empty Result means it was saved.
                Assert.Equal("", (string)Act(admin, "configure/People/ProjectGroups/savedata", "id", "0", "GroupName", name, "GroupDescription", "test"));
                var group = RowId(Page(admin, "People/ProjectGroups"), name);
                try
                {
                    // Project 0 opens the member picker for the group across all projects, and the
                    // administrator is among the users offered.
                    Assert.Contains("Gemini Administrator", Editor(admin, "configure/People/ProjectGroups/editor?mode=picker&group=" + group + "&project=0"));
                    // PGPICKER carries the chosen user ids, here 1; the answer counts them across
                    // all projects, and the members editor shows the same text.
                    Assert.Equal("1 users across all projects below", (string)Act(admin, "configure/People/ProjectGroups/savedata",
                        "mode", "projectmembers", "PGPICKER-GROUP", group.ToString(), "PGPICKER-PROJECT", "0", "PGPICKER", "1"));
                    Assert.Contains("1 users across all projects below", Editor(admin, "configure/People/ProjectGroups/editor?mode=members&id=" + group));
                    Assert.Contains("Report of group " + name, Editor(admin, "configure/People/ProjectGroups/editor?mode=report&id=" + group));

                    // With no PGPICKER field, the group's members for project 0 are emptied and
                    // the answer counts 0 users.
                    Assert.Equal("0 users across all projects below", (string)Act(admin, "configure/People/ProjectGroups/savedata",
                        "mode", "projectmembers", "PGPICKER-GROUP", group.ToString(), "PGPICKER-PROJECT", "0"));
                }
                finally
                {
                    Delete(admin, "People/ProjectGroups", group);
                }
            }
        }

        [Fact]
        public void A_group_name_that_exists_is_refused()
        {
            using (var admin = AdminBrowser())
            {
                // The clash comes back inside Result with its own Success false and Message, while
                // the Ajax answer itself succeeds and passes Act's check.
                var result = Act(admin, "configure/People/ProjectGroups/savedata", "id", "0", "GroupName", "administrators", "GroupDescription", "");
                Assert.False((bool)result["Success"]);
                Assert.Equal("Group name already exists", (string)result["Message"]);
            }
        }

        [Fact]
        public void An_organization_is_made_with_members()
        {
            var name = NewCode("Org ");
            using (var admin = AdminBrowser())
            {
                // The editor's list keeps its choice in the field Users as a "|" list
                Act(admin, "configure/People/Organizations/savedata", "id", "0", "OrganizationName", name, "OrganizationDescription", "test", "Users", "1");
                var organization = RowId(Page(admin, "People/Organizations"), name);
                try
                {
                    // The members editor lists user 1 by full name and username in table cells.
                    Assert.Contains("<td>Gemini Administrator</td><td>admin</td>", Editor(admin, "configure/People/Organizations/editor?mode=members&id=" + organization));
                }
                finally
                {
                    Delete(admin, "People/Organizations", organization);
                }
            }
        }

        [Fact]
        public void A_permission_set_is_added_edited_and_given_to_a_project()
        {
            var name = NewCode("Set ");
            using (var admin = AdminBrowser())
            using (var api = Api())
            {
                var code = NewCode("PS");
                var project = CreateProject(api, code);
                // Without a PermissionSetId, the save makes a new set under the given name.
                Act(admin, "configure/People/Permissions/savedata", "Name", name, "Description", "test");
                var set = RowId(Page(admin, "People/Permissions"), name);
                try
                {
                    Assert.Contains("name=\"CanViewProject_Global\"", Editor(admin, "configure/People/Permissions/editor?Id=" + set));
                    // A permission is posted once per chosen group, here 1 and 2 for
                    // CanViewProject_Global, and AssignedProjects gives the set to the new
                    // project.
                    Act(admin, "configure/People/Permissions/savedata", "PermissionSetId", set.ToString(), "CanViewProject_Global", "1", "CanViewProject_Global", "2",
                        "AssignedProjects", project.ToString());
                    // saveproperty renames the set in place and answers with the new text.
                    Assert.Equal(name + " edited", Body(Post(admin, "configure/People/Permissions/saveproperty", new Dictionary<string, string> { { "id", set.ToString() }, { "property", "Name" }, { "value", name + " edited" } })));
                    var editor = Editor(admin, "configure/People/Permissions/editor?Id=" + set);
                    // The select's first option is expected to be chosen with value 2, one of the
                    // two groups posted.
                    Assert.Matches("name=\"CanViewProject_Global\"[^>]*><option selected=\"selected\" value=\"2\">", editor);
                    // The listing shows the assigned project under the name CreateProject gave it,
                    // Site test followed by the code.
                    Assert.Contains("<td>Site test " + code + "</td>", Page(admin, "People/Permissions"));
                }
                finally
                {
                    Delete(admin, "People/Permissions", set);
                    DeleteProject(api, project);
                }
            }
        }

        [Fact]
        public void A_member_of_a_group_for_one_project_gets_the_groups_roles_in_that_project_only()
        {
            var name = NewCode("gm");
            using (var admin = AdminBrowser())
            using (var api = Api())
            {
                // Two projects, P and Q: the member is to see only P's items, although the set
                // covers both projects.
                int p = CreateProject(api, NewCode("GP")), q = CreateProject(api, NewCode("GQ"));
                var items = new[] { CreateItem(api, p, "In P one"), CreateItem(api, p, "In P two") };
                CreateItem(api, q, "In Q");
                var user = CreateUser(api, name, "pw1", name + "@example.com");
                Act(admin, "configure/People/ProjectGroups/savedata", "id", "0", "GroupName", name, "GroupDescription", "test");
                Act(admin, "configure/People/Permissions/savedata", "Name", name, "Description", "test");
                int group = RowId(Page(admin, "People/ProjectGroups"), name), set = RowId(Page(admin, "People/Permissions"), name);
                try
                {
                    // The user joins the group for project P only.
                    Act(admin, "configure/People/ProjectGroups/savedata", "mode", "projectmembers", "PGPICKER-GROUP", group.ToString(), "PGPICKER-PROJECT", p.ToString(), "PGPICKER", user.ToString());
                    // The set lets the group view projects and is assigned to both P and Q, so
                    // group membership decides which project the user sees.
                    Act(admin, "configure/People/Permissions/savedata", "PermissionSetId", set.ToString(), "CanViewProject_Global", group.ToString(),
                        "AssignedProjects", p.ToString(), "AssignedProjects", q.ToString());
                    using (var u = Api(name, "pw1"))
                    {
                        // Lists the ids of the items the member sees in one project, by posting
                        // that project's id as the Projects filter.
                        Func<int, IEnumerable<int>> listed = project => JArray.Parse(Body(PostJson(u, "api/items/filtered", new JObject { { "Projects", project.ToString() } })))
                            .Select(i => (int)i["BaseEntity"]["Id"]);
                        // Sorted to compare with items, which holds the ids in creation order, so
                        // the two match when new items get rising ids.
                        Assert.Equal(items, listed(p).OrderBy(i => i));
                        CreateItem(u, p, "Made by the member");
                        // The member's own new item brings P to three.
                        Assert.Equal(3, listed(p).Count());
                        // Nothing in Q is listed, since the membership is for P.
                        Assert.Empty(listed(q));
                    }
                }
                finally
                {
                    // The set and the group are deleted first, then the user and both projects.
                    Delete(admin, "People/Permissions", set);
                    Delete(admin, "People/ProjectGroups", group);
                    DeleteUser(api, user);
                    DeleteProject(api, p);
                    DeleteProject(api, q);
                }
            }
        }

        [Fact]
        public void Report_permissions_editor_offers_the_groups_with_everyone_chosen_for_a_report_without_one()
        {
            using (var admin = AdminBrowser())
            {
                // Id 0 asks for a report with no permission saved, and the editor is expected to
                // have Everyone, value 1, selected.
                var editor = Editor(admin, "configure/People/Reports/editor?Id=0&friendlyNanme=Open+items&name=Open+items");
                Assert.Contains("Who may run Open items", editor);
                Assert.Contains("<option selected=\"selected\" value=\"1\">Everyone</option>", editor);
            }
        }

        [Fact]
        public void User_options_are_saved_and_self_registration_follows_them()
        {
            using (var admin = AdminBrowser())
            {
                // The form is read as it stands, so the finally block can post it back unchanged.
                var original = OptionsForm(Page(admin, "People/UserOptions"));
                // The two changed fields are dropped before being added back as true and 9, so
                // neither one is posted twice.
                var open = original.Where(f => f.Key != "AllowRegistrations" && f.Key != "MinimumLetters").ToList();
                open.Add(new KeyValuePair<string, string>("AllowRegistrations", "true"));
                open.Add(new KeyValuePair<string, string>("MinimumLetters", "9"));
                try
                {
                    Assert.True((bool)Json(Post(admin, "configure/People/UserOptions/savedata", open))["Success"]);
                    var page = Page(admin, "People/UserOptions");
                    Assert.Contains("name=\"AllowRegistrations\" value=\"true\" checked", page);
                    Assert.Contains("name=\"MinimumLetters\" value=\"9\"", page);
                    // With registration open, account/register does not redirect to the sign-in
                    // page.
                    Assert.DoesNotContain("account/login", RegisterAnswer());

                    // Leaving out AllowRegistrations, as an unchecked box is left out, turns
                    // registration off; MinimumLetters goes back to its original value.
                    var closed = original.Where(f => f.Key != "AllowRegistrations").ToList();
                    Assert.True((bool)Json(Post(admin, "configure/People/UserOptions/savedata", closed))["Success"]);
                    Assert.Contains("account/login", RegisterAnswer());
                }
                finally
                {
                    // Reposts the original fields, restoring each option read at the start.
                    Post(admin, "configure/People/UserOptions/savedata", original);
                }
            }
        }

        /// <summary>Where account/register sends a visitor: to the sign-in page when self-registration is off.</summary>
        static string RegisterAnswer()
        {
            // Redirects are not followed, so the response is the redirect itself, not the page it
            // leads to.
            using (var visitor = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = SiteClient.Site })
            {
                var response = visitor.GetAsync("account/register").Result;
                // A redirect gives its Location in lower case, e.g. one ending in account/login,
                // and any other answer gives its status number, e.g. 200.
                return response.Headers.Location == null ? ((int)response.StatusCode).ToString() : response.Headers.Location.ToString().ToLowerInvariant();
            }
        }

        /// <summary>The fields the User options form posts as it stands (checked boxes, inputs, chosen options).</summary>
        static List<KeyValuePair<string, string>> OptionsForm(string page)
        {
            var form = new List<KeyValuePair<string, string>>();
            // Only self-closing inputs, written <input .../>, are matched.
            foreach (Match input in Regex.Matches(page, "<input ([^>]*)/>"))
            {
                var attributes = input.Groups[1].Value;
                var name = Regex.Match(attributes, "name=\"([^\"]+)\"").Groups[1].Value;
                // An unnamed input is skipped, and so is an unchecked checkbox, as a browser
                // leaves it out of a post.
                if (name == "" || (attributes.Contains("type=\"checkbox\"") && !attributes.Contains("checked"))) continue;
                // A missing value attribute gives an empty value, and entities such as &amp; are
                // decoded back to text.
                form.Add(new KeyValuePair<string, string>(name, WebUtility.HtmlDecode(Regex.Match(attributes, "value=\"([^\"]*)\"").Groups[1].Value)));
            }
            // Textarea content is taken whole, across lines, and decoded.
            foreach (Match text in Regex.Matches(page, "<textarea name=\"([^\"]+)\">(.*?)</textarea>", RegexOptions.Singleline))
                form.Add(new KeyValuePair<string, string>(text.Groups[1].Value, WebUtility.HtmlDecode(text.Groups[2].Value)));
            // Each selected option adds one pair, so a multiple select gives its name once per
            // choice, and a select with none selected adds nothing.
            foreach (Match select in Regex.Matches(page, "<select [^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
                foreach (Match option in Regex.Matches(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\""))
                    form.Add(new KeyValuePair<string, string>(select.Groups[1].Value, option.Groups[1].Value));
            return form;
        }

        [Fact]
        public void A_project_is_edited_archived_restored_and_put_under_a_label_the_dashboard_filters_by()
        {
            var code = NewCode("PE");
            var label = NewCode("Label ");
            using (var admin = AdminBrowser())
            {
                // Id 0 makes the project from template 1, with user 1 as lead and label 0.
                Act(admin, "configure/Projects/Projects/savedata", "Id", "0", "ProjectCode", code, "ProjectName", "Admin test " + code, "ProjectLead", "1",
                    "ProjectLabel", "0", "ComponentAssignment", "Resource", "ResourceAssignment", "Resource", "SelectedTemplate", "1");
                var project = RowId(Page(admin, "Projects/Projects"), code);
                // Both stay zero until the labels are found, so the finally block skips any label
                // that was never made or found.
                int first = 0, second = 0;
                try
                {
                    Assert.Contains("Edit project Admin test " + code, Editor(admin, "configure/Projects/Projects/editor?Id=" + project));
                    // The edit posts the same fields without SelectedTemplate and with a new name,
                    // which the listing then shows.
                    Act(admin, "configure/Projects/Projects/savedata", "Id", project.ToString(), "ProjectCode", code, "ProjectName", "Renamed " + code, "ProjectLead", "1",
                        "ProjectLabel", "0", "ComponentAssignment", "Resource", "ResourceAssignment", "Resource");
                    Assert.Contains("<td>Renamed " + code + "</td>", Page(admin, "Projects/Projects"));

                    // Archived answers Yes when set and empty text when cleared, which leaves the
                    // project unarchived for the label steps.
                    Assert.Equal("Yes", Body(Post(admin, "configure/Projects/Projects/saveproperty", new Dictionary<string, string> { { "id", project.ToString() }, { "property", "Archived" }, { "value", "true" } })));
                    Assert.Equal("", Body(Post(admin, "configure/Projects/Projects/saveproperty", new Dictionary<string, string> { { "id", project.ToString() }, { "property", "Archived" }, { "value", "false" } })));

                    // Label A gets the project through ProjectsList, and label B gets none.
                    Act(admin, "configure/Projects/Labels/savedata", "id", "0", "LabelName", label + " A", "ProjectsList", project.ToString());
                    Act(admin, "configure/Projects/Labels/savedata", "id", "0", "LabelName", label + " B");
                    var labels = Page(admin, "Projects/Labels");
                    first = RowId(labels, label + " A");
                    second = RowId(labels, label + " B");
                    // The labels page lists the project under its label.
                    Assert.Contains("Renamed " + code, labels);

                    // The dashboard is expected to list the project for label A and not for label
                    // B.
                    var listed = (string)Json(Post(admin, "dashboard/getprojectsforlabel", new Dictionary<string, string> { { "labelId", first.ToString() } }))["Result"]["content"];
                    Assert.Contains("Renamed " + code, listed);
                    listed = (string)Json(Post(admin, "dashboard/getprojectsforlabel", new Dictionary<string, string> { { "labelId", second.ToString() } }))["Result"]["content"];
                    Assert.DoesNotContain("Renamed " + code, listed);
                }
                finally
                {
                    if (first != 0) Delete(admin, "Projects/Labels", first);
                    if (second != 0) Delete(admin, "Projects/Labels", second);
                    Delete(admin, "Projects/Projects", project);
                }
            }
        }
    }
}
