/*
 * Reads license keys stored as JSON in configuration, verifies each against an embedded RSA public
 * key with Rhino.Licensing, and maps the ones that pass to ProductLicense objects for the rest of
 * the class to query. GetLicenses loads the raw list and GetDecodedLicenses verifies and maps it;
 * most queries call it again each time rather than keeping a result. AddLicense and DeleteLicense
 * rewrite the stored list, save it, refresh the app config and raise before and after events.
 * GetGeminiLicense combines decoded licenses with active users and the help-desk group setting to
 * work out the license tier, the user cap and whether the instance exceeds it.
 */
namespace Solvalix.Gemini.Infrastructure
{
    using Solvalix.Foundation.Commons.Enums;
    using Solvalix.Foundation.Commons.Extensions;
    using Solvalix.Gemini.Commons;
    using Solvalix.Gemini.Commons.Entity;
    using Solvalix.Gemini.Commons.Entity.Security;
    using Solvalix.Gemini.Commons.System;
    using Solvalix.Gemini.Contracts;
    using Solvalix.Gemini.Contracts.Business;
    using Solvalix.Gemini.Infrastructure.Managers;
    using Solvalix.Gemini.Models;
    using Rhino.Licensing;
    using System;
    using System.Collections.Generic;
    using Unity;
    
    public class LicenseManager
    {
        /// <summary>
        /// Resolved once in the constructor; GetLicenses, AddLicense and DeleteLicense read and
        /// write the stored keys through it.
        /// </summary>
        readonly IConfiguration _configuration;
        /// <summary>
        /// Public half of the signing key. LicenseValidator checks each key's signature against it,
        /// so only keys signed with the matching private key decode.
        /// </summary>
        public static readonly string PublicKey = @"<RSAKeyValue>
                <Modulus>+yJ1eMuRz/K/zWBouzeNde1AkL6M2HK90TfhkYF5fX4dcYzzu56TXIcNXWiMFD3QLmM+KX2mP0FYj6yPAuErCFfuVwebkY0U5OtNOlmBkEMi7bs9bP6eu7iJcmoSP67J+Dxxjj9r/vkjq4P5tvao9Fzs8ZKz4k4ilNMZu7hmsqk=</Modulus>
                <Exponent>AQAB</Exponent>
            </RSAKeyValue>";

        /// <summary>
        /// App id whose unexpired licenses GetGeminiLicense needs before it counts any help-desk
        /// group users.
        /// </summary>
        public static readonly string PortalAppId = "E88395F3-ACFD-470D-99AE-AFC34AD66351";
        /// <summary>
        /// HasExpired and HasValidLicense compare expiry to this fixed value rather than to now, so
        /// a license expiring on or after it counts as current.
        /// </summary>
        private readonly DateTime _releaseDate = new DateTime(2024, 1, 20);

        /// <summary>
        /// Cap used by the free tier, and as the fallback MaxUsers when a license has expired or
        /// the instance is over its limit.
        /// </summary>
        private readonly int _freeEditionUsers = 1; 
        
        /// <summary>
        /// Resolves configuration from the app container, so the container must be set up before a
        /// LicenseManager is created.
        /// </summary>
        public LicenseManager()
        {
            _configuration = GeminiApp.Container.Resolve<IConfiguration>();
        }

        #region Decoding

