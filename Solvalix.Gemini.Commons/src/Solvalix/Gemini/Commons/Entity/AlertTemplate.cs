/*
 * Holds an alert template: a label, a content body, an alert type, an optional language and a
 * Subject kept in TemplateOptions. The project list is kept as a protected pipe-delimited string
 * and is read or written only through the project methods. The protected Data property carries
 * Options as JSON, so storing Data and later setting it back rebuilds Options.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlIncludeAttribute(typeof(AlertTemplate))]
    public class AlertTemplate : BaseEntity
    {
        public AlertTemplateType AlertType { get; set; }
        
        public string Label { get; set; }

        public string Content { get; set; }

        protected string AssociatedProjects { get; set; }

        public int? LanguageId { get; set; }

        /// <summary>
        /// Setting an empty value gives a fresh TemplateOptions with an empty Subject, so a blank
        /// stored value does not leave Options null.
        /// </summary>
        protected string Data
        {
            get
            {
                return Options.ToJson();
            }
            set
            {
                Options = value.HasValue() ? value.FromJson<TemplateOptions>() : new TemplateOptions();
            }
        }

        public TemplateOptions Options { get; set; }

        /// <summary>
        /// Chains to the label constructor with an empty label. Both constructors therefore leave
        /// every string empty rather than null and AlertType at Created.
        /// </summary>
        public AlertTemplate() : this(string.Empty)
        {
        }

        public AlertTemplate(string label)
        {
            Label = label;
            Content = string.Empty;
            AlertType = AlertTemplateType.Created;
            AssociatedProjects = string.Empty;
            Options = new TemplateOptions();
        }

        /// <summary>
        /// Gets Projects string containing delimited project ids
        /// </summary>
        public string GetAssociatedProjectValue()
        {
            return AssociatedProjects;
        }

        /// <summary>
        /// Returns project ids for alert template
        /// </summary>
        public List<int> GetAssociatedProjects()
        {
            // Uses the same '|' separator that SetAssociatedProjects writes.
            return ToExtensions.ToIntList(AssociatedProjects, '|', true);
        }

        /// <summary>
        /// Set projects for alert template
        /// </summary>
        public void SetAssociatedProjects(List<int> projects)
        {
            AssociatedProjects = projects.ToDelimited("|");
        }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }

        public class TemplateOptions
        {
            public string Subject { get; set; }
            public TemplateOptions()
            {
                Subject = string.Empty;
            }
        }
    }
}
