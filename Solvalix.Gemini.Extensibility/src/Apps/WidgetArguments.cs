using System.Web;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Extensibility.Apps
{
    /// <summary>
    /// What the host hands a widget: the current user, the services, the caches and the request
    /// (null when the widget is not called from a request).
    /// </summary>
    public class WidgetArguments
    {
        public WidgetArguments(UserContext userContext, IGeminiContext geminiContext, ICacheContainer cache, HttpRequest request)
        {
            UserContext = userContext;
            GeminiContext = geminiContext;
            Cache = cache;
            Request = request;
        }

        public UserContext UserContext { get; private set; }

        public IGeminiContext GeminiContext { get; private set; }

        public ICacheContainer Cache { get; private set; }

        public HttpRequest Request { get; private set; }
    }

    /// <summary>
    /// Arguments of a page widget (an app tab).
    /// </summary>
    public class PageWidgetArguments : WidgetArguments
    {
        public PageWidgetArguments(UserContext userContext, IGeminiContext geminiContext, ICacheContainer cache, HttpRequest request)
            : base(userContext, geminiContext, cache, request)
        {
        }
    }

    /// <summary>
    /// Arguments of a widget that works on one item, which it carries.
    /// </summary>
    public class ItemWidgetArguments : WidgetArguments
    {
        public ItemWidgetArguments(UserContext userContext, IGeminiContext geminiContext, ICacheContainer cache, HttpRequest request, IssueDto issue)
            : base(userContext, geminiContext, cache, request)
        {
            Issue = issue;
        }

        public IssueDto Issue { get; private set; }
    }
}
