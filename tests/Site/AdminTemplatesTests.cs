/*
 * Exercises the Templates and Rules & SLA configure tabs of a running site with an admin browser
 * client, and checks the results through the REST API client and the rendered tab pages. Ajax
 * sends a GET or a form POST and insists on HTTP 200. Page builds the tab URL and defaults to
 * template=1, the seeded template. Rest and IdOf find records by a unique NewCode name so their
 * ids can be used. Each test cleans up in a finally block, and some assert after clean-up that
 * nothing is left. SiteRoot locates the site's folder so a template package can be dropped where
 * the site loads packages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using static Gemini.Tests.Site.SiteClient;

namespace Gemini.Tests.Site
{
    /// <summary>
    /// Configure's Templates and Rules &amp; SLA tabs through the running site, as admin.js and the pages' forms call
    /// configure/{tab}/{subTab}/{savedata,resequence,deleteform,delete,deletemessage,editor,add} and configure/template/*.
    /// </summary>
    public class AdminTemplatesTests
    {
        /// <summary>
        /// With no form this GETs, and otherwise it posts the dictionary. Either way it asserts 200
        /// before parsing, so a success flag of false can still be checked by the caller.
        /// </summary>
        static JObject Ajax(HttpClient browser, string url, Dictionary<string, string> form = null)
        {
            var response = form == null ? browser.GetAsync(url).Result : Post(browser, url, form);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return Json(response);
        }

        /// <summary>
        /// The query is appended after "?" as given, so an empty query leaves a bare trailing "?"
        /// for tabs that take no template.
        /// </summary>
        static string Page(HttpClient browser, string tab, string subTab, string query = "template=1")
        {
            return (string)Ajax(browser, "configure/tab/" + tab + "/" + subTab + "?" + query)["Result"]["Page"];
        }

        static JArray Rest(HttpClient api, string url)
        {
            // Parses the body as a JSON array and checks no status, so an error answer fails here
            // as a parse error.
            return JArray.Parse(Body(api.GetAsync(url).Result));
        }

        static int IdOf(JArray list, string part, string field, string value)
        {
            // Returns the Id of the first element whose [part][field] equals value. For example,
            // ("Entity", "Label", "Prio…") gives Entity.Id. First throws when nothing matches.
            return (int)list.First(e => (string)e[part][field] == value)[part]["Id"];
        }

        [Fact]
        public void Priority_is_added_edited_moved_and_deleted_and_its_items_take_the_replacement()
        {
            var label = NewCode("Prio");

            using (var browser = AdminBrowser())
            using (var api = Api())
            {
                // Id "0" creates a priority in template 1. Its id is then found through the API by
                // the unique label.
                Assert.True((bool)Ajax(browser, "configure/Templates/Priority/savedata?template=1", new Dictionary<string, string> { { "Id", "0" }, { "Label", label }, { "Color", "#ff0000" }, { "Icon", "" } })["Success"]);
                var priorities = Rest(api, "api/priority/template/1");
                var id = IdOf(priorities, "Entity", "Label", label);
                // Any other priority of the template serves as the replacement when the new one is
                // deleted.
                var other = (int)priorities.First(p => (int)p["Entity"]["Id"] != id)["Entity"]["Id"];
                var projectId = CreateProject(api, NewCode("TP"));

                try
                {
                    // Renames the priority (adding "x") and clears its colour, then resequences it
                    // to index 0.
                    Ajax(browser, "configure/Templates/Priority/savedata?template=1", new Dictionary<string, string> { { "Id", id.ToString() }, { "Label", label + "x" }, { "Color", "" }, { "Icon", "" } });
                    Ajax(browser, "configure/Templates/Priority/resequence?template=1", new Dictionary<string, string> { { "id", id.ToString() }, { "newIndex", "0" } });

                    // Sorting by Sequence must put the renamed priority first.
                    var first = Rest(api, "api/priority/template/1").OrderBy(p => (int)p["Entity"]["Sequence"]).First();
                    Assert.Equal(label + "x", (string)first["Entity"]["Label"]);
                    Assert.Contains(label + "x", Page(browser, "Templates", "Priority"));

                    // An item that uses the priority: the delete form offers the others, the item takes the one chosen
                    var itemId = (int)Json(PostJson(api, "api/items", new JObject { { "ProjectId", projectId }, { "Title", "uses " + label }, { "PriorityId", id } }))["BaseEntity"]["Id"];
                    // deleteform answers HTML with a Replacement field that lists the other
                    // priority's id.
                    var form = (string)Ajax(browser, "configure/Templates/Priority/deleteform?id=" + id + "&template=1")["Result"]["Message"];
                    Assert.Contains("name=\"Replacement\"", form);
                    Assert.Contains("value=\"" + other + "\"", form);

                    Ajax(browser, "configure/Templates/Priority/delete?template=1", new Dictionary<string, string> { { "id", id.ToString() }, { "Replacement", other.ToString() } });

                    Assert.DoesNotContain(Rest(api, "api/priority/template/1"), p => (int)p["Entity"]["Id"] == id);
                    // After the delete, the item must carry the chosen replacement priority.
                    Assert.Equal(other, (int)Json(api.GetAsync("api/items/" + itemId).Result)["BaseEntity"]["PriorityId"]);
                }
                finally
                {
                    // Deleting the project first removes the item. The priority is then deleted
                    // only if the test did not already delete it.
                    DeleteProject(api, projectId);
                    if (Rest(api, "api/priority/template/1").Any(p => (int)p["Entity"]["Id"] == id))
                        Post(browser, "configure/Templates/Priority/delete?template=1", new Dictionary<string, string> { { "id", id.ToString() }, { "Replacement", other.ToString() } });
                }
            }
        }

        [Fact]
        public void Dropdown_field_gets_lookup_values_and_a_second_row_with_the_same_key_is_refused()
        {
            var name = NewCode("Lookup");

            using (var browser = AdminBrowser())
            using (var api = Api())
            {
                // Type "C" with a Table lookup and CreateTable "true" sets up a dropdown field
                // backed by the cf_sitetest table with id and description columns.
                Ajax(browser, "configure/Templates/CustomFields/savedata?template=1", new Dictionary<string, string>
                {
                    { "Id", "0" }, { "Name", name }, { "Type", "C" }, { "ScreenLabel", name }, { "LookupType", "Table" }, { "CreateTable", "true" },
                    { "LookupTableName", "cf_sitetest" }, { "LookupKeyFieldName", "id" }, { "LookupDescriptionFieldName", "description" }, { "LookupSortFieldName", "description" },
                    { "CascadingField", "0" }, { "GroupRestriction", "" }
                });
                var fieldId = IdOf(Rest(api, "api/customfields"), "BaseEntity", "Name", name);

                try
                {
                    // Adds lookup row 1 "France". The answer is the lookup editor HTML, which must
                    // show it.
                    var editor = (string)Ajax(browser, "configure/Templates/CustomFields/add", new Dictionary<string, string> { { "customfieldid", fieldId.ToString() }, { "id", "1" }, { "description", "France" } })["Result"]["Message"];
                    Assert.Contains("value=\"France\"", editor);

                    // A second row with key 1 must be refused with Success false and a "same ID"
                    // message, even though the request itself is 200.
                    var refused = Ajax(browser, "configure/Templates/CustomFields/add", new Dictionary<string, string> { { "customfieldid", fieldId.ToString() }, { "id", "1" }, { "description", "Spain" } });
                    Assert.False((bool)refused["Success"]);
                    Assert.Contains("same ID", (string)refused["Message"]);

                    Assert.Contains(name, Page(browser, "Templates", "CustomFields"));
                    // The lookup mode of the field editor must list the stored row.
                    Assert.Contains("value=\"France\"", (string)Ajax(browser, "configure/Templates/CustomFields/editor?Id=" + fieldId + "&mode=lookup&template=1")["Result"]["Message"]);
                }
                finally
                {
                    // The lookup row is deleted first, and then the field itself.
                    Post(browser, "configure/Templates/CustomFields/delete?id=1&customfieldid=" + fieldId, new Dictionary<string, string>());
                    Post(browser, "configure/Templates/CustomFields/delete?id=" + fieldId + "&template=1", new Dictionary<string, string>());
                }

                // After clean-up, the field must be gone from the API list.
                Assert.DoesNotContain(Rest(api, "api/customfields"), c => (int)c["BaseEntity"]["Id"] == fieldId);
            }
        }

        [Fact]
        public void Screens_and_workflow_of_a_type_are_saved_and_shown_again()
        {
            var label = NewCode("Type");

            using (var browser = AdminBrowser())
            using (var api = Api())
            {
                Ajax(browser, "configure/Templates/Process/savedata?template=1", new Dictionary<string, string> { { "Id", "0" }, { "Label", label }, { "Color", "" }, { "Icon", "" } });
                var typeId = IdOf(Rest(api, "api/type/template/1"), "Entity", "Label", label);
                // All status ids of template 1. The workflow below uses the first two, so the
                // template needs at least two statuses.
                var statuses = Rest(api, "api/status/template/1").Select(s => (int)s["Entity"]["Id"]).ToList();

                try
                {
                    // One screen entry for the Title field on create, marked required.
                    var screens = new JArray(new JObject { { "Id", "create-Title" }, { "Type", "Standard" }, { "Required", true }, { "ProjectGroups", "" } });
                    Ajax(browser, "configure/Templates/Process/savedata?template=1", new Dictionary<string, string> { { "id", typeId.ToString() }, { "mode", "screens" }, { "ReferenceId", "0" }, { "data", screens.ToString() } });
                    var editor = (string)Ajax(browser, "configure/Templates/Process/editor?Id=" + typeId + "&mode=screens&template=1")["Result"]["Message"];
                    // The screens editor must render that field's on-screen checkbox as checked.
                    Assert.Matches("data-field=\"create-Title\"[^>]*>\\s*<td><input type=\"checkbox\" class=\"on-screen\" checked", editor);

                    // Every status is placed at 0,0. Only the first status gets a transition, to
                    // the second, and group 1.
                    var workflow = new JArray(statuses.Select(s => new JObject { { "id", s.ToString() }, { "top", "0" }, { "left", "0" },
                        { "transitions", s == statuses[0] ? statuses[1].ToString() : "" }, { "groups", s == statuses[0] ? "1" : "" } }));
                    Ajax(browser, "configure/Templates/Process/savedata?template=1", new Dictionary<string, string> { { "id", typeId.ToString() }, { "mode", "workflow" }, { "ReferenceId", "0" }, { "data", workflow.ToString() } });
                    var saved = Rest(api, "api/type/template/1").First(t => (int)t["Entity"]["Id"] == typeId)["Entity"]["Workflow"]["Status"];
                    // The saved workflow, read back through the API, must list the second status
                    // as the first transition of the first.
                    Assert.Equal(statuses[1], (int)saved.First(s => (int)s["StatusId"] == statuses[0])["Transitions"][0]["StatusId"]);
                }
                finally
                {
                    // Deleting a type needs another type of the template as its replacement.
                    var other = Rest(api, "api/type/template/1").Select(t => (int)t["Entity"]["Id"]).First(t => t != typeId);
                    Post(browser, "configure/Templates/Process/delete?template=1", new Dictionary<string, string> { { "id", typeId.ToString() }, { "Replacement", other.ToString() } });
                }
            }
        }

        [Fact]
        public void Item_menu_is_saved_and_shown_again()
        {
            // On a copy of the seeded template, so that the seeded menu stays as it is
            var key = NewCode("menu").ToLowerInvariant();

            using (var browser = AdminBrowser())
            {
                // Duplicates template 1 with a unique key. Result.data is the copy's id as a
                // string.
                var id = (string)Ajax(browser, "configure/template/duplicate/1", new Dictionary<string, string> { { "template-key", key }, { "template-name", "Site test " + key } })["Result"]["data"];

                try
                {
                    // The two entries are Comments (with a separator after it) and History.
                    var menu = new JArray(new JObject { { "Id", "chkComments" }, { "ProjectGroups", "1" }, { "SeperateAfter", true } },
                        new JObject { { "Id", "chkHistory" }, { "ProjectGroups", "1" }, { "SeperateAfter", false } });
                    Ajax(browser, "configure/Templates/Menus/savedata?template=" + id, new Dictionary<string, string> { { "data", menu.ToString() } });

                    var page = Page(browser, "Templates", "Menus", "template=" + id);
                    // Saved entries render checked. An entry left out of the saved list, such as
                    // Attachments, renders unchecked.
                    Assert.Matches("data-menu=\"chkComments\">\\s*<td><input type=\"checkbox\" class=\"shown\" checked /></td>\\s*<td>Comments</td>", page);
                    Assert.Matches("data-menu=\"chkHistory\">\\s*<td><input type=\"checkbox\" class=\"shown\" checked", page);
                    Assert.Matches("data-menu=\"chkAttachments\">\\s*<td><input type=\"checkbox\" class=\"shown\"  />", page);
                }
                finally
                {
                    // Deletes the copy, leaving the seeded template untouched.
                    Post(browser, "configure/template/delete/" + id, new Dictionary<string, string>());
                }
            }
        }

        [Fact]
        public void Template_is_duplicated_exported_deleted_and_its_export_loaded_back()
        {
            var key = NewCode("st").ToLowerInvariant();

            using (var browser = AdminBrowser())
            using (var api = Api())
            {
                var id = (string)Ajax(browser, "configure/template/duplicate/1", new Dictionary<string, string> { { "template-key", key }, { "template-name", "Site test " + key } })["Result"]["data"];
                // A successful duplicate answers a plain number.
                Assert.Matches("^\\d+$", id);
                var templates = Path.Combine(SiteRoot(), "App_Data", "templates");

                try
                {
                    var export = browser.GetAsync("configure/template/export/" + id).Result;
                    // The export answers a zip, which must include a template.manifest entry.
                    Assert.Equal("application/zip", export.Content.Headers.ContentType.MediaType);
                    var zip = export.Content.ReadAsByteArrayAsync().Result;
                    using (var archive = new ZipArchive(new MemoryStream(zip)))
                        Assert.Contains(archive.Entries, e => e.FullName == "template.manifest");

                    // After the copy is deleted, no template may have its key.
                    Ajax(browser, "configure/template/delete/" + id, new Dictionary<string, string>());
                    Assert.DoesNotContain(Rest(api, "api/template"), t => (string)t["TemplateKey"] == key);

                    // The downloaded package put where the site loads packages from
                    File.WriteAllBytes(Path.Combine(templates, key + ".zip"), zip);
                    // load reads the packages in the templates folder, which must bring the key
                    // back and list the template's name.
                    Ajax(browser, "configure/template/load", new Dictionary<string, string>());
                    Assert.Contains(Rest(api, "api/template"), t => (string)t["TemplateKey"] == key);
                    Assert.Contains("Site test " + key, Page(browser, "Templates", "Process"));
                }
                finally
                {
                    // The loaded template may have a new id, so it is found by key. The package
                    // file is removed as well.
                    var loaded = Rest(api, "api/template").FirstOrDefault(t => (string)t["TemplateKey"] == key);
                    if (loaded != null) Post(browser, "configure/template/delete/" + (int)loaded["Id"], new Dictionary<string, string>());
                    File.Delete(Path.Combine(templates, key + ".zip"));
                }
            }
        }

        [Fact]
        public void Template_key_that_is_not_letters_and_digits_makes_no_copy()
        {
            using (var browser = AdminBrowser())
            using (var api = Api())
            {
                // The count taken before lets the test prove that no template was added.
                var count = Rest(api, "api/template").Count;

                var answer = Ajax(browser, "configure/template/duplicate/1", new Dictionary<string, string> { { "template-key", "not a key!" }, { "template-name", "x" } });

                // A key with spaces and punctuation gets an empty data value back instead of an
                // id.
                Assert.Equal("", (string)answer["Result"]["data"]);
                Assert.Equal(count, Rest(api, "api/template").Count);
            }
        }

        [Fact]
        public void Calendar_SLA_and_rule_are_saved_listed_and_deleted()
        {
            var name = NewCode("Cal");

            using (var browser = AdminBrowser())
            using (var api = Api())
            {
                var calendar = new MultipartFormDataContent();
                // Each "name=value" is split at its first '='. DayOfWeek is sent twice, as two
                // parts with the same name.
                foreach (var pair in new[] { "id=0", "Name=" + name, "Description=Weekdays", "DayOfWeek=Monday", "DayOfWeek=Friday", "Dates=2030/12/25" })
                    calendar.Add(new StringContent(pair.Substring(pair.IndexOf('=') + 1)), pair.Substring(0, pair.IndexOf('=')));
                Assert.Equal("OK", (string)Json(browser.PostAsync("configure/RulesSLA/Calendar/savedata", calendar).Result)["Result"]);
                var calendarId = IdOf(Rest(api, "api/sla/calendar"), "BaseEntity", "Name", name);
                int slaId = 0, ruleId = 0;

                try
                {
                    var saved = Rest(api, "api/sla/calendar").First(c => (int)c["BaseEntity"]["Id"] == calendarId)["BaseEntity"];
                    // Monday and Friday are stored as working days 1 and 5, the System.DayOfWeek
                    // numbers.
                    Assert.Equal(new[] { 1, 5 }, saved["WorkingDays"].Select(d => (int)d).ToArray());

                    // Creates an SLA that uses the calendar. The calendar's deletemessage must
                    // then report it as in use.
                    Ajax(browser, "configure/RulesSLA/SLA/savedata", new Dictionary<string, string> { { "id", "0" }, { "Name", name + " SLA" }, { "Description", "" }, { "Time", "04:00" }, { "StartOfDay", "09:00" }, { "EndOfDay", "17:00" }, { "Timezone", "" }, { "Calendar", calendarId.ToString() } });
                    Assert.Contains(name + " SLA", Page(browser, "RulesSLA", "SLA", ""));
                    Assert.Contains("In Use", (string)Ajax(browser, "configure/RulesSLA/Calendar/deletemessage?id=" + calendarId)["Result"]);

                    // The rule's conditions and actions are posted as JSON strings. The Rules list
                    // renders the action as "SetField Status Closed".
                    Ajax(browser, "configure/RulesSLA/Rules/savedata", new Dictionary<string, string>
                    {
                        { "id", "0" }, { "SLAId", "" }, { "HiddenAction", "" }, { "Name", name + " rule" }, { "Description", "" }, { "Enabled", "true" },
                        { "Rules", "[{\"Field\":\"Priority\",\"Operator\":\"Equal\",\"Value\":\"Normal\"}]" }, { "Actions", "[{\"Type\":\"SetField\",\"Parameters\":[\"Status\",\"Closed\"]}]" }
                    });
                    var rules = Page(browser, "RulesSLA", "Rules", "");
                    Assert.Contains(name + " rule", rules);
                    Assert.Contains("SetField Status Closed", rules);

                    var tables = Page(browser, "RulesSLA", "SLA", "");
                    // The SLA and rule ids come from the data-id of the table row whose first cell
                    // is the unique name, and they are used for clean-up.
                    slaId = int.Parse(System.Text.RegularExpressions.Regex.Match(tables, "<tr data-id=\"(\\d+)\">\\s*<td>" + name + " SLA<").Groups[1].Value);
                    ruleId = int.Parse(System.Text.RegularExpressions.Regex.Match(rules, "<tr data-id=\"(\\d+)\">\\s*<td>" + name + " rule<").Groups[1].Value);

                    // A calendar in use can still be deleted; its SLA stays listed.
                    Post(browser, "configure/RulesSLA/Calendar/delete?id=" + calendarId, new Dictionary<string, string>());
                    Assert.Contains(name + " SLA", Page(browser, "RulesSLA", "SLA", ""));
                }
                finally
                {
                    // Each delete runs only for ids that were found. The calendar delete is sent
                    // again through Post, so no 200 is asserted here.
                    if (ruleId > 0) Post(browser, "configure/RulesSLA/Rules/delete?id=" + ruleId, new Dictionary<string, string>());
                    if (slaId > 0) Post(browser, "configure/RulesSLA/SLA/delete?id=" + slaId, new Dictionary<string, string>());
                    Post(browser, "configure/RulesSLA/Calendar/delete?id=" + calendarId, new Dictionary<string, string>());
                }

                // After clean-up, neither the calendar nor the rule may remain.
                Assert.DoesNotContain(Rest(api, "api/sla/calendar"), c => (string)c["BaseEntity"]["Name"] == name);
                Assert.DoesNotContain(name, Page(browser, "RulesSLA", "Rules", ""));
            }
        }

        /// <summary>The site's folder (Solvalix.Gemini) of this checkout, where the site reads template packages.</summary>
        static string SiteRoot()
        {
            // Walks up from the test binaries one parent at a time and returns the first directory
            // that holds the site's folder. It throws once the file-system root is passed without
            // finding it.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var site = Path.Combine(dir.FullName, "Solvalix.Gemini");
                if (Directory.Exists(site)) return site;
            }

            throw new DirectoryNotFoundException("Solvalix.Gemini above " + AppContext.BaseDirectory);
        }
    }
}
