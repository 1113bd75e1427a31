/*
 * Reads and clears system log messages through the NHibernate Session inherited from the
 * Repository base class. The query methods add source, date and text filters only when a value is
 * given, then sort newest first and cap the row count before passing the rows to ToList. Two
 * methods skip the entity mapping and run raw SQL against the log and info tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts.Data;
using NHibernate.Criterion;

namespace Solvalix.Gemini.Data.System
{
    public class SystemMessageRepository : Repository<SystemMessage, UserContext>, ISystemMessageRepository
    {
        public void Truncate()
        {
            // HQL delete with no where clause, so every stored SystemMessage is removed.
            Session.Delete("from Solvalix.Gemini.Commons.System.SystemMessage");
        }

        public List<SystemMessage> GetBySource(string source, string filter, int maxResults = 100)
        {
            var query = Session.QueryOver<SystemMessage>().Where(s => s.Source == source);

            if (filter.HasValue())
            {
                // Wrapping in % turns LIKE into a contains match, so "disk" becomes "%disk%".
                filter = "%" + filter + "%";
                query = query.Where(s => s.Message.IsLike(filter));
            }

            // Ordering runs before Take, so the result holds the most recent maxResults rows.
            return ToList(query.OrderBy(x => x.Created).Desc.Take(maxResults).List());
        }

        public List<SystemMessage> GetMessages(string source, DateTime? from, DateTime? to, string filter, int maxResults = 100)
        {
            var query = Session.QueryOver<SystemMessage>();

            // A null, empty or whitespace source leaves messages from all sources in the query.
            if (!string.IsNullOrWhiteSpace(source))
            {
                query = query.Where(s => s.Source == source);
            }

            if (from.HasValue)
            {
                // Both date bounds are inclusive.
                query = query.Where(s => s.Created >= from);
            }

            if (to.HasValue)
            {
                query = query.Where(s => s.Created <= to);
            }

            if (filter.HasValue())
            {
                filter = "%" + filter + "%";
                query = query.Where(s => s.Message.IsLike(filter));
            }

            return ToList(query.OrderBy(x => x.Created).Desc.Take(maxResults).List());
        }

        public List<string> ListSources()
        {
            var sources = Session.CreateSQLQuery("SELECT DISTINCT messagesource FROM gemini_systemlog").List().Cast<string>().ToList();

            return sources;
        }

        public List<Tuple<string, string, DateTime>> GetCID()
        {
            var fields = new List<Tuple<string, string, DateTime>>();

            try
            {
                var dataRows = Session.CreateSQLQuery("SELECT * FROM gemini_info").List();

                // Each row is cast as string, string, DateTime in column order. A failed cast
                // jumps to the empty catch, which keeps the rows added so far.
                foreach (object[] row in dataRows)
                {
                    var field = new Tuple<string, string, DateTime>((string)row[0], (string)row[1], (DateTime)row[2]);
                    fields.Add(field);
                }
            }
            catch
            {
            }

            // Added after the try block, so the VERSION entry is present even when reading
            // gemini_info fails.
            fields.Add(new Tuple<string, string, DateTime>("VERSION", GeminiVersion.VersionNumber, DateTime.Now));
            return fields;
        }

        public override List<SystemMessage> GetAll()
        {
            // Orders by Id rather than Created and returns at most 400 rows.
            return ToList(Session.QueryOver<SystemMessage>().OrderBy(x => x.Id).Desc.Take(400).List());
        }

        public List<SystemMessage> GetErrors(int max)
        {
            return ToList(Session.QueryOver<SystemMessage>().Where(s => s.Type == SystemMessage.SystemMessageType.Error).OrderBy(x => x.Id).Desc.Take(max).List());
        }

        protected override void EvictRelated(SystemMessage entity)
        {
        }
    }
}
