/*
 * Defines the contract that each admin screen builder implements. It covers the access check,
 * model building, saving, reading and writing single properties, deletion, the editor, download,
 * add and reordering. It also declares the base model types that builders return.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// Interface used by controllers to get derived controllers for each admin view
    /// </summary>
    public interface IAdminModelBuilder
    {
        Solvalix.Gemini.Infrastructure.BaseController Controller { get; set; }
        bool CanAccess();
        BaseAdminModel GetModel();
        object SaveData();
        string SaveProperty(int id, string property, string value);
        string GetProperty(int id, string property);
        string DeleteAction(int id);
        string DeleteForm(int id);
        string DeleteMessage(int id);
        string Editor();
        /// <summary>
        /// Returns the file bytes and hands back the file name and content type through out
        /// parameters.
        /// </summary>
        byte[] Download(int id, out string fileName, out string contentType);
        string Add();
        string Resequence();
        /// <summary>
        /// T is limited to Base entities, so implementations can match list items by Id.
        /// </summary>
        string Resequence<T, D>(List<T> list, Func<T, D> update, Action<T, int> sequence) where T : Solvalix.Foundation.Commons.Entity.Base;
    }

    public class BaseAdminModel
    {
        public BaseAdminModel() { }
    }

    /// <summary>
    /// Adds a select list of templates to the base admin model.
    /// </summary>
    public class TemplatesBaseModel : BaseAdminModel
    {
        public SelectList Templates { get; set; }
    }
}
