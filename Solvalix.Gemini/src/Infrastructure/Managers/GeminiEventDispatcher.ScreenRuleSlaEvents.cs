using Solvalix.Gemini.Extensibility.Events;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
        #region Organizations
        /// <summary>
        /// This event fires upon the deletion of organization 
        /// </summary>
        public event GeminiEventDispatcher.BeforeOrganizationDelegate BeforeOrganizationDeletedEvent { add { GeminiEventDispatcher.BeforeOrganizationDelegate handler, newHandler; do { handler = _beforeOrganizationDeletedEvent; newHandler = (GeminiEventDispatcher.BeforeOrganizationDelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeOrganizationDeletedEvent, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeOrganizationDelegate handler, newHandler; do { handler = _beforeOrganizationDeletedEvent; newHandler = (GeminiEventDispatcher.BeforeOrganizationDelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeOrganizationDeletedEvent, newHandler, handler) != (object)handler); }
        }

        #endregion

        #region Screens
        /// <summary>
        /// This event fires after the creation of new screen 
        /// </summary>
        public event System.Action<ScreenEventArgs> AfterScreenCreatedEvent { add { System.Action<ScreenEventArgs> handler, newHandler; do { handler = _afterScreenCreatedEvent; newHandler = (System.Action<ScreenEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterScreenCreatedEvent, newHandler, handler) != (object)handler); } remove { System.Action<ScreenEventArgs> handler, newHandler; do { handler = _afterScreenCreatedEvent; newHandler = (System.Action<ScreenEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterScreenCreatedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires after the update of screen 
        /// </summary>
        public event System.Action<ScreenEventArgs> AfterScreenUpdatedEvent { add { System.Action<ScreenEventArgs> handler, newHandler; do { handler = _afterScreenUpdatedEvent; newHandler = (System.Action<ScreenEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterScreenUpdatedEvent, newHandler, handler) != (object)handler); } remove { System.Action<ScreenEventArgs> handler, newHandler; do { handler = _afterScreenUpdatedEvent; newHandler = (System.Action<ScreenEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterScreenUpdatedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires after the deletion of screen 
        /// </summary>
        public event System.Action<ScreenEventArgs> AfterScreenDeletedEvent { add { System.Action<ScreenEventArgs> handler, newHandler; do { handler = _afterScreenDeletedEvent; newHandler = (System.Action<ScreenEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterScreenDeletedEvent, newHandler, handler) != (object)handler); } remove { System.Action<ScreenEventArgs> handler, newHandler; do { handler = _afterScreenDeletedEvent; newHandler = (System.Action<ScreenEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterScreenDeletedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the creation of screen 
        /// </summary>
        public event GeminiEventDispatcher.BeforeScreenDelegate BeforeScreenCreatedEvent { add { GeminiEventDispatcher.BeforeScreenDelegate handler, newHandler; do { handler = _beforeScreenCreatedEvent; newHandler = (GeminiEventDispatcher.BeforeScreenDelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeScreenCreatedEvent, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeScreenDelegate handler, newHandler; do { handler = _beforeScreenCreatedEvent; newHandler = (GeminiEventDispatcher.BeforeScreenDelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeScreenCreatedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the update of screen 
        /// </summary>
        public event GeminiEventDispatcher.BeforeScreenDelegate BeforeScreenUpdatedEvent { add { GeminiEventDispatcher.BeforeScreenDelegate handler, newHandler; do { handler = _beforeScreenUpdatedEvent; newHandler = (GeminiEventDispatcher.BeforeScreenDelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeScreenUpdatedEvent, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeScreenDelegate handler, newHandler; do { handler = _beforeScreenUpdatedEvent; newHandler = (GeminiEventDispatcher.BeforeScreenDelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeScreenUpdatedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the deletion of screen 
        /// </summary>
        public event GeminiEventDispatcher.BeforeScreenDelegate BeforeScreenDeletedEvent { add { GeminiEventDispatcher.BeforeScreenDelegate handler, newHandler; do { handler = _beforeScreenDeletedEvent; newHandler = (GeminiEventDispatcher.BeforeScreenDelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeScreenDeletedEvent, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeScreenDelegate handler, newHandler; do { handler = _beforeScreenDeletedEvent; newHandler = (GeminiEventDispatcher.BeforeScreenDelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeScreenDeletedEvent, newHandler, handler) != (object)handler); } }
        #endregion

        #region Rules Actions
        /// <summary>
        /// This event fires after the creation of new Rule Action 
        /// </summary>
        public event System.Action<RulesActionsEventArgs> AfterRulesActionsCreatedEvent { add { System.Action<RulesActionsEventArgs> handler, newHandler; do { handler = _afterRulesActionsCreatedEvent; newHandler = (System.Action<RulesActionsEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterRulesActionsCreatedEvent, newHandler, handler) != (object)handler); } remove { System.Action<RulesActionsEventArgs> handler, newHandler; do { handler = _afterRulesActionsCreatedEvent; newHandler = (System.Action<RulesActionsEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterRulesActionsCreatedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires after the update of Rule Action 
        /// </summary>
        public event System.Action<RulesActionsEventArgs> AfterRulesActionsUpdatedEvent { add { System.Action<RulesActionsEventArgs> handler, newHandler; do { handler = _afterRulesActionsUpdatedEvent; newHandler = (System.Action<RulesActionsEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterRulesActionsUpdatedEvent, newHandler, handler) != (object)handler); } remove { System.Action<RulesActionsEventArgs> handler, newHandler; do { handler = _afterRulesActionsUpdatedEvent; newHandler = (System.Action<RulesActionsEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterRulesActionsUpdatedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires after the deletion of Rule Action 
        /// </summary>
        public event System.Action<RulesActionsEventArgs> AfterRulesActionsDeletedEvent { add { System.Action<RulesActionsEventArgs> handler, newHandler; do { handler = _afterRulesActionsDeletedEvent; newHandler = (System.Action<RulesActionsEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterRulesActionsDeletedEvent, newHandler, handler) != (object)handler); } remove { System.Action<RulesActionsEventArgs> handler, newHandler; do { handler = _afterRulesActionsDeletedEvent; newHandler = (System.Action<RulesActionsEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterRulesActionsDeletedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the creation of Rule Action 
        /// </summary>
        public event GeminiEventDispatcher.BeforeRulesActionsDelegate BeforeRulesActionsCreatedEvent { add { GeminiEventDispatcher.BeforeRulesActionsDelegate handler, newHandler; do { handler = _beforeRulesActionsCreatedEvent; newHandler = (GeminiEventDispatcher.BeforeRulesActionsDelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeRulesActionsCreatedEvent, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeRulesActionsDelegate handler, newHandler; do { handler = _beforeRulesActionsCreatedEvent; newHandler = (GeminiEventDispatcher.BeforeRulesActionsDelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeRulesActionsCreatedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the update of Rule Action 
        /// </summary>
        public event GeminiEventDispatcher.BeforeRulesActionsDelegate BeforeRulesActionsUpdatedEvent { add { GeminiEventDispatcher.BeforeRulesActionsDelegate handler, newHandler; do { handler = _beforeRulesActionsUpdatedEvent; newHandler = (GeminiEventDispatcher.BeforeRulesActionsDelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeRulesActionsUpdatedEvent, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeRulesActionsDelegate handler, newHandler; do { handler = _beforeRulesActionsUpdatedEvent; newHandler = (GeminiEventDispatcher.BeforeRulesActionsDelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeRulesActionsUpdatedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the deletion of Rule Action 
        /// </summary>
        public event GeminiEventDispatcher.BeforeRulesActionsDelegate BeforeRulesActionsDeletedEvent { add { GeminiEventDispatcher.BeforeRulesActionsDelegate handler, newHandler; do { handler = _beforeRulesActionsDeletedEvent; newHandler = (GeminiEventDispatcher.BeforeRulesActionsDelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeRulesActionsDeletedEvent, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeRulesActionsDelegate handler, newHandler; do { handler = _beforeRulesActionsDeletedEvent; newHandler = (GeminiEventDispatcher.BeforeRulesActionsDelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeRulesActionsDeletedEvent, newHandler, handler) != (object)handler); } }
        #endregion

        #region SLAs
        /// <summary>
        /// This event fires after the creation of new SLA 
        /// </summary>
        public event System.Action<SLAEventArgs> AfterSLACreatedEvent { add { System.Action<SLAEventArgs> handler, newHandler; do { handler = _afterSLACreatedEvent; newHandler = (System.Action<SLAEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterSLACreatedEvent, newHandler, handler) != (object)handler); } remove { System.Action<SLAEventArgs> handler, newHandler; do { handler = _afterSLACreatedEvent; newHandler = (System.Action<SLAEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterSLACreatedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires after the update of SLA 
        /// </summary>
        public event System.Action<SLAEventArgs> AfterSLAUpdatedEvent { add { System.Action<SLAEventArgs> handler, newHandler; do { handler = _afterSLAUpdatedEvent; newHandler = (System.Action<SLAEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterSLAUpdatedEvent, newHandler, handler) != (object)handler); } remove { System.Action<SLAEventArgs> handler, newHandler; do { handler = _afterSLAUpdatedEvent; newHandler = (System.Action<SLAEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterSLAUpdatedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires after the deletion of SLA 
        /// </summary>
        public event System.Action<SLAEventArgs> AfterSLADeletedEvent { add { System.Action<SLAEventArgs> handler, newHandler; do { handler = _afterSLADeletedEvent; newHandler = (System.Action<SLAEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterSLADeletedEvent, newHandler, handler) != (object)handler); } remove { System.Action<SLAEventArgs> handler, newHandler; do { handler = _afterSLADeletedEvent; newHandler = (System.Action<SLAEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterSLADeletedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the creation of SLA 
        /// </summary>
        public event GeminiEventDispatcher.BeforeSLADelegate BeforeSLACreatedEvent { add { GeminiEventDispatcher.BeforeSLADelegate handler, newHandler; do { handler = _beforeSLACreatedEvent; newHandler = (GeminiEventDispatcher.BeforeSLADelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeSLACreatedEvent, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeSLADelegate handler, newHandler; do { handler = _beforeSLACreatedEvent; newHandler = (GeminiEventDispatcher.BeforeSLADelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeSLACreatedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the update of SLA 
        /// </summary>
        public event GeminiEventDispatcher.BeforeSLADelegate BeforeSLAUpdatedEvent { add { GeminiEventDispatcher.BeforeSLADelegate handler, newHandler; do { handler = _beforeSLAUpdatedEvent; newHandler = (GeminiEventDispatcher.BeforeSLADelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeSLAUpdatedEvent, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeSLADelegate handler, newHandler; do { handler = _beforeSLAUpdatedEvent; newHandler = (GeminiEventDispatcher.BeforeSLADelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeSLAUpdatedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the deletion of SLA 
        /// </summary>
        public event GeminiEventDispatcher.BeforeSLADelegate BeforeSLADeletedEvent { add { GeminiEventDispatcher.BeforeSLADelegate handler, newHandler; do { handler = _beforeSLADeletedEvent; newHandler = (GeminiEventDispatcher.BeforeSLADelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeSLADeletedEvent, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeSLADelegate handler, newHandler; do { handler = _beforeSLADeletedEvent; newHandler = (GeminiEventDispatcher.BeforeSLADelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _beforeSLADeletedEvent, newHandler, handler) != (object)handler); } }
        #endregion

        #region Working Day Calendar
        /// <summary>
        /// This event fires after the creation of new Working Day Calendar 
        /// </summary>
        public event System.Action<WorkingDayCalendarEventArgs> AfterWorkingDayCalendarCreatedEvent { add { System.Action<WorkingDayCalendarEventArgs> handler, newHandler; do { handler = _afterWorkingDayCalendarCreatedEvent; newHandler = (System.Action<WorkingDayCalendarEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterWorkingDayCalendarCreatedEvent, newHandler, handler) != (object)handler); } remove { System.Action<WorkingDayCalendarEventArgs> handler, newHandler; do { handler = _afterWorkingDayCalendarCreatedEvent; newHandler = (System.Action<WorkingDayCalendarEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterWorkingDayCalendarCreatedEvent, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires after the update of Working Day Calendar 
        /// </summary>
        public event System.Action<WorkingDayCalendarEventArgs> AfterWorkingDayCalendarUpdatedEvent { add { System.Action<WorkingDayCalendarEventArgs> handler, newHandler; do { handler = _afterWorkingDayCalendarUpdatedEvent; newHandler = (System.Action<WorkingDayCalendarEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterWorkingDayCalendarUpdatedEvent, newHandler, handler) != (object)handler); } remove { System.Action<WorkingDayCalendarEventArgs> handler, newHandler; do { handler = _afterWorkingDayCalendarUpdatedEvent; newHandler = (System.Action<WorkingDayCalendarEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref _afterWorkingDayCalendarUpdatedEvent, newHandler, handler) != (object)handler); } }

        #endregion
   
    }
}
