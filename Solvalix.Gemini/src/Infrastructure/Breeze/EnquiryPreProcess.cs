/*
 * Pre-processes an enquiry before it is saved. It fills in the issue key and id the enquiry should
 * attach to, filters and rewrites email bodies, and decides whether to abort. Email enquiries
 * first look for an earlier enquiry sharing one of their message ids, then fall back to a
 * bracketed key in the subject line. After that, mailbox rules filter on the subject and replace
 * or truncate body text, the HTML is cleaned, and the result is written back as the enquiry data.
 * SMS, phone and website enquiries only look for a bracketed key in their message or title.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Contracts.Breeze;
using System;
using System.Text.RegularExpressions;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Foundation.Data;
using System.Linq;
using HtmlAgilityPack;
using System.Collections.Generic;

namespace Solvalix.Gemini.Infrastructure.Breeze
{
    public class EnquiryPreProcess : IEnquiryPreProcess
    {
        public string Description { get; set; }
        public string Name { get; set; }
        public string AppGuid { get; set; }

        /// <summary>
        /// Works on the bag by reference, so the caller sees the updated enquiry, the Abort flag
        /// and any added messages.
        /// </summary>
        public void PreProcessEnquiry(ref ProcessBag bag)
        {
            switch (bag.Enquiry.Source)
            {
                case EnquirySource.Email:

                    var emaildata = bag.Enquiry.EnquiryData.FromJson<EmailEnquiryData>();

                    // Try to match the enquiry based on its thread id instead
                    // Solution taken from http://codereview.stackexchange.com/questions/29024/extracting-message-ids-message-id-in-reply-to-and-references-from-raw-email

                    var messageIds = new List<string>();
                    // The raw data is parsed in two shapes, a raw-header message and a header
                    // list. A parse or match failure in either block is ignored, so ids come from
                    // whichever shape fits.
                    try
                    {
                        var message = bag.Enquiry.RawData.FromJson<Message>();

                        // Capture all of the ids, e.g. <id1@host> <id2@host>...
                        Regex regex = new Regex("<(.+)>", RegexOptions.IgnoreCase);
                        foreach (Match match in regex.Matches(message.RawHeader))
                        {
                            // Each match value keeps its angle brackets.
                            messageIds.Add(match.Value);
                        }
                    }
                    catch { }


                    try
                    {
                        // Only Message-ID, References and In-Reply-To values are collected,
                        // skipping any value already in the list.
                        var messageHeader = bag.Enquiry.RawData.FromJson<MessageHeader>();
                        // Capture all of the ids, e.g. <id1@host> <id2@host>...
                        foreach (var header in messageHeader.Headers)
                            if (header.Name.Equals("Message-ID", StringComparison.InvariantCultureIgnoreCase) ||
                                header.Name.Equals("References", StringComparison.InvariantCultureIgnoreCase) ||
                                header.Name.Equals("In-Reply-To", StringComparison.InvariantCultureIgnoreCase))
                                if (!messageIds.Contains(header.Value))
                                    messageIds.Add(header.Value);
                    }
                    catch { }


                    // The first message id that matches a stored enquiry supplies the issue id and
                    // key, and the search stops there.
                    foreach (string messageId in messageIds)
                    {
                        var mails = GeminiApp.GeminiContext().Enquiries.Get(messageId);

                        if (mails != null && mails.Any())
                        {
                            var mail = mails.FirstOrDefault();

                            if (mail != null)
                            {
                                bag.Enquiry.IssueId = mail.IssueId;
                                bag.Enquiry.IssueKey = mail.IssueKey;
                                break;
                            }
                        }
                    }

                    // A key reused from an earlier enquiry wins over the subject line; the subject
                    // is scanned only when no key was found.
                    if (string.IsNullOrEmpty(bag.Enquiry.IssueKey))
                        bag.Enquiry.IssueKey = getIssueKey(emaildata.SubjectLine);

                    // getIssueId always returns a number, so this sets IssueId even when nothing
                    // is found; the next check turns that 0 back into null.
                    if (!bag.Enquiry.IssueId.HasValue)
                    {
                        if (!string.IsNullOrEmpty(bag.Enquiry.IssueKey))
                            bag.Enquiry.IssueId = getIssueId(bag.Enquiry.IssueKey);
                        else
                            bag.Enquiry.IssueId = getIssueId(emaildata.SubjectLine);
                    }

                    if (bag.Enquiry.IssueId == 0 && bag.Enquiry.IssueId.HasValue)
                        bag.Enquiry.IssueId = null;

                    // Process replacements and clean up
                    if (!ReferenceEquals(bag.Enquiry.EnquiryMailbox, null))
                    {
                        // Signature stripping runs before the subject filters and body rules
                        // below.
                        if (bag.Enquiry.EnquiryMailbox.StripSignature)
                            emaildata.Body = stripSignature(emaildata.Body);

                        if (bag.Enquiry.EnquiryMailbox.SubjectLikeMatchExpressions != null)
                        {
                            // Every subject-like expression must match; the first one that fails
                            // aborts the enquiry.
                            foreach (MatchExpression exp in bag.Enquiry.EnquiryMailbox.SubjectLikeMatchExpressions)
                            {
                                Regex reg = new Regex(exp.Expression, RegexOptions.IgnoreCase);
                                if (!reg.IsMatch(emaildata.SubjectLine))
                                {
                                    bag.Abort = true;
                                    return;
                                }
                            }
                        }

                        if (bag.Enquiry.EnquiryMailbox.SubjectNotLikeMatchExpressions != null)
                        {
                            // Any matching subject-not-like expression aborts the enquiry.
                            foreach (MatchExpression exp in bag.Enquiry.EnquiryMailbox.SubjectNotLikeMatchExpressions)
                            {
                                var reg = new Regex(exp.Expression.Trim(), RegexOptions.IgnoreCase);
                                if (reg.IsMatch(emaildata.SubjectLine))
                                {
                                    bag.Abort = true;
                                    return;
                                }
                            }
                        }

                        if (bag.Enquiry.EnquiryMailbox.ReplaceMatchExpressions != null)
                        {
                            // Rules apply in list order, each one to the body left by the rule
                            // before; ReplaceValue follows the usual .NET substitution syntax,
                            // such as $1.
                            foreach (MatchExpression exp in bag.Enquiry.EnquiryMailbox.ReplaceMatchExpressions)
                            {
                                var reg = new Regex(exp.Expression.Trim(), RegexOptions.IgnoreCase);
                                if (reg.IsMatch(emaildata.Body))
                                    emaildata.Body = reg.Replace(emaildata.Body, exp.ReplaceValue);
                            }
                        }

                        if (bag.Enquiry.EnquiryMailbox.TruncateMatchExpressions != null)
                        {
                            // Each matching rule cuts the body at the start of its first match.
                            // For example, a rule matching "From:" on "Hi<br>From: x" leaves
                            // "Hi<br>".
                            foreach (MatchExpression exp in bag.Enquiry.EnquiryMailbox.TruncateMatchExpressions)
                            {
                                var reg = new Regex(exp.Expression.Trim(), RegexOptions.IgnoreCase);
                                if (reg.IsMatch(emaildata.Body))
                                    emaildata.Body = emaildata.Body.Substring(0, reg.Match(emaildata.Body).Index);
                            }
                        }
                    }

                    // Abort is assigned outright here, so a non-empty body or any attachment
                    // leaves it false. An empty body is still reported in the messages.
                    emaildata.Body = cleanHtmlBody(emaildata.Body, out bool empty);
                    if (empty) bag.Message.Add(string.Format("{0} - Email body is empty after cleanup", emaildata.SubjectLine));
                    bag.Abort = (empty && (emaildata.Attachments == null || emaildata.Attachments.Count() == 0));

                    // The cleaned data is serialised back so that saving and later plugins see the
                    // rewritten body.
                    bag.Enquiry.EnquiryData = emaildata.ToJson();

                    break;

                case EnquirySource.SMS:
                    // For non-email sources an id is looked up only when a bracketed key is found;
                    // otherwise IssueId keeps its incoming value.
                    var smsdata = bag.Enquiry.EnquiryData.FromJson<SmsEnquiryData>();
                    bag.Enquiry.IssueKey = getIssueKey(smsdata.Message);
                    if (!string.IsNullOrEmpty(bag.Enquiry.IssueKey))
                        bag.Enquiry.IssueId = getIssueId(smsdata.Message);
                    break;
                case EnquirySource.Phone:
                    var phonedata = bag.Enquiry.EnquiryData.FromJson<PhoneEnquiryData>();
                    bag.Enquiry.IssueKey = getIssueKey(phonedata.Title);
                    if (!string.IsNullOrEmpty(bag.Enquiry.IssueKey))
                        bag.Enquiry.IssueId = getIssueId(phonedata.Title);
                    break;
                case EnquirySource.Website:
                    var websitedata = bag.Enquiry.EnquiryData.FromJson<WebsiteEnquiryData>();
                    bag.Enquiry.IssueKey = getIssueKey(websitedata.Title);
                    if (!string.IsNullOrEmpty(bag.Enquiry.IssueKey))
                        bag.Enquiry.IssueId = getIssueId(websitedata.Title);
                    break;
                default:
                    throw new ApplicationException(string.Format("Unsupported enquiry type: {0}", bag.Enquiry.Source));
            }
        }

        /// <summary>
        /// Returns the whole bracketed match including the brackets, for example "[ABC-12]" from
        /// "Re: [ABC-12] Printer", or an empty string when there is no match. The greedy pattern
        /// spans from the first '[' to the last ']' that ends a "-digits" group.
        /// </summary>
        private string getIssueKey(string title)
        {
            var issueKey = string.Empty;
            var regex = new Regex(@"\[(.+)-([0-9]+)\]", RegexOptions.IgnoreCase);

            Match match = regex.Match(title);

            if (!ReferenceEquals(match, null) && match.Success && match.Groups.Count > 2)
                issueKey = match.Value;

            return issueKey;
        }

        /// <summary>
        /// Returns the number after the dash in the first bracketed match whose part before the
        /// dash is a cached project code, or 0 when none qualifies. The lazy pattern can swallow an
        /// earlier '['. For "[Re: [ABC-12]" group 1 is "Re: [ABC", which is not a project, so the
        /// text after the leading '[' is searched again from its next '[', giving "[ABC-12]" and 12
        /// when ABC is a project.
        /// </summary>
        private int getIssueId(string title)
        {
            string issueKey = string.Empty;
            Regex regex = new Regex(@"\[(.+?)-([0-9]+)\]", RegexOptions.IgnoreCase);
            MatchCollection matches = regex.Matches(title);

            if (!ReferenceEquals(matches, null) && matches.Count > 0)
            {
                var projectCache = GeminiApp.Cache().Projects;

                foreach (Match match in matches)
                {
                    if (match.Success && match.Groups.Count > 2)
                    {
                        // Project codes are compared case-sensitively against the cache.
                        if ((projectCache.Find(p => p.Code.Equals(match.Groups[1].Value))) != null)
                        {
                            issueKey = match.Groups[2].Value;
                            break;
                        }
                        if (match.Groups[0].Value.Length > 1)
                        {
                            var nested = match.Groups[0].Value.Substring(1);
                            if (nested.Contains('['))
                            {
                                // The recursive result is returned directly, so matches after this
                                // one are not examined.
                                return getIssueId(nested.Substring(nested.IndexOf('[')));
                            }
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(issueKey))
                return issueKey.ToInt();
            return 0;
        }

        /// <summary>
        /// Cuts the body before the first signature delimiter (a "--" at a line end, or phrases
        /// such as "kind regards" or "yours sincerely", even when tags or whitespace separate the
        /// words).
        /// </summary>
        private string stripSignature(string htmlBody)
        {
            // http://www.geekpedia.com/tutorial281_Using-these-7-signature-delimiters-with-Regex-RegularExpression.html
            var sig = @"(--\s*$)|(kind\b(\s|<[^>]+>)*\bregards)|(best\b(\s|<[^>]+>)*\bregards)|(sincerely\b(\s|<[^>]+>)*\byours)|(yours\b(\s|<[^>]+>)*\bsincerely)|(yours\b(\s|<[^>]+>)*\bfaithfully)|(faithfully\b(\s|<[^>]+>)*\byours)";
            Regex regex = new Regex(sig, RegexOptions.IgnoreCase);
            Match match = regex.Match(htmlBody);

            if (!ReferenceEquals(match, null))
                if (match.Success)
                {
                    try
                    {
                        // The cut stops one character before the match. A match at index 0 makes
                        // the length -1, which throws, and the catch leaves the body unchanged.
                        htmlBody = htmlBody.Substring(0, match.Index - 1);
                    }
                    catch { }
                }

            return htmlBody;
        }

        /// <summary>
        /// Removes every element with the given tag name anywhere in the document; SelectNodes
        /// gives null when there are none.
        /// </summary>
        public static void RemoveTags(HtmlDocument html, string tagName)
        {
            var tables = html.DocumentNode.SelectNodes("//" + tagName);
            if (tables != null)
            {
                foreach (var table in tables)
                {
                    table.ParentNode.RemoveChild(table);
                }
            }
        }

        /// <summary>
        /// Parses the body and removes style elements. If the first load throws, it retries with
        /// encoding detection turned off. It returns the body element's inner HTML when there is a
        /// body element, otherwise the whole document.
        /// </summary>
        private string cleanHtmlBody(string HtmlBody, out bool empty)
        {
            HtmlDocument html = new HtmlDocument();
            html.OptionFixNestedTags = true;
            html.OptionExtractErrorSourceText = true;
            html.OptionWriteEmptyNodes = false;
            html.OptionCheckSyntax = true;

            try
            {
                html.LoadHtml(HtmlBody);
            }
            catch
            {
                html = new HtmlDocument();
                html.OptionFixNestedTags = true;
                html.OptionExtractErrorSourceText = true;
                html.OptionWriteEmptyNodes = false;
                html.OptionCheckSyntax = true;
                html.OptionReadEncoding = false;
                html.LoadHtml(HtmlBody);
            }

            //remove style because Outlook seems to insert contour line around <table> and <tr>!!
            //ref: http://stackoverflow.com/questions/24028423/html-parsing-using-htmlagilitypack-c-sharp-removing-all-img-tags
            RemoveTags(html, "style");

            var body = html.DocumentNode.SelectSingleNode("//body");
            if (!ReferenceEquals(body, null))
            {
                // Only a zero-length result counts as empty, so whitespace-only content is kept
                // and is not treated as empty.
                empty = string.IsNullOrEmpty(body.InnerHtml);
                return body.InnerHtml;
            }

            empty = string.IsNullOrEmpty(html.DocumentNode.InnerHtml);
            return html.DocumentNode.InnerHtml;
        }

        /// <summary>
        /// Removes inline style attributes and returns the rewritten HTML. Content that is empty,
        /// with no "&lt;img" or "&lt; img" text, is returned unchanged and flagged as empty.
        /// </summary>
        private string stripStylesFromHtmlBody(string HtmlBody, out bool empty)
        {
            HtmlDocument html = new HtmlDocument();
            html.OptionFixNestedTags = true;
            html.OptionExtractErrorSourceText = true;
            html.OptionWriteEmptyNodes = false;
            html.OptionCheckSyntax = true;

            html.LoadHtml(HtmlBody);

            empty = string.IsNullOrEmpty(html.DocumentNode.WriteContentTo()) && !HtmlBody.ToLower().Contains("<img") && !HtmlBody.ToLower().Contains("< img");

            if(!empty)
            {
                var styles = html.DocumentNode.SelectNodes("//@style");

                if (styles != null)
                    foreach (HtmlNode node in styles)
                    {
                        node.Attributes.Remove("style");
                    }

                HtmlBody = html.DocumentNode.WriteContentTo();
            }

            return HtmlBody;
        }
    }
}
