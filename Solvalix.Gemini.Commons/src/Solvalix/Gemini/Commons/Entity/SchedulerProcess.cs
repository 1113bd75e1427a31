/*
 * Describes a scheduled process by name, assembly and interval.
 */
using System;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlIncludeAttribute(typeof(SchedulerProcess))]
    public class SchedulerProcess
    {
        public string Name { get; set; }

        public string Assembly { get; set; }

        public int Interval { get; set; }

        /// <summary>
        /// MemberwiseClone gives a shallow copy. Since every property is a string or an int,
        /// changing the copy leaves the source unchanged.
        /// </summary>
        public SchedulerProcess Clone()
        {
            return (SchedulerProcess)MemberwiseClone();
        }
    }
}
