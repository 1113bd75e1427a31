/*
 * Meta types for workflows and screens. ItemWorkflow holds a list of statuses, each with a
 * position and transitions to other statuses limited by group ids, and IsSame compares two such
 * lists. Screen keeps create, edit and view field lists and packs them into one JSON array through
 * the protected Data property; its own IsSame compares two field lists. ScreenField describes one
 * field, and its copy constructor gives the copy a separate group list. TestTypeOLD is a small
 * meta entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Commons.Meta
{
    public class ItemWorkflow
    {
        public class WorkflowItem
        {
            public int StatusId { get; set; }

            public int Top { get; set; }

            public int Left { get; set; }

            public List<WorkflowTransition> Transitions { get; set; }

            public WorkflowItem()
            {
                Transitions = new List<WorkflowTransition>();
            }
        }

        public class WorkflowTransition
        {
            public int StatusId { get; set; }

            public List<int> Groups { get; set; }

            public WorkflowTransition()
            {
                Groups = new List<int>();
            }
        }

        public int ReferenceId { get; set; }

        public bool AllowAll { get; set; }

        public List<WorkflowItem> Status { get; set; }

        public ItemWorkflow()
        {
            Status = new List<WorkflowItem>();
        }

        /// <summary>
        /// Compares position by position, so the same statuses in another order are unequal. Only
        /// each status's id and its transitions' group ids are checked, not Top, Left, AllowAll or
        /// a transition's target StatusId. Null lists throw.
        /// </summary>
        public static bool IsSame(List<WorkflowItem> x, List<WorkflowItem> y)
        {
            if (x.Count != y.Count)
            {
                return false;
            }

            for (int i = 0; i < x.Count; i++)
            {
                if (x[i].StatusId != y[i].StatusId)
                {
                    return false;
                }

                if (x[i].Transitions.Count != y[i].Transitions.Count)
                {
                    return false;
                }

                for (int j = 0; j < x[i].Transitions.Count; j++)
                {
                    if (x[i].Transitions[j].Groups.Count() != y[i].Transitions[j].Groups.Count())
                    {
                        return false;
                    }

                    // Groups match when their counts agree and each group in x appears in y, so
                    // duplicates can hide a difference. For example, x {1,1} and y {1,2} both
                    // count 2 and both 1s are found in y, so they compare equal.
                    if (x[i].Transitions[j].Groups.FindAll(g => y[i].Transitions[j].Groups.Contains(g)).Count != x[i].Transitions[j].Groups.Count())
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
    public class Screen : Solvalix.Foundation.Commons.Entity.BaseEntity
    {
        public int ReferenceId { get; set; }

        /// <summary>
        /// Packs the three lists as one JSON array in the order Create, Edit, View, and the setter
        /// unpacks them by index 0, 1, 2, so that order must match on both sides. Empty text leaves
        /// the current lists in place, and an array with fewer than three entries makes the setter
        /// throw.
        /// </summary>
        protected string Data
        {
            get 
            {
                List<List<ScreenField>> items = new List<List<ScreenField>>();

                items.Add(Create);
                items.Add(Edit);
                items.Add(View);

                return items.ToJson();
            }
            set
            {
                if (value.HasValue())
                {
                    List<List<ScreenField>> items = value.FromJson<List<List<ScreenField>>>();

                    Create = items[0];
                    Edit = items[1];
                    View = items[2];
                }
            }
        }

        public List<ScreenField> Create { get; set; }
        public List<ScreenField> Edit { get; set; }
        public List<ScreenField> View { get; set; }


        public Screen()
        {
            ReferenceId = 0;
            Create = new List<ScreenField>();
            Edit = new List<ScreenField>();
            View = new List<ScreenField>();
        }

        /// <summary>
        /// Compares fields in list order on Id, ProjectGroups and Required only; Label, Sequence
        /// and Type are ignored. Duplicates slip through here too: groups {4,4} and {4,5} compare
        /// equal.
        /// </summary>
        public static bool IsSame(List<ScreenField> x, List<ScreenField> y)
        {
            if (x.Count != y.Count)
            {
                return false;
            }

            for (int i = 0; i < x.Count; i++)
            {
                if (x[i].Id != y[i].Id)
                {
                    return false;
                }

                if (x[i].ProjectGroups.Count != y[i].ProjectGroups.Count)
                {
                    return false;
                }

                // ensure both groups have the same ids
                if (x[i].ProjectGroups.FindAll(f => y[i].ProjectGroups.Contains(f)).Count != y[i].ProjectGroups.Count)
                {
                    return false;
                }

                if (x[i].Required != y[i].Required)
                {
                    return false;
                }
            }
            return true;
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

    public class ScreenField
    {
        /// <summary>
        /// Only four distinct values exist, numbered 0 to 3, and every other name is an alias for
        /// one of them. For example, Standard, System and Core all equal Internal, so a stored
        /// value cannot tell which alias was used.
        /// </summary>
        public enum FieldType
        {
            Internal,
            CustomField,
            App,
            CompoundCustom,
            AppControl = App,
            Attribute = Internal,
            Base = Internal,
            Core = Internal,
            Custom = CustomField,
            Field = Internal,
            ItemAttribute = Internal,
            Standard = Internal,
            System = Internal,
            Widget = App
        }

        public List<int> ProjectGroups { get; set; }
        public bool Required { get; set; }
        public int Sequence { get; set; }
        public string Label { get; set; }
        public string Id { get; set; }
        public FieldType Type { get; set; }

        public ScreenField()
        {
            // Sequence starts at Int32.MaxValue, so a field given no position falls after every
            // numbered one in an ascending sort.
            Sequence = Int32.MaxValue;
            ProjectGroups = new List<int>();
            Label = string.Empty;
            Id = string.Empty;
        }

        public ScreenField(ScreenField clone)
        {
            Sequence = clone.Sequence;
            // The copy gets its own group list, so changing one field's groups leaves the other's
            // alone. A null argument throws.
            ProjectGroups = new List<int>(clone.ProjectGroups);
            Label = clone.Label;
            Id = clone.Id;
            Required = clone.Required;
            Type = clone.Type;
        }
    }

    /// <summary>
    /// Meta entity carrying a type id, a sequence and an image string that starts empty.
    /// </summary>
    public class TestTypeOLD : Solvalix.Foundation.Commons.Entity.BaseMetaEntity
    {
        public TestTypeOLD()
        {
            Image = string.Empty;
        }

        public int TypeId { get; set; }
        public int Sequence { get; set; }
        public string Image { get; set; }
    }
}
