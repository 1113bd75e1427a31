/*
 * Groups one cache per entity area behind a single object whose caches are filled through the
 * constructor, and releases the caches it lists in Dispose. Dispose runs its body at most once per
 * instance, guarded by _disposed. The finalizer reaches the same Dispose, so a container that
 * nobody disposes still disposes its caches when the garbage collector finalizes it.
 */
using Solvalix.Gemini.Contracts.Caching;


namespace Solvalix.Gemini.Caching
{
    public class CacheContainer : ICacheContainer
    {
        /// <summary>
        /// Call Dispose rather than destructor!
        /// </summary>
        ~CacheContainer()
        {
            // Runs on the finalizer thread at a time the garbage collector chooses; if Dispose
            // already ran, the flag turns this call into a no-op.
            Dispose();
        }

        /// <summary>
        /// Guards Dispose so that a second call, including the one from the finalizer, returns
        /// without touching the caches again.
        /// </summary>
        bool _disposed = false;

        /// <summary>
        /// Every property has a public setter, so Dispose acts on whatever a property holds when it
        /// runs, not on what the constructor stored.
        /// </summary>
        public IUserCache Users { get; set; }
        public IProjectCache Projects { get; set; }
        public IComponentCache Components { get; set; }
        public IVersionCache Versions { get; set; }
        public IProjectTemplateCache ProjectTemplates { get; set; }
        public ICustomFieldCache CustomFields { get; set; }
        public IMetaCache Meta { get; set; }
        public IProjectGroupCache ProjectGroups { get; set; }
        public IOrganizationCache Organizations { get; set; }
        public IHtmlTemplateCache HtmlTemplates { get; set; }
        public ITemplateContentCache TemplateContentCache { get; set; }
        public IExpletivesCache Expletives { get; set; }
        public IPermissionsCache Permissions { get; set; }
        public IReportPermissionsCache ReportPermissions { get; set; }
        public ISLACache SLA { get; set; }
        public ICalendarCache Calendars { get; set; }
        public ILanguageCache Languages { get; set; }
        public ITranslationContentCache TranslationContents { get; set; }
        public IScreenCache Screens { get; set; }
        public IRulesActionsCache RulesActions { get; set; }

        public INavigationCardCache NavigationCards { get; set; }
        public ISharedViewCache SharedViews { get; set; }
        public IProjectLabelCache ProjectLabels { get; set; }
        public IProjectDefaultValueCache ProjectDefaultValues { get; set; }

        /// <summary>
        /// The parameters are assigned by name in the body, not by position. Screens has no
        /// parameter and keeps its default null until someone sets it.
        /// </summary>
        public CacheContainer(IUserCache users, IProjectCache projects, IComponentCache components, IVersionCache versions, IProjectTemplateCache projectTemplates, ICustomFieldCache customFields,
            IMetaCache meta, IPermissionsCache permissions, IReportPermissionsCache reportPermissions, INavigationCardCache navigationCards, IProjectLabelCache projectLabels, IProjectDefaultValueCache projectDefaultValues,
            ISharedViewCache sharedViews, IProjectGroupCache projectGroups, IOrganizationCache organizations, IHtmlTemplateCache htmlTemplates, IExpletivesCache expletives, ISLACache sla, IRulesActionsCache rulesActions,
            ICalendarCache calendars, ILanguageCache languages, ITranslationContentCache translationContents, ITemplateContentCache templateContentCache)
        {
            Users = users;
            Projects = projects;
            Components = components;
            Versions = versions;
            CustomFields = customFields;

            Meta = meta;
            ProjectGroups = projectGroups;
            Organizations = organizations;
            HtmlTemplates = htmlTemplates;
            ProjectTemplates = projectTemplates;

            NavigationCards = navigationCards;
            SharedViews = sharedViews;
            ProjectLabels = projectLabels;
            ProjectDefaultValues = projectDefaultValues;
            Expletives = expletives;
            Permissions = permissions;
            ReportPermissions = reportPermissions;
            SLA = sla;
            Calendars = calendars;
            Languages = languages;

            TranslationContents = translationContents;
            TemplateContentCache = templateContentCache;

		    RulesActions = rulesActions;

            _disposed = false;
        }

        /// <summary>
        /// Leaves every property null; only code inside this class can call it.
        /// </summary>
        private CacheContainer() { }       

        public void Dispose()
        {       
            if (_disposed) return;

            // The flag is set before any cache is disposed, so if one cache's Dispose throws, the
            // caches after it stay undisposed and later calls still return at once.
            _disposed = true;

            // Disposes in this order; a null property throws here and stops the sequence.
            Users.Dispose();
            Projects.Dispose();
            Components.Dispose();
            Versions.Dispose();
            ProjectTemplates.Dispose();
            NavigationCards.Dispose();
            SharedViews.Dispose();
            CustomFields.Dispose();
            Meta.Dispose();
            ProjectGroups.Dispose();
            Organizations.Dispose();
            HtmlTemplates.Dispose();
            ProjectLabels.Dispose();
            ProjectDefaultValues.Dispose();
            Expletives.Dispose();
            Permissions.Dispose();
            ReportPermissions.Dispose();
            SLA.Dispose();
            Calendars.Dispose();
            RulesActions.Dispose();
            TranslationContents.Dispose();
            Languages.Dispose();
        }
    }
}
