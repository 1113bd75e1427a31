/*
 * Interface for obtaining an EWS access token string for a given username.
 */
using Microsoft.Identity.Client;

namespace Solvalix.Gemini.Mailer.OAuth {
	public interface IEwsTokenProvider {
		string AquireTokenByUsernamePassword(string username);
	}
}
