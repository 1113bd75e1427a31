/*
 * Builds the view model for the Active Directory admin screen from stored widget data and the
 * custom field list. The constructor falls back to an empty mapping list when no stored mappings
 * exist. It sorts the custom fields by screen label and fixes a list of AD attribute names with
 * display labels, sorted by label. It then turns each stored mapping into a readable "AD label ->
 * custom field label" line. ADWidgetData is the stored shape that carries the mappings, and
 * MappingData is one AD attribute to custom field pair.
 */
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
    public class SystemActiveDirectoryModel : BaseAdminModel
    {
        public bool Licensed { get; set; }
        public bool SyncWithActiveDirectory { get; set; }
        public bool AddNewUsers { get; set; }
        public string ConnectionString { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }

        public bool ValidateEmail { get; set; }
        public bool ValidateLogon { get; set; }

        public List<CustomFieldDto> AvailableCustomFields { get; set; }
        /// <summary>
        /// Each pair holds an AD attribute name as Key and its display label as Value; the Key is
        /// what MappingData.ADField is matched against.
        /// </summary>
        public List<Pair<string, string>> AvailableADFields { get; set; }

        public SelectList CustomFields { get; set; }
        public SelectList ADFields { get; set; }

        public List<MappingData> Mappings { get; set; }
        /// <summary>
        /// Holds one display line for each mapping whose two sides both resolve, so it can have
        /// fewer entries than Mappings.
        /// </summary>
        public List<string> TranslatedMappings { get; set; }

        /// <summary>
        /// data may be null at any level, but customFields must not be null, since it is sorted and
        /// searched directly.
        /// </summary>
        public SystemActiveDirectoryModel(GlobalConfigurationWidgetData<ADWidgetData> data, List<CustomFieldDto> customFields)
        {
            //some defaults if we are older gemini versions
            if (data == null || data.Value == null || data.Value.Mappings == null)
            {
                Mappings = new List<MappingData>();
            }
            else
            {
                Mappings = data.Value.Mappings;
            }

            TranslatedMappings = new List<string>();

            //order the fields
            customFields.Sort(delegate(CustomFieldDto x, CustomFieldDto y) { return x.Entity.ScreenLabel.CompareTo(y.Entity.ScreenLabel); });
            // List.Sort on the line above works in place, so the caller's list is reordered, and
            // this property refers to that same sorted list.
            AvailableCustomFields = customFields;

            AvailableADFields = new List<Pair<string, string>>
            {
                new Pair<string,string>("cn", "Fullname"),
                new Pair<string,string>("displayName", "Display Name"),
                new Pair<string,string>("givenName", "Firstname"),
                new Pair<string,string>("sn", "Surname"),
                new Pair<string,string>("description", "Description"),
                new Pair<string,string>("physicalDeliveryOfficeName", "Office"),
                new Pair<string,string>("sAMAccountName", "Account Name"),
                new Pair<string,string>("userPrincipalName", "Principal Name"),
                new Pair<string,string>("mail", "Email"),
                new Pair<string,string>("initials", "Initials"),
                new Pair<string,string>("co", "Country"),
                new Pair<string,string>("company", "Company"),
                new Pair<string,string>("department", "Department"),
                new Pair<string,string>("homephone", "Home Phone"),
                new Pair<string,string>("l", "City"),
                new Pair<string,string>("manager", "Manager"),
                new Pair<string,string>("mobile", "Mobile"),
                new Pair<string,string>("telephoneNumber", "Phone"),
                new Pair<string,string>("postalCode", "Zip Code"),
                new Pair<string,string>("st", "State, Province or County"),
                new Pair<string,string>("streetAddress", "Street Address"),
                new Pair<string,string>("title", "Title"),
                new Pair<string,string>("postOfficeBox", "PO Box"),
                new Pair<string,string>("wWWHomePage", "Homepage"),
            };
            
            // Sorting by label rather than by attribute name puts the dropdown in the alphabetical
            // order of what users read, so "City" (l) comes before "Company" (company).
            AvailableADFields.Sort(delegate(Pair<string, string> x, Pair<string, string> y) { return x.Value.CompareTo(y.Value); });

            // Key becomes each option's value and Value its shown text, so a posted selection is
            // the AD attribute name.
            ADFields = new SelectList(AvailableADFields, "Key", "Value");

            //generate the translations
            foreach (var map in Mappings)
            {
                // Both lookups ignore case, so a stored ADField of "MAIL" still matches the "mail"
                // entry; a mapping to an attribute not in the list is skipped.
                var adfield = AvailableADFields.Find(a => a.Key.Equals(map.ADField, System.StringComparison.InvariantCultureIgnoreCase));
                if (adfield != null)
                {
                    // Custom fields are matched on Entity.Name, while the line shown uses
                    // ScreenLabel; e.g. mapping mail to a field named "email" labelled "E-mail"
                    // yields "Email -> E-mail".
                    var customField = AvailableCustomFields.Find(c => c.Entity.Name.Equals(map.CustomField, System.StringComparison.InvariantCultureIgnoreCase));
                    if (customField != null)
                    {
                        TranslatedMappings.Add(adfield.Value + " -> " + customField.Entity.ScreenLabel);
                    }
                }    
            }
        }
    }

    public class ADWidgetData
    {
        public List<MappingData> Mappings { get; set; }
    }

    /// <summary>
    /// One stored mapping: ADField is an AD attribute name and CustomField a custom field Name, and
    /// both are compared case-insensitively when translated.
    /// </summary>
    public class MappingData
    {
        public int Id { get; set; }
        public string ADField { get; set; }
        public string CustomField { get; set; }
    }
}
