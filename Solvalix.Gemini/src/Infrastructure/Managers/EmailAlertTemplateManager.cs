/*
 * Keeps the email alert templates returned by FileHelper as name/value pairs on a lazily created
 * singleton. The list is read once per instance.
 */
using System.Collections.Generic;

using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Commons;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class EmailAlertTemplateManager : Singleton<EmailAlertTemplateManager>
    {
        #region "Properties"
        public List<Pair<string, string>> Alerts { get; set; }
        #endregion

        #region "Constructors"
        public EmailAlertTemplateManager()
        {
            Initialise();
        }
        #endregion

        #region "Methods"
        private void Initialise()
        {
            Alerts = FileHelper.GetEmailAlertTemplates();
        }
        #endregion
    }
}
