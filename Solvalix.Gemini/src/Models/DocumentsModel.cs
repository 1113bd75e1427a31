/*
 * View model carrying a list of project document entries and a read-only flag, along with
 * BaseModel's members.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Infrastructure.Apps;

namespace Solvalix.Gemini.Models
{
    public class DocumentsModel : BaseModel
    {
        public List<ProjectDocumentDto> FolderList { get; set; }
        public bool ReadOnly { get; set; }
    }
}
