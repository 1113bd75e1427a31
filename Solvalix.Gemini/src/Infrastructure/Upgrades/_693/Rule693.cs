/*
 * Holds one condition as field, operator and value strings, with a project id list that starts
 * empty.
 */
using System.Collections.Generic;

namespace Solvalix.Gemini.Infrastructure.Upgrades._693
{
    public class Rule693
    {
        public int Id { get; set; }
        public List<int> ProjectId { get; set; }
        public string Field { get; set; }
        public string Operator { get; set; }
        public string Value { get; set; }

        public Rule693()
        {
            ProjectId = new List<int>();
        }
    }
}
