/*
 * Groups named rules with their actions, and converts each list to and from a JSON string through
 * protected properties marked JsonIgnore.
 */
using Solvalix.Foundation.Commons.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solvalix.Gemini.Infrastructure.Upgrades._693
{
    public class RulesActions693
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public List<Rule693> Rules { get; set; }

        [JsonIgnore]
        protected string RulesData
        {
            get
            {
                return Rules.ToJson();
            }
            set
            {
                try
                {
                    // A parse error is swallowed and leaves Rules as it was; otherwise Rules
                    // becomes the parsed list or, with no value, a new empty list.
                    Rules = value.HasValue() ? value.FromJson<List<Rule693>>() : new List<Rule693>();
                }
                catch
                {
                }
            }
        }

        public List<Action693> Actions { get; set; }

        [JsonIgnore]
        protected string ActionsData
        {
            get
            {
                return Actions.ToJson();
            }
            set
            {
                try
                {

                    // Follows the same rules as RulesData's setter, applied to Actions.
                    Actions = value.HasValue() ? value.FromJson<List<Action693>>() : new List<Action693>();
                }
                catch
                {
                }
            }
        }
    }
}
