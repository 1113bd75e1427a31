/*
 * Serves Screen entities through BaseManager, wiring in the Screens source from the Gemini context
 * and the screen cache; a second constructor reuses another manager's cache and contexts.
 */
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Infrastructure.Managers;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class ScreenManager : BaseManager<Screen, Screen, IScreens, IScreenCache>
	{
        
        public ScreenManager(BaseManager manager)
            : this(manager.Cache, manager.UserContext, manager.GeminiContext)
		{
		}

        public ScreenManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext, geminiContext.Screens, cache.Screens)
		{
		}

        /// <summary>
        /// Entity and output types match, so the instance is returned as is.
        /// </summary>
        protected override Screen ConvertInternal(Screen entity)
		{
			return entity;
		}
	}
}
