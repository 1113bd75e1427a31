using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Entity;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Extensions;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Commons.Entity
{
    /// <summary>
    /// Defines an issue project
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(Project))]
    public class Project: BaseEntity, IComparer<Project>, IComparer, IComparable<Project>, IComparable
    {
        /// <summary>
        /// Caches the code with symbols stripped. Filled on first read and never reset, so it does
        /// not follow later changes to Code.
        /// </summary>
        private string _escapedCode;

        public Project()
        {
            Code = string.Empty;
            Name = string.Empty;
            Description = string.Empty;
            Color = string.Empty;
            ReadOnly = false;
            LabelId = null;
            DescriptionRequired = true;
            ResourceAssignmentMode = AssignmentMode.Single;
            ComponentAssignmentMode = AssignmentMode.Single;
            TemplateId = 0;
            PermissionId = null;
            Options = new ProjectOptions();
        }

        /// <summary>
        /// Gemini project code
        /// </summary>
        public String Code { get; set; }

        /// <summary>
        /// Strips out special characters to support URLs
        /// </summary>
        public String EscapedCode
        {
            get
            {
                // Example: "AB-1 x" becomes "AB1x". Throws if Code is null at first read.
                if (_escapedCode.IsEmpty())
                    _escapedCode = Regex.Replace(Code, "[^a-zA-Z0-9]", string.Empty);

                return _escapedCode;
            }
        }

        /// <summary>
        /// Gemini project name
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Gemini project description
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Flag to make the project read only
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Legacy label identifier
        /// </summary>
        public int? LabelId { get; set; }

        /// <summary>
        /// Project administrator, who can have access to settings and perform functions such as assignment etc.
        /// </summary>
        public int LeadId { get; set; }

        /// <summary>
        /// Flag to determine whether issues created must have an accompanying description on issue creation
        /// </summary>
        public bool DescriptionRequired { get; set; }

        /// <summary>
        /// Pointer to a project level security scheme
        /// </summary>
        public int? PermissionId { get; set; }

        /// <summary>
        /// Workflow Id
        /// </summary>
        public int WorkflowId { get; set; }

        /// <summary>
        /// Defines whether issues can have multiple resources, or a single resource, including no assignment
        /// </summary>
        public AssignmentMode ResourceAssignmentMode { get; set; }

        /// <summary>
        /// Defines whether issues can have multiple components, or a single component, including no assignment
        /// </summary>
        public AssignmentMode ComponentAssignmentMode { get; set; }

        /// <summary>
        /// Template used by the project
        /// </summary>
        public int TemplateId { get; set; }

        /// <summary>
        /// Ability to set UI branding for this project
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// The JSON form of Options, used for storage. An empty or null value keeps the current
        /// Options, which by default is a new ProjectOptions.
        /// </summary>
        protected string OptionsData
        {
            get
            {
                return Options.ToJson();
            }
            set
            {
                if (value.HasValue())
                    Options = value.FromJson<ProjectOptions>();
            }
        }

        public ProjectOptions Options { get; set; }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }

        public int Compare(object x, object y)
        {
            return Compare(x as Project, y as Project);
        }

        /// <summary>
        /// A null project sorts after a non-null one. When both are null, 1 is still returned.
        /// Names are compared with the current culture, and a null Name on x throws.
        /// </summary>
        public int Compare(Project x, Project y)
        {
            if (x == null)
                return 1;

            if (y == null)
                return -1;

            return x.Name.CompareTo(y.Name);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as Project);
        }

        public int CompareTo(Project other)
        {
            return Compare(this, other);
        }
    }

    public class ProjectOptions
    {
        public ProjectOptions()
        {
            PreviousTemplates = new List<int>();
        }

        public List<int> PreviousTemplates { get; set; }
    }
}
