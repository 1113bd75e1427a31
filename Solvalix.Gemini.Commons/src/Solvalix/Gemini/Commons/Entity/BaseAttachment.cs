using System;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
	/// <summary>
	/// Client side file attachment.
	/// </summary>
    [XmlInclude(typeof(BaseAttachment))]
    [Serializable]
    public class BaseAttachment : BaseEntity
    {
        /// <summary>
        /// ID of the project the issue is created in. 
        /// </summary>
        public int ProjectId { get; set; }

        /// <summary>
        /// Original name of the file including extension.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Content of the file. 
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// Type of file based on extension.
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Size in bytes.
        /// </summary>
        public int ContentLength { get; set; }

        /// <summary>
        /// Readable size built from ContentLength. That value is set separately and is not computed
        /// from Content here.
        /// </summary>
        public string Size
        {
            get
            {
                return (ContentLength).ToFileSize();
            }
        }

        /// <summary>
        /// Text before the first dot of the short name, so "report.v2.pdf" gives "report". A name
        /// starting with a dot gives an empty string.
        /// </summary>
        public string FileNameOnly
        {
            get
            {
                string shortFile = ShortFileName;

                int idx = shortFile.IndexOf('.');

                if (idx != -1)
                    return shortFile.Substring(0, idx);

                return shortFile;
            }
        }
        
        /// <summary>
        /// Strips the path up to the last backslash, so "C:\docs\a.txt" gives "a.txt". A backslash
        /// at position 0 is kept because the index must be above 0, and forward slashes are not
        /// treated as separators. A null Name gives an empty string.
        /// </summary>
        public string ShortFileName
        {
            get
            {
                if (Name != null)
                {
                    int index = Name.LastIndexOf("\\");

                    if (index > 0)
                        return Name.Substring(index + 1);

                    return Name;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Both create and edit require Name to have a value.
        /// </summary>
        public override bool IsValidForCreate()
        {
            return Name.HasValue();
        }

        public override bool IsValidForEdit()
        {
            return Name.HasValue();
        }

        /// <summary>
        /// Content starts as an empty array, not null, and ContentLength starts at 0.
        /// </summary>
        public BaseAttachment()
        {
            Name = string.Empty;
            ContentType = string.Empty;
            Content = new byte[0];
        }
    }
}
