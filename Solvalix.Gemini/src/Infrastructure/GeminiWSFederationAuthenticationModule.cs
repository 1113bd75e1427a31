/*
 * Configures WS-Federation (ADFS) sign-in at runtime from the application's own config.
 * InitializePropertiesFromConfiguration reads the federation metadata document and takes the
 * issuer endpoint and signing certificate from it. From these it builds the realm, the trusted
 * issuer registry, the audience and the session cookie settings. Failures while configuring,
 * initializing the module or redirecting are caught and logged only when ADFS logging is on, so
 * the site still starts without federation. ErrorWhenInitFromConfig records whether configuration
 * failed, and the two static checks combine it with a per-session skip flag to decide whether
 * federation applies.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Configuration;
using System.IdentityModel.Metadata;
using System.IdentityModel.Protocols.WSTrust;
using System.IdentityModel.Services;
using System.IdentityModel.Services.Configuration;
using System.IdentityModel.Tokens;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Security;
using System.Web;
using System.Xml;
using Solvalix.Gemini.Infrastructure.Managers;

namespace Solvalix.Gemini.Infrastructure
{
    public class GeminiWSFederationAuthenticationModule : WSFederationAuthenticationModule
    {
        /// <summary>
        /// True when both federation modules are registered, the registered one is this class, and
        /// the session has not asked to skip ADFS. The session skip is honoured only while
        /// configuration succeeded; after a configuration error it is ignored.
        /// </summary>
        public static bool ArrivedWithADFS()
        {
            var sessionManager = new HttpSessionManager();
            var skipADFS = sessionManager.Get(SessionKey.SkipADFSAuth, false);

            GeminiWSFederationAuthenticationModule adfsClass = null;
            if (FederatedAuthentication.WSFederationAuthenticationModule != null)
            {
                adfsClass = FederatedAuthentication.WSFederationAuthenticationModule as GeminiWSFederationAuthenticationModule;
                skipADFS = skipADFS && !adfsClass.ErrorWhenInitFromConfig;
            }

            return FederatedAuthentication.WSFederationAuthenticationModule != null &&
                FederatedAuthentication.SessionAuthenticationModule != null &&
                adfsClass != null &&
                !skipADFS;
        }

        /// <summary>
        /// Same test as ArrivedWithADFS, plus ADFS must be enabled in config with a non-empty
        /// metadata location.
        /// </summary>
        public static bool WSFederationActive()
        {
            var sessionManager = new HttpSessionManager();
            var skipADFS = sessionManager.Get(SessionKey.SkipADFSAuth, false);

            GeminiWSFederationAuthenticationModule adfsClass = null;
            if (FederatedAuthentication.WSFederationAuthenticationModule != null)
            {
                adfsClass = FederatedAuthentication.WSFederationAuthenticationModule as GeminiWSFederationAuthenticationModule;
                skipADFS = skipADFS && !adfsClass.ErrorWhenInitFromConfig;
            }

            return FederatedAuthentication.WSFederationAuthenticationModule != null &&
                FederatedAuthentication.SessionAuthenticationModule != null &&
                GeminiApp.Config.ADFSEnabled &&
                GeminiApp.Config.ADFSFederationMetadata != "" &&
                adfsClass != null &&
                !skipADFS;
        }

        /// <summary>
        /// checks if there is any initialize error
        /// </summary>
        public bool ErrorWhenInitFromConfig { get; set; }

        /// <summary>
        /// Collects certificates from role descriptors whose runtime type is exactly T, so
        /// subclasses do not match. Within each such descriptor, only the first key descriptor
        /// whose use equals keyType contributes, though its key info may still yield several
        /// certificates.
        /// </summary>
        private static List<X509Certificate2> ExtractX509CertificatesFromMetadata<T>(EntityDescriptor metadata, KeyType keyType)
            where T : RoleDescriptor
        {
            var results = new List<X509Certificate2>();
            foreach (RoleDescriptor rd in metadata.RoleDescriptors)
            {
                if (rd.GetType() == typeof(T))
                {
                    foreach (KeyDescriptor kd in rd.Keys)
                    {
                        if (kd.Use == keyType)
                        {
                            results.AddRange(GetCertificatesFromKeyInfo(kd.KeyInfo));
                            break;
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Builds a certificate from each raw X.509 clause in the key identifier and skips other
        /// clause kinds, so the list can be empty.
        /// </summary>
        private static List<X509Certificate2> GetCertificatesFromKeyInfo(SecurityKeyIdentifier ski)
        {
            var certs = new List<X509Certificate2>();
            foreach (SecurityKeyIdentifierClause clause in ski)
            {
                X509RawDataKeyIdentifierClause clause509 = clause as X509RawDataKeyIdentifierClause;
                if (clause509 != null)
                {
                    byte[] certBytes = clause509.GetX509RawData();
                    certs.Add(new X509Certificate2(certBytes));
                }
            }
            return certs;
        }

        /// <summary>
        /// Returns the URI of the first passive requestor endpoint of the first security token
        /// service descriptor that has one, or an empty string when none does; this becomes the
        /// sign-in address users are redirected to.
        /// </summary>
        private static string GetIssuer(EntityDescriptor entityDescriptor)
        {
            string result = "";
            foreach (RoleDescriptor rd in entityDescriptor.RoleDescriptors)
            {
                if (rd is SecurityTokenServiceDescriptor)
                {
                    SecurityTokenServiceDescriptor sts = rd as SecurityTokenServiceDescriptor;
                    foreach (EndpointReference er in sts.PassiveRequestorEndpoints)
                    {
                        result = er.Uri.ToString();
                        break;
                    }
                }
                if (result != "") break;
            }


            return result;
        }

        /// <summary>
        /// Returns a two-element array, thumbprint then issuer name, from the first token service
        /// signing certificate where both are non-empty; both elements stay null when no
        /// certificate qualifies.
        /// </summary>
        private static string[] GetCertThumbpritAndName(EntityDescriptor entityDescriptor)
        {
            string[] result = new string[2];

            var certs = ExtractX509CertificatesFromMetadata<SecurityTokenServiceDescriptor>(entityDescriptor, KeyType.Signing);
            foreach (X509Certificate2 cert in certs)
            {
                if (cert.Thumbprint != "" && cert.Issuer != "")
                {
                    result[0] = cert.Thumbprint;
                    result[1] = cert.Issuer;
                    break;
                }
            }

            return result;
        }

        protected override void InitializePropertiesFromConfiguration()
        {
            // Without a metadata location, with ADFS disabled, or without a site URL there is
            // nothing to configure: the module keeps its defaults and ErrorWhenInitFromConfig is
            // left unchanged.
            if (GeminiApp.Config.ADFSFederationMetadata == "" || !GeminiApp.Config.ADFSEnabled || GeminiApp.Config.Url == "")
            { return; }

            try
            {
                string issuer = "";
                string validIssuerName = "";
                string validIssuerThumbpritn = "";
                // load the federation metadata document
                MetadataSerializer serializer = new MetadataSerializer();
                // XmlReader.Create treats the configured value as a URI, so the metadata can be
                // read from the identity provider's address or from a file path.
                MetadataBase metadata = serializer.ReadMetadata(XmlReader.Create(GeminiApp.Config.ADFSFederationMetadata));

                EntityDescriptor entityDescriptor = (EntityDescriptor)metadata;
                issuer = GetIssuer(entityDescriptor);
                UriBuilder redirectUrl = new UriBuilder(GeminiApp.Config.Url);
                redirectUrl.Scheme = Uri.UriSchemeHttps;
                redirectUrl.Port = -1;

                //set the realm
                this.Realm = redirectUrl.Uri.ToString();
                //set the issuer
                this.Issuer = issuer;
                //set require https
                this.RequireHttps = true;
                //set passive redirect

                this.PassiveRedirectEnabled = true;
                string[] certThumbp = GetCertThumbpritAndName(entityDescriptor);
                validIssuerThumbpritn = certThumbp[0];
                validIssuerName = certThumbp[1];

                //create the issuer name registry equals to the certificate thumbprint
                ConfigurationBasedIssuerNameRegistry issuerNameRegistry = new ConfigurationBasedIssuerNameRegistry();
                // Tokens are accepted only when signed by the certificate whose thumbprint came
                // from the metadata, registered under that certificate's issuer name.
                issuerNameRegistry.AddTrustedIssuer(validIssuerThumbpritn, validIssuerName);

                //create the identity configuration setting
                IdentityConfiguration indentityConfiguration = new IdentityConfiguration();
                // The audience URI equals the realm, so tokens must be issued for exactly that
                // HTTPS address.
                string audienceUri = redirectUrl.Uri.ToString();
                // PeerTrust accepts a certificate only if it is installed in the Trusted People
                // store, here the local machine's.
                indentityConfiguration.CertificateValidationMode = X509CertificateValidationMode.PeerTrust;
                indentityConfiguration.TrustedStoreLocation = StoreLocation.LocalMachine;
                indentityConfiguration.IssuerNameRegistry = issuerNameRegistry;
                indentityConfiguration.AudienceRestriction.AllowedAudienceUris.Add(new Uri(audienceUri));

                //create the federation configuration programmatically
                FederationConfiguration federationConfiguration = new FederationConfiguration();
                //binding to the session cookie
                ChunkedCookieHandler ccHandler = new ChunkedCookieHandler();
                ccHandler.RequireSsl = true;
                // Persistent sessions last 30 minutes, and RequireSsl keeps the chunked session
                // cookie off plain HTTP.
                ccHandler.PersistentSessionLifetime = new TimeSpan(0, 0, 30, 0);
                federationConfiguration.CookieHandler = ccHandler;
                federationConfiguration.IdentityConfiguration = indentityConfiguration;

                this.FederationConfiguration = federationConfiguration;
                // Reset on each successful run, so an earlier failure no longer affects
                // ArrivedWithADFS and WSFederationActive.
                ErrorWhenInitFromConfig = false;
            }
            catch (Exception e)
            {
                // Any failure while reading metadata or building the configuration is swallowed
                // here; the flag is how the static checks learn of it.
                ErrorWhenInitFromConfig = true;
                if (GeminiApp.Config.ADFSLog)
                { GeminiApp.LogException(e, true, "ADFS configuration initialize error!"); }
            }
        }

        protected override void InitializeModule(HttpApplication context)
        {
            try
            {                
                // Errors from the base initialization are logged when enabled and then swallowed,
                // so the application still starts.
                base.InitializeModule(context);
            }
            catch (Exception e)
            {
                if (GeminiApp.Config.ADFSLog)
                { GeminiApp.LogException(e, true, "ADFS module initialize error!"); }
            }
        }

        public override void RedirectToIdentityProvider(string uniqueId, string returnUrl, bool persist)
        {            
            if (!returnUrl.EndsWith("/") && !returnUrl.Contains("?"))
            {
                returnUrl = returnUrl + "/";
            }
            try
            {
                // Redirect failures are logged when ADFS logging is on and otherwise ignored, so
                // the request carries on without a redirect.
                base.RedirectToIdentityProvider(uniqueId, returnUrl, persist);
            }
            catch (Exception e)
            {
                if (GeminiApp.Config.ADFSLog)
                { GeminiApp.LogException(e, true, "ADFS login page redirect error"); }
            }
        }
    }
}
