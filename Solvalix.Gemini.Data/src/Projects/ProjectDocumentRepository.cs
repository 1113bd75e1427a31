/*
 * Reads and deletes ProjectDocument rows, which form a tree of folders and documents linked by
 * ParentDocumentId and scoped by ProjectId. A null or zero project or parent id selects rows where
 * that column IS NULL. Listings sort by parent, then name. Unless LoadPattern.Upload is passed,
 * documents come from GetDocumentsNoData, which projects only listed metadata columns. Every
 * delete overload ends in Delete(projectId, id), which recurses down the tree, runs HQL deletes
 * and flushes the session.
 */
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Type;
using System;
using System.Collections.Generic;
using NHibernate.Transform;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Data.Projects
{
    public class ProjectDocumentRepository : Repository<ProjectDocument, UserContext>, IProjectDocumentRepository
    {
        public List<ProjectDocument> GetFolders(int? projectId)
        {
            // Zero is treated like null, so GetFolders(0) and GetFolders(null) both return the
            // folders whose ProjectId is null.
            List<ProjectDocument> folders = FindAll(new Order[] { Order.Asc("ParentDocumentId"), Order.Asc("Name") },
                                              (!projectId.HasValue || projectId.Value == 0) ? Restrictions.IsNull("ProjectId") : Restrictions.Eq("ProjectId", projectId),
                                              Restrictions.Eq("IsFolder", true)
                                              );
            return folders;
        }

        public List<ProjectDocument> GetFolders(int? projectId, int? folderId)
        {
            // Narrows to the direct child folders of folderId, or to top-level folders when
            // folderId is null or 0.
            List<ProjectDocument> folders = FindAll(new Order[] { Order.Asc("ParentDocumentId"), Order.Asc("Name") },
                                              (!projectId.HasValue || projectId.Value == 0) ? Restrictions.IsNull("ProjectId") : Restrictions.Eq("ProjectId", projectId),
                                              Restrictions.Eq("IsFolder", true),
                                              (!folderId.HasValue || folderId.Value == 0) ? Restrictions.IsNull("ParentDocumentId") : Restrictions.Eq("ParentDocumentId", folderId.Value)                                              
                                              );
            return folders;
        }

        public List<ProjectDocument> GetDocuments(int? projectId, LoadPattern loadPattern)
        {
            Order[] orders = new Order[] { Order.Asc("ParentDocumentId"), Order.Asc("Name") };
            AbstractCriterion[] restrictions = new AbstractCriterion[] {
                                              (!projectId.HasValue || projectId.Value == 0) ? Restrictions.IsNull("ProjectId") : Restrictions.Eq("ProjectId", projectId),
                                              Restrictions.Eq("IsFolder", false)
                                              };
            // Only Upload loads full entities through FindAll. Any other pattern, including None,
            // gets projected objects from GetDocumentsNoData.
            if (loadPattern == LoadPattern.Upload)
                return FindAll(orders, restrictions);

            return GetDocumentsNoData(orders, restrictions);
        }

        /// <summary>
        /// Filters by id alone: no project, parent or IsFolder test applies, so folder ids return
        /// folder rows too.
        /// </summary>
        public List<ProjectDocument> GetDocuments(List<int> ids)
        {
            Order[] orders = new Order[] { Order.Asc("Name") };
            AbstractCriterion[] restrictions = new AbstractCriterion[] {
                                              Restrictions.In("Id", ids)                                               
                                              };
            return GetDocumentsNoData(orders, restrictions);
        }

        public List<ProjectDocument> GetDocuments(int? projectId, int? parentDocumentId, LoadPattern loadPattern)
        {
            Order[] orders = new Order[] { Order.Asc("ParentDocumentId"), Order.Asc("Name") };

            // This overload has no IsFolder restriction, so it returns both the subfolders and the
            // documents directly under the parent. Delete relies on this to walk the tree.
            AbstractCriterion[] restrictions = new AbstractCriterion[] {
                                              (!projectId.HasValue || projectId.Value == 0) ? Restrictions.IsNull("ProjectId") : Restrictions.Eq("ProjectId", projectId),
                                              (!parentDocumentId.HasValue || parentDocumentId.Value == 0) ? Restrictions.IsNull("ParentDocumentId") : Restrictions.Eq("ParentDocumentId", parentDocumentId.Value)
                                              };
            if (loadPattern == LoadPattern.Upload)
                return FindAll(orders, restrictions);

            return GetDocumentsNoData(orders, restrictions);
        }

        /// <summary>
        /// Builds a criteria query that selects just the listed properties, applies the given
        /// restrictions and orders, and turns each row back into a ProjectDocument.
        /// </summary>
        private List<ProjectDocument> GetDocumentsNoData(Order[] orders, params AbstractCriterion[] restrictions)
        {
            var criteria = Session.CreateCriteria<ProjectDocument>();
            criteria.SetProjection(Projections.ProjectionList()
                                    .Add(Projections.Property("Id"), "Id")
                                    .Add(Projections.Property("ParentDocumentId"), "ParentDocumentId")
                                    .Add(Projections.Property("ProjectId"), "ProjectId")
                                    .Add(Projections.Property("Name"), "Name")
                                    .Add(Projections.Property("Description"), "Description")
                                    .Add(Projections.Property("IsFolder"), "IsFolder")
                                    .Add(Projections.Property("ContentType"), "ContentType")
                                    .Add(Projections.Property("ContentLength"), "ContentLength")
                                    .Add(Projections.Property("Created"), "Created")
                                    .Add(Projections.Property("Timestamp"), "Timestamp"));
            foreach (AbstractCriterion resctiction in restrictions)
                criteria.Add(resctiction);
            foreach (var order in orders)
                criteria.AddOrder(order);

            // AliasToBean assigns each projected value to the property named by its alias, so
            // aliases must match property names exactly. The objects it builds are not tracked by
            // the session, and unprojected properties keep their default values.
            criteria.SetResultTransformer(Transformers.AliasToBean<ProjectDocument>());

            return ToList(criteria.List<ProjectDocument>());
        }

        public void Delete(int? projectId, int id)
        {
            // Children are removed first: each child folder or document under id is deleted,
            // together with its own descendants, before this level. An id of 0 is read as top
            // level by this lookup, so the children walked are the top-level items.
            var all = GetDocuments(projectId, id, LoadPattern.None);
            foreach(var item in all)
            {
                Delete(projectId, item.Id);
            }
            // Parameters are positional: id fills the first ? and projectId the second. The first
            // statement removes any remaining direct children and the second removes the item
            // itself. Without a project, the same two deletes match ProjectId IS NULL instead.
            if (projectId.HasValue)
            {
                Session.Delete("from x in class Solvalix.Gemini.Commons.Entity.ProjectDocument where x.ParentDocumentId = ? and x.ProjectId = ?", new object[] { id, projectId.Value }, new IType[] { NHibernateUtil.Int32, NHibernateUtil.Int32 });
                Session.Delete("from x in class Solvalix.Gemini.Commons.Entity.ProjectDocument where x.Id = ? and x.ProjectId = ? ", new object[] { id, projectId.Value }, new IType[] { NHibernateUtil.Int32, NHibernateUtil.Int32 });
            }
            else
            {
                Session.Delete("from x in class Solvalix.Gemini.Commons.Entity.ProjectDocument where x.ParentDocumentId = ? and x.ProjectId is null", id, NHibernateUtil.Int32);
                Session.Delete("from x in class Solvalix.Gemini.Commons.Entity.ProjectDocument where x.Id = ? and x.ProjectId is null ", id, NHibernateUtil.Int32);
            }
            // Flushing sends the queued deletions to the database before the method returns.
            Session.Flush();            
        }

        public override void Delete(int id)
        {
            // The entity is loaded only to read its ProjectId. The deletion itself runs through
            // Delete(projectId, id).
            var document = base.Get(id);
            Delete(document);
        }

        public override void Delete(ProjectDocument entity)
        {
            Delete(entity.ProjectId, entity.Id);
        }

        protected override void EvictRelated(ProjectDocument entity) { }
    }
}
