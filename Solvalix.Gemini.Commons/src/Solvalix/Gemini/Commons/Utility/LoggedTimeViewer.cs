/*
 * Splits logged time into hours and minutes. Hours 1 with mins 75 gives 135 minutes, shown as
 * "2:15", and 5 minutes shows as "0:05".
 */
namespace Solvalix.Gemini.Commons.Utility
{
    public class LoggedTimeViewer
    {
        readonly int _totalMins;

        public int Hours { get { return _totalMins / 60; } }

        public int Minutes { get { return _totalMins % 60; } }

        public string Display { get { return string.Format("{0}:{1:00}", Hours, Minutes); } }

        public LoggedTimeViewer(int hours, int mins)
        {
            _totalMins = (hours * 60) + mins;
        }
    }
}
