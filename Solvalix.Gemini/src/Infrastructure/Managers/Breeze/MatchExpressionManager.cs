/*
 * Exposes create, read, update and delete for match expressions held in GeminiContext, and wraps
 * each write in before/after event dispatches tagged with the current user. Reads go straight to
 * the store, with no cache or conversion. Create passes the entity through BeforeCreated, saves
 * whatever that returns, then raises AfterCreated with the stored result. Update and Delete first
 * load the stored record so that both event calls receive the prior state.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Infrastructure.Managers.Breeze
{
    public class MatchExpressionManager : BaseManager
    {
        /// <summary>
        /// Takes the cache, user context and data context of an existing manager, so both managers
        /// work on the same request state.
        /// </summary>
        public MatchExpressionManager(BaseManager manager)
            : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }

        public MatchExpressionManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext)
        {
        }

        public List<MatchExpression> GetAll()
        {
            var matchExpressions = GeminiContext.MatchExpressions.GetAll();
            return matchExpressions;
        }

        public MatchExpression Get(int id)
        {
            return GeminiContext.MatchExpressions.Get(id);
        }

        public MatchExpression Create(MatchExpression matchExpression)
        {
            matchExpression = GeminiEventDispatcher.Instance.BeforeCreated(UserContext.User.Entity, matchExpression);
            matchExpression = GeminiContext.MatchExpressions.Create(matchExpression);
            GeminiEventDispatcher.Instance.AfterCreated(UserContext.User.Entity, matchExpression);
            return matchExpression;
        }

        public MatchExpression Update(MatchExpression matchExpression)
        {
            var oldMatchExpression = GeminiContext.MatchExpressions.Get(matchExpression.Id);
            // Whatever the dispatcher returns is what gets saved. The record loaded above is
            // passed alongside it so handlers can compare old and new values.
            matchExpression = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, matchExpression, oldMatchExpression);
            matchExpression = GeminiContext.MatchExpressions.Update(matchExpression);
            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, matchExpression, oldMatchExpression);
            
            return matchExpression;
        }

        public void Delete(int id)
        {
            // Loaded before the delete, because both event calls need the record and it is gone
            // from the store afterwards.
            var oldMatchExpression = GeminiContext.MatchExpressions.Get(id);
            GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, oldMatchExpression);
            GeminiContext.MatchExpressions.Delete(id);
            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, oldMatchExpression);
        }
    }
}
