/*
 * Declares the shared view contract on IBusiness, with three Get overloads keyed by nullable
 * project id, user id and page type.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface ISharedViews : IBusiness<SharedView, UserContext>
    {
        /// <summary>
        /// The generic overload returns SharedView&lt;T&gt; items. Adding a string value, as in the
        /// last overload, yields a single SharedView.
        /// </summary>
        List<SharedView<T>> Get<T>(int? projectId, int userId, ProjectTemplatePageType pageType);

        List<SharedView> Get(int? projectId, int userId, ProjectTemplatePageType pageType);

        SharedView Get(int? projectId, int userId, ProjectTemplatePageType pageType, string value);
    }
}
