/*
 * Describes a project template as plain data: identity and publishing details, a menu, and lists
 * of custom fields, priorities, severities, statuses, resolutions, links, time entries and
 * processes. Priority, Severity, Status, Resolution and Process share a label, image, color and
 * tag through Meta. Each Process bundles a Screen of field items and a Workflow of status items.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Permissions;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity.ProjectTemplates
{
    [Serializable]
    [XmlIncludeAttribute(typeof(Template))]
    public class Template : BaseEntity
    {
        /// <summary>
        /// The constructor leaves every list null, so code that reads a template built here must
        /// set or check Menu, CustomField and the other lists first.
        /// </summary>
        public Template()
        {
        
        }

        public string Guid { get; set; } 

        public string Name { get; set; }

        public string Description { get; set; }

        public string Publisher { get; set; } 

        public DateTime Published { get; set; } 

        public string Version { get; set; } 

        public ProjectTemplatePageType HomePage { get; set; } 

        public string TemplateKey { get; set; }

        public List<MenuItem> Menu { get; set; } 

        public List<CustomField> CustomField { get; set; }

        public List<Priority> Priority { get; set; } 

        public List<Severity> Severity { get; set; }

        public List<Status> Status { get; set; }

        public List<Resolution> Resolution { get; set; }

        public List<Link> Link { get; set; }

        public List<Time> Time { get; set; }

        public List<Process> Process { get; set; }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
    }

    public class MenuItem
    {
        // The workspace page/window
        public ProjectTemplatePageType PageType { get; set; } 

        // The guid of the module or control
        public string AppId { get; set; }

        // The id of the screen or control
        public string ControlId { get; set; }

        public bool SeperateAfter { get; set; }
        
        // The group ids that the menu item will be visible to
        public List<int> ProjectGroups { get; set; }

        // The display position
        public int Sequence { get; set; }

        /// <summary>
        /// ProjectGroups, AppId and ControlId start as an empty list and empty strings. PageType,
        /// SeperateAfter and Sequence keep their type defaults.
        /// </summary>
        public MenuItem()
        {
            ProjectGroups = new List<int>();
            AppId = string.Empty;
            ControlId = string.Empty;
        }
    }

    public class CustomField 
    {
        public string Label { get; set; } 

        public string ScreenLabel { get; set; } 

        public string ScreenDescription { get; set; } 

        public string ScreenTooltip { get; set; } 

        public int MaxLen { get; set; } 

        public bool CanMultiSelect { get; set; } 

        public string RegularExpression { get; set; } 

        public string Type { get; set; } 

        public bool ProjectIdFilter { get; set; } 

        public bool ShowInAttributes { get; set; } 

        public string LookupStaticData { get; set; } 

        /// <summary>
        /// Both bounds are nullable, so null stays distinct from a bound of 0.
        /// </summary>
        public double? MaxValue { get; set; } 

        public double? MinValue { get; set; } 

        public string ListLimiter { get; set; } 

        public string LookupName { get; set; } 

        public string LookupSortField { get; set; } 

        public string LookupTextField { get; set; } 

        public string LookupValueField { get; set; } 

        public bool CanFilter { get; set; } 

        /// <summary>
        /// Sets nothing, so every string is null and every number and flag starts at 0 or false.
        /// </summary>
        public CustomField()
        {

        }
    }

    /// <summary>
    /// Holds the label, image, color and tag shared by every class that derives from it.
    /// </summary>
    public class Meta
    {
        public string Label { get; set; } 

        public string Image { get; set; } 

        public string Color { get; set; } 

        public string Tag { get; set; } 

        public Meta()
        {

        }
    }
    
    public class Priority : Meta
    {
        public Priority()
        {

        }
    }
    
    public class Severity : Meta
    {
        public Severity()
        {

        }
    }
    
    public class Status : Meta
    {
        public bool Final { get; set; } 

        public Status()
        {

        }
    }
    
    public class Resolution : Meta
    {
        public bool Final { get; set; } 

        public Resolution()
        {

        }
    }

    /// <summary>
    /// Link and Time carry only a label and do not derive from Meta.
    /// </summary>
    public class Link 
    {
        public string Label { get; set; } 

        public Link()
        {

        }
    }
    
    public class Time {

        public string Label { get; set; } 

        public Time()
        {

        }
    }

    public class Process : Meta
    {
        public Screen TheScreen { get; set; } 

        public Workflow TheWorkflow { get; set; } 

        public Process()
        {

        }

        /// <summary>
        /// Item starts as an empty list. Each ScreenItem says on which of the create, edit and view
        /// screens a field appears and whether it is required, and it carries a Groups list.
        /// </summary>
        public class Screen
        {
            public string Label { get; set; } 

            public string UseFromProcessRef { get; set; } 

            public List<ScreenItem> Item { get; set; } 

            public Screen()
            {
                Item = new List<ScreenItem>();
            }

            public class ScreenItem
            {
                public ItemAttributeVisibility InternalField { get; set; } 

                public bool IsExternalCustomField { get; set; } 

                public bool IsExternalWidgetField { get; set; } 

                public string ExternalFieldRef { get; set; } 

                public bool CreateScreen { get; set; } 

                public bool EditScreen { get; set; } 

                public bool ViewScreen { get; set; } 

                public bool IsRequired { get; set; } 

                /// <summary>
                /// Not initialised, so Groups is null on a new ScreenItem.
                /// </summary>
                public List<int> Groups { get; set; } 
            }
        }

        /// <summary>
        /// Item starts empty. Each WorkflowItem names a status, a Top and a Left value given as
        /// strings, a list of transition status references, and a list of group-id lists.
        /// </summary>
        public class Workflow
        {
            public string UseFromProcessRef { get; set; } 

            public bool AllowAll { get; set; } 

            public List<WorkflowItem> Item { get; set; } 

            public Workflow()
            {
                Item = new List<WorkflowItem>();
            }


            public class WorkflowItem
            {
                public string StatusFieldRef { get; set; } 

                public string Top { get; set; } 

                public string Left { get; set; } 

                public List<string> TransitionStatusFieldRef { get; set; } 

                public List<List<int>> Groups { get; set; } 

                /// <summary>
                /// Both lists start empty, so a new item can be filled without null checks.
                /// </summary>
                public WorkflowItem()
                {
                    TransitionStatusFieldRef = new List<string>();
                    Groups = new List<List<int>>();
                }
            }
        }
    }
}
