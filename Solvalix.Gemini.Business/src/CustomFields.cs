/*
 * Wraps custom field definitions and their per-issue values on top of BaseBusiness with an
 * ICustomFieldRepository and the current UserContext. Get, GetLatest, GetAll, Create and Update
 * each pass the field they return through SetStaticLookupData. That step turns the multi-line
 * LookupStaticData text of a static-lookup field into LookupData entries, so callers get static
 * and table-backed lookups in the same shape. The other methods forward to the repository for
 * lookup loading, lookup row edits, per-issue custom field values and attachment values. The two
 * per-issue Update overloads first stamp Revised with the current UTC time.
 */
namespace Solvalix.Gemini.Business
{
    using Foundation.Business;
    using Commons;
    using Commons.Dto;
    using Commons.Entity;
    using Solvalix.Foundation.Commons;
    using Solvalix.Gemini.Contracts.Business;
    using Solvalix.Gemini.Contracts.Data;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Web;

    public class CustomFields : BaseBusiness<CustomField, ICustomFieldRepository, UserContext>, ICustomFields
    {
        public CustomFields(ICustomFieldRepository repository, UserContext userContext)
            : base(repository, userContext)
        {
        }

        /// <summary>
        /// Builds the in-memory lookup list of a static-lookup field from its stored text and
        /// leaves any other field unchanged. Each non-empty line becomes one CustomFieldLookupData,
        /// and the same trimmed line is passed as both its second and third constructor arguments.
        /// For a static lookup, LookupStaticData must be non-null, because Replace is called on it
        /// directly.
        /// </summary>
        private void SetStaticLookupData(CustomField customField)
        {
            if (customField.IsStaticLookup)
            {
                // Carriage returns are removed before splitting so that "\r\n" and "\n" line
                // endings give the same result. For example, "Low\r\nHigh\r\n" becomes
                // "Low\nHigh\n" and splits into "Low", "High" and "".
                var values = customField.LookupStaticData.Replace("\r", "").Split('\n');

                if (values != null && values.Length > 0)
                {
                    foreach (string val in values)
                    {
                        // Skips the empty strings that come from blank lines and from a trailing
                        // newline, such as the final "" in the example above.
                        if (!String.IsNullOrEmpty(val))
                        {
                            // Entries are appended to whatever LookupData already holds. TrimEnd
                            // removes trailing spaces or tabs that are left on a line.
                            customField.LookupData.Add(new CustomFieldLookupData(null, val.TrimEnd(), val.TrimEnd(), null));
                        }
                    }
                }
            }
        }

        public override CustomField Get(int id)
        {
            var field = base.Get(id);

            // No field exists for the id, so null is returned without any lookup expansion.
            if (field == null)
                return null;

            SetStaticLookupData(field);

            return field;
        }

        public override List<CustomField> GetLatest(int max)
        {
            var fields = base.GetLatest(max);

            // Each returned field is expanded in the same way as in Get, so static lookup entries
            // are present on every item in the list.
            foreach(var field in fields)
            {
                SetStaticLookupData(field);
            }
            
            return fields;
        }


        public override List<CustomField> GetAll()
        {
            // GetAll expands every field just as GetLatest does, so list callers never see an
            // empty LookupData for a static lookup that has text.
            var fields = base.GetAll();

            foreach (var field in fields)
            {
                SetStaticLookupData(field);
            }

            return fields;
        }

        public List<CustomFieldLookupData> LoadLookup(CustomField customField, int? projectId)
        {
            // Loading a table-backed lookup is left to the repository, optionally scoped to one
            // project. Static entries are built by SetStaticLookupData instead.
            return Repository.LoadLookup(customField, projectId);
        }

        ///Used to load lookup values and filter by search term
        public List<CustomFieldLookupData> LoadLookup(CustomField customField, int? projectId, string term, int limit = 0, string selected = null, Commons.Dto.IssueDto issue = null, string parentValue = null)
        {
            // Every filter argument is passed through unchanged. A limit of 0 and null for
            // selected, issue and parentValue are the defaults that callers may omit.
            return Repository.LoadLookup(customField, projectId, term, limit, selected, issue, parentValue);
        }

        public List<CustomFieldLookupData> LoadLookup(CustomField customField, List<int> ids, List<int> selectedProjects, string term = null, int limit = 0, string selected = null)
        {
            // This variant takes lists of ids and selected projects in place of a single project
            // id, and forwards them together with the optional term, limit and selected value.
            return Repository.LoadLookup(customField, ids, selectedProjects, term, limit, selected);
        }

        public CustomFieldLookupData LoadLookupRow(CustomField cust, string id)
        {
            // Fetches a single lookup row by its string id through the repository.
            return Repository.LoadLookupRow(cust, id);
        }

