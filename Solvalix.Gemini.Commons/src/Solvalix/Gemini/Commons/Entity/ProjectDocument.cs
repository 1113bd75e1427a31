/*
 * Describes a project document or folder: raw bytes with a content type and length, an optional
 * parent document for nesting, and read-only views derived from these fields.
 */
using System;
using System.Xml.Serialization;

using Solvalix.Foundation.Commons.Enums;

using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Commons.Entity
{
    [global::System.Xml.Serialization.XmlInclude(typeof(ProjectDocument))]
    [Serializable]
    public class ProjectDocument : Solvalix.Foundation.Commons.Entity.BaseEntity
    {
        public ProjectDocument()
        {
            Name = string.Empty;
            Description = string.Empty;
            ContentType = string.Empty;
        }

        public int? ProjectId { get; set; }

        public int? ParentDocumentId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsFolder { get; set; }

        public string ContentType { get; set; }

        public byte[] Data { get; set; }

        public int ContentLength { get; set; }

        /// <summary>
        /// Formats the stored ContentLength, not Data.Length, so whoever sets Data must also set
        /// ContentLength to match.
        /// </summary>
        public string FileSize => Solvalix.Foundation.Commons.Extensions.ToExtensions.ToFileSize(ContentLength);

        public bool IsChild { get { return ParentDocumentId.HasValue; } }

        public string ShortFileName
        {
            get
            {
                if (Name != null)
                {
                    // Takes the text after the last backslash only when that backslash sits past
                    // index 0. For example, "C:\docs\a.txt" gives "a.txt", while "\a.txt" and
                    // names using forward slashes come back whole.
                    int loc = Name.LastIndexOf(@"\");

                    if (loc > 0)
                    {
                        return Name.Substring(loc + 1);
                    }
                    else
                    {
                        return Name;
                    }
                }

                return string.Empty;
            }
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
