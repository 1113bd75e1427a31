using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using SolvaLix.Gemini.Commons.Entity;
using SolvaLix.Gemini.Logging;
using SolvaLix.Gemini.SourceControl.TSVN.Properties;

namespace SolvaLix.Gemini.SourceControl.TSVN
{
    /// <summary>
    /// Exit code 1 with text on stderr makes the client refuse the commit and show that text.
    /// </summary>
    class PreCommitHandler
    {
        /// <summary>
        /// Handle the pre-commit so that during check-in things like 
        /// requirement to enter issue ID number or comment can be enforced
        /// </summary>

        internal int Handle(string messageFile)
        {
            DiagnosticsManager.TraceMessage("PreCommitHandler.Handle Started.");
            DiagnosticsManager.TraceMessage("Message File: " + messageFile);

            // With checks disabled every commit is allowed without reading the message.
            if (!Settings.Default.PerformPreCommitChecks)
                return 0;

            //Because svn calls back with a file...
            string commitComment = File.ReadAllText(messageFile);
            commitComment = commitComment.Trim(); // strip out new lines etc or were getting "/r/n2835" to represent enter in the issue id
            int[] issueIDs = Utilities.ParseCheckinCommentForIssueIDs(commitComment);
            if (issueIDs.Length <= 0)
            {
                DiagnosticsManager.TraceMessage("No Gemini Issue IDs were specified in the check-in comment.");
                DiagnosticsManager.TraceMessage("Comment: " + commitComment);
                if (Settings.Default.RequireIssueID)
                {
                    DiagnosticsManager.TraceMessage("Config setting prohibits commit. Exiting with error");
                    //This means that subversion will NOT check-in the code
                    Console.Error.WriteLine("No Gemini Issue ID entered. Commit failed, ending.");
                    return 1; // this triggers the error message dialog
                }
                else
                {
                    DiagnosticsManager.TraceMessage("Config setting permits commit without IssueID, continuing");
                    return 0;
                }
            }

            List<int> invalidIssueIds = new List<int>();

            // Every cited ID is checked so the error message lists all unknown ones together, e.g.
            // "Unknown Issue ID: 12, 40. Commit Failed, ending."
            foreach (int issueID in issueIDs)
            {
                IssueEN issue = GetIssue(issueID);

                if (issue == null)
                {
                    invalidIssueIds.Add(issueID);
                }
            }

            if (invalidIssueIds.Count > 0)
            {
                StringBuilder errorString = new StringBuilder("Unknown Issue ID: ");
                for (int i = 0; i < invalidIssueIds.Count; i++)
                {
                    if (i > 0)
                    {
                        errorString.Append(", ");
                    }
                    errorString.Append(invalidIssueIds[i]);
                }
                errorString.Append(". Commit Failed, ending.");

                DiagnosticsManager.TraceMessage(errorString.ToString());
                Console.Error.WriteLine(errorString.ToString());

                return 1; // this triggers the error message dialog
            }

            //See if we are configured to enforce the entering of a source control comment as well
            if (Settings.Default.RequireComment)
            {
                // We need to remove the Issue ID we've found, so that we can search for additional text.
                string tempComment = commitComment;

                // Remove the existing Source Control check-in comment markup
                tempComment = Regex.Replace(tempComment, @"GEM\:\d+", "");

                // Removed any spaces or new lines.
                tempComment = Regex.Replace(tempComment, @"\s*", "");

                // If there is anything left over, we can continue, otherwise, end.
                if (tempComment.Trim() == "")
                {
                    // A message containing only GEM:n markers and whitespace counts as empty; the
                    // marker removal here is case-sensitive, unlike ID parsing.
                    DiagnosticsManager.TraceMessage("Configured to require comments for Gemini Issue ID, empty comment.");
                    Console.Error.WriteLine("You must supply a comment when committing for a Gemini Issue. Commit failed, ending.");
                    return 1; // this triggers the error message dialog
                }
            }

            DiagnosticsManager.TraceMessage("PreCommitHandler.Handle Finished.");

            //Enforcement of any items has passed, so allow to continue
            return 0;
        }

        /// <summary>
        /// Any lookup error, network failure included, returns null, so the issue is reported as
        /// unknown and the commit is blocked.
        /// </summary>
        private IssueEN GetIssue(int issueID)
        {
            DiagnosticsManager.TraceMessage("GetIssue...");
            IssueEN issue = null;
            try
            {
                issue = Program.GeminiServiceManager.IssuesService.GetIssue(issueID);
            }
            catch (Exception exception)
            {
                DiagnosticsManager.TraceException("GetIssue", exception);
            }
            DiagnosticsManager.TraceMessage("GetIssue done.");
            return issue;
        }
    }
}