        /// <summary>
        /// Decodes each stored key that passes IsValid into a ProductLicense. A key that fails
        /// validation, or throws while its fields are read, is skipped without error, so the result
        /// may be empty but is never null.
        /// </summary>
        public List<ProductLicense> GetDecodedLicenses()
        {
            var raw = GetLicenses();

            var licenses = new List<ProductLicense>();

            try
            {
                foreach (var license in raw)
                {
                    // IsValid runs its own validator; the key is validated a second time below so
                    // that its fields can be read.
                    if (IsValid(license.Data))
                    {
                        // Each field set by GetDefaultLicense is overwritten below once the key
                        // validates.
                        var decodedLicense = GetDefaultLicense();
                        
                        try
                        {  
                            var validator = new LicenseValidator(PublicKey, license.Data);
                            // The handler is empty, so invalidation notices have no effect here.
                            validator.LicenseInvalidated += new Action<InvalidationType>(validator_LicenseInvalidated);
                            validator.AssertValidLicense();
                            // Index takes the stored entry's Id, the value DeleteLicense matches
                            // on.
                            decodedLicense.Index = license.Id;
                            decodedLicense.Expiry = validator.ExpirationDate;
                            decodedLicense.Id = validator.UserId;
                            decodedLicense.LicenseType = validator.LicenseType;
                            decodedLicense.Name = validator.Name;
                            // users, product and appid are known to exist because IsValid required
                            // them; ToEnum is given HelpDesk as its default for the product.
                            decodedLicense.Users = validator.LicenseAttributes["users"].ToInt(); // the number of users
                            decodedLicense.Product = validator.LicenseAttributes["product"].ToEnum(ProductName.HelpDesk); // the product e.g helpdesk
                            decodedLicense.AppId = validator.LicenseAttributes["appid"];

                            // The remaining attributes are optional. Each is read only when
                            // present, because a missing key would throw and the catch below would
                            // drop the whole license.
                            if (validator.LicenseAttributes.ContainsKey("customer"))
                            {
                                decodedLicense.CustomerGUID = validator.LicenseAttributes["customer"];
                            }
                            
                            if (validator.LicenseAttributes.ContainsKey("solvalixid"))
                            {
                                decodedLicense.SolvalixId = validator.LicenseAttributes["solvalixid"];
                            }

                            if (validator.LicenseAttributes.ContainsKey("package"))
                            {
                                decodedLicense.Package = validator.LicenseAttributes["package"];
                            }

                            if (validator.LicenseAttributes.ContainsKey("code"))
                            {
                                decodedLicense.Code = validator.LicenseAttributes["code"];
                            }

                            licenses.Add(decodedLicense);
                        }
                        catch (LicenseExpiredException)
                        {
                        }
                        catch { }
                    }
                }
            }
            catch
            {
            }

            return licenses;
        }

        void validator_LicenseInvalidated(InvalidationType obj)
        {
        }

        #endregion

