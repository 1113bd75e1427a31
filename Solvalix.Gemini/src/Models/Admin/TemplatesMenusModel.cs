/*
 * Model for the template menu page: a list of menu options, each a MenuItem extended with a
 * display label, a selected flag, and the app and control ids that identify page widget entries.
 */
using System.Collections.Generic;
using System.Web.Mvc;

using Solvalix.Gemini.Commons.Entity.ProjectTemplates;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Models.Admin
{
    public class TemplatesMenusModel : TemplatesBaseModel
    {
        public List<MenuItemOption> Menu = new List<MenuItemOption>();

        public class MenuItemOption : MenuItem
        {
            public string Label { get; set; }
            public bool Selected { get; set; }
            public string AppId { get; set; }
            public string ControlId { get; set; }
        }
    }
}
