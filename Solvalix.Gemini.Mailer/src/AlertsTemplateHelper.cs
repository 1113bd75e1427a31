/*
 * Turns issues into alert email text by rendering Razor templates against per-type model objects.
 * Build chooses and fills a model for the alert type and stamps the running version. It then
 * either looks up a stored template through FindTemplateForProject or uses the one passed in, and
 * renders the body and, when the template has a subject, the subject through GenerateHtml.
 * Template lookup narrows the stored templates by alert type, then by project and recipient
 * language, falling back to project-less templates and finally to built-in text from
 * GetDefaultTemplate. The template list, base URL and active languages from the constructor are
 * shared by every call, and the model classes below expose the properties templates read through
 * Model.
 */
namespace Solvalix.Gemini.Mailer
{
    using Commons;
    using Commons.Dto;
    using Commons.Dto.System;
    using Commons.Entity;
    using Foundation.Commons.Extensions;
    using Foundation.Web.Mvc.Razor;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Helper used in generating Alerts templates
    /// </summary>
    public class AlertsTemplateHelper
	{
        /// <summary>
        /// Searched by alert type on every lookup; the list passed to the constructor is kept as
        /// given.
        /// </summary>
        public List<AlertTemplate> Templates { get; private set; }

        /// <summary>
        /// Prefix for every link built here; the formats append "workspace/..." directly after it,
        /// so it should end with a slash.
        /// </summary>
        public string GeminiUrl { get; private set; }

        /// <summary>
        /// Set only by the constructor that takes a UserDto; FindTemplateForProjects reads its
        /// language when no languageId is passed, so with the other constructor that call needs an
        /// explicit languageId.
        /// </summary>
        readonly UserDto _userDto;
        /// <summary>
        /// Languages that a recipient's language code is matched against; a null argument to either
        /// constructor becomes an empty list, so lookups find no match instead of meeting null.
        /// </summary>
        readonly List<LanguageDto> _activeLanguages;

        /// <summary>
        /// Constructor used to generate alerts templates
        /// </summary>
        /// <param name="templates">List of Alert templates available</param>
        /// <param name="baseUrl">Base Gemini URL</param>
        public AlertsTemplateHelper(List<AlertTemplate> templates, string baseUrl, List<LanguageDto> activeLanguages = null)
        {
            Templates = templates;
            GeminiUrl = baseUrl;
            this._activeLanguages = activeLanguages ?? new List<LanguageDto>();
        }

