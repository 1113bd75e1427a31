/*
 * Extends a saved report with the settings of a workload report. These are global and project
 * group ids, slider and time intervals, user ids held as one string, and a start and end date.
 * Every property reads and writes its field directly with no checks, so a rule such as start
 * before end is not enforced here.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable()]
    [XmlInclude(typeof(WorkloadReportEN))]
    public class WorkloadReportEN : SavedReportEN
    {
        private int m_GlobalGroupId;
        private int m_ProjectGroupId;
        private int m_SliderInterval;
        private int m_TimeInterval;
        private string m_UserIds;
        private DateTime m_StartDate;
        private DateTime m_Enddate;
        /// <summary>
        /// Leaves the ints at 0, UserIDs at null and both dates at DateTime.MinValue until they are
        /// assigned.
        /// </summary>
        public WorkloadReportEN()
        {
        }

        public int GlobalGroupID
        {
            get
            {
                return m_GlobalGroupId;
            }
            set
            {
                m_GlobalGroupId = value;
            }
        }

        public int ProjectGroupID
        {
            get
            {
                return m_ProjectGroupId;
            }
            set
            {
                m_ProjectGroupId = value;
            }
        }

        public int SliderInterval
        {
            get
            {
                return m_SliderInterval;
            }
            set
            {
                m_SliderInterval = value;
            }
        }

        public int TimeInterval
        {
            get
            {
                return m_TimeInterval;
            }
            set
            {
                m_TimeInterval = value;
            }
        }

        /// <summary>
        /// Stored and returned unchanged as one string; nothing here parses it into separate ids.
        /// </summary>
        public string UserIDs
        {
            get
            {
                return m_UserIds;
            }
            set
            {
                m_UserIds = value;
            }
        }

        public DateTime StartDate
        {
            get
            {
                return m_StartDate;
            }
            set
            {
                m_StartDate = value;
            }
        }
        public DateTime EndDate
        {
            get
            {
                return m_Enddate;
            }
            set
            {
                m_Enddate = value;
            }
        }
    }
}
