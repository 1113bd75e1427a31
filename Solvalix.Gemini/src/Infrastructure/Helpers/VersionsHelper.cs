/*
 * Helpers for flat lists of VersionDto linked by Entity.ParentId. AddEmptyVersion prepends a
 * placeholder entry. RemoveMeAndKids strips a version and all its descendants, which
 * GetEligibleParentVersions uses on a copy to list valid parents. GetVersionTree turns the flat
 * list into nested FolderItem nodes starting from versions without a parent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Models;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class VersionsHelper
    {
        public static List<VersionDto> AddEmptyVersion(List<VersionDto> versions, string none)
        {
            // Mutates and returns the same list; the placeholder has Id 0 and its name wrapped in
            // angle brackets, so "None" becomes "<None>".
            versions.Insert(0, new VersionDto(new Commons.Entity.Version() { Id = 0, Name = "<" + none + ">" }, null));
            return versions;
        }

        /// <summary>
        /// Recursive function to trim out a version and all of its kids
        /// </summary>
        /// <param name="parentVersion">The version to delete</param>
        /// <param name="all">List of all versions to search (or if result, list the parent version has been removed from)</param>
        public static void RemoveMeAndKids(VersionDto parentVersion, List<VersionDto> all)
        {
            // Removes the version first, then looks for its children in what remains and recurses
            // depth-first. For a chain 1→2→3, removing 1 finds 2, which in turn finds 3.
            all.RemoveAll(v => v.Entity.Id == parentVersion.Entity.Id);
            var kids = all.FindAll(v => v.Entity.ParentId.HasValue && v.Entity.ParentId.Value == parentVersion.Entity.Id);
            foreach (var kid in kids)
                RemoveMeAndKids(kid, all);
        }

        public static List<VersionDto> GetEligibleParentVersions(List<VersionDto> versions, VersionDto version)
        {
            // Works on a copy so the caller's list keeps every version. Removing the version and
            // its descendants keeps it from becoming its own ancestor.
            var candidates = new List<VersionDto>(versions);
            RemoveMeAndKids(version, candidates);
            return candidates;
        }

        private static List<FolderItem> GetVersionTree(List<VersionDto> parents, List<VersionDto> all)
        {
            var items = new List<FolderItem>();
            foreach (var parent in parents)
            {
                var item = new FolderItem();
                item.Id = parent.Entity.Id;
                item.title = parent.Entity.Name;
                item.isFolder = true;
                item.key = parent.Entity.Id.ToString();
                // Children are found by matching ParentId against this parent's id, and each child
                // is expanded the same way.
                item.children = GetVersionTree(all.FindAll(c => c.Entity.ParentId == parent.Entity.Id), all);
                item.expand = item.children.Any();
                item.icon = "drag-handle.png";
                items.Add(item);
            }
            return items;
        }

        public static List<FolderItem> GetVersionTree(List<VersionDto> versions)
        {
            // Roots are versions without a ParentId; a version whose parent is absent from the
            // list never appears in the tree.
            return GetVersionTree(versions.FindAll(c => !c.Entity.ParentId.HasValue), versions);
        }
    }
}
