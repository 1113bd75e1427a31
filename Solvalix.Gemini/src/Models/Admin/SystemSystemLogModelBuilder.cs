/*
 * Admin screen for the system message log and the scheduler debug switch. GetModel loads every
 * message, converts each Created time to the user's time zone, builds a source dropdown headed by
 * an all-sources entry, and reads the debug flag. Editor's filter mode renders the filtered log
 * partial. DeleteAction empties the log, and SaveData persists the debug flag and applies it to
 * the logger at once.
 */
using Unity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Extensibility;
using Solvalix.Gemini.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
    public class SystemSystemLogModel : BaseAdminModel
    {
        public SystemSystemLogModel()
        {
            Messages = new List<SystemMessage>();
        }

        public List<SystemMessage> Messages { get; set; }

        public bool DebugMode { get; set; }

        public IEnumerable<SelectListItem> Sources { get; set; }

        public string DateFormat { get; set; }
    }

    public class SystemSystemLogModelBuilder : BaseAdminModelBuilder
    {
        /// <summary>
        /// This is the first source option, and GetFilter treats it as no source filter.
        /// </summary>
        private const string AllString = "-- All --";

        public override BaseAdminModel GetModel()
        {
            SystemSystemLogModel model = new SystemSystemLogModel();

            GeminiConfiguration config = Controller.Config;

            model.Messages = Controller.GeminiContext.SystemMessages.GetAll();

            // Created is overwritten on the returned message objects, so the view receives local
            // times.
            model.Messages.ForEach(m =>
            {
                m.Created = m.Created.ToLocal(Controller.UserContext.User.TimeZone);
            });

            List<string> sources = Controller.GeminiContext.SystemMessages.ListSources();
            sources.Insert(0, AllString);
            // The all-sources entry is preselected in the dropdown.
            model.Sources = new SelectList(sources, AllString);

            model.DebugMode = config.SchedulerDebugMode;

            model.DateFormat = new DateFieldModel(Controller.UserContext.User.CultureInfo.DateTimeFormat.ShortDatePattern).Format;

            return model;
        }

        public override string Editor()
        {
            // Any other mode, or no mode, returns the text "Invalid Option" instead of markup.
            if ((Controller.Request["mode"]).HasValue() && Controller.Request["mode"] == "filter")
            {
                return this.GetFilter();
            }

            return "Invalid Option";
        }

        private string GetFilter()
        {
            SystemSystemLogModel model = new SystemSystemLogModel();

            string source = Controller.Request["Source"];

            if (source == AllString)
            {
                source = null;
            }

            // Each date is parsed only when its field is not empty; DateTime.Parse uses the
            // current thread culture and throws on text it cannot read.
            DateTime? fromDate = null;
            DateTime? toDate = null;

            if (Controller.Request["from-date"] != string.Empty)
            {
                fromDate = DateTime.Parse(Controller.Request["from-date"]);
            }

            if (Controller.Request["to-date"] != string.Empty)
            {
                toDate = DateTime.Parse(Controller.Request["to-date"]);
            }


            string keyword = Controller.Request["keyword"];

            if (string.IsNullOrWhiteSpace(keyword))
            {
                keyword = null;
            }

            // With no keyword, dates or source, the whole log is loaded. Any single criterion
            // switches to GetMessages, which gets null for each unused one; for example, the
            // keyword "timeout" alone calls GetMessages(null, null, null, "timeout", 100).
            if (keyword == null && fromDate == null && toDate == null && (source == null || source == AllString))
            {
                model.Messages = Controller.GeminiContext.SystemMessages.GetAll();
            }
            else
            {
                model.Messages = Controller.GeminiContext.SystemMessages.GetMessages(source, fromDate, toDate, keyword, 100);
            }

            // Filtered results get the same time-zone conversion as GetModel, so both views show
            // local times.
            model.Messages.ForEach(m =>
            {
                m.Created = m.Created.ToLocal(Controller.UserContext.User.TimeZone);
            });

            return Solvalix.Gemini.Infrastructure.BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/System/_SystemLogData.cshtml", model);
        }

        /// <summary>
        /// The id is ignored: every system message is removed.
        /// </summary>
        public override string DeleteAction(int id)
        {
            Controller.GeminiContext.SystemMessages.Truncate();

            return string.Empty;
        }


        public override object SaveData()
        {
            Contracts.IConfiguration implementation = GeminiApp.Container.Resolve<Contracts.IConfiguration>();
            GeminiConfiguration config = implementation.Get();

            // The flag is stored as the text of a bool under the SchedulerDebugMode option id.
            config.SchedulerDebugMode = Controller.Request.Form["DebugMode"].ToBool();

            ConfigurationItem item = new ConfigurationItem();
            item.SettingId = GeminiConfigurationOption.SchedulerDebugMode.ToString();
            item.SettingValue = config.SchedulerDebugMode.ToString();

            implementation.Update(item);

            GeminiApp.RefreshConfig(config);

            // This makes the running logger follow the new debug setting straight away, not just
            // the stored configuration.
            LogService.Logger.SetDebug(config.SchedulerDebugMode);

            return string.Empty;
        }
    }
}
