/*
 * Stores configuration values for an app, keyed by AppId and an optional ProjectId, with Value
 * held as a string. The generic form holds Value as a typed T. Its constructor reads the string
 * through FromJson, and its explicit cast writes it back with ToJson. Triple is a plain holder for
 * three values.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlIncludeAttribute(typeof(GlobalConfigurationWidgetData))]
    public class GlobalConfigurationWidgetData : BaseEntity
    {
        public GlobalConfigurationWidgetData()
        {
            this.AppId = string.Empty;
            this.Value = string.Empty;
        }

        public string AppId { get; set; }

        public string Value { get; set; }

        public int? ProjectId { get; set; }

        /// <summary>
        /// Both checks here and in the generic form require only that AppId has a value; ProjectId
        /// may stay null.
        /// </summary>
        public override bool IsValidForCreate()
        {
            return AppId.HasValue();
        }

        public override bool IsValidForEdit()
        {
            return AppId.HasValue();
        }
    }

    public class GlobalConfigurationWidgetData<T> : BaseEntity
    {
        public GlobalConfigurationWidgetData()
        {
            this.AppId = string.Empty;
        }

        /// <summary>
        /// Copies Id and AppId but not Created, although the explicit cast back does carry Created.
        /// ProjectId has no counterpart in the generic form, so neither conversion carries it.
        /// </summary>
        public GlobalConfigurationWidgetData(GlobalConfigurationWidgetData data)
        {
            this.Id = data.Id;
            this.AppId = data.AppId;
            this.Value = data.Value.FromJson<T>();
        }

        public string AppId { get; set; }

        public T Value { get; set; }

        public override bool IsValidForCreate()
        {
            return this.AppId.HasValue();
        }

        public override bool IsValidForEdit()
        {
            return this.AppId.HasValue();
        }

        public static explicit operator GlobalConfigurationWidgetData(GlobalConfigurationWidgetData<T> data)
        {
            var result = new GlobalConfigurationWidgetData()
            {
                Id = data.Id,
                AppId = data.AppId,
                Created = data.Created,
                Value = data.Value.ToJson()
            };

            return result;
        }
    }

    [Serializable]
    public class Triple<F, S, T>
    {
        public F First { get; set; }

        public S Second { get; set; }

        public T Third { get; set; }

        public Triple(F first, S second, T third)
        {
            First = first;
            Second = second;
            Third = third;
        }

        /// <summary>
        /// Assigns the type defaults explicitly, which are the same values the properties would
        /// already hold.
        /// </summary>
        public Triple()
        {
            First = default(F);
            Second = default(S);
            Third = default(T);
        }
    }
}
