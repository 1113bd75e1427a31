/*
 * List and drop-down helpers for project groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class GroupsHelper
    {
        /// <summary>
        /// The method mutates the caller's list by putting a placeholder with Id 0 named
        /// "&lt;None&gt;" first. It returns that same list.
        /// </summary>
        public static List<ProjectGroup> AddEmptyGroup(List<ProjectGroup> groups)
        {
            groups.Insert(0, new ProjectGroup
            {
                Id = 0,
                Name = "<None>",
            });

            return groups;
        }

        public static List<ProjectGroup> RemoveEveryoneGroups(List<ProjectGroup> groups)
        {
            // FindAll builds a new list without the groups whose Id is 1 or 3, so the caller's
            // list is left unchanged.
            groups = groups.FindAll(g => g.Id != 1 && g.Id != 3);

            return groups;
        }

        public static List<Pair<int, String>> GetUserSelectableGroups(UserDto user)
        {
            // Pairs are ordered by Value, which holds the group name.
            var groups = user.ProjectGroups.Select(p => new Pair<int, string>(p.Id, p.Name)).OrderBy(g => g.Value).ToList();
            return groups;
        }

        public static IEnumerable<SelectListItem> GetGroupDropDown(string selectedItems, IEnumerable<ProjectGroup> projectGroups)
        {
            // selectedItems is a "|"-delimited id list. The leading "|" lets the first id match,
            // so "3|12|" becomes "|3|12|" and selects ids 3 and 12 but not 2 or 1. Each id must be
            // followed by "|", so in "3|12" id 12 is not matched; null selects nothing.
            selectedItems = "|" + selectedItems;
            return projectGroups.Select(projectGroup => new SelectListItem()
            {
                Text = projectGroup.Name,
                Value = projectGroup.Id.ToString(),
                Selected = selectedItems.Contains("|" + projectGroup.Id + "|"),
            }).OrderBy(g => g.Text).ToList();
        }
    }
}
