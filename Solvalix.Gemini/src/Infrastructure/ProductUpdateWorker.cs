/*
 * Runs as a timer job every 13 hours that refreshes the license status flags and, when the stored
 * product update data is current, compares the version it announces with the running one. Its
 * static fields hold this state for the whole process: Run and LicenseUpdated write the license
 * flags and Init, Run writes the upgrade values, and GetNavigationCard reads them to build a
 * warning card for global administrators. The update payload arrives as JSON in
 * ProductUpdateData.RawData and is parsed into GeminiData. Each section of it is then pulled out
 * by type through GetData, with the nested classes giving the section shapes. GetNavigationCard
 * calls LicenseUpdated first if nothing has set Init yet.
 */
using Solvalix.Gemini.Commons.Entity.System;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Infrastructure.TimerJobs;
using System;
using Solvalix.Foundation.Commons.Extensions;
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Configuration;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Commons.System;

namespace Solvalix.Gemini.Infrastructure
{
    /// <summary>
    /// The AppGuid value is repeated in APPID, which also keys the stored update data in the global
    /// configuration store.
    /// </summary>
    [AppType(AppTypeEnum.InternalCoreApp),AppGuid("D5FB4A5D-381F-471C-B4DE-4E2357A65F18")]
    [AppName("Product updates"),AppDescription("Product updates")]
    public class ProductUpdateWorker : TimerJob
    {
        /// <summary>
        /// Outer envelope of the update payload, where data holds a JSON object that maps section
        /// names to JSON strings.
        /// </summary>
        public class GeminiData
        {
            public int id { get; set; }
            public int customerid { get; set; }
            public string data { get; set; }
            public string url { get; set; }
            public string ip { get; set; }
            public DateTime Created { get; set; }

            private Dictionary<string, string> _data;

            /// <summary>
            /// Created starts at local now, and _data stays unparsed until the first GetData call.
            /// </summary>
            public GeminiData()
            {
                Created = DateTime.Now;
                _data = null;
            }

            /// <summary>
            /// Parses data once into a name-to-JSON map, then looks up the section by the short
            /// type name and deserializes it as T. For example, GetData&lt;GeminiVer&gt;() reads
            /// the "GeminiVer" entry. A nested type uses only its own simple name, so Issues.B
            /// would be looked up as "B". A missing section gives default(T), which is null for
            /// these classes.
            /// </summary>
            public T GetData<T>()
            {
                if(_data == null)
                    _data = this.data.FromJson<Dictionary<string, string>>();

                var t = typeof(T).Name;

                if (!_data.ContainsKey(t))
                    return default(T);

                return _data[t].FromJson<T>();
            }
        }

        /// <summary>
        /// License through Time are section shapes, each found in the payload under its class name;
        /// most carry just a Count.
        /// </summary>
        public class License
        {
            public string Id { get; set; }
            public List<string> Licenses { get; set; }
        }

        public class Users
        {
            public int Count { get; set; }
        }

        public class Projects
        {
            public int Count { get; set; }
        }

        public class Issues
        {
            public B Breakdown { get; set; }

            /// <summary>
            /// Issue totals, with the latest created and revised dates and per-week counts in
            /// Breakdown.
            /// </summary>
            public class B
            {
                public List<BD> Breakdown { get; set; }
                public DateTime MaxCreatedDate { get; set; }
                public DateTime MaxRevisedDate { get; set; }
                public int Count { get; set; }
            }

            public class BD
            {
                public int Year { get; set; }
                public int Week { get; set; }
                public int Count { get; set; }
            }
        }

        public class Mailboxes
        {
            public int Count { get; set; }
        }

        public class Templates
        {
            public int Count { get; set; }
        }

        public class AppNav
        {
            public int Count { get; set; }

            public List<Breakdown> PerUser { get; set; }

            public class Breakdown
            {
                public int UserId { get; set; }
                public int Count { get; set; }
            }
        }

        public class VisitPages
        {
            public List<Breakdown> Summary { get; set; }

            public class Breakdown
            {
                public AreaType Area { get; set; }
                public int Count { get; set; }
            }
        }

        public class CustomFields
        {
            public int Count { get; set; }
            public int TableLookups { get; set; }
            public int StaticLookups { get; set; }
            public int Cascading { get; set; }
        }

        public class GeminiVer
        {
            public string Version { get; set; }
        }

        public class AuthMode
        {
            public string Mode { get; set; }
        }

        public class Errors
        {
            public List<SystemMessage> Top { get; set; }
        }

        public class Comments
        {
            public int Count { get; set; }
        }

        public class Time
        {
            public int Count { get; set; }
        }

