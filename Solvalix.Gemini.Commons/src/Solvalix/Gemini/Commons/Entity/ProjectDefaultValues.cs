/*
 * Keeps one project's item field values for an optional type, for storage as a single JSON string.
 * The values cover type, priority, severity, status, resolution, version, estimates, progress,
 * dates, id lists, visibility, title, description and custom fields. The entity owns a
 * ProjectDefaultValuesData object in Values and converts it to and from text through the protected
 * DefaultValues_Persist property. Construction assigns an empty string to that property, which
 * takes the setter's empty branch and leaves Values holding a fresh data object rather than null.
 */
using System;
using Solvalix.Foundation.Commons.Extensions;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Entity
{
    [global::System.Xml.Serialization.XmlInclude(typeof(ProjectDefaultValues))]
    [Serializable]
    public class ProjectDefaultValues : Solvalix.Foundation.Commons.Entity.BaseEntity
    {
        public int ProjectId { get; set; }

        public int? TypeId { get; set; }


        public ProjectDefaultValuesData Values { get; set; }

        public bool Validated { get; set; }


        /// <summary>
        /// The getter serializes the current Values. The setter parses the text when it has content
        /// and otherwise installs a new default data object, so an empty stored value loads as
        /// defaults instead of null.
        /// </summary>
        protected string DefaultValues_Persist
        {
            get
            {
                return Values.ToJson();
            }

            set
            {
                if (value.HasValue())
                {
                    Values = value.FromJson<ProjectDefaultValuesData>();
                }
                else
                {
                    Values = new ProjectDefaultValuesData();
                }

            }
        }

        public ProjectDefaultValues()
        {
            DefaultValues_Persist = string.Empty;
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

    public class ProjectDefaultValuesData {

        public int TypeId { get; set; }

        public int PriorityId { get; set; }

        public int SeverityId { get; set; }


        public int StatusId { get; set; }
        
        public int ResolutionId { get; set; }

        public int FixedInVersionId { get; set; }

        public int EstimatedHours { get; set; }

        public int EstimatedMinutes { get; set; }

        public int PercentComplete { get; set; }

        public int Points { get; set; }

        public string StartDate { get; set; }

        public string DueDate { get; set; }

        public List<int> ComponentIds { get; set; }
        
        public List<int> AffectedVersionIds { get; set; }
                
        public List<int> ResourceIds { get; set; }

        public int Visibility { get; set; }

        public int CommentVisibility { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public List<Pair<int, string>> CustomFields { get; set; }

        public ProjectDefaultValuesData()
        {
            // Visibility and CommentVisibility start at 1 while the other ints stay 0. Strings and
            // lists are created here so a new data object holds empty values rather than nulls.
            Visibility = 1;
            CommentVisibility = 1;
            Title = string.Empty;
            Description = string.Empty;
            ComponentIds = new List<int>();
            AffectedVersionIds = new List<int>();
            ResourceIds = new List<int>();
            CustomFields = new List<Pair<int, string>>();
        }
    }
}
