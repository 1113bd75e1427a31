/*
 * Names a report file and lists the ids of groups permitted to use it. Groups is stored as JSON
 * text through Groups_Persist, while GroupNames is left out of JSON and is not filled here.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity.Security 
{ 
    /// <summary>
    /// Report permissions.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ReportPermission))]
    public class ReportPermission : BaseEntity 
    {
        /// <summary>
        /// Name of the report.
        /// </summary>
		public string Name { get; set; }

        /// <summary>
        /// Filename the report is to be found on the disk at.
        /// </summary>
        public string Filename { get; set; }
            
        public List<int> Groups { get; set;}

        protected string Groups_Persist
        { 
            set
            {
                // Null or empty text gives a new empty list; otherwise the text is parsed as a
                // JSON array of ints.
                Groups = value.HasValue() ? value.FromJson<List<int>>() : new List<int>();
            }
            
            get
            {
                return Groups.ToJson();
            }
        }

        public ReportPermission()
        {
            // Filename is given no default and starts null.
            Name = string.Empty;
            Groups = new List<int>();
        }             

        public override bool IsValidForCreate()
        {
            return true;
        }
 
        public override bool IsValidForEdit()
        {
            return true;
        }

        [JsonIgnore]
        public string GroupNames { get; set; }
	      
    } 
} 
