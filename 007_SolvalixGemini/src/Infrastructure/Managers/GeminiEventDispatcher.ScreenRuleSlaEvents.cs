using Solvalix.Gemini.Extensibility.Events;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public sealed partial class GeminiEventDispatcher
    {
        #region Organizations
        /// <summary>
        /// This event fires upon the deletion of organization 
        /// </summary>
        public event GeminiEventDispatcher.BeforeOrganizationDelegate BeforeOrganizationDeletedEvent { add { GeminiEventDispatcher.BeforeOrganizationDelegate handler, newHandler; do { handler = ccr; newHandler = (GeminiEventDispatcher.BeforeOrganizationDelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccr, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeOrganizationDelegate handler, newHandler; do { handler = ccr; newHandler = (GeminiEventDispatcher.BeforeOrganizationDelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccr, newHandler, handler) != (object)handler); }
        }

        #endregion

        #region Screens
        /// <summary>
        /// This event fires after the creation of new screen 
        /// </summary>
        public event System.Action<ScreenEventArgs> AfterScreenCreatedEvent { add { System.Action<ScreenEventArgs> handler, newHandler; do { handler = ccs; newHandler = (System.Action<ScreenEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccs, newHandler, handler) != (object)handler); } remove { System.Action<ScreenEventArgs> handler, newHandler; do { handler = ccs; newHandler = (System.Action<ScreenEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccs, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires after the update of screen 
        /// </summary>
        public event System.Action<ScreenEventArgs> AfterScreenUpdatedEvent { add { System.Action<ScreenEventArgs> handler, newHandler; do { handler = cct; newHandler = (System.Action<ScreenEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cct, newHandler, handler) != (object)handler); } remove { System.Action<ScreenEventArgs> handler, newHandler; do { handler = cct; newHandler = (System.Action<ScreenEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cct, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires after the deletion of screen 
        /// </summary>
        public event System.Action<ScreenEventArgs> AfterScreenDeletedEvent { add { System.Action<ScreenEventArgs> handler, newHandler; do { handler = ccu; newHandler = (System.Action<ScreenEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccu, newHandler, handler) != (object)handler); } remove { System.Action<ScreenEventArgs> handler, newHandler; do { handler = ccu; newHandler = (System.Action<ScreenEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccu, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the creation of screen 
        /// </summary>
        public event GeminiEventDispatcher.BeforeScreenDelegate BeforeScreenCreatedEvent { add { GeminiEventDispatcher.BeforeScreenDelegate handler, newHandler; do { handler = ccv; newHandler = (GeminiEventDispatcher.BeforeScreenDelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccv, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeScreenDelegate handler, newHandler; do { handler = ccv; newHandler = (GeminiEventDispatcher.BeforeScreenDelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccv, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the update of screen 
        /// </summary>
        public event GeminiEventDispatcher.BeforeScreenDelegate BeforeScreenUpdatedEvent { add { GeminiEventDispatcher.BeforeScreenDelegate handler, newHandler; do { handler = ccw; newHandler = (GeminiEventDispatcher.BeforeScreenDelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccw, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeScreenDelegate handler, newHandler; do { handler = ccw; newHandler = (GeminiEventDispatcher.BeforeScreenDelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccw, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the deletion of screen 
        /// </summary>
        public event GeminiEventDispatcher.BeforeScreenDelegate BeforeScreenDeletedEvent { add { GeminiEventDispatcher.BeforeScreenDelegate handler, newHandler; do { handler = ccx; newHandler = (GeminiEventDispatcher.BeforeScreenDelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccx, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeScreenDelegate handler, newHandler; do { handler = ccx; newHandler = (GeminiEventDispatcher.BeforeScreenDelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccx, newHandler, handler) != (object)handler); } }
        #endregion

        #region Rules Actions
        /// <summary>
        /// This event fires after the creation of new Rule Action 
        /// </summary>
        public event System.Action<RulesActionsEventArgs> AfterRulesActionsCreatedEvent { add { System.Action<RulesActionsEventArgs> handler, newHandler; do { handler = ccy; newHandler = (System.Action<RulesActionsEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccy, newHandler, handler) != (object)handler); } remove { System.Action<RulesActionsEventArgs> handler, newHandler; do { handler = ccy; newHandler = (System.Action<RulesActionsEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccy, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires after the update of Rule Action 
        /// </summary>
        public event System.Action<RulesActionsEventArgs> AfterRulesActionsUpdatedEvent { add { System.Action<RulesActionsEventArgs> handler, newHandler; do { handler = ccz; newHandler = (System.Action<RulesActionsEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccz, newHandler, handler) != (object)handler); } remove { System.Action<RulesActionsEventArgs> handler, newHandler; do { handler = ccz; newHandler = (System.Action<RulesActionsEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref ccz, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires after the deletion of Rule Action 
        /// </summary>
        public event System.Action<RulesActionsEventArgs> AfterRulesActionsDeletedEvent { add { System.Action<RulesActionsEventArgs> handler, newHandler; do { handler = cda; newHandler = (System.Action<RulesActionsEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cda, newHandler, handler) != (object)handler); } remove { System.Action<RulesActionsEventArgs> handler, newHandler; do { handler = cda; newHandler = (System.Action<RulesActionsEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cda, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the creation of Rule Action 
        /// </summary>
        public event GeminiEventDispatcher.BeforeRulesActionsDelegate BeforeRulesActionsCreatedEvent { add { GeminiEventDispatcher.BeforeRulesActionsDelegate handler, newHandler; do { handler = cdb; newHandler = (GeminiEventDispatcher.BeforeRulesActionsDelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdb, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeRulesActionsDelegate handler, newHandler; do { handler = cdb; newHandler = (GeminiEventDispatcher.BeforeRulesActionsDelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdb, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the update of Rule Action 
        /// </summary>
        public event GeminiEventDispatcher.BeforeRulesActionsDelegate BeforeRulesActionsUpdatedEvent { add { GeminiEventDispatcher.BeforeRulesActionsDelegate handler, newHandler; do { handler = cdc; newHandler = (GeminiEventDispatcher.BeforeRulesActionsDelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdc, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeRulesActionsDelegate handler, newHandler; do { handler = cdc; newHandler = (GeminiEventDispatcher.BeforeRulesActionsDelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdc, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the deletion of Rule Action 
        /// </summary>
        public event GeminiEventDispatcher.BeforeRulesActionsDelegate BeforeRulesActionsDeletedEvent { add { GeminiEventDispatcher.BeforeRulesActionsDelegate handler, newHandler; do { handler = cdd; newHandler = (GeminiEventDispatcher.BeforeRulesActionsDelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdd, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeRulesActionsDelegate handler, newHandler; do { handler = cdd; newHandler = (GeminiEventDispatcher.BeforeRulesActionsDelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdd, newHandler, handler) != (object)handler); } }
        #endregion

        #region SLAs
        /// <summary>
        /// This event fires after the creation of new SLA 
        /// </summary>
        public event System.Action<SLAEventArgs> AfterSLACreatedEvent { add { System.Action<SLAEventArgs> handler, newHandler; do { handler = cde; newHandler = (System.Action<SLAEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cde, newHandler, handler) != (object)handler); } remove { System.Action<SLAEventArgs> handler, newHandler; do { handler = cde; newHandler = (System.Action<SLAEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cde, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires after the update of SLA 
        /// </summary>
        public event System.Action<SLAEventArgs> AfterSLAUpdatedEvent { add { System.Action<SLAEventArgs> handler, newHandler; do { handler = cdf; newHandler = (System.Action<SLAEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdf, newHandler, handler) != (object)handler); } remove { System.Action<SLAEventArgs> handler, newHandler; do { handler = cdf; newHandler = (System.Action<SLAEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdf, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires after the deletion of SLA 
        /// </summary>
        public event System.Action<SLAEventArgs> AfterSLADeletedEvent { add { System.Action<SLAEventArgs> handler, newHandler; do { handler = cdg; newHandler = (System.Action<SLAEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdg, newHandler, handler) != (object)handler); } remove { System.Action<SLAEventArgs> handler, newHandler; do { handler = cdg; newHandler = (System.Action<SLAEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdg, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the creation of SLA 
        /// </summary>
        public event GeminiEventDispatcher.BeforeSLADelegate BeforeSLACreatedEvent { add { GeminiEventDispatcher.BeforeSLADelegate handler, newHandler; do { handler = cdh; newHandler = (GeminiEventDispatcher.BeforeSLADelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdh, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeSLADelegate handler, newHandler; do { handler = cdh; newHandler = (GeminiEventDispatcher.BeforeSLADelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdh, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the update of SLA 
        /// </summary>
        public event GeminiEventDispatcher.BeforeSLADelegate BeforeSLAUpdatedEvent { add { GeminiEventDispatcher.BeforeSLADelegate handler, newHandler; do { handler = cdi; newHandler = (GeminiEventDispatcher.BeforeSLADelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdi, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeSLADelegate handler, newHandler; do { handler = cdi; newHandler = (GeminiEventDispatcher.BeforeSLADelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdi, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires upon the deletion of SLA 
        /// </summary>
        public event GeminiEventDispatcher.BeforeSLADelegate BeforeSLADeletedEvent { add { GeminiEventDispatcher.BeforeSLADelegate handler, newHandler; do { handler = cdj; newHandler = (GeminiEventDispatcher.BeforeSLADelegate)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdj, newHandler, handler) != (object)handler); } remove { GeminiEventDispatcher.BeforeSLADelegate handler, newHandler; do { handler = cdj; newHandler = (GeminiEventDispatcher.BeforeSLADelegate)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdj, newHandler, handler) != (object)handler); } }
        #endregion

        #region Working Day Calendar
        /// <summary>
        /// This event fires after the creation of new Working Day Calendar 
        /// </summary>
        public event System.Action<WorkingDayCalendarEventArgs> AfterWorkingDayCalendarCreatedEvent { add { System.Action<WorkingDayCalendarEventArgs> handler, newHandler; do { handler = cdk; newHandler = (System.Action<WorkingDayCalendarEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdk, newHandler, handler) != (object)handler); } remove { System.Action<WorkingDayCalendarEventArgs> handler, newHandler; do { handler = cdk; newHandler = (System.Action<WorkingDayCalendarEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdk, newHandler, handler) != (object)handler); } }

        /// <summary>
        /// This event fires after the update of Working Day Calendar 
        /// </summary>
        public event System.Action<WorkingDayCalendarEventArgs> AfterWorkingDayCalendarUpdatedEvent { add { System.Action<WorkingDayCalendarEventArgs> handler, newHandler; do { handler = cdl; newHandler = (System.Action<WorkingDayCalendarEventArgs>)System.Delegate.Combine(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdl, newHandler, handler) != (object)handler); } remove { System.Action<WorkingDayCalendarEventArgs> handler, newHandler; do { handler = cdl; newHandler = (System.Action<WorkingDayCalendarEventArgs>)System.Delegate.Remove(handler, value); } while ((object)System.Threading.Interlocked.CompareExchange(ref cdl, newHandler, handler) != (object)handler); } }

        #endregion
   
    }
}
