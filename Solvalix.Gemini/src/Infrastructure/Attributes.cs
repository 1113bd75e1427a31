/*
 * Two action filter attributes that override no filter method; each only keeps its constructor
 * argument and returns it from a read-only property.
 */
using Solvalix.Gemini.Commons;
using System;
using System.Web.Mvc;

namespace Solvalix.Gemini.Infrastructure
{
    /// <summary>
    /// AttributeTargets.All allows it on any target, not just actions.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class GeminiPageType : ActionFilterAttribute
    {
        ProjectTemplatePageType page;

        public GeminiPageType(ProjectTemplatePageType pageType)
        {
            page = pageType;
        }

        public ProjectTemplatePageType PageType { get { return page; } }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class GeminiPdfUrl : ActionFilterAttribute
    {
        private String url;

        public GeminiPdfUrl(String pdfUrl)
        {
            url = pdfUrl;
        }

        public String PdfUrl { get { return url; } }
    }
}
