/*
 * Contract for OAuth token handling: building an authorization URL, redeeming a code, silent
 * renewal, client-credential tokens for given scopes, an XOAuth key per email, store setup and
 * account removal.
 */
namespace Solvalix.Gemini.Mailer.OAuth {
	public interface ITokenProvider {
		bool HasUpdatedToken { get; }

		string GetAuthorizationUrl();

		void InitializeStore();

		string AcquireTokenByAuthorizationCode(string code);

		string AquireTokenSilently();

		string AquireXOAuthKey(string email);

		string AquireTokenForClient(string[] scopes);

		void DeleteAccount();
	}
}
