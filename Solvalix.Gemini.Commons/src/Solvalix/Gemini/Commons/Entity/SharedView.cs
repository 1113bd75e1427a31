/*
 * Stores a saved view for a page, scoped by optional project and user ids, with its settings held
 * in Value as a string. SharedView<T> is the typed counterpart. Its constructor parses the string
 * Value with FromJson<T>, and its explicit conversion back to SharedView turns Value into a string
 * with ToJson. Id and every other field are copied across in both directions.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Permissions;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(SharedView))]
    public class SharedView : BaseEntity
    {
        public SharedView()
        {
            PageType = ProjectTemplatePageType.None;
            PageId = string.Empty;
            Name = string.Empty;
            Visibility = string.Empty;
            Value = string.Empty;
        }

        public int? ProjectId { get; set; }

        public int? UserId { get; set; }

        public ProjectTemplatePageType PageType { get; set; }

        public string PageId { get; set; }

        public string Visibility { get; set; }

        public string Name { get; set; }        

        public string Value { get; set; }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
    }

    /// <summary>
    /// Unlike SharedView, the parameterless constructor leaves Name unset, so it is null until
    /// assigned.
    /// </summary>
    public class SharedView<T> : BaseEntity
    {
        public SharedView()
        {
            PageType = ProjectTemplatePageType.None;
            PageId = string.Empty;
            Visibility = string.Empty;            
        }

        /// <summary>
        /// data must not be null, because every field is read from it. Value is parsed once here,
        /// not on each read.
        /// </summary>
        public SharedView(SharedView data)
        {
            Id = data.Id;
            ProjectId = data.ProjectId;
            UserId = data.UserId;
            PageType = data.PageType;
            PageId = data.PageId;
            Name = data.Name;
            Visibility = data.Visibility;
            Value = data.Value.FromJson<T>();
        }

        public int? ProjectId { get; set; }

        public int? UserId { get; set; }

        public ProjectTemplatePageType PageType { get; set; }

        public string PageId { get; set; }

        public string Name { get; set; }

        public string Visibility { get; set; }

        public T Value { get; set; }


        /// <summary>
        /// Used as a cast, (SharedView)typed. Value is converted to its string form at the moment
        /// of the cast, so later changes to the typed Value do not reach the result.
        /// </summary>
        public static explicit operator SharedView(SharedView<T> data)
        {
            var view = new SharedView();
            view.Id = data.Id;
            view.ProjectId = data.ProjectId;
            view.UserId = data.UserId;
            view.PageType = data.PageType;
            view.PageId = data.PageId;
            view.Name = data.Name;            
            view.Visibility = data.Visibility;
            view.Value = data.Value.ToJson();
            return view;
        }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
    }
}
