using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;
using static Gemini.Tests.Site.SiteClient;

namespace Gemini.Tests.Site
{
    /// <summary>
    /// Configure's System, Apps and Help desk tabs through the running site, as admin.js and the pages' forms call
    /// AjaxAdmin (configure/tab/{tab}/{subTab}, configure/{tab}/{subTab}/{savedata,saveproperty,editor,add,delete}).
    /// </summary>
    public class AdminSystemTests
    {
        /// <summary>
        /// Id of the timer job that the timer test opens, kicks, disables and re-enables; it is
        /// passed as the id query value or form field.
        /// </summary>
        private const string ProductUpdateJob = "D5FB4A5D-381F-471C-B4DE-4E2357A65F18";

        /// <summary>
        /// Asserts Success before reading Result.Page, and puts the whole JSON answer in the
        /// failure message so a refused tab shows why. For example, "System/Options" fetches
        /// configure/tab/System/Options.
        /// </summary>
        private static string Page(HttpClient browser, string tabAndSubTab)
        {
            var answer = Json(browser.GetAsync("configure/tab/" + tabAndSubTab).Result);
            Assert.True((bool)answer["Success"], answer.ToString());
            return (string)answer["Result"]["Page"];
        }

        /// <summary>
        /// Callers pass names and values in turn, such as "mode", "filter". Checking for 200 before
        /// parsing makes an error page fail on its status instead of as a JSON parse error.
        /// </summary>
        private static JObject Action(HttpClient browser, string url, params string[] fields)
        {
            var response = Post(browser, url, fields);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return Json(response);
        }

        /// <summary>The text an action answers as content (saveproperty, getproperty).</summary>
        private static string Text(HttpClient browser, string url, params string[] fields)
        {
            // Unlike Action, this checks no status and returns the raw body, because these
            // endpoints answer plain text such as "Yes" or "False".
            return Body(Post(browser, url, fields));
        }

        private static int LastId(string html, string pattern)
        {
            // Parses the first capture group of every match and keeps the highest, so ids 4, 12
            // and 7 give 12, and no match gives 0. The tests treat that highest id as the record
            // just added.
            return Regex.Matches(html, pattern).Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).DefaultIfEmpty(0).Max();
        }

        private static string Value(string html, string name)
        {
            // The pattern only matches when name comes directly before value, as in name="X"
            // value="…". The match is HTML-decoded, so value="a &amp; b" gives "a & b". When there
            // is no match the result is an empty string.
            var match = Regex.Match(html, "name=\"" + Regex.Escape(name) + "\" value=\"([^\"]*)\"");
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : string.Empty;
        }

        private static JObject Configuration(HttpClient api)
        {
            // Read-only view of the saved site configuration, used to confirm that a configure
            // form took effect. No status is checked.
            return Json(api.GetAsync("api/admin/configuration").Result);
        }

        [Fact]
        public void A_system_option_saved_is_in_force()
        {
            using (var browser = AdminBrowser())
            using (var api = Api())
            {
                // The page is read before any change, so the form can resend the current admin
                // e-mail, working hours and page size unchanged.
                var page = Page(browser, "System/Options");
                var title = Value(page, "WelcomeTitle");
                var zone = (string)Configuration(api)["DefaultTimeZoneId"]["Id"];
                // Builds the complete Options form with only the welcome title varying. The same
                // builder saves the test value and then restores the title captured earlier.
                string[] Form(string welcome) => new[] { "WelcomeTitle", welcome, "WelcomeMessage", "", "AdminEmail", Value(page, "AdminEmail"),
                    "Timezone", zone, "Theme", "", "Language", "en-US", "WorkingHours", Value(page, "WorkingHours"), "MaxItemsPerPage", Value(page, "MaxItemsPerPage") };
                try
                {
                    // The save must answer Success, and it must then show both in the API
                    // configuration and in the re-rendered form.
                    Assert.True((bool)Action(browser, "configure/System/Options/savedata", Form("Desk of the site tests"))["Success"]);

                    Assert.Equal("Desk of the site tests", (string)Configuration(api)["WelcomeTitle"]);
                    Assert.Contains("name=\"WelcomeTitle\" value=\"Desk of the site tests\"", Page(browser, "System/Options"));
                }
                finally
                {
                    // Runs even when an assert failed, putting back the title read at the start.
                    Action(browser, "configure/System/Options/savedata", Form(title));
                }
            }
        }

