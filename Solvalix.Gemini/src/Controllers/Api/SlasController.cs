/*
 * Serves working-day calendars through the calendar manager. Listing calendars or fetching one by
 * id needs only an authorized API caller. Creating, updating and deleting first check that the
 * caller is a global administrator and report unauthorized otherwise. Each action returns the
 * manager's result.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using System.Web.UI;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Infrastructure.Api;
using Solvalix.Gemini.Infrastructure.Managers;

namespace Solvalix.Gemini.Controllers.Api
{
    [ExceptionHandling]
    [OutputCache(Duration = 0, NoStore = false, Location = OutputCacheLocation.None)]
    [ValidateInput(false)]
    public class SlasController : BaseApiController
    {
	    /// <summary>
	    /// There is no admin check here, unlike the write actions, so any caller who passes
	    /// AuthorizeApi can list the calendars.
	    /// </summary>
	    [AuthorizeApi]
        public List<CalendarDto> Get()
        {
            return CalendarManager.GetAll();
        }

	    [AuthorizeApi]
		public CalendarDto Get(int id)
        {
            return CalendarManager.Get(id);
        }

        /// <summary>
        /// Create and update take the WorkingDayCalendar entity from the request but answer with
        /// the manager's CalendarDto.
        /// </summary>
        [AuthorizeApi]
        public CalendarDto Post(WorkingDayCalendar workingDayCalendar)
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                NotifyUnauthorized("Unauthorized");
            }

            return CalendarManager.Create(workingDayCalendar);
        }

        [AuthorizeApi]
        public CalendarDto Put(WorkingDayCalendar workingDayCalendar)
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                NotifyUnauthorized("Unauthorized");
            }

            return CalendarManager.Update(workingDayCalendar);
        }

        [AuthorizeApi]
        public void Delete(int id)
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                NotifyUnauthorized("Unauthorized");
            }

            CalendarManager.Delete(id);
        }
    }
}
