/*
 * Serves project folders and documents. Every call is forwarded unchanged to the document
 * repository, and most queries take a nullable project id.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;
using System.Collections.Generic;

namespace Solvalix.Gemini.Business
{
	public class ProjectDocuments : BaseBusiness<ProjectDocument, IProjectDocumentRepository, UserContext>, IProjectDocuments
	{
		//==============================================================================================================
		// CONSTRUCTORS

		public ProjectDocuments(IProjectDocumentRepository repository, UserContext userContext) : base(repository, userContext) { }
		/// <summary>
		/// Folders can be listed for a whole project or under a given folder id.
		/// </summary>
		public List<ProjectDocument> GetFolders(int? projectId)
		{
			return Repository.GetFolders(projectId);
		}
		public List<ProjectDocument> GetFolders(int? projectId, int? folderId)
		{
			return Repository.GetFolders(projectId, folderId);
		}
		/// <summary>
		/// Documents can be listed for a project or under a parent document. The LoadPattern value
		/// is passed through untouched to decide what gets loaded.
		/// </summary>
		public List<ProjectDocument> GetDocuments(int? projectId, LoadPattern loadPattern)
		{
			return Repository.GetDocuments(projectId, loadPattern);
		}
		public List<ProjectDocument> GetDocuments(int? projectId, int? parentDocumentId, LoadPattern loadPattern)
		{
			return Repository.GetDocuments(projectId, parentDocumentId, loadPattern);
		}
		/// <summary>
		/// Deletion hands both the project id and the document id to the repository as given.
		/// </summary>
		public void Delete(int? projectId, int id)
		{
			Repository.Delete(projectId, id);
		}
		/// <summary>
		/// A batch fetch by a list of ids.
		/// </summary>
		public List<ProjectDocument> GetDocuments(List<int> ids)
		{
			return Repository.GetDocuments(ids);
		}
	}
}
