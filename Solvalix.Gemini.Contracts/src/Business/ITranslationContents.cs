using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.System;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// Translated texts per language.
    /// </summary>
    public interface ITranslationContents : IBusiness<TranslationContent, UserContext>
    {
    }
}
