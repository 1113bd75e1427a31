/*
 * Defines typed DTO wrappers for a configuration item, a component and an attachment custom field
 * value. ComponentDto orders components by Sequence, and all four of its comparison entry points
 * funnel into one Compare method. AttachmentCustomFieldDataDto derives a relative creation time
 * and file details from its entity each time the entity is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Commons.Dto
{
    [Serializable]
    [XmlInclude(typeof(ConfigurationItemDto))]
    public class ConfigurationItemDto : BaseDto
    {
        [Newtonsoft.Json.JsonProperty("BaseEntity")]
        public new Solvalix.Gemini.Commons.System.ConfigurationItem Entity
        {
            get
            {
                return (Solvalix.Gemini.Commons.System.ConfigurationItem) base.Entity;
            }
            set
            {
                base.Entity = value;
            }
        }

        public ConfigurationItemDto(Solvalix.Gemini.Commons.System.ConfigurationItem configItem)
        {
            Entity = configItem;
        }

        /// <summary>
        /// This is the parameterless constructor XmlSerializer needs, and it starts from a new
        /// ConfigurationItem so a default instance has an entity.
        /// </summary>
        public ConfigurationItemDto()
        {
            Entity = new Solvalix.Gemini.Commons.System.ConfigurationItem();
        }
    }

    public class ComponentDto : BaseDto, IComparer<ComponentDto>, IComparer, IComparable<ComponentDto>, IComparable
    {
        public ProjectDto Project { get; set; }
        public int HierarchyLevel { get; set; }
        public string ParentComponentName { get; set; }

        [Newtonsoft.Json.JsonProperty("BaseEntity")]
        public new Component Entity
        {
            get
            {
                return (Component) base.Entity;
            }
            set
            {
                base.Entity = value;
            }
        }

        public ComponentDto(Component component, ProjectDto project) : base(component)
        {
            Entity = component;
            Project = project;
        }

        public ComponentDto() : this(new Component(), new ProjectDto())
        {
        }

        /// <summary>
        /// Arguments that are not ComponentDto become null through the 'as' casts, so they sort as
        /// nulls.
        /// </summary>
        public int Compare(object x, object y)
        {
            return Compare(x as ComponentDto, y as ComponentDto);
        }

        /// <summary>
        /// A null x sorts after the other value and a null y before it, so nulls end up last.
        /// Otherwise, Sequences 3 and 5 give a negative result, putting 3 first.
        /// </summary>
        public int Compare(ComponentDto x, ComponentDto y)
        {
            if (x == null)
            {
                return 1;
            }

            if (y == null)
            {
                return -1;
            }

            return x.Entity.Sequence.CompareTo(y.Entity.Sequence);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as ComponentDto);
        }

        /// <summary>
        /// Goes through the same Compare, so sorting by either interface gives one order.
        /// </summary>
        public int CompareTo(ComponentDto other)
        {
            return Compare(this, other);
        }
    }


    public class AttachmentCustomFieldDataDto : BaseDto
    {
        public string CreatedRelative { get; private set; }
        public string FormattedData { get; set; }

        public string FileName { get; set; }

        public string ContentType { get; set; }
        public int ContentLength { get; set; }

        /// <summary>
        /// The setter also refreshes CreatedRelative, FileName, ContentType and ContentLength from
        /// the new entity, keeping them in step with it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BaseEntity")]
        public new AttachmentCustomFieldData Entity
        {
            get
            {
                return (AttachmentCustomFieldData) base.Entity;
            }
            set
            {
                base.Entity = value;

                SetRelativeDates(value);

                SetData(value);
            }
        }

        /// <summary>
        /// FormattedData is cleared after Entity is set, since the setter never touches it.
        /// </summary>
        public AttachmentCustomFieldDataDto(AttachmentCustomFieldData entity) : base(entity)
        {
            Entity = entity;
            FormattedData = string.Empty;

            SetRelativeDates(entity);

            SetData(entity);
        }

        public AttachmentCustomFieldDataDto() : this(new AttachmentCustomFieldData())
        {
        }

        /// <summary>
        /// Data is read as name, type and length joined by '|', so
        /// "report.pdf|application/pdf|2048" gives report.pdf, application/pdf and 2048. Any other
        /// part count, such as a name containing '|', leaves the name and type empty and
        /// ContentLength unchanged.
        /// </summary>
        private void SetData(AttachmentCustomFieldData entity)
        {
            FileName = string.Empty;
            ContentType = string.Empty;

            var data = entity.Data.Split(new[] { '|' });
            if (data != null && data.Length == 3)
            {
                FileName = data[0];
                ContentType = data[1];
                ContentLength = data[2].ToInt();
            }
        }

        private void SetRelativeDates(AttachmentCustomFieldData entity)
        {
            CreatedRelative = entity.Created.ToRelativeDateStringUtc();
        }
    }
}
