/*
 * Commits through the hook with its URL pointed either at a listener that answers a single user
 * lookup or at a port where nothing listens. Each test checks the exit code and the error text,
 * and checks that the repository stays at revision 0.
 */
using System;
using System.Net;
using System.Text;
using Xunit;

namespace Gemini.Tests.Hook
{
    /// <summary>
    /// The hook's checks before a commit that need no Gemini site.
    /// </summary>
    public class PreCommitTests : HookTest
    {
        [Fact]
        public void CommitWhoseMessageNamesNoItemIsRefused()
        {
            // Before any check the hook asks the server who its user is; this listener answers that alone.
            int port = FreePort();
            // The hook's URL and the listener's prefix use the same free port. An HttpListener
            // prefix must end with a slash.
            SetGeminiUrl("http://127.0.0.1:" + port);
            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                // Only one request is accepted. BeginGetContext is called once and AnswerWhoAmI
                // does not call it again, so a second request would get no answer.
                server.BeginGetContext(AnswerWhoAmI, server);

                Result commit = Commit("tidied up");

                Assert.NotEqual(0, commit.ExitCode);
                Assert.Contains("No Gemini Issue ID entered. Commit failed, ending.", commit.Error);
            }
            // Checked after the listener is disposed. Revision 0 shows that the refused commit
            // never reached the repository.
            Assert.Equal("0", Youngest());
        }

        [Fact]
        public void CommitIsRefusedWhenTheServerCannotBeReached()
        {
            // Nothing listens on this port. The message names an item (GEM:1), so the expected
            // refusal is the API failure text rather than the missing-ID text.
            SetGeminiUrl("http://127.0.0.1:" + FreePort());

            Result commit = Commit("GEM:1 fixed");

            Assert.NotEqual(0, commit.ExitCode);
            Assert.Contains("Gemini API failure, most likely due to an incorrect Gemini URL.", commit.Error);
            Assert.Equal("0", Youngest());
        }

        private static void AnswerWhoAmI(IAsyncResult ar)
        {
            HttpListenerContext context = ((HttpListener)ar.AsyncState).EndGetContext(ar);
            // Only the lookup of the user admin gets an answer: a minimal XML user record with id
            // 1. Any other path gets 404.
            if (context.Request.Url.AbsolutePath == "/api/users.ashx/users/username/admin")
            {
                byte[] user = Encoding.UTF8.GetBytes("<UserEN><UserID>1</UserID><UserName>admin</UserName></UserEN>");
                context.Response.ContentType = "text/xml";
                context.Response.OutputStream.Write(user, 0, user.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            // Closing the response sends it, with the body or the 404, and ends the request.
            context.Response.Close();
        }
    }
}
