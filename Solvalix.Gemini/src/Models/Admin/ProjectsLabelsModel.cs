/*
 * Holds the rows of the project label list, each with a label's id, its name and one display
 * string of its project names.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Models.Admin
{
    public class ProjectsLabelsModel : BaseAdminModel
    {
        public List<LabelModel> Labels { get; set; }

        public ProjectsLabelsModel()
        {
            // Starts empty, so rows can be added straight away without a null check.
            Labels = new List<LabelModel>();
        }

        public class LabelModel
        {
            public int Id { get; set; }
            public string Label { get; set; }
            public string Projects { get; set; }
        }
    }
}
