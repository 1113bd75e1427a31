/*
 * Stores shared views, which are kept as base SharedView records. Typed callers get them wrapped
 * as SharedView<T>, and lookups by project, user and page type go straight to the repository.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Business
{
	public class SharedViews : BaseBusiness<SharedView, ISharedViewRepository, UserContext>, ISharedViews 
	{
		//==============================================================================================================
		// CONSTRUCTORS

		public SharedViews(ISharedViewRepository repository, UserContext userContext) : base(repository, userContext) { }

		public SharedView<T> Get<T>(int id)
		{
			var view = Get(id);
			return new SharedView<T>(view);
		}

		public SharedView<T> Save<T>(SharedView<T> view)
		{
			// Casting back to the base record lets IsNew choose between the inherited Create and
			// Update. The stored result is then rewrapped as SharedView<T>.
			var baseModel = (SharedView) view;
			if (baseModel.IsNew)
				return new SharedView<T>(Create(baseModel));

			return new SharedView<T>(Update(baseModel));
		}

		public SharedView Get(int? projectId, int userId, ProjectTemplatePageType pageType, string value)
		{
			return Repository.Get(projectId, userId, pageType, value);
		}

		public List<SharedView<T>> Get<T>(int? projectId, int userId, ProjectTemplatePageType pageType)
		{
			var views = Repository.Get(projectId, userId, pageType);

			// The list is sized to the repository result so that each base view maps to one typed
			// wrapper, in the same order.
			List<SharedView<T>> sharedViews = new List<SharedView<T>>(views.Count);

			views.ForEach(d => sharedViews.Add(new SharedView<T>(d)));

			return sharedViews;
		}

        //returns list and not list of T
        public List<SharedView> Get(int? projectId, int userId, ProjectTemplatePageType pageType)
        {
            // A project id of 0 becomes null before the query, so 0 and no project are looked up
            // alike. The typed overload above passes its project id through unchanged.
            if (projectId.HasValue)
            {
                if (projectId.Value == 0)
                    projectId = null;
            }

            var views = Repository.Get(projectId, userId, pageType);

            return views;
        }
	}
}