        /// <summary>
        /// Instance field built from SecretsHelper.EncryptionKey plus a fixed suffix.
        /// </summary>
        string _encKey = SecretsHelper.EncryptionKey + "<KEY_SUFFIX>";
        public static string APPID = "D5FB4A5D-381F-471C-B4DE-4E2357A65F18";
        static DateTime _today = DateTime.Today;
        /// <summary>
        /// Set only to true by Run, so once an upgrade is seen it stays flagged for the rest of the
        /// process.
        /// </summary>
        public static bool NEEDUPGRADE = false;
        /// <summary>
        /// Starts as the running version and is replaced by the version taken from fresh update
        /// data.
        /// </summary>
        public static string NEWVERSION = GeminiVersion.Version;
        public static string NOINTERNETCARDTITLE = "UPDATES";
        public static string NOINTERNETCARDMESSAGE = "Resource Center";
        internal static bool _isFreeLicense = false;
        static bool _isExpired = false;
        static bool _isExpiring = false;
        static bool _isTrialExpiring = false;
        static string _licenseGuid = "";

        /// <summary>
        /// Computed once at type load and recomputed at the start of each Run.
        /// </summary>
        public static DateTime UPDATEDATE = GetUpdateDate();

        /// <summary>
        /// Walks back one day at a time from today until it reaches a Wednesday, so a Saturday
        /// gives the Wednesday three days earlier and a Wednesday gives today.
        /// </summary>
        private static DateTime GetUpdateDate()
        {
            DateTime date = DateTime.Today;
            date.SetTime(19);

            for (; date.DayOfWeek != DayOfWeek.Wednesday; date = date.AddDays(-1)) ;

            return date;
        }

        /// <summary>
        /// Set true once license flags have been computed by LicenseUpdated or Run; it stays false
        /// if either throws before that point.
        /// </summary>
        public static bool Init = false;

        /// <summary>
        /// Recomputes the license flags from the latest license. Any exception is swallowed,
        /// leaving Init false so the next GetNavigationCard call tries again.
        /// </summary>
        public static void LicenseUpdated() {
            try {
                var licenseManager = new LicenseManager();

                var license = licenseManager.GetLatest(ProductName.GeminiExec);

                // Because && binds tighter than ||, the license counts as free when there is none,
                // when it is a professional package with at most 10 users, or when it is a trial.
                _isFreeLicense = license == null || license.Users <= 10 && string.Compare(license.Package, "professional", StringComparison.InvariantCultureIgnoreCase) == 0 || license.LicenseType == Rhino.Licensing.LicenseType.Trial;
                _isExpired = license != null && license.Expiry < DateTime.Now;
                // Expiring means within 30 days and also covers already expired licenses; trial
                // expiring uses a 7 day window.
                _isExpiring = license != null && license.Expiry < DateTime.Now.AddDays(30);
                _isTrialExpiring = license != null && license.Expiry < DateTime.Now.AddDays(7);
                _licenseGuid = license == null ? string.Empty : license.CustomerGUID;
                Init = true;

            } catch { }
        }

        /// <summary>
        /// Returns false when the stop setting is present or when the stored data was revised today
        /// or later in UTC. Every other path returns true, including any exception swallowed by the
        /// outer catch.
        /// </summary>
        public override bool Run(IssueManager issueManager)
        {
            try
            {
                UPDATEDATE = GetUpdateDate();

                if (ConfigurationManager.AppSettings["gemini.stats"] == "stop_csa")
                    return false;
                
                var dupdate = issueManager.GeminiContext.GlobalConfigurationWidgetStore.Get<ProductUpdateData>(APPID);

                LicenseManager licenseManager = new LicenseManager();

                var license = licenseManager.GetLatest(ProductName.GeminiExec);

                // Same free, expired, expiring and customer GUID rules as in LicenseUpdated; the
                // trial window flag is not recomputed here.
                _isFreeLicense = license == null || license.Users <= 10 && string.Compare(license.Package, "professional", StringComparison.InvariantCultureIgnoreCase) == 0 || license.LicenseType == Rhino.Licensing.LicenseType.Trial;
                _isExpired = license != null && license.Expiry < DateTime.Now;
                _isExpiring = license != null && license.Expiry < DateTime.Now.AddDays(30);
                _licenseGuid = license == null ? string.Empty : license.CustomerGUID;
                Init = true;

                // Fresh data means its Revised timestamp is on or after the current UTC date.
                if (dupdate != null && dupdate.Value != null && dupdate.Value.Revised >= DateTime.UtcNow.Date)
                {
                    try
                    {
                        var data = dupdate.Value.RawData.FromJson<GeminiData>();

                        var ver = data.GetData<GeminiVer>();

                        if (ver != null) {
                            NEWVERSION = ver.Version;
                            // Here our holds the fetched version parts and theirs holds the
                            // running ones.
                            var our = ver.Version.Split('.');
                            var theirs = GeminiVersion.Version.Split('.');

                            // Compares numeric parts left to right, and the first part that
                            // differs decides the result. For example, 5.10.2 against 5.9.7 is
                            // equal at 5, then 10 > 9 sets NEEDUPGRADE. Only the shorter length is
                            // compared, so 5.9 against 5.9.1 counts as equal.
                            for (int i = Math.Min(our.Length, theirs.Length), c = 0; c < i; c++) {
                            
                                if (our[c].ToInt() > theirs[c].ToInt()) {
                                    NEEDUPGRADE = true;
                                    break;
                                }

                                if (our[c].ToInt() < theirs[c].ToInt()) {
                                    break;
                                }
                            }
                        }

                    } catch { }
                    
                    return false;
                }

                try
                {
                    // When no license is installed, looks for a case-insensitive LICENSE entry in
                    // the CID list and installs its value.
                    var cid = issueManager.GeminiContext.SystemMessages.GetCID();

                    if (licenseManager.GetLicenses().Count == 0)
                    {
                        var r = cid.Find(c => string.Compare(c.Item1, "LICENSE", StringComparison.InvariantCultureIgnoreCase) == 0);
                        if (r != null)
                            licenseManager.AddLicense(r.Item2);
                    }
                }
                catch { }
            }
            catch
            {
            }

            return true;
        }

