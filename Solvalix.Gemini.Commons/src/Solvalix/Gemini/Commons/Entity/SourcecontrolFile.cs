/*
 * Serializable record that attaches a source-control file, given by name, path and repository, to
 * an issue. The strings start empty and both validity checks return true, so creation and edits
 * accept any values, including empty ones.
 */
using Solvalix.Foundation.Commons.Entity;
using System;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{    
    [Serializable]
    [XmlInclude(typeof(SourceControlFile))]
    public class SourceControlFile : BaseEntity
    {
        public Int32 IssueId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Repository { get; set; }        

        public SourceControlFile()
        {
            Name = string.Empty;
            Path = string.Empty;
            Repository = string.Empty;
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
