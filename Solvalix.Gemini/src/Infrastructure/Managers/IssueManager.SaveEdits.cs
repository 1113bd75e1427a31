/*
 * Saves an inline edit of an item from a posted form and returns what the page should re-render.
 * An id of 0 creates a new item; any other id updates that item. The form is applied through
 * GetEdits onto the item held in UserContext.Issue. When a ProjectName field is posted, the type
 * is remapped and values are carried over through MoveProjectCopyValues, and on a template change
 * custom data, time entries and link types are remapped by label. Custom field data is then saved,
 * the cached item is reloaded for the after-events, and either an attributes pane or a single grid
 * row is rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using System.Web;

using Solvalix.Foundation.Commons.Extensions;

using Solvalix.Gemini.Commons.Entity;

using Solvalix.Gemini.Commons.Dto;

using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Permissions;


using Solvalix.Foundation.Commons;
using IEntity = Solvalix.Foundation.Commons.Entity;

using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Extensibility.Events;

using HtmlAgilityPack;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Mailer;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Models.Admin;
using System.Web.UI;
using static Solvalix.Gemini.Commons.Meta.ItemWorkflow;
using Solvalix.Gemini.Infrastructure.Api;

namespace Solvalix.Gemini.Infrastructure.Managers
{
	public partial class IssueManager : BaseManager
	{

		/// <summary>
		/// id is passed by ref so that on the create path the caller receives the new item's id;
		/// checkPermission is handed on to GetEdits.
		/// </summary>
		public override InlineEditRender SaveEdits(BaseController controller, ProjectTemplatePageType pageType, ref int id, HttpRequestBase request, bool checkPermission = false)
		{
			// Filled by GetEdits; on the view page, pairs of attribute name and rendered partial
			// HTML are appended to it.
			List<Pair<string, string>> extraContent;

			Issue original = null;
			IssueDto originalDto = null;
			IssueDto issue;
			
			// ToInt is given 1 as its fallback, so a missing count counts as one edit;
			// AddIssueAction below runs only when the count is 1 or less, so a post with
			// updatecount=3 records no user action.
			int updates = request.Form["updatecount"].EnsureValue().ToInt(1);

			_issues.Clear();
			

			if (id == 0)
			{
				issue = new IssueDto();
				
				// The new item goes into the context project unless the form names another
				// project; an unparseable value keeps the context project.
				int projectId = UserContext.Project.Entity.Id;

				if (request.Form[ItemAttributeVisibility.ProjectId.ToString()] != null)
				{
					projectId = request.Form[ItemAttributeVisibility.ProjectId.ToString()].ToInt(projectId);
				}

				issue.Entity.ProjectId = projectId;
				
				// The type is read from controller.Request rather than from the request parameter.
				string type = controller.Request["Type"];

				if (type.HasValue())
				{
					issue.Entity.TypeId = type.ToInt();
				}

				// Default values for the project and type are applied, and only their Entity is
				// kept on the new item.
				issue.Entity = SetDefaultValues(issue,issue.Entity.TypeId).Entity;
				
			}
			else
			{
				issue = Get(id);

				// Snapshot of the stored entity, used as the "original" in the entity-level
				// before-update event.
				original =  new Issue(issue.Entity);

				if (!UserContext.PermissionsManager.CanEditItem(issue))
				{
					// Returns before anything is changed or saved.
					return new InlineEditRender {PermissionDenied = true};
				}

				originalDto = null;

				// A JSON round trip with preserved references gives a separate copy of the item,
				// so the edits below do not alter it; if it fails, originalDto stays null and the
				// update events receive null as the original.
				try
				{

					var js = new Newtonsoft.Json.JsonSerializer();
					js.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());
					js.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
					js.PreserveReferencesHandling = Newtonsoft.Json.PreserveReferencesHandling.Objects;

					using (var sw = new StringWriter())
					{
						js.Serialize(sw, issue);
						originalDto = sw.ToString().FromJson<IssueDto>();
					}
				}
				catch (Exception) { }
			}

			// Captured before GetEdits so that template, type and status changes can be detected
			// afterwards.
			int originalTemplateId = issue.Project.TemplateId;
			int originalType = issue.Entity.TypeId;
			int originalStatus = issue.Entity.StatusId;
						
			// The presence of a ProjectName field marks the full edit form, which may move the
			// item to another project.
			bool editAll = request["ProjectName"] != null;

			UserContext.Issue = GetEdits(pageType, request, issue, editAll, out extraContent, true, checkPermission);

			// Reloads the context project from the edited project id, so a moved item is processed
			// against its new project.
			UserContext.Project = _projectManager.Get(UserContext.Issue.Entity.ProjectId);
				
			ProjectDefaultValues defaults = GetDefaults(issue.Entity);

			List<ScreenFieldOptionsModel> lockedItems = new List<ScreenFieldOptionsModel>();

			// Only an existing item edited through the full form gets its type remapped and its
			// values copied for a possible move.
			if (editAll && id > 0)
			{
				int typeId = 0;

				// A posted Type wins; otherwise the type with the same label, ignoring case, is
				// looked up in the new project's template, so "Bug" matches "bug".
				if (request["Type"].HasValue())
				{
					typeId = request["Type"].ToInt();
				}
				else
				{
					IssueTypeDto oldType = _metaManager.TypeGet(issue.Entity.TypeId);
					var types = _metaManager.TypeGetAll(UserContext.Issue.Project.TemplateId);

					if (oldType != null && types != null && types.Count > 0)
					{
						IssueTypeDto newType = types.Find(s => string.Compare(s.Entity.Label,oldType.Entity.Label,StringComparison.InvariantCultureIgnoreCase) == 0);

						if(newType != null)
							typeId = newType.Entity.Id;	
					}
				}

				// If neither source yields a type, the project's default type is used.
				if (typeId == 0)
				{
					typeId = defaults.Values.TypeId;
				}

				UserContext.Issue.Entity.TypeId = typeId;

				// Screen fields the user may not edit for the resolved type in the target project;
				// their values are carried over from the stored item.
				lockedItems = GetNoEditPermissionScreen(_metaManager.TypeGet(typeId), controller, UserContext.Project.Entity);
				
				// Values are copied from a freshly loaded copy of the item; the flag is true when
				// the type was resolved by label or default rather than posted.
				UserContext.Issue = MoveProjectCopyValues(lockedItems, defaults.Values, !request["Type"].HasValue(), Get(id));
			}

			// The custom fields and links of the item as it was before the edit are kept, because
			// `issue` is replaced by the edited item next.
			Solvalix.Gemini.Commons.Dto.CustomFieldDataDto.CustomFieldDataList customFields = issue.CustomFields;

			List<IssueLinkDto> links = issue.Links;
			
			issue = UserContext.Issue;

			// Copies each field's Name from the matching field, by CustomFieldId, on the edited
			// item.
			foreach (CustomFieldDataDto cf in customFields)
			{
				CustomFieldDataDto hack = UserContext.Issue.CustomFields.Find(c => c.Entity.CustomFieldId == cf.Entity.CustomFieldId);

				if (hack != null)
				{
					cf.Name = hack.Name;
				}

			}

			bool updated = false;

			
			var allTenantCustomFields = _customFieldManager.GetProjectCustomFields(issue.Project, CustomField.UsedInType.Issue, false);

			// Custom fields that the edited item has but the kept list lacks are added with their
			// default data, or with empty Data when no default is produced, plus label, name,
			// inline flag and type from the field definition.
			foreach (CustomFieldDataDto customField in
				issue.CustomFields.FindAll(c => customFields.Find(cc => cc.Entity.CustomFieldId == c.Entity.CustomFieldId) == null))
			{
				CustomFieldDto built = allTenantCustomFields.Find(c => c.Entity.Id == customField.Entity.CustomFieldId);

				if (built != null)
				{

					CustomFieldData translated = _customFieldManager.SetDefaultCustomFields(defaults, issue.Entity, built.Entity);

					CustomFieldDataDto extraField = null;
					if (translated != null)
					{
						extraField = new CustomFieldDataDto(translated);
					}
					else
					{
						extraField = new CustomFieldDataDto(new CustomFieldData { CustomFieldId = built.Entity.Id, Data = string.Empty });
					}

					extraField.Title = built.TranslatedLabel;
					extraField.Name = built.Entity.Name;
					extraField.ShowInline = built.Entity.ShowInAttributes;
					extraField.Type = built.Entity.Type;

					customFields.Add(extraField);
				}
				
			}

			// Set only on the update path, so field audits are written only for updates.
			CustomFieldDataDto.CustomFieldDataList originalCF = null;
			
			if (id == 0)
			{
				// Create permission is checked against the item's project after the edits, which
				// may have changed the project.
				if (!UserContext.PermissionsManager.CanCreateItem(issue.Project))
				{
					return new InlineEditRender { PermissionDenied = true };
				}

				issue.CustomFields = customFields;
				// The entity-level event gets the entity as both current and original because
				// there is no stored original yet.
				issue.Entity = GeminiEventDispatcher.Instance.BeforeIssueCreatedDispatcher(UserContext, issue.Entity, issue.Entity);
				
				issue = GeminiEventDispatcher.Instance.BeforeIssueCreatedDispatcher(UserContext, issue);
				
				// Create returns the stored item, whose id is handed back through the ref
				// parameter.
				issue = Create(issue.Entity, false);

				id = issue.Id;
				
				if (updates <= 1)
				{
					_userManager.AddIssueAction(issue);
				}
							
			}
			else
			{

				// originalCF is a JSON copy of the merged fields taken before any event runs; it
				// is the baseline for the field audits.
				CustomFieldDataDto.CustomFieldDataList originalFields = UserContext.Issue.CustomFields;
				originalCF = customFields.ToJson().FromJson<CustomFieldDataDto.CustomFieldDataList>();

				// The before-update events see the merged custom fields, and the item's own field
				// list is restored afterwards.
				UserContext.Issue.CustomFields = customFields;

				UserContext.Issue.Entity = GeminiEventDispatcher.Instance.BeforeIssueUpdatedDispatcher(UserContext, UserContext.Issue.Entity, original);
				
				UserContext.Issue = GeminiEventDispatcher.Instance.BeforeIssueUpdatedDispatcher(UserContext, UserContext.Issue, originalDto);

				UserContext.Issue.CustomFields = originalFields;
				//check transitions..
				if (originalType != issue.Entity.TypeId && originalStatus == issue.Entity.StatusId)
				{
					//get old type
					IssueTypeDto oldType = _metaManager.TypeGet(originalType);
					IssueStatusDto currentStatus = _metaManager.StatusGet(issue.Entity.StatusId);
					
					//if not final status..(in final status you cant do anywhere)
					if (!currentStatus.Entity.IsFinal)
					{
						//get new avaialble statues for this type..
						List<IssueStatusDto> transitionStatues = _metaManager.StatusGetWorkflow(oldType.Entity, currentStatus.Entity, UserContext.Issue.Entity);

						// The status is remapped only when the type changed but the status did
						// not, the status is not final, and the old type's workflow offers more
						// than one status from it.
						if (transitionStatues != null && transitionStatues.Count > 1)
						{

							IssueTypeDto newType = _metaManager.TypeGet(issue.Entity.TypeId);
							List<IssueStatusDto> newTypetransitionStatues = _metaManager.StatusGetWorkflow(newType.Entity, currentStatus.Entity, UserContext.Issue.Entity);

							// When the new type's workflow offers exactly one, the first template
							// status, in StatusGetAll order, that has an entry with at least one
							// transition in the new type's workflow becomes the item's status.
							if (newTypetransitionStatues != null && newTypetransitionStatues.Count == 1)
							{
								//get status list for project
								List<IssueStatusDto> statuses = _metaManager.StatusGetAll(issue.Project.TemplateId);

								foreach (IssueStatusDto newStatus in statuses)
								{
									WorkflowItem item = newType.Entity.Workflow.Status.Find(s => s.StatusId == newStatus.Entity.Id && s.Transitions.Count > 0);

									if (item != null)
									{
										issue.Entity.StatusId = item.StatusId;
										break;
									}
								}

							}
						}
					}
				}


				Update(UserContext.Issue.Entity, false);
				// Marks the update path; it later selects the after-updated event instead of the
				// after-created one.
				updated = true;

				if (updates <= 1)
				{
					_userManager.AddIssueAction(issue);
				}

			}

			// Remove old fields
			List<CustomFieldDataDto> removedFields = new List<CustomFieldDataDto>();

			// After a template change made through the full form, custom data belonging to another
			// project is deleted and dropped from the list; removedFields keeps it for the value
			// mapping below.
			if (updated)
			{
				if (editAll)
				{
					removedFields = (customFields.Where(i => i.Entity.ProjectId != issue.Project.Id)).ToList();

					if (UserContext.Issue.Project.TemplateId != originalTemplateId)
					{
						foreach (CustomFieldDataDto field in removedFields)
						{
							_customFieldManager.DeleteCustomFieldData(field.Entity.Id);
						}

						customFields.RemoveAll(i => i.Entity.ProjectId != issue.Project.Id);

						//Move Time Tracking Types
						List<TimeType> newTimeTypes = _metaManager.TimeTypeGetAll(UserContext.Issue.Project.TemplateId);

						// Time entries move to the new project; a time type is matched by label
						// ignoring case, else the template's first time type is used.
						if (newTimeTypes.Count > 0)
						{
							TimeTrackingManager manager = new TimeTrackingManager(Cache, UserContext, GeminiContext);
														
							foreach (IssueTimeTrackingDto timeEntry in UserContext.Issue.TimeEntries)
							{
								timeEntry.Entity.ProjectId = UserContext.Issue.Project.Id;

								TimeType timeType = newTimeTypes.Find(t => t.Label.Equals(timeEntry.TimeType, StringComparison.InvariantCultureIgnoreCase));

								if (timeType != null)
								{
									timeEntry.Entity.TimeTypeId = timeType.Id;
								}
								else
									timeEntry.Entity.TimeTypeId = newTimeTypes.First().Id;

								//update time entry
								manager.Update(timeEntry.Entity);
							}
						}

						//Move Issue Links Types
						var newIssueLinks = _metaManager.LinkTypeGetAll(UserContext.Issue.Project.TemplateId);

						// Link types are remapped the same way, by label or else the first type,
						// and each link is saved directly.
						if (newIssueLinks.Count > 0)
						{
							foreach (IssueLinkDto link in links)
							{
								IssueLinkType linkType = newIssueLinks.Find(l => l.Label.Equals(link.LinkType, StringComparison.InvariantCultureIgnoreCase));

								if (linkType != null)
								{
									link.Entity.LinkTypeId = linkType.Id;
								}
								else
									link.Entity.LinkTypeId = newIssueLinks.First().Id;
								
								GeminiContext.IssueLinks.Update(link.Entity);
							}
						}

					}
				}
			}


			// Value Mapping and backport
			if (updated)
			{
				if (editAll)
				{


					foreach (CustomFieldDataDto customField in issue.CustomFields)
					{

						// Only locked fields get values after a template change; the source is the
						// removed field with the same title, used when the new field has no
						// ProjectIdFilter and both fields have the same type.
						if (UserContext.Issue.Project.TemplateId != originalTemplateId && lockedItems.Any(s => s.Field.Id == customField.Entity.CustomFieldId.ToString()))
						{
							CustomFieldDataDto found = removedFields.Find(c => string.Compare(c.Title, customField.Title, StringComparison.InvariantCultureIgnoreCase) == 0);

							CustomFieldDto newCustomField = _customFieldManager.Get(customField.Entity.CustomFieldId);

							if (found != null && !newCustomField.Entity.ProjectIdFilter)
							{

								CustomFieldDataDto error = customFields.Find(c => c.Entity.Id == customField.Entity.Id);
								// The entry in customFields with the same data Id is updated in
								// place when present; otherwise this field gets the value and is
								// appended so that it is saved below.
								CustomFieldDataDto curCustomField = (error == null ? customField : error);
								
								if (newCustomField.Entity.Type == found.Type)
								{
									switch (found.Type)
									{
										case CustomField.Types.Numeric:
											// Numeric and date values are copied only when set,
											// other types only when Data is non-empty, so an empty
											// source never clears a value.
											if (found.Entity.NumericData.HasValue)
											{
												curCustomField.Entity.NumericData = found.Entity.NumericData;
											}
											break;
										case CustomField.Types.Date:
											if (found.Entity.DateData.HasValue)
											{
												curCustomField.Entity.DateData =  found.Entity.DateData;
											}
											break;
										default:

											if (found.Entity.Data.HasValue())
											{
												curCustomField.Entity.Data = found.Entity.Data;
											}

											break;
									}

									if (error == null)
									{
										customFields.Add(curCustomField);
									}
								}
							}

						}
					}
				}
			}

			foreach (CustomFieldDataDto customField in customFields)
			{

				// On the update path, an attachment field whose data is not
				// AttachmentCustomFieldData is skipped unless the full form was used.
				if (updated && customField.Type == CustomField.Types.Attachment)
				{
					AttachmentCustomFieldData a = customField.Entity as AttachmentCustomFieldData;
					if (a == null && !editAll)
					{
						continue;
					}
				}


				// Each field is stamped with the item, its project and the editing user before it
				// is saved.
				customField.Entity.IssueId = issue.Entity.Id;
				customField.Entity.ProjectId = issue.Entity.ProjectId;
				customField.Entity.UserId = UserContext.User.Entity.Id;

				_customFieldManager.Update(customField.Entity);
				
				// The audit compares the saved field against the pre-event snapshot.
				if (originalCF != null)
				{
					AddCustomFieldAudit(customField, originalCF);					
				}

			}


			// The cache entry is dropped and the item reloaded, so events and views see the stored
			// state. id is the new item's on the create path, where the context item is still the
			// unsaved one.
			RemoveFromCache(id);

			UserContext.Issue = Get(id);

			// updated is false only on the create path.
			if (updated)
			{
				GeminiEventDispatcher.Instance.AfterIssueUpdatedDispatcher(UserContext, new IssueDto(UserContext.Issue), originalDto);
			}
			else
			{
				GeminiEventDispatcher.Instance.AfterIssueCreatedDispatcher(UserContext, new IssueDto(UserContext.Issue));
			}

			// The view page gets the attributes pane, plus partials for progress, touch info,
			// description, history and, when present, content fields and attachments, keyed by
			// attribute name.
			if (pageType == ProjectTemplatePageType.ProjectViewIssue)
			{

				ViewIssueModel mod = IssueHelper.GetModel(UserContext.Issue, Cache, UserContext, GeminiContext, this, _metaManager, controller, new ViewIssueModel());

				extraContent.Add(new Pair<string, string>(ItemAttributeVisibility.Progress.ToString(),
				                                                BaseController.RenderPartialViewToString(controller,
				                                                                              "~/Views/Item/_ProgressInfo.cshtml",
				                                                                              mod)));

				extraContent.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(),
				                                                BaseController.RenderPartialViewToString(controller,
				                                                                              "~/Views/Item/_TouchInfo.cshtml",
				                                                                              mod)));

				extraContent.Add(new Pair<string, string>(
					                ItemAttributeVisibility.Description.ToString(),
					                BaseController.RenderPartialViewToString(controller, "~/Views/Item/IssueDescription.cshtml", mod)));

				// The condition reads the item from before the reload, while the list comes from
				// the reloaded item; the list is sorted by each field's order on the edit screen.
				if(issue.ContentCustomFields.Count > 0)
				{
					var list = UserContext.Issue.ContentCustomFields;
					list.Sort((x,y)=> controller.GetOrder(ItemAction.Edit, x.Entity.CustomFieldId.ToString()).CompareTo(controller.GetOrder(ItemAction.Edit, y.Entity.CustomFieldId.ToString())));
					mod.ContentCustomFields = list;

					extraContent.Add(new Pair<string, string>(ItemAttributeVisibility.CustomContentFields.ToString(),
															 BaseController.RenderPartialViewToString(controller,
																						   "~/Views/Item/IssueCustomFields.cshtml",
																						   mod)));

				}


				extraContent.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(),
				                                                BaseController.RenderPartialViewToString(controller,
				                                                                              "~/Views/Item/IssueHistory.cshtml",
				                                                                              mod)));
				
				// The attachments partial is rendered only when the item has attachments.
				if (issue.Attachments.Count > 0)
				{
					extraContent.Add(new Pair<string, string>(ItemAttributeVisibility.Attachments.ToString(),
					                                                BaseController.RenderPartialViewToString(controller,
					                                                                              "~/Views/Item/IssueAttachments.cshtml",
					                                                                              mod)));
				}

				return new InlineEditRender {View = "~/views/Item/ItemAttributesPane.cshtml", Model = mod, Extra = extraContent};
			}


			// Other pages, except delete, get a one-row grid built from the card's filter held in
			// the session, falling back to a project filter for the current user and project.
			if (pageType != ProjectTemplatePageType.IssueDelete)
			{
				ItemsGridModel model = new ItemsGridModel();
				GridManager gridManager = new GridManager(this);
				List<ScreenField> userView = gridManager.GetUserView(pageType);

				IssuesFilter filter = _filterManager.TransformFilter(new HttpSessionManager().GetFilter(UserContext.Card.Id, IssuesFilter.CreateProjectFilter(UserContext.User.Entity.Id,UserContext.Project.Entity.Id) ));
				List<int> projects = filter.ProjectsIn;
				List<string> displayProperties = gridManager.GetDisplayProperties(IssueFilterHelper.AggregateTypes(filter, _projectManager, _metaManager), userView, projects);

				// Sequencing is allowed when the card is unlocked or lets others sequence, the
				// card exists, and SLA display is off.
				model.AllowSequencing = (!UserContext.Card.Locked || UserContext.Card.CardData.EnableOthersToSequence)  && UserContext.Card.IsExisting && !filter.ShowSLA;
				model.ShowSequencing = filter.ShowSequenced;
				model.GroupDependencies = filter.GroupDependencies;
				model.GroupDependenciesOpen = filter.GroupDependenciesOpen;
				model.SequencedOpen = filter.SequencedOpen;
				model.ShowSLA = filter.ShowSLA;

				model.Issues.Add(UserContext.Issue);
				model.Columns = gridManager.DescribeGridColumns(displayProperties, 0, GridFormatter.Html);
				model.DisplayData = gridManager.GetDisplayData(model.Issues, model.Columns, GridFormatter.Html);
				model.Options = gridManager.DescribeGridOptions();

				return new InlineEditRender {View = "~/Views/Shared/DisplayTemplates/IssueDtoRow.cshtml", Model = model};
			}

			// The delete page gets an empty render.
			return new InlineEditRender();

		}

	}
}
