/*
 * Names a project label and orders labels by Name. It serves both as an IComparer and, through
 * CompareTo, as its own IComparable, and every overload ends in Compare(ProjectLabel,
 * ProjectLabel).
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(ProjectLabel))]
    public class ProjectLabel : BaseEntity, IComparer<ProjectLabel>, global::System.Collections.IComparer, IComparable<ProjectLabel>, IComparable
    {
        public ProjectLabel()
        {
            Name = string.Empty;
        }
        
        public string Name { get; set; }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }

        public int Compare(object x, object y)
        {
            // Arguments that are not ProjectLabel become null through the as cast, so they sort as
            // nulls.
            return Compare(x as ProjectLabel, y as ProjectLabel);
        }

        /// <summary>
        /// A null x returns 1 and a null y returns -1, which places nulls last. Names compare with
        /// string.CompareTo, which is culture-sensitive and throws if x.Name is null.
        /// </summary>
        public int Compare(ProjectLabel x, ProjectLabel y)
        {
            if (x == null)
            {
                return 1;
            }

            if (y == null)
            {
                return -1;
            }

            return x.Name.CompareTo(y.Name);
        }

        public int CompareTo(object obj)
        {
            return this.CompareTo(obj as ProjectLabel);
        }

        public int CompareTo(ProjectLabel other)
        {
            return Compare(this, other);
        }
    }

}
