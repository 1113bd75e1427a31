using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Rhino.Licensing;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Models;
using Unity;
using Xunit;

namespace Gemini.Tests.Web
{
    /// <summary>
    /// 007's LicenseManager, built from the site's own container on gemini_test, refuses a licence
    /// kept in the settings whose signature is not made by the key that belongs to its public key.
    /// </summary>
    public class LicenseTests : IDisposable
    {
        public void Dispose()
        {
            new SessionManager().CloseSession();
        }

        [Fact]
        public void A_licence_signed_with_another_key_is_refused_and_the_site_stays_the_free_edition()
        {
            string throwAwayPublicKey;
            var licence = SignedLicence("HelpDesk", LicenseManager.PortalAppId, out throwAwayPublicKey);
            // The licence itself is sound: its own key's pair accepts it.
            new LicenseValidator(throwAwayPublicKey, licence).AssertValidLicense();

            // No request is needed for what licensing resolves.
            var configuration = Site.Container.Resolve<IConfiguration>();
            var settingId = GeminiConfigurationOption.Licenses.ToString();
            var before = configuration.GetAll().Find(c => c.SettingId == settingId);

            // Stored as LicenseManager.AddLicense stores a key.
            configuration.Update(new ConfigurationItem { SettingId = settingId, SettingValue = new List<RawProductLicense> { new RawProductLicense { Id = 1, Data = licence } }.ToJson() });
            try
            {
                var manager = new LicenseManager();

                Assert.Single(manager.GetLicenses());
                Assert.False(manager.IsValid(licence));
                Assert.Empty(manager.GetDecodedLicenses());
                Assert.Equal(LicenseType.Personal, manager.GetGeminiLicense().LicenseType);
            }
            finally
            {
                if (before == null)
                {
                    configuration.Delete(new ConfigurationItem { SettingId = settingId });
                }
                else
                {
                    configuration.Update(before);
                }
            }
        }

        /// <summary>
        /// A 50-user Standard licence of the product and app for a year, signed over the whole document
        /// with a key made here and thrown away.
        /// </summary>
        internal static string SignedLicence(string product, string appId, out string publicKey)
        {
            var document = new XmlDocument();
            document.LoadXml(string.Format("<license id=\"{0}\" expiration=\"{1}\" type=\"Standard\" users=\"50\" product=\"{2}\" appid=\"{3}\"><name>Test Licensee</name></license>",
                Guid.NewGuid(), DateTime.UtcNow.AddYears(1).ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture), product, appId));

            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                var signed = new SignedXml(document) { SigningKey = rsa };
                var reference = new Reference(string.Empty);
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signed.AddReference(reference);
                signed.ComputeSignature();
                document.DocumentElement.AppendChild(document.ImportNode(signed.GetXml(), true));

                publicKey = rsa.ToXmlString(false);
                rsa.PersistKeyInCsp = false;
            }

            return document.OuterXml;
        }
    }
}
