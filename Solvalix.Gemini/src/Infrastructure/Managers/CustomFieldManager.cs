/*
 * Manages custom field definitions and their values on issues. It turns definitions into
 * translated DTOs, formats stored values as display HTML, builds form field models, applies posted
 * values to an issue with audit entries, and loads lookup lists. Issue-level methods get
 * definitions through CustomFieldDefinitions, which keeps one template's definitions on this
 * instance, so lookup entries loaded on demand stay on those definitions for later calls with that
 * template. Multi-value and attachment data use '|' as the separator. Form fields are named cf_
 * plus the field id, which SaveEdit parses back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Models;
using Permissions = Solvalix.Gemini.Commons.Permissions;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class CustomFieldManager : BaseManager<CustomField, CustomFieldDto, Contracts.Business.ICustomFields, Contracts.Caching.ICustomFieldCache>
    {
        /// <summary>
        /// Definitions for one template, kept for the lifetime of this manager. The entries are new
        /// CustomField objects built from the cache's ones, so lookup lists assigned to them live
        /// here and not on the cached objects.
        /// </summary>
        private List<CustomField> _customFieldDefinitions;

        private List<CustomField> CustomFieldDefinitions(CustomField.UsedInType type, int templateId)
        {
            // The held list is dropped when it is empty or when its first entry belongs to another
            // template. For example, after template 5 is loaded, a call with 5 reuses the list and
            // a call with 7 reloads it. Only the first entry is checked, so a list loaded with
            // templateId 0 is reused by a later call with 0 only when that first entry has
            // TemplateId 0.
            if (_customFieldDefinitions != null && ((_customFieldDefinitions.Count > 0 && _customFieldDefinitions[0].TemplateId != templateId) || _customFieldDefinitions.Count == 0))
            {
                _customFieldDefinitions = null;
            }

            if (_customFieldDefinitions == null)
            {
                // A templateId of 0 acts as a wildcard, so every cached field passes the filter
                // whatever its own template.
                _customFieldDefinitions = Cache.CustomFields.FindAll(c => c.TemplateId == templateId || templateId == 0);
                 
                // Each entry is replaced with a new CustomField constructed from the cached one,
                // so the LookupData assignments below and later AddRange calls act on these
                // instances.
                for(int i = 0;i<_customFieldDefinitions.Count;i++)
                    _customFieldDefinitions[i] = new CustomField(_customFieldDefinitions[i]);
                                
                // Dynamic lookups on list and combo fields start with an empty list.
                // GetCustomFieldsDto and GetField fill that list through LoadLookup the first time
                // it is needed and find the entries here on later calls. Static lookups keep the
                // LookupData they were built with.
                _customFieldDefinitions.FindAll(c => (c.IsList || c.IsCombo) && !c.IsStaticLookup).ForEach(c => { c.LookupData = new List<CustomFieldLookupData>(); });
            }

            return _customFieldDefinitions;
        }

        /// <summary>
        /// Builds a manager that shares the cache, user context and Gemini context of another
        /// manager.
        /// </summary>
        public CustomFieldManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }

        /// <summary>
        /// Hands the base class the custom field business layer and the custom field cache from the
        /// given containers. Definitions are loaded lazily on the first CustomFieldDefinitions
        /// call.
        /// </summary>
        public CustomFieldManager(Contracts.Caching.ICacheContainer cache, UserContext userContext, Contracts.Business.IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext, geminiContext.CustomFields, cache.CustomFields)
        {
            _customFieldDefinitions = null;
        }

        public CustomFieldDto Get(string name)
        {
            // Finds a definition by name with an invariant-culture, case-insensitive match over
            // every cached field. When no name matches, Find yields null and that null is what
            // reaches Convert.
            return Convert(MyCache.GetAll().Find(c => c.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)));
        }

        public List<CustomFieldDto> GetByProject(int projectId)
        {
            // Template 0 is used when the project id is 0 or the project is not in the cache, so
            // GetByTemplate is asked for template 0 in those cases.
            int templateId = 0;

            if (projectId != 0)
            {
                var project = Cache.Projects.Get(projectId);

                if (project != null)
                    templateId = project.TemplateId;
            }

            return Convert(Cache.CustomFields.GetByTemplate(templateId));
        }

        protected override CustomFieldDto ConvertInternal(CustomField entity)
        {
            // Label, description and tooltip are each looked up as an Attribute translation, keyed
            // by the property name and the field id, in the user's language. The screen text is
            // the fallback content.
            var custom = new CustomFieldDto(entity)
            {
                TranslatedLabel = GetTranslation("label", entity.Id, entity.ScreenLabel),
                TranslatedDescription = GetTranslation("description", entity.Id, entity.ScreenDescription),
                TranslatedTooltip = GetTranslation("tooltip", entity.Id, entity.ScreenTooltip)
            };

            return custom;
        }

        /// <summary>
        /// Get all custom fields that are used in the given area
        /// </summary>
        public List<CustomField> GetAll(CustomField.UsedInType usedIn)
        {
            // UsedIn is a flag set, and a field is returned only when it has every bit in usedIn.
            // For example, asking for two combined areas skips a field marked for only one of
            // them.
            return Cache.CustomFields.FindAll(c => (c.UsedIn & usedIn) == usedIn);
        }

        /// <summary>
        /// Reads the file name out of attachment data, which the file overload of SaveEdit stores
        /// as name|content type|length. For example, "plan.pdf|application/pdf|2048" gives
        /// "plan.pdf". Empty data gives an empty string, as does data that does not split into
        /// exactly three parts, including a file name that itself holds '|'.
        /// </summary>
        public string GetAttachmentName(string data)
        {
            if (!data.HasValue())
                return string.Empty;

            var parts = data.Split(new char[] { '|' });
            
            if (parts == null || parts.Length != 3)
                return string.Empty;

            return parts[0];
        }

        /// <summary>
        /// Builds display rows for an issue's stored values plus every definition of the issue's
        /// template that has no stored value. The customFields list passed in is extended in place
        /// with placeholder entries, so the caller's list grows. Each row gets a translated title,
        /// the field name and type, and HTML-ready FormattedData chosen by type. A value whose
        /// definition is not in the template list is still returned, only without those details.
        /// </summary>
        public CustomFieldDataDto.CustomFieldDataList GetCustomFieldsDto(IssueDto issue, List<CustomFieldData> customFields)
        {
            // Capacity is taken from the count before placeholders are added; the list grows as
            // needed.
            var uiFields = new CustomFieldDataDto.CustomFieldDataList(customFields.Count);

            var customFieldDefinitions = CustomFieldDefinitions(CustomField.UsedInType.Issue, issue.Project.TemplateId);

            // add attributes not present in issue but are assinged to project or all projects
            var missingFields = customFieldDefinitions.FindAll(c => customFields.Find(f => f.CustomFieldId == c.Id) == null);

            // Placeholders carry the current user, the issue and the project but no data, so they
            // format like a field with no value.
            missingFields.ForEach(m => customFields.Add(new CustomFieldData { 
                        CustomFieldId = m.Id,
                        UserId = UserContext.User.Entity.Id,
                        IssueId = issue.Id,
                        ProjectId = issue.Entity.ProjectId
                    }));
            
            foreach (var customField in customFields)
            {
                var customFieldDto = new CustomFieldDataDto(customField);

                var customFieldDefinition = customFieldDefinitions.Find(c => c.Id == customField.CustomFieldId);

                if (customFieldDefinition != null)
                {
                    // The title uses the same translation key and fallback as GetTranslation.
                    customFieldDto.Title = TranslationManager.Instance.GetContent(Permissions.TranslationConstants.GetKey(Permissions.TranslatableEntities.Attribute, "label", customFieldDefinition.Id), 
                                                                                  customFieldDefinition.ScreenLabel, 
                                                                                  UserContext.User.Entity.Language);

                    customFieldDto.Name = customFieldDefinition.Name;
                    customFieldDto.ShowInline = customFieldDefinition.ShowInAttributes;

                    customFieldDto.Type = customFieldDefinition.Type;

                    switch(customFieldDefinition.Type)
                    {
                        case CustomField.TYPE_ATTACHMENT:
        
                            // An attachment renders as a link only when its data yields a file
                            // name. The link target is the site URL followed by the navigation
                            // helper's path, and the visible file name is HTML-encoded.
                            if(customField.Data.HasValue())
                            {
                            var fileName = GetAttachmentName(customField.Data);

                            if(fileName.HasValue())
                            customFieldDto.FormattedData = String.Format("<a href='{0}{1}'>{2}</a>", UserContext.Url,
                                                       Helpers.NavigationHelper.GetAttachmentCustomFieldUrl(issue.Entity.ProjectId,
                                                        issue.Project.EscapedCode, issue.Id, UserContext.Card.Id, fileName, customField.Id,issue.AsOf), Microsoft.Security.Application.Encoder.HtmlEncode(fileName));
                            }

                        break;
                        case CustomField.TYPE_CHECKBOX:

                           // Any non-empty data counts as checked here, whereas GetField looks for
                           // "y".
                           if(customField.Data.HasValue())                          
                            customFieldDto.FormattedData = "<span class='fonticon-box-checked'></span>";
                            else
                             customFieldDto.FormattedData = "<span class='fonticon-box'></span>";                            
                        break;
                        
                        case CustomField.TYPE_DROPDWON:
                        case CustomField.TYPE_MULTI_SELECT:
                        case CustomField.TYPE_LISTBOX:
                        case CustomField.TYPE_USER:
                        case CustomField.TYPE_USER_MULTI_SELECT:
                            
                            // Lookup types show the lookup labels of the stored keys, joined with
                            // ", ".
                            if(customField.Data.HasValue())
                            {
                            // Stored list data has the form key|key|, so "3|7|" splits into "3",
                            // "7" and an empty entry.
                            List<string> itemIds = new List<string>(customField.Data.Split('|'));
    
                            var formattedData = new StringBuilder();

                            List<CustomFieldLookupData> lookup;

                            // Dynamic lookups use entries with no project or with the issue's
                            // project. If none are cached on the definition yet, the project's
                            // entries are loaded and appended to the definition's LookupData, so
                            // later rows and later calls for the same template reuse them.
                            if (customFieldDefinition.IsStaticLookup == false)
                            {
                                var lookupData = customFieldDefinition.LookupData;
                                List<CustomFieldLookupData> filteredList = lookupData.FindAll(l => l.ProjectId.HasValue ? (l.ProjectId == issue.Project.Id && l.ProjectId != null) : true);

                                if (filteredList.Count == 0)
                                {
                                    customFieldDefinition.LookupData.AddRange(LoadLookup(customFieldDefinition, issue.Project.Id));
                                    lookupData = customFieldDefinition.LookupData;
                                    filteredList = lookupData.FindAll(l => l.ProjectId.HasValue ? (l.ProjectId == issue.Project.Id && l.ProjectId != null) : true);
                                }

                                lookup = filteredList;
                            }
                            else
                            {
                                // Static lookups are used unfiltered.
                                lookup = customFieldDefinition.LookupData;
                            }

                            foreach (var value in lookup)
                            {
                                // List fields collect every entry whose key is among the stored
                                // keys, in lookup order. Other fields compare the whole stored
                                // string with each key and stop at the first match.
                                if (customFieldDefinition.IsList)
                                {
                                    if (itemIds.Contains(value.Key))
                                    {
                                        formattedData.Append(value.Value); formattedData.Append(", ");
                                    }
                                }
                                else if (customField.Data == value.Key)
                                {
                                    formattedData.Append(value.Value); formattedData.Append(", "); 
                                    break;
                                }
                            }

                            // Drops the trailing ", ", so "High, Low, " becomes "High, Low". With
                            // no match the text stays empty.
                            if (formattedData.Length > 0)
                                formattedData.Remove(formattedData.Length - 2, 2);

                            customFieldDto.FormattedData = formattedData.ToString();
                            }

                            break;
                        
                        case CustomField.TYPE_DATE:
                             // ToShortDateString formats the date with the current thread culture.
                             customFieldDto.FormattedData = customField.DateData.HasValue ? customField.DateData.Value.ToShortDateString() : string.Empty;
                        break;
                        
                        case CustomField.TYPE_NUMERIC:
                             // Numbers use the default double formatting of the current culture.
                             customFieldDto.FormattedData = customField.NumericData.HasValue ? customField.NumericData.Value.ToString() : string.Empty;
                             break;

                        case CustomField.TYPE_MULTILINE:
                             // Multiline text is HTML, so it passes through the AntiXSS sanitizer
                             // as a fragment. Null or empty data is passed through as is.
                             customFieldDto.FormattedData = customField.Data.HasValue() ? Microsoft.Security.Application.Sanitizer.GetSafeHtmlFragment(customField.Data) : customField.Data;
                             break;

                        case CustomField.TYPE_SINGLELINE:

                            // Line breaks are first normalised to "<br/>" and then back to CRLF,
                            // so both "\n" and "\r\n" become CRLF before encoding. The encoder
                            // turns CRLF into "&#13;&#10;", which is then replaced by "<br/>". The
                            // result is that only the break tags, not user text, end up as markup.
                            customFieldDto.FormattedData = Microsoft.Security.Application.Encoder.HtmlEncode((customField.Data ?? string.Empty).Replace("\r\n", "<br/>").Replace("\n", "<br/>")
                                                                           .Replace("<br/>", "\r\n"))
                                                                           .Replace("&#13;&#10;", "<br/>");
                        break;
                    }
                }

                uiFields.Add(customFieldDto);
            }

            return uiFields;
        }

        /// <summary>
        /// Builds the value a new issue should get from the project's default values for this
        /// definition. It returns null when there are no defaults or no default for this field id.
        /// The issue's reporter is recorded as the user. Attachment fields and any type not listed
        /// below come back with no data set.
        /// </summary>
        public CustomFieldData SetDefaultCustomFields(ProjectDefaultValues defaults, Issue issue, CustomField customFieldDefinition)
        {
            if (defaults != null)
            {
                // Defaults are key/value pairs, with the custom field id as the key and the raw
                // text value as the value.
                var customFieldValue = defaults.Values.CustomFields.Find(c => c.Key == customFieldDefinition.Id);

                if (customFieldValue != null)
                {
                    var customField = new CustomFieldData();

                    customField = new CustomFieldData();
                    customField.IssueId = issue.Id;
                    customField.ProjectId = issue.ProjectId;
                    customField.UserId = issue.ReportedBy;
                    customField.CustomFieldId = customFieldValue.Key;

                        switch (customFieldDefinition.Type)
                        {
                            case CustomField.TYPE_CHECKBOX:
                            case CustomField.TYPE_SINGLELINE:
                            case CustomField.TYPE_MULTILINE:
                            case CustomField.TYPE_MULTI_SELECT:
                            case CustomField.TYPE_DROPDWON:
                            case CustomField.TYPE_LISTBOX:
                            case CustomField.TYPE_USER_MULTI_SELECT:
                            case CustomField.TYPE_USER:
                                // Text and lookup types keep the default text unchanged, including
                                // '|'-separated keys for lists.
                                customField.Data = customFieldValue.Value;

                                break;

                            case CustomField.TYPE_DATE:

                                // Date defaults are parsed from the text by ParseDate.
                                customField.DateData = ParseDate(customFieldValue.Value);
                                break;

                            case CustomField.TYPE_NUMERIC:

                                customField.NumericData = !customFieldValue.Value.HasValue() ? null : (double?)customFieldValue.Value.ToDouble();
                                break;
                        }

                        return customField;
                    }
            }

            return null;
        }

        /// <summary>
        /// Resolves an Attribute translation for the given property and field id in the current
        /// user's language, falling back to defaultValue.
        /// </summary>
        private string GetTranslation(string property, int id, string defaultValue)
        {
            return TranslationManager.Instance.GetContent(Permissions.TranslationConstants.GetKey(Permissions.TranslatableEntities.Attribute, property, id), 
                                                          defaultValue, 
                                                          UserContext.User.Entity.Language);
        }
        
        /// <summary>
        /// Builds the form model for one custom field on the create or edit screen. The value shown
        /// comes first from the issue's stored value, then, on create, from the project default,
        /// and is otherwise empty. Lookup fields also get their option list, cascading settings,
        /// and a blank or Select entry where the screen rules call for one. Returns null when the
        /// field id is not a definition of the issue's template, and also for a type with no case
        /// below.
        /// </summary>
        public BaseFieldModel GetField(Permissions.ItemAction action, ScreenField field, int projectId, IssueDto issue, ProjectDefaultValues defaults, bool moveProject = false)
        {
            // The screen field id holds the custom field id as text.
            var customFieldId = field.Id.ToInt();
            var customFieldDefinitions = CustomFieldDefinitions(CustomField.UsedInType.Issue, issue.Project.TemplateId);
            var customFieldDefinition = customFieldDefinitions.Find(c => c.Id == customFieldId);

            if (customFieldDefinition == null)
                return null;

           
            // get assigned attribute
            var customeField = issue.CustomFields.Find(c => c.Entity.CustomFieldId == customFieldId);
     
            // When the issue is being moved and nothing is stored under this id, a stored value
            // whose Name matches the definition's Name, ignoring case, is used instead.
            if (customeField == null && moveProject)
            {
                if(issue.CustomFields.Count > 0)
                customeField = issue.CustomFields.Find(c => string.Compare(c.Name, customFieldDefinition.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
            }

            // get new attribute defaults
            var customFieldData = action == Permissions.ItemAction.Create ? SetDefaultCustomFields(defaults, issue.Entity, customFieldDefinition) : null;

            // Project defaults above are computed only for the Create action. On edit,
            // customFieldData stays null and each branch falls back to an empty value.
            BaseFieldModel fieldModel = null;

            List<CustomFieldLookupData> lookupData = null;

            switch (customFieldDefinition.Type)
            {
                case CustomField.TYPE_ATTACHMENT:

                    var attachment = new AttachmentFieldModel();

                    // Attachments show only the stored file name; with nothing stored the value is
                    // empty.
                    attachment.Value =  customeField != null ? GetAttachmentName(customeField.Entity.Data) : string.Empty;
                    fieldModel = attachment;
                    break;

                case CustomField.TYPE_CHECKBOX:

                    var checkbox = new CheckBoxFieldModel();

                    // With no stored value the default decides, and any non-empty default counts
                    // as checked. A stored value counts as checked only when it lowercases to "y",
                    // which is what SaveEdit writes. Stored empty data leaves Checked unset.
                    if (customeField == null)
                        checkbox.Checked = customFieldData == null ? false : customFieldData.Data.HasValue();
                    else
                    {
                        if (customeField.Entity.Data.HasValue())
                            checkbox.Checked = customeField.Entity.Data.ToLower() == "y";
                    }

                    fieldModel = checkbox;

                    break;

                case CustomField.TYPE_DROPDWON:
                case CustomField.TYPE_MULTI_SELECT:
                case CustomField.TYPE_LISTBOX:
                case CustomField.TYPE_USER:
                case CustomField.TYPE_USER_MULTI_SELECT:

                    // List fields become list boxes, with an autocomplete variant bound to the
                    // project, and allow multiple selection when the definition can multi-select.
                    // Other lookup fields become combo boxes.
                    if (customFieldDefinition.IsList)
                    {
                        ListBoxFieldModel listBox;

                        if (customFieldDefinition.AutoComplete)
                            listBox = new AutoCompleteListBoxFieldModel(projectId);
                        else
                            listBox = new ListBoxFieldModel();

                            listBox.Multiselect = customFieldDefinition.CanMultiSelect;
                            fieldModel = listBox;
                    }
                    else
                        fieldModel = customFieldDefinition.AutoComplete ? new AutoCompleteComboBoxFieldModel(projectId) : new ComboBoxFieldModel();

                    if (!customFieldDefinition.IsStaticLookup)
                    {
                        List<string> parentSelectedValues = null;
                        // For a cascading child, the parent's stored keys limit the options. If
                        // the parent has no stored value on this issue, parentSelectedValues stays
                        // null and no parent filter applies.
                        if (customFieldDefinition.CascadingParentField != null && customFieldDefinition.CascadingParentField > 0)
                        {

                            var cfd = issue.CustomFields.Find(cf => cf.Entity.CustomFieldId == customFieldDefinition.CascadingParentField);
                            fieldModel.DependentOnField = customFieldDefinition.CascadingParentField.GetValueOrDefault();

                            if (cfd != null)
                                parentSelectedValues = cfd.Entity.Data.SplitEntries("|");
                        }
                        // Asks for the definition's own template; when that equals the issue's
                        // template, the held list is returned without a reload.
                        var fields = CustomFieldDefinitions(CustomField.UsedInType.Issue, customFieldDefinition.TemplateId);

                        // Trigger values mark parent fields. A field that another field cascades
                        // from gets "*", and when it has no parent of its own the second check
                        // turns that into "P". For example, in a chain Country -> Region -> City,
                        // Country gets "P", Region gets "*" and City gets none.
                        if (fields.Any(f => f.CascadingParentField == customFieldDefinition.Id))
                        {
                            fieldModel.CustomFieldTriggerValues = "*";
                        }
                        if (fields.Any(f => f.CascadingParentField == customFieldDefinition.Id))
                        {
                            if (customFieldDefinition.CascadingParentField.GetValueOrDefault() == 0)
                                fieldModel.CustomFieldTriggerValues = "P";
                        }

                        // Keeps entries with no project or with the issue's project. When a parent
                        // filter applies, it keeps only entries whose ParentKey is among the
                        // parent's keys.
                        lookupData = customFieldDefinition.LookupData.FindAll(l => (!l.ProjectId.HasValue || l.ProjectId == issue.Project.Id)
                                                                                  && (parentSelectedValues == null || parentSelectedValues.Contains(l.ParentKey)));
                        // Nothing is cached for this project and parent yet, so entries are
                        // loaded, appended to the definition's LookupData and filtered again.
                        // Autocomplete fields load at most 100 entries, restricted by the parent
                        // keys, and pass the stored data as selected. Other fields load every
                        // entry without a parent restriction in the query, and the filter
                        // afterwards does that work.
                        if (lookupData.Count == 0)
                        {
                            if (customFieldDefinition.AutoComplete)
                            {
                                string current = null;

                                if (customeField != null && customeField.Entity.Data.HasValue())
                                    current = customeField.Entity.Data;

                                customFieldDefinition.LookupData.AddRange(LoadLookup(customFieldDefinition, issue.Project.Id, null, 100, current, null, parentSelectedValues));
                                lookupData = customFieldDefinition.LookupData.FindAll(l => (!l.ProjectId.HasValue || l.ProjectId == issue.Project.Id)
                                                                                          && (parentSelectedValues == null || parentSelectedValues.Contains(l.ParentKey)));

                            }
                            else
                            {
                                customFieldDefinition.LookupData.AddRange(LoadLookup(customFieldDefinition, issue.Project.Id, null));
                                lookupData = customFieldDefinition.LookupData.FindAll(l => (!l.ProjectId.HasValue || l.ProjectId == issue.Project.Id)
                                                                                          && (parentSelectedValues == null || parentSelectedValues.Contains(l.ParentKey)));
                            }
                        }
                        else if (customFieldDefinition.AutoComplete && lookupData.Count > 100)
                        {
                            // An autocomplete field with more than 100 matching entries is cut to
                            // the first 100, and stored selections that fell outside those are put
                            // at the front. For example, with 250 entries and the stored key at
                            // position 180, the result has 101 entries starting with that key.
                            // lookupData is the new list returned by FindAll, so trimming it
                            // leaves the definition's LookupData whole.
                            List<CustomFieldLookupData> currentLookups = new List<CustomFieldLookupData>(); 

                            if(customeField != null && customeField.Entity.Data.HasValue())
                            {                                                               
                                var selectedVals = customeField.Entity.Data.SplitEntries("|");                                

                                // Selections are found before trimming, matching keys without
                                // regard to case.
                                currentLookups = lookupData.FindAll(l => selectedVals.Find(s => String.Compare(l.Key, s, StringComparison.InvariantCultureIgnoreCase) == 0) != null);
                            }

                            lookupData.RemoveRange(100, lookupData.Count - 100);

                            // Only selections missing from the kept 100 are re-inserted, so none
                            // appears twice.
                            List<CustomFieldLookupData> skipList = currentLookups.FindAll(l => lookupData.Find(s => s.Key.Equals(l.Key, StringComparison.InvariantCultureIgnoreCase)) == null);
                            lookupData.InsertRange(0, skipList);
                        }
                    }
                    else
                        lookupData = customFieldDefinition.LookupData;


                    ((ComboBoxFieldModel)fieldModel).Values = GetValues(lookupData);

                    // Stored data takes priority over defaults. Empty segments are dropped, so
                    // "3|7|" gives "3" and "7"; a list selects all of them and a combo takes the
                    // first.
                    if (customeField != null && customeField.Entity.Data.HasValue())
                    {
                        var selectedValues = new List<string>(customeField.Entity.Data.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));

                        if (customFieldDefinition.IsList)
                            ((ListBoxFieldModel)fieldModel).SelectValues = selectedValues;
                        else
                            fieldModel.Value = selectedValues.Count == 0 ? string.Empty : selectedValues[0];
                    }
                    else if (customFieldData != null)
                    {
                        // Default data follows the same rule, except that a combo value only has
                        // its trailing '|' removed.
                        if (customFieldDefinition.IsList)
                            ((ListBoxFieldModel)fieldModel).SelectValues = new List<string>(customFieldData.Data.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
                        else
                            fieldModel.Value = customFieldData.Data.TrimEnd(new char[] { '|' });
                    }

                    // A required combo gets a Select entry with an empty id at the top. An
                    // optional combo, or an optional single-select list, gets a blank first entry
                    // only if the definition allows no selection.
                    if (customFieldDefinition.IsCombo && field.Required)
                    {
                        ((ComboBoxFieldModel)fieldModel).Values.Insert(0, new ListItem { ItemId = string.Empty, ItemLabel = GetResource(ResourceKeys.Select), ItemText = GetResource(ResourceKeys.Select) });
                    }
                    else if (!field.Required && customFieldDefinition.AllowNoSelection && (customFieldDefinition.IsCombo || (customFieldDefinition.IsList && !customFieldDefinition.CanMultiSelect)))
                    {
                        ((ComboBoxFieldModel)fieldModel).Values.Insert(0, new ListItem { ItemId = string.Empty, ItemLabel = string.Empty, ItemText = string.Empty });
                    }

                    break;

                case CustomField.TYPE_DATE:

                    // The date picker uses the user's short date pattern. Its value is the stored
                    // date, then the default, and otherwise null.
                    fieldModel = new DateFieldModel(UserContext.User.CultureInfo.DateTimeFormat.ShortDatePattern) { DateValue = customeField == null ? (customFieldData == null ? null : customFieldData.DateData) : customeField.Entity.DateData };
                    break;

                case CustomField.TYPE_NUMERIC:

                    // Min and max come from the definition, and input is checked against the
                    // user's number format pattern.
                    fieldModel = new NumericFieldModel 
                    { 
                        NumericValue = customeField == null 
                                                    ? (customFieldData == null ? null : customFieldData.NumericData) 
                                                    : customeField.Entity.NumericData,
                        MaxValue = customFieldDefinition.MaxValue,
                        MinValue = customFieldDefinition.MinValue,
                        Decimal = true,
                        Validation = UserContext.User.NumberFormatRegEx
                    };
                    break;

                case CustomField.TYPE_MULTILINE:

                    fieldModel = new HtmlEditorFieldModel { Value = customeField == null ? (customFieldData == null ? string.Empty : customFieldData.Data) : customeField.Entity.Data };
                    break;

                case CustomField.TYPE_SINGLELINE:
                  
                    // MaxLength and RegEx from the definition constrain the text box.
                    fieldModel = new TextBoxFieldModel 
                    { 
                        Value = customeField == null ? (customFieldData == null ? null : customFieldData.Data) : customeField.Entity.Data,
                        MaxLength = customFieldDefinition.MaxLen,
                        RegEx = customFieldDefinition.RegularExpression
                    };
                    break;
            }

            // Every model gets the translated title and tooltip and the id cf_<field id>. SaveEdit
            // parses that id back from the text after the last '_', so "cf_42" gives 42.
            if (fieldModel != null)
            {
                fieldModel.Title = GetTranslation("label", customFieldDefinition.Id, customFieldDefinition.ScreenLabel);
                fieldModel.Tooltip = GetTranslation("tooltip", customFieldDefinition.Id, customFieldDefinition.ScreenTooltip);

                fieldModel.Id = string.Format("cf_{0}", customFieldId);
                fieldModel.Required = field.Required;
            }

            return fieldModel;
        }

        /// <summary>
        /// Maps lookup entries to list items in their original order: the key becomes ItemId and
        /// the value becomes both text and label.
        /// </summary>
        private List<ListItem> GetValues(List<CustomFieldLookupData> values)
        {
            var data = new List<ListItem>(values.Count);

            values.ForEach(v => data.Add(new ListItem { ItemId = v.Key, ItemText = v.Value, ItemLabel = v.Value }));

            return data;
        }

        /// <summary>
        /// Applies an uploaded file to an attachment field of the issue. The id is parsed from the
        /// field name as in the text overload. The data is wrapped as AttachmentCustomFieldData,
        /// which makes Update take its attachment branch. The file's name, content type and length
        /// are stored as Data, with the bytes in FileData, and a null file clears both. For other
        /// types, only the wrapping and the linking to the issue happen.
        /// </summary>
        public void SaveEdit(IssueDto issueDto, string field, System.Web.HttpPostedFileBase file, bool logAudit, bool moveProject)
        {
            var customFieldId = field.Substring(field.LastIndexOf('_') + 1).ToInt();

            // A name whose suffix yields 0 is ignored.
            if (customFieldId == 0)
                return;
            
            // Audit entries are written only for issues that already exist; a new issue logs
            // nothing.
            logAudit &= issueDto.Entity.IsExisting;
          
            var customFieldDefinitions = CustomFieldDefinitions(CustomField.UsedInType.Issue, issueDto.Project.TemplateId);
            var customFieldDefinition = customFieldDefinitions.Find(c => c.Id == customFieldId);

            if (customFieldDefinition == null)
                return;
           
            var customeField = issueDto.CustomFields.Find(c => c.Entity.CustomFieldId == customFieldId);

            // Uses the same name fallback as GetField for moved issues.
            if (moveProject && customeField == null)
            {
                // for project copy
                var newCustomField = customFieldDefinitions.Find(c => c.Id == customFieldId);

                if(newCustomField != null)
                customeField = issueDto.CustomFields.Find(c => string.Compare(c.Name, newCustomField.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
            }

            // With no stored value, a fresh data object is used and added to the issue at the end.
            if (customeField == null)
                customeField = new CustomFieldDataDto();

            // The keys are set on every save, so a value found by name is re-pointed at this
            // issue, field id, project and current user.
            customeField.Entity.IssueId = issueDto.Entity.Id;
            customeField.Entity.CustomFieldId = customFieldId;
            customeField.Entity.ProjectId = issueDto.Entity.ProjectId;
            customeField.Entity.UserId = UserContext.User.Entity.Id;

            var entity = new AttachmentCustomFieldData(customeField.Entity);
            customeField.Entity = entity;
            
            var issueAuditManager = new IssueAuditManager(this);
            var issueAudit = issueAuditManager.GetIssueAuditObject(issueDto.Entity.Id, issueDto.Entity.ProjectId);

            // For example, a file "a.png" of type image/png and 1024 bytes gives
            // "a.png|image/png|1024"; GetAttachmentName reads the first part back.
            string value = file == null ? string.Empty : FileHelper.GetFileName(file.FileName) + '|' + file.ContentType + '|' + file.ContentLength;

            switch (customFieldDefinition.Type)
            {
                case CustomField.TYPE_ATTACHMENT:

                    if (logAudit)
                    {
                        // The audit line shows the old and new raw strings, each in the form
                        // name|type|length.
                        if (entity.Data != value)
                            issueAuditManager.LogChange(issueAudit, Permissions.ItemAttributeVisibility.Field, customFieldDefinition.Id.ToString(), string.Empty, string.Empty, customFieldDefinition.Name + ": " + entity.Data, value);
                    }

                    entity.Data = value;

                    byte[] attachmentFileData = null;

                    if (file != null)
                    {
                        // The upload is read into a buffer sized by ContentLength.
                        attachmentFileData = new byte[file.ContentLength];

                        file.InputStream.Read(attachmentFileData, 0, file.ContentLength);
                    }

                    entity.FileData = attachmentFileData;

                    break;
            }

            // A new data object is appended only when the issue's list has no entry with this id.
            var existingField = issueDto.CustomFields.Find(c => c.Entity.CustomFieldId == customFieldId);

            if (existingField == null)
                issueDto.CustomFields.Add(customeField);             
        }
        /// <summary>
        /// Writes an audit entry when an incoming value differs from what the issue holds for the
        /// same field. Besides setting the stored entry's keys, it changes a value only by clearing
        /// NumericData when the incoming number is null. With no stored value, the comparison is
        /// against a fresh, empty data object. Definitions outside the issue's template are
        /// skipped.
        /// </summary>
        public void LogAudit(IssueDto issue, CustomFieldData customFieldData)
        {
            var issueAuditManager = new IssueAuditManager(this);
            var issueAudit = issueAuditManager.GetIssueAuditObject(issue.Entity.Id, issue.Entity.ProjectId);
            var customFieldDefinitions = CustomFieldDefinitions(CustomField.UsedInType.Issue, issue.Project.TemplateId);

            var customFieldDefinition = customFieldDefinitions.Find(c => c.Id == customFieldData.CustomFieldId);

            if (customFieldDefinition == null)
                return;
                    
            var customeField = issue.CustomFields.Find(c => c.Entity.CustomFieldId == customFieldData.CustomFieldId);

            if (customeField == null)
                customeField = new CustomFieldDataDto();

            // Keys are overwritten as in SaveEdit, including the user, which becomes the current
            // user.
            customeField.Entity.IssueId = issue.Entity.Id;
            customeField.Entity.CustomFieldId = customFieldData.CustomFieldId;
            customeField.Entity.ProjectId = issue.Entity.ProjectId;
            customeField.Entity.UserId = UserContext.User.Entity.Id;

            var entity = customeField.Entity;

            switch (customFieldDefinition.Type)
            {
                // Types with no case below log nothing.
                default:
                    break;

                case CustomField.TYPE_ATTACHMENT:
                case CustomField.TYPE_CHECKBOX:
                case CustomField.TYPE_MULTILINE:
                case CustomField.TYPE_SINGLELINE:

                    // Plain text, checkbox and attachment values are compared as raw strings.
                    if (entity.Data != customFieldData.Data)
                        issueAuditManager.LogChange(issueAudit, Permissions.ItemAttributeVisibility.Field, customFieldDefinition.Id.ToString(), string.Empty, string.Empty, customFieldDefinition.Name + ": " + entity.Data, customFieldData.Data);
                    
                    break;

                case CustomField.TYPE_DROPDWON:
                case CustomField.TYPE_MULTI_SELECT:
                case CustomField.TYPE_LISTBOX:             
                case CustomField.TYPE_USER:             
                case CustomField.TYPE_USER_MULTI_SELECT:
             
                    // The incoming lookup value is comma-separated while stored data uses '|', so
                    // commas are swapped before comparing and the old value is shown with commas.
                    // For example, stored "5|9" equals incoming "5,9".
                    if (entity.Data != customFieldData.Data.Replace(',', '|'))
                        issueAuditManager.LogChange(issueAudit, Permissions.ItemAttributeVisibility.Field, customFieldDefinition.Id.ToString(), string.Empty, string.Empty, customFieldDefinition.Name + ": " + (entity.Data ?? string.Empty).Replace("|", ","), customFieldData.Data);
                                              break;
                
                case CustomField.TYPE_DATE:

                    // A cleared date is logged with an empty new value; a date that was and stays
                    // null logs nothing.
                    if (customFieldData.DateData != null)
                    {
                        if (entity.DateData != customFieldData.DateData)
                            issueAuditManager.LogChange(issueAudit, Permissions.ItemAttributeVisibility.Field, customFieldDefinition.Id.ToString(), string.Empty, string.Empty, customFieldDefinition.Name + ": " + entity.DateData.ToShortDateString(), customFieldData.DateData.ToShortDateString());
                    }
                    else if (entity.DateData != customFieldData.DateData) //if new data is erased
                        issueAuditManager.LogChange(issueAudit, Permissions.ItemAttributeVisibility.Field, customFieldDefinition.Id.ToString(), string.Empty, string.Empty, customFieldDefinition.Name + ": " + entity.DateData.ToShortDateString(), string.Empty);
                
                    break;
                
                case CustomField.TYPE_NUMERIC:

                    // Numbers follow the same rules as dates, and a null incoming number also
                    // clears the stored one.
                    if (customFieldData.NumericData != null)
                    {
                        if (entity.NumericData != customFieldData.NumericData)
                            issueAuditManager.LogChange(issueAudit, Permissions.ItemAttributeVisibility.Field, customFieldDefinition.Id.ToString(), string.Empty, string.Empty, customFieldDefinition.Name + ": " + entity.NumericData.ToString(), customFieldData.NumericData.ToString());
                    }
                    else
                    {
                        if (entity.NumericData != customFieldData.NumericData)
                            issueAuditManager.LogChange(issueAudit, Permissions.ItemAttributeVisibility.Field, customFieldDefinition.Id.ToString(), string.Empty, string.Empty, customFieldDefinition.Name + ": " + entity.NumericData.ToString(), string.Empty);

                        entity.NumericData = null;
                    }
                
                        break;
            }
        }

        /// <summary>
        /// Applies one posted form value to the issue's data for a field named like cf_42, writing
        /// audit entries for existing issues when the value changes. Single values arrive in value
        /// and multiple selections in values. The matched or new data object is updated in place
        /// and appended to the issue's list if it is not there yet. Types with no case below only
        /// get their keys set.
        /// </summary>
        public void SaveEdit(IssueDto issueDto, string field, string value, bool logAudit, string[] values, bool moveProject)
        {
            var customFieldId = field.Substring(field.LastIndexOf('_') + 1).ToInt();

            if (customFieldId == 0)
                return;

            logAudit &= issueDto.Entity.IsExisting;
            
            var customFieldDefinitions = CustomFieldDefinitions(CustomField.UsedInType.Issue, issueDto.Project.TemplateId);
            var customFieldDefinition = customFieldDefinitions.Find(c => c.Id == customFieldId);
            

            if (customFieldDefinition == null)
                return;

            var customeField = issueDto.CustomFields.Find(c => c.Entity.CustomFieldId == customFieldId);

            if (moveProject && customeField == null)
            {
                // for project copy
                var newCustomField = customFieldDefinitions.Find(c => c.Id == customFieldId);

                if(newCustomField != null)
                    customeField = issueDto.CustomFields.Find(c => string.Compare(c.Name, newCustomField.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
            }

            if (customeField == null)
                customeField = new CustomFieldDataDto();

            customeField.Entity.IssueId = issueDto.Entity.Id;
            customeField.Entity.CustomFieldId = customFieldId;
            customeField.Entity.ProjectId = issueDto.Entity.ProjectId;
            customeField.Entity.UserId = UserContext.User.Entity.Id;
                       
            var entity = customeField.Entity;
            
            var issueAuditManager = new IssueAuditManager(this);
            var issueAudit = issueAuditManager.GetIssueAuditObject(issueDto.Entity.Id, issueDto.Entity.ProjectId);


            switch (customFieldDefinition.Type)
            {
                case CustomField.TYPE_ATTACHMENT:

                    // On a move with nothing posted, the attachment is kept as it is.
                    if (moveProject && values == null && value == null)
                        break;

                    // Any other call overwrites the attachment data with value, even a null one.
                    if (logAudit && entity.Data != value)
                        issueAuditManager.LogChange(issueAudit, Permissions.ItemAttributeVisibility.Field, customFieldDefinition.Id.ToString(), string.Empty, string.Empty, customFieldDefinition.Name + ": " + entity.Data, value);

                    entity.Data = value;
                    break;

                case CustomField.TYPE_CHECKBOX:

                    // A checkbox posts "on" or a boolean text; either becomes "Y" and anything
                    // else becomes an empty string, and the audit shows checked or unchecked.
                    // value must not be null here.
                    value = value.Contains("on") || value.ToBool() ? "Y" : string.Empty;

                    if (logAudit)
                    {
                        if (entity.Data != value)
                            issueAuditManager.LogChange(issueAudit, Permissions.ItemAttributeVisibility.Field, customFieldDefinition.Id.ToString(), string.Empty, string.Empty, customFieldDefinition.Name + ": " + (entity.Data.ToBool() ? "checked" : "unchecked"), (value.ToBool() ? "checked" : "unchecked"));
                    }

                    entity.Data = value;
                    break;

                case CustomField.TYPE_DROPDWON:
                case CustomField.TYPE_LISTBOX:
                case CustomField.TYPE_MULTI_SELECT:
                case CustomField.TYPE_USER:
                case CustomField.TYPE_USER_MULTI_SELECT:

                    // Lookup keys are joined with '|'. A leading "0|" on a list is dropped, then
                    // list data is made to end with '|' and combo data to end without it. For
                    // example, values 0, 5, 9 on a list store "5|9|", and value 5 on a combo
                    // stores "5".
                    value = values.ToDelimited("|");

                    if (customFieldDefinition.IsList && value.StartsWith("0|"))
						value = value.Substring(2);

                    var oldValue =  entity.Data;
                    entity.Data = value;

                    if (customFieldDefinition.IsList && (entity.Data.HasValue() && !entity.Data.EndsWith("|")))
                        entity.Data += "|";

                    if(!customFieldDefinition.IsList && entity.Data.EndsWith("|"))
                        entity.Data = entity.Data.Remove(entity.Data.Length - 1);

                    // The audit shows comma-separated text. For dynamic lookups each key is
                    // swapped for its cached label, and keys with no cached label are skipped. If
                    // no key maps, the raw keys stay. For example, old "5|9|" becomes "5,9", and
                    // then "High,Low" when those keys are cached.
                    if (logAudit && oldValue != entity.Data)
                    {
                        //in audit log - changed value to be updated to the value of Lookup. Done for formatting in auditHtml
                        var oldValues = (oldValue ?? string.Empty).TrimEnd('|').Replace("|", ",");
                        var newValue = entity.Data.TrimEnd('|').Replace("|", ",");

                        if(!customFieldDefinition.IsStaticLookup)
                        {
                            string oldVal_ = "", newVal_ = "";
                            // Only multi-select fields are split; for a single-select field the
                            // whole string is one key.
                            var oldValuesArray = customFieldDefinition.CanMultiSelect ? oldValues.SplitIgnoreEmpty(',') : new List<string> { oldValues };
                            foreach (var val in oldValuesArray)
                            {
                                var value_ = customFieldDefinition.LookupData.Find(s => s.Key == val);
                                if (value_ != null) oldVal_ += value_.Value + ",";
                            }

                            var newValuesArray = customFieldDefinition.CanMultiSelect ? newValue.SplitIgnoreEmpty(',') : new List<string> { newValue };
                            foreach (var val in newValuesArray)
                            {
                                var value_ = customFieldDefinition.LookupData.Find(s => s.Key == val);
                                if (value_ != null) newVal_ += value_.Value + ",";
                            }

                            if (oldVal_ != string.Empty) oldValues = oldVal_.TrimEnd(',');
                            if (newVal_ != string.Empty) newValue = newVal_.TrimEnd(',');
                        }

                        issueAuditManager.LogChange(issueAudit, Permissions.ItemAttributeVisibility.Field, customFieldDefinition.Id.ToString(), string.Empty, string.Empty, customFieldDefinition.Name + ": " + oldValues, newValue);
                    }

                   break;

                case CustomField.TYPE_DATE:

                    DateTime dateTime;

                    // DateTime.TryParse uses the current culture. Text that does not parse,
                    // including empty text, clears the date.
                    if (DateTime.TryParse(value, out dateTime))
                    {
                        if (logAudit)
                        {
                            // A parsed date is logged when there was no date before or when it
                            // differs.
                            if (entity.DateData == null || entity.DateData != dateTime)
                                issueAuditManager.LogChange(issueAudit, Permissions.ItemAttributeVisibility.Field, customFieldDefinition.Id.ToString(), string.Empty, string.Empty, customFieldDefinition.Name + ": " + entity.DateData.ToShortDateString(), dateTime.ToShortDateString());
                        }

                        entity.DateData = dateTime;
                    }
                    else
                    {
                        if (logAudit && entity.DateData.HasValue) //if old data had value
                            issueAuditManager.LogChange(issueAudit, Permissions.ItemAttributeVisibility.Field, customFieldDefinition.Id.ToString(), string.Empty, string.Empty, customFieldDefinition.Name + ": " + entity.DateData.ToShortDateString(), string.Empty);

                        entity.DateData = null;
                    }
                    
                    break;

                case CustomField.TYPE_NUMERIC:

                    double numericValue;

                    // double.TryParse uses the current culture. Text that does not parse,
                    // including empty text, clears the number.
                    if (double.TryParse(value, out numericValue))
                    {
                        if (logAudit)
                        {
                            if (entity.NumericData != numericValue || entity.NumericData == null)
                                issueAuditManager.LogChange(issueAudit, Permissions.ItemAttributeVisibility.Field, customFieldDefinition.Id.ToString(), string.Empty, string.Empty, customFieldDefinition.Name + ": " + entity.NumericData.ToString(), numericValue.ToString());
                        }

                        entity.NumericData = numericValue;
                    }
                    else
                    {
                        if (logAudit && entity.NumericData != null) //if old data had value
                            issueAuditManager.LogChange(issueAudit, Permissions.ItemAttributeVisibility.Field, customFieldDefinition.Id.ToString(), string.Empty, string.Empty, customFieldDefinition.Name + ": " + entity.NumericData.ToString(), string.Empty);

                        entity.NumericData = null;
                    }

                    break;

                case CustomField.TYPE_MULTILINE:
                case CustomField.TYPE_SINGLELINE:

                    // Trailing CR and LF are ignored when deciding whether to log, but the posted
                    // text is stored unchanged. For example, "abc" and "abc" followed by a line
                    // break count as equal for the audit.
                    var oldData = entity.Data == null ? null : entity.Data.TrimEnd(new char[] { '\r', '\n' });
                    var newData = value == null ? null : value.TrimEnd(new char[] { '\r', '\n' });

                    if (logAudit && oldData != newData)
                        issueAuditManager.LogChange(issueAudit, Permissions.ItemAttributeVisibility.Field, customFieldDefinition.Id.ToString(), string.Empty, string.Empty, customFieldDefinition.Name + ": " + entity.Data, value);

                    entity.Data = value;
                    break;

                default:
                    break;
            }

            // A value found by name is already in the list and now carries this id, so it is not
            // added twice.
            var existingField = issueDto.CustomFields.Find(c => c.Entity.CustomFieldId == customFieldId);

            if (existingField == null)
                issueDto.CustomFields.Add(customeField);             
        }
 
        /// <summary>
        /// Saves a data object. Attachment data is saved as is. Any other value first has script
        /// tags removed, then goes through HTML cleaning, in that order, before it is saved.
        /// </summary>
        public CustomFieldData Update(AbstractCustomFieldData customFieldData)
        {
            if(customFieldData is AttachmentCustomFieldData)
                return (CustomFieldData)GeminiContext.CustomFields.Update((AttachmentCustomFieldData)customFieldData);
            
            customFieldData.Data = Helpers.TextHelper.RemoveScriptTags(customFieldData.Data);

            customFieldData.Data = Helpers.TextHelper.CleanHtml(customFieldData.Data);

            return GeminiContext.CustomFields.Update((CustomFieldData)customFieldData);
        }

        /// <summary>
        /// Merges the custom fields of several projects into one list with one entry per field id,
        /// keeping only fields the user can see in each project. With addLookup, dynamic list and
        /// combo fields get lookup entries. The first project that contributes a field loads its
        /// list. Later projects append theirs for project-filtered or multi-select fields, and for
        /// user fields add only keys not yet present. Other fields keep the first project's list.
        /// </summary>
        public List<CustomFieldDto> GetProjectCustomFields(IEnumerable<Project> projects, CustomField.UsedInType usedIn, bool addLookup = false)
        {
            var results = new Dictionary<int, CustomFieldDto>();

            var metaManager = new MetaManager(this);

            foreach (var project in projects)
            {
                // Viewable fields come from the project template's meta types and feed the
                // per-project visibility check.
                var issueFields = Helpers.IssueFilterHelper.GetViewableFields(metaManager.TypeGetAll(project.TemplateId));

                // Each project's fields are fetched with UsedInType.Issue, and this overload
                // clears the held definitions each time, so each project reloads its template.
                var projectFields = GetProjectCustomFields(project, CustomField.UsedInType.Issue);

                foreach (var field in projectFields)
                {
                    if (UserContext.PermissionsManager.CanSeeCustom(issueFields, field.Entity.Id.ToString(), project.Id))
                    {
                        var newFields = false;

                        if (!results.ContainsKey(field.Entity.Id))
                        {
                            newFields = true;
                            // The DTO is created from the first project's field; later projects
                            // only add lookup entries to it.
                            results.Add(field.Entity.Id, new CustomFieldDto(field));
                        }

                        var cf = results[field.Entity.Id];

                        if (addLookup && !cf.Entity.UseStaticData)
                        {
                            if (cf.Entity.IsList || cf.Entity.IsCombo)
                            {
                               
                                    if (newFields)
                                        cf.Entity.LookupData = LoadLookup(cf.Entity, project.Id);
                                    else if (cf.Entity.ProjectIdFilter || cf.Entity.Type == CustomField.TYPE_MULTI_SELECT || cf.Entity.Type == CustomField.TYPE_USER_MULTI_SELECT)
                                        cf.Entity.LookupData.AddRange(LoadLookup(cf.Entity, project.Id));
                                    else if (cf.Entity.Type == CustomField.TYPE_USER)
                                    {
                                        // User lookups drop keys already present, then the whole
                                        // list is sorted by label with culture-aware string
                                        // comparison.
                                        var newValues = LoadLookup(cf.Entity, project.Id);

                                        newValues.RemoveAll(l => cf.Entity.LookupData.Find(c => c.Key == l.Key) != null);

                                        cf.Entity.LookupData.AddRange(newValues);
                                        cf.Entity.LookupData.Sort((x, y) => x.Value.CompareTo(y.Value));
                                    }
                                
                            }
                        }
                    }

                }
            }

            return results.Values.ToList();
        }

        public List<CustomFieldDto> GetTemplateCustomFields(int templateId)
        {
            // Clears the held definitions so the template's list is reloaded, then returns it
            // converted.
            _customFieldDefinitions = null;

            return Convert(CustomFieldDefinitions(0, templateId));
        }

        /// <summary>
        /// Reloads the definitions for the project's template, or for all templates when the
        /// project id is 0. With addLookup, it also loads lookup entries for that project's dynamic
        /// list and combo fields.
        /// </summary>
        public List<CustomFieldDto> GetProjectCustomFields(Project project, CustomField.UsedInType usedIn, bool addLookup = false)
        {
            _customFieldDefinitions = null;

            List<CustomFieldDto> projectFields;

            if (project.Id == 0)
                projectFields = Convert(CustomFieldDefinitions(usedIn, 0));
            else
                projectFields = Convert(CustomFieldDefinitions(usedIn, project.TemplateId));

            if (addLookup)
            {
                foreach (var customField in projectFields.FindAll(c => !c.Entity.UseStaticData && (c.Entity.IsList || c.Entity.IsCombo)))
                    customField.Entity.LookupData = LoadLookup(customField.Entity, project.Id);
            }

            return projectFields;
        }

        public int CountFieldUsages(int customFieldId)
        {
            // Counts stored values for the field through the data layer.
            return GeminiContext.CustomFields.CountFieldUsages(customFieldId);
        }

        public void CreateCustomFieldLookupTable(string cfeTableName, string cfeKeyColumnName, string cfeValueColumnName, bool projectIdFilter, string cascadingLookupFieldName)
        {
            // Creates a lookup table through the data layer. On failure the exception is logged
            // and not rethrown. Any active transaction on the current session is rolled back, with
            // rollback errors ignored, and the session is closed. A new session is then opened,
            // the exception logged, and a transaction begun on it.
            try
            {
                GeminiContext.CustomFields.CreateCustomFieldLookupTable(cfeTableName, cfeKeyColumnName, cfeValueColumnName,
    projectIdFilter, cascadingLookupFieldName);
            }
            catch (Exception ex)
            {
                var sessionManager = new Solvalix.Foundation.Data.SessionManager();
                var session = sessionManager.GetSession();

                try { if (session.Transaction != null && session.Transaction.IsActive) session.Transaction.RollbackSafe(); }
                catch { };

                sessionManager.CloseSession();

                session = new Solvalix.Foundation.Data.SessionManager().GetSession();

                GeminiApp.LogException(ex);

                session.BeginTransaction();
            }
        }

        public List<CustomFieldLookupData> LoadLookup(CustomField cf, int? projectId)
        {
            // Loads every lookup entry of a field for a project. A failure is logged with the
            // field name and gives an empty list, so callers that append and filter again simply
            // see no options.
            try
            {
                return GeminiContext.CustomFields.LoadLookup(cf, projectId);
            }
            catch (Exception ex)
            {
                new LogManager(this).LogError(ex, "Custom Field Lookup Data - " + cf.Name);

                return new List<CustomFieldLookupData>();
            }
        }

        public List<CustomFieldLookupData> LoadLookup(CustomField cf, int? projectId, string term, int limit = 0, string selected = null, Solvalix.Gemini.Commons.Dto.IssueDto issue = null, List<string> parentValue = null)
        {
            // Loads lookup entries filtered by term, limit and selected key. With parent values,
            // one query runs per parent and the results are joined in parent order. An empty
            // parent list runs no query and gives an empty list. Errors behave as in the overload
            // above.
            try
            {
                var results = new List<CustomFieldLookupData>();

                if (parentValue != null)
                {
                    foreach (var val in parentValue)
                        results.AddRange(GeminiContext.CustomFields.LoadLookup(cf, projectId, term, limit, selected, issue, val));
                }
                else
                    results.AddRange(GeminiContext.CustomFields.LoadLookup(cf, projectId, term, limit, selected, issue));

                return results;
            }
            catch (Exception ex)
            {
                new LogManager(this).LogError(ex, "Custom Field Lookup Data - " + cf.Name);
                return new List<CustomFieldLookupData>();
            }
        }

        /// <summary>
        /// Get look up values by term for auto complete textbox
        /// </summary>
        public List<ListItem> GetCustomFieldLookUp(int cfId, int? projectId, string term, int limit, Commons.Dto.IssueDto issue = null, string parentValue = null)
        {
            // Serves autocomplete requests, fetching the definition by id.
            var customField = Get(cfId);

            // Static lookups split LookupStaticData into lines with CR removed and keep the lines
            // that contain term as an ordinal, case-sensitive substring.
            if (customField.Entity.IsStaticLookup)
            {
                var values = customField.Entity.LookupStaticData.Replace("\r", "").Split('\n');

                // Each kept line becomes both the key and the label.
                var result = values.Where(s => s.Contains(term)).Select(s => new CustomFieldLookupData(null, s, s, null)).ToList();

                return GetValues(result);
            }
            
            //else dynamic lookup
            if (parentValue == "not-on-form" && issue != null)
            {
                // A parent value of "not-on-form" means the parent is read from the issue's stored
                // data instead. SingleOrDefault throws if the issue holds more than one entry for
                // the parent field. The parent's whole data string, separators included, becomes
                // the single parent value.
                var parent = issue.CustomFields.SingleOrDefault(f => f.Entity.CustomFieldId == customField.Entity.CascadingParentField.GetValueOrDefault());
                if (parent != null)
                    parentValue = parent.Entity.Data;
            }
            // Any non-empty parent value filters the query; otherwise no parent restriction
            // applies.
            var parentValues = parentValue.HasValue() ? new List<string> { parentValue } : null;
            
            // No selected key is passed, and the results map to list items through GetValues.
            var items = LoadLookup(customField.Entity, projectId, term, limit, null, issue, parentValues);

            return GetValues(items);
        }

        public void DeleteCustomFieldData(int id)
        {
            // Deletes one stored value by its id through the data layer.
            GeminiContext.CustomFields.DeleteCustomFieldData(id);
        }
    }
}