        public override void Shutdown()
        {

        }

        /// <summary>
        /// Fixed 13 hour interval; the store argument is not read.
        /// </summary>
        public override TimerJobSchedule GetInterval(IGlobalConfigurationWidgetStore dataStore)
        {
            return new TimerJobSchedule { IntervalInHours = 13 };
        }

        /// <summary>
        /// Builds a card only for global administrators with an expired or expiring license, and
        /// returns null otherwise or on any exception.
        /// </summary>
        public static NavigationCard GetNavigationCard(UserContext userContext)
        {
            NavigationCard card = null;
            if (!Init)
            {
                LicenseUpdated();
            }

            try
            {
                // For an expired license, a free one gets the purchase card and any other gets the
                // expired card linking renewal with the customer GUID.
                if (_isExpired && userContext.User.IsGlobalAdmin)
                {
                    if (_isFreeLicense)
                    {
                        card = new NavigationCard {
                            Id = -1,
                            IsGenerated = true,
                            Key = "BUY",
                            Title = "Time to purchase...",
                            CardType = ProjectTemplatePageType.Link,
                            LastSeen = DateTime.Now,
                            UserId = userContext.User.Entity.Id,
                            Color = "#FF0000",
                            Url = "https://www.vendor.example/pricing/purchase/?t=op&p=25"
                        };
                    }

                    else
                    {
                        card = new NavigationCard
                        {
                            Id = -1,
                            IsGenerated = true,
                            Key = "!!!",
                            Title = "License has expired",
                            CardType = ProjectTemplatePageType.Link,
                            LastSeen = DateTime.Now,
                            UserId = userContext.User.Entity.Id,
                            Color = "#FF0000",
                            Url = "https://www.vendor.example/renewal?c=" + _licenseGuid
                        };
                    }
                }
                else if (_isExpiring && userContext.User.IsGlobalAdmin)
                {
                    // An expiring free license gets the purchase card only inside the 7 day trial
                    // window, while a paid one gets the renew card.
                    if (_isFreeLicense)
                    {
                        if (_isTrialExpiring)
                        {
                            card = new NavigationCard
                            {
                                Id = -1,
                                IsGenerated = true,
                                Key = "BUY",
                                Title = "Time to purchase...",
                                CardType = ProjectTemplatePageType.Link,
                                LastSeen = DateTime.Now,
                                UserId = userContext.User.Entity.Id,
                                Color = "#FF0000",
                                Url = "https://www.vendor.example/pricing/purchase/?t=op&p=25"
                            };
                        }
                    }
                    else
                    {
                        card = new NavigationCard {
                            Id = -1,
                            IsGenerated = true,
                            Key = "!!!",
                            Title = "Time to renew...",
                            CardType = ProjectTemplatePageType.Link,
                            LastSeen = DateTime.Now,
                            UserId = userContext.User.Entity.Id,
                            Color = "#FF0000",
                            Url = "https://www.vendor.example/renewal?c=" + _licenseGuid
                        };
                    }
                }
            }
            catch { }

            return card;
        }
    }
}
