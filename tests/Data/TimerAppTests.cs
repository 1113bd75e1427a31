/*
 * Tests the claim a timer job makes on its row before running. UpdateCheckStatus with Running
 * succeeds on a new row and is refused while the row is already running. An Idle update then lets
 * the row be claimed again.
 */
using System;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Data.System;
using Xunit;

namespace Gemini.Tests.Data
{
    /// <summary>
    /// The claim a timer job makes on its gemini_timerapps row before it runs (TimerJobManager), on gemini_test.
    /// </summary>
    public class TimerAppTests : IDisposable
    {
        public void Dispose()
        {
            new SessionManager().CloseSession();
        }

        [Fact]
        public void A_new_timer_row_is_claimed_once_and_again_after_the_run_sets_it_idle()
        {
            var timers = new TimerAppRepository();
            var timer = timers.Save(new TimerApp { AppId = Guid.NewGuid().ToString() });

            timer.Status = TimerApp.RunStatus.Running;
            Assert.True(timers.UpdateCheckStatus(timer, false));
            // A second Running claim on a row that is already running returns false.
            Assert.False(timers.UpdateCheckStatus(timer, false));

            timer.Status = TimerApp.RunStatus.Idle;
            Assert.True(timers.UpdateCheckStatus(timer, false));
            timer.Status = TimerApp.RunStatus.Running;
            Assert.True(timers.UpdateCheckStatus(timer, false));

            // Removes the row so it does not linger, though this step is skipped if an assertion
            // fails first.
            timers.Delete(timer.Id);
        }
    }
}
