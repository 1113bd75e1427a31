/*
 * Carries aggregate figures for one planner header, and CalculateStats clamps the counts and works
 * out the average progress per issue.
 */
using System;

namespace SolvaLix.Gemini.Commons.Entity
{
	[Serializable()]
	[System.Xml.Serialization.XmlInclude(typeof(PlannerHeaderEN))]
	public class PlannerHeaderEN
	{
        public int IssuesCount { get; set; }

	    public int EstimatedMinutes { get; set; }

	    public int LoggedMinutes { get; set; }

	    public int Progress { get; set; }

	    public int TotalProgress { get; set; }       

        public long TopId { get; set; }

        public long LeftId { get; set; }

        public bool NeedRefresh { get; set; }

	    public string Text { get; set; }

        public void CalculateStats()
        {
            // Progress is reset first so that the early return leaves it at 0.
            Progress = 0;

            if (IssuesCount < 0)
            {
                IssuesCount = 0;
            }

            if (EstimatedMinutes < 0)
            {
                EstimatedMinutes = 0;
            }

            if (LoggedMinutes < 0)
            {
                LoggedMinutes = 0;
            }

            // TotalProgress is not clamped; with no issues the method stops here, which avoids
            // dividing by zero.
            if (IssuesCount == 0)
            {
                return;
            }

            // Integer average, so a TotalProgress of 250 over 3 issues gives 83.
            Progress = TotalProgress / IssuesCount;
        }
	}
}
