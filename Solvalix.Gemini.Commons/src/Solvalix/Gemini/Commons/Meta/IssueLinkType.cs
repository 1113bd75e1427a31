/*
 * Meta entity for issue link types that adds a description, which starts empty, and a template id
 * to the base meta fields.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System;

namespace Solvalix.Gemini.Commons.Meta
{
    /// <summary>
    /// Issue link type on issue links
    /// </summary>
    public class IssueLinkType : BaseMetaEntity
    {
        public string Description { get; set; }

        public Int32 TemplateId { get; set; }

        public IssueLinkType()
        {
            Description = string.Empty;
        }
    }
}
