/*
 * Base for the Subversion hook tests. Each instance builds its own temporary folder holding a new
 * repository, a working copy with a.txt added but not committed, and a copy of the built hook.
 * Tests point the hook's GeminiURL setting at a server on a free port, commit through a script,
 * and check the resulting revision. Run starts every command with GEMINI_SVN_HOOK set to the
 * copied hook. Dispose deletes the whole folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;

namespace Gemini.Tests.Hook
{
    /// <summary>
    /// What the hook tests share: a repository made with svnadmin, a working copy of it with a.txt added,
    /// and a copy of the hook (005) as the solution built it, whose settings each test points at its server.
    /// Commits go through stubs/svn-commit-with-hook, which runs the hook with mono.
    /// </summary>
    public abstract class HookTest : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance, so concurrent or repeated tests never share a folder.
        /// </summary>
        protected readonly string root = Path.Combine(Path.GetTempPath(), "gemini-hook-" + Guid.NewGuid().ToString("N"));
        protected readonly string repoRoot;
        protected readonly string configuration;
        protected readonly string hookExe;

        protected HookTest()
        {
            repoRoot = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder to the folder that holds Gemini.sln.
            while (!File.Exists(Path.Combine(repoRoot, "Gemini.sln")))
                repoRoot = Path.GetDirectoryName(repoRoot.TrimEnd('/'));

            // The hook as built by the solution, copied so that its settings can point at this test's server
            configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            // For example, ".../SolvaLix.Gemini.SourceControl.TSVN/bin/Debug/net48" when the tests
            // themselves run from a Debug build.
            string built = Path.Combine(repoRoot, "SolvaLix.Gemini.SourceControl.TSVN", "bin", configuration, "net48");
            Directory.CreateDirectory(Path.Combine(root, "hook"));
            // Only files directly in the build folder are copied; subfolders are not.
            foreach (string file in Directory.GetFiles(built))
                File.Copy(file, Path.Combine(root, "hook", Path.GetFileName(file)));
            hookExe = Path.Combine(root, "hook", "SolvaLix.Gemini.SourceControl.TSVN.exe");

            Run("svnadmin", "create", Path.Combine(root, "repo"));
            Run("svn", "checkout", "-q", "file://" + Path.Combine(root, "repo"), Path.Combine(root, "wc"));
            File.WriteAllText(Path.Combine(root, "wc", "a.txt"), "a");
            // a.txt is only added, so the first Commit has something to commit.
            Run("svn", "add", "-q", Path.Combine(root, "wc", "a.txt"));
        }

        public virtual void Dispose()
        {
            // Recursive delete, which removes the repository, the working copy and the hook copy
            // together.
            Directory.Delete(root, true);
        }

        protected Result Commit(string message)
        {
            // The script receives the working copy and the message. It finds the hook through the
            // environment variable that Run sets.
            return Run(Path.Combine(repoRoot, "stubs", "svn-commit-with-hook"), Path.Combine(root, "wc"), message);
        }

        protected string Youngest()
        {
            // svnlook prints the newest revision number with a trailing newline, which Trim
            // removes. For example, "1" after one successful commit.
            return Run("svnlook", "youngest", Path.Combine(root, "repo")).Output.Trim();
        }

        protected void SetGeminiUrl(string url)
        {
            string config = hookExe + ".config";
            XDocument settings = XDocument.Load(config);
            // Single throws unless exactly one setting is named GeminiURL. The change is written
            // back to the copy's .config file, which the hook reads when it runs.
            settings.Descendants("setting").Single(s => (string)s.Attribute("name") == "GeminiURL").Element("value").Value = url;
            settings.Save(config);
        }

        protected static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped so that the test's
            // server can bind to that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        protected Result Run(string program, params string[] args)
        {
            // Each argument is wrapped in double quotes, so paths with spaces stay one argument.
            ProcessStartInfo start = new ProcessStartInfo(program, string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["GEMINI_SVN_HOOK"] = hookExe;
            using (Process process = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read to its end.
                // This way neither pipe can fill up and block the child process.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // ExitCode is read only after WaitForExit, when the process has ended.
                return new Result { ExitCode = process.ExitCode, Output = output, Error = error.Result };
            }
        }

        protected class Result
        {
            public int ExitCode;
            public string Output;
            public string Error;
        }
    }
}
