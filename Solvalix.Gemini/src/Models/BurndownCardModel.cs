/*
 * Holds burndown card settings: a version id, a days string, an item-or-hour count type, a filter
 * and the statuses to treat as closed. First, Second and Third give positional access to the first
 * three settings. JsonIgnore leaves them out of JSON output.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Models
{
    public class BurndownCardModel
    {
        public int VersionId { get; set; }
        public string Days { get; set; }

        public CountTypes ItemHour { get; set; }

        public IssuesFilter Filter { get; set; }

        public List<string> StatusesAsClosed { get; set; }

        [JsonIgnore]
        public int First
        {
            get
            {
                return VersionId;
            }
        }

        [JsonIgnore]
        public string Second
        {
            get
            {
                return Days;
            }
        }

        [JsonIgnore]
        public string Third
        {
            get
            {
                // Uses the enum member name through ToString, so renaming a CountTypes member
                // changes this string.
                return ItemHour.ToString();
            }
        }

        public BurndownCardModel()
        {
            StatusesAsClosed = new List<string>();
        }
    }
}
