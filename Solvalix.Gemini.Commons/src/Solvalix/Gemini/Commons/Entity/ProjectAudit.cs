/*
 * An audit record of one user action in an area of a project, with the user's name and a Touched
 * text. A new record defaults to a View action in the Items area with blank strings, and
 * validation accepts any values.
 */
using System;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;

namespace Solvalix.Gemini.Commons.Entity
{
	[Serializable, XmlInclude(typeof(ProjectAudit))]
	public class ProjectAudit : BaseEntity
	{
		public ProjectAudit()
		{
			Fullname = string.Empty;
			Touched = string.Empty;
			Area = AreaVisibility.Items;
			Action = UserAction.View;
		}

		public int ProjectId { get; set; }
		public int UserId { get; set; }
		public string Fullname { get; set; }
		public AreaVisibility Area { get; set; }
		public UserAction Action { get; set; }
		public string Touched { get; set; }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
    }
}
