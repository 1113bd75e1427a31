/*
 * Event data whose acting User is the given user, replacing the base default.
 */
using SolvaLix.Gemini.Commons.Entity;

namespace SolvaLix.Gemini.Commons {
	public class UserEventArgs : GeminiEventArgs {
		public UserEventArgs(UserEN ueData) {
			User = ueData;
		}
	}
}
