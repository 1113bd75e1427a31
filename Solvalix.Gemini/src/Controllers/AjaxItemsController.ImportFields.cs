/*
 * Runs two steps of an AJAX import wizard and answers each with JSON whose msg holds the rendered
 * ImportDataWizard partial view. With option "mapvalues" and an uploaded file, it saves the file
 * under App_Data/imports with a GUID name and reads the header row and cell values. It then pairs
 * each column with up to five sample values and a dropdown of target fields, preselected from the
 * session or by matching the header to a field name. With option "mapextra", it reopens that saved
 * file by the posted filename and stores the posted column choices in the session, which a later
 * "mapvalues" call reads back. For each distinct value in columns mapped to lookup-style fields,
 * it builds a dropdown preselected with the matching severity, type, version, user or custom-field
 * option.
 */
using Solvalix.Foundation.Commons;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using DataAccess;
using GemBox.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;

using IssueResolution = Solvalix.Gemini.Commons.Meta.IssueResolution;
using IssueType = Solvalix.Gemini.Commons.Meta.IssueType;

namespace Solvalix.Gemini.Controllers
{
    public partial class AjaxItemsController : BaseAjaxController
    {
        /// <summary>
        /// Returns a JSON string as text/html. Calls that match neither branch return the default
        /// failure object, as do "mapextra" calls whose file cannot be found. Only the success
        /// paths and the spreadsheet header error include the option property.
        /// </summary>
        [HttpPost]
        public ActionResult GetImportDataFields(string option = "")
        {
            // Default response with no option property. It is returned unchanged when option is
            // neither handled value, when "mapvalues" arrives without a file, or when the
            // "mapextra" file path does not resolve to an existing file.
            string res = new { success = false, msg = "" }.ToJson();
            // Used as a Regex.Split pattern for multi-value cells, not as a plain character, so a
            // replacement such as "|" or "." would need escaping. For example, "Alpha, Beta"
            // splits into "Alpha" and " Beta", and each part is trimmed before matching.
            string delimValues = ",";

            ImportDataModel model = new ImportDataModel();

            // When the parsed project value is 0, the first filtered project is used instead. If
            // GetFilteredProjects returns null or an empty list, projectId stays 0. The lookups
            // further down use CurrentProject.Entity.Id rather than this value.
            model.projectId = Request.Form["projects"].ToInt();

            if (model.projectId == 0)
            {
                List<int> projects = GetFilteredProjects();

                if (projects != null && projects.Count > 0)
                    model.projectId = projects[0];
            }

            // This branch needs both the option and at least one uploaded file. A "mapvalues" post
            // without a file falls through to the "mapextra" test, fails it too, and returns the
            // default failure response.
            if (option == "mapvalues" && Request.Files.Count > 0)
            {
                HttpPostedFileBase file = Request.Files[0];

                // Only the extension of the uploaded name is kept, prefixed by a new GUID. For
                // example, "tasks.XLSX" becomes "<guid>.XLSX". The extension must survive because
                // both branches choose the spreadsheet reader or the text reader from it, using a
                // case-insensitive comparison.
                string filePath = Guid.NewGuid() + Path.GetExtension(file.FileName);
                // The file is written to disk before parsing so that the "mapextra" step can
                // reopen it later by this generated name.
                file.SaveAs(Server.MapPath("~/App_Data/imports/" + filePath));

                // The available target columns come from the current user's and current project's
                // filter: the projects it covers, the aggregated issue types and the user's Items
                // grid view together decide which fields can be mapped.
                IssuesFilter filter = IssuesFilter.CreateProjectFilter(CurrentUser.Entity.Id, CurrentProject.Entity.Id);

                List<ListItem> items = GridManager.GetAvailableColumns(ItemFilterManager.TransformFilter(filter).ProjectsIn, IssueFilterHelper.AggregateTypes(filter, ProjectManager, MetaManager), GridManager.GetUserView(ProjectTemplatePageType.Items));

                // Dependency is added by hand with the numeric IssueField value as its ItemId.
                // None of the RemoveAll calls below compares against Dependency, so it remains a
                // selectable target.
                items.Add(new ListItem()
                {
                    ItemText = GetResource(ResourceKeys.Dependency),
                    ItemLabel = GetResource(ResourceKeys.Dependency),
                    ItemId = ((int)IssueField.Dependency).ToString()
                });

                //use only the widgets that have fields to import
                List<IWidgetImportField> appsWithFields = AppManager.Instance.GetImportableApps();
                List<ListItem> appItems = new List<ListItem>();

                foreach (IWidgetImportField importableApp in appsWithFields)
                {
                    List<WidgetImportField> appFields = importableApp.GetImportFields();

                    if (items.Count > 0)
                    {
                        foreach (WidgetImportField field in appFields)
                        {
                            ListItem itemApp = new ListItem();
                            // The display text adds the owning app's name in parentheses, for
                            // example "Cost (Budget)". ItemLabel keeps only the bare field name,
                            // which the header-name match compares against further down.
                            itemApp.ItemText = string.Format("{0} ({1})", field.Name, AppManager.Instance.GetAppName(field.AppId));
                            itemApp.ItemLabel = field.Name;
                            // The composite id "customapp_<AppId>_<ControlId>_<Id>" carries
                            // everything needed to locate the app field. For app 4, control 2 and
                            // field 9 it is "customapp_4_2_9".
                            itemApp.ItemId = string.Format("customapp_{0}_{1}_{2}", field.AppId, field.ControlId, field.Id);
                            appItems.Add(itemApp);
                        }
                    }
                }

                // App fields are appended after the grid columns and the Dependency entry, which
                // fixes the order in which targets appear in each dropdown.
                if (appItems.Count > 0)
                    items.AddRange(appItems);
                
                // Set when a header cell in row 0 is empty. This makes the spreadsheet path stop
                // early and report the missing header instead of rendering the wizard.
                bool excelError = false;
                
                Column[] columns = null;
                // The extension test is case-insensitive. Any extension other than .xlsx or .xls
                // is read as delimited text through DataAccess.
                if (string.Compare(Path.GetExtension(filePath), ".xlsx", StringComparison.InvariantCultureIgnoreCase) == 0 ||
                    string.Compare(Path.GetExtension(filePath), ".xls", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // Reading Excel file
                    DataAccess.Pair pair = new DataAccess.Pair();
                    // The workbook is loaded from the saved copy on disk, using the saved GUID
                    // path rather than the request stream.
                    ExcelFile excel = ExcelHelper.GetExcel();

                    pair.Table = new DataAccess.MutableDataTable();
                    if (string.Compare(Path.GetExtension(filePath), ".xlsx", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        excel.LoadXlsx(Server.MapPath("~/App_Data/imports/" + filePath), GemBox.Spreadsheet.XlsxOptions.None);
                    }
                    else
                    {
                        excel.LoadXls(Server.MapPath("~/App_Data/imports/" + filePath), GemBox.Spreadsheet.XlsOptions.None);
                    }

                    // Only the first worksheet is read. rowsCount includes the header row, so data
                    // rows run from index 1 to rowsCount-1. A sheet with a header and 10 data rows
                    // gives rowsCount 11, and each column receives 10 values.
                    var columnsCount = excel.Worksheets[0].CalculateMaxUsedColumns();
                    var rowsCount = excel.Worksheets[0].Rows.Count;
                    pair.Table.Columns = new DataAccess.Column[columnsCount];

                    for (int index = 0; index < columnsCount; index++)
                    {
                        // Headers must be contiguous. If columns A and C have headers but B is
                        // blank, reading stops at B and the whole upload is answered with the
                        // missing-header message.
                        var value = excel.Worksheets[0].Rows[0].Cells[index].Value;
                        if (value != null)
                        {
                            pair.Table.Columns[index] = new DataAccess.Column(value.ToString(), rowsCount);
                            pair.Table.Columns[index].Values = new List<string>();
                            // Null cells become empty strings, so every column holds exactly
                            // rowsCount-1 values, aligned by row. Values are not trimmed in this
                            // step, unlike the "mapextra" reader.
                            for (var i = 1; i < rowsCount; i++)
                                pair.Table.Columns[index].Values.Add(excel.Worksheets[0].Rows[i].Cells[index].Value != null ? excel.Worksheets[0].Rows[i].Cells[index].Value.ToString() : string.Empty);
                        }
                        else 
                        {
                            excelError = true;
                            break;
                        }
                    }

                    if (excelError)
                    {
                        // The JSON is sent as text/html, so "<" and ">" are replaced by their JSON
                        // unicode escapes. A JSON parser on the client turns them back into the
                        // original characters.
                        res = new { option = option, success = false, msg = "Missing column header in spreadsheet" }.ToJson().Replace("<", @"\u003c").Replace(">", @"\u003e");
                        return Content(res, "text/html");
                    }
                    else
                        columns = pair.Table.Columns;
                }
                else
                {
                    // Non-spreadsheet uploads are parsed straight from the request's input stream.
                    // The finally block disposes the reader even if parsing throws.
                    StreamReader textReader = new StreamReader(Request.Files[0].InputStream);

                    try
                    {
                        var pair = DataAccess.DataTable.New.Read(textReader, '\0', true);
                        columns = pair.Table.Columns;
                    }
                    finally
                    {
                        if (textReader != null)
                            textReader.Dispose();
                    }
                }

                // The session entry is the list stored by the "mapextra" step: index 0 holds the
                // chosen target ids per column and index 1 holds the ignored column indexes. Only
                // index 0 is used here, to restore earlier choices.
                List<string[]> importColmnsFromSession = HttpSessionManager.Get(SessionKey.ImportColumns, default(List<string[]>));
                string[] importColumnsFromSession = importColmnsFromSession != null ? importColmnsFromSession[0] : null;

                int importColumnsFromSessionCount = 0;

                // Remove non editable fields
                items.RemoveAll(f => f.ItemId.ToInt() == (int)IssueField.SubmittedDate);
                items.RemoveAll(f => f.ItemId.ToInt() == (int)IssueField.ReferenceNumber);
                items.RemoveAll(f => f.ItemId.ToInt() == (int)IssueField.EstimatedRemaining);
                items.RemoveAll(f => f.ItemId.ToInt() == (int)IssueField.Id);
                items.RemoveAll(f => f.ItemId.ToInt() == (int)IssueField.ProjectId);
                items.RemoveAll(f => f.ItemId.ToInt() == (int)IssueField.ModifiedDate);
                items.RemoveAll(f => f.ItemId.ToInt() == (int)IssueField.ClosedDate);
                items.RemoveAll(f => f.ItemId.ToInt() == (int)IssueField.CommentDate);
                items.RemoveAll(f => f.ItemId.ToInt() == (int)IssueField.Attachments);

                // The GUID file name is the only handle to the saved upload that this response
                // carries, so the file can be reopened in the next step.
                model.Filename = filePath;
                model.Rows = new List<Pair<SelectList, SelectList>>();
                model.Headers = new List<string>();

                // Each file column adds one row pair and one header, in file order. The row pair
                // holds a list of sample values and a list of target fields with one preselected
                // id, so Rows and Headers stay index-aligned with the file's columns.
                foreach (Column colum in columns)
                {
                    string selectedColumn = string.Empty;

                    // Session choices are applied by position. Column n takes saved id n, and the
                    // counter advances once per column. For example, 3 saved ids and a 5-column
                    // file give columns 4 and 5 a header-name match instead.
                    if (importColumnsFromSession != null && importColumnsFromSessionCount < importColumnsFromSession.Count())
                    {
                        selectedColumn = importColumnsFromSession[importColumnsFromSessionCount++];
                    }
                    else
                    {
                        // The header is compared with each field's ItemLabel, ignoring case, so a
                        // header "priority" selects the ItemId of the field labelled "Priority".
                        // With no match the selection is empty and the dropdown shows no
                        // preselected target.
                        selectedColumn = items.Find(c => string.Compare(c.ItemLabel, colum.Name, StringComparison.InvariantCultureIgnoreCase) == 0) == null ? string.Empty : items.Find(c => string.Compare(c.ItemLabel, colum.Name, StringComparison.InvariantCultureIgnoreCase) == 0).ItemId;
                    }

                    // Sample values are de-duplicated ignoring case, so "High", "high" and "HIGH"
                    // count as one sample, and at most the first five distinct values are listed.
                    model.Rows.Add(new Pair<SelectList, SelectList>(new SelectList(colum == null ? new List<string>() : colum.Values.Distinct(StringComparer.InvariantCultureIgnoreCase).Take(5)),
                                                                    new SelectList(items, "ItemId", "ItemText", selectedColumn)));

                    if (colum != null)
                        model.Headers.Add(colum.Name);
                }

                // The wizard partial is rendered with the column rows and headers and returned
                // with success true, using the same angle-bracket escaping as the error response.
                res = new { option = option, success = true, msg = Solvalix.Gemini.Infrastructure.BaseController.RenderPartialViewToString(this, "~/Views/Items/ImportDataWizard.cshtml", model) }.ToJson().Replace("<", @"\u003c").Replace(">", @"\u003e");
                return Content(res, "text/html");
            }
            else if (option == "mapextra")
            {
                // A missing or empty filename becomes an empty string. That resolves to the folder
                // itself, which fails the file-existence check below.
                string filePath = Request.Form["filename"] != null && Request.Form["filename"] != string.Empty ? Request.Form["filename"] : string.Empty;
                // The folder is normalised to a full path ending in a separator. This way the
                // prefix test below cannot accept a sibling folder whose name merely starts the
                // same, such as "imports2".
                string importsFolder = Path.GetFullPath(Server.MapPath("~/App_Data/imports/"));
                if (!importsFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    importsFolder += Path.DirectorySeparatorChar;

                // GetFullPath resolves "." and ".." segments before the prefix test. A name such
                // as "..\\x.csv" resolves outside the folder, so the path is blanked and
                // File.Exists returns false. An absolute name is also caught, because Path.Combine
                // returns it unchanged.
                string physicalPath = Path.GetFullPath(Path.Combine(importsFolder, filePath));
                if (!physicalPath.StartsWith(importsFolder, StringComparison.OrdinalIgnoreCase))
                    physicalPath = string.Empty;
                
                // When the file does not exist, the default failure response is returned.
                if (System.IO.File.Exists(physicalPath))
                {
                    DataAccess.Pair pair = null;

                    if (string.Compare(Path.GetExtension(physicalPath), ".xlsx", StringComparison.InvariantCultureIgnoreCase) == 0 ||
                        string.Compare(Path.GetExtension(physicalPath), ".xls", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // Reading Excel file
                        pair = new DataAccess.Pair();
                        // The spreadsheet is read as in the "mapvalues" step, except that headers
                        // and values are trimmed. A blank header cell leaves that column slot
                        // empty and reading continues instead of stopping.
                        ExcelFile excel = ExcelHelper.GetExcel();

                        pair.Table = new DataAccess.MutableDataTable();
                        if (string.Compare(Path.GetExtension(physicalPath), ".xlsx", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            excel.LoadXlsx(physicalPath, GemBox.Spreadsheet.XlsxOptions.None);
                        }
                        else
                        {
                            excel.LoadXls(physicalPath, GemBox.Spreadsheet.XlsOptions.None);
                        }

                        var columnsCount = excel.Worksheets[0].CalculateMaxUsedColumns();
                        var rowsCount = excel.Worksheets[0].Rows.Count;
                        pair.Table.Columns = new DataAccess.Column[columnsCount];

                        for (int index = 0; index < columnsCount; index++)
                        {
                            var value = excel.Worksheets[0].Rows[0].Cells[index].Value;
                            if (value != null)
                            {
                                pair.Table.Columns[index] = new DataAccess.Column(value.ToString().Trim(), rowsCount);
                                pair.Table.Columns[index].Values = new List<string>();
                                for (var i = 1; i < rowsCount; i++)
                                    pair.Table.Columns[index].Values.Add(excel.Worksheets[0].Rows[i].Cells[index].Value != null ? excel.Worksheets[0].Rows[i].Cells[index].Value.ToString().Trim() : string.Empty);
                            }
                        }
                    }
                    else
                    {
                        // Delimited text is read from the saved file rather than from a request
                        // stream, and the reader is disposed in the finally block.
                        StreamReader textReader = new StreamReader(physicalPath);

                        try
                        {
                            pair = DataAccess.DataTable.New.Read(textReader, '\0', true);
                        }
                        finally
                        {
                            if (textReader != null)
                                textReader.Dispose();
                        }
                    }

                    // selectedColumns holds one target id per file column, by position, and is
                    // indexed by colCount below. When ignore[] is absent, a one-element array
                    // holding null is used, so Contains never matches an index string and no
                    // column is skipped.
                    string[] selectedColumns = Request.Form.GetValues("colums[]");
                    string[] ignoreRows = Request.Form.GetValues("ignore[]") == null ? new string[1] : Request.Form.GetValues("ignore[]");
                    // The metadata lists are taken from the current project's template.
                    // ProjectManager.Get is called again for each list.
                    int projectId = CurrentProject.Entity.Id;

                    model.Filename = filePath;

                    List<IssueSeverityDto> severities = new List<IssueSeverityDto>();

                    // For global admins, each metadata list starts with a "+ Add" entry whose Id
                    // is -5, placed before the template's own values.
                    if (CurrentUser.IsGlobalAdmin)
                    {
                        IssueSeverityDto addNew = new IssueSeverityDto();
                        addNew.Entity.Id = -5;
                        addNew.Entity.Label = "+ " + GetResource(ResourceKeys.Add);
                        severities.Add(addNew);
                    }

                    // Severities, types, priorities, statuses and resolutions all follow the same
                    // pattern: an optional add entry first, then the template's values, later
                    // matched by Label.
                    severities.AddRange(MetaManager.SeverityGetAll(ProjectManager.Get(projectId).Entity.TemplateId));

                    List<IssueTypeDto> types = new List<IssueTypeDto>();

                    if (CurrentUser.IsGlobalAdmin)
                    {
                        IssueTypeDto addNew = new IssueTypeDto();
                        addNew.Entity.Id = -5;
                        addNew.Entity.Label = "+ " + GetResource(ResourceKeys.Add);
                        types.Add(addNew);
                    }

                    types.AddRange(MetaManager.TypeGetAll(ProjectManager.Get(projectId).Entity.TemplateId));

                    List<IssuePriorityDto> priorities = new List<IssuePriorityDto>();

                    if (CurrentUser.IsGlobalAdmin)
                    {
                        IssuePriorityDto addNew = new IssuePriorityDto();
                        addNew.Entity.Id = -5;
                        addNew.Entity.Label = "+ " + GetResource(ResourceKeys.Add);
                        priorities.Add(addNew);
                    }

                    priorities.AddRange(MetaManager.PriorityGetAll(ProjectManager.Get(projectId).Entity.TemplateId));

                    List<IssueStatusDto> statuses = new List<IssueStatusDto>();

                    if (CurrentUser.IsGlobalAdmin)
                    {
                        IssueStatusDto addNew = new IssueStatusDto();
                        addNew.Entity.Id = -5;
                        addNew.Entity.Label = "+ " + GetResource(ResourceKeys.Add);
                        statuses.Add(addNew);
                    }

                    statuses.AddRange(MetaManager.StatusGetAll(ProjectManager.Get(projectId).Entity.TemplateId));

                    List<ComponentDto> components = new List<ComponentDto>();

                    // Components start with an empty DTO as the first option. The add entry is
                    // also offered to holders of the ManageComponents role on the current project,
                    // not only to global admins.
                    components.Add(new ComponentDto());

                    if (CurrentUser.IsGlobalAdmin || PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ManageComponents))
                    {
                        ComponentDto addNew = new ComponentDto();
                        addNew.Entity.Id = -5;
                        addNew.Entity.Name = "+ " + GetResource(ResourceKeys.Add);
                        components.Add(addNew);
                    }

                    components.AddRange(new ComponentManager(IssueManager).GetProjectsComponents(projectId, false));

                    List<VersionDto> versions = new List<VersionDto>();

                    // Resolved versions follow the same shape as components: an empty first
                    // option, then the add entry for global admins or holders of ManageVersions,
                    // then the project's versions.
                    versions.Add(new VersionDto());

                    if (CurrentUser.IsGlobalAdmin || PermissionsManager.IsInRole(CurrentProject.Entity, Roles.ManageVersions))
                    {
                        VersionDto addNew = new VersionDto();
                        addNew.Entity.Id = -5;
                        addNew.Entity.Name = "+ " + GetResource(ResourceKeys.Add);
                        versions.Add(addNew);
                    }
                    versions.AddRange(VersionManager.GetProjectsVersions(projectId, false, false));

                    // Affected versions form a separate list loaded through the project-list
                    // overload. Its add entry is offered only to global admins.
                    List<VersionDto> affected = new List<VersionDto>();

                    affected.Add(new VersionDto());

                    if (CurrentUser.IsGlobalAdmin)
                    {
                        VersionDto addNew = new VersionDto();
                        addNew.Entity.Id = -5;
                        addNew.Entity.Name = "+ " + GetResource(ResourceKeys.Add);
                        affected.Add(addNew);
                    }


                    affected.AddRange(VersionManager.GetProjectsVersions(new List<int> { projectId }, true));

                    // IssueResolution is the Meta type, whose id and label sit one level deeper,
                    // under Entity.Entity.
                    List<IssueResolution> resolutions = new List<Commons.Meta.IssueResolution>();

                    if (CurrentUser.IsGlobalAdmin)
                    {
                        IssueResolution addNew = new IssueResolution();
                        addNew.Entity.Entity.Id = -5;
                        addNew.Entity.Entity.Label = "+ " + GetResource(ResourceKeys.Add);
                        resolutions.Add(addNew);
                    }

                    resolutions.AddRange(MetaManager.ResolutionGetAll(ProjectManager.Get(projectId).Entity.TemplateId));

                    List<IssueResourceDto> resourcesAssigned = new List<IssueResourceDto>();

                    // Assignable resources start with an empty option and never get an add entry.
                    // Cells are matched against each resource's Fullname.
                    resourcesAssigned.Add(new IssueResourceDto());
                    resourcesAssigned.AddRange(UserManager.GetProjectResources(projectId, false));

                    // Reported-by values are matched against every user from UserManager.GetAll,
                    // with no empty or add option.
                    List<UserDto> users = UserManager.GetAll();

                    List<string[]> selectedCols = new List<string[]>();
                    selectedCols.Add(selectedColumns);
                    selectedCols.Add(ignoreRows);

                    // The choices are stored before the rows are processed, so a later "mapvalues"
                    // call can preselect the same targets positionally.
                    HttpSessionManager.Set<List<string[]>>(selectedCols, SessionKey.ImportColumns);

                    // These two lookup entries are shared by every custom field below. Both are
                    // inserted at index 0, add first and empty second, so a list that gets both
                    // shows the empty entry, then "+ Add", then the loaded values.
                    CustomFieldLookupData add = new CustomFieldLookupData();
                    add.Key = "-5";
                    add.Value = "+ " + GetResource(ResourceKeys.Add);

                    CustomFieldLookupData empty = new CustomFieldLookupData();
                    empty.Key = "-10";
                    empty.Value = string.Empty;

                    if (pair != null)
                    {
                        // Every row is scanned, but each mapped column records a given value only
                        // once, ignoring case. The model ends up with one mapping dropdown per
                        // distinct source value, per target column.
                        foreach (Row row in pair.Table.Rows)
                        {
                            new Issue();

                            int colCount = 0;

                            foreach (string value in row.Values)
                            {
                                // colCount must advance exactly once per cell to stay aligned with
                                // selectedColumns. Ignored cells reach the increment at the end of
                                // the loop, and each early continue increments it first.
                                if (!ignoreRows.Contains(colCount.ToString()))
                                {
                                    int valueSelectedId = 0;
                                    string selectedValue = value.Trim();

                                    // A "CF_" prefix marks a custom field target. The remainder is
                                    // its id, so "CF_12" loads custom field 12. Only combo or list
                                    // custom fields produce mapping entries.
                                    if (selectedColumns[colCount].StartsWith("CF_", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        CustomFieldDto cf = new CustomFieldDto(new CustomField(CustomFieldManager.Get(selectedColumns[colCount].Remove(0, 3).ToInt()).Entity));

                                        if (cf != null && (cf.Entity.IsCombo || cf.Entity.IsList))
                                        {
                                            // The whole trimmed cell is checked against values
                                            // already recorded for this field. For multi-select
                                            // fields the recorded values are the split parts, so
                                            // this test matches a cell only when it equals an
                                            // existing part.
                                            if (model.CustomFields.ContainsKey(cf.Entity.Id) && model.CustomFields[cf.Entity.Id].Find(c => string.Compare(c.Key, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0) != null)
                                            {
                                                colCount++;
                                                continue;
                                            }

                                            // Multi-select cells are split on commas and each
                                            // trimmed part becomes its own entry. For example,
                                            // "Red, Blue" followed later by "blue" records "Red"
                                            // and "Blue" once each, and the later "blue" is
                                            // skipped.
                                            if (cf.Entity.CanMultiSelect)
                                            {
                                                string[] colValues = Regex.Split(selectedValue, delimValues);

                                                foreach (var colValue in colValues)
                                                {
                                                    string valueSelected = colValue.Trim();
                                                    if (!model.CustomFields.ContainsKey(cf.Entity.Id) || model.CustomFields[cf.Entity.Id].Find(c => string.Compare(c.Key, valueSelected, StringComparison.InvariantCultureIgnoreCase) == 0) == null)
                                                    {
                                                        SelectList lookupData;

                                                        // For dynamic lookups the options are reloaded for
                                                        // the current project before the add and empty
                                                        // entries are inserted. The preselected key is that
                                                        // of the option whose Value equals the part,
                                                        // ignoring case. With no match, nothing is selected.
                                                        if (!cf.Entity.UseStaticData)
                                                        {
                                                            cf.Entity.LookupData = CustomFieldManager.LoadLookup(cf.Entity, CurrentProject.Entity.Id);

                                                            if (CurrentUser.IsGlobalAdmin)
                                                                cf.Entity.LookupData.Insert(0, add);

                                                            if (cf.Entity.AllowNoSelection)
                                                                cf.Entity.LookupData.Insert(0, empty);

                                                            CustomFieldLookupData lookup = cf.Entity.LookupData.Find(c => string.Compare(c.Value, valueSelected, StringComparison.InvariantCultureIgnoreCase) == 0);

                                                            lookupData = new SelectList(cf.Entity.LookupData, "Key", "Value", lookup != null ? lookup.Key : string.Empty);
                                                        }
                                                        else
                                                        {
                                                            // For static lookups the cell text itself is passed
                                                            // as the selected value, so it is compared with
                                                            // option Keys rather than display Values. A cell "2"
                                                            // selects the option whose key is "2".
                                                            if (CurrentUser.IsGlobalAdmin)
                                                                cf.Entity.LookupData.Insert(0, add);

                                                            if (cf.Entity.AllowNoSelection)
                                                                cf.Entity.LookupData.Insert(0, empty);

                                                            lookupData = new SelectList(cf.Entity.LookupData, "Key", "Value", valueSelected);
                                                        }

                                                        // The first entry for a field creates its list and
                                                        // records the column id and field name in
                                                        // CustomFieldNames, once per field. Later entries
                                                        // only extend the list.
                                                        if (model.CustomFields.ContainsKey(cf.Entity.Id))
                                                            model.CustomFields[cf.Entity.Id].Add(new Pair<string, MultiSelectList>(valueSelected, lookupData));
                                                        else
                                                        {
                                                            List<Pair<string, MultiSelectList>> items = new List<Pair<string, MultiSelectList>>();
                                                            items.Add(new Pair<string, MultiSelectList>(valueSelected, lookupData));
                                                            model.CustomFields.Add(cf.Entity.Id, items);
                                                            model.CustomFieldNames.Add(new Pair<string, string>(selectedColumns[colCount], cf.Entity.Name));
                                                        }
                                                    }

                                                }
                                            }
                                            else
                                            {
                                                SelectList lookupData;

                                                // Single-value custom fields use the same lookup
                                                // rules as the multi-select branch, applied to the
                                                // whole trimmed cell.
                                                if (!cf.Entity.UseStaticData)
                                                {
                                                    cf.Entity.LookupData = CustomFieldManager.LoadLookup(cf.Entity, CurrentProject.Entity.Id);

                                                    if (CurrentUser.IsGlobalAdmin)
                                                        cf.Entity.LookupData.Insert(0, add);

                                                    if (cf.Entity.AllowNoSelection)
                                                        cf.Entity.LookupData.Insert(0, empty);

                                                    CustomFieldLookupData lookup = cf.Entity.LookupData.Find(c => string.Compare(c.Value, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0);

                                                    lookupData = new SelectList(cf.Entity.LookupData, "Key", "Value", lookup != null ? lookup.Key : string.Empty);
                                                }
                                                else
                                                {
                                                    if (CurrentUser.IsGlobalAdmin)
                                                        cf.Entity.LookupData.Insert(0, add);

                                                    if (cf.Entity.AllowNoSelection)
                                                        cf.Entity.LookupData.Insert(0, empty);

                                                    lookupData = new SelectList(cf.Entity.LookupData, "Key", "Value", selectedValue);
                                                }

                                                if (model.CustomFields.ContainsKey(cf.Entity.Id))
                                                    model.CustomFields[cf.Entity.Id].Add(new Pair<string, MultiSelectList>(selectedValue, lookupData));
                                                else
                                                {
                                                    List<Pair<string, MultiSelectList>> items = new List<Pair<string, MultiSelectList>>();
                                                    items.Add(new Pair<string, MultiSelectList>(selectedValue, lookupData));
                                                    model.CustomFields.Add(cf.Entity.Id, items);
                                                    model.CustomFieldNames.Add(new Pair<string, string>(selectedColumns[colCount], cf.Entity.Name));
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        IssueType issueType = new IssueType();
                                        // Non-custom targets are parsed to an int and compared
                                        // with ItemAttributeVisibility members. The same int keys
                                        // the model dictionaries. Ids matching none of the
                                        // branches, such as free-text fields, add no entry.
                                        ItemAttributeVisibility col = (ItemAttributeVisibility)selectedColumns[colCount].ToInt();
                                        int enumCol = selectedColumns[colCount].ToInt();

                                        if (col == ItemAttributeVisibility.SEVERITY)
                                        {
                                            // Single-value targets skip a value already recorded
                                            // for this column, ignoring case, and increment
                                            // colCount before continuing so alignment is kept.
                                            if (model.Severities.ContainsKey(enumCol) && model.Severities[enumCol].Find(c => string.Compare(c.Key, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0) != null)
                                            {
                                                colCount++;
                                                continue;
                                            }

                                            // The severity is matched by label, ignoring case, so
                                            // a cell "major" selects the severity labelled
                                            // "Major". With no match, valueSelectedId stays 0.
                                            IssueSeverityDto sev = severities.Find(f => string.Compare(f.Entity.Label, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0);

                                            if (sev != null)
                                                valueSelectedId = sev.Entity.Id;

                                            if (model.Severities.ContainsKey(enumCol))
                                            {
                                                model.Severities[enumCol].Add(new Pair<string, MultiSelectList>(selectedValue, new SelectList(severities, "Entity.Id", "Entity.Label", valueSelectedId)));
                                            }
                                            else
                                            {
                                                List<Pair<string, MultiSelectList>> items = new List<Pair<string, MultiSelectList>>();
                                                items.Add(new Pair<string, MultiSelectList>(selectedValue, new SelectList(severities, "Entity.Id", "Entity.Label", valueSelectedId)));
                                                model.Severities.Add(enumCol, items);
                                            }
                                        }
                                        else if (col == ItemAttributeVisibility.TYPE)
                                        {
                                            // Types, priorities and statuses below repeat the
                                            // severity steps against their own lists and model
                                            // dictionaries.
                                            if (model.Types.ContainsKey(enumCol) && model.Types[enumCol].Find(c => string.Compare(c.Key, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0) != null)
                                            {
                                                colCount++;
                                                continue;
                                            }

                                            IssueTypeDto ty = types.Find(f => string.Compare(f.Entity.Label, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0);

                                            if (ty != null)
                                                valueSelectedId = ty.Entity.Id;

                                            if (model.Types.ContainsKey(enumCol))
                                                model.Types[enumCol].Add(new Pair<string, MultiSelectList>(selectedValue, new SelectList(types, "Entity.Id", "Entity.Label", valueSelectedId)));
                                            else
                                            {
                                                List<Pair<string, MultiSelectList>> items = new List<Pair<string, MultiSelectList>>();
                                                items.Add(new Pair<string, MultiSelectList>(selectedValue, new SelectList(types, "Entity.Id", "Entity.Label", valueSelectedId)));
                                                model.Types.Add(enumCol, items);
                                            }
                                        }
                                        else if (col == ItemAttributeVisibility.PRIORITY)
                                        {
                                            if (model.Priorities.ContainsKey(enumCol) && model.Priorities[enumCol].Find(c => string.Compare(c.Key, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0) != null)
                                            {
                                                colCount++;
                                                continue;
                                            }

                                            IssuePriorityDto pri = priorities.Find(f => string.Compare(f.Entity.Label, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0);

                                            if (pri != null)
                                                valueSelectedId = pri.Entity.Id;

                                            if (model.Priorities.ContainsKey(enumCol))
                                                model.Priorities[enumCol].Add(new Pair<string, MultiSelectList>(selectedValue, new SelectList(priorities, "Entity.Id", "Entity.Label", valueSelectedId)));
                                            else
                                            {
                                                List<Pair<string, MultiSelectList>> items = new List<Pair<string, MultiSelectList>>();
                                                items.Add(new Pair<string, MultiSelectList>(selectedValue, new SelectList(priorities, "Entity.Id", "Entity.Label", valueSelectedId)));
                                                model.Priorities.Add(enumCol, items);
                                            }
                                        }
                                        else if (col == ItemAttributeVisibility.STATUS)
                                        {
                                            if (model.Statuses.ContainsKey(enumCol) && model.Statuses[enumCol].Find(c => string.Compare(c.Key, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0) != null)
                                            {
                                                colCount++;
                                                continue;
                                            }

                                            IssueStatusDto stat = statuses.Find(f => string.Compare(f.Entity.Label, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0);

                                            if (stat != null)
                                                valueSelectedId = stat.Entity.Id;

                                            if (model.Statuses.ContainsKey(enumCol))
                                                model.Statuses[enumCol].Add(new Pair<string, MultiSelectList>(selectedValue, new SelectList(statuses, "Entity.Id", "Entity.Label", valueSelectedId)));
                                            else
                                            {
                                                List<Pair<string, MultiSelectList>> items = new List<Pair<string, MultiSelectList>>();
                                                items.Add(new Pair<string, MultiSelectList>(selectedValue, new SelectList(statuses, "Entity.Id", "Entity.Label", valueSelectedId)));
                                                model.Statuses.Add(enumCol, items);
                                            }
                                        }
                                        else if (col == ItemAttributeVisibility.COMPONENT)// handle posable multi values here
                                        {
                                            // Components are multi-valued. Each comma-separated
                                            // part is trimmed and matched by Name. The inner
                                            // continue skips only that part, and the outer
                                            // colCount increment still runs.
                                            string[] selecedComponents = Regex.Split(selectedValue, delimValues);

                                            foreach (var component in selecedComponents)
                                            {
                                                // The id is reset for each part so that a match on
                                                // an earlier part is not carried over to an
                                                // unmatched one.
                                                valueSelectedId = 0;

                                                if (model.Components.ContainsKey(enumCol) && model.Components[enumCol].Find(c => string.Compare(c.Key, component.Trim(), StringComparison.InvariantCultureIgnoreCase) == 0) != null)
                                                    continue;

                                                ComponentDto comp = components.Find(f => string.Compare(f.Entity.Name, component.Trim(), StringComparison.InvariantCultureIgnoreCase) == 0);

                                                if (comp != null)
                                                    valueSelectedId = comp.Entity.Id;

                                                if (model.Components.ContainsKey(enumCol))
                                                    model.Components[enumCol].Add(new Pair<string, MultiSelectList>(component.Trim(), new SelectList(components, "Entity.Id", "Entity.Name", valueSelectedId)));
                                                else
                                                {
                                                    List<Pair<string, MultiSelectList>> items = new List<Pair<string, MultiSelectList>>();
                                                    items.Add(new Pair<string, MultiSelectList>(component.Trim(), new SelectList(components, "Entity.Id", "Entity.Name", valueSelectedId)));
                                                    model.Components.Add(enumCol, items);
                                                }
                                            }
                                        }
                                        else if (col == ItemAttributeVisibility.AFFECTEDVERSIONS)
                                        {
                                            // Affected versions are split and matched like
                                            // components, but against the affected-version list.
                                            string[] versionsAffected = Regex.Split(selectedValue, delimValues);

                                            foreach (var version in versionsAffected)
                                            {
                                                valueSelectedId = 0;

                                                if (model.AffectedVersions.ContainsKey(enumCol) && model.AffectedVersions[enumCol].Find(c => string.Compare(c.Key, version.Trim(), StringComparison.InvariantCultureIgnoreCase) == 0) != null)
                                                    continue;

                                                VersionDto ver = affected.Find(f => string.Compare(f.Entity.Name, version.Trim(), StringComparison.InvariantCultureIgnoreCase) == 0);

                                                if (ver != null)
                                                    valueSelectedId = ver.Entity.Id;

                                                if (model.AffectedVersions.ContainsKey(enumCol))
                                                    model.AffectedVersions[enumCol].Add(new Pair<string, MultiSelectList>(version.Trim(), new SelectList(affected, "Entity.Id", "Entity.Name", valueSelectedId)));
                                                else
                                                {
                                                    List<Pair<string, MultiSelectList>> items = new List<Pair<string, MultiSelectList>>();
                                                    items.Add(new Pair<string, MultiSelectList>(version.Trim(), new SelectList(affected, "Entity.Id", "Entity.Name", valueSelectedId)));
                                                    model.AffectedVersions.Add(enumCol, items);
                                                }
                                            }
                                        }
                                        else if (col == ItemAttributeVisibility.RESOLVEDVERSION)
                                        {
                                            // The resolved version is single-valued and is matched
                                            // by Name against the project version list, not the
                                            // affected-version list.
                                            if (model.Versions.ContainsKey(enumCol) && model.Versions[enumCol].Find(c => string.Compare(c.Key, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0) != null)
                                            {
                                                colCount++;
                                                continue;
                                            }

                                            VersionDto ver = versions.Find(f => string.Compare(f.Entity.Name, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0);

                                            if (ver != null)
                                                valueSelectedId = ver.Entity.Id;

                                            if (model.Versions.ContainsKey(enumCol))
                                                model.Versions[enumCol].Add(new Pair<string, MultiSelectList>(selectedValue, new SelectList(versions, "Entity.Id", "Entity.Name", valueSelectedId)));
                                            else
                                            {
                                                List<Pair<string, MultiSelectList>> items = new List<Pair<string, MultiSelectList>>();
                                                items.Add(new Pair<string, MultiSelectList>(selectedValue, new SelectList(versions, "Entity.Id", "Entity.Name", valueSelectedId)));
                                                model.Versions.Add(enumCol, items);
                                            }
                                        }
                                        else if (col == ItemAttributeVisibility.RESOLUTION)
                                        {
                                            if (model.Resolutions.ContainsKey(enumCol) && model.Resolutions[enumCol].Find(c => string.Compare(c.Key, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0) != null)
                                            {
                                                colCount++;
                                                continue;
                                            }

                                            // The resolution is matched by Label and recorded per
                                            // column, following the severity pattern.
                                            IssueResolution reso = resolutions.Find(f => string.Compare(f.Entity.Label, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0);

                                            if (reso != null)
                                                valueSelectedId = reso.Entity.Id;

                                            if (model.Resolutions.ContainsKey(enumCol))
                                                model.Resolutions[enumCol].Add(new Pair<string, MultiSelectList>(selectedValue, new SelectList(resolutions, "Entity.Id", "Entity.Label", valueSelectedId)));
                                            else
                                            {
                                                List<Pair<string, MultiSelectList>> items = new List<Pair<string, MultiSelectList>>();
                                                items.Add(new Pair<string, MultiSelectList>(selectedValue, new SelectList(resolutions, "Entity.Id", "Entity.Label", valueSelectedId)));
                                                model.Resolutions.Add(enumCol, items);
                                            }
                                        }
                                        else if (col == ItemAttributeVisibility.RESOURCE)
                                        {
                                            // Assigned resources are multi-valued. Each trimmed
                                            // part is matched against a resource Fullname,
                                            // ignoring case.
                                            string[] resourcesAssignedArray = Regex.Split(selectedValue, delimValues);

                                            foreach (var resourceAssigned in resourcesAssignedArray)
                                            {
                                                valueSelectedId = 0;

                                                if (model.Resources.ContainsKey(enumCol) && model.Resources[enumCol].Find(c => string.Compare(c.Key, resourceAssigned.Trim(), StringComparison.InvariantCultureIgnoreCase) == 0) != null)
                                                {
                                                    continue;
                                                }
                                                IssueResourceDto resource = resourcesAssigned.Find(f => string.Compare(f.Fullname, resourceAssigned.Trim(), StringComparison.InvariantCultureIgnoreCase) == 0);

                                                if (resource != null)
                                                    valueSelectedId = resource.Entity.Id;

                                                if (model.Resources.ContainsKey(enumCol))
                                                    model.Resources[enumCol].Add(new Pair<string, MultiSelectList>(resourceAssigned.Trim(), new SelectList(resourcesAssigned, "Entity.Id", "Fullname", valueSelectedId)));
                                                else
                                                {
                                                    List<Pair<string, MultiSelectList>> items = new List<Pair<string, MultiSelectList>>();
                                                    items.Add(new Pair<string, MultiSelectList>(resourceAssigned.Trim(), new SelectList(resourcesAssigned, "Entity.Id", "Fullname", valueSelectedId)));
                                                    model.Resources.Add(enumCol, items);
                                                }
                                            }
                                        }
                                        else if (col == ItemAttributeVisibility.REPORTEDBY)
                                        {
                                            // Reported-by is single-valued. The whole cell is
                                            // matched against the full name of every user.
                                            if (model.ReportedBy.ContainsKey(enumCol) && model.ReportedBy[enumCol].Find(c => string.Compare(c.Key, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0) != null)
                                            {
                                                colCount++;
                                                continue;
                                            }

                                            UserDto rpb = users.Find(f => string.Compare(f.Fullname, selectedValue, StringComparison.InvariantCultureIgnoreCase) == 0);

                                            if (rpb != null)
                                                valueSelectedId = rpb.Entity.Id;

                                            if (model.ReportedBy.ContainsKey(enumCol))
                                                model.ReportedBy[enumCol].Add(new Pair<string, MultiSelectList>(selectedValue, new SelectList(users, "Entity.Id", "Fullname", valueSelectedId)));
                                            else
                                            {
                                                List<Pair<string, MultiSelectList>> items = new List<Pair<string, MultiSelectList>>();
                                                items.Add(new Pair<string, MultiSelectList>(selectedValue, new SelectList(users, "Entity.Id", "Fullname", valueSelectedId)));
                                                model.ReportedBy.Add(enumCol, items);
                                            }
                                        }
                                    }
                                }

                                colCount++;
                            }
                        }

                        // Renders the wizard with all the value mappings collected above. The
                        // result is returned by the final statement of the method.
                        res = new { option = option, success = true, msg = Solvalix.Gemini.Infrastructure.BaseController.RenderPartialViewToString(this, "~/Views/Items/ImportDataWizard.cshtml", model) }.ToJson().Replace("<", @"\u003c").Replace(">", @"\u003e");
                    }
                }
            }

            // Returns the default failure object, or the "mapextra" result built above.
            return Content(res, "text/html");
        }
    }
}
