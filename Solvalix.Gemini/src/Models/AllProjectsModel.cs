/*
 * Groups projects under labels for an all-projects view. Each LabelBag holds a label, a count and
 * its project list, and the outer model keeps the bags plus an overall total. The label, the
 * collections and the count start empty or zero rather than null.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Models
{
    public class AllProjectsModel : BaseModel
    {
        public int TotalProjectsCount { get; set; }

        public class LabelBag
        {
            public string Label { get; set; }

            /// <summary>
            /// Set separately from TheProjects; nothing here keeps it equal to the list's count.
            /// </summary>
            public int NumberOfProjects { get; set; }

            public List<ProjectDto> TheProjects { get; set; }

            public LabelBag()
            {
                Label = string.Empty;
                NumberOfProjects = 0;
                TheProjects = new List<ProjectDto>();
            }
        }
        public List<LabelBag> Labels { get; set; }

        public AllProjectsModel()
        {
            Labels = new List<LabelBag>();
        }
    }
}
