/*
 * Manages installed project templates through the generic Repository base. Deleting a template
 * first removes the issue metadata and custom field rows whose TemplateId matches, flushes those
 * deletes, and only then removes the template row. Both delete overloads follow this path.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Data.Projects
{
    public class ProjectTemplateRepository : Repository<InstalledProjectTemplate, UserContext>, IProjectTemplateRepository
    {
        public override List<InstalledProjectTemplate> GetAll()
        {
            return FindAll(Order.Asc("Name"));
        }

        /// <summary>
        /// Routing through Delete(int) ensures the dependent rows are removed before the template.
        /// </summary>
        public override void Delete(InstalledProjectTemplate entity)
        {
            Delete(entity.Id);
        }

        public override void Delete(int id)
        {
            ISession session = Session;
            // Each HQL delete removes rows of one kind whose TemplateId equals id: statuses,
            // types, priorities, severities, resolutions, link types, time types and custom
            // fields.
            session.Delete("from Solvalix.Gemini.Commons.Meta.IssueStatus i where i.TemplateId= ?", id, NHibernate.NHibernateUtil.Int32);
            session.Delete("from Solvalix.Gemini.Commons.Meta.IssueType i where i.TemplateId= ?", id, NHibernate.NHibernateUtil.Int32);
            session.Delete("from Solvalix.Gemini.Commons.Meta.IssuePriority i where i.TemplateId= ?", id, NHibernate.NHibernateUtil.Int32);
            session.Delete("from Solvalix.Gemini.Commons.Meta.IssueSeverity i where i.TemplateId= ?", id, NHibernate.NHibernateUtil.Int32);
            session.Delete("from Solvalix.Gemini.Commons.Meta.IssueResolution i where i.TemplateId= ?", id, NHibernate.NHibernateUtil.Int32);
            session.Delete("from Solvalix.Gemini.Commons.Meta.IssueLinkType i where i.TemplateId= ?", id, NHibernate.NHibernateUtil.Int32);
            session.Delete("from Solvalix.Gemini.Commons.Meta.TimeType i where i.TemplateId= ?", id, NHibernate.NHibernateUtil.Int32);
            session.Delete("from Solvalix.Gemini.Commons.Entity.CustomField i where i.TemplateId= ?", id, NHibernate.NHibernateUtil.Int32);
            // The flush sends these deletes before base.Delete removes the template, so rows tied
            // to it by TemplateId are gone first.
            session.Flush();
            base.Delete(id);
        }

        protected override void EvictRelated(InstalledProjectTemplate entity) { }
    }
}
