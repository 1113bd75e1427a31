/*
 * Lists a template's issue link types for the admin links page.
 */
namespace Solvalix.Gemini.Models.Admin
{
    using Commons.Meta;
    using System.Collections.Generic;

    public class TemplatesLinksModel : TemplatesBaseModel
    {
        public List<IssueLinkType> Types { get; set; }
    }
}
