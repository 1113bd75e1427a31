/*
 * Describes one calendar event and the options of a calendar view. Event start and end are held as
 * seconds since the Unix epoch, set from DateTime values by SetStartDate and SetEndDate.
 */
using System;

namespace Solvalix.Gemini.Models
{
    public class CalendarItem
    {
        public int RefId { get; set; }
        public string Id { get; set; }
        public string Title { get; set; }
        public bool AllDay { get; set; }
        public double Start { get; set; }
        /// <summary>
        /// DateTime subtraction ignores DateTimeKind, so a local time is counted as if it were on
        /// the epoch's clock. For example, noon on the day after the epoch gives 86400 + 43200 =
        /// 129600. Fractions of a second are kept in the double.
        /// </summary>
        public void SetStartDate(DateTime startdate)
        {
            var start = startdate - new DateTime(1970, 1, 1);
            Start = start.TotalSeconds;
        }
        public double End { get; set; }
        public void SetEndDate(DateTime end)
        {
            // Same conversion as SetStartDate, written in one expression; a date before the epoch
            // gives a negative value.
            End = (end - new DateTime(1970, 1, 1)).TotalSeconds;
        }
        public string Url { get; set; }
        public string ClassName { get; set; }
        public bool Editable { get; set; }
        public string Color { get; set; }
        public string BackgroundColor { get; set; }
        public string BorderColor { get; set; }
        public string TextColor { get; set; }
        public string Description { get; set; }
        public bool Draggable { get; set; }
        public bool Resizable { get; set; }
        public string ColorText { get; set; }
    }
    
    /// <summary>
    /// The shown date is held as separate year, month and day numbers that are not checked to form
    /// a real date here.
    /// </summary>
    public class CalendarOptions
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public int Day { get; set; }
        public string CurrentView { get; set; }
        public bool ShowStart { get; set; }
        public bool ShowDue { get; set; }
        public bool ShowDuration { get; set; }
        public string ColorMode { get; set; }
    }
}
