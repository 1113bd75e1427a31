using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Enums;

namespace Solvalix.Gemini.Commons.System
{
    /// <summary>
    /// What the installed licences allow, as LicenseManager works it out: the user limit, whether
    /// the edition is free, and the licensed products (none without a key).
    /// </summary>
    [Serializable]
    public class LicenseSummary
    {
        public LicenseSummary()
        {
            CoreProducts = new List<LicensedProduct>();
        }

        public int MaxUsersAllowed { get; set; }

        public bool IsFree { get; set; }

        public List<LicensedProduct> CoreProducts { get; set; }

        /// <summary>
        /// The help desk (Breeze) product is licensed, as a trial or not.
        /// </summary>
        public bool HasBreeze()
        {
            return CoreProducts.Exists(p => p.Product == ProductName.HelpDesk);
        }

        /// <summary>
        /// The help desk product is licensed as a trial.
        /// </summary>
        public bool IsGeminiTrial()
        {
            return CoreProducts.Exists(p => p.Product == ProductName.HelpDesk && p.IsTrial);
        }

        /// <summary>
        /// The single-user free edition that runs when no key is installed.
        /// </summary>
        public bool IsGeminiPersonal()
        {
            return IsFree && MaxUsersAllowed <= 1;
        }
    }

    [Serializable]
    public class LicensedProduct
    {
        public ProductName Product { get; set; }

        public bool IsTrial { get; set; }
    }
}
