/*
 * Builds the admin pages for a template's process types (IssueType): the list, the property
 * editor, the screen layout editor and the workflow editor, and it also saves what those pages
 * post back. Editor and Add render partial views, GetScreen and GetWorkflowModel build the models
 * behind the screens and workflow views, and SaveData reads the posted "mode" to rebuild a type's
 * Screen or Workflow and store it through MetaManager.TypeUpdate. A type's screen or workflow can
 * point at another type of the same template through ReferenceId. The read paths follow that link
 * to the referenced type's data, and DeleteAction refuses to remove a type that another type
 * points at.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using static Solvalix.Gemini.Commons.Meta.ScreenField;

namespace Solvalix.Gemini.Models.Admin
{
    using FieldType = Solvalix.Gemini.Commons.Meta.ScreenField.FieldType;

    public class TemplatesProcessModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            TemplatesProcessModel model = new TemplatesProcessModel();

            // Every installed template is listed, and GetTemplateId() picks the preselected entry
            // by its "Id" value.
            List<InstalledProjectTemplate> templates = Controller.GeminiContext.ProjectTemplates.GetAll();

            model.Templates = new SelectList(templates, "Id", "Name", GetTemplateId());

            // Only types of the currently selected template are shown. Each one is passed through
            // MetaManager.Convert before it is added to the model.
            List<IssueType> types = Controller.GeminiContext.Meta.TypeGet().FindAll(m => m.TemplateId == GetTemplateId());

            foreach (IssueType type in types)
            {
                model.Types.Add(Controller.MetaManager.Convert(type));
            }

            return model;
        }

        /// <summary>
        /// Only the "Image" property (compared case-insensitively) gets special output: an img tag
        /// whose src is the user's base Url followed directly by the stored image path. Every other
        /// property is delegated to the base formatter.
        /// </summary>
        private string GetValue(IssueType type, string property)
        {
            if (string.Compare(property, "Image", true) == 0)
            {
                return string.Format("<img src='{0}{1}' class='valign-text-bottom'/>", Controller.UserContext.Url, type.Image);
            }
            else
            {
                return base.GetValue(type, property);
            }
        }

        public override string GetProperty(int id, string property)
        {
            // The raw value comes from base.GetValue, so an "Image" read through here returns the
            // stored path rather than the img tag built by the private GetValue.
            IssueType type = Controller.GeminiContext.Meta.TypeGet(id);

            return base.GetValue(type, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            IssueType type = Controller.GeminiContext.Meta.TypeGet(id);

            // Order matters: the value is applied to the loaded entity first, then saved. The
            // reply is formatted from the entity that TypeUpdate returns, so an "Image" save
            // answers with the rendered img tag.
            SetValue(type, property, value);

            return GetValue(Controller.MetaManager.TypeUpdate(type).Entity, property);
        }

        public override string Editor()
        {
            // The request parameter named "Id" is read with ToInt.
            var id = Controller.Request["Id"].ToInt();
            var mode = Controller.Request["mode"] ?? "";
            // -1 means no ReferenceId was posted. 0 and positive values are handled differently in
            // each mode below.
            var referenceId = Controller.Request["ReferenceId"].ToInt(-1);

            IssueTypeDto type = Controller.MetaManager.TypeGet(id);

            // The editor works on a converted copy built from a new IssueType wrapping the loaded
            // entity. Nothing in Editor calls TypeUpdate, so changes made here only shape the
            // rendered view, and persisting is left to SaveData.
            type = Controller.MetaManager.Convert(new IssueType(type.Entity));

            if (referenceId != -1)
            {
                // When a reference value was posted, the entity is reloaded from
                // GeminiContext.Meta. The reference changes below are then applied to that
                // instance instead of the converted copy.
                type.Entity = Controller.GeminiContext.Meta.TypeGet(id);
            }

            switch (mode)
            {
                case "screens":

                    // A positive ReferenceId links this type's screen to the chosen type for
                    // display.
                    if (referenceId != -1 && referenceId != 0)
                    {
                        type.Entity.Screen.ReferenceId = referenceId;
                    }

                    // ReferenceId 0 means "stop using the other type's screen". If the type is
                    // currently linked, its screen is replaced by a converted copy of the
                    // referenced type's screen, so the editor opens pre-filled with that layout.
                    // For example, a type linked to type 7 that receives ReferenceId 0 shows type
                    // 7's fields, ready to be edited as its own.
                    if (referenceId == 0 && type.Entity.Screen.ReferenceId > 0)
                    {
                        var refType = Controller.GeminiContext.Meta.TypeGet(type.Entity.Screen.ReferenceId);

                        type.Entity.Screen = Controller.MetaManager.Convert(new IssueType(refType)).Entity.Screen;
                    }

                    return BaseController.RenderPartialViewToString(this.Controller, "~/Views/Admin/Menu/Templates/Editors/Screens.cshtml", this.GetScreen(type));

                case "workflow":

                    // Unlike the screens branch, 0 is stored here as well. ReferenceId 0 makes
                    // GetWorkflowModel fall back to the type's own workflow.
                    if (referenceId != -1)
                    {
                        type.Entity.Workflow.ReferenceId = referenceId;
                    }

                    return BaseController.RenderPartialViewToString(this.Controller, "~/Views/Admin/Menu/Templates/Editors/Workflow.cshtml", this.GetWorkflowModel(type));
            }

            // Any mode other than "screens" or "workflow", including an empty one, renders the
            // basic label, colour and icon editor.
            TemplatesMetaEditModel model = new TemplatesMetaEditModel(type.Entity);

            return BaseController.RenderPartialViewToString(this.Controller, "~/Views/Admin/Menu/Templates/Editors/MetaItem.cshtml", model);
        }

        public override string Add()
        {
            // A blank IssueType feeds the same MetaItem view that Editor uses. Its Id is
            // presumably 0, which SaveData's default branch treats as a create.
            IssueType model = new IssueType();

            TemplatesMetaEditModel model1 = new TemplatesMetaEditModel(model);

            return BaseController.RenderPartialViewToString(this.Controller, "~/Views/Admin/Menu/Templates/Editors/MetaItem.cshtml", model1);
        }

        public override object SaveData()
        {
            // The edit model is built from the request before the mode is checked, but only the
            // default branch reads it.
            TemplatesMetaEditModel model = new TemplatesMetaEditModel(Controller);

            var mode = Controller.Request["mode"] ?? "";

            switch (mode)
            {
                case "screens":

                    int id = Controller.Request["id"].ToInt();
                    string data = Controller.Request["data"];

                    // An empty "data" value ends the save with an empty string and leaves the type
                    // untouched.
                    if (data.IsEmpty())
                    {
                        return string.Empty;
                    }

                    // "data" is a JSON array of PersistedFields, in the order the fields are to
                    // appear.
                    var fields = data.FromJson<List<PersistedFields>>();

                    var type = Controller.GeminiContext.Meta.TypeGet(id);

                    // A fresh Screen replaces the stored one whole, so any field that is not
                    // posted is dropped.
                    Screen screen = new Screen();

                    int referenceId = Controller.Request["ReferenceId"].ToInt();

                    // When linked to another type, the posted field list is ignored, and the
                    // type's existing Create, Edit and View lists are carried over unchanged next
                    // to the new ReferenceId.
                    if (referenceId > 0)
                    {
                        screen.ReferenceId = referenceId;

                        screen.Create = type.Screen.Create;

                        screen.Edit = type.Screen.Edit;

                        screen.View = type.Screen.View;
                    }
                    else
                    {
                        screen.ReferenceId = 0;

                        int sequence = 0;

                        // Each posted field goes into exactly one list. The flags are tested in
                        // the order IsCreate, IsEdit, IsView, so a field with several flags set
                        // lands in the first matching list only, and a field with none set is
                        // skipped.
                        foreach (var field in fields)
                        {
                            if (field.IsCreate)
                            {
                                ScreenField fld = new ScreenField()
                                {
                                    ProjectGroups = field.ProjectGroups.ToIntList('|'),
                                    Id = field.ActualId,
                                    Required = field.Required,
                                    Type = field.ActualType
                                };

                                // A field with no project groups is given group id 1, so no saved
                                // field has an empty group list.
                                if (fld.ProjectGroups.Count == 0)
                                {
                                    fld.ProjectGroups.Add(1);
                                }

                                screen.Create.Add(fld);
                            }
                            else if (field.IsEdit)
                            {
                                ScreenField fld = new ScreenField()
                                {
                                    ProjectGroups = field.ProjectGroups.ToIntList('|'),
                                    Id = field.ActualId,
                                    Required = field.Required,
                                    Type = field.ActualType
                                };

                                if (fld.ProjectGroups.Count == 0)
                                {
                                    fld.ProjectGroups.Add(1);
                                }

                                screen.Edit.Add(fld);
                            }
                            else if (field.IsView)
                            {
                                ScreenField fld = new ScreenField()
                                {
                                    ProjectGroups = field.ProjectGroups.ToIntList('|'),
                                    Id = field.ActualId,
                                    Required = field.Required,
                                    Type = field.ActualType
                                };

                                if (fld.ProjectGroups.Count == 0)
                                {
                                    fld.ProjectGroups.Add(1);
                                }

                                screen.View.Add(fld);
                            }
                        }

                        // Sequences are renumbered from 0 within each list, following the posted
                        // order. For example, three Create fields and two Edit fields get Create
                        // sequences 0, 1, 2 and Edit sequences 0, 1. The counter starts again for
                        // each list.
                        sequence = 0;

                        screen.Create.ForEach(f => f.Sequence = sequence++);

                        sequence = 0;

                        screen.Edit.ForEach(f => f.Sequence = sequence++);

                        sequence = 0;

                        screen.View.ForEach(f => f.Sequence = sequence++);
                    }

                    // The assembled screen replaces the entity's screen before the single
                    // TypeUpdate call writes it out.
                    type.Screen = screen;

                    Controller.MetaManager.TypeUpdate(type);

                    return "OK";

                case "workflow":

                    // Here ReferenceId is the other type whose workflow is reused, even though the
                    // local variable is named templateId.
                    int templateId = Controller.Request["ReferenceId"].ToInt();

                    int typeId = Controller.Request["id"].ToInt();

                    string statuses = Controller.Request["data"];

                    if (statuses.IsEmpty())
                    {
                        return string.Empty;
                    }

                    var iType = Controller.GeminiContext.Meta.TypeGet(typeId);

                    ItemWorkflow workflow = new ItemWorkflow();

                    // A linked workflow keeps the type's current statuses and AllowAll and only
                    // records the new ReferenceId. The posted "data" and "allowall" values are
                    // ignored.
                    if (templateId > 0)
                    {
                        workflow.ReferenceId = templateId;

                        workflow.Status = iType.Workflow.Status;

                        workflow.AllowAll = iType.Workflow.AllowAll;
                    }
                    else
                    {
                        workflow.ReferenceId = 0;

                        workflow.AllowAll = Controller.Request["allowall"].ToBool();

                        // Each posted item carries the status id, its canvas position, and two
                        // '|'-delimited strings: transitions and groups.
                        var workflowItems = statuses.FromJson<List<TemplatesWorkflowEditModel>>();

                        foreach (var flowItem in workflowItems)
                        {
                            ItemWorkflow.WorkflowItem item = new ItemWorkflow.WorkflowItem();

                            item.Left = flowItem.left.ToInt();

                            item.Top = flowItem.top.ToInt();

                            item.StatusId = flowItem.id.ToInt();

                            // The groups string is indexed in step with the transitions list, so
                            // it must have at least as many '|' segments as transitions has
                            // entries, or groups[i] would throw.
                            string[] groups = flowItem.groups.Split('|');

                            var transitions = flowItem.transitions.ToIntList('|');

                            for (int i = 0; i < transitions.Count; i++)
                            {
                                // A target of 0 is skipped, but i still advances, which keeps each
                                // later target paired with its own groups segment. For example,
                                // transitions "3|0|5" with groups "1,2||4" yields a transition to
                                // 3 for groups [1,2] and a transition to 5 for groups [4].
                                if (transitions[i] != 0)
                                {
                                    ItemWorkflow.WorkflowTransition transition = new ItemWorkflow.WorkflowTransition();

                                    transition.StatusId = transitions[i];

                                    // Groups inside one segment are separated by ',' rather than
                                    // '|'.
                                    transition.Groups = groups[i].ToIntList(',');

                                    item.Transitions.Add(transition);
                                }
                            }

                            workflow.Status.Add(item);
                        }
                    }

                    // Just like the screen save, the whole workflow object is swapped in and then
                    // stored with one TypeUpdate.
                    iType.Workflow = workflow;

                    Controller.MetaManager.TypeUpdate(iType);

                    return "OK";

                default:

                    // Id 0 means a new type is created. Otherwise the existing entity is loaded
                    // and its label, colour, icon and template are overwritten.
                    var newIssueType = model.Id == 0 ? new IssueType() : Controller.MetaManager.TypeGet(model.Id).Entity;

                    newIssueType.Label = model.Label;

                    newIssueType.Color = model.Color;

                    newIssueType.Image = model.Icon;

                    // The type is always attached to the currently selected template, even when it
                    // is an existing type being updated.
                    newIssueType.TemplateId = GetTemplateId();

                    if (model.Id == 0)
                    {
                        Controller.MetaManager.TypeCreate(newIssueType);
                    }
                    else
                    {
                        Controller.MetaManager.TypeUpdate(newIssueType);
                    }

                    // The base SaveData runs after the type has been created or updated.
                    return base.SaveData();
            }
        }

        public override string DeleteForm(int id)
        {
            var type = Controller.MetaManager.TypeGet(id);

            TemplatesMetaDeleteModel model = new TemplatesMetaDeleteModel();

            model.ObjectName = "Process";

            model.Label = type.Entity.Label;

            model.Id = type.Entity.Id;

            // The replacement list offers every other type of the same template. The type being
            // deleted is left out, so it can't be picked as its own replacement.
            model.Replacements = new SelectList(
                Controller.MetaManager.TypeGetAll(type.Entity.TemplateId).Where(t => t.Entity.Id != id).Select(o => o.Entity),
                "Id",
                "Label");

            return BaseController.RenderPartialViewToString(this.Controller, "~/Views/Admin/Menu/Templates/Editors/MetaDelete.cshtml", model);
        }

        public override string DeleteAction(int id)
        {
            IssueType type = Controller.MetaManager.TypeGet(id).Entity;

            int replacement = Controller.Request["Replacement"].ToInt();

            // The type is refused if any type of the same template uses it as its screen or
            // workflow reference, because deleting it would leave those links pointing at nothing.
            var refType = Controller.MetaManager.TypeGetAll(type.TemplateId).Find(t => t.Entity.Screen.ReferenceId == id || t.Entity.Workflow.ReferenceId == id);

            if (refType != null)
            {
                // The exception is thrown before any change, so a refused delete leaves both items
                // and types as they were.
                throw new Exception("Cannot delete type as it is referenced by other types");
            }

            // Items are handed to the chosen replacement before the type itself is deleted, so
            // they are updated while the old type still exists.
            Controller.IssueManager.UpdateRelation(type, replacement);

            Controller.MetaManager.TypeDelete(id);

            return base.DeleteAction(id);
        }

        public override string Resequence()
        {
            // The current order is taken from Sequence within the selected template. The base
            // Resequence gets the update call and a setter to write new sequence numbers.
            List<IssueType> entities = Controller.GeminiContext.Meta.TypeGet().FindAll(t => t.TemplateId == GetTemplateId()).OrderBy(t => t.Sequence).ToList();

            return base.Resequence(entities, Controller.MetaManager.TypeUpdate, (entity, sequence) => entity.Sequence = sequence);
        }

        /// <summary>
        /// Lists every field that can appear on the Create, Edit and View screens: base attributes,
        /// the template's custom fields and app widgets. It then marks the fields the type's screen
        /// already uses, following a screen reference when one is set.
        /// </summary>
        public TemplatesScreensModel GetScreen(IssueTypeDto type)
        {
            TemplatesScreensModel model = new TemplatesScreensModel();

            model.Label = type.Entity.Label;

            var tempTypes = Controller.GeminiContext.Meta.TypeGet().FindAll(t => t.TemplateId == type.Entity.TemplateId);

            var types = tempTypes.OrderBy(t => t.Sequence).ToList();

            // Capacity is the template's type count plus one for the empty "no reference" entry
            // under key 0.
            Dictionary<int, string> keyValuePairs = new Dictionary<int, string>(types.Count + 1);

            keyValuePairs.Add(0, string.Empty);

            foreach (IssueType tp in types)
            {
                // Only types that own their screen (ReferenceId 0) can be picked as a reference,
                // and a type can't pick itself. A type that borrows another's screen can't be
                // borrowed from, so a link never points at a second link.
                if (tp.Id != type.Entity.Id && tp.Screen.ReferenceId == 0)
                {
                    keyValuePairs.Add(tp.Id, "Use " + tp.Label + " screen");
                }
            }

            model.ReferenceScreens = new SelectList(
                keyValuePairs,
                "Key",
                "Value",
                type.Entity.Screen.ReferenceId);

            InstalledProjectTemplate template = Controller.ProjectTemplateManager.Get(type.Entity.TemplateId);

            // Synonyms share a number: each attribute is offered once.
            foreach (ItemAttributeVisibility field in Enum.GetValues(typeof(ItemAttributeVisibility)).Cast<ItemAttributeVisibility>().Distinct())
            {
                // The attributes listed here are never offered on any of the three screens.
                switch (field)
                {
                    case ItemAttributeVisibility.Unknown:
                    case ItemAttributeVisibility.TimeScale:
                    case ItemAttributeVisibility.TimeGrouping:
                    case ItemAttributeVisibility.IssueVisibility:
                    case ItemAttributeVisibility.IpAddress:
                    case ItemAttributeVisibility.Comments:
                    case ItemAttributeVisibility.StatusVisibility:
                    case ItemAttributeVisibility.StatusColor:
                        continue;
                    case ItemAttributeVisibility.Active:
                    case ItemAttributeVisibility.ApproxDate:
                        continue;
                }

                // Create and Edit each have their own exclusion list. Attributes that pass both
                // filters are offered on both screens.
                if (!InCreateExclusionList(field))
                {
                    model.Create.Attributes.Add(new ScreenFieldOptionsModel()
                    {
                        Field = new ScreenField()
                        {
                            Id = field.ToString(),
                            Type = FieldType.Base,
                            Label = LocalizationHelper.FromAttributeToResource(Controller.UserContext, template.TemplateKey, field)
                        }
                    });
                }

                if (!InEditExclusionList(field))
                {
                    model.Edit.Attributes.Add(new ScreenFieldOptionsModel()
                    {
                        Field = new ScreenField()
                        {
                            Id = field.ToString(),
                            Type = FieldType.Base,
                            Label = LocalizationHelper.FromAttributeToResource(Controller.UserContext, template.TemplateKey, field)
                        }
                    });
                }

                // On the View screen each base attribute goes either into the content area or into
                // the attribute area, never both.
                if (ScreensHelper.IsContent(field))
                {
                    model.View.Content.Add(new ScreenFieldOptionsModel()
                    {
                        Field = new ScreenField()
                        {
                            Id = field.ToString(),
                            Type = FieldType.Base,
                            Label = LocalizationHelper.FromAttributeToResource(Controller.UserContext, template.TemplateKey, field)
                        }
                    });
                }
                else
                {
                    model.View.Attributes.Add(new ScreenFieldOptionsModel()
                    {
                        Field = new ScreenField()
                        {
                            Id = field.ToString(),
                            Type = FieldType.Base,
                            Label = LocalizationHelper.FromAttributeToResource(Controller.UserContext, template.TemplateKey, field)
                        }
                    });
                }
            }

            // Custom fields of this template are offered on all three screens with no exclusions.
            // On View, ScreensHelper decides content or attribute by the field id.
            foreach (CustomFieldDto field in Controller.CustomFieldManager.GetAll().FindAll(c => c.Entity.TemplateId == type.Entity.TemplateId))
            {
                model.Create.Attributes.Add(new ScreenFieldOptionsModel()
                {
                    Field = new ScreenField()
                    {
                        Id = field.Entity.Id.ToString(),
                        Type = FieldType.Custom,
                        Label = field.TranslatedLabel
                    }
                });

                model.Edit.Attributes.Add(new ScreenFieldOptionsModel()
                {
                    Field = new ScreenField()
                    {
                        Id = field.Entity.Id.ToString(),
                        Type = FieldType.Custom,
                        Label = field.TranslatedLabel
                    }
                });

                if (ScreensHelper.IsContent(Controller, field.Entity.Id))
                {
                    model.View.Content.Add(new ScreenFieldOptionsModel()
                    {
                        Field = new ScreenField()
                        {
                            Id = field.Entity.Id.ToString(),
                            Type = FieldType.Custom,
                            Label = field.TranslatedLabel
                        }
                    });
                }
                else
                {
                    model.View.Attributes.Add(new ScreenFieldOptionsModel()
                    {
                        Field = new ScreenField()
                        {
                            Id = field.Entity.Id.ToString(),
                            Type = FieldType.Custom,
                            Label = field.TranslatedLabel
                        }
                    });
                }
            }

            // Item-pane app widgets are offered as attributes on all three screens and are keyed
            // by AppControlGuid.
            var itemPaneAppControls = AppManager.Instance.ItemPaneAttributeWidgetsGet();

            foreach (var ipw in itemPaneAppControls)
            {
                var appName = AppManager.Instance.GetAppName(ipw.AppGuid);

                // Widgets whose app name is empty are grouped under the fallback name "App".
                if (appName.IsEmpty())
                {
                    appName = "App";
                }

                model.Create.Attributes.Add(new ScreenFieldOptionsModel()
                {
                    Field = new ScreenField()
                    {
                        Id = ipw.AppControlGuid,
                        Type = FieldType.AppControl,
                        Label = AppManager.Instance.ItemPaneAttributeWidgetsCaption(Controller, Controller.UserContext, Controller.GeminiContext, Controller.Cache, ipw.AppGuid, ipw.AppControlGuid, null)
                    },
                    AppName = appName
                });

                model.Edit.Attributes.Add(new ScreenFieldOptionsModel()
                {
                    Field = new ScreenField()
                    {
                        Id = ipw.AppControlGuid,
                        Type = FieldType.AppControl,
                        Label = AppManager.Instance.ItemPaneAttributeWidgetsCaption(Controller, Controller.UserContext, Controller.GeminiContext, Controller.Cache, ipw.AppGuid, ipw.AppControlGuid, null)
                    },
                    AppName = appName
                });

                model.View.Attributes.Add(new ScreenFieldOptionsModel()
                {
                    Field = new ScreenField()
                    {
                        Id = ipw.AppControlGuid,
                        Type = FieldType.AppControl,
                        Label = AppManager.Instance.ItemPaneAttributeWidgetsCaption(Controller, Controller.UserContext, Controller.GeminiContext, Controller.Cache, ipw.AppGuid, ipw.AppControlGuid, null)
                    },
                    AppName = appName
                });
            }

            // Item-content app widgets are offered only in the View screen's content area.
            var itemContentAppControls = AppManager.Instance.ItemContentWidgetsGet();

            foreach (var icw in itemContentAppControls)
            {
                var appName = AppManager.Instance.GetAppName(icw.AppGuid);

                if (appName.IsEmpty())
                {
                    appName = "App";
                }

                model.View.Content.Add(new ScreenFieldOptionsModel()
                {
                    Field = new ScreenField()
                    {
                        Id = icw.AppControlGuid,
                        Type = FieldType.AppControl,
                        Label = AppManager.Instance.ItemContentWidgetsCaption(Controller, Controller.UserContext, Controller.GeminiContext, Controller.Cache, icw.AppGuid, icw.AppControlGuid, null)
                    },
                    AppName = appName
                });
            }

            // A linked type shows the referenced type's layout, so the checked fields reflect the
            // screen that is actually in use.
            if (type.Entity.Screen.ReferenceId > 0)
            {
                var refType = Controller.GeminiContext.Meta.TypeGet(type.Entity.Screen.ReferenceId);

                type.Entity.Screen = Controller.MetaManager.Convert(new IssueType(refType)).Entity.Screen;
            }

            // Create and Edit are matched against attributes only. Only View also looks in the
            // content area.
            SetFields(type.Entity.Screen.Create, model.Create, false);

            SetFields(type.Entity.Screen.Edit, model.Edit, false);

            SetFields(type.Entity.Screen.View, model.View, true);

            // All six lists are sorted after SetFields has marked them, so checked and unchecked
            // options are sorted together.
            model.Create.Content.Sort();

            model.Create.Attributes.Sort();

            model.Edit.Content.Sort();

            model.Edit.Attributes.Sort();

            model.View.Content.Sort();

            model.View.Attributes.Sort();

            model.Id = type.Entity.Id;

            // Every project group is offered, and the saved ProjectGroups on each field determine
            // what the view preselects.
            model.ProjectGroups = new MultiSelectList(Controller.ProjectGroupManager.GetAll(), "Id", "Name");

            return model;
        }

        private bool InCreateExclusionList(ItemAttributeVisibility field)
        {
            switch (field)
            {
                case ItemAttributeVisibility.Id:
                case ItemAttributeVisibility.Number:
                case ItemAttributeVisibility.ReporterName:
                case ItemAttributeVisibility.UserName:
                case ItemAttributeVisibility.Modified:
                case ItemAttributeVisibility.Created:
                case ItemAttributeVisibility.PeriodAdded:
                case ItemAttributeVisibility.PeriodUpdated:
                case ItemAttributeVisibility.Votes:
                case ItemAttributeVisibility.InvestigationCause:
                case ItemAttributeVisibility.InvestigationCorrectiveActions:
                case ItemAttributeVisibility.InvestigationOutcome:
                case ItemAttributeVisibility.InvestigationStatus:
                case ItemAttributeVisibility.InvestigationStartDate:
                case ItemAttributeVisibility.InvestigationEndDate:
                case ItemAttributeVisibility.Investigation:
                    return true;
            }

            return false;
        }

        private bool InEditExclusionList(ItemAttributeVisibility field)
        {
            switch (field)
            {
                case ItemAttributeVisibility.Id:
                case ItemAttributeVisibility.Number:
                case ItemAttributeVisibility.ReporterName:
                case ItemAttributeVisibility.UserName:
                case ItemAttributeVisibility.Modified:
                case ItemAttributeVisibility.Created:
                case ItemAttributeVisibility.PeriodAdded:
                case ItemAttributeVisibility.PeriodUpdated:
                case ItemAttributeVisibility.Votes:
                case ItemAttributeVisibility.InvestigationCause:
                case ItemAttributeVisibility.InvestigationCorrectiveActions:
                case ItemAttributeVisibility.InvestigationOutcome:
                case ItemAttributeVisibility.InvestigationStatus:
                case ItemAttributeVisibility.InvestigationStartDate:
                case ItemAttributeVisibility.Investigation:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Marks each saved field as checked in the offered lists. A saved field is matched to an
        /// option by both FieldType and Id. On a match, the saved field takes over the option's
        /// Field so its Required, ProjectGroups and Sequence carry into the view, and it gets the
        /// option's freshly localized label. A saved field with no matching option, such as an
        /// excluded attribute or a removed widget, is skipped without error.
        /// </summary>
        public void SetFields(List<ScreenField> fields, ScreenFieldContainerModel container, bool isViewScreen)
        {
            foreach (var field in fields)
            {
                ScreenFieldOptionsModel fieldOption = null;

                switch (field.Type)
                {
                    case FieldType.Base:

                        // This uses the same content test as GetScreen, so a base field is looked
                        // up in the list it was added to.
                        if (isViewScreen && ScreensHelper.IsContent(field.Id.ToEnum<ItemAttributeVisibility>()))
                        {
                            fieldOption = container.Content.Find(f => f.Field.Type == FieldType.Base && f.Field.Id == field.Id);
                        }
                        else
                        {
                            fieldOption = container.Attributes.Find(f => f.Field.Type == FieldType.Base && f.Field.Id == field.Id);
                        }
                        break;

                    case FieldType.AppControl:

                        // The content or attribute placement of app widgets isn't recorded, so
                        // attributes are searched first. On View, content is tried next when
                        // nothing matched.
                        fieldOption = container.Attributes.Find(f => f.Field.Type == FieldType.AppControl && f.Field.Id == field.Id);

                        if (isViewScreen && fieldOption == null)
                        {
                            fieldOption = container.Content.Find(f => f.Field.Type == FieldType.AppControl && f.Field.Id == field.Id);
                        }

                        break;

                    case FieldType.Custom:

                        if (isViewScreen && ScreensHelper.IsContent(Controller, field.Id.ToInt()))
                        {
                            fieldOption = container.Content.Find(f => f.Field.Type == FieldType.Custom && f.Field.Id == field.Id);
                        }
                        else
                        {
                            fieldOption = container.Attributes.Find(f => f.Field.Type == FieldType.Custom && f.Field.Id == field.Id);
                        }

                        break;
                }

                if (fieldOption != null)
                {
                    field.Label = fieldOption.Field.Label;

                    fieldOption.Field = field;

                    fieldOption.Checked = true;
                }
            }
        }

        /// <summary>
        /// Builds the workflow editor model with one entry per status of the selected template.
        /// Position and transitions are read from the referenced type's workflow when a reference
        /// is set, or from the type's own workflow otherwise. Statuses missing from the workflow
        /// appear at position 0,0 with no transitions.
        /// </summary>
        private TemplatesWorkflowModel GetWorkflowModel(IssueTypeDto type)
        {
            TemplatesWorkflowModel model = new TemplatesWorkflowModel();

            model.Id = type.Entity.Id;

            model.Process = type.Entity.Label;

            var tempTypes = Controller.GeminiContext.Meta.TypeGet().FindAll(t => t.TemplateId == type.Entity.TemplateId);

            var types = tempTypes.OrderBy(t => t.Sequence).ToList();

            Dictionary<int, string> keyValuePairs = new Dictionary<int, string>();

            keyValuePairs.Add(0, string.Empty);

            foreach (var tp in types)
            {
                // The same single-level rule as the screen references applies: only types with
                // their own workflow can be chosen, and never the type itself.
                if (tp.Id != type.Entity.Id && tp.Workflow.ReferenceId == 0)
                {
                    keyValuePairs.Add(tp.Id, $"Use {tp.Label} workflow");
                }
            }

            model.ReferenceWorkflows = new SelectList(
                keyValuePairs,
                "Key",
                "Value",
                type.Entity.Workflow.ReferenceId);

            model.AllowAll = type.Entity.Workflow.AllowAll;

            ItemWorkflow workflow = null;

            var statuses = Controller.MetaManager.StatusGetAll(GetTemplateId());

            if (type.Entity.Workflow.ReferenceId > 0)
            {
                var refType = Controller.GeminiContext.Meta.TypeGet(type.Entity.Workflow.ReferenceId);

                workflow = Controller.MetaManager.Convert(new IssueType(refType)).Entity.Workflow;
            }
            else
            {
                workflow = type.Entity.Workflow;
            }

            foreach (var status in statuses)
            {
                TemplatesWorkflowEditModel editModel = new TemplatesWorkflowEditModel();

                // Workflow entries whose status no longer exists in the template are never
                // visited, because the loop runs over the template's statuses.
                var result = workflow.Status.Find(t => t.StatusId == status.Entity.Id);

                editModel.top = result == null ? "0" : result.Top.ToString();

                editModel.left = result == null ? "0" : result.Left.ToString();

                editModel.id = status.Entity.Id.ToString();

                editModel.label = status.Entity.Label;

                editModel.color = status.Entity.Color;

                if (result != null)
                {
                    // Transitions to statuses outside the template are dropped, so the transitions
                    // and groups strings are built from the same filtered list and stay aligned.
                    var items = result.Transitions.FindAll(f => statuses.Find(s => s.Entity.Id == f.StatusId) != null);

                    editModel.transitions = items.Select(t => t.StatusId).ToDelimited("|");

                    StringBuilder builder = new StringBuilder(100);

                    foreach (var item in items)
                    {
                        builder.Append(item.Groups.ToDelimited(","));

                        // Every group segment is followed by '|', including the last one. For
                        // example, transitions to 3 with groups [1,2] and to 5 with groups [4]
                        // produce transitions "3|5" and groups "1,2|4|". SaveData splits these
                        // back by index, and the trailing empty segment is never read.
                        builder.Append('|');
                    }

                    editModel.groups = builder.ToString();
                }

                model.Workflow.Add(editModel);
            }

            return model;
        }
    }
}
