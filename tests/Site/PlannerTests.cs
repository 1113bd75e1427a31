/*
 * Exercises the planner views of the running site against a fresh project. Each test builds a
 * Plan: its constructor makes a project, two versions and three items through the REST API, and
 * its Dispose deletes the project and closes both clients. Board, timeline, calendar and burndown
 * actions are posted through the admin browser with the same fields the client script sends. Their
 * returned markup or JSON is then checked against the items read back through the API. Roadmap and
 * change-log exports are unzipped, and the workbook's shared strings are searched for item titles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;
using static Gemini.Tests.Site.SiteClient;

namespace Gemini.Tests.Site
{
    /// <summary>
    /// Board, timeline, calendar, burndown and the roadmap export through the running site, as planner.js calls their
    /// actions: a project of the seeded template with two versions and items in them, made through the REST API.
    /// </summary>
    public class PlannerTests
    {
        /// <summary>The project, its versions (1.0 and 2.0) and its items (two in 1.0, one in 2.0, due in a few days).</summary>
        sealed class Plan : IDisposable
        {
            /// <summary>
            /// Two clients are used: Api for JSON calls to the REST API, and Browser for the admin
            /// session that the project's MVC actions need.
            /// </summary>
            public readonly HttpClient Api = SiteClient.Api();
            public readonly HttpClient Browser = AdminBrowser();
            public readonly string Code = NewCode("PL");
            public readonly int ProjectId, Version1, Version2, Item1, Item2, Item3;
            /// <summary>
            /// The due date is three days from today; the calendar drag test expects it to become
            /// five days from today.
            /// </summary>
            public readonly DateTime Due = DateTime.Today.AddDays(3);

            /// <summary>
            /// The order matters: versions need ProjectId, and items need the version ids.
            /// </summary>
            public Plan()
            {
                ProjectId = CreateProject(Api, Code);
                Version1 = Version("1.0");
                Version2 = Version("2.0");
                Item1 = Item("Login page", Version1);
                Item2 = Item("Search box", Version1);
                Item3 = Item("Mail alerts", Version2);
            }

            int Version(string name)
            {
                // Each version runs from ten days ago to twenty days ahead, so today and Due both
                // fall inside it.
                var created = PostJson(Api, "api/projects/" + ProjectId + "/versions", new JObject { { "Name", name }, { "ProjectId", ProjectId },
                    { "StartDate", DateTime.Today.AddDays(-10) }, { "ReleaseDate", DateTime.Today.AddDays(20) } });
                Assert.Equal(HttpStatusCode.OK, created.StatusCode);
                return (int)Json(created)["BaseEntity"]["Id"];
            }

            int Item(string title, int version)
            {
                // Every item starts today, is due in three days and is estimated at 2 hours, which
                // the calendar and burndown tests rely on.
                var created = PostJson(Api, "api/items", new JObject { { "ProjectId", ProjectId }, { "Title", title }, { "FixedInVersionId", version },
                    { "StartDate", DateTime.Today }, { "DueDate", Due }, { "EstimatedHours", 2 } });
                Assert.Equal(HttpStatusCode.OK, created.StatusCode);
                return (int)Json(created)["BaseEntity"]["Id"];
            }

            public JObject GetItem(int id)
            {
                return Json(Api.GetAsync("api/items/" + id).Result);
            }

            /// <summary>
            /// Builds a project-relative action path: project 12 and "board" give
            /// "project/12/board".
            /// </summary>
            public string Url(string action)
            {
                return "project/" + ProjectId + "/" + action;
            }

            /// <summary>
            /// fields are name/value pairs in order. A status other than 200 fails the test here,
            /// and the body is returned as text.
            /// </summary>
            public string Post(string action, params string[] fields)
            {
                var response = SiteClient.Post(Browser, Url(action), fields);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return Body(response);
            }

            public void Dispose()
            {
                DeleteProject(Api, ProjectId);
                Browser.Dispose();
                Api.Dispose();
            }
        }

        /// <summary>
        /// Builds the board options as one JSON string, posted as the single "changes" field. Only
        /// the first axis changes between calls; the ordering, colouring and limits are fixed.
        /// </summary>
        static string Options(string view, string axis)
        {
            return new JObject { { "SaveViewSelected", view }, { "Axis1Selected", axis }, { "Axis1Sort", "asc" }, { "Axis2Selected", "" }, { "Axis2Sort", "asc" },
                { "OrderBySelected", "Revised" }, { "OrderBySort", "desc" }, { "ThenBySelected", "" }, { "ThenBySort", "asc" }, { "ColorBySelected", "Type" },
                { "DateRangeSelected", "AsIs" }, { "TottingModeSelected", "Count" }, { "SwimLaneLimits", "10" }, { "LaneLimits", "0" }, { "PlannerLevel", "2" },
                { "AutoLimit", "0" } }.ToString();
        }

        /// <summary>The cell of the board's markup whose header names the value, and the items (data-id) it shows.</summary>
        static Tuple<int, string> Cell(string markup, string header)
        {
            // The lazy .*? with Singleline stops each match at its own closing </ul>, even across
            // lines. Group 1 is the numeric cell id.
            foreach (Match cell in Regex.Matches(markup, @"<ul id='cell_(\d+)'.*?</ul>", RegexOptions.Singleline))
            {
                // The first cell holding "'>" + header + "</div>" wins; for example "1.0" matches
                // "'>1.0</div>" and not the 2.0 column.
                if (cell.Value.Contains("'>" + header + "</div>")) return Tuple.Create(int.Parse(cell.Groups[1].Value), cell.Value);
            }
            // The whole markup goes into the message so that a failure shows what the board
            // returned.
            throw new InvalidOperationException("No cell for " + header + " in " + markup);
        }

        [Fact]
        public void Board_groups_by_version_moves_a_card_to_another_version_and_adds_and_deletes_cards()
        {
            using (var plan = new Plan())
            {
                var page = Body(plan.Browser.GetAsync(plan.Url("board")).Result);
                // The view id comes from the board page's hidden SaveViewSelected field; every
                // later board post carries it.
                var view = Regex.Match(page, "name=\"SaveViewSelected\" value=\"(\\d+)\"").Groups[1].Value;
                Assert.NotEqual("", view);
                // These size fields are appended to each board post through Join.
                var size = new[] { "height", "800", "width", "1200", "viewId", view };

                // Options: the columns are the versions
                var board = plan.Post("board/update", Join(new[] { "changes", Options(view, "FixedInVersion") }, size));
                var first = Cell(board, "1.0");
                var second = Cell(board, "2.0");
                Assert.Contains("data-id=\"" + plan.Item1 + "\"", first.Item2);
                Assert.Contains("data-id=\"" + plan.Item3 + "\"", second.Item2);

                // Dragging the card to the other column gives the item that version
                var moved = plan.Post("board/resequence", Join(new[] { "id", plan.Item1.ToString(), "oldCellId", first.Item1.ToString(), "newCellId", second.Item1.ToString(),
                    "index", "0", "clone", "false", "shift", "false" }, size));
                // The moved markup is the assertion message, so a failure shows the board.
                Assert.True(Cell(moved, "2.0").Item2.Contains("data-id=\"" + plan.Item1 + "\""), moved);
                Assert.Equal(plan.Version2, (int)plan.GetItem(plan.Item1)["BaseEntity"]["FixedInVersionId"]);

                // A card added to a column is an item of that version; deleting it removes the item
                var added = plan.Post("board/add", Join(new[] { "cell", first.Item1.ToString(), "title", "Made on the board", "index", "0" }, size));
                var id = 0;
                // The new card is taken to be the largest data-id in the 1.0 column, which after
                // the move holds Item2 and the new card: ids 501 and 503 give 503.
                foreach (Match card in Regex.Matches(Cell(added, "1.0").Item2, "data-id=\"(\\d+)\"")) id = Math.Max(id, int.Parse(card.Groups[1].Value));
                Assert.Equal("Made on the board", (string)plan.GetItem(id)["BaseEntity"]["Title"]);
                Assert.Equal(plan.Version1, (int)plan.GetItem(id)["BaseEntity"]["FixedInVersionId"]);

                var deleted = plan.Post("board/delete", Join(new[] { "issueId", id.ToString() }, size));
                Assert.DoesNotContain("data-id=\"" + id + "\"", deleted);
                // After the board delete, the REST API answers 404 for the item.
                Assert.Equal(HttpStatusCode.NotFound, plan.Api.GetAsync("api/items/" + id).Result.StatusCode);
            }
        }

        [Fact]
        public void Board_refuses_to_move_an_item_that_does_not_exist()
        {
            using (var plan = new Plan())
            {
                var view = Regex.Match(Body(plan.Browser.GetAsync(plan.Url("board")).Result), "name=\"SaveViewSelected\" value=\"(\\d+)\"").Groups[1].Value;

                // No item with id 999999 is expected to exist; the action then answers the plain
                // text "error".
                var answer = plan.Post("board/resequence", "id", "999999", "oldCellId", "0", "newCellId", "1", "index", "0", "clone", "false", "shift", "false",
                    "height", "800", "width", "1200", "viewId", view);

                Assert.Equal("error", answer.Trim());
            }
        }

        [Fact]
        public void Timeline_lists_the_change_just_made_first()
        {
            using (var plan = new Plan())
            {
                // A change: item 1 gets the other version
                var item = plan.GetItem(plan.Item1)["BaseEntity"];
                // Sending the item back with the other version records a change that the timeline
                // lists.
                item["FixedInVersionId"] = plan.Version2;
                Assert.Equal(HttpStatusCode.OK, plan.Api.PutAsync("api/items", new StringContent(item.ToString(), System.Text.Encoding.UTF8, "application/json")).Result.StatusCode);

                // The filter keeps only revisions made today, with both bounds written as
                // yyyy-MM-dd.
                var today = DateTime.Today.ToString("yyyy-MM-dd");
                var fetched = Json(SiteClient.Post(plan.Browser, plan.Url("timeline/fetch"), new Dictionary<string, string>
                    { { "filter", "ProjectId=" + plan.ProjectId + "&InitialRevisedDate=" + today + "&InitialRevisedDate_to=" + today } }));
                var html = (string)fetched["Result"]["data"]["results"];

                // The change is expected in rows[1], the second row; rows[0] is passed over, and
                // more than three rows must come back.
                var rows = Regex.Matches(html, "<tr>.*?</tr>", RegexOptions.Singleline);
                Assert.True(rows.Count > 3);
                Assert.Contains(plan.Code + "-" + plan.Item1, rows[1].Value);
                Assert.Contains("changed by", rows[1].Value);
                Assert.Contains(plan.Code + "-" + plan.Item3, html);
            }
        }

        [Fact]
        public void Calendar_shows_due_dates_and_dragging_to_another_day_saves_it()
        {
            using (var plan = new Plan())
            {
                // The calendar ids carry a prefix: D for a due date and G for a Gantt bar.
                // DropSave takes D for a due date and S for a start date.
                var form = CalendarForm(plan, "month");
                var due = Json(SiteClient.Post(plan.Browser, plan.Url("calendar/DueDate"), form));
                Assert.True((bool)due["Success"]);
                Assert.Contains("D" + plan.Item2, due["Result"]["items"].ToString());

                var gantt = Json(SiteClient.Post(plan.Browser, plan.Url("calendar/Gantt"), CalendarForm(plan, "gantt")));
                Assert.Contains("G" + plan.Item3, gantt["Result"]["items"].ToString());

                var dropped = Json(SiteClient.Post(plan.Browser, plan.Url("calendar/DropSave"), new Dictionary<string, string>
                    { { "issueId", "D" + plan.Item2 }, { "daysOffset", "2" }, { "minutesOffset", "0" } }));
                Assert.True((bool)dropped["Success"]);
                Assert.Equal(plan.Due.AddDays(2), (DateTime)plan.GetItem(plan.Item2)["BaseEntity"]["DueDate"]);
            }
        }

        [Fact]
        public void Calendar_refuses_a_start_date_dragged_past_the_due_date()
        {
            using (var plan = new Plan())
            {
                // Moving the start of Item2 by 10 days would put it at today + 10, after its due
                // date at today + 3. The save fails and StartDate stays today.
                var dropped = Json(SiteClient.Post(plan.Browser, plan.Url("calendar/DropSave"), new Dictionary<string, string>
                    { { "issueId", "S" + plan.Item2 }, { "daysOffset", "10" }, { "minutesOffset", "0" } }));

                Assert.False((bool)dropped["Success"]);
                Assert.Equal(DateTime.Today, (DateTime)plan.GetItem(plan.Item2)["BaseEntity"]["StartDate"]);
            }
        }

        /// <summary>
        /// start and end are whole seconds since the Unix epoch, covering ten days ago to thirty
        /// days ahead. options asks for start, due and duration entries.
        /// </summary>
        static Dictionary<string, string> CalendarForm(Plan plan, string view)
        {
            var epoch = new DateTime(1970, 1, 1);
            return new Dictionary<string, string>
            {
                { "start", ((int)(DateTime.Today.AddDays(-10) - epoch).TotalSeconds).ToString() },
                { "end", ((int)(DateTime.Today.AddDays(30) - epoch).TotalSeconds).ToString() },
                { "options", new JObject { { "Year", DateTime.Today.Year }, { "Month", DateTime.Today.Month }, { "Day", 1 }, { "CurrentView", view },
                    { "ShowStart", true }, { "ShowDue", true }, { "ShowDuration", true }, { "ColorMode", "DateRanges" } }.ToString() },
                { "filterForm", "ProjectId=" + plan.ProjectId }
            };
        }

        [Fact]
        public void Burndown_shows_the_versions_remaining_work_over_the_days_asked_for()
        {
            using (var plan = new Plan())
            {
                // The path segments are the version id, a step of 3 days and "Time"; the page text
                // reads these back as "every 3 days, counting hours".
                var page = Body(plan.Browser.GetAsync(plan.Url("progress/burndown/" + plan.Version1 + "/3/Time")).Result);
                Assert.Contains("data-version=\"" + plan.Version1 + "\"", page);
                Assert.Contains("every 3 days, counting hours", page);
                Assert.Contains("Open 2, closed 0", page);

                // Both forms are posted as URL-encoded strings. itemhour=Issues counts items
                // instead of hours, and days=2 sets the step.
                var filtered = Json(SiteClient.Post(plan.Browser, plan.Url("progress/burndown/filter"), new Dictionary<string, string>
                    { { "filterForm", "ProjectId=" + plan.ProjectId + "&Versions=" + plan.Version2 }, { "progressFilter", "days=2&itemhour=Issues&TreatStatusesAsClosed=" } }));
                var html = (string)filtered["Result"]["data"]["html"];
                Assert.Contains("data-version=\"" + plan.Version2 + "\"", html);
                Assert.Contains("every 2 days, counting items", html);
            }
        }

        [Fact]
        public void Burndown_of_an_unknown_version_has_nothing_to_show()
        {
            using (var plan = new Plan())
            {
                // The text is checked without the status code, so only the page's message matters.
                var page = Body(plan.Browser.GetAsync(plan.Url("progress/burndown/999999")).Result);

                Assert.Contains("There is no such version", page);
            }
        }

        [Fact]
        public void Roadmap_and_change_log_export_give_a_spreadsheet_of_the_versions_items()
        {
            using (var plan = new Plan())
            {
                // The export path carries both the project code and its id. Version 1.0 holds
                // Login page and Search box, and Mail alerts belongs to 2.0.
                var roadmap = Sheet(plan.Browser.GetAsync("project/" + plan.Code + "/" + plan.ProjectId + "/progress/roadmap/prepareexport/" + plan.Version1 + "/xlsx").Result);
                Assert.Contains("Login page", roadmap);
                Assert.Contains("Search box", roadmap);
                Assert.DoesNotContain("Mail alerts", roadmap);

                var changelog = Sheet(plan.Browser.GetAsync("project/" + plan.Code + "/" + plan.ProjectId + "/progress/changelog/prepareexport/" + plan.Version2 + "/xlsx").Result);
                Assert.Contains("Mail alerts", changelog);
                Assert.DoesNotContain("Login page", changelog);

                // An unknown version gives the workbook with one empty sheet
                var unknown = Sheet(plan.Browser.GetAsync("project/" + plan.Code + "/" + plan.ProjectId + "/progress/roadmap/prepareexport/999999/xlsx").Result);
                Assert.DoesNotContain("Login page", unknown);
            }
        }

        /// <summary>The texts of a downloaded .xlsx (its shared strings).</summary>
        static string Sheet(HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains(".xlsx", response.Content.Headers.ContentDisposition.ToString());
            // An .xlsx file is a zip archive, and text cells are held in xl/sharedStrings.xml.
            // With no such entry the result is empty, which still satisfies the DoesNotContain
            // checks.
            using (var zip = new ZipArchive(new MemoryStream(response.Content.ReadAsByteArrayAsync().Result)))
            {
                var strings = zip.GetEntry("xl/sharedStrings.xml");
                if (strings == null) return string.Empty;
                using (var reader = new StreamReader(strings.Open())) return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Concatenates two name/value arrays and keeps their order, so pairs stay aligned.
        /// </summary>
        static string[] Join(string[] first, string[] second)
        {
            var all = new string[first.Length + second.Length];
            first.CopyTo(all, 0);
            second.CopyTo(all, first.Length);
            return all;
        }
    }
}
