/*
 * Declares the data-access contract for custom fields on top of the generic IRepository for
 * CustomField and UserContext. It covers reading an issue's field values, reading attachment-type
 * values, querying and editing lookup rows, and saving values. Reads come either eagerly as a List
 * or lazily as an IEnumerable. Overloads take a point in time or a batch of issue ids.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface ICustomFieldRepository : IRepository<CustomField, UserContext>
	{
		List<CustomFieldData> GetAllIssueCustomFields(int issueId);
		IEnumerable<CustomFieldData> GetAllIssueCustomFieldsLazy(int issueId);
		IEnumerable<CustomFieldData> GetAllIssueCustomFieldsLazy(int issueId, DateTime asOf);
		/// <summary>
		/// Batch form over many issue ids; unlike the single-issue overload, asOf is nullable here.
		/// </summary>
		IEnumerable<CustomFieldData> GetAllIssueCustomFieldsLazy(List<int> issueIds, DateTime? asOf);
		AttachmentCustomFieldData GetAttachmentCustomField(int customFieldId, int issueId);
		AttachmentCustomFieldData GetAttachmentCustomField(int customFieldDataId);
		List<CustomFieldLookupData> LoadLookup(CustomField customField, int? projectId);
		/// <summary>
		/// Callers may pass only the first three arguments: limit defaults to 0, and selected,
		/// issue and parentValue default to null.
		/// </summary>
		List<CustomFieldLookupData> LoadLookup(CustomField customField, int? projectId, string term, int limit = 0, string selected = null, IssueDto issue = null, string parentValue = null);
		List<CustomFieldLookupData> LoadLookup(CustomField customField, List<int> ids, List<int> selectedProjects, string term = null, int limit = 0, string selected = null);
		CustomFieldLookupData LoadLookupRow(CustomField cust, string id);
		CustomFieldData SaveOrUpdate(CustomFieldData customFieldData);
		/// <summary>
		/// Overload for attachment-type values; it returns the AttachmentCustomFieldData type
		/// rather than the base CustomFieldData.
		/// </summary>
		AttachmentCustomFieldData SaveOrUpdate(AttachmentCustomFieldData customFieldData);
		int CountFieldUsages(int customFieldId);
		void UpdateCustomFieldLookupRow(CustomField cust, string id, string column, string data);
		void InsertCustomFieldLookupRow(CustomField cust, string rowId, int? projectId, string description, string parentKey);
		void DeleteCustomFieldLookupRow(CustomField cust, string id);
		bool CanEditKeyField(CustomField customField);
		/// <summary>
		/// Takes the table name, its key and value column names, a project id filter flag and a
		/// cascading lookup field name.
		/// </summary>
		void CreateCustomFieldLookupTable(string cfeTableName, string cfeKeyColumnName, string cfeValueColumnName, bool projectIdFilter, string cascadingLookupFieldName);
		void DeleteCustomFieldData(int id);
	}
}
