// Stand-in for the GoogleAuthenticator library (not served by any package registry), written for
// this code base. It hands on to Otp.NET for the time-based one-time passwords (TOTP, RFC 6238:
// HMAC-SHA1, 6 digits, 30-second steps, as authenticator apps use them) and to QRCoder for the
// setup QR code. As in the library, a secret that is not Base32 is used as its UTF-8 bytes, and a
// code is accepted within five minutes either side of now to allow for clock drift.

namespace Google.Authenticator
{
    using System;
    using System.Text;
    using OtpNet;
    using QRCoder;

    public class SetupCode
    {
        public string Account { get; internal set; }

        /// <summary>
        /// The secret in Base32 without padding, for typing into an authenticator app.
        /// </summary>
        public string ManualEntryKey { get; internal set; }

        /// <summary>
        /// A data: URL of a PNG QR code holding the otpauth:// URI.
        /// </summary>
        public string QrCodeSetupImageUrl { get; internal set; }
    }

    public class TwoFactorAuthenticator
    {
        private static readonly TimeSpan ClockDriftTolerance = TimeSpan.FromMinutes(5);

        private const int StepSeconds = 30;

        public SetupCode GenerateSetupCode(string issuer, string accountTitleNoSpaces, string accountSecretKey, bool secretIsBase32, int qrPixelsPerModule)
        {
            var account = (accountTitleNoSpaces ?? string.Empty).Replace(" ", string.Empty);
            var key = Base32Encoding.ToString(GetKey(accountSecretKey, secretIsBase32)).TrimEnd('=');

            var uri = string.Format("otpauth://totp/{0}:{1}?secret={2}&issuer={0}", Uri.EscapeDataString(issuer), Uri.EscapeDataString(account), key);

            byte[] png;

            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(uri, QRCodeGenerator.ECCLevel.M))
            {
                png = new PngByteQRCode(data).GetGraphic(qrPixelsPerModule);
            }

            return new SetupCode
            {
                Account = account,
                ManualEntryKey = key,
                QrCodeSetupImageUrl = "data:image/png;base64," + Convert.ToBase64String(png)
            };
        }

        public bool ValidateTwoFactorPIN(string accountSecretKey, string twoFactorCodeFromClient, bool secretIsBase32)
        {
            if (string.IsNullOrEmpty(accountSecretKey) || string.IsNullOrEmpty(twoFactorCodeFromClient))
            {
                return false;
            }

            var totp = new Totp(GetKey(accountSecretKey, secretIsBase32), StepSeconds, OtpHashMode.Sha1, 6);
            var steps = (int)(ClockDriftTolerance.TotalSeconds / StepSeconds);
            long matchedStep;

            return totp.VerifyTotp(DateTime.UtcNow, twoFactorCodeFromClient, out matchedStep, new VerificationWindow(steps, steps));
        }

        private static byte[] GetKey(string secret, bool secretIsBase32)
        {
            return secretIsBase32 ? Base32Encoding.ToBytes(secret) : Encoding.UTF8.GetBytes(secret);
        }
    }
}
