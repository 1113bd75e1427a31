/*
 * Persists SMTP server records for enquiries and writes their token store through an HQL bulk
 * update keyed by Id, leaving every other column untouched.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Contracts.Breeze;
using NHibernate;

namespace Solvalix.Gemini.Data.Breeze
{
    public class EnquirySmtpServerRepository : Foundation.Data.Repository<EnquirySmtpServer, UserContext>, IEnquirySmtpServerRepository
    {
        /// <summary>
        /// Like the mailbox token update, this skips the session cache, so an EnquirySmtpServer
        /// already loaded in the same session does not show the new token store.
        /// </summary>
        public void UpdateTokenStore(EnquirySmtpServer smtpServer)
        {
            var query = Session.CreateQuery("UPDATE Solvalix.Gemini.Commons.Breeze.EnquirySmtpServer SET tokenstore = :newTokenStore WHERE Id = :Id");

            query.SetBinary("newTokenStore", smtpServer.TokenStore);
            query.SetInt32("Id", smtpServer.Id);
            query.ExecuteUpdate();
        }

        protected override void EvictRelated(EnquirySmtpServer entity)
        {
        }
    }
}
