/*
 * Holds admin data for a workflow template: an id, a process, a select list and a list of workflow
 * entries, where each entry stores its position, transitions, groups, label and color as strings.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Models.Admin
{
    public class TemplatesWorkflowModel : BaseAdminModel
    {
        
        public int Id { get; set; }
        public string Process { get; set; }
        public SelectList ReferenceWorkflows { get; set; }
        public List<TemplatesWorkflowEditModel> Workflow { get; set; }

        /// <summary>
        /// Starts Workflow as an empty list, so entries can be added without a null check.
        /// </summary>
        public TemplatesWorkflowModel() {
            Workflow = new List<TemplatesWorkflowEditModel>();
        }
        public bool AllowAll { get; set; }

    }

    public class TemplatesWorkflowEditModel
    {
        public string id;
      
        /// <summary>
        /// Position values are strings, not numbers.
        /// </summary>
        public string top;
        public string left;

        public string transitions; //workflow states that you can move to

        public string groups;

        public string label;

        public string color;
    }
}
