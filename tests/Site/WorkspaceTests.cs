/*
 * Drives workspaces the way the site's pages do. An admin browser from AdminBrowser posts forms
 * and Ajax requests, while a REST client makes the projects, items and users each test needs.
 * NewWorkspace runs a project's item filter, reads the filter out of the New form and posts it to
 * action/add, and the other helpers then address that card by id under workspace/{id}/… while
 * Cards lists the signed-in user's cards. Mail tests point the site's SMTP settings at the local
 * server with UseLocalMail and find messages in the local mailbox by a marker; each finally block
 * turns mail off again and deletes only the cards whose id was set. Report uploads change files
 * under App_Data, so that test signs in again in a loop until the site answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using static Gemini.Tests.Site.SiteClient;

namespace Gemini.Tests.Site
{
    /// <summary>
    /// The workspace jobs through the running site, as workspace.js calls them: a workspace made from a project's filter
    /// (action/new, action/add) and managed (updatecard, duplicate, sort, default, delete), shared with a second user,
    /// its panes (metrics, people, notifications, chat, reports), its items followed and e-mailed, its report sent now
    /// and on a schedule, a report uploaded, and a page printed to PDF.
    /// </summary>
    public class WorkspaceTests
    {
        /// <summary>
        /// Posts a form and parses the { Success, Message, Result } answer; a null form is sent as
        /// an empty one.
        /// </summary>
        static JObject Ajax(HttpClient browser, string url, Dictionary<string, string> form = null)
        {
            return Json(Post(browser, url, form ?? new Dictionary<string, string>()));
        }

        /// <summary>
        /// Takes the form as tuples so that a field can repeat, such as two ChangedItems or two
        /// DashboardItems values, which the dictionary overload cannot hold.
        /// </summary>
        static JObject Ajax(HttpClient browser, string url, params (string, string)[] form)
        {
            return Json(browser.PostAsync(url, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)))).Result);
        }

        /// <summary>
        /// Runs the project's item filter as the items page does (only the card back, RF), then makes a workspace of it as
        /// the New form's script does; returns the card's id.
        /// </summary>
        static int NewWorkspace(HttpClient browser, int projectId, string title, string menu = "Issues")
        {
            // Runs the filter first, as the items page would, with RF asking for only the card
            // part of the answer. The New form fetched next holds a filter in a hidden textarea,
            // which is HTML-decoded and parsed; if the textarea is absent, the match is empty and
            // JObject.Parse throws.
            Assert.True((bool)Ajax(browser, "project/" + projectId + "/items/executefilter", ("filterForm", "projectid=" + projectId), ("RF", "1"))["Success"]);
            var form = (string)Json(browser.GetAsync("project/" + projectId + "/action/new").Result)["Result"]["content"];
            var filter = WebUtility.HtmlDecode(Regex.Match(form, "<textarea name=\"Filter\" hidden>(.*?)</textarea>", RegexOptions.Singleline).Groups[1].Value);
            // The filter goes in twice: as a parsed object, and as the original string under
            // Options.Workspace. The menu's PageType picks the kind of workspace, "Issues" by
            // default and "Board" for a board.
            var card = new JObject
            {
                { "CardType", "Workspace" }, { "Url", "items" }, { "Title", title }, { "Key", "WT" }, { "ProjectId", projectId },
                { "Filter", JObject.Parse(filter) }, { "Options", new JObject { { "Workspace", filter } } },
                { "CardData", new JObject { { "Menu", new JObject { { "Menus", new JArray(new JObject { { "PageType", menu } }) } } }, { "Taxonomy", "basic" } } }
            };
            // The card is posted as JSON to the project's action/add, and the markup in the answer
            // must show the title.
            var added = Json(PostJson(browser, "project/" + projectId + "/action/add", card));
            Assert.True((bool)added["Success"], added.ToString());
            Assert.Contains(title, (string)added["Result"]["markup"]);
            return (int)added["Result"]["card"]["Id"];
        }

        static List<JObject> Cards(HttpClient browser)
        {
            // Fetches the cards through project 0 and keeps only those with a positive Id.
            return ((JArray)Ajax(browser, "project/0/action/fetch")["Result"]["cards"]).Cast<JObject>().Where(c => (int)c["Id"] > 0).ToList();
        }

        /// <summary>Saves the workspace's settings as the Edit form posts them.</summary>
        static JObject Save(HttpClient browser, int cardId, string title, params (string, string)[] more)
        {
            // The fields every save carries: key WT, the grid menu, the basic taxonomy and both
            // the open and closed dashboard items. Callers append more pairs, such as share or
            // schedule fields.
            var form = new List<(string, string)> { ("Id", cardId.ToString()), ("Title", title), ("Key", "WT"), ("workspace-menu-grid", "true"), ("Taxonomy", "basic"),
                ("DashboardItems", "open"), ("DashboardItems", "closed") };
            form.AddRange(more);
            return Ajax(browser, "workspace/" + cardId + "/action/updatecard", form.ToArray());
        }

        static void Delete(HttpClient browser, int cardId)
        {
            // The answer is ignored, because this runs in finally blocks.
            Ajax(browser, "workspace/" + cardId + "/action/delete");
        }

        static string Mail(string marker, int seconds)
        {
            // Each WaitForMail call polls for about 10 s (50 × 200 ms), so the loop counts 10 s
            // per call. Mail(marker, 150) tries up to 15 times, about 150 s in all, and returns
            // null if no message names the marker.
            for (var waited = 0; waited < seconds; waited += 10)
            {
                var mail = WaitForMail(marker);
                if (mail != null) return mail;
            }
            return null;
        }

        [Fact]
        public void A_workspace_made_from_a_project_filter_is_listed_renamed_duplicated_sorted_made_default_and_deleted()
        {
            var api = Api();
            var admin = AdminBrowser();
            var projectId = CreateProject(api, NewCode("WA"));
            // The ids stay 0 until their cards are made, so the finally block deletes only cards
            // that exist.
            int cardId = 0, copyId = 0;
            try
            {
                CreateItem(api, projectId, "First");
                cardId = NewWorkspace(admin, projectId, "Filtered items");

                var card = Cards(admin).Single(c => (int)c["Id"] == cardId);
                // The card's Projects filter is a "|"-separated list, which must contain this
                // project.
                Assert.Contains(projectId.ToString(), ((string)card["Filter"]["Projects"]).Split('|'));

                var saved = Save(admin, cardId, "Renamed items");
                Assert.True((bool)saved["Success"], saved.ToString());
                card = Cards(admin).Single(c => (int)c["Id"] == cardId);
                Assert.Equal("Renamed items", (string)card["Title"]);
                Assert.True((bool)Ajax(admin, "workspace/" + cardId + "/action/default", ("cardId", cardId.ToString()))["Success"]); // the only workspace

                // The duplicate action is posted the card JSON just fetched, and the copy's title
                // contains the original's.
                var copy = Json(PostJson(admin, "workspace/" + cardId + "/action/duplicate", card));
                copyId = (int)copy["Result"]["card"]["Id"];
                Assert.Contains("Renamed items", (string)copy["Result"]["card"]["Title"]);

                // The sequence lists card ids in the wanted order, copy first. The fetched cards
                // are then ordered by Sequence to check it.
                Assert.True((bool)Ajax(admin, "workspace/" + cardId + "/action/sort", ("sequence", copyId + "|" + cardId))["Success"]);
                var ids = Cards(admin).OrderBy(c => (int)c["Sequence"]).Select(c => (int)c["Id"]).ToList();
                Assert.True(ids.IndexOf(copyId) < ids.IndexOf(cardId));

                // Making the original the default again moves it to the first position in Sequence
                // order, ahead of the copy that was sorted before it.
                Assert.True((bool)Ajax(admin, "workspace/" + cardId + "/action/default", ("cardId", cardId.ToString()))["Success"]);
                Assert.Equal(cardId, Cards(admin).OrderBy(c => (int)c["Sequence"]).Select(c => (int)c["Id"]).First());

                // The confirm dialog names the copy with a "Copy " prefix, and the markup returned
                // by the delete must no longer show it.
                var confirm = (string)Json(admin.GetAsync("workspace/" + copyId + "/action/delete/show").Result)["Result"]["content"];
                Assert.Contains("Copy Renamed items", confirm);
                var deleted = Ajax(admin, "workspace/" + copyId + "/action/delete");
                Assert.DoesNotContain("Copy Renamed items", (string)deleted["Result"]["markup"]);
                Assert.DoesNotContain(Cards(admin), c => (int)c["Id"] == copyId);
                // Reset so the finally block does not delete the copy a second time.
                copyId = 0;
            }
            finally
            {
                if (copyId > 0) Delete(admin, copyId);
                if (cardId > 0) Delete(admin, cardId);
                DeleteProject(api, projectId);
            }
        }

        [Fact]
        public void The_items_of_an_items_workspace_and_of_a_board_one_are_listed_over_rest()
        {
            var api = Api();
            var admin = AdminBrowser();
            var projectId = CreateProject(api, NewCode("WR"));
            int itemsId = 0, boardId = 0;
            try
            {
                CreateItem(api, projectId, "One");
                CreateItem(api, projectId, "Two");
                itemsId = NewWorkspace(admin, projectId, "Listed items");
                boardId = NewWorkspace(admin, projectId, "Listed board", "Board");
                // The board page must render before the items are listed.
                Assert.Equal(HttpStatusCode.OK, admin.GetAsync("workspace/" + boardId + "/board").Result.StatusCode);

                foreach (var cardId in new[] { itemsId, boardId })
                {
                    // Both kinds of workspace list the same two items over REST. The titles are
                    // sorted because the order is not asserted.
                    var listed = api.GetAsync("api/items/card/" + cardId).Result;
                    Assert.True(listed.StatusCode == HttpStatusCode.OK, Body(listed));
                    Assert.Equal(new[] { "One", "Two" }, JArray.Parse(Body(listed)).Select(i => (string)i["BaseEntity"]["Title"]).OrderBy(t => t));
                }
            }
            finally
            {
                if (boardId > 0) Delete(admin, boardId);
                if (itemsId > 0) Delete(admin, itemsId);
                DeleteProject(api, projectId);
            }
        }

        [Fact]
        public void A_shared_workspace_shows_to_the_second_user_and_its_chat_to_both()
        {
            var api = Api();
            var admin = AdminBrowser();
            var projectId = CreateProject(api, NewCode("WS"));
            var name = NewCode("share");
            var userId = CreateUser(api, name, "secret1", "mailtest@" + name + ".example");
            var cardId = 0;
            try
            {
                cardId = NewWorkspace(admin, projectId, "Shared items");
                // Saving with share-lock, share-chat and the second user's id shares both the card
                // and its chat.
                Assert.True((bool)Save(admin, cardId, "Shared items", ("share-lock", "true"), ("share-chat", "true"), ("InteractionUserList", userId.ToString()))["Success"]);

                // A second cookie jar keeps the two sessions apart.
                var second = Browser(true);
                SignIn(second, name, "secret1");
                // The second user gets a card of their own whose OriginatorCardId is the admin's
                // card. The (int?) cast lets cards without one compare unequal instead of
                // throwing.
                var theirs = Cards(second).Single(c => (int?)c["OriginatorCardId"] == cardId);
                Assert.Equal("Shared items", (string)theirs["Title"]);

                // Each user posts through their own card id, and each then reads the other's
                // message, so the two cards share one chat.
                var posted = Ajax(admin, "workspace/" + cardId + "/chat/add", ("text", "Hello from admin"));
                Assert.Contains("Hello from admin", (string)posted["Result"]["data"]["Chats"]);
                Ajax(second, "workspace/" + (int)theirs["Id"] + "/chat/add", ("text", "Hello back"));

                var seen = (string)Ajax(second, "workspace/" + (int)theirs["Id"] + "/chat")["Result"]["data"]["Content"];
                Assert.Contains("Hello from admin", seen);
                var mine = (string)Ajax(admin, "workspace/" + cardId + "/chat")["Result"]["data"]["Content"];
                Assert.Contains("Hello back", mine);
            }
            finally
            {
                if (cardId > 0) Delete(admin, cardId);
                DeleteUser(api, userId);
                DeleteProject(api, projectId);
            }
        }

        [Fact]
        public void The_panes_show_the_workspace_metrics_people_and_notifications()
        {
            var api = Api();
            var admin = AdminBrowser();
            var projectId = CreateProject(api, NewCode("WP"));
            var cardId = 0;
            try
            {
                CreateItem(api, projectId, "One");
                // Adds a second item through the item dump form, which takes a JSON tree of
                // titles. Together with the item from CreateItem, the workspace then holds two
                // open items.
                Post(admin, "project/" + projectId + "/items/dump/saveitemdump", "items", "[{\"text\":\"Two\",\"children\":[]}]"); // the last item
                cardId = NewWorkspace(admin, projectId, "Pane items");
                // Saved once with the default fields before the panes are read.
                Save(admin, cardId, "Pane items");
                // The panes take the filter as a query string, with closed items excluded.
                var filter = "projectid=" + projectId + "&IncludeClosedItems=false";

                var metrics = (string)Ajax(admin, "workspace/" + cardId + "/metrics", ("filter", filter))["Result"]["data"]["metricsContent"];
                // Two items are open and none closed, and the people pane shows both of them as
                // unassigned.
                Assert.Matches("metric-open.*value\">2<", metrics);
                Assert.Matches("metric-closed.*value\">0<", metrics);

                var people = (string)Ajax(admin, "workspace/" + cardId + "/people", ("filter", filter))["Result"]["data"]["html"];
                Assert.Matches("Unassigned</td><td>2<", people);

                // The last-item mode returns a link to the workspace, and that link must start
                // with the site's base path.
                var last = (string)Ajax(admin, "workspace/" + cardId + "/notifications", ("mode", "last-item"))["Result"]["data"]["Html"];
                Assert.Contains("href=\"" + SiteClient.Site.AbsolutePath + "workspace/", last); // from the site root, not from the workspace's page
                // An empty mode returns the pinned pane.
                var pinned = Ajax(admin, "workspace/" + cardId + "/notifications", ("mode", ""))["Result"]["data"];
                Assert.Equal("Pinned", (string)pinned["PinnedTitle"]);

                var signup = Json(admin.GetAsync("workspace/" + cardId + "/sign-up").Result);
                Assert.Contains("Sign up", (string)signup["Result"]["data"]["body"]);
            }
            finally
            {
                if (cardId > 0) Delete(admin, cardId);
                DeleteProject(api, projectId);
            }
        }

        [Fact]
        public void Following_and_emailing_the_items_and_sending_the_report_reach_the_watchers_and_the_mailbox_and_following_none_is_refused()
        {
            var api = Api();
            var admin = AdminBrowser();
            var projectId = CreateProject(api, NewCode("WF"));
            var name = NewCode("mail");
            var userId = CreateUser(api, name, "secret1", "mailtest@" + name + ".example");
            var cardId = 0;
            try
            {
                // Points mail at the local server with alerts on; the finally block turns every
                // switch off again.
                UseLocalMail(admin, true, "AlertsEnabled");
                var first = CreateItem(api, projectId, "Followed one");
                var second = CreateItem(api, projectId, "Followed two");
                cardId = NewWorkspace(admin, projectId, "Mail " + name);

                // Following without any ChangedItems fails with the message "Failed".
                var none = Ajax(admin, "workspace/" + cardId + "/action/followitems", ("Id", cardId.ToString()));
                Assert.False((bool)none["Success"]);
                Assert.Equal("Failed", (string)none["Message"]);

                // Both items are followed by repeating the ChangedItems field. The REST read of
                // the first item then lists the admin among its watchers.
                var followed = Ajax(admin, "workspace/" + cardId + "/action/followitems", ("Id", cardId.ToString()), ("ChangedItems", first.ToString()), ("ChangedItems", second.ToString()));
                Assert.True((bool)followed["Success"], followed.ToString());
                var watchers = (JArray)Json(api.GetAsync("api/items/" + first).Result)["Watchers"];
                Assert.Contains(watchers, w => (string)w["Username"] == Admin);

                // Mailed to the second user, whose mailtest@ address is delivered to the local
                // mailbox. The subject carries the random name, so it is the marker that
                // WaitForMail looks for.
                var mailed = Ajax(admin, "workspace/" + cardId + "/action/emailitems", ("Id", cardId.ToString()), ("ChangedItems", first.ToString()),
                    ("EmailToListUsers", userId.ToString()), ("EmailSubject", "Items " + name), ("EmailMessage", "Look at these"));
                Assert.True((bool)mailed["Success"], mailed.ToString());
                var mail = WaitForMail("Items " + name);
                Assert.NotNull(mail);
                Assert.Contains("Followed one", mail);

                // "##summary##" picks the summary report. The report mail is found by the
                // workspace title and must carry a Summary.xlsx attachment.
                var sent = Ajax(admin, "workspace/" + cardId + "/action/sendreport", ("Id", cardId.ToString()), ("ReportsExcelList", "##summary##"), ("ReportsUserList", userId.ToString()));
                Assert.True((bool)sent["Success"], sent.ToString());
                var report = WaitForMail("Mail " + name);
                Assert.NotNull(report);
                Assert.Contains("filename=Summary.xlsx", report);
            }
            finally
            {
                if (cardId > 0) Delete(admin, cardId);
                UseLocalMail(admin, false);
                DeleteUser(api, userId);
                DeleteProject(api, projectId);
            }
        }

        [Fact]
        public void A_report_schedule_due_in_the_next_minute_sends_the_report()
        {
            var api = Api();
            var admin = AdminBrowser();
            var projectId = CreateProject(api, NewCode("WR"));
            var name = NewCode("cron");
            var userId = CreateUser(api, name, "secret1", "mailtest@" + name + ".example");
            var cardId = 0;
            try
            {
                UseLocalMail(admin, true, "AlertsEnabled");
                CreateItem(api, projectId, "Scheduled");
                cardId = NewWorkspace(admin, projectId, "Cron " + name);

                // The schedule as workspace.js posts it: the cron of the form turned into Quartz's, in the user's time zone (UTC).
                var due = DateTime.UtcNow.AddMinutes(1);
                // For example, due at 14:07 UTC gives "0 7 14 * * ?". AddMinutes carries the time
                // over an hour or day boundary, and Mail then waits up to about 150 s, well past
                // the due minute.
                var saved = Save(admin, cardId, "Cron " + name, ("EmailInterval", "0 " + due.Minute + " " + due.Hour + " * * ?"),
                    ("ReportsExcelList", "##summary##"), ("ReportsUserList", userId.ToString()));
                Assert.True((bool)saved["Success"], saved.ToString());

                var report = Mail("Cron " + name, 150);
                Assert.NotNull(report);
                Assert.Contains("filename=Summary.xlsx", report);
            }
            finally
            {
                if (cardId > 0) Delete(admin, cardId);
                UseLocalMail(admin, false);
                DeleteUser(api, userId);
                DeleteProject(api, projectId);
            }
        }

        [Fact]
        public void An_xlsx_report_uploaded_by_the_admin_is_listed_and_another_user_is_refused()
        {
            var api = Api();
            var name = NewCode("rep");
            var userId = CreateUser(api, name, "secret1", "mailtest@" + name + ".example");
            // Four levels up from the test binaries to the site's reports folder, named after the
            // random code; the finally block deletes the file if the upload made it.
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../Solvalix.Gemini/App_Data/reports/" + name + ".xlsx");
            try
            {
                var user = Browser(true);
                SignIn(user, name, "secret1");
                // The plain user's upload is refused with "No Permissions" before the admin's
                // upload succeeds.
                var refused = Json(user.PostAsync("project/0/reports/upload", Upload(name)).Result);
                Assert.False((bool)refused["Success"]);
                Assert.Equal("No Permissions", (string)refused["Message"]);

                var admin = AdminBrowser();
                Assert.True((bool)Json(admin.PostAsync("project/0/reports/upload", Upload(name)).Result)["Success"]);

                // A new file under App_Data restarts the site under Mono, which signs everyone out: sign in again.
                JObject listed = null;
                // Up to 60 tries a second apart, each with a fresh admin browser. Any exception,
                // such as a non-JSON answer while the site restarts, counts as not ready yet.
                for (var i = 0; i < 60 && (listed == null || listed["Result"] == null); i++)
                {
                    Thread.Sleep(1000);
                    admin = AdminBrowser();
                    try { listed = Ajax(admin, "project/0/reports", ("filter", "")); } catch (Exception) { listed = null; }
                }
                // The upload is listed under its name without the extension.
                Assert.Contains(listed["Result"]["data"]["Reports"], r => (string)r["Name"] == name);
            }
            finally
            {
                DeleteUser(api, userId);
                // Deleting the file causes another restart, so the test waits until sign-in works
                // before later tests run.
                if (File.Exists(file))
                {
                    File.Delete(file);
                    WaitForRestart();
                }
            }
        }

        /// <summary>Waits until the site, restarted by a change under App_Data, keeps a sign-in again.</summary>
        static void WaitForRestart()
        {
            // Up to 30 rounds of a 2 s pause, a sign-in, another 2 s pause and a dashboard check.
            // It returns as soon as the dashboard is still reachable, and simply returns without
            // failing if it never is.
            for (var i = 0; i < 30; i++)
            {
                Thread.Sleep(2000);
                try
                {
                    var admin = AdminBrowser();
                    // Waits again before checking, so the sign-in must still hold after the pause.
                    Thread.Sleep(2000);
                    if (PathOf(admin.GetAsync("dashboard").Result) == "/dashboard") return;
                }
                catch (Exception) { }
            }
        }

        static MultipartFormDataContent Upload(string name)
        {
            // Builds a zip holding only a content-types entry. leaveOpen keeps the memory stream
            // readable after the archive is disposed, and the writer closes before the archive
            // does, so the entry is complete when the archive finishes writing.
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("[Content_Types].xml").Open()))
                writer.Write("<?xml version=\"1.0\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"/>");
            var content = new MultipartFormDataContent();
            // Sent as the "file" field under the name with the .xlsx extension.
            content.Add(new ByteArrayContent(zip.ToArray()), "file", name + ".xlsx");
            return content;
        }

        [Fact]
        public void A_page_printed_to_pdf_holds_its_title_and_a_visitor_gets_no_pdf()
        {
            var admin = AdminBrowser();
            // Both print actions are tried; the portrait one is given the fit flags.
            foreach (var url in new[] { "pdf/print?url=dashboard", "pdf/printportrait?url=dashboard&fitWidth=true&fitHeight=true" })
            {
                var answer = admin.GetAsync(url).Result;
                Assert.Equal("application/pdf", answer.Content.Headers.ContentType.MediaType);
                var pdf = answer.Content.ReadAsByteArrayAsync().Result;
                Assert.Contains("Dashboard", PdfTexts(pdf));
                // The landscape MediaBox is the portrait one with width and height swapped.
                Assert.Contains(url.Contains("portrait") ? "/MediaBox [0 0 595.000000 842.000000]" : "/MediaBox [0 0 842.000000 595.000000]", Encoding.ASCII.GetString(pdf));
            }

            // A visitor who has not signed in gets no PDF. ContentType may be null, hence the ?.
            // operator.
            var visitor = Browser().GetAsync("pdf/print?url=dashboard").Result;
            Assert.NotEqual("application/pdf", visitor.Content.Headers.ContentType?.MediaType);
        }

        /// <summary>The PDF's shown text read through each font's ToUnicode map (one string a map).</summary>
        static string PdfTexts(byte[] pdf)
        {
            var streams = new List<string>();
            // ISO-8859-1 maps each byte to exactly one char, so positions in raw equal byte
            // offsets and can index pdf directly.
            var raw = Encoding.GetEncoding("ISO-8859-1").GetString(pdf);
            foreach (Match m in Regex.Matches(raw, "stream\r?\n"))
            {
                // Each stream runs from just after "stream" and its line break up to the next
                // "endstream", so the bytes taken include any trailing newline.
                var end = raw.IndexOf("endstream", m.Index + m.Length, StringComparison.Ordinal);
                var bytes = pdf.Skip(m.Index + m.Length).Take(end - m.Index - m.Length).ToArray();
                try
                {
                    // Skips the two-byte zlib header, which DeflateStream does not read. A stream
                    // that fails to inflate is kept as raw Latin-1 text.
                    using (var inflated = new DeflateStream(new MemoryStream(bytes, 2, bytes.Length - 2), CompressionMode.Decompress))
                    using (var text = new StreamReader(inflated, Encoding.GetEncoding("ISO-8859-1")))
                        streams.Add(text.ReadToEnd());
                }
                catch (Exception) { streams.Add(Encoding.GetEncoding("ISO-8859-1").GetString(bytes)); }
            }

            // Text streams are those holding Tj or TJ. Every hex string in them is cut into
            // four-digit codes, so <00410042> gives 0x0041 and 0x0042, and any digits beyond a
            // multiple of four are dropped.
            var codes = streams.Where(s => s.Contains("Tj") || s.Contains("TJ"))
                .SelectMany(s => Regex.Matches(s, "<([0-9A-Fa-f]+)>").Cast<Match>())
                .SelectMany(h => Enumerable.Range(0, h.Groups[1].Value.Length / 4).Select(i => Convert.ToInt32(h.Groups[1].Value.Substring(i * 4, 4), 16))).ToList();

            var texts = new StringBuilder();
            // Each stream with beginbfrange is read as a font's ToUnicode map. Only the array form
            // "<first> <last> [<v1> <v2> …]" is parsed, mapping first + i to the char given by the
            // first four hex digits of value i.
            foreach (var cmap in streams.Where(s => s.Contains("beginbfrange")))
            {
                var map = new Dictionary<int, char>();
                foreach (Match range in Regex.Matches(cmap, @"<([0-9A-Fa-f]+)>\s*<([0-9A-Fa-f]+)>\s*\[([^\]]*)\]"))
                {
                    var first = Convert.ToInt32(range.Groups[1].Value, 16);
                    var values = Regex.Matches(range.Groups[3].Value, "<([0-9A-Fa-f]+)>").Cast<Match>().ToList();
                    for (var i = 0; i < values.Count; i++) map[first + i] = (char)Convert.ToInt32(values[i].Groups[1].Value.Substring(0, 4), 16);
                }
                // The codes from every text stream are run through each map, giving one line per
                // map; codes a map lacks are skipped.
                texts.AppendLine(new string(codes.Where(map.ContainsKey).Select(c => map[c]).ToArray()));
            }
            return texts.ToString();
        }
    }
}
