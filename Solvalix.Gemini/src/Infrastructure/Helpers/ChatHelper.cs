/*
 * Turns stored chat entries into display messages. The text is HTML-encoded first, and then links,
 * emoticons and #number item references are inserted as markup, so the added tags are not
 * themselves escaped. GetMessage adds badge state and the author's picture URL. GetMessages marks
 * entries the caller has not seen as new and returns null when the caller already holds as many
 * ids as there are messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;

using System.Text.RegularExpressions;
using System.Web;
using Microsoft.Security.Application;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class ChatHelper
    {
        /// <summary>
        /// Matching ignores case, so :o, :s, :d and :p are converted as well as their capital
        /// forms.
        /// </summary>
        public static string FormatEmoticon(string input)
        {
            string value = input;

            value = ProcessEmoticon(value, @":-\)", @" <div class='emoticon-happy' />");
            value = ProcessEmoticon(value, @":\)", @" <div class='emoticon-happy' />");

            value = ProcessEmoticon(value, @":-\(", @" <div class='emoticon-sad' />");
            value = ProcessEmoticon(value, @":\(", @" <div class='emoticon-sad' />");

            value = ProcessEmoticon(value, @";-\)", @" <div class='emoticon-wink' />");
            value = ProcessEmoticon(value, @";\)", @" <div class='emoticon-wink' />");

            value = ProcessEmoticon(value, @":-@", @" <div class='emoticon-angry' />");
            value = ProcessEmoticon(value, @":@", @" <div class='emoticon-angry' />");

            value = ProcessEmoticon(value, @":-O", @" <div class='emoticon-shock' />");
            value = ProcessEmoticon(value, @":O", @" <div class='emoticon-shock' />");

            value = ProcessEmoticon(value, @":-S", @" <div class='emoticon-confused' />");
            value = ProcessEmoticon(value, @":S", @" <div class='emoticon-confused' />");

            value = ProcessEmoticon(value, @":-D", @" <div class='emoticon-grin' />");
            value = ProcessEmoticon(value, @":D", @" <div class='emoticon-grin' />");

            value = ProcessEmoticon(value, @":-P", @" <div class='emoticon-tongue' />");
            value = ProcessEmoticon(value, @":P", @" <div class='emoticon-tongue' />");

            value = ProcessEmoticon(value, @":-\|", @" <div class='emoticon-unsure' />");
            value = ProcessEmoticon(value, @":\|", @" <div class='emoticon-unsure' />");

            value = ProcessEmoticon(value, @":/", @" <div class='emoticon-unsure' />");
            value = ProcessEmoticon(value, @":-/", @" <div class='emoticon-unsure' />");

            return value;
        }

        private static string ProcessEmoticon(string search, string emoticon, string replace)
        {
            var emoticonRegex = new Regex(string.Format(@"(^|\W)({0})", emoticon), RegexOptions.IgnoreCase);

            MatchCollection groupleader = emoticonRegex.Matches(search);

            foreach (Match match in groupleader)
            {
                search = search.Replace(match.Value, replace);
            }

            return search;
        }

        public static string FormatIssueId(string input, string baseUrl)
        {
            string value = input;

            // Matches # and digits not preceded by a word character and followed by whitespace,
            // the end, ?, . or !; that following character is part of the match and ends up inside
            // the link text.
            var issueIdRegex = new Regex(@"(?<!\w)(#([0-9]+))(\s|$|\?|\.|\!)", RegexOptions.IgnoreCase);

            MatchCollection groupleader = issueIdRegex.Matches(value);

            // Matches are spliced in from last to first, so the indexes of earlier matches stay
            // valid as the string grows.
            foreach (Match match in groupleader.Cast<Match>().Reverse())
            {
                if (match.Success)
                {
                    // For "see #42." this gives "see <a href='{baseUrl}workspace/0/item/42'
                    // target='_blank'>#42.</a>".
                    value = value.Substring(0, match.Index) + @"<a href='" + baseUrl + "workspace/0/item/" + match.Groups[2].Value + "' target='_blank'>" + match.Value + "</a>" + value.Substring(match.Index + match.Length);
                }
            }

            return value;
        }

        public static string FormatUrls(string input)
        {
            var urlRegex = new Regex(@"http(s)?://([\w+?\.\w+])+([a-zA-Z0-9\~\!\@\#\$\%\^\&amp;\*\(\)_\-\=\+\\\/\?\.\:\;\'\,]*([a-zA-Z0-9\?\#\=\/]){1})?", RegexOptions.IgnoreCase);

            var result = urlRegex.Matches(input);

            // Reverse order keeps earlier match indexes valid; each URL becomes both the href and
            // the link text.
            foreach (Match match in result.Cast<Match>().Reverse())
            {
                input = input.Substring(0, match.Index) + @"<a href='" + match.Value + "' target='_blank'>" + match.Value + "</a>" + input.Substring(match.Index + match.Length);
            }

            return input;
        }

        public static WorkspaceChatModel.ChatMessage GetMessage(Chat chat, UserContext userContext, UserManager userManager, string classes = null)
        {
            WorkspaceChatModel.ChatMessage message = new WorkspaceChatModel.ChatMessage();

            message.Id = chat.Id;
            message.UserId = chat.UserId.GetValueOrDefault();
            message.Fullname = chat.Fullname;
            message.Online = true;
            message.Time = chat.Created.ToShortTimeString();
            message.Classes = classes;

            // Chat ids in the user's badge list get the not-seen class.
            if (userContext.Card.CardData.Chat.Badges.Contains(chat.Id))
                message.Classes += " not-seen";

            // Encoding comes before the formatters, so the markup they add is not escaped while
            // the user's own text is.
            message.Text = Microsoft.Security.Application.Encoder.HtmlEncode(chat.Text.Trim());

            message.Text = FormatUrls(message.Text);
            message.Text = FormatEmoticon(message.Text);
            message.Text = FormatIssueId(message.Text, userContext.Url);
            
            // A message with user id 0 gets no picture URL. A user with no stored picture gets an
            // empty string; any other user gets a URL of the form {Url}account/picture/{id}/1.
            if (message.UserId != 0)
            {
                var user = userManager.Get(message.UserId);

                var settings = user.GetSettings();

                if (settings.Picture == null || settings.Picture.Length == 0)
                {
                    message.Gravatar = string.Empty;
                }
                else
                {
                    message.Gravatar = string.Format("{0}account/picture/{1}/1", userContext.Url, user.Entity.Id);
                }
            }

            return message;
        }

        public static List<WorkspaceChatModel.ChatMessage> GetMessages(List<Chat> chats, UserContext userContext, UserManager userManager, string classes = null, List<int> existingIds = null)
        {
            List<WorkspaceChatModel.ChatMessage> messages = new List<WorkspaceChatModel.ChatMessage>(chats.Count);
            foreach (var chat in chats)
            {
                var c = classes;
                // Each message whose id is not in existingIds gets the extra class new-chat, and
                // every message gets it when existingIds is null.
                if (existingIds == null || !existingIds.Contains(chat.Id))
                    c += " " + "new-chat";

                messages.Add(GetMessage(chat, userContext, userManager, c));
            }

            if (existingIds != null)
            {
                // Only the counts are compared: with 3 known ids and 3 messages, the method
                // returns null instead of the list.
                if (existingIds.Count == messages.Count)//if equal lists
                    return null;
            }

            return messages;
        }
    }
}
