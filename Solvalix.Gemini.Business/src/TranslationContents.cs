/*
 * Declares the translation content business service. It adds no members and only binds the generic
 * base to the translation content entity, its repository and the user context.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.System;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data.System;

namespace Solvalix.Gemini.Business
{
	public class TranslationContents : BaseBusiness<TranslationContent, ITranslationContentRepository, UserContext>, ITranslationContents
	{
		//==============================================================================================================
		// CONSTRUCTORS

		public TranslationContents(ITranslationContentRepository repository, UserContext context) : base(repository, context) { }
	}
}
