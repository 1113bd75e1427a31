/*
 * Handles enquiry SMTP server records through GeminiContext.EnquirySmtpServers. Reads go straight
 * to the store. Create, Update and Delete call GeminiEventDispatcher before and after the store
 * call for the current user, in the same order each time.
 */
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Infrastructure.Managers.Breeze
{
    public class EnquirySmtpServerManager : BaseManager
    {
        /// <summary>
        /// Copies the cache, user context and Gemini context from an existing manager.
        /// </summary>
        public EnquirySmtpServerManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }

        public EnquirySmtpServerManager(Contracts.Caching.ICacheContainer cache, Commons.UserContext userContext, Contracts.Business.IGeminiContext geminiContext) : base(cache, userContext, geminiContext)
        {
        }

        public List<EnquirySmtpServer> GetAll()
        {
            return GeminiContext.EnquirySmtpServers.GetAll();
        }

        public EnquirySmtpServer Get(int id)
        {
            return GeminiContext.EnquirySmtpServers.Get(id);
        }

        public EnquirySmtpServer Create(EnquirySmtpServer enquirySmtpServer)
        {
            // The Before hook's result is what gets stored. The object returned by Create is what
            // the After hook and the caller receive.
            enquirySmtpServer = GeminiEventDispatcher.Instance.BeforeCreated(UserContext.User.Entity, enquirySmtpServer);
            enquirySmtpServer = GeminiContext.EnquirySmtpServers.Create(enquirySmtpServer);
            GeminiEventDispatcher.Instance.AfterCreated(UserContext.User.Entity, enquirySmtpServer);
            return enquirySmtpServer;
        }

        public EnquirySmtpServer Update(EnquirySmtpServer entity)
        {
            // The old record is read first so both update hooks receive it alongside the new one.
            EnquirySmtpServer oldItem = GeminiContext.EnquirySmtpServers.Get(entity.Id);

            entity = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, entity, oldItem);
            // The value returned by Update is not kept, so the method returns the entity as it
            // came from BeforeUpdated.
            GeminiContext.EnquirySmtpServers.Update(entity);
            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, entity, oldItem);

            return entity;
        }

        public void Delete(int id)
        {
            // Loaded before deletion so both delete hooks get the record's data.
            EnquirySmtpServer e = GeminiContext.EnquirySmtpServers.Get(id);
            GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, e);
            GeminiContext.EnquirySmtpServers.Delete(id);
            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, e);
        }
    }
}
