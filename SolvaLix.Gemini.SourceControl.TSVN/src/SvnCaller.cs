using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using SolvaLix.Gemini.Logging;

namespace SolvaLix.Gemini.SourceControl.TSVN
{
    /// <summary>
    /// Wraps the svn command-line client (svn on the PATH) and parses its plain-text output by line
    /// position.
    /// </summary>
    static class SvnCaller
    {
        static string ourDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Gets a structured list of all files that were committed in a given revision
        /// </summary>
        /// <param name="localSvnRoot">The local location of the trunk of this subversion repository</param>
        /// <param name="revisionNumber">The revision that we are investigating</param>
        /// <param name="author">Subversion user that made this commit</param>
        /// <returns>An array with one entry per modified file in the revision</returns>
        internal static List<CommittedFileEN> GetCommittedFilesCollection(string localSvnRoot, int revisionNumber, out string author)
        {
            List<CommittedFileEN> files = new List<CommittedFileEN>();

            // Expected output: line 0 is a dashed separator, line 1 "rN | author | date | lines",
            // line 2 "Changed paths:", then one indented path per line until a blank line.
            string output = CallSvn(string.Format("log --incremental -v -r {0} {1}", revisionNumber, QuoteArgument(localSvnRoot))); // put it all on one line
            if (output == "")
                throw new ApplicationException("SVN failed to get log of commit. Check your SVN configuration (config).");
            // Line breaks are collapsed to one separator character so the split gives one entry per
            // line; any literal '?' in the log splits lines too.
            output = output.Replace(Environment.NewLine, "?");

            var entries = output.Split("?".ToCharArray());
            var authorLine = entries[1].Split("|".ToCharArray());
            // Field 1 of the header line is the author; an unexpected header throws an index
            // error.
            author = authorLine[1].Trim();

            // Starts at 3 to skip separator, header and "Changed paths:"; the blank line before
            // the message ends the list.
            for (int i = 3; i < entries.Length; i++)
            {
                var s = entries[i].Trim();
                if (s.Length == 0)
                    break;
                var mods = "";
                var props ="";
                var action = "";
                if (s.Length >= 3)
                {
                    // First column is the item action, second the property action; the path starts
                    // at column 2.
                    mods = s.Substring(0, 1).ToUpperInvariant();
                    props = s.Substring(1, 1).ToUpperInvariant();
                    s = s.Substring(2).Trim();
                    // A copied or renamed item ends with " (from source:rev)", which is not part of the path.
                    int fromIndex = s.LastIndexOf(" (from ");
                    if (fromIndex >= 0 && s.EndsWith(")"))
                        s = s.Substring(0, fromIndex).Trim();
                    var sections = s.Split("/".ToCharArray());
                    string filename, path;
                    // Paths are repository-absolute, so sections[0] is empty and sections[1] is
                    // the first folder; "/trunk/a/b.cs" gives path "/trunk/a", filename "b.cs".
                    if (sections.Length < 2)
                    {
                        filename = "?error?";
                        path = "?error?";
                        DiagnosticsManager.TraceMessage("No \'/\' in committed file path: \"" + s + "\"");
                    }
                    else if (sections[1] == "")
                    {
                        filename = "";
                        path = "/";
                    }
                    else
                    {
                        filename = sections[sections.Length - 1];
                        path = "";
                        for (int j = 1; j < sections.Length - 1; j++)
                            path = path + "/" + sections[j];
                    }

                    switch (mods)
                    {
                        case "A":
                            action = "Added";
                            break;
                        case "D":
                            action = "Deleted";
                            break;
                        case "M":
                            action = "Modified";
                            break;
                        case "R":
                            action = "Replaced";
                            break;
                    }
                    if (props != "")
                    {
                        if (mods != "")
                        {
                            mods = mods + ", prop(s) ";
                        }
                        else
                        {
                            mods = "Prop(s) ";
                        }
                    }
                    // When a property column letter matches, it overwrites the action set from the
                    // item column.
                    switch (props)
                    {
                        case "A":
                            action = "added";
                            break;
                        case "D":
                            action = "deleted";
                            break;
                        case "M":
                            action = "modified";
                            break;
                        case "R":
                            action = "replaced";
                            break;
                    }

                    files.Add(new CommittedFileEN(path, filename, action, s));
                }
                if (files.Count == 0)
                {
                    DiagnosticsManager.TraceMessage("Empty committed file data?");
                }
            }

            return files;
        }

        internal static string GetRepositoryPath(string localSvnRoot)
        {
            string output = CallSvn("info " + QuoteArgument(localSvnRoot));
            output = output.Replace(Environment.NewLine, "?");
            var info = output.Split("?".ToCharArray());
            // Takes the "Repository Root:" line of svn info from character 16 on, past its label.
            var repo = Array.Find(info, line => line.StartsWith("Repository Root:")).Substring(16).Trim();
            return repo;
        }

        /// <summary>
        /// Wraps a value in quotes so that it reaches svn as a single argument
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
                return "\"\"";
            // Backslashes before a quote are doubled and the quote escaped, following the Windows
            // command-line parsing rules.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote added next.
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Method to call SVN with given parameters
        /// </summary>
        /// <param name="argument">The list of options we want to pass to SVN</param>
        /// <returns>Whatever the svn call printed out to the output</returns>
        private static string CallSvn(string argument)
        {
            Process proc = new Process();
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.FileName = "svn";
            proc.StartInfo.WorkingDirectory = ourDir;
            proc.StartInfo.Arguments = argument;

            proc.Start();
            // Output is read fully before WaitForExit so a full pipe buffer cannot stall the
            // child; only stdout is redirected.
            string output = proc.StandardOutput.ReadToEnd();
            if (output != null)
            {
                //to handle output with at least one linefeed
                output = output.TrimEnd();
            }
            proc.WaitForExit();

            return output;
        }
    }
}
