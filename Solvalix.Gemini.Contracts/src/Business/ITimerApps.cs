/*
 * Declares the business contract for TimerApp records, which are fetched by a string app id, with
 * check-status updates and node resets.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Business
{
	public interface ITimerApps : IBusiness<TimerApp, UserContext>
	{
		TimerApp Get(string appId);
		bool UpdateCheckStatus(TimerApp timerApp, bool force);
		void ResetNode(string nodeId);
	}
}
