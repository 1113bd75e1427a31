/*
 * Declares project document access: folders and documents by nullable project id, optionally under
 * a parent folder or document. Deletion takes a project id and a document id, and a read takes a
 * list of ids.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IProjectDocumentRepository : IRepository<ProjectDocument, UserContext>
	{
		List<ProjectDocument> GetFolders(int? projectId);
		List<ProjectDocument> GetFolders(int? projectId, int? folderId);
		/// <summary>
		/// Document reads take a LoadPattern, while the folder reads do not.
		/// </summary>
		List<ProjectDocument> GetDocuments(int? projectId, LoadPattern loadPattern);
		List<ProjectDocument> GetDocuments(int? projectId, int? parentDocumentId, LoadPattern loadPattern);
		void Delete(int? projectId, int id);
		List<ProjectDocument> GetDocuments(List<int> ids);
	} 
}
