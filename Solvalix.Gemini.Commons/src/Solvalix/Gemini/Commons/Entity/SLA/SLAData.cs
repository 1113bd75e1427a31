using Newtonsoft.Json;
using System;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Commons.Entity.SLA
{
    [Serializable]
    [XmlInclude(typeof(SLAData))]
    public class SLAData : BaseEntity
    {
        /// <summary>
        /// Numeric fields default to zero: Time 0, start and end 00:00, and Is24x7 false. Strings
        /// stay null.
        /// </summary>
        public SLAData() : base()
        {
        }

        /// <summary>
        /// Name/label of the SLA.
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
		/// Description to help admins what is this SLA is for. Do not display on portal or in a form. 
		/// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Priority sequence of the SLA. Rules will be processed in ascending order.
        /// </summary>
        public int Sequence { get; set; }

        /// <summary>
        /// Total SLA time in minutes allowed to achieve before it is considered breached.
        /// </summary>
        public int Time { get; set; }

        /// <summary>
		/// Does the SLA operate on a 24 hour basis or through set work hours?
		/// If the SLA does not operate 24x7 then the following attributes are used to determine
        /// when clock ticks are considered used vs pauses in the SLA clock.
		/// </summary>
        public bool Is24x7 { get; set; }

        /// <summary>
		/// Hour of the day to start SLA clock tick, in the time zone specificed below. 
		/// </summary>
        public int StartDayHour { get; set; }

        /// <summary>
        /// Minute of the day to start SLA clock tick, in the time zone specificed below. 
        /// </summary>
        public int StartDayMinute { get; set; }

        /// <summary>
        /// Hour of the day to finish SLA clock tick, in the time zone specificed below. 
        /// </summary>
        public int EndDayHour { get; set; }

        /// <summary>
		/// Minute of the day to finish SLA clock tick, in the time zone specificed below. 
		/// </summary>
        public int EndDayMinute { get; set; }

        /// <summary>
		/// What rules are used to determine if a case should enter this SLA. 
		/// </summary>
        public int? EntryRules { get; set; }

        /// <summary>
		/// What rules are used to determine if a case should pause this SLA. 
		/// </summary>
        public int? PauseRules { get; set; }

        /// <summary>
		/// What rules are used to determine if a case should resume this SLA.
        /// </summary>
        public int? ResumeRules { get; set; }

        /// <summary>
        /// What rules are used to determine if a case should stop this SLA.
		/// </summary>
        public int? StopRules { get; set; }

        /// <summary>
        /// Which Timezone does the SLA execute in, specified by Microsoft identifier.
        /// </summary>
        public string TimeZone { get; set; }

        /// <summary>
		/// Which calendar defines the working days and holidays? 
		/// </summary>
        public int? CalendarId { get; set; }

        /// <summary>
        /// Null when TimeZone is empty or is not a known system id, because lookup errors are
        /// swallowed. It is looked up again on every read, not cached, and callers must handle
        /// null.
        /// </summary>
        [JsonIgnore]
        public TimeZoneInfo TimeZoneData
        {
            get
            {
                try {
                    if (TimeZone.HasValue())
                        return TimeZoneInfo.FindSystemTimeZoneById(TimeZone);
                } catch {}

                return null;
            }
        }

        /// <summary>
        /// No validation is done here, so both checks always pass.
        /// </summary>
        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }

        /// <summary>
        /// Time in minutes shown as hours:minutes, with at least two digits each. 90 gives "01:30"
        /// and 1500 gives "25:00", because hours do not wrap at 24.
        /// </summary>
        public string FormattedTime
        {
            get
            {
                return String.Format("{0:00}:{1:00}", (Time / 60), (Time % 60));
            }
        }

        /// <summary>
        /// Same as FormattedTime but with at least three hour digits: 90 gives "001:30".
        /// </summary>
        public string FormattedTime3
        {
            get
            {
                return String.Format("{0:000}:{1:00}", (Time / 60), (Time % 60));
            }
        }

        /// <summary>
        /// Hour 8 and minute 5 give "08:05". The values are not range-checked.
        /// </summary>
        public string StartOfDay
        {
            get
            {
                return String.Format("{0:00}:{1:00}", StartDayHour, StartDayMinute);
            }
        }

        public string EndOfDay
        {
            get
            {
                return String.Format("{0:00}:{1:00}", EndDayHour, EndDayMinute);
            }
        }
    }
}
