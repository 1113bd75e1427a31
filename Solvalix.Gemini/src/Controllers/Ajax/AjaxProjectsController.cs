/*
 * Serves the Ajax requests behind a project's document library, inline item editing, lookup
 * autocompletes, the project settings screens (components, versions, default values, templated
 * content, custom-field lookups), item permissions and the new-project wizard. Most settings
 * actions follow one order: set UserContext.Project from the projectId argument, check a role
 * against CurrentProject, call a manager, render a partial view to a string and wrap it in a
 * JsonResponse. Components and versions share the same drag-and-drop resequencing algorithm and
 * the same reflection-based SetValue/GetValue pair for in-place property edits. Create, update and
 * save calls on the settings side are followed by cache invalidation where the code shows it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Grid;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Models.Admin;

namespace Solvalix.Gemini.Controllers.Ajax
{
	/// <summary>
	/// Request validation is switched off, so posted form values that contain markup reach the
	/// actions unchanged. Responses are never output-cached, and session state is read-only for
	/// every action here.
	/// </summary>
	[ValidateInput(false)]
	[OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
	[SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
	public class AjaxProjectsController : BaseAjaxController
	{
		/// <summary>
		/// Holds no state between actions: each action that uses it assigns a new ComponentManager
		/// before its first use.
		/// </summary>
		ComponentManager _components;
		/// <summary>
		/// Like _components, reassigned to a new VersionManager at the start of each version action
		/// that uses it.
		/// </summary>
		VersionManager _versions;

		/// <summary>
		/// Returns every folder of the current project, each wrapped as a FolderItem and serialized
		/// to JSON with a "text/json" content type.
		/// </summary>
		public ActionResult LoadTree()
		{
			var documents = ProjectDocumentManager.GetFolders(CurrentProject.Entity.Id);

			var folders = documents.Select(document =>
			{
				return new FolderItem(document);

			}).ToList();

			return Content(folders.ToJson(), "text/json");
		}

		/// <summary>
		/// Creates or renames a folder for project admins and returns the resulting document DTO.
		/// </summary>
		public ActionResult Rename(int key, string name, int? parent)
		{
			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.Admin))
			{
				return JsonNoPermissions();
			}

			ProjectDocumentDto document;

			// A key of -1 creates a new folder under parent. Any other key must name an existing
			// document, because the result of Get is dereferenced without a null check.
			if (key == -1)
			{
				var entity = new ProjectDocument
				{
					Name = name,
					IsFolder = true,
					ParentDocumentId = parent,
					ProjectId = CurrentProject.Entity.Id,
				};

				document = ProjectDocumentManager.Create(entity);
			}
			else
			{
				document = ProjectDocumentManager.Get(key);

				document.Entity.Name = name;

				ProjectDocumentManager.Update(document.Entity);
			}

			return JsonSuccess(document, "");
		}

		/// <summary>
		/// Deletes a document or folder by id for project admins.
		/// </summary>
		public ActionResult Delete(int key)
		{
			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.Admin))
			{
				return JsonNoPermissions();
			}

			var document = ProjectDocumentManager.Get(key);

			// A missing document and one from another project get the same no-permissions reply,
			// so the caller cannot tell them apart.
			if (document == null || document.Entity.ProjectId != CurrentProject.Entity.Id)
			{
				return JsonNoPermissions();
			}

			ProjectDocumentManager.Delete(key);

			return JsonSuccess(null, "");
		}

		/// <summary>
		/// Returns an HTML table listing the files in folder key, for users who can see the
		/// Documents area.
		/// </summary>
		public ActionResult GetFolderContents(int key)
		{
			var readOnly = false;

			if (!CanSeeProjectArea(AreaVisibility.Documents))
			{
				return JsonNoPermissions();
			}

			// Subfolders are filtered out here, so only files appear in the table.
			var documents = ProjectDocumentManager.GetDocuments(CurrentProject.Entity.Id, key, LoadPattern.None).Where(d => !d.Entity.IsFolder).ToList();

			// Non-admins get read-only mode, which removes the delete column further down.
			readOnly = !PermissionsManager.IsInRole(CurrentProject.Entity, Roles.Admin);

			// The grid renders without header cells, and each row carries a data-id attribute with
			// the document id for client-side actions. When there are no files, the localized
			// NoData text is shown instead.
			var model = new Grid<ProjectDocumentDto>(documents, new ViewContext()).RenderHeaders(false)
				.Attributes(style => "width:100%", @class => "cs-template", id => "documents")
				.HeaderRowAttributes(new Dictionary<string, object> { { "class", "align-left cs-header" } })
				.RowAttributes(@file => new Dictionary<string, object>
				{
					{ "data-id", @file.Item.Entity.Id }
				})
					.Columns(col =>
					{

						// The file-name and delete cells are rendered from Razor partials via
						// RenderPartialViewToString. The other columns bind entity properties
						// directly.
						col.Custom(x => RenderPartialViewToString(this, "~/Views/Projects/_DocumentListFileIcon.cshtml", x)).Attributes(@class => "cs-filename no-wrap no-width").Named(ResourceKeys.FileName);
						col.For(x => x.Entity.Description).Attributes(@class => "cs-title").Named(ResourceKeys.Description);
						col.For(x => x.Entity.FileSize).Attributes(@class => "cs-filesize no-wrap no-width").Named(ResourceKeys.FileSize);

						col.For(x => x.Entity.Created).Attributes(@class => "cs-filecreated no-wrap no-width").Named(ResourceKeys.Created);

						if (!readOnly)
						{
							col.Custom(x => RenderPartialViewToString(this, "~/Views/Projects/_DocumentListDelete.cshtml", x)).Attributes(@class => "cs-icons  no-wrap no-width").Named("");
						}

					}).Empty(GetResource(ResourceKeys.NoData));

			// The grid is returned as raw HTML, not JSON.
			return Content(model.ToHtmlString());
		}

		/// <summary>
		/// Accepts an upload in one of two shapes: a multipart form with a file part, or a raw
		/// request body whose file name arrives in qqfile. With documentId set, it replaces that
		/// document's content; otherwise it creates a new document in folderId.
		/// </summary>
		public ActionResult UploadFile(int? folderId, string qqfile, int? documentId)
		{
			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.Admin))
			{
				return JsonNoPermissions();
			}

			ProjectDocument file = null;

			if (documentId.HasValue)
			{
				file = ProjectDocumentManager.Get(documentId.Value).Entity;
			}
			else
			{
				file = new ProjectDocument();
			}

			// The raw request value is tested, not the qqfile parameter, because the parameter is
			// overwritten in this branch. The multipart path runs only when no qqfile value was
			// sent and at least one file part exists.
			if (string.IsNullOrEmpty(Request["qqfile"]) && Request.Files != null && Request.Files.Count > 0)
			{
				// The name, size and content type come from the first posted file. Any further
				// file parts are ignored.
				qqfile = Request.Files[0].FileName;

				file.Name = qqfile;
				file.ProjectId = CurrentProject.Entity.Id;
				file.ContentLength = (int)Request.Files[0].InputStream.Length;
				file.ContentType = Request.Files[0].ContentType;

				var data = new byte[file.ContentLength];
				Request.Files[0].InputStream.Read(data, 0, file.ContentLength);

				file.Data = data;
			}
			else
			{
				// The raw-body path has no part headers, so the content type is looked up from the
				// extension of qqfile.
				file.ProjectId = CurrentProject.Entity.Id;
				file.ContentLength = (int)Request.InputStream.Length;
				file.ContentType = ContentHelper.GetFileContentType(Solvalix.Foundation.Utility.Helpers.FileHelper.GetFileExtension(qqfile));
				file.Name = qqfile;

				var data = new byte[file.ContentLength];
				Request.InputStream.Read(data, 0, file.ContentLength);

				file.Data = data;
			}

			// This check runs after the body has been read, so a nameless upload is rejected
			// without being saved.
			if (string.IsNullOrEmpty(qqfile))
			{
				return JsonError();
			}

			if (documentId.HasValue)
			{
				ProjectDocumentManager.Update(file);
			}
			else
			{
				// For new documents folderId must be supplied. Reading .Value on an empty int?
				// throws InvalidOperationException.
				var folder = ProjectDocumentManager.Get(folderId.Value);

				file.ParentDocumentId = folder.Entity.Id;

				ProjectDocumentManager.Create(file);
			}

			// The reply returns the saved document id and its parent folder id so the client can
			// place the file.
			return Json(new { success = true, documentId = file.Id, folderId = file.ParentDocumentId }, "text/html");
		}

		/// <summary>
		/// Deletes a file for project admins. Unlike DeleteFolder, it does not check IsFolder.
		/// </summary>
		public ActionResult DeleteDocument(int documentId)
		{
			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.Admin))
			{
				return JsonNoPermissions();
			}

			var file = ProjectDocumentManager.Get(documentId);

			// A missing document and one from another project both fall through to the "Unable to
			// find file" error.
			if (file != null && file.Entity.ProjectId == CurrentProject.Entity.Id)
			{
				ProjectDocumentManager.Delete(documentId);

				return JsonSuccess(new { documentId = documentId }, "");
			}

			return JsonError("Unable to find file");
		}

		/// <summary>
		/// Deletes a folder for project admins after confirming that it belongs to the current
		/// project.
		/// </summary>
		public ActionResult DeleteFolder(int folderId)
		{
			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.Admin))
			{
				return JsonNoPermissions();
			}

			var folder = ProjectDocumentManager.Get(folderId);

			if (folder != null && folder.Entity.ProjectId == CurrentProject.Entity.Id)
			{
				// A non-folder id throws ValidationException instead of returning a JSON error, so
				// the caller sees a failed request.
				if (!folder.Entity.IsFolder)
				{
					throw new ValidationException("Not a folder");
				}

				ProjectDocumentManager.Delete(folderId);

				return JsonSuccess(new { folderId = folderId }, "");
			}

			return JsonError("Unable to find folder");
		}

		/// <summary>
		/// Streams a stored document to users who can see the Documents area.
		/// </summary>
		public ActionResult Download(int fileId)
		{
			if (!CanSeeProjectArea(AreaVisibility.Documents))
			{
				return JsonNoPermissions();
			}

			// This reads through GeminiContext.ProjectDocuments directly, not through
			// ProjectDocumentManager, and gets the entity itself.
			var file = GeminiContext.ProjectDocuments.Get(fileId);

			// An unknown, unsaved or foreign document redirects to the site root instead of
			// returning an error.
			if (file == null || file.IsNew || file.ProjectId != CurrentProject.Entity.Id)
			{
				return Redirect("~/");
			}

			// An empty stored type falls back to the generic binary type so the browser still
			// receives a download. Passing file.Name makes MVC send it as an attachment under that
			// name.
			if (file.ContentType.IsEmpty())
			{
				file.ContentType = "application/octet-stream";
			}

			return File(file.Data, file.ContentType, file.Name);
		}

		/// <summary>
		/// Updates a document's description. The caller needs both Documents-area visibility and
		/// the Admin role.
		/// </summary>
		public ActionResult SaveDescription(int fileId, string description)
		{
			if (!CanSeeProjectArea(AreaVisibility.Documents) || !PermissionsManager.IsInRole(CurrentProject.Entity, Roles.Admin))
			{
				return JsonNoPermissions();
			}

			var file = GeminiContext.ProjectDocuments.Get(fileId);

			if (file == null || file.IsNew)
			{
				return Redirect("~/");
			}

			// The transaction is opened before the entity is changed and saved.
			BeginTransaction();

			file.Description = description;

            // A separate ProjectDocumentManager is built here over the application-wide cache and
            // the current context for this single update.
            var projectDocumentManager = new ProjectDocumentManager(GeminiApp.Cache(), UserContext, GeminiContext);

            projectDocumentManager.Update(file);

			return JsonSuccess();
		}

		/// <summary>
		/// Renders the editor for a single field of an item, for in-place editing.
		/// </summary>
		public ActionResult GetInlineEditProperty(ProjectTemplatePageType viewType)
		{
			var manager = GetManagerForView(viewType);

			var propertyId = Request.Form["property"];

			if (propertyId.IsEmpty())
			{
				return JsonError();
			}

			// A "vcf_" prefix is rewritten to "cf_", so both forms resolve to the same custom
			// field id in the lookups below.
			if (propertyId.StartsWith("vcf_", StringComparison.InvariantCultureIgnoreCase))
			{
				propertyId = propertyId.Replace("vcf_", "cf_");
			}

			// The edit form is built in inline mode, narrowed to propertyId, for the item whose id
			// is posted as "id".
			var form = manager.GetEditFields(this, viewType, Request.Form["id"].ToInt(), Request, true, false, propertyId);

			if (form == null || form.PermissionDenied)
			{
				return JsonNoPermissions();
			}

			// propertyId may list several ids separated by commas. Split always yields at least
			// one entry, so the loop below always runs.
			var properties = propertyId.Split(',');

			Pair<string, BaseFieldModel> property = new Pair<string, BaseFieldModel>();

			var isCustomFieldProperty = propertyId.StartsWith("cf_", StringComparison.InvariantCultureIgnoreCase);

			CustomFieldDto customField = null;

			foreach (var p in properties)
			{
				var propId = p;
				// When the whole list starts with "cf_", bare entries get the prefix. For example,
				// "cf_12,13" is tried as "cf_12" and then "cf_13".
				if (propertyId.StartsWith("cf_", StringComparison.InvariantCultureIgnoreCase) && !propId.StartsWith("cf_", StringComparison.InvariantCultureIgnoreCase))
				{
					propId = "cf_" + propId;
				}
				// Only the first entry's custom field is loaded. Its translated label is the
				// fallback key for every entry in the list.
				if (isCustomFieldProperty && customField == null)
				{
					customField = CustomFieldManager.Get(propId.Replace("cf_", string.Empty).ToInt());
				}

				// The field is matched by id first. If that fails, it is matched by its form key
				// against the custom field label, ignoring case. The first entry that matches ends
				// the loop.
				property = form.Fields.Find(x => x.Value.Id == propId);

				if (property == null && customField != null)
				{
					property = form.Fields.Find(x => String.Compare(x.Key, customField.TranslatedLabel, StringComparison.InvariantCultureIgnoreCase) == 0);
				}

				if (property != null)
				{
					break;
				}
			}

			if (property != null)
			{
				// The reply carries the rendered editor, the requested property id after any
				// prefix rewrite, the field title and the current item's key.
				return Json(new JsonResponse { Success = true, Message = "", Result = new { View = RenderPartialViewToString(this, property.Value.TemplateFile, property.Value), Property = propertyId, Title = property.Value.Title, Id = CurrentIssue.IssueKey } });
			}

			return JsonError();
		}

		/// <summary>
		/// Saves one in-place field edit and returns the re-rendered display plus the item's page
		/// URL.
		/// </summary>
		public ActionResult SaveInlineEditProperty(ProjectTemplatePageType viewType)
		{
			if (GeminiApp.GeminiLicense.InvalidInstance)
			{
				return JsonNoPermissions();
			}

			// The item id is read from "itemid" and passed by ref, so SaveEdits can hand back a
			// different id. The rest of this method uses whatever id it returns.
			int id = Request.Form["itemid"].ToInt();

			var manager = GetManagerForView(viewType);

			// The transaction starts before SaveEdits, so all of the save runs inside it.
			BeginTransaction();

			try
			{
				var inlineResponse = manager.SaveEdits(this, viewType, ref id, Request, true);

				if (inlineResponse.PermissionDenied)
				{
					return JsonNoPermissions();
				}

				var item = IssueManager.Get(id);

				// The URL is built from CurrentCard. InlineEditSave builds the same URL from
				// UserContext.Card.
				var url = NavigationHelper.GetIssuePageUrl(item, CurrentCard.Id, UserContext.Url);

				var result = new
				{
					success = true,
					result = new
					{
						view = RenderPartialViewToString(this, inlineResponse.View, inlineResponse.Model),
						status = inlineResponse.Extra,
						itemId = id,
						url = url
					}
				};

				var json = result.ToJson().Replace("<", "\\u003c").Replace(">", "\\u003e").Replace("&", "\\u0026");

				// The content type is text/html when files were posted and application/json
				// otherwise.
				return Content(json, Request.Files.Count == 0 ? "application/json" : "text/html");
			}
			catch (OperationCanceledException e)
			{
				return JsonError(e.Message);
			}
		}

		/// <summary>
		/// Returns the full tabular edit form for an item as a partial view, not as JSON.
		/// </summary>
		public ActionResult InlineEdit(ProjectTemplatePageType viewType, bool includeProjectsField = false)
		{
			var manager = GetManagerForView(viewType);

			var filter = GetFilter();

			var projectsIn = filter.ProjectsIn;

			// When the current filter names projects, the first one becomes the context project
			// before the form is built.
			if (projectsIn.Count > 0)
			{
				UserContext.Project = ProjectManager.Get(projectsIn[0]);
			}

			var form = manager.GetEditFields(this, viewType, Request.Form["id"].ToInt(), Request, false, includeProjectsField);

			if (form.PermissionDenied)
			{
				return JsonNoPermissions();
			}

			// The form posts back to InlineEditSave's route, with the view type as an integer. For
			// a container URL of "/app/" and a view type of 3, the path is
			// "/app/item/edit/save?viewtype=3".
			form.Path = string.Format("{0}item/edit/save?viewtype={1}", GetContainerUrl(), (int)viewType);

			return PartialView("~/views/shared/editortemplates/TabularForm.cshtml", form);
		}

		/// <summary>
		/// Saves the full edit form. It differs from SaveInlineEditProperty in four ways: the id
		/// comes from "id", SaveEdits runs in non-inline mode, itemId is wrapped as an object, and
		/// the reply is always text/html.
		/// </summary>
		public ActionResult InlineEditSave(ProjectTemplatePageType viewType)
		{
			if (GeminiApp.GeminiLicense.InvalidInstance)
			{
				return JsonNoPermissions();
			}

			BeginTransaction();

			var manager = GetManagerForView(viewType);

			var id = Request.Form["id"].ToInt();

			try
			{
				var inlineResponse = manager.SaveEdits(this, viewType, ref id, Request, false);

				if (inlineResponse.PermissionDenied)
				{
					return JsonNoPermissions();
				}

				var item = IssueManager.Get(id);

				var url = NavigationHelper.GetIssuePageUrl(item, UserContext.Card.Id, UserContext.Url);

				var result = new JsonResponse
				{
					Success = true,
					Result = new
					{
						view = RenderPartialViewToString(this, inlineResponse.View, inlineResponse.Model),
						status = inlineResponse.Extra,
						itemId = new { id = id },
						url = url
					}
				};

				var json = result.ToJson().Replace("<", "\\u003c").Replace(">", "\\u003e").Replace("&", "\\u0026");

				return Content(json, "text/html");
			}
			catch (OperationCanceledException e)
			{
				return JsonError(e.Message);
			}
		}

		/// <summary>
		/// Serves autocomplete values for field pickers, matching on term.
		/// </summary>
		public ActionResult GetCustomFieldValue(string term, string cf, string parentValue)
		{
			var customFieldId = Solvalix.Gemini.Infrastructure.Helpers.IssueFieldsHelper.GetChosenCustomFieldDetails(cf);

			var data = new List<ListItem>();

			// A result of 0 from GetChosenCustomFieldDetails means cf is not a custom field. The
			// reply then depends on cf's prefix, and a prefix matching none of these returns an
			// empty list.
			if (customFieldId == 0)
			{
				// The ReportedBy prefix uses the default StartsWith, which is case-sensitive. The
				// other prefixes ignore case.
				if ((cf.StartsWith(ItemAttributeVisibility.ReportedBy.ToString()) || cf.StartsWith("pgpicker", StringComparison.InvariantCultureIgnoreCase) 
					|| cf.StartsWith("projectlead", StringComparison.InvariantCultureIgnoreCase) || cf.Equals("Users_chosen", StringComparison.InvariantCultureIgnoreCase)))
				{
					// Picks active cached users, other than id -2, whose full name contains term
					// ignoring case, capped at the first 100 in cache order.
					var users = UserManager.Convert(Cache.Users.FindAll(u => u.Active && u.Id != -2 && u.Fullname.Contains(term, StringComparison.InvariantCultureIgnoreCase)).ToList().Take(100).ToList());
					
					data.AddRange(UserManager.ToListItem(users, new List<int>()));
				}
				else if (cf.StartsWith("adgroups", StringComparison.InvariantCultureIgnoreCase))
				{
					var adGroupManager = new ActiveDirectoryGroupManager(IssueManager);

					var adGroups = adGroupManager.GetAll();

					if (adGroups.Count > 0)
					{
						adGroups.FindAll(s => s.Name.Contains(term, StringComparison.InvariantCultureIgnoreCase)).Take(100).ToList().ForEach(c =>
						{
							// A group id of 0 is sent as an empty ItemId. Like users, groups are
							// capped at 100.
							data.Add(new ListItem { ItemId = c.Id == 0 ? string.Empty : c.Id.ToString(), ItemText = c.Name, ItemLabel = c.Name, IsSelected = false });
						});
					}
				}
				return JsonSuccess(data, "");
			}

			// Custom-field lookups are limited to 100 results. When the current project id is 0,
			// no project id is passed.
			var data2 = CustomFieldManager.GetCustomFieldLookUp(customFieldId, CurrentProject.Entity.Id == 0 ? (int?)null : CurrentProject.Entity.Id, term, 100, CurrentIssue, parentValue);

			data.AddRange(data2);

			return JsonSuccess(data, "");
		}

		/// <summary>
		/// Serves autocomplete values for filter fields. The filter argument is a serialized filter
		/// and is parsed again on each request.
		/// </summary>
		public ActionResult GetFilterCustomFieldValue(string term, string cf, string selected, string filter)
		{
			var source = string.Empty;

			var customfield = Solvalix.Gemini.Infrastructure.Helpers.IssueFieldsHelper.GetCustomFieldDetails(cf, out source);

			// The details string from GetCustomFieldDetails is split into custom field ids. The
			// source out-value is not used afterwards.
			var id = customfield.SplitEntries();

			var data = new List<ListItem>();

			// With no ids, cf is treated as a system field. Only ReportedBy and Watchers return
			// users, and any other field gets an empty list.
			if (id.Count == 0)
			{
				if (cf.StartsWith(ItemAttributeVisibility.ReportedBy.ToString()))
				{
					var newFilter = ItemFilterManager.TransformFilter(IssueFilterHelper.GetFilter(filter, UserContext));

					data.AddRange(ItemFilterManager.GetUsers(newFilter, newFilter.ReportedBy, true, term));
				}
				else if (cf.StartsWith(ItemAttributeVisibility.Watchers.ToString()))
				{
					var newFilter = ItemFilterManager.TransformFilter(IssueFilterHelper.GetFilter(filter, UserContext));

					data.AddRange(ItemFilterManager.GetUsers(newFilter, newFilter.Watchers, true, term));
				}

				return JsonSuccess(data, "");
			}

			// Only the first id selects the custom field, but GetCustomFields receives the whole
			// id list.
			var customField = CustomFieldManager.Get(id[0]);

			if (customField == null)
			{
				return JsonSuccess(data, "");
			}

			var newFilte = ItemFilterManager.TransformFilter(IssueFilterHelper.GetFilter(filter, UserContext));

			var data2 = ItemFilterManager.GetCustomFields(id, customField, newFilte, term);

			data.AddRange(data2);

			return JsonSuccess(data, "");
		}

		/// <summary>
		/// Opens the project settings dialog for one project the user can administer.
		/// </summary>
		public ActionResult Settings(int? projectId)
		{
			var projects = ProjectManager.GetActive();

			// Only active projects where the user holds at least one of the components, versions
			// or defaults admin roles are kept.
			projects = projects.FindAll(p => PermissionsManager.IsInRole(p.Entity, Roles.ProjectComponentsAdmin) || PermissionsManager.IsInRole(p.Entity, Roles.ProjectVersionsAdmin) || PermissionsManager.IsInRole(p.Entity, Roles.ProjectDefaultsAdmin));

			if (projects.Count == 0)
			{
				return JsonNoPermissions();
			}

			ProjectDto project = null;

			// The project is chosen in this order: the requested projectId if it is in the allowed
			// list, then the first project of the current filter if it is allowed, then the first
			// allowed project.
			if (projectId.GetValueOrDefault() > 0)
			{
				project = projects.Find(p => p.Entity.Id == projectId.Value);
			}

			if (project == null)
			{
				var filteredProjects = GetFilteredProjects();

				if (filteredProjects != null && filteredProjects.Count > 0)
				{
					project = projects.Find(p => p.Entity.Id == filteredProjects[0]);
				}
			}

			if (project == null)
			{
				project = projects[0];
			}

			var componentsAdmin = PermissionsManager.IsInRole(project.Entity, Roles.ProjectComponentsAdmin);
			var versionsAdmin = PermissionsManager.IsInRole(project.Entity, Roles.ProjectVersionsAdmin);
			var defaultsAdmin = PermissionsManager.IsInRole(project.Entity, Roles.ProjectDefaultsAdmin);

			if (!componentsAdmin && !versionsAdmin && !defaultsAdmin)
			{
				return GoAway();
			}

			// The chosen project becomes the context project for the partial view and the audit
			// entry below.
			UserContext.Project = project;

			var model = new ProjectSettingsModel();
			model.Projects = projects;
			model.CanManageComponents = componentsAdmin;
			model.CanManageVersions = versionsAdmin;
			model.CanManageDefaults = defaultsAdmin;

			var cfs = CustomFieldManager.GetByProject(project.Entity.Id);

			// The flag is set when any of the project's custom fields has ProjectIdFilter set
			// without UseStaticData.
			model.HasCustomFieldDataPerProject = cfs.Any(cf => cf.Entity.ProjectIdFilter && !cf.Entity.UseStaticData);

			model.CanPinPage = false;

			model.ProjectId = project.Entity.Id;

			LogProjectAudit(AreaVisibility.Project, UserAction.Edit);

			return Json(new JsonResponse { Success = true, Message = "", Result = new { View = RenderPartialViewToString(this, "~/Views/Projects/_Settings.cshtml", model) } });
		}

		/// <summary>
		/// Renders the component list and tree for a project, for component admins.
		/// </summary>
		public ActionResult SettingsComponent(int projectId)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectComponentsAdmin))
			{
				return JsonNoPermissions();
			}

			_components = new ComponentManager(Cache, UserContext, GeminiContext);

			var model = new ProjectSettingsComponentModel();

			model.Components = _components.GetProjectsComponents(projectId, false);
			model.ProjectId = projectId;

			model.Tree = ComponentsHelper.GetComponentTree(model.Components);

			return Json(new JsonResponse { Success = true, Message = "", Result = new { View = RenderPartialViewToString(this, "~/Views/Projects/SettingsComponent.cshtml", model) } });
		}

		/// <summary>
		/// Returns one component property as a plain string for the in-place editor.
		/// </summary>
		public string GetComponentProperty(int projectId, int id, string property)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectComponentsAdmin))
			{
				return "No Permissions";
			}

			_components = new ComponentManager(Cache, UserContext, GeminiContext);

			var component = _components.Get(id);

			if (string.Compare(property, "ReadOnly", true) == 0)
			{
				// Booleans are returned as .NET text, "True" or "False".
				return component.Entity.ReadOnly.ToString();
			}

			// For ParentId, the reply is a single-quoted object literal listing the eligible
			// parents, plus the empty entry and the current parent. For example, components 3
			// "Web" and 8 "Admin's UI" with parent 3 give {'3':'Web','8':'Admin\'s UI','selected':
			// '3'}. With no parent, selected is '0'.
			if (string.Compare(property, "ParentId", true) == 0)
			{
				var components = ComponentsHelper.GetEligibleParentComponents(_components.GetProjectsComponents(projectId, false), component);

				components = ComponentsHelper.AddEmptyComponent(components, ResourceKeys.None);

				var sb = new StringBuilder("{");

				foreach (var cmp in components)
				{
					sb.AppendFormat("'{0}':'{1}',", cmp.Entity.Id, cmp.Entity.Name.Replace("'", "\\'"));
				}

				// The doubled brace in the format string writes the literal closing brace.
				sb.AppendFormat("'selected': '{0}'}}", (component.Entity.ParentId.HasValue ? component.Entity.ParentId.Value : 0));

				return sb.ToString();
			}
			return GetValue(component.Entity, property);
		}

		/// <summary>
		/// Applies one property edit to a component and returns the text to display in its place.
		/// </summary>
		public string SetComponentProperty(int projectId, int id, string property, string value)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectComponentsAdmin))
			{
				return "No Permissions";
			}

			_components = new ComponentManager(Cache, UserContext, GeminiContext);

			var component = _components.Get(id);

			// A component from another project is refused, even when the caller administers
			// projectId.
			if (component == null || component.Entity.ProjectId != projectId)
			{
				return "No Permissions";
			}

			// SetValue converts the posted string by the property's type. For ParentId, the "0"
			// sent for the None entry becomes null, which clears the parent.
			SetValue(component.Entity, property, value);

			// The value from Update is used for the display text, so the parent name reflects the
			// saved state.
			component = _components.Update(component.Entity);

			// ReadOnly shows as blank when false and as the localized Yes when true. ParentId
			// shows as the parent's name or as blank.
			if (string.Compare(property, "ReadOnly", true) == 0)
			{
				if (!component.Entity.ReadOnly)
				{
					return string.Empty;
				}
				return GetResource(ResourceKeys.Yes);
			}
			else if (string.Compare(property, "ParentId", true) == 0)
			{
				if (!component.Entity.ParentId.HasValue)
				{
					return string.Empty;
				}
				return component.ParentComponentName;
			}
			else
			{
				return GetValue(component.Entity, property);
			}
		}

		public ActionResult AddComponent(int projectId)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectComponentsAdmin))
			{
				return JsonNoPermissions();
			}

			// The add-component partial gets no model and reads the project id from ViewBag.
			this.ViewBag.ProjectId = projectId;

			return Json(new JsonResponse { Success = true, Message = "", Result = new { View = RenderPartialViewToString(this, "~/Views/Projects/Editors/AddComponent.cshtml", null) } });
		}

		/// <summary>
		/// Creates a component from the posted name and description, for component admins.
		/// </summary>
		public ActionResult SaveComponent(int projectId)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectComponentsAdmin))
			{
				return JsonNoPermissions();
			}

			_components = new ComponentManager(Cache, UserContext, GeminiContext);

			var entity = new Component();

			entity.ProjectId = projectId;
			entity.ReadOnly = false;
			// New components start writable, with Lead -1 and an empty description when none is
			// posted.
			entity.Lead = -1;
			entity.Name = Request["name"];
			entity.Description = Request["description"] ?? string.Empty;

			_components.Create(entity);

			// The component cache is invalidated after the create so later reads pick up the new
			// entry.
			Cache.Components.Invalidate();

			return JsonSuccess();
		}

		public ActionResult DeleteComponent(int projectId)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectComponentsAdmin))
			{
				return JsonNoPermissions();
			}

			_components = new ComponentManager(Cache, UserContext, GeminiContext);

			// The id is read from the form, with 0 when it is missing or not a number. The
			// ownership check below rejects any component outside projectId.
			var id = Request["id"].ToInt(0);

			var component = _components.Get(id);

			if (component == null || component.Entity.ProjectId != projectId)
			{
				return JsonNoPermissions();
			}

			_components.Delete(id);

			return JsonSuccess();
		}

		/// <summary>
		/// Moves a component, with all its descendants, before or after another component, then
		/// renumbers every component of the project from 1.
		/// </summary>
		public ActionResult SequenceComponent(int projectId, int dragged, int dropped, string mode)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectComponentsAdmin))
			{
				return JsonNoPermissions();
			}

			_components = new ComponentManager(Cache, UserContext, GeminiContext);

			// The loop below treats this list as tree-ordered: each component's descendants follow
			// it directly, at a greater HierarchyLevel.
			var components = _components.GetProjectsComponents(projectId, false);

			// An unknown dragged id leaves everything unchanged but still reports success.
			var draggedIndex = components.FindIndex(c => c.Entity.Id == dragged);

			if (draggedIndex == -1)
			{
				return JsonSuccess();
			}

			var component = components[draggedIndex];

			var moving = new List<ComponentDto>();

			moving.Add(component);

			// Collects the dragged subtree. Take A(0), B(1), C(1), D(0), E(0), where the numbers
			// are hierarchy levels. Dragging A collects A, B and C and stops at D.
			for (var i = draggedIndex + 1; i < components.Count && components[i].HierarchyLevel > component.HierarchyLevel; i++)
			{
				moving.Add(components[i]);
			}

			// Dropping onto a node inside the dragged subtree removes the target here, so the
			// lookup below returns -1 and nothing changes.
			components.RemoveAll(c => moving.Find(m => m.Entity.Id == c.Entity.Id) != null);

			var droppedIndex = components.FindIndex(c => c.Entity.Id == dropped);

			if (droppedIndex == -1)
			{
				return JsonSuccess();
			}

			// Only the dragged component takes the target's parent. Its descendants keep pointing
			// at it.
			component.Entity.ParentId = components[droppedIndex].Entity.ParentId;

			// Any mode other than "before", compared ignoring case, inserts after the target.
			// Dropping A after E leaves D, E, A, B, C, which are numbered 1 to 5.
			if (string.Compare(mode, "before", true) == 0)
			{
				components.InsertRange(droppedIndex, moving);
			}
			else
			{
				components.InsertRange(droppedIndex + 1, moving);
			}

			var sequence = 1;

			components.ForEach(c => c.Entity.Sequence = sequence++);

			// Every component is saved, not just the moved ones, because every sequence number may
			// have changed.
			components.ForEach(c => _components.Update(c.Entity));

			return JsonSuccess();
		}

		/// <summary>
		/// Grants templated-content access to members of group 2, or to holders of
		/// ProjectDefaultsAdmin on the cached project.
		/// </summary>
		public bool HasTemplatedContentPermissions(int projectId) 
		{
			if (PermissionsManager.IsInGroup(2)) 
			{
				return true;
			}

			var project = Cache.Projects.Get(projectId);

			if (PermissionsManager.IsInRole(project, Roles.ProjectDefaultsAdmin))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Renders the templated content list for a project in its non-admin form.
		/// </summary>
		public ActionResult SettingsTemplatedContent(int projectId)
		{
			if (!HasTemplatedContentPermissions(projectId))
			{
				return JsonNoPermissions();
			}

			var helper = new TemplatedContentHelper();

			var model = helper.GetModel(this, projectId);

			model.ProjectId = projectId;
			model.IsAdmin = false;

			var view = RenderPartialViewToString(this, "~/Views/Projects/SettingsTemplatedContent.cshtml", model);

			return Json(new JsonResponse { Success = true, Message = "", Result = new { View = view } });
		}

		public ActionResult AddTemplatedContent(int projectId, int? currentArea, int? issueId, bool isInPopup = false)
		{
			// With projectId 0 and an issue id, the project is taken from that issue before the
			// permission check.
			if (projectId == 0 && issueId.GetValueOrDefault() > 0) 
			{
				projectId = IssueManager.Get(issueId.GetValueOrDefault()).Project.Id;
			}

			if (!HasTemplatedContentPermissions(projectId))
			{
				return JsonNoPermissions();
			}

			var helper = new TemplatedContentHelper();

			var model = helper.GetAdd(this, currentArea, projectId, isInPopup);

			var view = RenderPartialViewToString(this, "~/Views/Projects/Editors/TemplatedContent.cshtml", model);

			return Json(new JsonResponse { Success = true, Message = "", Result = new { View = view } });
		}

		/// <summary>
		/// Reads the posted templated content through the helper, saves it and returns what was
		/// saved.
		/// </summary>
		public ActionResult SaveTemplatedContent()
		{

			var helper = new TemplatedContentHelper();

			var content = helper.SaveContentFromForm(this);

			return JsonSuccess(content);
		}

		public ActionResult EditTemplatedContent(int projectId, int templatedContentId)
		{
			if (!HasTemplatedContentPermissions(projectId))
			{
				return JsonNoPermissions();
			}

			var helper = new TemplatedContentHelper();

			var model = helper.GetEdit(this, templatedContentId);

			model.ProjectId = projectId;
			// NoAdmin marks the editor as opened from project settings, matching IsAdmin = false
			// in SettingsTemplatedContent.
			model.NoAdmin = true;

			var view = RenderPartialViewToString(this, "~/Views/Projects/Editors/TemplatedContent.cshtml", model);

			return Json(new JsonResponse { Success = true, Message = "", Result = new { View = view } });
		}

		public ActionResult DeleteTemplatedContent(int projectId, int templatedContentId)
		{
			if (!HasTemplatedContentPermissions(projectId))
			{
				return JsonNoPermissions();
			}

			// The entity is fetched first and deleted by its own Id.
			var templatedContent = TemplatedContentManager.Get(templatedContentId);

			TemplatedContentManager.Delete(templatedContent.Id);

			return JsonSuccess();
		}

		/// <summary>
		/// Renders the version list and tree for a project, for version admins.
		/// </summary>
		public ActionResult SettingsVersion(int projectId)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectVersionsAdmin))
			{
				return JsonNoPermissions();
			}

			_versions = new VersionManager(Cache, UserContext, GeminiContext);

			var model = new ProjectSettingsVersionModel();

			model.Versions = _versions.GetProjectsVersions(projectId, false, true);

			model.ProjectId = projectId;

			model.Tree = VersionsHelper.GetVersionTree(model.Versions);

			return Json(new JsonResponse { Success = true, Message = "", Result = new { View = RenderPartialViewToString(this, "~/Views/Projects/SettingsVersion.cshtml", model) } });
		}

		/// <summary>
		/// Returns one version property as a plain string for the in-place editor. Booleans and
		/// ParentId are formatted as in GetComponentProperty.
		/// </summary>
		public string GetVersionProperty(int projectId, int id, string property)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectVersionsAdmin))
			{
				return "No Permissions";
			}

			_versions = new VersionManager(Cache, UserContext, GeminiContext);

			var version = _versions.Get(id);

			if (string.Compare(property, "Archived", true) == 0)
			{
				return version.Entity.Archived.ToString();
			}

			if (string.Compare(property, "Released", true) == 0)
			{
				return version.Entity.Released.ToString();
			}

			if (string.Compare(property, "ParentId", true) == 0)
			{
				// The eligible-parent list is loaded with a different final flag than
				// SettingsVersion and SequenceVersion use.
				var versions = VersionsHelper.GetEligibleParentVersions(_versions.GetProjectsVersions(projectId, false, false), version);

				versions = VersionsHelper.AddEmptyVersion(versions, ResourceKeys.None);

				var sb = new StringBuilder("{");

				foreach (var cmp in versions)
				{
					sb.AppendFormat("'{0}':'{1}',", cmp.Entity.Id, cmp.Entity.Name.Replace("'", "\\'"));
				}

				sb.AppendFormat("'selected': '{0}'}}", version.Entity.ParentId.HasValue ? version.Entity.ParentId.Value : 0);

				return sb.ToString();
			}

			// Dates are shown as the date part only, in the user's date format, or as blank when
			// unset.
			if (string.Compare(property, "StartDate", true) == 0)
			{
				return !version.Entity.StartDate.HasValue ? "" : version.Entity.StartDate.Value.Date.ToString(UserContext.User.DateFormat);
			}

			if (string.Compare(property, "ReleaseDate", true) == 0)
			{
				return !version.Entity.ReleaseDate.HasValue ? "" : version.Entity.ReleaseDate.Value.Date.ToString(UserContext.User.DateFormat);
			}

			return GetValue(version.Entity, property);
		}

		/// <summary>
		/// Applies one property edit to a version and returns the text to display in its place.
		/// Dates are parsed by SetValue, so an unparseable date leaves the stored value as it was.
		/// </summary>
		public string SetVersionProperty(int projectId, int id, string property, string value)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectVersionsAdmin))
			{
				return "No Permissions";
			}

			_versions = new VersionManager(Cache, UserContext, GeminiContext);

			var version = _versions.Get(id);

			if (version == null || version.Entity.ProjectId != projectId)
			{
				return "No Permissions";
			}

			SetValue(version.Entity, property, value);

			version = _versions.Update(version.Entity);

			// Archived and Released show as blank when false and as the localized Yes when true.
			if (string.Compare(property, "Archived", true) == 0)
			{
				if (!version.Entity.Archived)
				{
					return string.Empty;
				}

				return GetResource(ResourceKeys.Yes);
			}
			
			if (string.Compare(property, "Released", true) == 0)
			{
				if (!version.Entity.Released)
				{
					return string.Empty;
				}

				return GetResource(ResourceKeys.Yes);
			}
			
			if (string.Compare(property, "ParentId", true) == 0)
			{
				if (!version.Entity.ParentId.HasValue)
				{
					return string.Empty;
				}

				return version.ParentVersionName;
			}
			
			if (string.Compare(property, "StartDate", true) == 0)
			{
				return !version.Entity.StartDate.HasValue ? "" : version.Entity.StartDate.Value.Date.ToString(UserContext.User.DateFormat);
			}
			
			if (string.Compare(property, "ReleaseDate", true) == 0)
			{
				return !version.Entity.ReleaseDate.HasValue ? "" : version.Entity.ReleaseDate.Value.Date.ToString(UserContext.User.DateFormat);
			}
			
			return GetValue(version.Entity, property);
		}

		public ActionResult AddVersion(int projectId)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectVersionsAdmin))
			{
				return JsonNoPermissions();
			}

			this.ViewBag.ProjectId = projectId;

			return Json(new JsonResponse { Success = true, Message = "", Result = new { View = RenderPartialViewToString(this, "~/Views/Projects/Editors/AddVersion.cshtml", null) } });
		}

		public ActionResult SaveVersion(int projectId)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectVersionsAdmin))
			{
				return JsonNoPermissions();
			}

			_versions = new VersionManager(Cache, UserContext, GeminiContext);

			// The posted description is stored in the version's Label. New versions start neither
			// archived nor released.
			var entity = new Commons.Entity.Version
			{
				ProjectId = projectId,
				Archived = false,
				Released = false,
				Name = Request["name"],
				Label = Request["description"] ?? string.Empty
			};

			_versions.Create(entity);

			// The version cache is invalidated so later reads include the new version.
			Cache.Versions.Invalidate();

			return JsonSuccess();
		}

		public ActionResult DeleteVersion(int projectId)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectVersionsAdmin))
			{
				return JsonNoPermissions();
			}

			_versions = new VersionManager(Cache, UserContext, GeminiContext);

			// The id comes from the form, with 0 when it is missing or not a number, and must
			// belong to projectId.
			var id = Request["id"].ToInt(0);

			var version = _versions.Get(id);

			if (version == null || version.Entity.ProjectId != projectId)
			{
				return JsonNoPermissions();
			}

			_versions.Delete(id);

			return JsonSuccess();
		}

		/// <summary>
		/// Resequences versions the same way SequenceComponent resequences components: the dragged
		/// version moves with its descendants, takes the target's parent, and every version is
		/// renumbered from 1 and saved.
		/// </summary>
		public ActionResult SequenceVersion(int projectId, int dragged, int dropped, string mode)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectVersionsAdmin))
			{
				return JsonNoPermissions();
			}

			_versions = new VersionManager(Cache, UserContext, GeminiContext);

			var versions = _versions.GetProjectsVersions(projectId, false, true);

			var draggedIndex = versions.FindIndex(v => v.Entity.Id == dragged);

			if (draggedIndex == -1)
			{
				return JsonSuccess();
			}

			var version = versions[draggedIndex];

			var moving = new List<VersionDto>();

			moving.Add(version);

			for (var i = draggedIndex + 1; i < versions.Count && versions[i].HierarchyLevel > version.HierarchyLevel; i++)
			{
				moving.Add(versions[i]);
			}

			versions.RemoveAll(v => moving.Find(m => m.Entity.Id == v.Entity.Id) != null);

			var droppedIndex = versions.FindIndex(v => v.Entity.Id == dropped);

			if (droppedIndex == -1)
			{
				return JsonSuccess();
			}

			version.Entity.ParentId = versions[droppedIndex].Entity.ParentId;

			if (string.Compare(mode, "before", true) == 0)
			{
				versions.InsertRange(droppedIndex, moving);
			}
			else
			{
				versions.InsertRange(droppedIndex + 1, moving);
			}

			var sequence = 1;

			versions.ForEach(v => v.Entity.Sequence = sequence++);

			versions.ForEach(v => _versions.Update(v.Entity));

			return JsonSuccess();
		}

		/// <summary>
		/// Builds the default-values editor for a project, for one item type or for all types when
		/// typeId is 0 or missing.
		/// </summary>
		public ActionResult SettingsDefaults(int projectId, int? typeId)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			// A type id of 0 is turned into null, which keys the defaults shared by all types.
			if (typeId.GetValueOrDefault() == 0)
			{
				typeId = null;
			}

			var model = new DefaultValuesModel();

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectDefaultsAdmin))
			{
				return JsonNoPermissions();
			}

			var types = MetaManager.TypeGetAll(CurrentProject.Entity.TemplateId);

			// An "All" entry is put first with a default id, so the select box shows it selected
			// when typeId is null.
			types.Insert(0, new IssueTypeDto(new IssueType{ Label = GetResource(ResourceKeys.All) }));

			model.Types = new SelectList(types, "Entity.Id", "Entity.Label", typeId.GetValueOrDefault());

			// The indexer accepts a null key and returns null when no defaults are saved for that
			// type.
			var defaults = CurrentProject.DefaultValues[typeId];

			// The editor fills in a blank item for the project, so each field shows its current
			// default.
			var details = new IssueDto(new Issue { ProjectId = CurrentProject.Entity.Id }, CurrentProject.Entity);
			
			if (typeId.HasValue)
			{
				details.Entity.TypeId = typeId.Value;
			}

			// Saved defaults are applied per type. With none saved, the item gets the general
			// defaults.
			if (defaults != null)
			{
				details = IssueManager.SetDefaultValues(details, typeId);
			}
			else
			{
				details.Entity = IssueManager.SetDefaultValues(details.Entity);
			}

			var screenFields = new List<ScreenField>();

			// Every item attribute becomes an editable field visible to Everyone, except the
			// identity, reporter, creation date, time tracking and effort attributes listed in the
			// switch.
			foreach (ItemAttributeVisibility value in Enum.GetValues(typeof(ItemAttributeVisibility)))
			{
				switch (value)
				{
					case ItemAttributeVisibility.ID:
					case ItemAttributeVisibility.KeyProperty:
					case ItemAttributeVisibility.ReportedBy:
					case ItemAttributeVisibility.DateCreated:
					case ItemAttributeVisibility.TimeSpent:
					case ItemAttributeVisibility.TimeSpentMinutes:
					case ItemAttributeVisibility.EstimatedEffort:
					case ItemAttributeVisibility.TimeRemaining:
					case ItemAttributeVisibility.TimeRemainingMinutes:
					case ItemAttributeVisibility.FormattedTimeSpentDays:
					case ItemAttributeVisibility.FormattedTimeSpentHours:
					case ItemAttributeVisibility.FormattedTimeRemainingDays:
					case ItemAttributeVisibility.FormattedTimeRemainingHours:
					case ItemAttributeVisibility.FormattedEstimatedEffortDays:
					case ItemAttributeVisibility.FormattedEstimatedEffortHours:
						continue;
				}
				screenFields.Add(new ScreenField { 
					Id = value.ToString(), Type = ScreenField.FieldType.Attribute, Required = false, ProjectGroups = new List<int> { (int)UserGroup.Everyone }, Label = Solvalix.Gemini.Infrastructure.Helpers.LocalizationHelper.FromAttributeToResource(UserContext, value) });
			}

			foreach (var item in CustomFieldManager.GetProjectCustomFields(CurrentProject.Entity, CustomField.UsedInType.Items, true))
			{
				// Project custom fields are added, except those of type "A".
				if (item.Entity.Type != "A")
				{
					screenFields.Add(new ScreenField { Id = item.Entity.Id.ToString(), Type = ScreenField.FieldType.CustomField, Label = item.TranslatedLabel });
				}
			}

			foreach (var field in screenFields)
			{
				// Fields are built in Add mode against the blank item. Fields for which GetField
				// returns null are skipped.
				var fieldModel = IssueManager.GetField(ItemAction.Add, field, CurrentProject.Entity.Id, details, this, false, false, true);

				if (fieldModel != null)
				{
					if (field.Type == ScreenField.FieldType.CustomField && fieldModel is ComboBoxFieldModel)
					{
						var fieldModel2 = (fieldModel as ComboBoxFieldModel);

						// A "Select" entry is put first in custom-field combo boxes whose first
						// value has an id, so the user can pick an empty default.
						if (fieldModel2.Values.Count > 0 && fieldModel2.Values[0].ItemId.HasValue())
						{
							fieldModel2.Values.Insert(0, new ListItem { ItemId = string.Empty, ItemText = GetResource(ResourceKeys.Select), ItemLabel = GetResource(ResourceKeys.Select) });
						}
					}

					model.Fields.Add(new Pair<string, BaseFieldModel>(fieldModel.Title, fieldModel));
				}
			}

			if (defaults != null)
			{
				// Saved start and due dates that do not parse as DateTime are shown as the raw
				// saved text, with UseValue set.
				if (defaults.Values.StartDate.HasValue() && !DateTime.TryParse(defaults.Values.StartDate, out DateTime startDate))
				{
					DateFieldModel fieldModel = model.Fields.Find(f => f.Value.Id == ItemAttributeVisibility.StartDate.ToString()).Value as DateFieldModel;

					if (fieldModel != null)
					{
						fieldModel.UseValue = true;
						fieldModel.Value = defaults.Values.StartDate;
					}
				}


				if (defaults.Values.DueDate.HasValue() && !DateTime.TryParse(defaults.Values.DueDate, out DateTime dueDate))
				{
					DateFieldModel fieldModel = model.Fields.Find(f => f.Value.Id == ItemAttributeVisibility.DueDate.ToString()).Value as DateFieldModel;

					if (fieldModel != null)
					{
						fieldModel.UseValue = true;
						fieldModel.Value = defaults.Values.DueDate;
					}
				}
			}

			var comments = new ComboBoxFieldModel();

			comments.Id = "CommentVisibility";
			comments.Title = GetResource(ResourceKeys.CommentVisibility);

			// Comment visibility defaults to the Everyone group when no defaults are saved.
			comments.Value = defaults == null ? ((int)UserGroup.Everyone).ToString() : defaults.Values.CommentVisibility.ToString();
			comments.Values = ProjectGroupManager.ToListItem(ProjectGroupManager.GetAll().Select(p => new Pair<int, string>(p.Id, p.Name)).ToList(), new List<int> { defaults == null ? (int)UserGroup.Everyone : defaults.Values.CommentVisibility });

			model.Fields.Add(new Pair<string, BaseFieldModel>(comments.Title, comments));

			model.ProjectId = projectId;

			return Json(new JsonResponse { Success = true, Message = "", Result = new { View = RenderPartialViewToString(this, "~/Views/Projects/SettingsDefaultValues.cshtml", model) } });
		}

		/// <summary>
		/// Saves the posted default values for the project and item type, then invalidates the
		/// caches on this node and on every other node.
		/// </summary>
		public ActionResult SaveDefaults(int projectId)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectDefaultsAdmin))
			{
				return JsonNoPermissions();
			}

			var typeId = Request["defaulttype"].ToInt();

			// A defaulttype of 0, or one that is missing, maps to null, the all-types entry. An
			// existing record is updated, and otherwise a new one is created.
			var selectedIssueType = typeId != 0 ? (int?)typeId : null;

			var defaults = CurrentProject.DefaultValues[selectedIssueType] ?? new ProjectDefaultValues { TypeId = selectedIssueType, ProjectId = CurrentProject.Entity.Id };

			var customFields = CustomFieldManager.GetProjectCustomFields(CurrentProject.Entity, CustomField.UsedInType.Items, false);

			foreach (var item in Request.Form.Keys)
			{
				string propKeys = item.ToString();

				// Form keys of the form "cf_<id>" hold custom-field values. A key whose id part
				// parses to 0 is skipped.
				if (propKeys.StartsWith("cf_", StringComparison.InvariantCulture))
				{
					int id = propKeys.Substring(3).ToInt();

					if (id == 0)
					{
						continue;
					}
					var cf = defaults.Values.CustomFields.Find(c => c.Key == id);

					var cff = customFields.Find(c => c.Entity.Id == id);

					if (cf == null)
					{
						// Type "Y" fields store "Y" when the posted text contains "on" or parses
						// as true, and an empty string otherwise.
						if (cff != null && cff.Entity.Type == "Y")
						{
							defaults.Values.CustomFields.Add(new Pair<int, string>(id, Request[propKeys].Contains("on") || Request[propKeys].ToBool() ? "Y" : string.Empty));
						}
						else if (cff != null && cff.Entity.IsList)
						{
							if (cff.Entity.CanMultiSelect)
							{
								// Multi-select lists store every posted value joined by "|". For
								// example, "3" and "9" become "3|9".
								defaults.Values.CustomFields.Add(new Pair<int, string>(id, Request.Form.GetValues(propKeys).ToList().ToDelimited("|")));
							}
							else
							{
								// Single-select lists keep the last non-empty posted value plus a
								// trailing "|". For example, "" and "14" become "14|". If every
								// value is empty, nothing is stored.
								var values = Request.Form.GetValues(propKeys);

								var newValues = values.Where(d => d.HasValue()).ToList();

								if (newValues.Count > 0)
								{
									defaults.Values.CustomFields.Add(new Pair<int, string>(id, newValues[newValues.Count - 1] + '|'));
								}
							}
						}
						else
						{
							defaults.Values.CustomFields.Add(new Pair<int, string>(id, Request[propKeys]));
						}
					}
					else
					{
						// An existing entry is overwritten by the same rules. For single-select
						// lists with only empty values, the old value stays.
						if (cff != null && cff.Entity.Type == "Y")
						{
							cf.Value = Request[propKeys].Contains("on") || Request[propKeys].ToBool() ? "Y" : string.Empty;
						}
						else if (cff != null && cff.Entity.IsList)
						{
							if (cff.Entity.CanMultiSelect)
							{
								cf.Value = Request.Form.GetValues(propKeys).ToList().ToDelimited("|");
							}
							else
							{
								var values = Request.Form.GetValues(propKeys);

								var newValues = values.Where(d => d.HasValue()).ToList();

								if (newValues.Count > 0)
								{
									cf.Value = newValues[newValues.Count - 1] + '|';
								}
							}
						}
						else
						{
							cf.Value = Request[propKeys];
						}
					}
				}
				else if (propKeys == "CommentVisibility")
				{
					// An unparseable CommentVisibility value becomes 1.
					defaults.Values.CommentVisibility = Request[propKeys].ToInt(1);
				}
				else
				{
					// The remaining keys are matched by name against the attribute enum. Id lists
					// are read as comma-separated integers.
					switch (propKeys.ToEnum<ItemAttributeVisibility>())
					{
						// The defaults form names these three fields as IssueManager.GetField does: Resources,
						// AffectedVersions and Components.
						case ItemAttributeVisibility.Resources:
							defaults.Values.ResourceIds = Request[propKeys].ToIntList(',');
							break;
						case ItemAttributeVisibility.AffectedInVersion:
						case ItemAttributeVisibility.AffectedVersions:
							defaults.Values.AffectedVersionIds = Request[propKeys].ToIntList(',');
							break;
						case ItemAttributeVisibility.Components:
							defaults.Values.ComponentIds = Request[propKeys].ToIntList(',');
							break;
						case ItemAttributeVisibility.Description:
							defaults.Values.Description = Request[propKeys] ?? string.Empty;
							break;
						case ItemAttributeVisibility.DueDate:
							defaults.Values.DueDate = Request[propKeys] ?? string.Empty;
							break;
						case ItemAttributeVisibility.EstimatedHour:
							defaults.Values.EstimatedHours = Request[propKeys].ToInt();
							break;
						case ItemAttributeVisibility.FixedInVersion:
							defaults.Values.FixedInVersionId = Request[propKeys].ToInt();
							break;
						case ItemAttributeVisibility.PercentComplete:
							defaults.Values.PercentComplete = Request[propKeys].ToInt();
							break;
						case ItemAttributeVisibility.Points:
							defaults.Values.Points = Request[propKeys].ToInt();
							break;
						case ItemAttributeVisibility.Priority:
							defaults.Values.PriorityId = Request[propKeys].ToInt();
							break;
						case ItemAttributeVisibility.Resolution:
							defaults.Values.ResolutionId = Request[propKeys].ToInt();
							break;
						case ItemAttributeVisibility.Severity:
							defaults.Values.SeverityId = Request[propKeys].ToInt();
							break;
						case ItemAttributeVisibility.StartDate:
							defaults.Values.StartDate = Request[propKeys] ?? string.Empty;
							break;
						case ItemAttributeVisibility.Status:
							defaults.Values.StatusId = Request[propKeys].ToInt();
							break;
						case ItemAttributeVisibility.Title:
							defaults.Values.Title = Request[propKeys] ?? string.Empty;
							break;
						case ItemAttributeVisibility.Type:
							defaults.Values.TypeId = Request[propKeys].ToInt();
							break;
						case ItemAttributeVisibility.Visibility:
							defaults.Values.Visibility = Request[propKeys].ToInt();
							break;
						default:
							// Keys that match no case end up here. Only "EstimatedEffortm",
							// compared ignoring case, is used, and it fills EstimatedMinutes.
							if ("EstimatedEffortm".Equals(propKeys, StringComparison.InvariantCultureIgnoreCase))
							{
								defaults.Values.EstimatedMinutes = Request[propKeys].ToInt();
							}
							break;
					}
				}
			}

			if (defaults.IsNew)
			{
				GeminiContext.ProjectDefaultValues.Create(defaults);
			}
			else
			{
				GeminiContext.ProjectDefaultValues.Update(defaults);
			}

			// Both caches are invalidated, because the saved defaults are also reached through
			// CurrentProject.DefaultValues.
			Cache.ProjectDefaultValues.Invalidate();
			Cache.Projects.Invalidate();

			// Each invalidated cache key is queued for every web node except this one, tagged with
			// this node's GUID. This node already invalidated its own copies above.
			GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Cache.ProjectDefaultValues.CacheKey});
			GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Cache.Projects.CacheKey });

			return JsonSuccess();
		}

		/// <summary>
		/// Renders the per-project lookup editor for custom fields that are not static lookups and
		/// have ProjectIdFilter set.
		/// </summary>
		public ActionResult SettingsCfLookup(int projectId, int? fieldId)
		{
			UserContext.Project = ProjectManager.Get(projectId);

			if (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ProjectDefaultsAdmin))
			{
				return JsonNoPermissions();
			}

			var manager = new CustomFieldManager(Cache, UserContext, GeminiContext);

			var model = new ProjectSettingsLookupModel { CustomFields = manager.GetByProject(projectId).Where(cf => !cf.Entity.IsStaticLookup && cf.Entity.ProjectIdFilter).ToList(), ProjectId = projectId };

			// Without fieldId the first listed field is selected. First() throws when no field
			// qualifies, so one must exist.
			model.SelectedField = fieldId.HasValue ? fieldId.Value : model.CustomFields.First().Entity.Id;

			return Json(new JsonResponse { Success = true, Message = "", Result = new { View = RenderPartialViewToString(this, "~/Views/Projects/SettingsLookup.cshtml", model) } });
		}

		/// <summary>
		/// Sets a property chosen by its name as passed (case-sensitive), converting the posted
		/// string by the property's type. An unknown name leaves pi null.
		/// </summary>
		protected void SetValue(Foundation.Commons.Entity.Base entity, string property, string value, bool inverse = false)
		{
			PropertyInfo pi = entity.GetType().GetProperty(property);

			if (pi.PropertyType == typeof(bool))
			{
				// Booleans use ToBool. When inverse is set, the parsed value is flipped before it
				// is stored.
				var val = value.ToBool();

				if (inverse)
				{
					val = !val;
				}

				pi.SetValue(entity, val, null);
			}
			else if (pi.PropertyType == typeof(int?))
			{
				// For int? properties, a null string and a 0 both store null. For example, "0"
				// clears ParentId and "12" stores 12.
				int? val = (value != null ? value.ToInt() : (int?)null);

				if (val == 0 && val.HasValue)
				{
					val = null;
				}

				pi.SetValue(entity, val, null);
			}
			else if (pi.PropertyType == typeof(int))
			{
				var val = value.ToInt();

				pi.SetValue(entity, val, null);
			}
			else if (pi.PropertyType == typeof(DateTime?) || pi.PropertyType == typeof(DateTime))
			{
				// An empty date string stores null. Unparseable text leaves the property
				// unchanged.
				if (value.IsEmpty())
				{
					pi.SetValue(entity, null, null);
				}
				else
				{
					DateTime parsedDate;

					if (DateTime.TryParse(value, out parsedDate))
					{
						pi.SetValue(entity, parsedDate, null);
					}
				}
			}
			else
			{
				// Other types receive the raw string, so this branch suits string properties.
				pi.SetValue(entity, value, null);
			}
		}

		/// <summary>
		/// Reads a property chosen by its name as passed and returns its ToString text, or an empty
		/// string for null.
		/// </summary>
		protected string GetValue(Foundation.Commons.Entity.Base entity, string property)
		{
			PropertyInfo pi = entity.GetType().GetProperty(property);

			var value = (pi.GetValue(entity, null));

			return value == null ? string.Empty : value.ToString();
		}

		/// <summary>
		/// Reports the current user's abilities on the current item as JSON flags. The flags are
		/// computed from CurrentIssue, and every item flag stays false when there is none.
		/// </summary>
		public ActionResult GetPermissions(int issueid)
		{
			var issue = CurrentIssue;

			bool anonymous = false;
			bool edit = false;
			bool delete = false;
			bool seeCard = false;
			bool manageComponents = false;
			bool sequence = false;
			bool manageWatchers = false;

			if (issue != null)
			{
				edit = PermissionsManager.CanEditItem(issue);
				delete = PermissionsManager.CanDeleteItem(issue);
				// sequence, seeCard and manageWatchers come from the FilterVisibility,
				// BoardBacklog and ShowWatcher action checks. anonymous comes from CanSeeItem.
				sequence = PermissionsManager.CanDoAction(UserAction.Anonymous, ItemAttributeVisibility.FilterVisibility, issue.Project, issue);
				anonymous = PermissionsManager.CanSeeItem(issue.Project, issue);
				seeCard = PermissionsManager.CanDoAction(UserAction.Anonymous, ItemAttributeVisibility.BoardBacklog, issue.Project, issue);
				manageWatchers = PermissionsManager.CanDoAction(UserAction.Anonymous, ItemAttributeVisibility.ShowWatcher, issue.Project, issue);
			}

			// manageComponents depends only on the current card: it must exist and either be
			// unlocked or let others sequence it.
			manageComponents = CurrentCard != null && (!CurrentCard.Locked || CurrentCard.CardData.EnableOthersToSequence);

			return JsonSuccess(new { anonymous = anonymous, edit = edit, delete = delete, sequence = sequence, seeCard = seeCard, manageComponents = manageComponents, manageWatchers = manageWatchers }, "");
		}

		/// <summary>
		/// Lists the project templates for the new-project wizard, each with its localized labels.
		/// </summary>
		public ActionResult Wizard()
		{
			var model = new ProjectWizardModel();

			var templates = ProjectTemplateManager.GetAll();

			templates.ForEach(x =>
			{
				// Each template gets its component, item, fixed-in-version and resource labels in
				// the user's culture, plus its first status and first type labels, or an empty
				// string when it has none.
				model.Templates.Add(new ProjectWizardTemplateModel(x, UserContext.ResourceManager.GetResource(x.TemplateKey, CurrentUser.Entity.Culture, ResourceKeys.Component), UserContext.ResourceManager.GetResource(x.TemplateKey, CurrentUser.Entity.Culture, ResourceKeys.Item), UserContext.ResourceManager.GetResource(x.TemplateKey, CurrentUser.Entity.Culture, ResourceKeys.FixedInVersion), MetaManager.StatusGetAll(x.Id).FirstOrDefault() != null ? MetaManager.StatusGetAll(x.Id).FirstOrDefault().Entity.Label : string.Empty, UserContext.ResourceManager.GetResource(x.TemplateKey, CurrentUser.Entity.Culture, ResourceKeys.Resource), MetaManager.TypeGetAll(x.Id).FirstOrDefault() != null ? MetaManager.TypeGetAll(x.Id).FirstOrDefault().Entity.Label : string.Empty));
			});

			// Templates are sorted by Name with string.CompareTo, which follows the current
			// culture.
			model.Templates.Sort((ProjectWizardTemplateModel x, ProjectWizardTemplateModel y) =>
			{
				return x.Name.CompareTo(y.Name);
			});

			return Json(new JsonResponse { Success = true, Message = "", Result = new { View = RenderPartialViewToString(this, "~/Views/Projects/Wizard.cshtml", model) } });
		}
	}
}
