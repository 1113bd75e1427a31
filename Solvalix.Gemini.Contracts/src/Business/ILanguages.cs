using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.System;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// Languages that content can be translated into.
    /// </summary>
    public interface ILanguages : IBusiness<Language, UserContext>
    {
    }
}
