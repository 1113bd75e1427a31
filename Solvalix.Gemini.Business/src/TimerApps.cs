/*
 * Serves timer app records, passing lookups by app id, check-status updates and node resets
 * straight to the timer app repository.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Business
{
	public class TimerApps : BaseBusiness<TimerApp, ITimerAppRepository, UserContext>, ITimerApps
	{
		//==============================================================================================================
		// CONSTRUCTORS

		public TimerApps(ITimerAppRepository repository, UserContext userContext) : base(repository, userContext) { }
		
		public TimerApp Get(string appId)
		{
			return Repository.Get(appId);
		}

		/// <summary>
		/// Returns the repository's boolean result unchanged. The force flag is forwarded without
		/// being read here.
		/// </summary>
		public bool UpdateCheckStatus(TimerApp timerApp, bool force)
		{
			return Repository.UpdateCheckStatus(timerApp, force);
		}
		public void ResetNode(string nodeId)
		{
			Repository.ResetNode(nodeId);
		}
	}
}
