/*
 * Exports an installed project template as a zip archive. GetTemplate reads the template's
 * severities, priorities, resolutions, time types, link types, statuses, custom fields and process
 * types from the context, then rebuilds the template's lists from them. Along the way it records
 * icon paths in _images. SaveTemplate calls GetTemplate first, then adds each existing icon file,
 * the template's resource.xml if present, and a JSON manifest. Cross-references between entries,
 * such as screen and workflow references, status transitions and custom screen fields, are written
 * as labels or names rather than database ids.
 */
using Ionic.Zip;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.ProjectTemplates;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Infrastructure
{
    public class ProjectTemplateExporter
    {
        /// <summary>
        /// Source of the installed template, the meta lists and the custom fields used by
        /// GetTemplate.
        /// </summary>
        GeminiContext _context;
        /// <summary>
        /// Icon paths as stored on the meta entries, relative to the application base directory.
        /// GetTemplate appends to this list and SaveTemplate reads it, so the list persists for the
        /// instance's lifetime.
        /// </summary>
        List<string> _images = new List<string>();

        /// <summary>
        /// Hidden so an exporter is always created with a context.
        /// </summary>
        private ProjectTemplateExporter() { }
        public ProjectTemplateExporter(GeminiContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns the text after the last forward slash, e.g. "images/severity/bug.png" gives
        /// "bug.png". With no slash, LastIndexOf gives -1, so the whole string comes back.
        /// Backslashes are not treated as separators.
        /// </summary>
        private string GetRawImagePath(string imagePath)
        {
            return imagePath.Substring(imagePath.LastIndexOf("/") + 1);
        }

        /// <summary>
        /// The optional key and name only change the manifest. They are applied after the resource
        /// file is located, so the installed files are still found under the original key.
        /// </summary>
        public ZipFile SaveTemplate(int templateId, string templateKey = null, string templateName = null)
        {

            var template = GetTemplate(templateId);
            ZipFile zip = new ZipFile();

            // Distinct drops repeated stored paths. addedImages then dedupes by bare file name,
            // because every file lands in the zip root. For example, "a/x.png" and "b/x.png" would
            // otherwise collide, so only the first is added.
            _images = _images.Distinct().ToList();
            List<string> addedImages = new List<string>();

            for (int i = 0; i < _images.Count; i++)
            {
                // Rewrites the entry in place to an absolute path. Path.Combine returns the second
                // argument unchanged when it is already rooted.
                _images[i] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _images[i]);

                if (File.Exists(_images[i]))
                {
                    string image;

                    image = GetRawImagePath(_images[i]);

                    if (!addedImages.Contains(image))
                    {
                        // An empty directory name puts the file at the archive root, matching the
                        // bare names written into the Image fields by GetTemplate.
                        zip.AddFile(_images[i], string.Empty);
                        addedImages.Add(image);
                    }
                }
            }

            // Uses the template's installed key, read before any override, to find
            // app_data\templates\<key>\resource.xml under the base directory.
            var resourcePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_data\\templates\\", template.TemplateKey, "resource.xml");

            if (File.Exists(resourcePath))
                zip.AddFile(resourcePath, string.Empty);

            if (templateKey != null)
                template.TemplateKey = templateKey;

            if (templateName != null)
                template.Name = templateName;

            // The manifest is the whole template, including any key or name override, serialized
            // to JSON as UTF-8.
            zip.AddEntry("template.manifest", template.ToJson(), Encoding.UTF8);

            // The caller receives an unsaved ZipFile and is responsible for saving and disposing
            // it.
            return zip;
        }

        /// <summary>
        /// Loads the installed template and replaces each of its section lists with entries built
        /// from current meta whose TemplateId matches the installed template's Id. Each pass also
        /// records icon paths in _images for SaveTemplate.
        /// </summary>
        public Template GetTemplate(int templateId)
        {

            var installed = _context.ProjectTemplates.Get(templateId);

            var template = installed.Template;
            // Stamps the exported template with the current license id.
            template.Guid = GeminiApp.GeminiLicense.Id;

            var severities = _context.Meta.SeverityGet().FindAll(s => s.TemplateId == installed.Id);

            // Lists are cleared rather than merged, so the manifest reflects only current meta and
            // not whatever the stored template held.
            if (template.Severity == null)
                template.Severity = new List<Commons.Entity.ProjectTemplates.Severity>();
            else template.Severity.Clear();

            foreach (var severity in severities)
            {
                var newItem = new Commons.Entity.ProjectTemplates.Severity();

                newItem.Color = severity.Color;
                newItem.Image = GetRawImagePath(severity.Image);
                newItem.Label = severity.Label;

                template.Severity.Add(newItem);
                // The full stored path goes to _images for zipping, while the manifest keeps only
                // the bare file name.
                _images.Add(severity.Image);

            }
            var priorities = _context.Meta.PriorityGet().FindAll(s => s.TemplateId == installed.Id);

            if (template.Priority == null)
                template.Priority = new List<Commons.Entity.ProjectTemplates.Priority>();
            else template.Priority.Clear();

            foreach (var priority in priorities)
            {
                var newItem = new Commons.Entity.ProjectTemplates.Priority();

                newItem.Color = priority.Color;
                newItem.Image = GetRawImagePath(priority.Image);
                newItem.Label = priority.Label;

                template.Priority.Add(newItem);
                _images.Add(priority.Image);

            }

            var resolutions = _context.Meta.ResolutionGet().FindAll(s => s.TemplateId == installed.Id);

            if (template.Resolution == null)
                template.Resolution = new List<Commons.Entity.ProjectTemplates.Resolution>();
            else template.Resolution.Clear();

            foreach (var resolution in resolutions)
            {
                var newItem = new Commons.Entity.ProjectTemplates.Resolution();

                // A resolution's IsResolved flag becomes the exported Final flag.
                newItem.Final = resolution.IsResolved;
                newItem.Label = resolution.Label;

                template.Resolution.Add(newItem);
            }

            var timetypes = _context.Meta.TimeTypeGet().FindAll(s => s.TemplateId == installed.Id);

            if (template.Time == null)
                template.Time = new List<Commons.Entity.ProjectTemplates.Time>();
            else template.Time.Clear();

            foreach (var timetype in timetypes)
            {
                var newItem = new Commons.Entity.ProjectTemplates.Time();

                newItem.Label = timetype.Label;

                template.Time.Add(newItem);
            }

            var linkTypes = _context.Meta.LinkTypeGet().FindAll(s => s.TemplateId == installed.Id);

            if (template.Link == null)
                template.Link = new List<Commons.Entity.ProjectTemplates.Link>();
            else template.Link.Clear();

            foreach (var linkType in linkTypes)
            {
                var newItem = new Commons.Entity.ProjectTemplates.Link();

                newItem.Label = linkType.Label;

                template.Link.Add(newItem);
            }

            var statuses = _context.Meta.StatusGet().FindAll(s => s.TemplateId == installed.Id);


            if (template.Status == null)
                template.Status = new List<Commons.Entity.ProjectTemplates.Status>();
            else template.Status.Clear();

            foreach (var status in statuses)
            {
                var newItem = new Commons.Entity.ProjectTemplates.Status();

                newItem.Label = status.Label;
                newItem.Color = status.Color;
                newItem.Final = status.IsFinal;
                newItem.Image = GetRawImagePath(status.Image);

                template.Status.Add(newItem);
                _images.Add(status.Image);
            }


            // Kept as a local list so custom screen fields below can be resolved from numeric id
            // to field name.
            var customFields = _context.CustomFields.GetAll().FindAll(s => s.TemplateId == installed.Id);

            if (template.CustomField == null)
                template.CustomField = new List<Commons.Entity.ProjectTemplates.CustomField>();
            else template.CustomField.Clear();

            foreach (var customField in customFields)
            {
                var newItem = new Commons.Entity.ProjectTemplates.CustomField();

                newItem.CanMultiSelect = customField.CanMultiSelect;
                newItem.Label = customField.Name;
                newItem.ListLimiter = customField.ListLimiter;
                newItem.LookupStaticData = customField.LookupStaticData;
                newItem.MaxLen = customField.MaxLen;
                newItem.MaxValue = customField.MaxValue;
                newItem.MinValue = customField.MinValue;
                newItem.ProjectIdFilter = customField.ProjectIdFilter;
                newItem.RegularExpression = customField.RegularExpression;
                newItem.ScreenDescription = customField.ScreenDescription;
                newItem.ScreenLabel = customField.ScreenLabel;
                newItem.ScreenTooltip = customField.ScreenTooltip;
                newItem.ShowInAttributes = customField.ShowInAttributes;
                newItem.Type = customField.Type;
                newItem.LookupName = customField.LookupName;
                newItem.LookupSortField = customField.LookupSortField;
                newItem.LookupTextField = customField.LookupTextField;
                newItem.LookupValueField = customField.LookupValueField;
                newItem.CanFilter = customField.CanFilter;

                template.CustomField.Add(newItem);
            }



            // Each meta type becomes a Process holding its screen layout and workflow.
            var types = _context.Meta.TypeGet().FindAll(s => s.TemplateId == installed.Id);

            if (template.Process == null)
                template.Process = new List<Commons.Entity.ProjectTemplates.Process>();
            else template.Process.Clear();

            foreach (var type in types)
            {
                var newItem = new Commons.Entity.ProjectTemplates.Process();

                newItem.Label = type.Label;
                newItem.Color = type.Color;
                newItem.Image = GetRawImagePath(type.Image);
                newItem.TheScreen = new Commons.Entity.ProjectTemplates.Process.Screen();
                newItem.TheWorkflow = new Commons.Entity.ProjectTemplates.Process.Workflow();
                newItem.Tag = type.Tag;

                // A positive ReferenceId means the screen is borrowed from another type. That type
                // is looked up among all types, not just this template's, and exported by label.
                // If the lookup fails, UseFromProcessRef is left as the new Screen holds it.
                if (type.Screen.ReferenceId > 0)
                {
                    var screens = _context.Meta.TypeGet().Find(t => t.Id == type.Screen.ReferenceId);

                    if (screens != null && screens.Id > 0)
                        newItem.TheScreen.UseFromProcessRef = screens.Label;
                }
                else
                    newItem.TheScreen.UseFromProcessRef = string.Empty;


                _images.Add(type.Image);

                // The Create, Edit and View loops differ only in which screen flag they set. A
                // field shown on all three screens therefore yields three separate ScreenItems.
                foreach (var create in type.Screen.Create)
                {

                    var newField = new Commons.Entity.ProjectTemplates.Process.Screen.ScreenItem();

                    newField.CreateScreen = true;
                    // Starts as the raw id. Internal fields also get InternalField parsed from the
                    // id, with Hide as the fallback. Custom field ids are converted to int and
                    // replaced by the field's name when it belongs to this template; otherwise the
                    // raw id string stays.
                    newField.ExternalFieldRef = create.Id;
                    if (create.Type == Commons.Meta.ScreenField.FieldType.Internal)
                        newField.InternalField = create.Id.ToEnum<ItemAttributeVisibility>(ItemAttributeVisibility.Hide);
                    else if (create.Type == Commons.Meta.ScreenField.FieldType.Custom)
                    {
                        var cfId = create.Id.ToInt();
                        var cf = customFields.Find(c => c.Id == cfId);

                        if (cf != null)
                            newField.ExternalFieldRef = cf.Name;
                    }

                    // Widget and custom fields are flagged from the field type; internal fields
                    // leave both flags false.
                    newField.IsExternalCustomField = create.Type == Commons.Meta.ScreenField.FieldType.Custom;
                    newField.IsExternalWidgetField = create.Type == Commons.Meta.ScreenField.FieldType.Widget;
                    newField.IsRequired = create.Required;
                    newField.Groups = create.ProjectGroups;
                    newItem.TheScreen.Item.Add(newField);
                }

                foreach (var edit in type.Screen.Edit)
                {
                    var newField = new Commons.Entity.ProjectTemplates.Process.Screen.ScreenItem();

                    newField.EditScreen = true;
                    newField.ExternalFieldRef = edit.Id;
                    if (edit.Type == Commons.Meta.ScreenField.FieldType.Internal)
                        newField.InternalField = edit.Id.ToEnum<ItemAttributeVisibility>(ItemAttributeVisibility.Hide);
                    else if (edit.Type == Commons.Meta.ScreenField.FieldType.Custom)
                    {
                        var cfId = edit.Id.ToInt();
                        var cf = customFields.Find(c => c.Id == cfId);

                        if (cf != null)
                            newField.ExternalFieldRef = cf.Name;
                    }

                    newField.IsExternalCustomField = edit.Type == Commons.Meta.ScreenField.FieldType.Custom;
                    newField.IsExternalWidgetField = edit.Type == Commons.Meta.ScreenField.FieldType.Widget;
                    newField.IsRequired = edit.Required;
                    newField.Groups = edit.ProjectGroups;
                    newItem.TheScreen.Item.Add(newField);
                }

                foreach (var view in type.Screen.View)
                {
                    var newField = new Commons.Entity.ProjectTemplates.Process.Screen.ScreenItem();

                    newField.ViewScreen = true;
                    newField.ExternalFieldRef = view.Id;
                    if (view.Type == Commons.Meta.ScreenField.FieldType.Internal)
                        newField.InternalField = view.Id.ToEnum<ItemAttributeVisibility>(ItemAttributeVisibility.Hide);
                    else if (view.Type == Commons.Meta.ScreenField.FieldType.Custom)
                    {
                        var cfId = view.Id.ToInt();
                        var cf = customFields.Find(c => c.Id == cfId);

                        if (cf != null)
                            newField.ExternalFieldRef = cf.Name;
                    }

                    newField.IsExternalCustomField = view.Type == Commons.Meta.ScreenField.FieldType.Custom;
                    newField.IsExternalWidgetField = view.Type == Commons.Meta.ScreenField.FieldType.Widget;
                    newField.IsRequired = view.Required;
                    newField.Groups = view.ProjectGroups;
                    newItem.TheScreen.Item.Add(newField);
                }



                // Built separately and assigned at the end, replacing the empty Workflow created
                // above.
                var wf = new Solvalix.Gemini.Commons.Entity.ProjectTemplates.Process.Workflow();

                wf.UseFromProcessRef = string.Empty;

                wf.AllowAll = type.Workflow.AllowAll;

                // A positive ReferenceId borrows another type's workflow. Unlike the screen
                // lookup, this searches only this template's types. Status items are exported only
                // when there is no reference.
                if (type.Workflow.ReferenceId > 0)
                {

                    var t = types.Find(tx => tx.Id == type.Workflow.ReferenceId);

                    if (t != null && t.Id > 0)
                        wf.UseFromProcessRef = t.Label;
                }
                else
                {

                    foreach (var wi in type.Workflow.Status)
                    {
                        var workflowItem = new Solvalix.Gemini.Commons.Entity.ProjectTemplates.Process.Workflow.WorkflowItem();


                        // Designer coordinates are stored as strings.
                        workflowItem.Left = wi.Left.ToString();
                        workflowItem.Top = wi.Top.ToString();
                        // The status is exported by label. A status from another template is not
                        // found, leaving StatusFieldRef unset.
                        var sRef = statuses.Find(tx => tx.Id == wi.StatusId);
                        if (sRef != null && sRef.Id > 0)
                            workflowItem.StatusFieldRef = sRef.Label;

                        workflowItem.TransitionStatusFieldRef = new List<string>();
                        // Transitions to statuses outside this template are skipped. Groups is
                        // added in step with TransitionStatusFieldRef, so index i of Groups
                        // belongs to the transition at index i.
                        foreach (var transition in wi.Transitions)
                        {
                            var t = statuses.Find(tx => tx.Id == transition.StatusId);

                            if (t != null && t.Id > 0)
                            {
                                workflowItem.TransitionStatusFieldRef.Add(t.Label);
                                workflowItem.Groups.Add(transition.Groups);
                            }
                        }

                        wf.Item.Add(workflowItem);
                    }
                }

                newItem.TheWorkflow = wf;
                template.Process.Add(newItem);
            }
            // The returned template is the installed instance, modified in place with the rebuilt
            // lists and the license Guid.
            return template;
        }
    }
}
