/*
 * Bundles, for one project, lists of int pairs for eight kinds of metadata: types, priorities,
 * severities, statuses, resolutions, link types, time types and custom fields.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Commons.Meta
{
    public class ProjectTemplateMove
	{
        public int ProjectId { get; set; }

        public List<Pair<int, int>> Type { get; set; }
                                                
        public List<Pair<int, int>> Priority { get; set; }
        
        public List<Pair<int, int>> Severity { get; set; }

        public List<Pair<int, int>> Status { get; set; }

        public List<Pair<int, int>> Resolution { get; set; }
				
        public List<Pair<int, int>> LinkType { get; set; }

        public List<Pair<int, int>> TimeType { get; set; }

        public List<Pair<int, int>> CustomField { get; set; }

        /// <summary>
        /// Every list starts empty, and no checks are made on the pairs, so duplicate entries pass
        /// through as given.
        /// </summary>
        public ProjectTemplateMove()
        {
            Type = new List<Pair<int, int>>();
            Priority = new List<Pair<int, int>>();
            Severity = new List<Pair<int, int>>();
            Status = new List<Pair<int, int>>();
            Resolution = new List<Pair<int, int>>();
            LinkType = new List<Pair<int, int>>();
            TimeType = new List<Pair<int, int>>();
            CustomField = new List<Pair<int, int>>();
        }
    }
}
