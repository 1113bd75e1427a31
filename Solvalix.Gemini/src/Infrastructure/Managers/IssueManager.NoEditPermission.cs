/*
 * Collects the issue fields that the current user may not fill in when creating an issue, so a
 * create screen can treat them as read-only. Standard attributes come first, taken from the
 * ItemAttributeVisibility enum with a fixed set excluded. Custom fields marked to show on create
 * follow. Each field is kept only when the permissions manager refuses the Create action for it on
 * the issue held in UserContext.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models.Admin;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class IssueManager : BaseManager
    {
        public List<ScreenFieldOptionsModel> GetNoEditPermissionScreen(IssueTypeDto type, BaseController Controller, Project project)
        {
            var screenFields = new List<ScreenFieldOptionsModel>();

            // The template is loaded only for its TemplateKey, which picks the localized label of
            // each standard attribute.
            var template = Controller.ProjectTemplateManager.Get(type.Entity.TemplateId);

            // Enum.GetValues returns the values in ascending numeric order, so the standard fields
            // in the result follow that order.
            foreach (ItemAttributeVisibility item in Enum.GetValues(typeof(ItemAttributeVisibility)))
            {
                switch (item)
                {
                    // The attributes listed in this group are never reported; continue moves on to
                    // the next enum value rather than only leaving the switch.
                    case ItemAttributeVisibility.Type:
                    case ItemAttributeVisibility.TimeLog:
                    case ItemAttributeVisibility.DateUsesTime:
                    case ItemAttributeVisibility.DuplicateIssue:
                    case ItemAttributeVisibility.EstimatedTime:
                    case ItemAttributeVisibility.RemainingTime:
                    case ItemAttributeVisibility.Progress:
                    case ItemAttributeVisibility.Milestone:
                    case ItemAttributeVisibility.ModuleVersion:
                    case ItemAttributeVisibility.StatusNote:
                    case ItemAttributeVisibility.Attachments:
                    case ItemAttributeVisibility.Votes:
                    case ItemAttributeVisibility.WatchCount:
                    case ItemAttributeVisibility.Keyword:
                    case ItemAttributeVisibility.ChangeLog:
                    case ItemAttributeVisibility.State:
                    case ItemAttributeVisibility.ItemLinkCount:
                    case ItemAttributeVisibility.NotesCount:
                    case ItemAttributeVisibility.RelatedIssueCount:
                    case ItemAttributeVisibility.FollowUpFromId:
                    case ItemAttributeVisibility.FollowUpComment:
                        continue;
                    // This second group is skipped the same way. Any enum value named in neither
                    // group reaches the permission check.
                    case ItemAttributeVisibility.ProductVersionReportedId:
                    case ItemAttributeVisibility.ProjectId:
                    case ItemAttributeVisibility.Collaborators:                    
                    case ItemAttributeVisibility.ProductVersionReported:
                    case ItemAttributeVisibility.Project:
                        continue;
                }

                // An attribute is added only when CanDoAction denies Create, checked against
                // UserContext.Issue and its project. Its Id is the enum name, and its type is
                // Standard.
                if (!UserContext.PermissionsManager.CanDoAction(UserAction.Create, item, UserContext.Issue.Project, UserContext.Issue))
                {
                    screenFields.Add(new ScreenFieldOptionsModel()
                    {
                        Field = new Gemini.Commons.Meta.ScreenField() { Id = item.ToString(), Type = Gemini.Commons.Meta.ScreenField.FieldType.Standard, Label = LocalizationHelper.FromAttributeToResource(Controller.UserContext, template.TemplateKey, item) }
                    });
                }
            }

            // Only custom fields flagged ShowOnCreate are considered; the others never appear in
            // the result.
            var customFields = _customFieldManager.GetAll().FindAll(x => x.ShowOnCreate);            

            foreach (var cf in customFields)
            {
                var option = new ScreenFieldOptionsModel()
                {
                    Field = new Gemini.Commons.Meta.ScreenField() { Id = cf.Entity.Id.ToString(), Type = Gemini.Commons.Meta.ScreenField.FieldType.Custom, Label = cf.TranslatedLabel }

                };

                // The custom field's numeric id, as a string, serves both as the permission key
                // and as the ScreenField Id.
                if (!UserContext.PermissionsManager.CanSeeCustom(ItemAction.Create, cf.Entity.Id.ToString(), UserContext.Issue.Project, UserContext.Issue))
                {
                    screenFields.Add(option);
                }
            }

            // The list is empty when the user may create every considered field.
            return screenFields;
        }
    }
}
