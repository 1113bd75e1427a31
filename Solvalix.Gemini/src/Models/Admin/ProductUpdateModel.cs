/*
 * Carries the result of a product update or licence check to the view: message, status, raw data,
 * expiry, version, upgrade flag and renewal link.
 */
using System;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Managers;

#pragma warning disable 1591

using Newtonsoft.Json;
using Rhino.Licensing;


namespace Solvalix.Gemini.Models.Admin {
    public class ProductUpdateModel:BaseModel {

        public string Message { get; set; }
        public string SolvalixId { get; set; }
        public DateTime? Expiry { get; set; }
       
        public ProductUpdateModel() {
            // SolvalixId starts as the string "0", not null, so views can show it before any value
            // is set.
            SolvalixId = "0";
        }

        public int Status { get; set; }

        public string Data { get; set; }
        public bool NeedUpgrade { get; set; }
        public string Version { get; set; }
        public string RenewalLink { get; set; }
    }
}
