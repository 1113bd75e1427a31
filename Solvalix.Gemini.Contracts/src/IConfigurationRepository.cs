/*
 * Repository contract for configuration items, adding reads of the database version as text and of
 * the SQL product version number and edition string.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;

namespace Solvalix.Gemini.Contracts
{
   /// <summary>
   /// IConfigurationRepository Basic Repository Definition
   /// </summary>
    public interface IConfigurationRepository: IRepository<ConfigurationItem, UserContext>
    {
        string GetDBVersion();
        int GetSqlProductVersion();
        string GetSqlEdition();
    }
}
