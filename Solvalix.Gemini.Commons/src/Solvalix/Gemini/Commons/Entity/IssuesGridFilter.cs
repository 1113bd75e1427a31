/*
 * Adds the grid's chosen display columns to an issues filter. Building from a plain IssuesFilter
 * starts with no columns, while copying another grid filter takes its columns into a new list.
 */
using Solvalix.Foundation.Commons.Entity;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(IssuesGridFilter))]
    public class IssuesGridFilter : IssuesFilter
    {
        public List<UserIssuesView> DisplayColumns { get; set; }
        
        public IssuesGridFilter()
        {
            DisplayColumns = new List<UserIssuesView>();
        }

        public IssuesGridFilter(IssuesFilter filter)
            : base(filter)
        {
            DisplayColumns = new List<UserIssuesView>();
        }

        public IssuesGridFilter(IssuesGridFilter filter)
            : base(filter)
        {
            // A new list holding the same column objects, so adding or removing columns on one
            // filter leaves the other's list unchanged.
            DisplayColumns = new List<UserIssuesView>(filter.DisplayColumns);
        }
    }
}
