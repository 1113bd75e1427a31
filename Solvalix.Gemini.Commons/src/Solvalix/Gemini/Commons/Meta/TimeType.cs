/*
 * Meta entity for time types that orders itself by Sequence and then by Label. Every comparer and
 * comparable overload funnels into one Compare method. The Entity property lets the object act as
 * its own DTO payload: reading it returns the instance, and writing it copies fields from another
 * instance.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Commons.Dto;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Meta
{
    public class TimeType : BaseMetaEntity, IDto<TimeType>, IComparer<TimeType>, IComparer, IComparable<TimeType>, IComparable
    {
        public int Sequence { get; set; }

        public string Description { get; set; }

        public int TemplateId { get; set; }

        public TimeType()
        {
            Description = string.Empty;
        }

        /// <summary>
        /// Utility method to bubble up values to higher level Entity as oppose to extended Dto+Data approaches
        /// </summary>
        [JsonIgnore, IgnoreDataMember, XmlIgnore]
        public TimeType Entity
        {
            // Excluded from Json.NET, data-contract and XML serialization, so serializers never
            // follow this self-reference.
            get
            {
                return this;
            }
            // Overwrites this instance's fields with those of value instead of replacing the
            // reference.
            set
            {
                this.Id = value.Id;
                this.Sequence = value.Sequence;
                this.Description = value.Description;
                this.Label = value.Label;
                this.Tag = value.Tag;
                this.TemplateId = value.TemplateId;
            }
        }

        public int Compare(TimeType x, TimeType y)
        {
            // Null sorts after any non-null item: a null x gives 1 and a null y gives -1.
            if (x == null)
                return 1;
            if (y == null)
                return -1;

            int weightSort = x.Sequence.CompareTo(y.Sequence);
            if (weightSort != 0)
                return weightSort;

            // Equal sequences fall back to label order. For example, two items with Sequence 1
            // labelled Travel and Design put Design first.
            return x.Label.CompareTo(y.Label);
        }

        public int Compare(object x, object y)
        {
            // An argument that is not a TimeType becomes null through as, so it sorts last.
            return Compare(x as TimeType, y as TimeType);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as TimeType);
        }

        public int CompareTo(TimeType other)
        {
            return Compare(this, other);
        }

    }
}
