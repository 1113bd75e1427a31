/*
 * After the upgrade, rewrites stored rules in gemini_rulesactions so that values in list-type rule
 * fields are separated by "|" instead of ",". Each row is read into RulesActions693, and its
 * matching rules are edited in memory. A row is written back as JSON only when at least one of its
 * rules changed.
 */
using System;
using System.Linq;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Infrastructure.Upgrades._693;
using MvcMiniProfiler.Helpers.Dapper;

namespace Solvalix.Gemini.Infrastructure.Upgrades
{
    /// <summary>
    /// Custome Data Upgrade 
    /// </summary>
    class Upgrade693 : BaseUpgrader
    {
        public Upgrade693(string filename, string version, string fromVersion, BaseUpgrader previousUpgrader = null)
            : base(filename, version, fromVersion, previousUpgrader)
        {
        }

        #region Code
        public override bool RunCodeAfterUpgrade()
        {
            // Run Sql 
            using (var conn = GetConnection())
            {
                conn.Open();

                string sql = " SELECT Id, Rules As RulesData, Actions as AtionsData, Name FROM gemini_rulesactions";

                var results = conn.Query<RulesActions693>(sql).ToList();

                foreach(var item in results)
                {
                    bool modified = false;

                    // The empty string is included, so rules whose Field is empty are rewritten
                    // too; the match is on the lower-cased field name.
                    var listTypes = new [] { "status", "type", "resolution", "priority", "component", "version", "projectlabel"
                        , "project", "severity", "source", "sourcetype", "sla", "commentsource", "commentsourcetype" , "issue", "resource"
                        , "reportedby", "user", "" };

                    var rulesList = item.Rules.Where(s => listTypes.Contains(s.Field.ToLower()));

                    foreach (var rule in rulesList)
                    {
                        if (rule.Value.IndexOf(",", StringComparison.Ordinal) >= 0)
                        {
                            // Example: "a,b, c" becomes "a|b| c" and then "a|b, c", so only commas
                            // with no following space become separators.
                            rule.Value = rule.Value.Replace(",", "|");

                            rule.Value = rule.Value.Replace("| ", ", "); // Replace Tags with comma Tags

                            modified = true;
                        }

                        
                    }

                    if (modified)
                    {
                        sql = "UPDATE gemini_rulesactions SET Rules = @data WHERE Id = @Id";

                        // The whole Rules list of the row is serialised back, not only the changed
                        // rules.
                        conn.Execute(sql, new { Id = item.Id, data = item.Rules.ToJson() });
                    }
                }
            }

            // The base step runs after the data rewrite.
            return base.RunCodeAfterUpgrade();
        }
        #endregion
    }
}
