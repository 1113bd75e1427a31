/*
 * Admin screen for product license keys; each action creates its own LicenseManager. GetModel
 * shows the decoded licenses, Add renders the Licensing editor partial with an empty model,
 * SaveData adds a posted key, and DeleteAction removes one by id.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Infrastructure;

namespace Solvalix.Gemini.Models.Admin
{
    public class SystemLicensingModel : BaseAdminModel
    {
        public List<ProductLicense> Keys { get; set; }
    }

    public class SystemLicensingModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            SystemLicensingModel model = new SystemLicensingModel();

            LicenseManager manager = new LicenseManager();

            model.Keys = manager.GetDecodedLicenses();

            return model;
        }

        public override string Add()
        {
            BaseAdminModel model = new BaseAdminModel();

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/System/Editors/Licensing.cshtml", model);
        }

        public override object SaveData()
        {
            string result = string.Empty;

            LicenseManager manager = new LicenseManager();

            // The key is trimmed before validation, so spaces around a pasted key do not fail it.
            // An invalid key is not stored and its message is returned, while success returns an
            // empty string.
            string key = Controller.Request.Form["licensekey"].Trim();

            if (manager.IsValid(key))
            {
                manager.AddLicense(key);
            }
            else
            {
                result = "Invalid license key";
            }

            return result;
        }

        public override string DeleteAction(int id)
        {
            LicenseManager manager = new LicenseManager();

            manager.DeleteLicense(id);

            return string.Empty;
        }
    }
}