        public override CustomField Create(CustomField entity)
        {
            // The expansion runs on the entity that base.Create returns, so the caller sees
            // LookupData built from the saved LookupStaticData text.
            var cf = base.Create(entity);
            SetStaticLookupData(cf);
            return cf;
        }

        public override CustomField Update(CustomField entity)
        {
            // Update follows the same pattern as Create, expanding the lookup entries on the
            // entity returned after saving.
            var cf = base.Update(entity);
            SetStaticLookupData(cf);
            return cf;
        }

        #region Custom Field Data

        public List<CustomFieldData> GetAllIssueCustomFields(int issueId)
        {
            // Per-issue custom field values for one issue, returned as a fully built list.
            return Repository.GetAllIssueCustomFields(issueId);
        }

        public IEnumerable<CustomFieldData> GetAllIssueCustomFieldsLazy(int issueId)
        {
            // The lazy overloads return the repository's IEnumerable without building a list here.
            // One reads the current values, one reads values as of a given time, and one reads
            // several issues at once with an optional time.
            return Repository.GetAllIssueCustomFieldsLazy(issueId);
        }

        public IEnumerable<CustomFieldData> GetAllIssueCustomFieldsLazy(int issueId, DateTime asOf)
        {
            return Repository.GetAllIssueCustomFieldsLazy(issueId, asOf);
        }

        public IEnumerable<CustomFieldData> GetAllIssueCustomFieldsLazy(List<int> issueIds, DateTime? asOf)
        {
            return Repository.GetAllIssueCustomFieldsLazy(issueIds, asOf);
        }

        public AttachmentCustomFieldData GetAttachmentCustomField(int customFieldId, int issueId)
        {
            // An attachment-type custom field value can be looked up either by the field id and
            // issue id, or by the id of the value row itself.
            return Repository.GetAttachmentCustomField(customFieldId, issueId);
        }

        public AttachmentCustomFieldData GetAttachmentCustomField(int customFieldDataId)
        {
            return Repository.GetAttachmentCustomField(customFieldDataId);
        }

        public CustomFieldData Update(CustomFieldData customFieldData)
        {
            // Revised is overwritten with the current UTC time before saving, so the stored
            // revision time always reflects this save and not any value the caller set.
            customFieldData.Revised = DateTime.UtcNow;
            return Repository.SaveOrUpdate(customFieldData);
        }

        public AttachmentCustomFieldData Update(AttachmentCustomFieldData customFieldData)
        {
            // Uses the same UTC revision stamp as the CustomFieldData overload, but keeps the
            // AttachmentCustomFieldData type for the result.
            customFieldData.Revised = DateTime.UtcNow;
            return Repository.SaveOrUpdate(customFieldData);
        }

        #endregion Custom Field Data

        #region Lookups

        public int CountFieldUsages(int customFieldId)
        {
            // Returns the count the repository reports for uses of this custom field id.
            return Repository.CountFieldUsages(customFieldId);
        }

        public void UpdateCustomFieldLookupRow(CustomField cust, string id, string column, string data)
        {
            // Lookup row edits address a row by its string id and a column name, and the
            // repository applies them to the field's lookup source.
            Repository.UpdateCustomFieldLookupRow(cust, id, column, data);
        }

        public void InsertCustomFieldLookupRow(CustomField cust, string rowId, int? projectId, string description, string parentKey)
        {
            // A new row carries a row id, an optional project id, a description and a parent key,
            // all forwarded as given.
            Repository.InsertCustomFieldLookupRow(cust, rowId, projectId, description, parentKey);
        }

        public void DeleteCustomFieldLookupRow(CustomField cust, string id)
        {
            Repository.DeleteCustomFieldLookupRow(cust, id);
        }

        public bool CanEditKeyField(CustomField customField)
        {
            // The repository decides whether the key field of this custom field may be edited.
            return Repository.CanEditKeyField(customField);
        }

        public void CreateCustomFieldLookupTable(string cfeTableName, string cfeKeyColumnName, string cfeValueColumnName, bool projectIdFilter, string cascadingLookupFieldName)
        {
            // Table, key column and value column names are forwarded as strings, along with a flag
            // for project filtering and the name of a cascading lookup field.
            Repository.CreateCustomFieldLookupTable(cfeTableName, cfeKeyColumnName, cfeValueColumnName, projectIdFilter, cascadingLookupFieldName);
        }

        public void DeleteCustomFieldData(int id)
        {
            // Deletes one custom field value row by its id.
            Repository.DeleteCustomFieldData(id);
        }
        #endregion Lookups


    }
}
