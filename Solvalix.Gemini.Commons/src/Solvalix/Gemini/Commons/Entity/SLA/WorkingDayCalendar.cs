/*
 * Describes which weekdays are worked and which dates are not, with JSON string twins for the two
 * lists. Loading through NonWorkingDaysPersists drops old dates, so a load-and-save cycle shrinks
 * the stored list. CombinedNonWorkingDays is not touched by either twin and starts empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Commons.Entity.SLA
{
    public class WorkingDayCalendar : BaseEntity
    {
        public WorkingDayCalendar()
        {
            NonWorkingDays = new List<DateTime>();
            WorkingDays = new List<DayOfWeek>();
            CombinedNonWorkingDays = new List<DateTime>();
        }

        /// <summary>
        /// Name of the working days calendar.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Added description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Any non working days. 
        /// </summary>
		public List<DateTime> NonWorkingDays { get; set; }

        /// <summary>
        /// Days of the week.
        /// </summary>
        public List<DayOfWeek> WorkingDays { get; set; }

        protected virtual string NonWorkingDaysPersists
        {
            get
            {
                return NonWorkingDays.ToJson();
            }
            set
            {
                if (value != null)
                {
                    // Only dates no earlier than six months before today survive, so older entries
                    // are discarded on load; a null value leaves the current list unchanged.
                    NonWorkingDays = value.FromJson<List<DateTime>>().Where(d => d >= DateTime.Today.AddMonths(-6)).ToList();
                }
            }
        }

        protected virtual string WorkingDaysPersists
        {
            get { 
                // Sorted by DayOfWeek, Sunday first, only in the serialised text; the in-memory
                // list keeps its own order.
                return WorkingDays.OrderBy(d => d).ToJson(); 
            }
            set
            {
                if (value != null)
                {
                    WorkingDays = value.FromJson<List<DayOfWeek>>();
                }
            }
        }

        public IList<DateTime> CombinedNonWorkingDays { get; set; }
        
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
