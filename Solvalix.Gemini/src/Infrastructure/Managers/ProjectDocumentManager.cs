/*
 * Loads project documents and folders from the data context and converts them to DTOs, either as a
 * flat list or as a tree in which each DTO's SubDocuments holds its children. ConvertHierarchy
 * starts from the documents with no parent, and AddChildren recurses over the same entity list,
 * matching ParentDocumentId to Id. Deletion sits between the event dispatcher's before-delete and
 * after-delete calls. A navigation card is filled with download links for the documents whose ids
 * the card holds as badges.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using System.Collections.Generic;
using System.Web;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class ProjectDocumentManager : BaseManager<ProjectDocument, ProjectDocumentDto, IProjectDocuments, IBaseCache<ProjectDocument>>
    {
        public ProjectDocumentManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext) { }

        public ProjectDocumentManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext) : base(cache, userContext, geminiContext, geminiContext.ProjectDocuments) { }

        protected override ProjectDocumentDto ConvertInternal(ProjectDocument entity)
        {
            ProjectDocumentDto dto = new ProjectDocumentDto(entity);
            ConvertDates(entity);            
            return dto;
        }

        public List<ProjectDocumentDto> ConvertHierarchy(List<ProjectDocument> enteties)
        {
            // Only documents with no parent become roots, so a document whose parent is missing
            // from the list appears nowhere in the tree.
            var mainDocs = enteties.FindAll(d => !d.ParentDocumentId.HasValue);            
            var rootDocuments = new List<ProjectDocumentDto>();
            foreach (ProjectDocument doc in mainDocs)
            {
                var docDto = Convert(doc);
                rootDocuments.Add(docDto);
                // The root's direct children are those whose ParentDocumentId equals its Id.
                AddChildren(docDto, enteties.FindAll(d => d.ParentDocumentId.HasValue && d.ParentDocumentId.Value == docDto.Entity.Id), enteties);
            }

            return rootDocuments;
        }

        private void AddChildren(ProjectDocumentDto parent, List<ProjectDocument> children, List<ProjectDocument> all)
        {
            foreach (var i in children)
            {
                var docDto = Convert(i);
                // Each child's own subtree is filled before the child is attached, so a parent
                // receives complete branches.
                AddChildren(docDto, all.FindAll(d => d.ParentDocumentId.HasValue && d.ParentDocumentId.Value == docDto.Entity.Id), all);
                parent.SubDocuments.Add(docDto);
            }
        }

        public void Delete(int? projectId, int id)
        {
            // The entity is loaded before deletion so both event calls receive the same object.
            var entity = GeminiContext.ProjectDocuments.Get(id);

            // The before-delete event fires ahead of the data-context delete, and the after-delete
            // event fires only once that call returns.
            GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, entity);

            GeminiContext.ProjectDocuments.Delete(projectId, id);

            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, entity);
        }

        public List<ProjectDocumentDto> GetFolders(int? projectId)
        {
            return ConvertHierarchy(GeminiContext.ProjectDocuments.GetFolders(projectId));
        }

        public List<ProjectDocumentDto> GetFolders(int? projectId, int? folderId)
        {
            return ConvertHierarchy(GeminiContext.ProjectDocuments.GetFolders(projectId, folderId));
        }

        public List<ProjectDocumentDto> GetDocuments(int? projectId, LoadPattern loadPattern)
        {
            return Convert(GeminiContext.ProjectDocuments.GetDocuments(projectId, loadPattern));
        }

        public List<ProjectDocumentDto> GetDocuments(int? projectId, int? parentDocumentId, LoadPattern loadPattern)
        {
            return Convert(GeminiContext.ProjectDocuments.GetDocuments(projectId, parentDocumentId, loadPattern));
        }

        public List<ProjectDocumentDto> GetDocuments(List<int> ids)
        {
            return Convert(GeminiContext.ProjectDocuments.GetDocuments(ids));
        }

        public override CardDataModel OnNavigationCardShowData(NavigationCard card)
        {
            // Shares this manager's state and supplies each document's project for its download
            // URL.
            var projectManager = new ProjectManager(this);
            CardDataModel model = new CardDataModel();            

            // The card's Badges list holds the ids of the documents to show.
            var documents = GetDocuments(card.CardData.Badges);

            // Description is left empty, and Total counts the built items.
            documents.ForEach(d => model.Items.Add(new CardDataItem() { Url = NavigationHelper.GetDocumentsDownloadUrl( projectManager.Get(d.Entity.ProjectId), d.Entity, UserContext.Url), Title = d.Entity.Name, Description = string.Empty, Id = d.Entity.Id }));

            model.Total = model.Items.Count;

            // Uses the singular title for exactly one item and the plural for any other count,
            // including zero.
            model.Title = model.Items.Count == 1 ? GetResource(ResourceKeys.Document, Resourcing.Title) : GetResource(ResourceKeys.Documents, Resourcing.Title);
            model.Card = card;

            return model;
        }
    }
}
