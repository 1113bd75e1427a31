/*
 * Groups the application's individual caches behind one disposable object. Each cache has its own
 * settable property, so each can be assigned separately. Callers reach a given cache through its
 * property, for example Users or Projects.
 */
using System;

namespace Solvalix.Gemini.Contracts.Caching
{
    /// <summary>
    /// Holds various caches
    /// </summary>
    public interface ICacheContainer : IDisposable
	{
		IUserCache Users { get; set; }

		IProjectCache Projects { get; set; }

		IComponentCache Components { get; set; }

		IVersionCache Versions { get; set; }
		
		ICustomFieldCache CustomFields { get; set; }

		IProjectTemplateCache ProjectTemplates { get; set; }

		IProjectLabelCache ProjectLabels { get; set; }

		IProjectDefaultValueCache ProjectDefaultValues { get; set; }

		INavigationCardCache NavigationCards { get; set; }

		ISharedViewCache SharedViews { get; set; }

		ISLACache SLA { get; set; }

        ICalendarCache Calendars { get; set; }

        ILanguageCache Languages { get; set; }

        ITranslationContentCache TranslationContents { get; set; }

        IRulesActionsCache RulesActions { get; set; }

        IExpletivesCache Expletives { get; set; }

		/// <summary>
		/// Meta holds the status, resolution, type, priority, severity, link type, time type and
		/// test type caches together through IMetaCache.
		/// </summary>
		IMetaCache Meta { get; set; }

		IProjectGroupCache ProjectGroups { get; set; }

		IPermissionsCache Permissions { get; set; }

		IReportPermissionsCache ReportPermissions { get; set; }

		IOrganizationCache Organizations { get; set; }

		IHtmlTemplateCache HtmlTemplates { get; set; }

		ITemplateContentCache TemplateContentCache { get; set; }

		IScreenCache Screens { get; set; }
	}
}
