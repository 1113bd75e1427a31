/*
 * Pairs a card and a project with their documents and a total count. Only Documents is created in
 * the constructor, so Card and Project are null until assigned.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Models
{
    public class CardDocumentDataModel
    {
        public int Total { get; set; }
        public NavigationCard Card { get; set; }
        public List<ProjectDocumentDto> Documents { get; set; }
        public ProjectDto Project { get; set; }

        public CardDocumentDataModel()
        {
            
            Documents = new List<ProjectDocumentDto>();
        }
        
    }
}
