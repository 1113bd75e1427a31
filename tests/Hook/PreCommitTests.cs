using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Gemini.Tests.Hook
{
    /// <summary>
    /// The Subversion hook (005) run with mono by stubs/svn-commit-with-hook against a repository made
    /// with svnadmin and a working copy of it.
    /// </summary>
    public class PreCommitTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "gemini-hook-" + Guid.NewGuid().ToString("N"));
        private readonly string repoRoot;
        private readonly string hookExe;

        public PreCommitTests()
        {
            repoRoot = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repoRoot, "Gemini.sln")))
                repoRoot = Path.GetDirectoryName(repoRoot.TrimEnd('/'));

            // The hook as built by the solution, copied so that its settings can point at this test's server
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            string built = Path.Combine(repoRoot, "005_SolvaLixGeminiSourceControlTSVN", "bin", configuration, "net48");
            Directory.CreateDirectory(Path.Combine(root, "hook"));
            foreach (string file in Directory.GetFiles(built))
                File.Copy(file, Path.Combine(root, "hook", Path.GetFileName(file)));
            hookExe = Path.Combine(root, "hook", "SolvaLix.Gemini.SourceControl.TSVN.exe");

            Run("svnadmin", "create", Path.Combine(root, "repo"));
            Run("svn", "checkout", "-q", "file://" + Path.Combine(root, "repo"), Path.Combine(root, "wc"));
            File.WriteAllText(Path.Combine(root, "wc", "a.txt"), "a");
            Run("svn", "add", "-q", Path.Combine(root, "wc", "a.txt"));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void CommitWhoseMessageNamesNoItemIsRefused()
        {
            // Before any check the hook asks the server who its user is; this listener answers that alone.
            int port = FreePort();
            SetGeminiUrl("http://127.0.0.1:" + port);
            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                server.BeginGetContext(AnswerWhoAmI, server);

                Result commit = Run(Path.Combine(repoRoot, "stubs", "svn-commit-with-hook"), Path.Combine(root, "wc"), "tidied up");

                Assert.NotEqual(0, commit.ExitCode);
                Assert.Contains("No Gemini Issue ID entered. Commit failed, ending.", commit.Error);
            }
            Assert.Equal("0", Run("svnlook", "youngest", Path.Combine(root, "repo")).Output.Trim());
        }

        [Fact]
        public void CommitIsRefusedWhenTheServerCannotBeReached()
        {
            SetGeminiUrl("http://127.0.0.1:" + FreePort());

            Result commit = Run(Path.Combine(repoRoot, "stubs", "svn-commit-with-hook"), Path.Combine(root, "wc"), "GEM:1 fixed");

            Assert.NotEqual(0, commit.ExitCode);
            Assert.Contains("Gemini API failure, most likely due to an incorrect Gemini URL.", commit.Error);
            Assert.Equal("0", Run("svnlook", "youngest", Path.Combine(root, "repo")).Output.Trim());
        }

        private static void AnswerWhoAmI(IAsyncResult ar)
        {
            HttpListenerContext context = ((HttpListener)ar.AsyncState).EndGetContext(ar);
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
            context.Response.Close();
        }

        private void SetGeminiUrl(string url)
        {
            string config = hookExe + ".config";
            XDocument settings = XDocument.Load(config);
            settings.Descendants("setting").Single(s => (string)s.Attribute("name") == "GeminiURL").Element("value").Value = url;
            settings.Save(config);
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private Result Run(string program, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["GEMINI_SVN_HOOK"] = hookExe;
            using (Process process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return new Result { ExitCode = process.ExitCode, Output = output, Error = error.Result };
            }
        }

        private class Result
        {
            public int ExitCode;
            public string Output;
            public string Error;
        }
    }
}