        /// <summary>
        /// Constructor used to generate alerts templates
        /// </summary>
        /// <param name="templates">List of Alert templates available</param>
        /// <param name="baseUrl">Base Gemini URL</param>
        public AlertsTemplateHelper(List<AlertTemplate> templates, string baseUrl, UserDto userDto, List<LanguageDto> activeLanguages = null)
        {
            this._userDto = userDto;
            this._activeLanguages = activeLanguages ?? new List<LanguageDto>();
            Templates = templates;
            GeminiUrl = baseUrl;
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        private AlertsTemplateHelper()
        {
        }

        /// <summary>
        /// Core method used to build the desired html email
        /// </summary>
        /// <param name="templateType">Specify desired template type</param>
        /// <returns>Generated Html</returns>
        public Pair<string, string> Build(AlertTemplateType templateType, IssueDto issue, UserDto recepient)
        {
            // Starts as the base model so an unlisted alert type still has a model to stamp and
            // render.
            AlertTypeBaseTemplateModel model = new AlertTypeBaseTemplateModel();
            // Key holds the rendered subject and Value the rendered body; both start empty, so a
            // template without a subject yields an empty Key.
            Pair<string, string> genHtml = new Pair<string, string>(string.Empty, string.Empty);
            switch (templateType)
            {
                case AlertTemplateType.Created:
                    model = GetAlertTypeCreatedTemplateModel(issue, recepient);
                    break;
                case AlertTemplateType.Resourced:
                    model = GetAlertTypeResourcedTemplateModel(issue, recepient);
                    break;
                case AlertTemplateType.Generic:
                    model = GetAlertTypeGenericTemplateModel(issue, recepient);
                    break;
                case AlertTemplateType.Watches:
                    // Watch alerts get a one-item list, so ChangeCount on this model is 1.
                    model = new AlertTypeWatchersTemplateModel { GeminiUrl = GeminiUrl, TheItemsUpdated = new List<IssueDto> { issue } };
                    break;
            }
            // Stamped after the switch so every template, including the base model used for
            // any type not listed, can print the running version.
            model.Version = GeminiVersion.Version;
            // Matches the recipient's language code against the active languages, and the first
            // match wins.
            var activeLanguage = _activeLanguages.Find(l => l.Code == recepient.Entity.Language);
            // An unmatched language becomes 0, not null, so lookup first tries templates whose
            // LanguageId is 0 and only then falls back to templates with no language.
            int? languageId = activeLanguage == null ? 0 : activeLanguage.Entity.Id;
            // Looked up by the issue's own project only; the result is never null because the
            // lookup ends with a built-in default.
            AlertTemplate template = FindTemplateForProject(templateType, issue.Entity.ProjectId, languageId);
            genHtml.Value = GenerateHtml(template, model);

            // The subject is rendered from Options.Subject with the same model, and only when that
            // text is non-empty.
            if (template.Options.Subject.HasValue())
            {
                genHtml.Key = GenerateHtml(template, model, true);
            }

            return genHtml;
        }

        /// <summary>
        /// Same rendering as the other Build, but with a template the caller already chose: there
        /// is no project or language lookup, and the model is picked from the template's own
        /// AlertType.
        /// </summary>
        public Pair<string, string> Build(AlertTemplate template, IssueDto issue, UserDto recepient)
        {
            AlertTypeBaseTemplateModel model = new AlertTypeBaseTemplateModel();
            Pair<string, string> genHtml = new Pair<string, string>(string.Empty, string.Empty);
            switch (template.AlertType)
            {
                case AlertTemplateType.Created:
                    model = GetAlertTypeCreatedTemplateModel(issue, recepient);
                    break;
                case AlertTemplateType.Resourced:
                    model = GetAlertTypeResourcedTemplateModel(issue, recepient);
                    break;
                case AlertTemplateType.Generic:
                    model = GetAlertTypeGenericTemplateModel(issue, recepient);
                    break;
                // Any type not listed keeps the base model, so a template that reads TheItem or
                // LinkViewItem will fail to render.
                case AlertTemplateType.Watches:
                    model = new AlertTypeWatchersTemplateModel { GeminiUrl = GeminiUrl, TheItemsUpdated = new List<IssueDto> { issue } };
                    break;
            }
            model.Version = GeminiVersion.Version;
            genHtml.Value = GenerateHtml(template, model);

            if (template.Options.Subject.HasValue())
            {
                genHtml.Key = GenerateHtml(template, model, true);
            }

            return genHtml;
        }

        /// <summary>
        /// Lookup order, first hit wins: (1) a template for this project with the same LanguageId,
        /// where a null languageId matches only language-less templates; (2) any template of the
        /// type with that language, whatever its projects, tried only when languageId has a value;
        /// (3) a template for this project with no language; (4) the first template of the type
        /// tied to no project, in any language; (5) a new template holding the built-in text.
        /// </summary>
        public AlertTemplate FindTemplateForProject(AlertTemplateType templateType, int projectId, int? languageId = null)
        {
            var allTemplatesForType = Templates.FindAll(t => t.AlertType == templateType);

            List<AlertTemplate> matchingTypeTemplates = allTemplatesForType.FindAll(option => option.GetAssociatedProjects().Contains(projectId));

            // get a template with matching language selected
            AlertTemplate template = matchingTypeTemplates.FirstOrDefault(t => t.LanguageId == languageId) ?? allTemplatesForType.FirstOrDefault(t=> languageId.HasValue && t.LanguageId == languageId) ?? matchingTypeTemplates.FirstOrDefault(t => !t.LanguageId.HasValue);
            if (template == null)
            {
                // Falls back to a template of this type associated with no project; unlike
                // FindTemplateForProjects, its language is not checked here.
                template = allTemplatesForType.FirstOrDefault(option => option.AlertType == templateType && option.GetAssociatedProjects().Count == 0);
                if (template == null)
                {
                    // The built-in fallback sets only Content, and GetDefaultTemplate returns
                    // empty text for types it does not list.
                    template = new AlertTemplate();
                    template.Content = GetDefaultTemplate(templateType);
                }
            }
            return template;
        }

        /// <summary>
        /// Find a matching template based on type and projects
        /// </summary>
        /// <param name="templateType">Wanted template type</param>
        /// <param name="projects">Projects of the issue we are alerting on</param>
        /// <param name="languageId">language for the recipient</param>
        /// <returns></returns>
        public AlertTemplate FindTemplateForProjects(AlertTemplateType templateType, List<Project> projects, int? languageId = null)
        {
            // Without an explicit language, the recipient's language is taken from the user given
            // to the constructor; if that code is not active, languageId stays null, so step (1)
            // then matches only language-less templates and step (2) is skipped.
            if (!languageId.HasValue)
            {
                var activeLanguage = _activeLanguages.FirstOrDefault(l => l.Code == _userDto.Entity.Language);
                if (activeLanguage != null)
                {
                    languageId = activeLanguage.Entity.Id;
                }
            }

            var allTemplatesForType = Templates.FindAll(t => t.AlertType == templateType);
            // A deferred query over the issue's projects; it is enumerated again for each
            // template's project check.
            var projectsList = projects.Select(p => p.Id);
            // A template matches when it is associated with at least one of the given projects.
            List<AlertTemplate> matchingTypeTemplates = allTemplatesForType.FindAll(option => option.GetAssociatedProjects().Any(p => projectsList.Contains(p)));

            // get a template with matching language selected
            AlertTemplate template = matchingTypeTemplates.FirstOrDefault(t => t.LanguageId == languageId) 
                ?? allTemplatesForType.FirstOrDefault(t=> languageId.HasValue && t.LanguageId == languageId) 
                ?? matchingTypeTemplates.FirstOrDefault(t => !t.LanguageId.HasValue);

            // found no templates with matching project perhaps, nor the matching language, thus get the generic template
            if (template == null)
            {
                // Unlike FindTemplateForProject, this last stored fallback also requires the
                // template to have no language, so a project-less template in another language is
                // never chosen here.
                template = allTemplatesForType.FirstOrDefault(option => option.AlertType == templateType && option.GetAssociatedProjects().Count == 0 && !option.LanguageId.HasValue);
                if (template == null)
                {
                    template = new AlertTemplate();
                    template.Content = GetDefaultTemplate(templateType);
                }
            }

            return template;
        }

        /// <summary>
        /// Appends a fixed HTML signature table after the body, unless the body already contains
        /// the signature's link target, which keeps repeated calls from adding it twice.
        /// </summary>
        public string AddSignature(string body)
        {
            if (body.Contains("http://www.solvalix.com"))
            {
                return body;
            }
            return body + "<table style=\"width: 100%; font-family: arial; font-size: 13px; font-weight: normal; border: none; background-color: #ffffff;\" cellpadding=\"5\"><tbody><tr><td><br/><br/><br/></td></tr><tr><td style=\"color: #005682;\" align=\"center\"><a style=\"text-decoration:none;\" href=\"http://www.solvalix.com\">Powered by Solvalix Gemini &#183; Get Your FREE Starter Pack</a></td></tr></tbody></table>";
        }

        /// <summary>
        /// Based on the template and the model generates the desired html
        /// </summary>
        /// <param name="template">Desired template</param>
        /// <param name="model">BaseModel of the desired template type</param>
        /// <param name="subject">specific setting for subject generation</param>
        /// <returns>generated html</returns>
        public string GenerateHtml(AlertTemplate template, AlertTypeBaseTemplateModel model, bool subject = false)
        {
            StringBuilder templateBuilder = new StringBuilder(500);
            templateBuilder.AppendFormat("@model {0}", model.GetType());
            templateBuilder.AppendLine(System.Environment.NewLine);
            templateBuilder.Append(template.Content);
            try
            {
                // Uses the subject text as the Razor source when subject is set, otherwise the
                // body content, rendered against the model; the alert type name is passed along as
                // well.
                var generated = RazorCacheManager.Instance.Generate(null, template.AlertType.ToString(), subject ? template.Options.Subject : template.Content, model, null, true);
                return generated;
            }
            catch (System.Exception ex)
            {
                // Wraps any rendering failure with the template's label and the full inner
                // exception text, and keeps the original as InnerException.
                throw new System.Exception("There was an error generating email from template: " + template.Label + System.Environment.NewLine + ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Fills the link, base URL and issue; the link reads "View" followed by the issue key and
        /// points at GetIssueUrl.
        /// </summary>
        private AlertTypeGenericTemplateModel GetAlertTypeGenericTemplateModel(IssueDto issue, UserDto recepient)
        {
            AlertTypeGenericTemplateModel model = new AlertTypeGenericTemplateModel
            {
                LinkViewItem = string.Format("<a href='{0}'>{1} {2}</a>", GetIssueUrl(issue), "View", issue.IssueKey),
                GeminiUrl = GeminiUrl,
                TheItem = issue
            };
            return model;
        }

        /// <summary>
        /// Same fields as the generic model; only the model type differs, and that type decides
        /// what a Created template can read.
        /// </summary>
        private AlertTypeCreatedTemplateModel GetAlertTypeCreatedTemplateModel(IssueDto issue, UserDto recepient)
        {
            AlertTypeCreatedTemplateModel model = new AlertTypeCreatedTemplateModel
            {
                LinkViewItem = string.Format("<a href='{0}'>{1} {2}</a>", GetIssueUrl(issue), "View", issue.IssueKey),
                GeminiUrl = GeminiUrl,
                TheItem = issue
            };
            return model;
        }

        /// <summary>
        /// Built from a process bag rather than through Build; OriginatorName and OriginatorEmail
        /// are fixed placeholder strings, and TheBag gives templates the whole bag.
        /// </summary>
        public AlertTypeBreezeTemplateModel GetAlertTypeBreezeTemplateModel(Commons.Breeze.ProcessBag bag)
        {
            AlertTypeBreezeTemplateModel model = new AlertTypeBreezeTemplateModel
            {
                LinkViewItem = string.Format("<a href='{0}'>{1} {2}</a>", GetIssueUrl(bag.Issue), "View", bag.Issue.IssueKey),
                GeminiUrl = GeminiUrl,
                TheItem = bag.Issue,
                OriginatorName = "Recipient",
                OriginatorEmail = "recipient-email-address",
                TheBag = bag
            };
            return model;
        }

        /// <summary>
        /// Same fields as the created model, typed for the Resourced template.
        /// </summary>
        private AlertTypeResourcedTemplateModel GetAlertTypeResourcedTemplateModel(IssueDto issue, UserDto recepient)
        {
            return new AlertTypeResourcedTemplateModel
            {
                LinkViewItem = string.Format("<a href='{0}'>{1} {2}</a>", GetIssueUrl(issue), "View", issue.IssueKey),
                GeminiUrl = GeminiUrl,
                TheItem = issue
            };
        }

        /// <summary>
        /// For example, a GeminiUrl of "X/" and an item Id of 42 give "X/workspace/0/item/42";
        /// ItemUrl on the models builds the same address.
        /// </summary>
        private string GetIssueUrl(IssueDto issue)
        {
            return string.Format("{0}workspace/0/item/{1}", GeminiUrl, issue.Entity.Id);
        }

        /// <summary>
        /// Built-in text used only when no stored template fits; Created and SummaryThread share
        /// one text, and any unlisted type, Generic included, falls through to the empty string.
        /// </summary>
        private string GetDefaultTemplate(AlertTemplateType type)
        {
            switch (type)
            {
                case AlertTemplateType.Created:
                {
                    return
                        @"A new @(Model.TheItem.Type) has been created in @(Model.TheItem.ProjectName): @(Model.LinkViewItem)";
                }

                case AlertTemplateType.SummaryThread:
                {
                    return
                        @"A new @(Model.TheItem.Type) has been created in @(Model.TheItem.ProjectName): @(Model.LinkViewItem)";
                }

                case AlertTemplateType.Resourced:
                {
                    return
                        @"You have been assigned to the following @(Model.TheItem.Type) in @(Model.TheItem.ProjectName): @(Model.LinkViewItem)";
                }

                // Reads ChangeCount and CardTitle, which the AppNav model below provides.
                case AlertTemplateType.Nav:
                {
                    return @"You have @(Model.ChangeCount) changes for the '@(Model.CardTitle)' Workspace.";
                }

                // ChangeCount on the watchers model counts TheItemsUpdated.
                case AlertTemplateType.Watches:
                {
                    return @"You have @(Model.ChangeCount) changes to items you are watching";
                }

                case AlertTemplateType.PasswordReset:
                {
                    // Reads ResetUrl, so the model passed must expose a property of that name.
                    return @"Please click this link @Model.ResetUrl to change your password. (From default template from code, (this message in () to be removed!!))";
                }
            }

            return "";
        }
    }

    /// <summary>
    /// Properties every alert model shares; Build sets Version, and the link helpers let templates
    /// build addresses from GeminiUrl.
    /// </summary>
    public class AlertTypeBaseTemplateModel
    {
        public UserDto TheRecipient { get; set; }

        public string Version { get; set; }

        public string GeminiUrl { get; set; }

        /// <summary>
        /// Builds the attachment download link from the project code, project id, item id and
        /// attachment id; like ItemUrl, it needs GeminiUrl to end with a slash.
        /// </summary>
        public string ItemAttachmentUrl(IssueDto item, IssueAttachmentDto attachment)
        {
            return string.Format("{0}project/{1}/{2}/item/{3}/attachment/download/{4}",
                                          GeminiUrl,
                                          item.EscapedProjectCode,
                                          item.Entity.ProjectId,
                                          item.Entity.Id,
                                          attachment.Entity.Id);
        }

        public string ItemUrl(IssueDto item)
        {
            return string.Format("{0}workspace/0/item/{1}", GeminiUrl, item.Entity.Id);
        }

        public AlertTypeBaseTemplateModel()
        {
            // Starts with a blank recipient, so TheRecipient itself is not null unless a caller
            // assigns null.
            TheRecipient = new UserDto();
        }
    }

    public class AlertTypeCreatedTemplateModel : AlertTypeBaseTemplateModel
    {
        public IssueDto TheItem { get; set; }

        public string LinkViewItem { get; set; }

        public AlertTypeCreatedTemplateModel()
        {
            // An empty issue until the helper assigns the real one.
            TheItem = new IssueDto();
        }
    }

    public class AlertTypeGenericTemplateModel : AlertTypeBaseTemplateModel
    {
        public IssueDto TheItem { get; set; }

        public Dictionary<string, string> UserData { get; set; }

        public string LinkViewItem { get; set; }

        public AlertTypeGenericTemplateModel()
        {
            TheItem = new IssueDto();
            // Starts empty, and nothing in this helper fills it.
            UserData = new Dictionary<string, string>();
        }
    }

    public class AlertTypeIndividualTemplateModel : AlertTypeBaseTemplateModel
    {
        public IssueDto TheItem { get; set; }

        public string LinkViewItem { get; set; }

        public bool IsNewItem { get; set; }

        public string CardKey { get; set; }

        public string CardDescription { get; set; }

        public string CardComment { get; set; }

        public string CardUrl { get; set; }

        public AlertTypeIndividualTemplateModel()
        {
            TheItem = new IssueDto();
            CardKey = string.Empty;
            CardDescription = string.Empty;
            CardComment = string.Empty;
            CardUrl = string.Empty;
        }
    }

    public class AlertTypeResourcedTemplateModel : AlertTypeBaseTemplateModel
    {
        public IssueDto TheItem { get; set; }

        public string LinkViewItem { get; set; }

        public AlertTypeResourcedTemplateModel()
        {
            TheItem = new IssueDto();
        }
    }

    public class AlertTypeSummaryTemplateModel : AlertTypeBaseTemplateModel
    {
        public List<IssueDto> TheItems { get; set; }

        public string LinkViewItem { get; set; }

        public AlertTypeSummaryTemplateModel()
        {
            TheItems = new List<IssueDto>();
        }
    }

    public class AlertTypeAppNavAlertsTemplateModel : AlertTypeBaseTemplateModel
    {
        public List<IssueDto> TheItemsCreated { get; set; }

        public List<IssueDto> TheItemsUpdated { get; set; }

        public List<IssueDto> TheItemsCommented { get; set; }

        /// <summary>
        /// Returns a new list of created then updated items on each read; commented items are left
        /// out, and an item in both lists appears twice.
        /// </summary>
        public List<IssueDto> AllItems
        {
            get
            {
                var total = new List<IssueDto>(TheItemsCreated);
                total.AddRange(TheItemsUpdated);
                return total;
            }
        }

        public bool IsNew(IssueDto item)
        {
            // Checks the created list with List.Contains, so the result follows IssueDto's
            // equality.
            return TheItemsCreated.Contains(item);
        }

        public int ChangeCount
        {
            get
            {
                // Like AllItems, counts created plus updated and leaves out commented items; for
                // example, 2 created and 3 updated give 5.
                return (TheItemsCreated.Count + TheItemsUpdated.Count);
            }
        }

        public string CardTitle { get; set; }

        public string CardKey { get; set; }

        public string CardDescription { get; set; }

        public string CardComment { get; set; }

        public string CardUrl { get; set; }

        public AlertTypeAppNavAlertsTemplateModel()
        {
            TheItemsCreated = new List<IssueDto>();
            TheItemsUpdated = new List<IssueDto>();
            TheItemsCommented = new List<IssueDto>();
            CardTitle = string.Empty;
            CardKey = string.Empty;
            CardDescription = string.Empty;
            CardComment = string.Empty;
            CardUrl = string.Empty;
        }
    }

    public class AlertTypeWatchersTemplateModel : AlertTypeBaseTemplateModel
    {
        public List<IssueDto> TheItemsUpdated { get; set; }

        public int ChangeCount
        {
            get
            {
                // Counts only updated items, since this model has no created list.
                return (TheItemsUpdated.Count);
            }
        }

        public AlertTypeWatchersTemplateModel()
        {
            TheItemsUpdated = new List<IssueDto>();
        }
    }

    public class AlertTypeBreezeTemplateModel : AlertTypeBaseTemplateModel
    {
        public IssueDto TheItem { get; set; }

        public Commons.Breeze.ProcessBag TheBag { get; set; }

        public string OriginatorName { get; set; }

        public string OriginatorEmail { get; set; }

        public string LinkViewItem { get; set; }

        public UserDto Sender { get; set; }

        /// <summary>
        /// Version is set here because GetAlertTypeBreezeTemplateModel does not go through Build,
        /// where the other models get it; Sender starts as a user wrapping a new User entity.
        /// </summary>
        public AlertTypeBreezeTemplateModel() : base()
        {
            TheItem = new IssueDto();
            Version = GeminiVersion.Version;
            NewUserAdded = false;
            NewUserName = string.Empty;
            NewUserPassword = string.Empty;
            Sender = new UserDto(new User());
        }

        public bool NewUserAdded { get; set; }

        public string NewUserPassword { get; set; }

        public string NewUserName { get; set; }

        public string ResponseTo
        {
            get
            {
                // With no comments, the text being replied to is the description.
                if (TheItem.Comments == null || TheItem.Comments.Count == 0)
                {
                    return TheItem.Description;
                }
                    
                // Takes the first comment in list order made by the reporter or by user id -2; if
                // none qualifies, the description is used instead.
                foreach (IssueCommentDto c in TheItem.Comments)
                {
                    if (c.Entity.UserId == TheItem.Entity.ReportedBy || c.Entity.UserId == -2)
                    {
                        return c.Entity.Comment;
                    }
                }
                return TheItem.Description;
            }
        }

        public string CloseTicketUrl { get; set; }
    }

    public class AlertTypePasswordResetModel : AlertTypeBaseTemplateModel
    {
        /// <summary>
        /// Read as Model.ResetUrl by the built-in PasswordReset text.
        /// </summary>
        public string ResetUrl { get; set; }
    }
}