        [Fact]
        public void A_logo_uploaded_shows_in_the_layout()
        {
            using (var browser = AdminBrowser())
            {
                // A random four-digit suffix gives each run its own file name, so a file left over
                // from an earlier run is not what gets checked.
                var name = "sitetest" + new Random().Next(1000, 9999) + ".png";
                // The multipart form carries the "logo" mode field plus the image bytes under
                // "file" with the chosen file name.
                var form = new MultipartFormDataContent();
                form.Add(new StringContent("custom"), "logo");
                form.Add(new ByteArrayContent(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==")), "file", name);
                try
                {
                    var saved = Json(browser.PostAsync("configure/logo/save", form).Result);
                    // The save answers the stored file name, which is expected to be the uploaded
                    // name unchanged.
                    Assert.Equal(name, (string)saved["Result"]["Logo"]);

                    // The layout must point at the new logo, and the logo file itself must be
                    // served.
                    Assert.Contains("src=\"/assets/images/logo/" + name + "\"", Body(browser.GetAsync("configure").Result));
                    Assert.Equal(HttpStatusCode.OK, browser.GetAsync("assets/images/logo/" + name).Result.StatusCode);
                }
                finally
                {
                    // Switching the logo to "none" comes first, and then the uploaded file is
                    // removed from the site's assets folder four levels above the test binaries.
                    Action(browser, "configure/logo/save", "logo", "none");
                    File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "Solvalix.Gemini", "assets", "images", "logo", name));
                }
                // After clean-up, the layout must no longer reference any custom logo.
                Assert.DoesNotContain("assets/images/logo/", Body(browser.GetAsync("configure").Result));
            }
        }

