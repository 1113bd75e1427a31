/*
 * Holds five id lists: the projects an app applies to and the groups that may view, create, edit
 * or delete in it. The protected Permissions property packs the lists into the private
 * AppPermissionsData shape as JSON and unpacks them again. Persistence therefore works through one
 * string while callers use the lists.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Permissions;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity.Security
{
    [Serializable]
    [XmlIncludeAttribute(typeof(Chat))]
    public class AppPermissions : BaseEntity
    {
        private class AppPermissionsData
        {
            public List<int> Projects { get; set; }

            public List<int> ViewGroups { get; set; }

            public List<int> CreateGroups { get; set; }

            public List<int> EditGroups { get; set; }

            public List<int> DeleteGroups { get; set; }

            public AppPermissionsData()
            {
                this.Projects = new List<int>();
                this.ViewGroups = new List<int>();
                this.CreateGroups = new List<int>();
                this.EditGroups = new List<int>();
                this.DeleteGroups = new List<int>();
            }
        }

        public string AppGuid { get; set; }

        public List<int> Projects { get; set; }

        public List<int> ViewGroups { get; set; }

        public List<int> CreateGroups { get; set; }

        public List<int> EditGroups { get; set; }

        public List<int> DeleteGroups { get; set; }

        protected string Permissions
        {
            get
            {
                // The data object takes the entity's own list references, so no list is copied
                // before ToJson runs.
                return new AppPermissionsData()
                {
                    Projects = this.Projects,
                    ViewGroups = this.ViewGroups,
                    CreateGroups = this.CreateGroups,
                    EditGroups = this.EditGroups,
                    DeleteGroups = this.DeleteGroups
                }.ToJson();
            }
            set 
            {
                // A blank value changes nothing, so the lists already set by the constructor or an
                // earlier load stay in place.
                if (value.HasValue())
                {
                    var val = value.FromJson<AppPermissionsData>();
                    this.SetPermissions(val);
                }
            }
        }

        /// <summary>
        /// Assigns the parsed lists as they are and replaces all five; a null data object leaves
        /// the entity untouched.
        /// </summary>
        private void SetPermissions(AppPermissionsData data)
        {
            if (data != null)
            {
                this.Projects = data.Projects;
                this.ViewGroups = data.ViewGroups;
                this.CreateGroups = data.CreateGroups;
                this.EditGroups = data.EditGroups;
                this.DeleteGroups = data.DeleteGroups;
            }
        }

        /// <summary>
        /// AppGuid starts empty and every list starts empty, so none of them is null on a new
        /// entity.
        /// </summary>
        public AppPermissions()
        {
            this.AppGuid = string.Empty;
            this.Projects = new List<int>();
            this.ViewGroups = new List<int>();
            this.CreateGroups = new List<int>();
            this.EditGroups = new List<int>();
            this.DeleteGroups = new List<int>();
        }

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
