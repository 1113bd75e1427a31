/*
 * Looks up localized strings through context.ResourceManager in the user's language, scoped by
 * precedence: the project's template key when the project has a non-zero Id and a keyed template,
 * else the card's taxonomy, else the language alone. FromAttributeToResource maps
 * ItemAttributeVisibility values to resource ids, either under an explicit template key or by that
 * precedence. The remaining methods manage resource.xml files under the base directory, seeding a
 * missing one from a sibling variant of the same language or from a default.
 * InstallTaxonomyTemplate writes the template default that InstallLanguageTemplate falls back to,
 * so it must run first for that fallback to work.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class LocalizationHelper
    {
        /// <summary>
        /// get resource optionally replacing items with the associated value, pass options to control
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="options">The options.</param>
        /// <returns></returns>
        public static string GetResource(UserContext context, string id, Resourcing options = Resourcing.None)
        {
            // A project counts only when it is non-null, has a non-zero Id and has a template
            // whose key HasValue(); a project with Id 0 is passed over even if it has a template,
            // and the card taxonomy is tried next.
            if (context.Project != null && context.Project.Entity.Id != 0 && context.Project.Template != null && context.Project.Template.TemplateKey.HasValue())
                return context.ResourceManager.GetResource(context.Project.Template.TemplateKey, context.User.Entity.Language, id, options);

            // Reached only when the project test fails; the card scope then wins over the plain
            // language lookup when its taxonomy HasValue().
            if (context.Card != null && context.Card.CardData.Taxonomy.HasValue())
                return context.ResourceManager.GetResource(context.Card.CardData.Taxonomy, context.User.Entity.Language, id, options);

            // Neither scope applies, so the lookup uses only the user's language and the id.
            return context.ResourceManager.GetResource(context.User.Entity.Language, id, options);
        }

        /// <summary>
        /// get resource optionally replacing items with the associated value, pass options to control
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="projectTemplateKey">The project template key.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="options">The options.</param>
        /// <returns></returns>
        public static string GetResource(UserContext context, string projectTemplateKey, string id, Resourcing options = Resourcing.None)
        {
            // Uses the given template key directly and skips the project and card checks; the
            // user's language still comes from context.
            return context.ResourceManager.GetResource(projectTemplateKey, context.User.Entity.Language, id, options);
        }

        /// <summary>
        /// gets a resource or standard resource
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="options">The options.</param>
        /// <returns></returns>
        public static string GetStandardResource(UserContext context, string id, Resourcing options = Resourcing.None)
        {
            // Passes a null template key, typed as string so that the key-taking ResourceManager
            // overload is chosen, which skips any project or card scope.
            return context.ResourceManager.GetResource((string)null, context.User.Entity.Language, id, options);
        }

        /// <summary>
        /// gets a resource or template resource
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="options">The options.</param>
        /// <returns></returns>
        public static string GetResourceTemplate(UserContext context, string id, Resourcing options = Resourcing.None)
        {
            if (context.Project != null && context.Project.Entity.Id != 0 && context.Project.Template != null && context.Project.Template.TemplateKey.HasValue())
                return context.ResourceManager.GetResource(context.Project.Template.TemplateKey, context.User.Entity.Language, id, options);

            if (context.Card != null && context.Card.CardData.Taxonomy.HasValue())
                return context.ResourceManager.GetResource(context.Card.CardData.Taxonomy, context.User.Entity.Language, id, options);

            // Reaching here means both checks above failed; GetResource repeats the same checks,
            // so this call ends in its language-only lookup and the result matches GetResource's.
            return GetResource(context, id, options);
        }

        /// <summary>
        /// Maps an attribute to a resource id looked up under templateKey. Several ids differ from
        /// the attribute name: Relationships gives Dependencies, TimeOverDue gives TimeExceeded,
        /// TimeWorked gives TimeLogged and TicketKey gives ItemKey. options reaches the lookup only
        /// for Resource, Relationships and unmapped values; the other cases use Resourcing.None.
        /// </summary>
        public static string FromAttributeToResource(UserContext context, string templateKey, ItemAttributeVisibility attribute, Resourcing options = Resourcing.None)
        {
            switch (attribute)
            {
                case ItemAttributeVisibility.Resource:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.Resource, options);

                case ItemAttributeVisibility.Relationships:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.Dependencies, options);

                case ItemAttributeVisibility.DateCreated:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.Created);

                case ItemAttributeVisibility.DateLastRevised:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.Revised);

                case ItemAttributeVisibility.Age:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.Age);

                case ItemAttributeVisibility.TimeOverDue:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.TimeExceeded);

                case ItemAttributeVisibility.TimeWorked:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.TimeLogged);

                case ItemAttributeVisibility.TimeRemaining:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.TimeRemaining);

                case ItemAttributeVisibility.TicketKey:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.ItemKey);

                case ItemAttributeVisibility.Comments:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.Comments);

                case ItemAttributeVisibility.Project:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.Project);

                case ItemAttributeVisibility.Attachments:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.Attachments);

                case ItemAttributeVisibility.AdditionalInformation:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.AdditionalInformation);

                case ItemAttributeVisibility.History:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.History);

                case ItemAttributeVisibility.LinkedItems:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.LinkedItems);

                case ItemAttributeVisibility.SourceControl:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.SourceControl);

                case ItemAttributeVisibility.Time:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.Time);

                case ItemAttributeVisibility.Followers:
                    return LocalizationHelper.GetResource(context, templateKey, ResourceKeys.Followers);
            }

            // An attribute not listed above uses its enum name as the resource id, so a value
            // named X is looked up as "X".
            return LocalizationHelper.GetResource(context, templateKey, attribute.ToString(), options);
        }

        /// <summary>
        /// Uses the same mapping as the templateKey overload, but the scope comes from
        /// GetResource's precedence of project template, then card taxonomy, then language alone;
        /// options again reaches only Resource, Relationships and unmapped values.
        /// </summary>
        public static string FromAttributeToResource(UserContext context, ItemAttributeVisibility attribute, Resourcing options = Resourcing.None)
        {
            switch (attribute)
            {
                case ItemAttributeVisibility.Resource:
                    return LocalizationHelper.GetResource(context, ResourceKeys.Resource, options);

                case ItemAttributeVisibility.Relationships:
                    return LocalizationHelper.GetResource(context, ResourceKeys.Dependencies, options);

                case ItemAttributeVisibility.DateCreated:
                    return LocalizationHelper.GetResource(context, ResourceKeys.Created);

                case ItemAttributeVisibility.DateLastRevised:
                    return LocalizationHelper.GetResource(context, ResourceKeys.Revised);

                case ItemAttributeVisibility.Age:
                    return LocalizationHelper.GetResource(context, ResourceKeys.Age);

                case ItemAttributeVisibility.TimeOverDue:
                    return LocalizationHelper.GetResource(context, ResourceKeys.TimeExceeded);

                case ItemAttributeVisibility.TimeWorked:
                    return LocalizationHelper.GetResource(context, ResourceKeys.TimeLogged);

                case ItemAttributeVisibility.TimeRemaining:
                    return LocalizationHelper.GetResource(context, ResourceKeys.TimeRemaining);

                case ItemAttributeVisibility.TicketKey:
                    return LocalizationHelper.GetResource(context, ResourceKeys.ItemKey);

                case ItemAttributeVisibility.Comments:
                    return LocalizationHelper.GetResource(context, ResourceKeys.Comments);

                case ItemAttributeVisibility.Project:
                    return LocalizationHelper.GetResource(context, ResourceKeys.Project);

                case ItemAttributeVisibility.Attachments:
                    return LocalizationHelper.GetResource(context, ResourceKeys.Attachments);

                case ItemAttributeVisibility.AdditionalInformation:
                    return LocalizationHelper.GetResource(context, ResourceKeys.AdditionalInformation);

                case ItemAttributeVisibility.History:
                    return LocalizationHelper.GetResource(context, ResourceKeys.History);

                case ItemAttributeVisibility.LinkedItems:
                    return LocalizationHelper.GetResource(context, ResourceKeys.LinkedItems);

                case ItemAttributeVisibility.SourceControl:
                    return LocalizationHelper.GetResource(context, ResourceKeys.SourceControl);

                case ItemAttributeVisibility.Time:
                    return LocalizationHelper.GetResource(context, ResourceKeys.Time);

                case ItemAttributeVisibility.Followers:
                    return LocalizationHelper.GetResource(context, ResourceKeys.Followers);
            }

            // Unlisted attributes fall back to their enum name as the id, scoped by the same
            // precedence.
            return LocalizationHelper.GetResource(context, attribute.ToString(), options);
        }

        /// <summary>
        /// get a list of installed system languages
        /// </summary>
        /// <returns></returns>
        public static List<string> GetInstalledLanguages()
        {
            // The list gets one entry per subdirectory of app_data\languages, named as the folder,
            // such as en-US; files there are ignored, and the order is whatever GetDirectories
            // returns.
            List<string> languages = new List<string>();

            // The folder is joined to BaseDirectory without a separator, so BaseDirectory must end
            // in one; a missing folder makes GetDirectories throw DirectoryNotFoundException.
            DirectoryInfo parentDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "app_data\\languages");

            DirectoryInfo[] childDirs = parentDir.GetDirectories();

            foreach (DirectoryInfo childDir in childDirs)
            {
                languages.Add(childDir.Name);
            }

            return languages;
        }

        /// <summary>
        /// install/configure a language: creates the language directory and, when it has no resource.xml yet,
        /// copies one from the oldest existing variant of the same language or else from en-US
        /// </summary>
        /// <param name="dto">The language.</param>
        public static void InstallLanguage(LanguageDto dto)
        {
            string languageDirectory = AppDomain.CurrentDomain.BaseDirectory + "app_data\\languages\\";

            string languagePath = languageDirectory + dto.Code;

            DirectoryInfo dir = new DirectoryInfo(languagePath);

            // Creating the folder when absent lets the copy below write into it; an existing
            // folder is reused as is.
            if (!dir.Exists)
            {
                dir.Create();
            }

            // Only a missing resource.xml is seeded, and an existing one is left untouched, so
            // repeating the call changes nothing.
            string resourcePath = languagePath + "\\resource.xml";

            //copy previous or default into this blank directory

            if (!File.Exists(resourcePath))
            {
                // look to see if we have an existing copy of this language, if so copy that as overlay, else copy the en-US

                var allModifiedDate = Directory.EnumerateDirectories(languageDirectory)
                                                .Select(di => new DirectoryInfo(di))
                                                .OrderBy(f => f.CreationTime);

                // Candidates are other folders whose names contain LanguageCode followed by a
                // dash, that do not contain this Code, and that hold at least one file, oldest
                // creation time first. Example: for Code "de-AT" with LanguageCode "de" and
                // non-empty folders de-DE (older) and de-CH (newer), de-DE is picked. The match is
                // a substring test; the folder created above is empty and is also excluded by
                // name.
                var todo = allModifiedDate.Where(f => f.Name.Contains(dto.Entity.LanguageCode + "-") && !f.Name.Contains(dto.Code) && f.GetFiles().Length > 0).ToList();

                if (todo.Any())
                {
                    // The DirectoryInfo formats as the full path it was built from, which gives
                    // that folder's resource.xml; any file passes the filter, so the chosen folder
                    // must hold resource.xml or the copy throws.
                    File.Copy(string.Format("{0}\\resource.xml", todo.First()), resourcePath);
                }
                //also didn't exist, copy default
                else
                {
                    // No sibling variant exists, so en-US is the default source; if en-US has no
                    // resource.xml the copy throws FileNotFoundException.
                    File.Copy(languageDirectory + "\\en-US\\resource.xml", resourcePath);
                }
            }

            return;
        }

        /// <summary>
        /// install/configure a language for a template
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="language">The language.</param>
        public static void InstallLanguageTemplate(string template, LanguageDto language)
        {
            // Follows the same steps as InstallLanguage, but inside the template's folder under
            // app_data\templates, where the template's own resource.xml serves as the default.
            string languageDirectory = string.Format("{0}app_data\\templates\\{1}\\",
                                            AppDomain.CurrentDomain.BaseDirectory,
                                            template);

            string languagePath = languageDirectory + language.Code;

            DirectoryInfo dir = new DirectoryInfo(languagePath);

            if (!dir.Exists)
            {
                dir.Create();
            }

            string resourcePath = languagePath + "\\resource.xml";

            //copy previous or default into this blank directory

            if (!File.Exists(resourcePath))
            {
                // look to see if we have an existing copy of this language, if so copy that as overlay, else copy the template default

                var allModifiedDate = Directory.EnumerateDirectories(languageDirectory)
                                                .Select(di => new DirectoryInfo(di))
                                                .OrderBy(f => f.CreationTime);

                // Uses the same candidate filter as InstallLanguage: same-language folders in this
                // template, other than language.Code, non-empty, oldest first.
                var todo = allModifiedDate.Where(f => f.Name.Contains(language.Entity.LanguageCode + "-") && !f.Name.Contains(language.Code) && f.GetFiles().Length > 0).ToList();

                if (todo.Any())
                {
                    File.Copy(string.Format("{0}\\resource.xml", todo.First()), resourcePath);
                }
                //also didn't exist, copy default
                else
                {
                    // The fallback is the template-level resource.xml written by
                    // InstallTaxonomyTemplate; without that file the copy throws.
                    File.Copy(languageDirectory + "\\resource.xml", resourcePath);
                }
            }

            return;
        }

        /// <summary>
        /// install/configure the default resource file of a template
        /// </summary>
        /// <param name="template">The template.</param>
        public static void InstallTaxonomyTemplate(string template)
        {
            // Ensures the template folder exists and holds a default resource.xml; an existing
            // resource.xml is kept as is.
            string languageDirectory = string.Format("{0}app_data\\templates\\{1}\\",
                                            AppDomain.CurrentDomain.BaseDirectory,
                                            template);
         
            var defaultDir = new DirectoryInfo(languageDirectory);

            if (!defaultDir.Exists)
            {
                defaultDir.Create();
            }

            var defaultPath = languageDirectory + "\\resource.xml";
                        
            //looks for initial install default

            if (!File.Exists(defaultPath))
            {
                // look to see if we have a default template _resource.xml
                var defaultFile = languageDirectory + "..\\_resource.xml";

                // The source is _resource.xml in app_data\templates, one level above the template
                // folder, so every template draws on the same file.
                if (File.Exists(defaultFile))
                {
                    File.Copy(defaultFile, defaultPath);

                    return;
                }

                // Neither a template resource.xml nor the shared _resource.xml exists, so
                // installation stops here; the folder created above is left in place.
                throw new FileNotFoundException("Unable to find the default template resource file.");
            }

            return;
        }
    }
}