        [Fact]
        public void A_translation_edited_is_in_force()
        {
            using (var browser = AdminBrowser())
            {
                // Takes the numeric id of the option whose text is English. The id builds both the
                // load request and the Translation_{id} property name.
                var language = Regex.Match(Page(browser, "System/Translations"), "<option value=\"(\\d+)\">English</option>").Groups[1].Value;
                // load-language answers the translation table as HTML. The InvalidCredentials row
                // must exist before it is edited.
                var table = (string)Action(browser, "configure/System/Translations/savedata", "action", "load-language", "language", language)["Result"];
                Assert.Contains("<td>InvalidCredentials</td>", table);

                try
                {
                    // saveproperty answers the value it stored, so an equal string shows the edit
                    // was accepted.
                    Assert.Equal("Wrong name or password (site test).", Text(browser, "configure/System/Translations/saveproperty", "id", "InvalidCredentials", "property", "Translation_" + language, "value", "Wrong name or password (site test)."));

                    // A fresh, signed-out client signs in with a wrong password and must see the
                    // edited message on the result page.
                    using (var visitor = Browser())
                    {
                        Assert.Contains("Wrong name or password (site test).", Body(SignIn(visitor, Admin, "not-" + AdminPassword)));
                    }
                }
                finally
                {
                    // Saving an empty value removes the override for this key.
                    Text(browser, "configure/System/Translations/saveproperty", "id", "InvalidCredentials", "property", "Translation_" + language, "value", "");
                    // The first edit made the override file of the installed language; it holds no text now
                    var overrides = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "Solvalix.Gemini", "App_Data", "languages", "en-us", "resource.override.xml");
                    // The file is deleted only when it holds no item entries, so overrides that
                    // something else may have made are kept.
                    if (File.Exists(overrides) && !File.ReadAllText(overrides).Contains("<item")) File.Delete(overrides);
                }
                using (var visitor = Browser())
                {
                    // With the override gone, the stock message must be back.
                    Assert.Contains("The user name or password is not correct.", Body(SignIn(visitor, Admin, "not-" + AdminPassword)));
                }
            }
        }

        [Fact]
        public void The_system_log_lists_the_error_of_a_filter_with_a_wrong_date()
        {
            using (var browser = AdminBrowser())
            {
                // The filter parses the dates as they come (SystemSystemLogModelBuilder.GetFilter): a wrong one fails the request
                var failed = Post(browser, "configure/System/SystemLog/editor", new Dictionary<string, string> { { "mode", "filter" }, { "Source", "-- All --" }, { "from-date", "not-a-date" }, { "to-date", "" }, { "keyword", "" } });
                Assert.NotEqual(HttpStatusCode.OK, failed.StatusCode);

                // The log page must still render its table after the failure.
                Assert.Contains("<table id=\"system-log\">", Page(browser, "System/SystemLog"));
                // The error is logged as the failed request ends, which may come after its answer
                var found = string.Empty;
                // Polls up to 10 times, sleeping 300 ms after each try that has not yet matched,
                // so the wait is about 3 seconds at most. The keyword narrows the log to entries
                // mentioning the editor URL.
                for (var i = 0; i < 10 && !found.Contains("configure/System/SystemLog/editor"); i++, System.Threading.Thread.Sleep(300))
                {
                    found = (string)Action(browser, "configure/System/SystemLog/editor", "mode", "filter", "Source", "-- All --", "from-date", "", "to-date", "", "keyword", "SystemLog/editor")["Result"]["Message"];
                }
                Assert.Contains("configure/System/SystemLog/editor", found);
            }
        }

        [Fact]
        public void An_alert_template_is_edited_and_its_preview_shown()
        {
            using (var browser = AdminBrowser())
            {
                // add answers "OK" and creates a template. Its id is then taken as the highest
                // editor link on the list page.
                Assert.Equal("OK", (string)Action(browser, "configure/System/AlertTemplates/add")["Result"]["Message"]);
                var id = LastId(Page(browser, "System/AlertTemplates"), "AlertTemplates/editor\\?id=(\\d+)");
                try
                {
                    // The editor for that id must render the content field.
                    Assert.Contains("name=\"content\"", (string)Json(browser.GetAsync("configure/System/AlertTemplates/editor?id=" + id).Result)["Result"]["Message"]);

                    // savedata answers a rendered preview. The content uses the @Model syntax, so
                    // only the literal "Created: " prefix and the subject are asserted, not the
                    // value filled in.
                    var preview = (string)Action(browser, "configure/System/AlertTemplates/savedata", "id", id.ToString(), "name", "Site test alert", "Type", "1",
                        "language", "0", "subject", "New item", "content", "Created: @Model.TheItem.Title")["Result"];

                    Assert.Contains("New item", preview);
                    Assert.Contains("Created: ", preview);
                    Assert.Contains("Site test alert", Page(browser, "System/AlertTemplates"));
                }
                finally
                {
                    // The template is deleted even when the preview checks failed.
                    Action(browser, "configure/System/AlertTemplates/delete?id=" + id);
                }
            }
        }

        [Fact]
        public void A_default_workspace_is_set_for_new_users()
        {
            using (var browser = AdminBrowser())
            using (var api = Api())
            {
                // Creates a navigation card for user 1 through the API, which gives a workspace id
                // to choose in the form.
                var card = Json(PostJson(api, "api/navigationcards", new JObject { { "Key", "STW" }, { "Title", "Site test workspace" }, { "UserId", 1 }, { "Url", "items" } }));
                var id = (int)card["Id"];
                try
                {
                    // The defaultws mode of AppNav savedata stores the workspace id as the default
                    // for new users.
                    Assert.True((bool)Action(browser, "configure/System/AppNav/savedata", "mode", "defaultws", "Workspace", id.ToString())["Success"]);

                    Assert.Equal(id, (int)Configuration(api)["DefaultWorkspaceId"]);
                    // The dropdown on the AppNav page must show the saved workspace as selected.
                    Assert.Contains("<option selected=\"selected\" value=\"" + id + "\">", Page(browser, "System/AppNav"));
                }
                finally
                {
                    // Saving 0 clears the default. The card is then deleted through the API.
                    Action(browser, "configure/System/AppNav/savedata", "mode", "defaultws", "Workspace", "0");
                    api.DeleteAsync("api/navigationcards/" + id).Wait();
                }
                // After the clear, the configuration holds null rather than 0.
                Assert.Equal(JTokenType.Null, Configuration(api)["DefaultWorkspaceId"].Type);
            }
        }

        [Fact]
        public void A_templated_content_is_made()
        {
            using (var browser = AdminBrowser())
            {
                // The add endpoint is a GET that answers the editor HTML, which must include the
                // Response field.
                Assert.Contains("name=\"Response\"", (string)Json(browser.GetAsync("configure/System/TemplatedContent/add").Result)["Result"]["Message"]);

                // Id "0" creates a record, and the answer's Result is the new id as a string. It
                // is used in the editor link and for the delete.
                var id = (string)Action(browser, "configure/System/TemplatedContent/savedata", "id", "0", "Name", "Site test answer", "Response", "Thank you, we look into it.", "Area", "4", "Group", "3")["Result"];
                try
                {
                    var page = Page(browser, "System/TemplatedContent");
                    // The list links to the editor with a capital "Id" query name, closed by a
                    // quote so that a longer id does not match.
                    Assert.Contains("TemplatedContent/editor?Id=" + id + "\"", page);
                    Assert.Contains("Site test answer", page);
                }
                finally
                {
                    // The new record is deleted even when the list checks failed.
                    Action(browser, "configure/System/TemplatedContent/delete?id=" + id);
                }
            }
        }

        /// <summary>Gives the administrator another e-mail address through the REST API; returns the one it had.</summary>
        private static string SetAdminEmail(HttpClient api, string email)
        {
            // Reads user 1 through the API, changes only Email on its BaseEntity, and PUTs the
            // whole object back. The old address is returned so a finally block can restore it.
            var admin = (JObject)Json(api.GetAsync("api/users/1").Result)["BaseEntity"];
            var before = (string)admin["Email"];
            admin["Email"] = email;
            api.PutAsync("api/users", new StringContent(admin.ToString(), Encoding.UTF8, "application/json")).Wait();
            return before;
        }

        [Fact]
        public void The_email_test_goes_to_the_local_smtp_server_and_a_wrong_port_gets_the_error()
        {
            using (var browser = AdminBrowser())
            using (var api = Api())
            {
                // The test message goes to the administrator's own address: one the local server delivers
                var email = SetAdminEmail(api, "mailtest@example.com");
                // The page is read before any save, so the finally block can restore the original
                // server and port and resend the stored password.
                var page = Page(browser, "System/Email");
                // Builds the Email form with only the server and port varying. The other fields
                // are fixed test values.
                string[] Form(string server, string port) => new[] { "SmtpServer", server, "SmtpPort", port, "AuthMode", "POP", "AuthenticationUsername", "",
                    "AuthenticationPassword", Value(page, "AuthenticationPassword"), "SslMode", "Auto", "EncodingType", "UTF8", "DisplayName", "Site tests", "From", "sitetests@example.com" };
                try
                {
                    // savedata answers the SMTP conversation log. The asserts check the
                    // connection, the recipient set above and the DATA command.
                    var log = (string)Action(browser, "configure/System/Email/savedata", Form("127.0.0.1", "2525"))["Result"];
                    Assert.Contains("Connected to smtp://127.0.0.1:2525", log);
                    Assert.Contains("RCPT TO:<mailtest@example.com>", log);
                    Assert.Contains("C: DATA", log);

                    // Nothing is expected to listen on 2599, so the save must answer with the
                    // connection error.
                    Assert.Contains("Connection refused", (string)Action(browser, "configure/System/Email/savedata", Form("127.0.0.1", "2599"))["Result"]);
                }
                finally
                {
                    // Restores the SMTP server and port from the page read before the test, and
                    // then the admin's e-mail address.
                    Action(browser, "configure/System/Email/savedata", Form(Value(page, "SmtpServer"), Value(page, "SmtpPort")));
                    SetAdminEmail(api, email);
                }
            }
        }

        [Fact]
        public void A_licence_key_signed_with_another_key_is_refused_and_the_site_stays_the_free_edition()
        {
            using (var browser = AdminBrowser())
            {
                // The add endpoint answers the licence form, which must include the licensekey
                // field.
                Assert.Contains("name=\"licensekey\"", (string)Json(browser.GetAsync("configure/System/Licensing/add").Result)["Result"]["Message"]);

                // Uses a licence that another test class builds with a fresh GUID. The out value
                // is not needed here.
                Assert.Equal("Invalid license key", (string)Action(browser, "configure/System/Licensing/savedata", "licensekey", Gemini.Tests.Web.LicenseTests.SignedLicence("Gemini", Guid.NewGuid().ToString(), out _))["Result"]);

                // A refused key must change nothing: the edition stays free and no keys are
                // listed.
                var page = Page(browser, "System/Licensing");
                Assert.Contains("Personal (free edition)", page);
                Assert.Contains("No licence keys.", page);
            }
        }

        [Fact]
        public void The_timer_page_lists_and_the_product_update_job_is_kicked_paused_and_resumed()
        {
            using (var browser = AdminBrowser())
            {
                // The timer list must render its table.
                Assert.Contains("<table id=\"timer-apps\">", Page(browser, "Apps/Timer"));
                // The error view of the job's editor must offer a link carrying errors=True.
                var errors = (string)Json(browser.GetAsync("configure/Apps/Timer/editor?error=1&id=" + ProductUpdateJob).Result)["Result"]["Message"];
                Assert.Contains("errors=True\"", errors); // its Clear clears the errors, not the debug messages

                // kick=1 must answer Success before the Enabled property is toggled.
                Assert.True((bool)Action(browser, "configure/Apps/Timer/editor?kick=1&id=" + ProductUpdateJob)["Success"]);
                try
                {
                    // Setting Enabled false answers "No" for display, while getproperty answers
                    // the stored boolean as "False".
                    Assert.Equal("No", Text(browser, "configure/Apps/Timer/saveproperty", "id", ProductUpdateJob, "property", "Enabled", "value", "false"));
                    Assert.Equal("False", Text(browser, "configure/Apps/Timer/getproperty", "id", ProductUpdateJob, "property", "Enabled"));
                }
                finally
                {
                    // Re-enabling is asserted inside finally, so a failed restore also fails the
                    // test.
                    Assert.Equal("Yes", Text(browser, "configure/Apps/Timer/saveproperty", "id", ProductUpdateJob, "property", "Enabled", "value", "true"));
                }
            }
        }

        [Fact]
        public void The_help_desk_set_up_is_saved_and_its_mailboxes_and_smtp_server_tested()
        {
            using (var browser = AdminBrowser())
            using (var api = Api())
            {
                // A unique code keeps this run's queue, expression, addresses and mailboxes apart
                // from others.
                var code = NewCode("HD");
                var project = CreateProject(api, code);
                // The ids start at 0, so the finally block deletes only what was actually created.
                int queue = 0, expression = 0, reply = 0, smtp = 0;
                var mailboxes = new List<int>();
                // The test message of an SMTP server without a user name goes out from the site's own sender address to
                // the administrator's, one the local server delivers
                UseLocalMail(browser);
                var email = SetAdminEmail(api, "mailtest@example.com");
                try
                {
                    // Each save is followed by reading the list, because these saves' answers are
                    // not used for the new id.
                    Action(browser, "configure/Breeze/Queue/savedata", "id", "0", "Name", "Queue " + code, "Description", "", "Color", "", "Active", "true", "Project", project.ToString());
                    queue = LastId(Page(browser, "Breeze/Queue"), "Queue/editor\\?Id=(\\d+)");
                    Action(browser, "configure/Breeze/MatchExpression/savedata", "id", "0", "Name", "Reply prefix " + code, "Expression", "^RE:\\s*", "ReplaceValue", "");
                    expression = LastId(Page(browser, "Breeze/MatchExpression"), "MatchExpression/editor\\?Id=(\\d+)");
                    Action(browser, "configure/Breeze/ReplyAddresses/savedata", "id", "0", "Email", code.ToLowerInvariant() + "@example.com", "Project", project.ToString());
                    reply = LastId(Page(browser, "Breeze/ReplyAddresses"), "ReplyAddresses/editor\\?Id=(\\d+)");
                    Assert.Contains(code.ToLowerInvariant() + "@example.com", Page(browser, "Breeze/ReplyAddresses"));

                    // An empty answer: the test message went out through the local SMTP server; the answer names the server's id
                    var saved = Action(browser, "configure/Breeze/SmtpServer/savedata", "id", "0", "Name", "SMTP " + code, "Server", "127.0.0.1", "ServerPort", "2525",
                        "Username", "", "Password", "", "AuthMode", "None", "EncodingType", "UTF8", "SslMode", "Auto")["Result"];
                    // An empty message means the test mail went out. The new server id comes back
                    // in the same answer.
                    Assert.Equal("", (string)saved["Message"]);
                    smtp = (int)saved["Id"];

                    // Builds a mailbox form linked to the queue, SMTP server and subject
                    // expression made above. ImapFolder is "INBOX" only for IMAP and empty for
                    // POP3.
                    string[] Mailbox(string id, string name, string type, string port, string password) => new[] { "id", id, "Name", name, "MailboxType", type,
                        "Server", "127.0.0.1", "ServerPort", port, "Username", "mailtest", "Password", password, "AuthMode", "AUTO", "SslMode", "Auto", "ImapFolder", type == "IMAP" ? "INBOX" : "",
                        "EmailAddress", "mailtest@example.com", "Domain", "", "ExchangeVersion", "Exchange2013", "Queue", queue.ToString(), "Project", "0", "IssueType", "0",
                        "SmtpServer", smtp.ToString(), "AlertTemplate", "0", "SubjectLikeExpressions", expression.ToString() };

                    // POP3 on port 1110 with the right password must connect.
                    saved = Action(browser, "configure/Breeze/Mailbox/savedata", Mailbox("0", "POP3 " + code, "POP3", "1110", "mailtest"))["Result"];
                    Assert.Equal("Connected OK", (string)saved["Message"]);
                    mailboxes.Add((int)saved["Id"]);

                    // A wrong password: the test's own error; saved again with the id answered and the right one, the same mailbox connects
                    saved = Action(browser, "configure/Breeze/Mailbox/savedata", Mailbox("0", "IMAP " + code, "IMAP", "1143", "wrong"))["Result"];
                    Assert.Equal("Authentication failed.", (string)saved["Message"]);
                    // Saving with a wrong password still stores the mailbox and answers its id.
                    // That id is recorded so it is cleaned up.
                    mailboxes.Add((int)saved["Id"]);
                    Assert.Equal("Connected OK", (string)Action(browser, "configure/Breeze/Mailbox/savedata", Mailbox((string)saved["Id"], "IMAP " + code, "IMAP", "1143", "mailtest"))["Result"]["Message"]);

                    var page = Page(browser, "Breeze/Mailbox");
                    Assert.Contains("POP3 " + code, page);
                    Assert.Single(Regex.Matches(page, "IMAP " + code));
                    // Asking to delete a queue that mailboxes point at warns that they will be
                    // deleted too.
                    Assert.Contains("mailboxes will also be deleted", (string)Json(browser.GetAsync("configure/Breeze/Queue/deletemessage?id=" + queue).Result)["Result"]);
                }
                finally
                {
                    // Mail settings and the admin address are restored first. Then records are
                    // deleted with those that point at others first: mailboxes, SMTP server, reply
                    // address, expression, queue, and the project last.
                    UseLocalMail(browser, false);
                    SetAdminEmail(api, email);
                    mailboxes.ForEach(id => Action(browser, "configure/Breeze/Mailbox/delete?id=" + id));
                    if (smtp > 0) Action(browser, "configure/Breeze/SmtpServer/delete?id=" + smtp);
                    if (reply > 0) Action(browser, "configure/Breeze/ReplyAddresses/delete?id=" + reply);
                    if (expression > 0) Action(browser, "configure/Breeze/MatchExpression/delete?id=" + expression);
                    if (queue > 0) Action(browser, "configure/Breeze/Queue/delete?id=" + queue);
                    DeleteProject(api, project);
                }
            }
        }

        [Fact]
        public void A_signed_in_user_who_is_not_an_administrator_gets_no_error_log()
        {
            using (var api = Api())
            {
                // A unique user name avoids clashes with users left from other runs.
                var username = NewCode("errlog");
                var id = CreateUser(api, username, "Pass-" + username, username + "@example.com");
                try
                {
                    using (var browser = Browser())
                    {
                        // A successful sign-in is one that does not end on the login page.
                        Assert.NotEqual("/account/login", PathOf(SignIn(browser, username, "Pass-" + username)));

                        var log = browser.GetAsync("errors.axd").Result;
                        // A signed-in user who is not an administrator must be sent elsewhere
                        // instead of landing on errors.axd.
                        Assert.NotEqual("/errors.axd", PathOf(log));
                    }
                    using (var admin = AdminBrowser())
                    {
                        // The admin reaches errors.axd itself, which shows the check above is
                        // about rights and not a missing page.
                        Assert.Equal("/errors.axd", PathOf(admin.GetAsync("errors.axd").Result));
                    }
                }
                finally
                {
                    DeleteUser(api, id);
                }
            }
        }
    }
}
