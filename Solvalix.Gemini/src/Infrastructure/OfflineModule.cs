/*
 * At the start of each request, reads the request URL and builds an assets URL from the website
 * URL. For a forms-authenticated user, it also reads the ticket's user data and creates a UserDto.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Gemini;
using Solvalix.Gemini.Commons;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Contracts.Business;

using System.Web;



namespace Solvalix.Gemini.Infrastructure
{
    public class OfflineModule : BaseHttpModule
    {
        public override void OnBeginRequest(HttpContextBase context)
        {
            var url = context.Request.Url;
            var assetUrl = "{0}Assets".FormatWith(HttpHelper.GetWebsiteUrl());
            // The is check guards the cast below, so only users with a FormsIdentity reach it.
            if (context.User != null && context.User.Identity is System.Web.Security.FormsIdentity)
            {
                var data = ((System.Web.Security.FormsIdentity)context.User.Identity).Ticket.UserData;

                var user = new UserDto();
            }
        }
    }
}
