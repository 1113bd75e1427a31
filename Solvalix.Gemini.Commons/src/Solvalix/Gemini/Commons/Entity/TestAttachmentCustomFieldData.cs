/*
 * A test custom field value that also carries file bytes, with a helper that splits the field's
 * stored text into its parts.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(TestAttachmentCustomFieldData))]
    public class TestAttachmentCustomFieldData : AbstractTestCustomFieldData
    {
        public TestAttachmentCustomFieldData()
        {

        }

        /// <summary>
        /// File data
        /// </summary>
        public byte[] FileData { get; set; }

        /// <summary>
        /// Returns the pipe-separated parts only when there are exactly three:
        /// "a.txt|text/plain|x1" gives three strings. "a|b", a name that contains a pipe, and null
        /// or empty input all give null. The parts are not trimmed.
        /// </summary>
        public static string[] FormatData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            //data format:  filename | content type | randomFilename

            var dataList = data.Split('|');

            if (dataList != null && dataList.Length != 3)
            {
                return null;
            }

            return dataList;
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
