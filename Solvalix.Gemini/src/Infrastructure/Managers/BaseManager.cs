/*
 * Provides the shared base for managers that turn stored entities into enriched DTOs for the
 * current user. The non-generic class holds the cache container, user context and Gemini context,
 * which are set once in the constructor. It adds helpers for time-zone conversion, localization,
 * expletive masking and hierarchy indentation, plus empty virtual hooks for cards, edit forms and
 * grids. The generic subclass reads entities from an optional typed cache, falls back to a
 * business object, converts them through the abstract ConvertInternal, and keeps each DTO by id in
 * a per-instance dictionary. Create, Update and Delete wrap the business call with before and
 * after event dispatch and drop the kept DTO where needed.
 */
#region using


using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Caching;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Extensibility;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using System.Web.Hosting;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Core;
using System.Web.Mvc;



#endregion

namespace Solvalix.Gemini.Infrastructure.Managers
{


    public abstract class BaseManager
    {
        #region Properties

        public ICacheContainer Cache { get; protected internal set; }

        public UserContext UserContext { get; private set; }

        public IGeminiContext GeminiContext { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseManager" /> class.
        /// </summary>
        /// <param name="cache">The cache.</param>
        /// <param name="userContext">The user context.</param>
        /// <param name="geminiContext">The gemini context.</param>
        public BaseManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
        {
            Cache = cache;
            UserContext = userContext;
            GeminiContext = geminiContext;
        }

        #endregion

        #region Non-Overridable

        /// <summary>
        /// Overwrites the entity's own Created and Revised fields with values converted to the
        /// current user's time zone, so the passed entity itself is changed; UserContext.User must
        /// be set.
        /// </summary>
        protected void ConvertDates(BaseEntity entity)
        {
            entity.Created = entity.Created.ToLocal(UserContext.User.TimeZone);
            entity.Revised = entity.Revised.ToLocal(UserContext.User.TimeZone);
        }

        public DateTime? ParseDate(string date)
        {
            return ParseDateString.GetDateForString(date);
        }

        protected string GetResource(ItemAttributeVisibility attribute, Resourcing options = Resourcing.None)
        {
            return LocalizationHelper.FromAttributeToResource(UserContext, attribute, options);
        }

        protected string GetResource(string id, Resourcing options = Resourcing.None)
        {
            return LocalizationHelper.GetResource(UserContext, id, options);
        }

        /// <summary>
        /// Calls the same LocalizationHelper.GetResource as GetResource(string, Resourcing), so
        /// both return the same text for the same id and options.
        /// </summary>
        protected string GetResourceTemplate(string id, Resourcing options = Resourcing.None)
        {
            return LocalizationHelper.GetResource(UserContext, id, options);
        }

        /// <summary>
        /// Treats both null and 0 as the all-projects selection: IsAllProjects(null) and
        /// IsAllProjects(0) are true, IsAllProjects(5) is false.
        /// </summary>
        public bool IsAllProjects(int? projectId)
        {
            return projectId == null || projectId.Value == 0;
        }

        #endregion

        #region Virtuals
        /// <summary>
        /// These hooks do nothing by default; derived managers override the ones they need.
        /// </summary>
        public virtual void OnNavigationCardAdded(NavigationCard card)
        {

        }

        public virtual void OnNavigationCardRemoved(NavigationCard card)
        {

        }

        public virtual CardDataModel OnNavigationCardShowData(NavigationCard card)
        {
            return new CardDataModel();
        }

        /// <summary>
        /// The default form carries only the id as text and no fields.
        /// </summary>
        public virtual FormModel GetEditFields(BaseController controller, ProjectTemplatePageType pageType, int id, HttpRequestBase request, bool isInlineEdit, bool includeProjectsField = false, string property = null)
        {
            return new FormModel(id.ToString());
        }

        public virtual InlineEditRender SaveEdits(BaseController controller, ProjectTemplatePageType pageType, ref int id, HttpRequestBase request, bool checkPermission = false)
        {
            return new InlineEditRender();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Masks each cached word as a whole word, ignoring case, with the same number of
        /// asterisks; Regex.Escape makes regex metacharacters in a word match literally. With the
        /// word "darn", "Darn it" becomes "**** it", while "darned" is left alone because of the \b
        /// boundaries.
        /// </summary>
        protected string ReplaceExpletives(string input)
        {
            foreach (string word in Cache.Expletives.ExpletivesGet())
            {
                Regex rgx = new Regex("\\b" + Regex.Escape(word) + "\\b", RegexOptions.IgnoreCase);
                input = rgx.Replace(input, new string('*', word.Length));
            }
            return input;
        }

        #endregion

        #region Utility Functions



        /// <summary>
        /// Builds an indent of three middle dots per level plus a trailing space: level 2 gives six
        /// dots and a space, and level 0 gives an empty string. A negative level makes the string
        /// constructor throw.
        /// </summary>
        protected string GetHierachyLevel(int level)
        {
            if (level == 0)
                return string.Empty;
            return new string('·', level * 3) + ' ';
        }
        #endregion

        #region Grids

        public virtual List<IssueDto> GetItems(NavigationCard card)
        {
            return new List<IssueDto>();
        }
        #endregion
    }
    #region Business Engine
    /// <summary>
    /// TEntity is the stored type, TDto the enriched result, TBusiness the persistence object and
    /// TCache an optional entity cache; MyBusiness must always be supplied, while MyCache may be
    /// left at its default.
    /// </summary>
    public abstract class BaseManager<TEntity, TDto, TBusiness, TCache> : BaseManager
        where TEntity : Solvalix.Foundation.Commons.Entity.Base
        where TBusiness : IBusiness<TEntity, UserContext>
        where TCache : IBaseCache<TEntity>
    {
        #region Variables

        // dto entity cache, holds the enriched dto objects
        protected Dictionary<int, TDto> LocalCache;

        #endregion

        #region Properties

        protected TBusiness MyBusiness { get; set; }

        protected TCache MyCache { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseManager{TEntity, TDto, TBusiness, TCache}" /> class.
        /// </summary>
        /// <param name="cache">The cache.</param>
        /// <param name="userContext">The user context.</param>
        /// <param name="geminiContext">The gemini context.</param>
        /// <param name="myBusiness">My business.</param>
        /// <param name="myCache">My cache.</param>
        public BaseManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext, TBusiness myBusiness, TCache myCache = default(TCache))
            : base(cache, userContext, geminiContext)
        {
            MyBusiness = myBusiness;
            // When myCache is omitted it stays default, so Get and GetAll go straight to
            // MyBusiness.
            MyCache = myCache;
            // Starts empty for each manager instance, so kept DTOs last only as long as this
            // manager.
            LocalCache = new Dictionary<int, TDto>();
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Converts the entity to a dto
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public virtual TDto Convert(TEntity entity)
        {
            // A null entity yields the default DTO without calling ConvertInternal or touching
            // LocalCache.
            if (entity == null)
            {
                return default(TDto);
            }

            TDto dto = ConvertInternal(entity);
            // Only the first non-null DTO per id is kept. A later conversion of the same id still
            // runs ConvertInternal and returns the new DTO, but LocalCache keeps the earlier one,
            // which is why Update evicts first.
            if (dto != null && !LocalCache.ContainsKey(entity.Id))
            {
                LocalCache.Add(entity.Id, dto);
            }
            return dto;
        }

        /// <summary>
        /// Converts the entities to dtos
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        public virtual List<TDto> Convert(List<TEntity> entities)
        {
            // Keeps input order and length; null entries become default DTOs, and each converted
            // item is kept by id.
            List<TDto> dtos = new List<TDto>(entities.Count);

            entities.ForEach(e => dtos.Add(Convert(e)));

            return dtos;
        }

        /// <summary>
        /// Gets the specified dto by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual TDto Get(int id)
        {
            // Lookup order is the kept DTO, then MyCache if set, then MyBusiness. For example, id
            // 7 that is not kept and not in the cache is loaded from the business object and then
            // kept by Convert.
            if (LocalCache.ContainsKey(id))
            {
                return LocalCache[id];
            }

            TEntity entity = default(TEntity);

            if (MyCache != null)
            {
                entity = MyCache.Get(id);
            }
                
            if (entity == null)
                entity = MyBusiness.Get(id);

            return Convert(entity);
        }

        public virtual List<TDto> Get(List<int> ids)
        {
            List<TDto> result = new List<TDto>();

            // Ids that resolve to null are dropped, so the result can be shorter than ids; a
            // repeated id gives repeated entries.
            foreach (int id in ids)
            {
                TDto obj = Get(id);

                if (obj != null)
                {
                    result.Add(obj);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets all the dtos
        /// </summary>
        /// <returns></returns>
        public virtual List<TDto> GetAll()
        {
            // When MyCache is set it alone supplies the list, with no fallback to the business
            // object.
            List<TEntity> items = MyCache != null ? MyCache.GetAll() : MyBusiness.GetAll();

            return Convert(items);
        }

        /// <summary>
        /// Creates and returns an enriched dto object based on the passed in entity
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public virtual TDto Create(TEntity entity)
        {
            // The before-create handler may return a replacement entity, which is cast back to
            // TEntity; the dynamic casts make the dispatcher overload be chosen at run time by the
            // entity's actual type.
            entity = (TEntity)GeminiEventDispatcher.Instance.BeforeCreated(this.UserContext.User.Entity, (dynamic)entity);

            entity = MyBusiness.Create(entity);
            GeminiEventDispatcher.Instance.AfterCreated(this.UserContext.User.Entity, (dynamic)entity);

            return Convert(entity);
        }
        public virtual TDto Update(TEntity entity)
        {
            // Loads the stored state before saving so the before and after handlers receive both
            // the old and the new entity.
            TEntity oldEntity = this.MyBusiness.Get(entity.Id);

            entity = (TEntity)GeminiEventDispatcher.Instance.BeforeUpdated(this.UserContext.User.Entity, (dynamic)entity, (dynamic)oldEntity);

            entity = MyBusiness.Update(entity);

            GeminiEventDispatcher.Instance.AfterUpdated(this.UserContext.User.Entity, (dynamic)entity, (dynamic)oldEntity);

            //clear local cache
            if (LocalCache.ContainsKey(entity.Id))
            {
                LocalCache.Remove(entity.Id);
            }
            // Since the old DTO was removed above, Convert keeps this fresh DTO, so later Get
            // calls return the updated values.
            return Convert(entity);
        }

        /// <summary>
        /// Deletes the specified id
        /// </summary>
        /// <param name="id"></param>
        public virtual void Delete(int id)
        {
            // Reads the entity before deleting it so AfterDeleted still receives its data.
            TEntity e = this.MyBusiness.Get(id);

            GeminiEventDispatcher.Instance.BeforeDeleted(this.UserContext.User.Entity, (dynamic)e);

            MyBusiness.Delete(id);

            if (LocalCache.ContainsKey(id))
            {
                LocalCache.Remove(id);
            }

            GeminiEventDispatcher.Instance.AfterDeleted(this.UserContext.User.Entity, (dynamic)e);
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Converts the input entity to an enriched dto object
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected abstract TDto ConvertInternal(TEntity entity);
        #endregion
    }

   
    #endregion
}
