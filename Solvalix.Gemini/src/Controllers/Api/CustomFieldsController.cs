/*
 * Exposes Web API endpoints for custom field definitions and their lookup rows. Any authorized
 * user can read fields, but every write, including lookup inserts, updates and deletes, requires a
 * global admin. Lookup actions fetch the field through CustomFieldManager and change rows through
 * GeminiContext.CustomFields. They then invalidate the custom field cache so that later reads do
 * not serve stale field data.
 */
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure.Api;
using System.Collections.Generic;
using System.Web.Http;
using OutputCacheAttribute = System.Web.Mvc.OutputCacheAttribute;
using ValidateInputAttribute = System.Web.Mvc.ValidateInputAttribute;

namespace Solvalix.Gemini.Controllers.Api
{
	[ExceptionHandling]
	[OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
	[ValidateInput(false)]
	public class CustomFieldsController : BaseApiController
	{
		// GET: api/CustomFields
		[AuthorizeApi]
		public List<CustomFieldDto> Get()
		{
			return CustomFieldManager.GetAll();
		}

		// GET: api/CustomFields/5
		[AuthorizeApi]
		public CustomFieldDto Get(int id)
		{
			var entity = CustomFieldManager.Get(id);

			if (entity == null)
			{
				NotifyNotFound("Not Found");
			}

			// For fields that do not use static data, list and combo fields get their lookup rows
			// loaded on each single-field read and attached to the returned entity. Other field
			// types, and fields using static data, keep whatever LookupData the manager supplied.
			if (!entity.Entity.UseStaticData)
			{
				if (entity.Entity.IsList || entity.Entity.IsCombo)
				{
					entity.Entity.LookupData = GeminiContext.CustomFields.LoadLookup(entity.Entity, null);
				}
			}

			return entity;
		}

		// POST: api/CustomFields
		[Transactionable]
		[AuthorizeApi]
		public CustomFieldDto Post(CustomField CustomField)
		{
			if (!CurrentUser.IsGlobalAdmin)
			{
				NotifyUnauthorized("Unauthorized");
			}

			return CustomFieldManager.Create(CustomField);
		}

		// PUT: api/CustomFields/5
		[AuthorizeApi]
		[Transactionable]
		public CustomFieldDto Put(CustomField CustomField)
		{
			if (!CurrentUser.IsGlobalAdmin)
			{
				NotifyUnauthorized("Unauthorized");
			}

			return CustomFieldManager.Update(CustomField);
		}

		// DELETE: api/CustomFields/5
		[Transactionable]
		[AuthorizeApi]
		public void Delete(int id)
		{
			var entity = CustomFieldManager.Get(id);

			if (!CurrentUser.IsGlobalAdmin)
			{
				NotifyUnauthorized("Unauthorized");
			}

			CustomFieldManager.Delete(id);
		}

		[AuthorizeApi]
		[Transactionable]
		public CustomFieldLookupDataId InsertLookup(CustomFieldLookupDataId data)
		{
			if (!CurrentUser.IsGlobalAdmin)
			{
				NotifyUnauthorized("Unauthorized");
			}

			// The field is resolved from CustomFieldId in the payload. The payload itself is
			// returned unchanged, not re-read from storage.
			var field = CustomFieldManager.Get(data.CustomFieldId);

			if (field == null)
			{
				NotifyNotFound("Not Found");
			}

			GeminiContext.CustomFields.InsertCustomFieldLookupRow(field.Entity, data.Key, data.ProjectId, data.Value, data.ParentKey);

			// The cache is invalidated only after the row write, so the next read rebuilds from
			// data that already includes the new row.
			Cache.CustomFields.Invalidate();

			return data;
		}

		[HttpPut]
		[Transactionable]
		[AuthorizeApi]
		public CustomFieldLookupDataId UpdateLookup(CustomFieldLookupDataId data)
		{
			if (!CurrentUser.IsGlobalAdmin)
			{
				NotifyUnauthorized("Unauthorized");
			}

			var field = CustomFieldManager.Get(data.CustomFieldId);

			if (field == null)
			{
				NotifyNotFound("Not Found");
			}

			// The column named by LookupTextField is always updated with Value. ParentKey is
			// written to CascadingLookupValueField only when CascadingParentField is positive. For
			// a field whose CascadingParentField is 0, any ParentKey sent is ignored.
			GeminiContext.CustomFields.UpdateCustomFieldLookupRow(field.Entity, data.Key, field.Entity.LookupTextField, data.Value);

			if (field.Entity.CascadingParentField > 0)
			{
				GeminiContext.CustomFields.UpdateCustomFieldLookupRow(field.Entity, data.Key, field.Entity.CascadingLookupValueField, data.ParentKey);
			}

			Cache.CustomFields.Invalidate();

			return data;
		}

		[HttpDelete]
		[AuthorizeApi]
		[Transactionable]
		public void DeleteLookup(int customFieldId, string rowId)
		{
			if (!CurrentUser.IsGlobalAdmin)
			{
				NotifyUnauthorized("Unauthorized");
			}

			var field = CustomFieldManager.Get(customFieldId);

			if (field == null)
			{
				NotifyNotFound("Not Found");
			}

			// rowId is the row's string key and is passed through as given.
			GeminiContext.CustomFields.DeleteCustomFieldLookupRow(field.Entity, rowId);

			Cache.CustomFields.Invalidate();
		}
	}
}
