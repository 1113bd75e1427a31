/*
 * Describes a file attached to a test plan, case, run or step, with its size, content type, raw
 * bytes and name. Setting FileName also derives ShortFileName, and FileSize is computed from
 * ContentLength by the ToFileSize extension on every read.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(TestAttachment))]
    public class TestAttachment : BaseEntity
    {
        private string _fileName;
        
        public int? TestPlanId { get; set; }

        public int? TestCaseId { get; set; }

        public int? TestRunId { get; set; }

        public int? StepId { get; set; }

        public int ProjectId { get; set; }

        public int CreatedBy { get; set; }

        public string FileSize
        {
            get
            {
                return ContentLength.ToFileSize();               
            }
        }

        public int ContentLength { get; set; }

        public string ContentType { get; set; }

        /// <summary>
        /// The setter keeps ShortFileName in step with FileName: it takes everything after the last
        /// backslash, so "C:\docs\a.txt" gives "a.txt". A name with no backslash, or whose only
        /// backslash is its first character, is kept whole, and a null name gives an empty
        /// ShortFileName. Forward slashes are not split on.
        /// </summary>
        public string FileName 
        { 
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;

                ShortFileName = string.Empty;

                if (value != null)
                {
                    var last = value.LastIndexOf("\\");

                    if (last > 0)
                    {
                        ShortFileName = _fileName.Substring(last + 1);
                    }
                    else
                    {
                        ShortFileName = _fileName;
                    }
                }                
            }
        }

        public string ShortFileName { get; private set; }        

        public byte[] FileData { get; set; }       

        public TestAttachment()
        {
            ContentType = string.Empty;
            FileName = string.Empty;            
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
