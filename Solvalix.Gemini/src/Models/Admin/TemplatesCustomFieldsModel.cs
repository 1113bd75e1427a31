/*
 * Holds the data for the template custom-field list page and for the lookup-value editor. In the
 * lookup editor, each stored lookup row is wrapped in a copy that adds ParentValue and ProjectName
 * properties.
 */
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Api;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Models;
using Solvalix.Foundation.Commons;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Gemini.Infrastructure.Helpers;

namespace Solvalix.Gemini.Models.Admin
{
    public class TemplatesCustomFieldsModel : TemplatesBaseModel
    {
        public TemplatesCustomFieldsModel()
        {
            // Reuses the editor's type list with no field passed, so no type starts out selected.
            Types = TemplatesCustomFieldsEditModel.GetFieldTypes();
        }

        /// <summary>
        /// The constructor does not initialize this, so it stays null until it is assigned.
        /// </summary>
        public List<CustomField> CustomFields { get; set; }
        public List<SelectListItem> Types { get; set; }
    }

    public class TemplatesCustomFieldsLookupModel : TemplatesBaseModel
    {
        public int CustomFieldId;

        public List<LocalCustomFieldLookupData> DataRows = new List<LocalCustomFieldLookupData>();

        public SelectList Projects;

        public SelectList CascadingParentLookupData;

        public string CascadingLookupFieldName { get; set; }

        public bool HasProjectId { get; set; }

        public bool CanEditIdField { get; set; }

        public int SelectedProject { get; set; }

        public bool HideProjects { get; set; }
    }

    public class LocalCustomFieldLookupData : CustomFieldLookupData
    {
        public string ParentValue { get; set; }
        public string ProjectName { get; set; }

        /// <summary>
        /// Copies the key, parent key, project id and value from the source row. ParentValue and
        /// ProjectName are left null here.
        /// </summary>
        public LocalCustomFieldLookupData(CustomFieldLookupData row)
        {
            this.Key = row.Key;
            this.ParentKey = row.ParentKey;
            this.ProjectId = row.ProjectId;
            this.Value = row.Value;
        }
    }
}
