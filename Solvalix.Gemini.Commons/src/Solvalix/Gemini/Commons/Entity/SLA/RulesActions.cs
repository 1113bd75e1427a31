/*
 * Groups SLA rules and actions under a name, sequence and set of trigger flags. The Rules and
 * Actions lists each have a protected JSON string twin that serialises the list on read and
 * replaces it on write. Both twins are excluded from the entity's own JSON output.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Commons.Entity.SLA
{
    [global::System.Serializable]
    [XmlInclude(typeof(RulesActions))]
    public class RulesActions : BaseEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public int Sequence { get; set; }
        public int? SLAId { get; set; }
        public bool StopProcessing { get; set; }
        public bool OnBeforeUpdate { get; set; }
        public bool OnBeforeCreate { get; set; }
        public bool OnAfterUpdate { get; set; }
        public bool OnAfterCreate { get; set; }
        public bool OnTimer { get; set; }
        public bool OneTimeAction { get; set; }

        public List<Rule> Rules { get; set; }

        [JsonIgnore]
        protected string RulesData
        {
            get
            {
                return Rules.ToJson();
            }

            set
            {
                try {
                    // Null or empty text yields a new empty list; text that fails to parse is
                    // swallowed, so Rules keeps whatever it held before.
                    Rules = value.HasValue() ? value.FromJson<List<Rule>>() : new List<Rule>();
                }
                catch { }
            }
        }

        public List<Action> Actions { get; set; }
        [JsonIgnore]
        protected string ActionsData
        {
            get
            {
                return Actions.ToJson();
            }

            set
            {
                try {
                    // Same handling as RulesData: empty text gives an empty list and a parse
                    // failure leaves Actions unchanged.
                    Actions = value.HasValue() ? value.FromJson<List<Action>>() : new List<Action>();
                }
                catch { }
            }
        }

        public RulesActions()
        {
            Rules = new List<Rule>();
            Actions = new List<Action>();
            Name = string.Empty;
            Description = string.Empty;
        }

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
