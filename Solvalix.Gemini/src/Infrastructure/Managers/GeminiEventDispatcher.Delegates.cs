/*
 * Declares, inside the dispatcher's partial class, one delegate type for each of fifteen entity
 * kinds. Each delegate takes that kind's event-args object and returns an instance of the matching
 * entity type, so a handler hands back an entity object rather than void. Being nested, they are
 * named from outside as GeminiEventDispatcher.BeforeXDelegate.
 */
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Gemini.Commons.System;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
        #region Delegate Functions

        #region Project Document Event

        public delegate ProjectDocument BeforeProjectDocumentDelegate(ProjectDocumentEventArgs args);

        #endregion

        #region Project Group Event

        public delegate ProjectGroup BeforeProjectGroupDelegate(ProjectGroupEventArgs args);

        #endregion

        #region Project Label Event

        public delegate ProjectLabel BeforeProjectLabelDelegate(ProjectLabelEventArgs args);

        #endregion

        #region Project Template Event

        /// <summary>
        /// The args type is ProjectTemplateEventArgs, but handlers must return
        /// InstalledProjectTemplate rather than a type named after the args.
        /// </summary>
        public delegate InstalledProjectTemplate BeforeProjectTemplateDelegate(ProjectTemplateEventArgs args);

        #endregion

        #region Report Permission Event

        public delegate ReportPermission BeforeReportPermissionDelegate(ReportPermissionEventArgs args);

        #endregion
        
        #region Breach Action

        /// <summary>
        /// The region says breach action, but the signature is built on RulesActions and its event
        /// args.
        /// </summary>
        public delegate RulesActions BeforeRulesActionsDelegate(RulesActionsEventArgs args);

        #endregion

        #region SLA Event

        public delegate SLAData BeforeSLADelegate(SLAEventArgs args);

        #endregion

        #region Screen Event

        public delegate Screen BeforeScreenDelegate(ScreenEventArgs args);

        #endregion

        #region Shared View Event

        public delegate SharedView BeforeSharedViewDelegate(SharedViewEventArgs args);

        #endregion

        #region Email Template Event

        /// <summary>
        /// The region label says email template, while the returned entity is TemplatedContent.
        /// </summary>
        public delegate TemplatedContent BeforeTemplatedContentDelegate(TemplatedContentEventArgs args);

        #endregion

        #region Test Type Event

        /// <summary>
        /// Handlers must return TestTypeOLD, so code written against this delegate is tied to that
        /// type.
        /// </summary>
        public delegate TestTypeOLD BeforeTestTypeDelegate(TestTypeEventArgs args);

        #endregion

        #region Time Type Event

        public delegate TimeType BeforeTimeTypeDelegate(TimeTypeEventArgs args);

        #endregion

        #region User Event

        public delegate User BeforeUserDelegate(UserEventArgs args);

        #endregion

        #region Version Event

        /// <summary>
        /// The return type carries its full namespace, which pins it to the Commons entity Version
        /// whatever other Version types are visible here.
        /// </summary>
        public delegate Solvalix.Gemini.Commons.Entity.Version BeforeVersionDelegate(VersionEventArgs args);

        #endregion

        #region Working Day Calendar Event

        public delegate WorkingDayCalendar BeforeWorkingDayCalendarDelegate(WorkingDayCalendarEventArgs args);

        #endregion

        #endregion
    }
}
