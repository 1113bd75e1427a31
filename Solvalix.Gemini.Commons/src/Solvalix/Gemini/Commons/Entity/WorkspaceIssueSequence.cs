/*
 * Keeps a list of int pairs for a card and persists it through the protected Sequence_Persist
 * string as JSON.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlIncludeAttribute(typeof(WorkspaceIssueSequence))]
    public class WorkspaceIssueSequence : BaseEntity
    {
        public int CardId { get; set; }

        public List<Pair<int, int>> Sequence { get; set; } 
        /// <summary>
        /// A blank stored value gives an empty list rather than null.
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
                    Sequence = value.FromJson<List<Pair<int, int>>>();
                else
                    Sequence = new List<Pair<int, int>>();
            }
        }

        /// <summary>
        /// Starts empty, so Sequence can be added to before any load.
        /// </summary>
        public WorkspaceIssueSequence()
        {
            Sequence = new List<Pair<int, int>>();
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
