/*
 * One SLA condition as field, operator and value text, applying to a list of project ids that
 * starts empty.
 */
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Entity.SLA
{
    public class Rule
    {
        public int Id { get; set; }
        public List<int> ProjectId { get; set; }
        public string Field { get; set; }
        public string Operator { get; set; }
        public string Value { get; set; }
        public Rule()
        {
            ProjectId = new List<int>();
        }
    }
}
