/*
 * Declares the project document contract on IBusiness. Folders and documents are read by a
 * nullable project id, optionally under a parent folder or document, and a LoadPattern steers how
 * documents load.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface IProjectDocuments : IBusiness<ProjectDocument, UserContext>
    {
        List<ProjectDocument> GetFolders(int? projectId);
        List<ProjectDocument> GetFolders(int? projectId, int? folderId);

        List<ProjectDocument> GetDocuments(int? projectId, LoadPattern loadPattern);
        List<ProjectDocument> GetDocuments(int? projectId, int? parentDocumentId, LoadPattern loadPattern);
        /// <summary>
        /// Delete needs the nullable project id together with the document id.
        /// </summary>
        void Delete(int? projectId, int id);

        /// <summary>
        /// Fetches documents by an explicit id list, with no project or LoadPattern argument.
        /// </summary>
        List<ProjectDocument> GetDocuments(List<int> ids);
    }

}
