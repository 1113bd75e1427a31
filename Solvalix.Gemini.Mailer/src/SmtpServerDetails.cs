/*
 * Gathers SMTP connection settings into one object from either of two sources. From the global
 * configuration, string values are converted into a port number, flags and enum modes. From a
 * per-enquiry server record, the password is decrypted and the modes are copied as already-typed
 * values. OAuthAccessToken is not filled by either path, so callers must set it themselves.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.System;

namespace Solvalix.Gemini.Mailer {
	public class SmtpServerDetails	{
		/// <summary>
		/// The SSL and authentication mode strings go through the two mapping methods below, so
		/// unrecognised text falls back to a default instead of throwing.
		/// </summary>
		public SmtpServerDetails(GeminiConfiguration config) {
			Server = config.SMTPServer;
			AccountName = config.SMTPAuthenticationUsername;
			Password = config.SMTPAuthenticationPassword;
			Port = config.SMTPServerPort.ToInt();
			AuthPopBeforeSmtp = config.SMTPPOPBeforeSMTP.ToBool();
			UseSSL = config.SMTPUseSSL.ToBool();
			SslProtocol = GetProtocol(config.SMTPSSLMode);
			AuthenticationMode = GetAuthenticationMode(config.SMTPAuthenticationMode);
		}

		/// <summary>
		/// The stored password is decrypted with the shared key, so on this path Password holds the
		/// decrypted text.
		/// </summary>
		public SmtpServerDetails(EnquirySmtpServer breezeSmtp) {
			Server = breezeSmtp.Server;
			AccountName = breezeSmtp.Username;
			Password = SecretsHelper.Decrypt(breezeSmtp.Password, SecretsHelper.EncryptionKey);
			Port = breezeSmtp.ServerPort;
			AuthPopBeforeSmtp = breezeSmtp.PopBeforeSmtp;
			UseSSL = breezeSmtp.UseSsl;
			SslProtocol = breezeSmtp.SslMode;
			AuthenticationMode = breezeSmtp.AuthMode;
		}

		public string Server { get; set; }
		public string AccountName { get; set; }
		public string Password { get; set; }

		public int Port { get; set; }
		public bool AuthPopBeforeSmtp { get; set; }

		public bool UseSSL;

		public SmtpSslMode SslProtocol { get; set; }
		public SmtpAuthenticationMode AuthenticationMode { get; set; }

		/// <summary>
		/// Neither constructor assigns this, so it stays null until a caller sets a token.
		/// </summary>
		public string OAuthAccessToken { get; set; }

		/// <summary>
		/// Matching is case-sensitive, so null, empty or unknown text such as "tls12" yields Auto,
		/// the same as "Auto".
		/// </summary>
		private SmtpSslMode GetProtocol(string protocol) {
			switch (protocol) {
				case "Auto":
					return SmtpSslMode.Auto;
				case "Ssl2":
					return SmtpSslMode.Ssl2;
				case "Ssl3":
					return SmtpSslMode.Ssl3;
				case "Tls1":
					return SmtpSslMode.Tls1;
				case "Tls11":
					return SmtpSslMode.Tls11;
				case "Tls12":
					return SmtpSslMode.Tls12;
				case "TlsAuto":
					return SmtpSslMode.TlsAuto;
				default:
					return SmtpSslMode.Auto;
			}
		}

		/// <summary>
		/// Matching is case-sensitive, so null or unknown text such as "ntlm" yields None, the same
		/// result as "None".
		/// </summary>
		private SmtpAuthenticationMode GetAuthenticationMode(string smtpAuthenticationMode) {
			switch (smtpAuthenticationMode) {
				case "None":
					return SmtpAuthenticationMode.None;

				case "Auto":
					return SmtpAuthenticationMode.Auto;

				case "NTLM":
					return SmtpAuthenticationMode.Ntlm;

				case "OAuth2":
					return SmtpAuthenticationMode.OAuth2;

				default:
					return SmtpAuthenticationMode.None;
			}
		}
	}
}
