using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using SolvaLix.Gemini.Commons.Entity;

namespace SolvaLix.Gemini.SourceControl.TSVN
{
    static class Utilities
    {
        /// <summary>
        /// Parses the check-in comment looking for the Issue ID which is
        /// in the format "GEM:[digits]". The check-in comment may contain
        /// other text as well such as why there is a check-in or some review
        /// comments.
        /// </summary>
        /// <param name="checkinComment">Check-in comment entered by the developer</param>
        /// <returns>An array of IssueID numbers (could be 0) entered in the check-in comment</returns>
        internal static int[] ParseCheckinCommentForIssueIDs(string checkinComment)
        {
            // Case-insensitive, so "gem:12" counts; digit runs beyond int range make
            // Convert.ToInt32 throw. Duplicates stay, so "GEM:5 GEM:5" yields two entries.
            Regex reg = new Regex("GEM:(?<issueid>[0-9]+)", RegexOptions.IgnoreCase);
            MatchCollection matches = reg.Matches(checkinComment);

            int[] issueIDs = new int[matches.Count];

            for (int i = 0; i < matches.Count; ++i)
                issueIDs[i] = Convert.ToInt32(matches[i].Groups["issueid"].Value);

            return issueIDs;
        }

        /// <summary>
        /// Parses the check-in comment looking for the Issue ID which is
        /// in the format "GEM:[digits]". The check-in comment may contain
        /// other text as well such as why there is a check-in or some review
        /// comments.
        /// </summary>
        /// <param name="checkinComment">Check-in comment entered by the developer</param>
        /// <returns>An array of IssueID numbers (could be 0) entered in the check-in comment</returns>
        internal static int[] ParseCheckinCommentForIssueID(string checkinComment)
        {
            //NOTE: the name is a bit dodge - case correct is 'parseCheckinCommentForIssueIDs because an 
            //      issue can have more than one issue id associated with it.

            Regex reg = new Regex("GEM:(?<issueid>[0-9]+)", RegexOptions.IgnoreCase);
            MatchCollection matches = reg.Matches(checkinComment);

            int[] issueIDs = new int[matches.Count];

            for (int i = 0; i < matches.Count; ++i)
                issueIDs[i] = Convert.ToInt32(matches[i].Groups["issueid"].Value);

            return issueIDs;
        }

        /// <summary>
        /// Each entry is encoded separately and joined with &lt;br/&gt;; an empty list gives an
        /// empty string.
        /// </summary>
        public static string GetFormattedHtmlFileList(List<CommittedFileEN> files)
        {
            string list = "";
            foreach (CommittedFileEN file in files)
            {
                list += WebUtility.HtmlEncode(file.GetFormattedString);
                list += "<br/>";
            }
            return list;
        }
    }
}
