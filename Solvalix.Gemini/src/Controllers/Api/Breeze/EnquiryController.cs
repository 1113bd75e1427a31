/*
 * Exposes Breeze enquiries over the Web API for listing, fetching, processing, updating and
 * deleting, with each action delegating to the EnquiryManager that BaseApiController builds for
 * the request. Every action first checks the licence summary for Breeze. Without it, the action
 * calls NotifyForbidden, which throws a 403 response, so nothing below the check runs.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Api;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Mvc;

namespace Solvalix.Gemini.Controllers.Api.Breeze
{
    /// <summary>
    /// Output caching is turned off for these responses, and request input validation is disabled
    /// for the whole class.
    /// </summary>
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [ExceptionHandling]
    [ValidateInput(false)]
    public class EnquiryController : BaseApiController
    {
        [AuthorizeApi]
        public List<Enquiry> Get()
        {
            if (!GeminiApp.LicenseSummary.HasBreeze())
                NotifyForbidden();

            return EnquiryManager.GetAll();
        }

        [AuthorizeApi]
        public Enquiry Get(int id)
        {
            if (!GeminiApp.LicenseSummary.HasBreeze())
                NotifyForbidden();

            return EnquiryManager.Get(id);
        }

        [System.Web.Http.HttpPost]
        [AuthorizeApi]
        public List<Enquiry> GetByMessageIDs(List<string> messageIds)
        {
            if (!GeminiApp.LicenseSummary.HasBreeze())
                NotifyForbidden();

            // Results for all ids are flattened into one list, and blank ids are skipped rather
            // than looked up.
            var returnList = new List<Enquiry>();
          
            foreach(var id in messageIds)
            {
                if (id.IsEmpty())
                {
                    continue;
                }

                var item = EnquiryManager.Get(id);

                // EnquiryData and RawData are blanked on each returned enquiry, so this batch
                // lookup returns enquiries without those bodies.
                item.ForEach(e => { e.EnquiryData = string.Empty; e.RawData = string.Empty; });
                
                returnList.AddRange(item);
            }
                        
            return returnList;
        }


        [AuthorizeApi]
        public ProcessBag Post(Enquiry enquiry)
        {
            if (!GeminiApp.LicenseSummary.HasBreeze())
                NotifyForbidden();

            // The enquiry goes to Process, and the caller gets back the resulting ProcessBag
            // rather than the stored enquiry.
            return EnquiryManager.Process(enquiry);
        }

        [AuthorizeApi]
        public Enquiry Put(Enquiry enquiry)
        {
            if (!GeminiApp.LicenseSummary.HasBreeze())
                NotifyForbidden();

            return EnquiryManager.Update(enquiry);
        }



        [AuthorizeApi]
        public void Delete(int id)
        {
            if (!GeminiApp.LicenseSummary.HasBreeze())
                NotifyForbidden();

            EnquiryManager.Delete(id);
        }
    }
}
