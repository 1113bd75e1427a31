/*
 * Forms a tree of summary rows. Each node has a label and a link, lists of GenericEN columns and
 * breakdown entries, and child nodes of its own type in Issues. All three lists start as null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[XmlInclude(typeof(TimeSummaryEN))]
	[Serializable]
	public class TimeSummaryEN : BaseEN
	{
		public TimeSummaryEN() { }

        public string Label { get; set; }        
        public string LabelLink { get; set; }

        public List<GenericEN> Columns { get; set; }
        public List<TimeSummaryEN> Issues { get; set; }
        
        public List<GenericEN> Breakdown { get; set; }
    }
}
