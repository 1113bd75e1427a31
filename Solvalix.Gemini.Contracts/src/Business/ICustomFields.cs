using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// ICustomFields Business Layer Definition
    /// </summary>
    public interface ICustomFields : IBusiness<CustomField, UserContext>
    {
        #region Core Members

        /// <summary>
        /// Gets a list of custom fields for the issue ID
        /// </summary>
        /// <param name="issueId">The reference to the issue</param>
        /// <returns>A list of custom fields</returns>
        List<CustomFieldData> GetAllIssueCustomFields(int issueId);

        /// <summary>
        /// Gets a list of custom fields for the issue ID in a lazy format
        /// </summary>
        /// <param name="issueId">The reference to the issue</param>
        /// <returns>A list of custom fields</returns>
        IEnumerable<CustomFieldData> GetAllIssueCustomFieldsLazy(int issueId);

        /// <summary>
        /// Gets a list of custom fields for the issue ID in a lazy format as the issue was at a time in the past
        /// </summary>
        /// <param name="issueId">The reference to the issue</param>
        /// <param name="asOf">The time to use for the point in the past to fetch details</param>
        /// <returns>A list of custom fields</returns>
        IEnumerable<CustomFieldData> GetAllIssueCustomFieldsLazy(int issueId, DateTime asOf);

        /// <summary>
        /// Gets a list of custom fields for the issue IDs in a lazy format as the issue was at a time in the past
        /// </summary>
        /// <param name="issueIds">The reference to the issues</param>
        /// <param name="asOf">The time to use for the point in the past to fetch details</param>
        /// <returns>A list of custom fields</returns>
        IEnumerable<CustomFieldData> GetAllIssueCustomFieldsLazy(List<int> issueIds, DateTime? asOf);

        /// <summary>
        /// Gets a specific attachment custom field by custom field id and issue id
        /// </summary>
        /// <param name="customFieldId">The ID of the custom field definition</param>
        /// <param name="issueId">The ID of the issue</param>
        /// <returns>An attachment custom field</returns>
        AttachmentCustomFieldData GetAttachmentCustomField(int customFieldId, int issueId);

        /// <summary>
        /// Gets a specific attachment custom field by custom field data id
        /// </summary>
        /// <param name="customFieldDataId">The ID of the custom field data entity</param>
        /// <returns>An attachment custom field</returns>
        AttachmentCustomFieldData GetAttachmentCustomField(int customFieldDataId);

        /// <summary>
        /// Loads a custom field lookup table for a defined lookup
        /// </summary>
        /// <param name="customField">The custom field definition</param>
        /// <param name="projectId">The project ID</param>
        /// <returns>The list of built data from the lookup table</returns>
        List<CustomFieldLookupData> LoadLookup(CustomField customField, int? projectId);

        /// <summary>
        /// Inserts a row into a custom field lookup table
        /// </summary>
        /// <param name="cust">The custom field definition</param>
        /// <param name="rowId">The row id</param>
        /// <param name="projectId">The project ID</param>
        /// <param name="description">The description</param>
        /// <param name="parentKey">The parent key value</param>
        void InsertCustomFieldLookupRow(CustomField cust, string rowId, int? projectId, string description, string parentKey = null);

        /// <summary>
        /// Loads a single row from a custom field lookup table
        /// </summary>
        /// <param name="cust">The custom field definition</param>
        /// <param name="id">The custom field lookup data id</param>
        CustomFieldLookupData LoadLookupRow(CustomField cust, string id);

        /// <summary>
        /// Writes one column of one lookup row. The column name and data are passed as text.
        /// </summary>
        void UpdateCustomFieldLookupRow(CustomField cust, string id, string column, string data);

        /// <summary>
        /// Loads a custom field lookup table for a defined lookup
        /// </summary>
        /// <param name="customField">The custom field definition</param>
        /// <param name="projectId">The project ID</param>
        /// <param name="term">The term that needs to be matched</param>
        /// <returns>The list of built data from the lookup table</returns>
        List<CustomFieldLookupData> LoadLookup(CustomField customField, int? projectId, string term, Int32 limit = 0, string selected = null, IssueDto issue = null, string parentValue = null);

        /// <summary>
        /// Loads a custom field lookup table for a defined lookup
        /// </summary>
        /// <param name="customField">The custom field definition</param>
        /// <param name="ids">The custom field lookup data Ids</param>
        /// <param name="selectedProjects">The List of Selected Project Ids</param>
        /// <param name="term">The Term to filter the result</param>
        /// <param name="limit">The Limit value for the filter</param>
        /// <param name="selected">The selected value.</param>
        /// <returns></returns>
        List<CustomFieldLookupData> LoadLookup(CustomField customField, System.Collections.Generic.List<int> ids, System.Collections.Generic.List<int> selectedProjects, string term = null, Int32 limit = 0, string selected = null);

        /// <summary>
        /// Updates an existing custom field and data if they exist
        /// </summary>
        /// <param name="customFieldData">The custom field data reference</param>
        /// <returns>The updated custom field data</returns>
        CustomFieldData Update(CustomFieldData customFieldData);

        /// <summary>
        /// Updates an existing attachment custom field and data if they exist
        /// </summary>
        /// <param name="customFieldData">The custom field data reference</param>
        /// <returns>The updated attachment custom field data</returns>
        AttachmentCustomFieldData Update(AttachmentCustomFieldData customFieldData);

        #endregion

        #region Helper Members

        /// <summary>
        /// Counts how many issue values use this field, which callers can check before removing or
        /// changing it.
        /// </summary>
        int CountFieldUsages(int customFieldId);

        /// <summary>
        /// Creates the custom field lookup table transparently instead of on first call
        /// </summary>
        /// <param name="cfeTableName">The lookup table name</param>
        /// <param name="cfeKeyColumnName">The lookup key column name</param>
        /// <param name="cfeValueColumnName">The lookup value column name</param>
        /// <param name="projectIdFilter">Support filtering result set by project id</param>
        /// <param name="cascadingLookupFieldName">Support cascading lookups</param>
        void CreateCustomFieldLookupTable(string cfeTableName, string cfeKeyColumnName, string cfeValueColumnName, bool projectIdFilter, string cascadingLookupFieldName);

        /// <summary>
        /// Delete a custom field lookup row
        /// </summary>
        /// <param name="cust">The custom field definition</param>
        /// <param name="id">The Id</param>
        void DeleteCustomFieldLookupRow(CustomField cust, string id);

        /// <summary>
        /// Delete a custom field data
        /// </summary>
        /// <param name="id">The Id</param>
        void DeleteCustomFieldData(int id);

        /// <summary>
        /// Reports whether the field's lookup key may still be edited.
        /// </summary>
        bool CanEditKeyField(CustomField customField);
        #endregion
    }
}
