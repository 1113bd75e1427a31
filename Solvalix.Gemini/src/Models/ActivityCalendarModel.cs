/*
 * Holds a list of value and text options plus the selected value as a string.
 */
using System.Collections.Generic;

namespace Solvalix.Gemini.Models
{
    public class ActivityCalendarModel : BaseModel
    {
        public IList<ValueTextPair> ColorByValues { get; set; }
        public string ColorBySelected { get; set; }
    }
}
