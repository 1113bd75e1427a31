/*
 * Holds one user's remaining open issues, minutes, points and time text for a version.
 */
namespace Solvalix.Gemini.Commons.Dto
{
    public class VersionWorkBreakdown
    {
        public int UserId { get; set; }

        public int OpenIssues { get; set; }

        public int MinutesLeft { get; set; }

        public UserDto User { get; set; }

        public string TimeLeft { get; set; }

        public int PointsLeft { get; set; }

        /// <summary>
        /// Starts with empty text and a blank UserDto so callers can read User and TimeLeft without
        /// null checks.
        /// </summary>
        public VersionWorkBreakdown()
        {
            TimeLeft = string.Empty;
            User = new UserDto();
        }
    }
}
