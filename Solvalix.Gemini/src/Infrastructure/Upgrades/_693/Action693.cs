/*
 * Describes one action as a type plus string parameters, starting as None with an empty list.
 */
using Solvalix.Foundation.Commons.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solvalix.Gemini.Infrastructure.Upgrades._693
{
    public class Action693
    {
        public ActionType Type { get; set; }
        public List<string> Parameters { get; set; }

        public Action693()
        {
            Type = ActionType.None;
            Parameters = new List<string>();
        }


        /// <summary>
        /// Values follow declaration order from zero, so None is 0 and SwitchSLA is 9.
        /// </summary>
        public enum ActionType
        {
            None,
            Email,
            SetField,
            SetCustomField,
            StopClock,
            PauseClock,
            ResetClock,
            ResumeClock,
            VetoAction,
            SwitchSLA
        }
    }
}
