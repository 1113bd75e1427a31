/*
 * Carries issue counts and time totals for one version. The open count and both percentages are
 * derived from TotalIssues and ClosedIssues. The setters of these derived properties discard
 * whatever is assigned.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity {
	[Serializable()]
	[XmlInclude(typeof(VersionSummaryEN))]
	public class VersionSummaryEN: BaseEN {
		public int 			VersionID 			{ get; set; }
		public int			VersionOrder		{ get; set; }
		public int 	TotalIssues 		{ get; set; }
		public int OpenIssues 
		{ 
			get { return this.TotalIssues - this.ClosedIssues;  }
			set { }
		}
		public int 		ClosedIssues 		{ get; set; }
		public VersionEN 	Version 			{ get; set; }

		public int EstimatedHours	{ get; set; }
		public int EstimatedMinutes	{ get; set; }

		public int TimeLoggedHours	{ get; set; }
		public int TimeLoggedMinutes	{ get; set; }

		public int TimeRemainingHours	{ get; set; }
		public int TimeRemainingMinutes	{ get; set; }

		public int VersionAttributeCount {get; set;}


		public int PercentageOpen 
		{
			// Integer division truncates: 3 total and 1 closed give 2 open, so 200/3 gives 66
			// percent open and 33 closed, summing to 99. A total of zero returns 0 instead of
			// dividing.
			get{ return (this.TotalIssues != 0) ? Convert.ToInt32(this.OpenIssues*100/this.TotalIssues) : 0; }
			set { }
		}

		public int PercentageClosed
		{
			get { return (this.TotalIssues != 0) ? Convert.ToInt32(this.ClosedIssues * 100 / this.TotalIssues) : 0; }
			set { }
		}
	}
}
