/*
 * Runs after a commit: reads the commit message file, extracts every GEM:number reference, asks
 * svn for the revision's author, changed files and repository root, and fills the
 * revisionLogTemplate.txt template beside the executable. The filled text is posted as a comment
 * to each referenced Gemini issue, and each changed file is recorded against each issue, each step
 * gated by its own settings flag. It needs Program.GeminiServiceManager to be constructed first.
 * Every return path yields 0, so failures are only traced.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using SolvaLix.Gemini.Commons.Entity;
using SolvaLix.Gemini.Logging;
using SolvaLix.Gemini.SourceControl.TSVN.Properties;
using System.Text;
using System.Collections.Generic;

namespace SolvaLix.Gemini.SourceControl.TSVN
{
    class PostCommitHandler
    {
        /// <summary>
        /// Handles a post-commit, which is a commit confirmed to have succeeded and
        /// no longer revertible.
        /// </summary>
        internal int Handle(int revisionNumber, string messageFile, string svnLocalRoot)
        {
            try
            {
                // A trailing separator is appended because the template name below is concatenated
                // directly onto this directory.
                string ourDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar;

                // Parse the comment to find the Gemini Issue ID
                string commitComment = File.ReadAllText(messageFile);
                // Matching is case-insensitive and keeps duplicates, so "GEM:12 gem:12" yields
                // {12, 12} and issue 12 is processed twice.
                int[] issueIDs = Utilities.ParseCheckinCommentForIssueIDs(commitComment);
                if (issueIDs.Length <= 0)  //ignore if no issue ID in commit comment
                {
                    DiagnosticsManager.TraceMessage("No Gemini Issue ID\'s were specified in the check-in comment, so no Gemini issue could be linked to this revision. Aborting.");
                    DiagnosticsManager.TraceMessage("Comment: " + commitComment);
                    return 0; //not the end of the world
                }

                foreach (int issueID in issueIDs)
                {
                    DiagnosticsManager.TraceMessage("Issue ID: " + issueID);
                }

                DiagnosticsManager.TraceMessage("Commit Comment: " + commitComment);
                DiagnosticsManager.TraceMessage("Gemini User ID: " + Program.GeminiServiceManager.UsersService.WhoAmI().UserName);

                string checkinTemplate = string.Empty;
                string templateFile = ourDir + "revisionLogTemplate.txt";
                // Without the template nothing is posted or linked, not even file links, because
                // this return comes before the svn calls.
                if (!File.Exists(templateFile))
                {
                    DiagnosticsManager.TraceMessage("Template file \'revisionLogTemplate.txt\' not found. Aborting");
                    return 0;
                }
                checkinTemplate = File.ReadAllText(templateFile);

                // extra call to svn log, as required
                string author;
                // Runs svn log for this revision against the working copy root. Empty svn output
                // throws, which ends in the catch below.
                List<CommittedFileEN> checkinFiles = SvnCaller.GetCommittedFilesCollection(svnLocalRoot, revisionNumber, out author);
                string formattedFilesList = string.Empty;
                foreach (CommittedFileEN file in checkinFiles)
                {
                    // This plain list with \r\n breaks is only traced; the template gets the HTML
                    // list from Utilities instead.
                    formattedFilesList += file.GetFormattedString + "\r\n";
                }

                string repository = SvnCaller.GetRepositoryPath(svnLocalRoot);

                DiagnosticsManager.TraceMessage("SVN check-in Author: " + author);
                DiagnosticsManager.TraceMessage("SVN check-in Repository Path: " + repository);
                DiagnosticsManager.TraceMessage("SVN check-in Revision Number: " + revisionNumber);
                DiagnosticsManager.TraceMessage("SVN check-in Committed Files: " + formattedFilesList);

                // Add the comment and link to bug file to the bug

                // now finally build up the comment template
                StringBuilder logCommentTemplate = new StringBuilder(checkinTemplate);
                // Placeholders are replaced literally, in this order. Author, comment and
                // repository are HTML-encoded here, while file entries are encoded one by one
                // inside GetFormattedHtmlFileList.
                logCommentTemplate = logCommentTemplate.Replace("$AUTHOR", WebUtility.HtmlEncode(author));
                if (checkinFiles.Count > 0)
                {
                    logCommentTemplate = logCommentTemplate.Replace("$FILES", Utilities.GetFormattedHtmlFileList(checkinFiles));
                }
                else
                {
                    logCommentTemplate = logCommentTemplate.Replace("$FILES", "?No files committed?");
                }
                // Encoding runs before the break replacement so the inserted tags stay unescaped,
                // e.g. "a<b\r\nc" becomes "a&lt;b<br/>c".
                logCommentTemplate = logCommentTemplate.Replace("$CHECKINCOMMENT", WebUtility.HtmlEncode(commitComment).Replace("\r\n", "<br/>"));
                logCommentTemplate = logCommentTemplate.Replace("$REVISION",revisionNumber.ToString());
                logCommentTemplate = logCommentTemplate.Replace("$REPOSITORY", WebUtility.HtmlEncode(repository));

                IssueCommentEN comment = new IssueCommentEN();
                SourceControlEN sourceControl = new SourceControlEN();
                comment.ProjectID = 0;//default value - we need this in the case of updating the source control files and is valid as it gets ignored in that method call
                // The comment is attributed to the account the service manager logged in with, not
                // to the svn author.
                comment.UserID = Program.GeminiServiceManager.UsersService.WhoAmI().UserID;
                comment.Comment = logCommentTemplate.ToString();
                comment.DateCreated = DateTime.Now;

                foreach (int issueID in issueIDs)
                {
                    if (Settings.Default.AddIssueComment)
                    {
                        comment.IssueID = issueID;
                        // Each issue is fetched for its project ID. If GetIssue throws, the
                        // remaining comments and links are skipped and the exception is swallowed
                        // below.
                        comment.ProjectID = Program.GeminiServiceManager.IssuesService.GetIssue(issueID).ProjectID;
                        Program.GeminiServiceManager.IssuesService.CreateComment(issueID, comment);
                    }

                    if (Settings.Default.AddIssueSourceCodeFileLink)
                    {
                        foreach (CommittedFileEN file in checkinFiles)
                        {
                            // A new entity per file and issue, so 3 files and 2 issues give 6
                            // CreateSourceControlFile calls.
                            sourceControl = new SourceControlEN();
                            sourceControl.DateCreated = DateTime.Now;
                            sourceControl.SourceControlRepository = repository;
                            sourceControl.IssueID = issueID;
                            sourceControl.FileName = file.FileName;
                            sourceControl.FilePath = file.FilePath;
                            Program.GeminiServiceManager.IssuesService.CreateSourceControlFile(issueID, sourceControl);
                        }
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                DiagnosticsManager.TraceException("Gemini PostCommitHandler.Handle", ex);
                // Exceptions from file reads, svn or the Gemini service are traced and then
                // reported as success.
                return 0; //fail silently
            }
        }
    }
}
