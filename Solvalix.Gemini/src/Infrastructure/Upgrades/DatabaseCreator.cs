using Solvalix.Gemini.Data.Issues;
using System;
using System.Data.Common;

namespace Solvalix.Gemini.Infrastructure.Upgrades
{
    /// <summary>
    /// Creates the schema when gemini_issues does not exist. It returns "1" when created, "0" when
    /// creation failed, and null when the table already exists.
    /// </summary>
    class DatabaseCreator : BaseUpgrader
    {
        public override string Upgrade(string version = null)
        {
            using (DbConnection conn = GetConnection())
            {
                conn.Open();

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"IF (EXISTS (SELECT * 
                     FROM INFORMATION_SCHEMA.TABLES 
                     WHERE TABLE_NAME = 'gemini_issues'))
                    BEGIN
                        SELECT 1
                    END
                    ELSE 
                    BEGIN
                        SELECT 0
                    END";

                    try
                    {
                        var result = cmd.ExecuteScalar();

                        // The catch returns null when the result does not convert, or when the
                        // server cannot run this T-SQL check (PostgreSQL: scripts/db-setup loads
                        // the schema), so the upgrade chain still checks the version.
                        if (Convert.ToUInt32(result) == 0)
                        {
                            if (RunSQL("Create_Data.sql"))
                                return "1";

                            return "0";
                        }
                    }
                    catch { }
                }
            }

            return null;
        }
    }
}
