// Stand-in for Rhino.Licensing (not served by any package registry), written for this code base.
// LicenseValidator checks an RSA-signed licence document (enveloped XML-DSig over the whole
// document) against the public key the caller hands it, the way the library does, and exposes the
// values the callers read. It holds no key and creates no licence.
//
// Licence document: <license id="GUID" expiration="yyyy-MM-ddTHH:mm:ss.fffffff" type="Standard"
// any-other="...">  <name>Licensee</name>  <Signature xmlns="http://www.w3.org/2000/09/xmldsig#"/>
// </license>. Every attribute other than id, expiration and type is a licence attribute.

namespace Rhino.Licensing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;
    using System.Xml;

    public enum LicenseType
    {
        None,
        Trial,
        Standard,
        Personal,
        Floating,
        Subscription
    }

    public enum InvalidationType
    {
        CannotGetNewLicense,
        TimeExpired
    }

    /// <summary>
    /// The licence is signed correctly but its expiration date has passed.
    /// </summary>
    [Serializable]
    public class LicenseExpiredException : Exception
    {
        public LicenseExpiredException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The licence is missing, malformed or not signed by the private key that belongs to the public key.
    /// </summary>
    [Serializable]
    public class LicenseNotFoundException : Exception
    {
        public LicenseNotFoundException(string message)
            : base(message)
        {
        }
    }

    public class LicenseValidator
    {
        private readonly string _publicKey;
        private readonly string _license;

        /// <param name="publicKey">RSA public key as RSAKeyValue XML.</param>
        /// <param name="license">The licence document itself (the callers keep licences as text).</param>
        public LicenseValidator(string publicKey, string license)
        {
            _publicKey = publicKey;
            _license = license;
            LicenseAttributes = new Dictionary<string, string>();
        }

        public event Action<InvalidationType> LicenseInvalidated;

        public Guid UserId { get; private set; }

        public string Name { get; private set; }

        public DateTime ExpirationDate { get; private set; }

        public LicenseType LicenseType { get; private set; }

        public IDictionary<string, string> LicenseAttributes { get; private set; }

        /// <summary>
        /// Throws <see cref="LicenseNotFoundException"/> unless the licence carries a valid signature of
        /// the whole document by the public key's pair and the values it needs, and
        /// <see cref="LicenseExpiredException"/> when it is valid but past its expiration date.
        /// </summary>
        public void AssertValidLicense()
        {
            LicenseAttributes.Clear();

            if (string.IsNullOrWhiteSpace(_license))
            {
                throw new LicenseNotFoundException("No licence was given.");
            }

            var document = LoadSignedDocument();

            if (document == null || !ReadValues(document))
            {
                throw new LicenseNotFoundException("The licence is not valid: bad signature or missing values.");
            }

            if (DateTime.UtcNow > ExpirationDate)
            {
                var handler = LicenseInvalidated;

                if (handler != null)
                {
                    handler(InvalidationType.TimeExpired);
                }

                throw new LicenseExpiredException("Expiration Date : " + ExpirationDate.ToString(CultureInfo.InvariantCulture));
            }
        }

        private XmlDocument LoadSignedDocument()
        {
            try
            {
                var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

                using (var reader = XmlReader.Create(new System.IO.StringReader(_license.Trim()), settings))
                {
                    document.Load(reader);
                }

                var namespaces = new XmlNamespaceManager(document.NameTable);
                namespaces.AddNamespace("sig", SignedXml.XmlDsigNamespaceUrl);

                var signatures = document.SelectNodes("/license/sig:Signature", namespaces);

                if (signatures.Count != 1)
                {
                    return null;
                }

                var signedXml = new SignedXml(document);
                signedXml.LoadXml((XmlElement)signatures[0]);

                // Only a signature over the whole document counts, so nothing outside it can be
                // swapped in next to a signed fragment.
                if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != string.Empty)
                {
                    return null;
                }

                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(_publicKey);

                    return signedXml.CheckSignature(rsa) ? document : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private bool ReadValues(XmlDocument document)
        {
            var license = document.DocumentElement;

            var id = license.GetAttribute("id");
            var expiration = license.GetAttribute("expiration");
            var type = license.GetAttribute("type");
            var name = license.SelectSingleNode("name");

            Guid userId;
            DateTime expirationDate;
            LicenseType licenseType;

            if (!Guid.TryParse(id, out userId) ||
                !DateTime.TryParseExact(expiration, "yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture, DateTimeStyles.None, out expirationDate) ||
                !Enum.TryParse(type, out licenseType) || name == null)
            {
                return false;
            }

            UserId = userId;
            ExpirationDate = expirationDate;
            LicenseType = licenseType;
            Name = name.InnerText;

            foreach (XmlAttribute attribute in license.Attributes)
            {
                if (attribute.Name == "id" || attribute.Name == "expiration" || attribute.Name == "type")
                {
                    continue;
                }

                LicenseAttributes[attribute.Name] = attribute.Value;
            }

            return true;
        }
    }
}
