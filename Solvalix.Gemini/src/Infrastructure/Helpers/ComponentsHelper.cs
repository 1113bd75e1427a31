/*
 * Prepares component lists for pickers: it adds a placeholder entry, removes a component and its
 * descendants from parent choices, and builds a nested FolderItem tree from flat components linked
 * by ParentId.
 */
using Solvalix.Gemini.Commons.Dto;
using System.Collections.Generic;
using Solvalix.Gemini.Models;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class ComponentsHelper
    {
        /// <summary>
        /// Mutates and returns the same list, with the placeholder at index 0 having Id 0 and a
        /// name such as "&lt;None&gt;".
        /// </summary>
        public static List<ComponentDto> AddEmptyComponent(List<ComponentDto> components, string none)
        {
            components.Insert(0, new ComponentDto(new Commons.Entity.Component {Id = 0, Name = "<" + none + ">" }, null));

            return components;
        }

        /// <summary>
        /// Removes by Id, then recurses into each child still in the list, so the whole subtree is
        /// removed.
        /// </summary>
        public static void RemoveMeAndKids(ComponentDto parentComponent, List<ComponentDto> all)
        {
            all.RemoveAll(v => v.Entity.Id == parentComponent.Entity.Id);

            var children = all.FindAll(v => v.Entity.ParentId != null && v.Entity.ParentId.Value == parentComponent.Entity.Id);

            foreach (var child in children)
                RemoveMeAndKids(child, all);
        }

        public static List<ComponentDto> GetEligibleParentComponents(List<ComponentDto> components, ComponentDto component)
        {
            // Shallow copy: the caller's list is kept, but the DTOs are shared.
            List<ComponentDto> clonedComponents = new List<ComponentDto>(components);

            RemoveMeAndKids(component, clonedComponents);

            return clonedComponents;
        }

        static List<FolderItem> GetComponentTree(List<ComponentDto> parents, List<ComponentDto> all)
        {
            List<FolderItem> items = new List<FolderItem>();

            foreach (var parent in parents)
            {
                var tree = new FolderItem
                {
                    Id = parent.Entity.Id,
                    title = parent.Entity.Name,
                    isFolder = true,
                    key = parent.Entity.Id.ToString()
                };
                // Children are components whose ParentId equals this Id; expand is set only when
                // some exist.
                tree.children = GetComponentTree(all.FindAll((ComponentDto c) => c.Entity.ParentId == parent.Entity.Id), all);              
                tree.expand = tree.children.Count > 0;    
                tree.icon = "drag-handle.png";
                items.Add(tree);
            }

            return items;
        }

        public static List<FolderItem> GetComponentTree(List<ComponentDto> components)
        {
           // Roots are components with a null ParentId; one whose parent is missing from the list
           // never appears.
           return GetComponentTree(components.FindAll(c => c.Entity.ParentId == null), components);
        }
    }
}
