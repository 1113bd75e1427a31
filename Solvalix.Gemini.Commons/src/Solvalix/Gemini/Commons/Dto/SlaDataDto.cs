/*
 * Exposes the settings of an SLA entity, such as its name, time, working-day start and end,
 * nullable rule values and time zone, as properties that read through to the entity. A calendar is
 * attached separately by the caller. Instances are ordered by name through one typed Compare.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Entity.SLA;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Dto
{
    public class SlaDataDto : BaseDto, IComparer<SlaDataDto>, IComparer, IComparable<SlaDataDto>, IComparable
    {
        /// <summary>
        /// No parameterless constructor exists, so every instance needs an entity; CalendarDto
        /// stays null until it is set.
        /// </summary>
        public SlaDataDto(SLAData entity)
        {
            Entity = entity;
        }

        [JsonProperty("BaseEntity")]
        public new SLAData Entity { get => (SLAData)base.Entity; set => base.Entity = value; }

        public CalendarDto CalendarDto { get; set; }

        // Properties
        public int Id => Entity.Id;
        public string Name => Entity.Name;
        public string Description => Entity.Description;
        public int Sequence => Entity.Sequence;
        public int Time => Entity.Time;
        public bool Is24x7 => Entity.Is24x7;

        public int StartDayHour => Entity.StartDayHour;

        public int StartDayMinute => Entity.StartDayMinute;

        public int EndDayHour => Entity.EndDayHour;

        public int EndDayMinute => Entity.EndDayMinute;

        /// <summary>
        /// These four return the entity's nullable values unchanged, so null passes through to
        /// callers.
        /// </summary>
        public int? EntryRules => Entity.EntryRules;

        public int? PauseRules => Entity.PauseRules;

        public int? ResumeRules => Entity.ResumeRules;

        public int? StopRules => Entity.StopRules;

        public string TimeZone => Entity.TimeZone;

        // Methods
        public int Compare(SlaDataDto x, SlaDataDto y)
        {
            // Nulls sort last; otherwise names compare culture-sensitively, and x's name must be
            // non-null.
            if (x == null)
                return 1;

            if (y == null)
                return -1;

            return x.Entity.Name.CompareTo(y.Entity.Name);
        }

        public int Compare(object x, object y)
        {
            return Compare(x as SlaDataDto, y as SlaDataDto);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as SlaDataDto);
        }

        public int CompareTo(SlaDataDto other)
        {
            return Compare(this, other);
        }
    }
}