        /// <summary>
        /// True only when the key verifies against PublicKey and carries the users, product and
        /// appid attributes; any exception, expiry included, gives false. Example: a correctly
        /// signed key with no appid returns false, and GetDecodedLicenses skips it.
        /// </summary>
        public bool IsValid(string key)
        {
            try
            {
                var validator = new LicenseValidator(PublicKey, key);
                validator.LicenseInvalidated += new Action<InvalidationType>(validator_LicenseInvalidated);
                validator.AssertValidLicense();

                if (validator.LicenseAttributes.Count > 0 && validator.LicenseAttributes.ContainsKey("users") && validator.LicenseAttributes.ContainsKey("product") && validator.LicenseAttributes.ContainsKey("appid"))
                {
                    return true;
                }
            }
            catch (LicenseExpiredException)
            {
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Parses the stored LicenseKeys JSON into raw entries; unparsable or null content yields
        /// an empty list instead of an exception.
        /// </summary>
        public List<RawProductLicense> GetLicenses()
        {
            var config = _configuration.Get();

            var keys = new List<RawProductLicense>();

            try
            {
                keys = config.LicenseKeys.FromJson<List<RawProductLicense>>();
            }
            catch { }

            return keys ?? new List<RawProductLicense>();
        }

        /// <summary>
        /// Appends the key with an Id one past the current count, writes the whole list back,
        /// refreshes the app config and then notifies ProductUpdateWorker. Example: with two
        /// entries stored, the new key gets Id 3. Ids follow the count, not the highest existing
        /// Id.
        /// </summary>
        public void AddLicense(string licenseKey)
        {
            var originalConfig = _configuration.Get();
            var config = _configuration.Get();
            
            var licenses = GetLicenses();
            var rawLicense = new RawProductLicense();

            rawLicense.Id = licenses.Count + 1;
            // Leading and trailing whitespace is removed before the key is stored and later
            // validated.
            rawLicense.Data = licenseKey.Trim();
            licenses.Add(rawLicense);

            config.LicenseKeys = licenses.ToJson();

            // The dispatcher returns a config, and it is the returned config's LicenseKeys that
            // gets saved, so a handler can change what is stored.
            config = GeminiEventDispatcher.Instance.BeforeCreated(GeminiApp.UserContext().User.Entity, config);

            var configurationItem = new ConfigurationItem { SettingId = GeminiConfigurationOption.Licenses.ToString() };

            configurationItem.SettingValue = config.LicenseKeys;

            // Only the Licenses setting is written, as a single ConfigurationItem holding the
            // whole JSON list.
            _configuration.Update(configurationItem);

            // Refreshed after the save, so later reads of the app config see the new key list.
            GeminiApp.RefreshConfig(config);
            
            ProductUpdateWorker.LicenseUpdated();
            
            GeminiEventDispatcher.Instance.AfterCreated(GeminiApp.UserContext().User.Entity, config);
        }

        /// <summary>
        /// Removes the first entry with a matching Id, saves the rest and refreshes config. An
        /// unknown id leaves the list unchanged, since Remove on a null match returns false, but
        /// the list is still rewritten and both events still fire.
        /// </summary>
        public void DeleteLicense(int id)
        {
            var config = _configuration.Get();
            // deleteConfig keeps the list as it was before removal and is what the delete events
            // receive; config carries the list after removal.
            var deleteConfig = _configuration.Get();
            var licenses = GetLicenses();
            deleteConfig.LicenseKeys = licenses.ToJson();

            try
            {
                var found = licenses.Find(k => k.Id == id);
                licenses.Remove(found);
            }
            catch { }

            config.LicenseKeys = licenses.ToJson();

            GeminiEventDispatcher.Instance.BeforeDeleted(GeminiApp.UserContext().User.Entity, deleteConfig);

            var configurationItem = new ConfigurationItem { SettingId = GeminiConfigurationOption.Licenses.ToString() };

            configurationItem.SettingValue = config.LicenseKeys;

            _configuration.Update(configurationItem);

            GeminiApp.RefreshConfig(config);

            GeminiEventDispatcher.Instance.AfterDeleted(GeminiApp.UserContext().User.Entity, deleteConfig);
        }

        /// <summary>
        /// Works out the help-desk license status in tiers, checked in order: any standard license,
        /// current or expired; otherwise the first trial license; otherwise the free personal tier.
        /// Each tier sets MaxUsers and Users and flags InvalidInstance when too many active users
        /// fall outside the help-desk group.
        /// </summary>
        public GeminiLicenseStatus GetGeminiLicense()
        {
            var userBL = GeminiApp.Container.Resolve<IUsers>();

            var configBL = GeminiApp.Container.Resolve<IConfiguration>();

            // The HelpDeskModeGroup setting holds a project group id; 0, or no setting at all,
            // means there is no help-desk group.
            var config = configBL.GetAll().Find(c => string.Compare(c.SettingId, "HelpDeskModeGroup", StringComparison.InvariantCultureIgnoreCase) == 0);
            int helpDeskGroupId = 0;

            if (config != null)
            {
                helpDeskGroupId = config.SettingValue.ToInt();
            }

            var all = userBL.GetActive();
            var appLicense = GetAppLicense(PortalAppId, true);

            // Help-desk users are the active users in that group, but only when the group is set
            // and at least one unexpired license exists for PortalAppId.
            var helpDeskUsers = (helpDeskGroupId == 0 || appLicense.Count == 0) ? new List<User>() : all.FindAll(u => u.GetProjectGroups().Find(g => g.ProjectGroupId == helpDeskGroupId) != null);

            // Group ids 1 and 3 count every active user as a help-desk user, which makes
            // invalidUserInstance zero.
            if (helpDeskGroupId == 1 || helpDeskGroupId == 3)
            {
                helpDeskUsers = all;
            }

            // Users outside the help-desk group are the ones counted against the cap. Example: 12
            // active users with 5 in the group gives 7, and the two steps below reduce it to 6 and
            // then 5; a count of 2 drops only to 1.
            var invalidUserInstance = all.Count - helpDeskUsers.Count;
            
            if (invalidUserInstance > 1)
            {
                invalidUserInstance--; // Removing one user as we must have one admin user
            }

            if (invalidUserInstance > 1)
            {
                invalidUserInstance--; // Removing one user as we have one default user and must have one admin user?? something like that
            }
            
            var core = GetCoreLicense(ProductName.HelpDesk);

            var license = new GeminiLicenseStatus();

            license.AppNavCard = null;
            license.IsFree = true;

            var isLicensed = false;
            var hasExpired = false;
            var isTrial = false;

            // A current standard license takes precedence over an expired one. Once isLicensed is
            // set, a later expired license cannot overwrite the fields, although a later current
            // license can.
            foreach (var licenseItem in core)
            {
                if (licenseItem.LicenseType == LicenseType.Standard)
                {
                    if (!HasExpired(licenseItem))
                    {
                        isLicensed = true;

                        license.LicenseType = LicenseType.Standard;
                        license.FooterMessage = licenseItem.Name;
                        license.FooterMessageHyperlink = string.Empty;
                        license.Expired = licenseItem.Expiry < DateTime.Now;
                        license.SolvalixId = licenseItem.SolvalixId;
                        license.Id = licenseItem.Id.ToString();
                        license.Package = licenseItem.Package;
                        // IsFree is true only for a 10-user professional package; any other
                        // current standard license clears it.
                        license.IsFree = licenseItem.Users == 10 && string.Compare(licenseItem.Package, "professional", StringComparison.InvariantCultureIgnoreCase) == 0;
                        license.Users = licenseItem.Users;

                        // Example: 25 users outside the group against a 20-user license sets
                        // InvalidInstance and cuts MaxUsers to the free-edition value of 1.
                        if (invalidUserInstance > licenseItem.Users)
                        {
                            license.InvalidInstance = true;
                            license.MaxUsers = _freeEditionUsers;
                        }
                        else
                        {
                            license.InvalidInstance = false;
                            license.MaxUsers = licenseItem.Users;
                        }
                    }
                    else if (!isLicensed)
                    {
                        hasExpired = true;

                        license.LicenseType = LicenseType.Standard;
                        license.Users = _freeEditionUsers;
                        license.MaxUsers = _freeEditionUsers;

                        // The renewal link carries this license's customer GUID.
                        license.FooterMessage = string.Format("<a target='_blank' href='https://www.vendor.example/renewal?c={0}'>RENEW</a>", licenseItem == null ? string.Empty : licenseItem.CustomerGUID);
                        license.SolvalixId = licenseItem.SolvalixId;

                        if (invalidUserInstance > _freeEditionUsers)
                        {
                            license.InvalidInstance = true;
                        }
                    }
                }
            }

            // Any standard license ends the method here, so the trial and personal tiers are
            // reached only when no standard license exists.
            if (isLicensed || hasExpired)
            {
                if (helpDeskGroupId != 0 && helpDeskUsers.Count > 0)
                {
                    // Sorted by user count in ascending order, so the loop's last assignment
                    // reflects the largest app license.
                    appLicense.Sort((x, y) => x.Users.CompareTo(y.Users));

                    foreach (var app in appLicense)
                    {
                        if (app.Users < helpDeskUsers.Count)
                        {
                            isLicensed = false;
                        }
                        else
                        {
                            isLicensed = true;
                        }
                    }
                }

                if (isLicensed)
                {
                    return license;
                }

                return license;
            }

            // Only the first trial license is used, because the loop returns on it; its Id is
            // copied whether or not it has expired.
            foreach (var licenseItem in core)
            {
                if (licenseItem.LicenseType == LicenseType.Trial)
                {
                    license.Id = licenseItem.Id.ToString();

                    if (!HasTrialExpired(licenseItem))
                    {
                        isTrial = true;

                        license.LicenseType = LicenseType.Trial;
                        license.MaxUsers = licenseItem.Users;
                        license.Users = licenseItem.Users;

                        license.FooterMessage = string.Format("<a href='{0}'>SIGN UP</a>", "https://www.vendor.example/pricing");
                    }
                    else if (!isTrial)
                    {
                        license.LicenseType = LicenseType.Trial;
                        license.MaxUsers = _freeEditionUsers;
                        license.Users = _freeEditionUsers;

                        license.FooterMessage = string.Format("<a href='{0}'>SIGN UP</a>", "https://www.vendor.example/pricing");

                        // An expired trial falls back to the free-edition cap, and the instance is
                        // flagged if more users than that fall outside the group.
                        if (invalidUserInstance > _freeEditionUsers)
                        {
                            license.InvalidInstance = true;
                        }
                    }

                    return license;
                }
            }

            // With no standard or trial license, the instance runs as the personal tier capped at
            // the free-edition count; IsFree keeps its initial true.
            license.MaxUsers = _freeEditionUsers;
            license.Users = _freeEditionUsers;

            license.LicenseType = LicenseType.Personal;
            license.FooterMessage = string.Format("<a href='{0}'>Free Issue Tracking software by Solvalix</a>", "http://www.vendor.example?footer=1");

            if (invalidUserInstance > _freeEditionUsers)
            {
                license.InvalidInstance = true;
            }
            else
            {
                license.InvalidInstance = false;
            }

            return license;
        }

        /// <summary>
        /// Builds the product list from GeminiApp.GeminiLicense instead of recomputing it. Only a
        /// trial or standard license above the free cap lists HelpDesk, and then at most one
        /// ProjectManagement and one Deployment entry are added, each from the first license of
        /// that product that is not expired and allows more than one user.
        /// </summary>
        public LicenseSummary GetProductLicenseSummary()
        {
            var licenseProduct = new LicensedProduct();
            var licenseSummary = new LicenseSummary();

            licenseSummary.MaxUsersAllowed = GeminiApp.GeminiLicense.MaxUsers;
            licenseSummary.IsFree = GeminiApp.GeminiLicense.IsFree;

            if (GeminiApp.GeminiLicense.MaxUsers > _freeEditionUsers)
            {
                if (GeminiApp.GeminiLicense.LicenseType == LicenseType.Trial || GeminiApp.GeminiLicense.LicenseType == LicenseType.Standard)
                {
                    licenseProduct = new LicensedProduct();
                    licenseProduct.Product = ProductName.HelpDesk;

                    licenseProduct.IsTrial = GeminiApp.GeminiLicense.LicenseType == LicenseType.Trial;
                    licenseSummary.CoreProducts.Add(licenseProduct);

                    // Each product lookup decodes every stored key again.
                    var projectManagement = GetDecodedLicenses().FindAll(p => p.Product == ProductName.ProjectManagement);

                    foreach (var project in projectManagement)
                    {
                        if (project != null && !HasExpired(project) && project.Users > _freeEditionUsers)
                        {
                            licenseProduct = new LicensedProduct();
                            licenseProduct.Product = ProductName.ProjectManagement;

                            licenseProduct.IsTrial = project.LicenseType == LicenseType.Trial;
                            licenseSummary.CoreProducts.Add(licenseProduct);

                            break;
                        }
                    }

                    var deployment = GetDecodedLicenses().FindAll(p => p.Product == ProductName.Deployment);

                    foreach (var dep in deployment)
                    {
                        if (dep != null && !HasExpired(dep) && dep.Users > _freeEditionUsers)
                        {
                            licenseProduct = new LicensedProduct();
                            licenseProduct.Product = ProductName.Deployment;

                            licenseProduct.IsTrial = dep.LicenseType == LicenseType.Trial;
                            licenseSummary.CoreProducts.Add(licenseProduct);

                            break;
                        }
                    }
                }
            }

            return licenseSummary;
        }

        /// <summary>
        /// Returns true as soon as any check passes, in this order: a matching license that is a
        /// current trial or expires on or after the cut-off; then, when packages or checkLegacy are
        /// given, a non-trial HelpDesk license with no package (for checkLegacy) or with one of the
        /// named packages, compared case-insensitively; then any current HelpDesk trial.
        /// </summary>
        public bool HasValidLicense(string appId, bool checkLegacy = false, params string[] packages)
        {
            var licenses = GetDecodedLicenses();

            // && binds tighter than ||, so this keeps licenses whose AppId equals appId
            // (case-sensitive) plus every HelpDesk license, whatever its AppId.
            var validLicenses = licenses.FindAll(a => a.AppId.HasValue() && string.Compare(a.AppId, appId) == 0 || a.Product == ProductName.HelpDesk);

            foreach (var license in validLicenses)
            {
                if (license.LicenseType == LicenseType.Trial && license.Expiry >= DateTime.Now)
                {
                    return true;
                }

                if (license.Expiry >= _releaseDate)
                {
                    return true;
                }
            }

            if ((packages != null && packages.Length > 0) || checkLegacy)
            {
                var coreLicenses = licenses.FindAll(l => l.Product == ProductName.HelpDesk && l.LicenseType != LicenseType.Trial);

                foreach (var c in coreLicenses)
                {
                    if (checkLegacy && c.Package.IsEmpty())
                    {
                        return true;
                    }

                    if (packages != null && packages.Length > 0)
                    {
                        foreach (var g in packages)
                        {
                            if (string.Compare(c.Package, g, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }


            var coreTrialLicenses = licenses.FindAll(l => l.Product == ProductName.HelpDesk && l.LicenseType == LicenseType.Trial);

            foreach (var c in coreTrialLicenses)
            {
                if (c.Expiry >= DateTime.Now)
                {
                    return true;
                }
            }



            return false;
        }

        /// <summary>
        /// Returns the license of the given product with the latest expiry, or null when there is
        /// none. The comparison starts from DateTime.MinValue and is strict, so on equal expiries
        /// the first license in stored order wins.
        /// </summary>
        public ProductLicense GetLatest(ProductName product)
        {
            var productLicenses = GetDecodedLicenses().FindAll(p => p.Product == product);
            var expiry = new DateTime();

            ProductLicense current = null;

            foreach (var license in productLicenses)
            {
                if (license.Expiry > expiry)
                {
                    current = license;
                    expiry = license.Expiry;
                }
            }

            return current;
        }
        
        /// <summary>
        /// Starting values for every decoded license; GetDecodedLicenses replaces each of them once
        /// the key's fields are read.
        /// </summary>
        private ProductLicense GetDefaultLicense()
        {
            var license = new ProductLicense();

            license.Index = 1;
            license.Id = Guid.NewGuid();
            license.Expiry = DateTime.UtcNow.AddYears(20);
            license.LicenseType = Rhino.Licensing.LicenseType.None;
            license.LicenseType = Rhino.Licensing.LicenseType.Personal;
            license.Name = "Complimentary";
            license.Product = ProductName.HelpDesk;
            license.Users = 3;

            return license;
        }
        
        /// <summary>
        /// Decoded licenses for one product, in stored order; every stored key is decoded again on
        /// each call.
        /// </summary>
        private List<ProductLicense> GetCoreLicense(ProductName product)
        {
            var licenses = GetDecodedLicenses().FindAll(p => p.Product == product);

            return licenses;
        }

        /// <summary>
        /// Matches AppId case-insensitively. With valid set, it drops licenses whose expiry is
        /// before today's midnight, so one that expires later today is kept.
        /// </summary>
        public List<ProductLicense> GetAppLicense(string appId, bool valid)
        {
            var licenses = GetDecodedLicenses().FindAll(p => string.Compare(p.AppId, appId, StringComparison.InvariantCultureIgnoreCase) == 0);

            if (valid)
            {
                licenses.RemoveAll(l => l.Expiry < DateTime.Today);
            }

            return licenses;
        }

        /// <summary>
        /// Returns true if license trial has expired
        /// </summary>
        /// <param name="license"></param>
        /// <returns></returns>
        private bool HasTrialExpired(ProductLicense license)
        {
            // Compares against the current local time, unlike HasExpired.
            return license.Expiry < DateTime.Now;
        }
        
        /// <summary>
        /// Returns true if license has expired, or has been abused ie: A user copies a new date into a license that was issued 2 years a go.
        /// </summary>
        /// <param name="license"></param>
        /// <returns></returns>
        private bool HasExpired(ProductLicense license)
        {
            // Compares against the fixed _releaseDate, not the current time, so this is a cut-off
            // check rather than a calendar expiry.
            return license.Expiry < _releaseDate;
        }

        public string GetCustomerPurchaseUrl()
        {
            return GetCustomerCartUrl("pricing");
        }
        
        public string GetCustomerRenewalUrl()
        {
            return GetCustomerCartUrl("renewal");
        }

        /// <summary>
        /// Builds the store link for the given endpoint from the first HelpDesk license: its
        /// customer GUID as c when one is present, otherwise its name as cn. With no HelpDesk
        /// license it returns the pricing page, whatever endPoint is.
        /// </summary>
        string GetCustomerCartUrl(string endPoint)
        {
            var core = GetCoreLicense(ProductName.HelpDesk);

            if (core.Count == 0)
            {
                return "https://www.vendor.example/pricing";
            }
            else if (core[0].CustomerGUID.HasValue())
            {
                return string.Format("https://www.vendor.example/{1}?c={0}", core[0].CustomerGUID, endPoint);
            }
            return string.Format("https://www.vendor.example/{1}?cn={0}", core[0].Name, endPoint);
        }
    }
}
