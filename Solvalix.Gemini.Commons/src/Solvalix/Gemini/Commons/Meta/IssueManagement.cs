/*
 * Defines the lookup metadata for work items: severity, priority, resolution, status and type,
 * each built on BaseMetaEntity with a template id and a sequence. IssueResolution adds an ordering
 * by Sequence, then Label, and acts as its own IDto entity. IssueType keeps a Workflow and a
 * Screen object and exposes each one as JSON through protected string properties. The copy
 * constructor uses these properties to give the copy its own deserialized Workflow and Screen.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Dto;

namespace Solvalix.Gemini.Commons.Meta
{
    public class IssueSeverity : BaseMetaEntity
    {
        public string Image { get; set; }

        public string Color { get; set; }

        public int TemplateId { get; set; }

        public int Sequence { get; set; }

        public IssueSeverity()
        {
            Image = string.Empty;

            Color = string.Empty;
        }
    }

    public class IssuePriority : BaseMetaEntity
    {
        public string Image { get; set; }

        public string Color { get; set; }

        public int TemplateId { get; set; }

        public int Sequence { get; set; }

        public IssuePriority()
        {
            Image = string.Empty;

            Color = string.Empty;
        }
    }

    /// <summary>
    /// Implements both the comparer and comparable interfaces over the same rule, so sorting with
    /// this object as a comparer and sorting by natural order give the same sequence.
    /// </summary>
    public class IssueResolution : BaseMetaEntity, IComparer<IssueResolution>, global::System.Collections.IComparer, IComparable<IssueResolution>, IComparable, IDto<IssueResolution>
    {
        public int Sequence { get; set; }

        public bool IsResolved { get; set; }

        public int TemplateId { get; set; }

        public IssueResolution() { }

        #region IComparer implementation

        #region IComparer<IssueResolution> implementation

        /// <summary>
        /// A non-IssueResolution argument becomes null through the as cast, so it is ordered like a
        /// null.
        /// </summary>
        public int Compare(Object x, Object y)
        {
            return Compare(x as IssueResolution, y as IssueResolution);
        }

        /// <summary>
        /// Nulls sort after everything: x null returns 1, even when y is also null. Otherwise the
        /// lower Sequence comes first, and equal sequences fall back to the Label string
        /// comparison. For example, with both at Sequence 1, "Duplicate" sorts before "Fixed".
        /// </summary>
        public int Compare(IssueResolution x, IssueResolution y)
        {
            if (x == null)
                return 1;

            if (y == null)
                return -1;

            int result = x.Sequence.CompareTo(y.Sequence);

            if (result != 0)
                return result;

            return x.Label.CompareTo(y.Label);
        }

        #endregion

        #region IComparable implementation

        public int CompareTo(Object obj)
        {
            return CompareTo(obj as IssueResolution);
        }

        /// <summary>
        /// Compares this instance as x, so a null other gives -1 and this instance sorts before it.
        /// </summary>
        public int CompareTo(IssueResolution other)
        {
            return Compare(this, other);
        }

        #endregion

        #endregion

        #region IDto implementation

        [JsonIgnore]
        [IgnoreDataMember]
        [XmlIgnore]
        public IssueResolution Entity
        {
            get
            {
                return this;
            }
            set
            {
                Id = value.Id;
                Sequence = value.Sequence;
                IsResolved = value.IsResolved;
                Label = value.Label;
                TemplateId = value.TemplateId;
            }
        }

        #endregion


    }

    public class IssueStatus : BaseMetaEntity
    {
        public string Image { get; set; }

        public string Comment { get; set; }

        public IssueStatusType Type { get; set; }

        public bool IsFinal { get; set; }

        public string Color { get; set; }

        public int TemplateId { get; set; }

        public int Sequence { get; set; }

        public IssueStatus()
        {
            Image = string.Empty;

            Comment = string.Empty;

            Color = string.Empty;
        }
    }

    public class IssueType : BaseMetaEntity
    {
        public string Image { get; set; }

        public string Color { get; set; }

        public int TemplateId { get; set; }

        public int Sequence { get; set; }

        public ItemWorkflow Workflow { get; set; }

        public Screen Screen { get; set; }

        /// <summary>
        /// The getter serializes the current Workflow to JSON. The setter ignores text for which
        /// HasValue is false, so an empty value leaves the existing Workflow in place.
        /// </summary>
        protected string WorkflowData
        {
            get
            {
                return Workflow.ToJson();
            }
            set
            {
                if (value.HasValue()) Workflow = value.FromJson<ItemWorkflow>();
            }
        }

        protected string ScreenData
        {
            get
            {
                return Screen.ToJson();
            }
            // After deserializing, any field in the Create, Edit or View lists with no project
            // groups gets group 1 added, so every field on a loaded screen has at least one group.
            set
            {
                if (value.HasValue()) 
                {
                    Screen = value.FromJson<Screen>();

                    foreach (var field in Screen.Create)
                        if (field.ProjectGroups.Count == 0)
                            field.ProjectGroups.Add(1);
                    foreach (var field in Screen.Edit)
                        if (field.ProjectGroups.Count == 0)
                            field.ProjectGroups.Add(1);
                    foreach (var field in Screen.View)
                        if (field.ProjectGroups.Count == 0)
                            field.ProjectGroups.Add(1);
                }
            }
        }

        public IssueType()
        {
            Tag = string.Empty;
            
            Image = string.Empty;

            Color = string.Empty;

            Screen = new Screen();

            Workflow = new ItemWorkflow();
        }

        /// <summary>
        /// Screen and Workflow are copied by serializing the source and deserializing into this
        /// instance, so the copy owns separate objects, and the screen fields also get the group 1
        /// default applied. Only the members assigned here are carried over.
        /// </summary>
        public IssueType(IssueType clone)
        {
            Tag = clone.Tag;

            Image = clone.Image;

            Color = clone.Color;

            TemplateId = clone.TemplateId;

            Sequence = clone.Sequence;

            ScreenData = clone.ScreenData;

            WorkflowData = clone.WorkflowData;

            Label = clone.Label;

            Id = clone.Id;
        }
    }
}
