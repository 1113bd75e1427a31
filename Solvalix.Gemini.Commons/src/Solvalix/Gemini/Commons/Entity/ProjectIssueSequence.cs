/*
 * Stores an ordered list of int pairs for an optional project, kept as one JSON string through the
 * protected Sequence_Persist property.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Commons.Entity
{
    [global::System.Xml.Serialization.XmlInclude(typeof(ProjectIssueSequence))]
    [Serializable]
    public class ProjectIssueSequence : Solvalix.Foundation.Commons.Entity.BaseEntity
    {
        public ProjectIssueSequence()
        {
            Sequence = new List<Pair<int, int>>();            
        } 

        public int? ProjectId { get; set; }

        /// <summary>
        /// Issue ID pairs
        /// </summary>
        public List<Pair<int, int>> Sequence { get; set; }

        /// <summary>
        /// The getter serializes Sequence. The setter parses the text when it has content and
        /// otherwise starts an empty list, so a blank stored value never leaves Sequence null. The
        /// constructor fills the list directly without going through this setter.
        /// </summary>
        protected string Sequence_Persist
        {
            get
            {
                return Sequence.ToJson();
            }

            set
            {
                if (value.HasValue())
                {
                    Sequence = value.FromJson<List<Pair<int, int>>>();
                }
                else
                {
                    Sequence = new List<Pair<int, int>>(); 
                }
            }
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
}
