/*
 * Attribute placed at most once on a property. It supplies a name for that property: either an
 * explicit override or the name of the PropertyInfo assigned to the attribute.
 */
using System;
using System.Reflection;

namespace SolvaLix.Gemini.Commons.Rest
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class HeadAttribute : Attribute 
    {
        private PropertyInfo info;
        /// <summary>
        /// Without an override, PropertyInfo must be assigned before Name is read, because
        /// otherwise info is null and the getter throws NullReferenceException.
        /// </summary>
        public string Name { get { return propertyNameOverride ?? info.Name; } }

        public PropertyInfo PropertyInfo
        {
            get
            {
                return info;
            }
            set
            {
                info = value;
            }
        }
        
        public HeadAttribute(){}

        public HeadAttribute(string propertyNameOverride)
        {
            this.propertyNameOverride = propertyNameOverride;
        }

        private string propertyNameOverride;
    }
}
