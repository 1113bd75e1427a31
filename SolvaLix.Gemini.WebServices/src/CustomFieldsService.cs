/*
 * Wraps the custom field endpoints of a REST API as typed calls inherited from BaseService. Each
 * method builds a path under /api/customfields.ashx and passes that path, an optional body and an
 * HTTP verb to GetResponse. The reply is typed by GetResponse's generic argument. Both
 * constructors only forward their arguments to BaseService.
 */
using System;
using SolvaLix.Gemini.Commons.Rest;
using SolvaLix.Gemini.Commons.Entity;

namespace SolvaLix.Gemini.WebServices
{
    public class CustomFieldsService : BaseService
    {
        #region Constructor
        public CustomFieldsService() : base() { }
               
        public CustomFieldsService(String url, String username, String password, String apiKey)
            : base(url, username, password, apiKey)
		{}                        
        #endregion

        #region Methods

        public CustomFieldEN[] GetCustomFields()
        {
            return GetResponse<CustomFieldEN[]>("/api/customfields.ashx/customfields", null, RestConstants.RequestType.Get);
        }

        public CustomFieldEN GetCustomField(int id)
        {
            // The integer id is appended straight to the path, so GetCustomField(42) requests
            // /api/customfields.ashx/customfields/42.
            return GetResponse<CustomFieldEN>("/api/customfields.ashx/customfields/" + id, null, RestConstants.RequestType.Get);
        }
        public CustomFieldEN CreateCustomField(CustomFieldEN customField)
        {
            return GetResponse<CustomFieldEN>("/api/customfields.ashx/customfields", customField, RestConstants.RequestType.Post);
        }

        public CustomFieldEN UpdateCustomField(CustomFieldEN customField)
        {
            // The path id is read from customField.CustomFieldID, and the same object is also the
            // PUT body. A null customField therefore throws NullReferenceException before any
            // request is made.
            return GetResponse<CustomFieldEN>("/api/customfields.ashx/customfields/" + customField.CustomFieldID, customField, RestConstants.RequestType.Put);
        }

        public void DeleteCustomField(int id)
        {
            // The reply is requested as CustomFieldEN and then discarded.
            GetResponse<CustomFieldEN>("/api/customfields.ashx/customfields/" + id, null, RestConstants.RequestType.Delete);
        }
        
        public int CreateCustomFieldUsage(CustomFieldUsageEN customFieldUsage)
        {
            // Usage goes to its own customfieldsusage path, and the reply is read as an int rather
            // than an entity.
            return GetResponse<int>("/api/customfields.ashx/customfieldsusage", customFieldUsage, RestConstants.RequestType.Post);
        }
                        
        public IssueEN SaveCustomFieldData(CustomFieldDataEN customFieldData)
        {
            // This is a PUT with no id in the path, and the reply is read as an IssueEN rather
            // than as the data object that was sent.
            return GetResponse<IssueEN>("/api/customfields.ashx/customfielddata", customFieldData, RestConstants.RequestType.Put);
        }

        public CustomFieldLookupEN CreateCustomFieldLookup(CustomFieldLookupEN lookup)
        {
            return GetResponse<CustomFieldLookupEN>("/api/customfields.ashx/customfieldlookups", lookup, RestConstants.RequestType.Post);
        }

        /// <summary>
        /// This API is used once after creating the custom field lookup so that the lookup table will be populated with data. 
        /// You can either send the full data or partial data or you can empty data just to create the lookup table.
        /// </summary>
        /// <param name="lookup">Contains the lookup data</param>
        public CustomFieldLookupPopulateEN CreateCustomFieldLookupData(CustomFieldLookupPopulateEN lookup)
        {
            // UniqueID is placed in the path and the whole object is also posted as the body, so
            // lookup must not be null.
            return GetResponse<CustomFieldLookupPopulateEN>(String.Format("/api/customfields.ashx/customfieldlookupspopulate/{0}", new object[] { lookup.UniqueID }), lookup, RestConstants.RequestType.Post);
        }

        public Boolean CheckCustomFieldLookup(String lookupName)
        {
            // The free-text lookup name is passed through the inherited EncodeString before it is
            // appended, whereas integer ids elsewhere are appended directly. The reply is read as
            // a Boolean.
            return GetResponse<Boolean>("/api/customfields.ashx/customfieldlookups/" + EncodeString(lookupName), null, RestConstants.RequestType.Get);
        }
        # endregion
    }
}
