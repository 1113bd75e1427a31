using Solvalix.Gemini.Data.Issues;
using System;
using System.Data.SqlClient;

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
            using (SqlConnection conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();

                using (var cmd = new SqlCommand(@"IF (EXISTS (SELECT * 
                     FROM INFORMATION_SCHEMA.TABLES 
                     WHERE TABLE_NAME = 'gemini_issues'))
                    BEGIN
                        SELECT 1
                    END
                    ELSE 
                    BEGIN
                        SELECT 0
                    END", conn))
                {
                    var result = cmd.ExecuteScalar();

                    try
                    {
                        // The catch returns null when the result does not convert.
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
