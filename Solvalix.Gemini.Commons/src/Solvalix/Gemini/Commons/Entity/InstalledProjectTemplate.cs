/*
 * An entity for an installed project template, holding descriptive metadata and a Template object
 * tree. The tree is stored and loaded as JSON through the protected TemplateRaw property. Menu and
 * HomePageType are read directly from that tree, so they always reflect the Template that is
 * currently set.
 */
using Solvalix.Foundation.Commons.Extensions;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.ProjectTemplates;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable, XmlInclude(typeof(InstalledProjectTemplate))]
    public class InstalledProjectTemplate : BaseEntity
    {
        /// <summary>
        /// Every string starts empty and Template starts as an empty tree, so Menu and TemplateRaw
        /// can be read on a new instance. Published defaults to the local time of construction.
        /// </summary>
        public InstalledProjectTemplate()
        {
			TemplateKey = String.Empty;
			Name = String.Empty;
			Description = String.Empty;
			Publisher = String.Empty;
			Published = DateTime.Now;
			VersionNumber = String.Empty;
			TemplateRaw = string.Empty;
			Template = new Entity.ProjectTemplates.Template();
        }

		public string TemplateKey { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string Publisher { get; set; }
		public DateTime Published { get; set; }
		public string VersionNumber { get; set; }
		public Template Template { get; set; }
        protected string TemplateRaw {
            get
            {
                return Template.ToJson();
            }
            set
            {
                // Only a value that passes HasValue is parsed. Any other value keeps the current
                // Template rather than replacing it.
                if (value.HasValue())
                {
                    Template = value.FromJson<Template>();
                }
            }
        }

        public ProjectTemplatePageType HomePageType
        {
            get
            {
                // With no menu, or an empty one, the home page falls back to Items; otherwise the
                // first menu entry decides.
                if (Menu == null || Menu.Count == 0)
                {
                    return ProjectTemplatePageType.Items;
                }
                return Menu[0].PageType;
            }
        }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }

        public List<MenuItem> Menu { get { return Template.Menu; } }
    }
}
