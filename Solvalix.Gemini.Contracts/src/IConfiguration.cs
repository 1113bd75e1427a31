/*
 * Business contract for configuration items that also returns the assembled GeminiConfiguration
 * and stores OAuth token bytes supplied by the caller.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;

namespace Solvalix.Gemini.Contracts
{
    public interface IConfiguration : IBusiness<ConfigurationItem, UserContext>
    {
        GeminiConfiguration Get();

        void SaveOAuthToken(byte[] tokenData);
    }
}
