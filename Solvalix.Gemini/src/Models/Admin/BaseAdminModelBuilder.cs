/*
 * Default implementation of the admin builder contract. Access is limited to global admins, and
 * most operations return empty results unless a derived builder overrides them. Shared helpers
 * reorder a list and read or write entity properties by name through reflection. Resequence and
 * GetTemplateId read the Controller's request, so Controller must be set before they are called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Infrastructure.Managers;

namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// Base Admin Model Builder class which is the foundation for all Admin Views
    /// </summary>
    public abstract class BaseAdminModelBuilder : IAdminModelBuilder
    {
        /// <summary>
        /// By default, only global admins pass.
        /// </summary>
        public virtual bool CanAccess()
        {
            return Controller.UserContext.User.IsGlobalAdmin;
        }

        public Gemini.Infrastructure.BaseController Controller { get; set; }

        public virtual BaseAdminModel GetModel()
        {
            return new BaseAdminModel();
        }

        public virtual object SaveData()
        {
            return string.Empty;
        }

        public virtual string SaveProperty(int id, string property, string value)
        {
            return string.Empty;
        }

        public virtual string GetProperty(int id, string property)
        {
            return string.Empty;
        }

        public virtual string DeleteAction(int id)
        {
            return string.Empty;
        }

        public virtual string DeleteForm(int id)
        {
            return string.Empty;
        }

        public virtual string DeleteMessage(int id)
        {
            return "Confirm deletion?";
        }

        public virtual string Editor()
        {
            return string.Empty;
        }

        /// <summary>
        /// Defaults to an empty file: empty name and content type and a zero-length array.
        /// </summary>
        public virtual byte[] Download(int id, out String fileName, out String contentType)
        {
            fileName = string.Empty;
            contentType = string.Empty;

            return new byte[0];
        }

        public virtual string Add()
        {
            return string.Empty;
        }

        public virtual string Resequence()
        {
            return string.Empty;
        }

        /// <summary>
        /// Reads id and newIndex from the posted form, moves the entity with that id to newIndex,
        /// numbers every item from 1, and then calls update on each item. Example: for ids [5,7,9]
        /// with id 9 and newIndex 0, the list becomes [9,5,7] with sequences 1, 2 and 3. A newIndex
        /// of -1 takes the item out of the list without putting it back. The method always returns
        /// an empty string.
        /// </summary>
        public virtual string Resequence<T, D>(List<T> list, Func<T, D> update, Action<T, int> sequence) where T : Solvalix.Foundation.Commons.Entity.Base
        {
            int id = Controller.Request.Form["id"].ToInt();

            int afterid = Controller.Request.Form["afterid"].ToInt();

            int newIndex = Controller.Request.Form["newIndex"].ToInt();

            int oldIndex = Controller.Request.Form["oldIndex"].ToInt();

            var entity = list.Find(s => s.Id == id);

            list.RemoveAll(s => s.Id == id);

            if (newIndex > -1)
            {
                list.Insert(newIndex, entity);
            }

            int order = 1;

            // order++ runs once per item in list order, so numbering is 1 to n with no gaps.
            list.ForEach(s => sequence(s, order++));

            // update runs only after every sequence is set, and it runs for every item, not just
            // the moved one.
            list.ForEach(s => update(s));

            return string.Empty;
        }

        /// <summary>
        /// Finds a public property by name and converts the string to the property's type. A bool
        /// goes through ToBool and is flipped when inverse is set. An int? becomes null for a null
        /// string and otherwise goes through ToInt. An int goes through ToInt. Any other type is
        /// given the raw string.
        /// </summary>
        protected virtual void SetValue(Solvalix.Foundation.Commons.Entity.Base entity, string property, string value, bool inverse = false)
        {
            var propertyInfo = entity.GetType().GetProperty(property);

            if (propertyInfo.PropertyType == typeof(bool))
            {
                var value2 = value.ToBool();

                if (inverse)
                {
                    value2 = !value2;
                }

                propertyInfo.SetValue(entity, value2, null);
            }
            else if (propertyInfo.PropertyType == typeof(int?))
            {
                // Only a null string gives null; an empty string still goes through ToInt.
                int? value2 = value.IsNotNull() ? (int?)value.ToInt() : null;

                propertyInfo.SetValue(entity, value2, null);
            }
            else if (propertyInfo.PropertyType == typeof(int))
            {
                int value2 = value.ToInt();

                propertyInfo.SetValue(entity, value2, null);
            }
            else
            {
                propertyInfo.SetValue(entity, value, null);
            }
        }

        /// <summary>
        /// Reads a property by name and returns its ToString form, or an empty string when the
        /// value is null.
        /// </summary>
        protected virtual string GetValue(Solvalix.Foundation.Commons.Entity.Base entity, string property)
        {
            var propertInfo = entity.GetType().GetProperty(property);

            var result = propertInfo.GetValue(entity, null);

            if (result.IsNotNull())
            {
                return result.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns 1 when the request has no Template value; otherwise the value is parsed with
        /// ToInt(1).
        /// </summary>
        protected int GetTemplateId()
        {
            return Controller.Request["Template"].HasValue() ? Controller.Request["Template"].ToInt(1) : 1;
        }
    }
}
