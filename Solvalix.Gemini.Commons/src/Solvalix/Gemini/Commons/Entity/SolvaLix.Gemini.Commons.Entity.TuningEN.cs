/*
 * Holds three flags named for using left outer joins for time, comments and custom fields. The
 * constructor sets all three to true, so each stays enabled until a caller clears it.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
    [XmlInclude(typeof(TuningEN))]
    [Serializable]
    public class TuningEN : BaseEN
    {
        public TuningEN() 
        {
            UseLeftOuterJoinForTime = true;
            UseLeftOuterJoinForComments = true;
            UseLeftOuterJoinForCustomFields = true;
        }

        public bool UseLeftOuterJoinForTime { get; set; }
        public bool UseLeftOuterJoinForComments { get; set; }
        public bool UseLeftOuterJoinForCustomFields { get; set; }
    }
}
