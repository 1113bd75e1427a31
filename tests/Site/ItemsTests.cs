/*
 * Exercises a project's item list through the signed-in site, posting to its Ajax actions as the
 * page script does and checking results through the REST API. WithProject builds a project with
 * items, opens the list page once so the session holds a filter, runs the test body with both
 * clients, and deletes the project afterwards. Filter and Rows turn an executefilter answer into
 * the ordered item ids of its grid rows, which several tests compare with the ids WithProject
 * returns in creation order. Tests that change shared settings, such as the seeded type's edit
 * screen, a new type or priority, or the page size, put them back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using GemBox.Spreadsheet;
using Newtonsoft.Json.Linq;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure.Helpers;
using Xunit;
using static Gemini.Tests.Site.SiteClient;

namespace Gemini.Tests.Site
{
    /// <summary>
    /// The item list (project/{id}/items) and its Ajax actions, called as assets/scripts/items.js calls them: the
    /// filter form goes as a query string (filterForm), bulk actions post the chosen ids, the import posts its
    /// wizard's steps.
    /// </summary>
    public class ItemsTests
    {
        /// <summary>A project of three items or more made through the REST API; the test runs with the browser signed in.</summary>
        private static void WithProject(string[] titles, Action<HttpClient, HttpClient, int, List<int>> test)
        {
            using (var api = Api())
            {
                // The finally deletes this project, with the items made below, even when the test
                // fails.
                var projectId = CreateProject(api, NewCode("IL"));
                try
                {
                    // Ids come back in the order of the titles, so ids[0] is the first title's
                    // item.
                    var ids = titles.Select(t => CreateItem(api, projectId, t)).ToList();
                    // The browser is disposed before the project is deleted.
                    using (var browser = AdminBrowser())
                    {
                        // The page stores the list's filter in the session; the Ajax actions read it.
                        Assert.Equal(HttpStatusCode.OK, browser.GetAsync("project/" + projectId + "/items").Result.StatusCode);
                        test(api, browser, projectId, ids);
                    }
                }
                finally
                {
                    DeleteProject(api, projectId);
                }
            }
        }

        /// <summary>
        /// The form is name and value pairs in turn, passed on unchanged, so a name may repeat as
        /// items[] does.
        /// </summary>
        private static JObject Ajax(HttpClient browser, string url, params string[] form)
        {
            return Json(Post(browser, url, form));
        }

        /// <summary>The item ids of the grid's rows, in order.</summary>
        private static List<int> Rows(string grid)
        {
            // A grid whose rows carry data-issue 7 and then 9 gives [7, 9]; rows without that
            // attribute are not counted.
            return Regex.Matches(grid, "<tr data-issue=\"(\\d+)\"").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
        }

        private static List<int> Filter(HttpClient browser, int projectId, string form, string pageSize = "50")
        {
            // The filterForm value is a query string: for project 12 and "&Keywords=printer" it is
            // "ProjectId=12&Keywords=printer". The page size is sent each time, 50 unless given.
            var response = Ajax(browser, "project/" + projectId + "/items/executefilter", "filterForm", "ProjectId=" + projectId + form, "pageSize", pageSize);
            Assert.True((bool)response["Success"]);
            return Rows((string)response["Result"]["Grid"]);
        }

        [Fact]
        public void The_list_shows_the_items_a_keyword_narrows_it_and_sorting_and_paging_change_the_rows()
        {
            // The titles are made in alphabetical order, so the ids are already in title order.
            WithProject(new[] { "Alpha printer", "Beta scanner", "Gamma printer" }, (api, browser, projectId, ids) =>
            {
                var page = Body(browser.GetAsync("project/" + projectId + "/items").Result);
                Assert.Contains("Alpha printer", page);
                Assert.Contains("Gamma printer", page);
                // The second item's row links to its item page.
                Assert.Contains("href=\"/project/" + projectId + "/item/" + ids[1] + "\"", page);

                // The keyword match is checked without regard to order, hence the sorting.
                Assert.Equal(new[] { ids[0], ids[2] }, Filter(browser, projectId, "&Keywords=printer").OrderBy(i => i));

                // The grid sorts "Title|1" ascending and "Title|0" descending.
                Assert.Equal(ids, Filter(browser, projectId, "&Sort=Title|1"));
                // Descending by title is the creation order reversed.
                Assert.Equal(Enumerable.Reverse(ids), Filter(browser, projectId, "&Sort=Title|0"));

                // The page size is the user's setting: back to 50 afterwards.
                try
                {
                    // With a page size of 2 the first page holds the first two titles.
                    Assert.Equal(new[] { ids[0], ids[1] }, Filter(browser, projectId, "&Sort=Title|1", "2"));
                    // Page 1 is the second page here, holding only the third item.
                    var second = Ajax(browser, "project/" + projectId + "/items/page/1", "filterForm", "ProjectId=" + projectId + "&Sort=Title|1");
                    Assert.Equal(new[] { ids[2] }, Rows((string)second["Result"]["Grid"]));

                    // A page past the last one is refused.
                    var beyond = Ajax(browser, "project/" + projectId + "/items/page/5", "filterForm", "ProjectId=" + projectId);
                    Assert.False((bool)beyond["Success"]);
                    Assert.Equal("Invalid Page!", (string)beyond["Message"]);
                }
                finally
                {
                    // Sends pageSize 50 with an empty filter so the user's setting goes back to
                    // 50.
                    Filter(browser, projectId, "", "50");
                }
            });
        }

        [Fact]
        public void The_type_filter_offers_the_templates_types_and_lists_the_items_of_the_one_chosen()
        {
            // The code is the new type's label and is used to find its id.
            var label = NewCode("Kind");
            using (var admin = AdminBrowser())
            using (var api = Api())
            {
                // A type made in Configure, with a field on its view screen (the screens editor gives it the group Everyone)
                Ajax(admin, "configure/Templates/Process/savedata?template=1", "Id", "0", "Label", label, "Color", "", "Icon", "");
                // Configure's answer is not read; the id is found by label in the template's types
                // through the REST API.
                var typeId = (int)JArray.Parse(Body(api.GetAsync("api/type/template/1").Result)).First(t => (string)t["Entity"]["Label"] == label)["Entity"]["Id"];
                var view = new JArray(new JObject { { "Id", "view-Title" }, { "Type", "Standard" }, { "ProjectGroups", "" } });
                // Saves the view screen for the new type, holding the Title field.
                Ajax(admin, "configure/Templates/Process/savedata?template=1", "id", typeId.ToString(), "mode", "screens", "ReferenceId", "0", "data", view.ToString());
                try
                {
                    // The project's own items get the default type; the test adds one item of the
                    // new type.
                    WithProject(new[] { "Task one", "Task two" }, (a, browser, projectId, ids) =>
                    {
                        var other = (int)Json(PostJson(api, "api/items", new JObject { { "ProjectId", projectId }, { "Title", "Kind three" }, { "TypeId", typeId } }))["BaseEntity"]["Id"];
                        var box = (string)Ajax(browser, "project/" + projectId + "/items/newfilterbox", "field", "TYPE", "filter", "ProjectId=" + projectId)["Result"]["Editor"];
                        // Finds the value of the option whose text is Task in the filter box's
                        // type list.
                        var task = Regex.Match(box, "<option value=\"(\\d+)\"\\s*>Task<").Groups[1].Value;
                        Assert.Contains("<option value=\"" + typeId + "\"", box);

                        // Filtering by Task gives the two items WithProject made, in any order.
                        Assert.Equal(ids, Filter(browser, projectId, "&TYPE=" + task).OrderBy(i => i));
                        Assert.Equal(new[] { other }, Filter(browser, projectId, "&TYPE=" + typeId));
                    });
                }
                finally
                {
                    // Runs after WithProject has deleted its project, and so the item of this
                    // type.
                    Ajax(admin, "configure/Templates/Process/delete?template=1", "id", typeId.ToString(), "Replacement", "0");
                }
            }
        }

        [Fact]
        public void Chosen_columns_change_the_grid_and_stay_after_a_reload()
        {
            WithProject(new[] { "Columns one", "Columns two", "Columns three" }, (api, browser, projectId, ids) =>
            {
                // The column selector's HTML is in Result.data.
                var selector = (string)Json(browser.GetAsync("project/" + projectId + "/items/getcolumns?viewType=Workspace").Result)["Result"]["data"];
                Assert.Contains("name=\"Columns[0].IsSelected\"", selector);
                Assert.DoesNotMatch("\\s_[a-z]\\w*\\s*</label>", selector); // no key without its English text, such as _issuekey

                // Key, title and description, in that order; the other columns are unticked.
                var response = Ajax(browser, "project/" + projectId + "/items/setcolumns", "viewType", "Workspace",
                    "Columns[0].ItemId", ((int)ItemAttributeVisibility.IssueKey).ToString(), "Columns[0].IsSelected", "true",
                    "Columns[1].ItemId", ((int)ItemAttributeVisibility.Title).ToString(), "Columns[1].IsSelected", "true",
                    "Columns[2].ItemId", ((int)ItemAttributeVisibility.Description).ToString(), "Columns[2].IsSelected", "true",
                    "Columns[3].ItemId", ((int)ItemAttributeVisibility.Priority).ToString());
                Assert.True((bool)response["Success"]);

                // The grid's headers show the chosen Description and not Severity.
                var grid = (string)Ajax(browser, "project/" + projectId + "/items/executefilter", "filterForm", "ProjectId=" + projectId)["Result"]["Grid"];
                Assert.Contains("data-sort=\"Description\"", grid);
                Assert.DoesNotContain("data-sort=\"Severity\"", grid);

                var page = Body(browser.GetAsync("project/" + projectId + "/items").Result);
                // After a reload the page has exactly the three chosen sort headers in the chosen
                // order, so the choice was stored.
                Assert.Equal(new[] { "Key", "Title", "Description" }, Regex.Matches(page, "data-sort=\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value));
            });
        }

        [Fact]
        public void Bulk_update_sets_the_priority_of_two_chosen_items()
        {
            using (var api = Api())
            {
                // The bulk form offers the fields of the type's edit screen; the seeded type has none, so the test
                // gives it priority for the while, and a second priority to choose.
                var typeId = (int)JArray.Parse(Body(api.GetAsync("api/type/template/1").Result))[0]["Entity"]["Id"];
                var type = (JObject)Json(api.GetAsync("api/type/" + typeId).Result)["Entity"];
                // A copy of the edit screen, put back in the finally.
                var screen = type["Screen"]["Edit"].DeepClone();
                type["Screen"]["Edit"] = new JArray(new JObject { { "Id", "Priority" }, { "Type", 0 }, { "Sequence", 1 }, { "ProjectGroups", new JArray(1) } });
                Assert.Equal(HttpStatusCode.OK, api.PutAsync("api/type", new StringContent(type.ToString(), Encoding.UTF8, "application/json")).Result.StatusCode);
                // A new priority that no item has yet, so a match in the bulk form and the stored
                // items can only come from this test.
                var priority = (int)Json(PostJson(api, "api/priority", new JObject { { "TemplateId", 1 }, { "Label", NewCode("Bulk") }, { "Image", "" }, { "Color", "" } }))["Entity"]["Id"];
                try
                {
                    WithProject(new[] { "Bulk one", "Bulk two", "Bulk three" }, (a, browser, projectId, ids) =>
                    {
                        var form = (string)Json(browser.GetAsync("project/" + projectId + "/bulk").Result)["Result"]["Html"];
                        // Captures the name of the select whose options include the new priority's
                        // value; it must be priority, in any case.
                        var field = Regex.Match(form, "<select name=\"(\\w+)\"[^>]*>(?:(?!</select>)[\\s\\S])*value=\"" + priority + "\"").Groups[1].Value;
                        Assert.Equal("priority", field.ToLowerInvariant());

                        // Ids go pipe-joined in IssueIds, two of them, matching updatecount.
                        var saved = Ajax(browser, "project/" + projectId + "/bulk/save", "IssueIds", ids[0] + "|" + ids[1], "updatecount", "2", field, priority.ToString());
                        Assert.True((bool)saved["Success"]);

                        // Read back through the REST API: the two chosen items take the new
                        // priority, the third does not.
                        var priorities = ids.Select(id => (int)Json(a.GetAsync("api/items/" + id).Result)["BaseEntity"]["PriorityId"]).ToList();
                        Assert.Equal(priority, priorities[0]);
                        Assert.Equal(priority, priorities[1]);
                        Assert.NotEqual(priority, priorities[2]);

                        // No items chosen: refused.
                        Assert.False((bool)Ajax(browser, "project/" + projectId + "/bulk/save", "updatecount", "2", field, priority.ToString())["Success"]);
                    });
                }
                finally
                {
                    // Deletes the priority before restoring the edit screen, after WithProject has
                    // deleted its items.
                    api.DeleteAsync("api/priority/" + priority).Wait();
                    type["Screen"]["Edit"] = screen;
                    api.PutAsync("api/type", new StringContent(type.ToString(), Encoding.UTF8, "application/json")).Wait();
                }
            }
        }

        [Fact]
        public void Bulk_delete_removes_the_two_chosen_items()
        {
            WithProject(new[] { "Delete one", "Delete two", "Keep three" }, (api, browser, projectId, ids) =>
            {
                // items[] repeats once per chosen id.
                var deleted = Ajax(browser, "project/" + projectId + "/bulk/delete", "items[]", ids[0].ToString(), "items[]", ids[1].ToString());
                Assert.True((bool)deleted["Success"]);

                // Both chosen items are gone from the REST API.
                Assert.Equal(HttpStatusCode.NotFound, api.GetAsync("api/items/" + ids[0]).Result.StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, api.GetAsync("api/items/" + ids[1]).Result.StatusCode);
                // Only the unchosen item remains in the list.
                Assert.Equal(new[] { ids[2] }, Filter(browser, projectId, ""));

                // Nothing chosen: refused.
                Assert.False((bool)Ajax(browser, "project/" + projectId + "/bulk/delete")["Success"]);
            });
        }

        [Fact]
        public void Export_gives_xlsx_and_xls_files_of_the_filtered_items()
        {
            WithProject(new[] { "Export printer", "Export scanner", "Export screen" }, (api, browser, projectId, ids) =>
            {
                // This filter is kept in the session, and the export below follows it.
                var grid = (string)Ajax(browser, "project/" + projectId + "/items/executefilter", "filterForm", "ProjectId=" + projectId + "&Keywords=scanner")["Result"]["Grid"];
                Assert.Equal(new[] { ids[1] }, Rows(grid));
                // The browser loads the grid's icons: each is an image (not the site's address, whose answer would make the
                // user's workspace the session's filter, and the export would follow it)
                var icons = Regex.Matches(grid, "<img src='([^']+)'").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                Assert.NotEmpty(icons);
                // Each icon address must answer with a PNG image.
                icons.ForEach(src => Assert.Equal("image/png", browser.GetAsync(src).Result.Content.Headers.ContentType.MediaType));

                foreach (var option in new[] { "xlsx", "xls" })
                {
                    // The session's filter, not a query, chooses the rows of the file.
                    var download = browser.GetAsync("project/" + projectId + "/items/prepareexport?option=" + option).Result;
                    Assert.Equal(HttpStatusCode.OK, download.StatusCode);
                    Assert.Equal("Items." + option, download.Content.Headers.ContentDisposition.FileName);

                    // A fresh name in the temp folder, with the extension the loader below
                    // expects.
                    var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + option);
                    File.WriteAllBytes(path, download.Content.ReadAsByteArrayAsync().Result);
                    try
                    {
                        var excel = ExcelHelper.GetExcel();
                        // The loader matches the format asked for.
                        if (option == "xlsx") excel.LoadXlsx(path, XlsxOptions.None); else excel.LoadXls(path, XlsOptions.None);
                        var sheet = excel.Worksheets[0];
                        // Row 0 is skipped as the header; each other row's allocated cell values
                        // are joined with "|", so a row gives a string starting with its key.
                        var cells = Enumerable.Range(1, sheet.Rows.Count - 1).Select(r => string.Join("|", sheet.Rows[r].AllocatedCells.Select(c => c.Value))).ToList();

                        // One row, the scanner's: its key (CODE-id) first; the title is a HYPERLINK formula.
                        Assert.Single(cells);
                        // The key's part after the last "-" is the item id.
                        Assert.EndsWith("-" + ids[1], cells[0].Split('|')[0]);
                    }
                    finally
                    {
                        // The temp file is removed even when a check above fails.
                        File.Delete(path);
                    }
                }
            });
        }

        [Fact]
        public void Import_of_a_csv_with_two_rows_makes_two_items()
        {
            WithProject(new[] { "Before one", "Before two", "Before three" }, (api, browser, projectId, ids) =>
            {
                var file = new MultipartFormDataContent();
                // The first wizard step carries the project and the CSV file.
                file.Add(new StringContent(projectId.ToString()), "projects");
                file.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("Title,Description\nImported lamp,First row\nImported desk,Second row\n")), "file", "items.csv");
                // The mapvalues step answers with HTML in msg holding a hidden filename field, the
                // server's name for the uploaded file, which later steps send back.
                var columns = JObject.Parse(Body(browser.PostAsync("project/" + projectId + "/items/getimportdatafields?option=mapvalues", file).Result));
                Assert.True((bool)columns["success"]);
                var filename = Regex.Match((string)columns["msg"], "name=\"filename\" value=\"([^\"]+)\"").Groups[1].Value;

                // The colums[] values map the CSV's columns in order: Title first, then
                // Description.
                var values = Ajax(browser, "project/" + projectId + "/items/getimportdatafields?option=mapextra", "filename", filename, "projects", projectId.ToString(),
                    "colums[]", ((int)ItemAttributeVisibility.Title).ToString(), "colums[]", ((int)ItemAttributeVisibility.Description).ToString());
                Assert.True((bool)values["success"]);

                // The last step imports the file the earlier steps named.
                var imported = Ajax(browser, "project/" + projectId + "/items/importdata", "filename", filename);
                Assert.True((bool)imported["success"]);
                Assert.Equal(2, (int)imported["imported"]);
                // The three items made first hold no "Imported", so the keyword finds only the two
                // new ones.
                Assert.Equal(2, Filter(browser, projectId, "&Keywords=Imported").Count);

                // The file is gone once imported: importing it again is refused.
                Assert.False((bool)Ajax(browser, "project/" + projectId + "/items/importdata", "filename", filename)["success"]);
            });
        }

        [Fact]
        public void Import_reads_an_estimate_with_one_number_as_hours()
        {
            WithProject(new[] { "Before one", "Before two", "Before three" }, (api, browser, projectId, ids) =>
            {
                var file = new MultipartFormDataContent();
                file.Add(new StringContent(projectId.ToString()), "projects");
                // One row whose estimate is "2h".
                file.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("Title,Estimate\nImported estimate,2h\n")), "file", "estimate.csv");
                var columns = JObject.Parse(Body(browser.PostAsync("project/" + projectId + "/items/getimportdatafields?option=mapvalues", file).Result));
                var filename = Regex.Match((string)columns["msg"], "name=\"filename\" value=\"([^\"]+)\"").Groups[1].Value;
                // Maps the second column to the estimated time.
                Assert.True((bool)Ajax(browser, "project/" + projectId + "/items/getimportdatafields?option=mapextra", "filename", filename, "projects", projectId.ToString(),
                    "colums[]", ((int)ItemAttributeVisibility.Title).ToString(), "colums[]", ((int)ItemAttributeVisibility.EstimatedTime).ToString())["success"]);
                Assert.Equal(1, (int)Ajax(browser, "project/" + projectId + "/items/importdata", "filename", filename)["imported"]);

                // Exactly one item matches the keyword; its stored estimate is read through the
                // REST API.
                var item = Json(api.GetAsync("api/items/" + Filter(browser, projectId, "&Keywords=Imported").Single()).Result)["BaseEntity"];
                // The "2h" estimate is stored as 2 hours and 0 minutes.
                Assert.Equal(2, (int)item["EstimatedHours"]);
                Assert.Equal(0, (int)item["EstimatedMinutes"]);
            });
        }
    }
}
