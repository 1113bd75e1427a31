/*
 * Imports work items into the current project from an uploaded spreadsheet or delimited text file
 * kept under App_Data/imports, then deletes that file and returns a JSON summary. ImportData reads
 * the file into a table of columns and rows. It takes the per-column target types and the skipped
 * columns from the session, and reads from the form how each distinct text value maps to an
 * existing id or to a marker that asks for a new one. Each non-blank row becomes one issue, and
 * its custom field values, app fields, comments and Original Estimate value are written after that
 * issue is created. The mapping lists are shared by all rows and are updated in place when a value
 * is created, so later rows reuse the new id instead of creating it again. IsInFolder confines the
 * file path to the import folder before the file is read or deleted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.Search;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using DataAccess;
using HtmlHelper = Solvalix.Foundation.Utility.Helpers.HtmlHelper;

namespace Solvalix.Gemini.Controllers
{
    public partial class AjaxItemsController : BaseAjaxController
    {
        /// <summary>
        /// Handles a posted import request. The form carries the filename and the per-value mapping
        /// keys read below, and the column mappings are read from the session under
        /// SessionKey.ImportColumns.
        /// </summary>
        [HttpPost]
        public ActionResult ImportData()
        {
            // Both paths are built from the same virtual folder so IsInFolder can compare them.
            // When the filename form value is absent, fileLocation becomes the folder itself,
            // which File.Exists does not accept as a file.
            string importFolder = Server.MapPath("~/App_Data/imports/");
            string fileLocation = Server.MapPath("~/App_Data/imports/" + (Request.Form["filename"] != null ? Request.Form["filename"] : ""));
            bool isInImportFolder = IsInFolder(fileLocation, importFolder);
            // This starting value is what the request returns when the path check or the existence
            // check fails, so a bad or absent file gives no import and no counts.
            string response     = new fd<bool>(false).ToJson();
            // Regex.Split uses this separator for multi-value cells such as components, affected
            // versions, resources and multi-select custom fields. A comma has no special regex
            // meaning, so "A, B" splits into "A" and " B", and each part is trimmed afterwards.
            string separator    = ",";
            // Only the blank rows found in the row loop raise this count. It is subtracted from
            // the table's row count in the response to give the number of rows reported as
            // imported.
            int errorsCount     = 0;

            // The folder check comes first, so the && means File.Exists is never asked about a
            // path outside the import folder.
            if (isInImportFolder && System.IO.File.Exists(fileLocation))
            {
                // Stays null unless one of the branches below fills it. The row loop and the
                // response both test it for null.
                Pair data = null;

                // The extension test lowercases first, so ".XLSX" also takes the workbook path.
                // Any other extension is read as delimited text.
                if (Path.GetExtension(fileLocation).ToLower() == ".xlsx" || Path.GetExtension(fileLocation).ToLower() == ".xls")
                {
                    data        = new Pair();
                    // The workbook object comes from ExcelHelper, and only its first worksheet is
                    // read below.
                    var excel   = ExcelHelper.GetExcel();
                    // For workbooks the table is built by hand, column by column, and assigned at
                    // the end. Errored starts empty here and collects rows that are not imported.
                    data.Table  = new MutableDataTable();

                    //If it is excel file
                    if (Path.GetExtension(fileLocation).ToLower() == ".xlsx")
                    {
                        // The workbook format is chosen by extension: .xlsx goes through LoadXlsx
                        // and .xls through LoadXls, both with no options.
                        excel.LoadXlsx(fileLocation, GemBox.Spreadsheet.XlsxOptions.None);
                    }
                    else
                    {
                        excel.LoadXls(fileLocation, GemBox.Spreadsheet.XlsOptions.None);
                    }

                    //Reading headers
                    int total_rows = excel.Worksheets[0].CalculateMaxUsedColumns();
                    // total_rows holds the worksheet's used column count and total_cols holds its
                    // row count, header included. The loops below use them in that sense: i runs
                    // over columns and j over rows.
                    int total_cols = excel.Worksheets[0].Rows.Count;
                    // There is one slot per used column. A slot stays null when its header cell is
                    // empty, and that column's values are not collected.
                    Column[] columns = new Column[total_rows];
                    data.Errored = new Dictionary<int, string>();
                    // Caches, per data row index, how many cells that row has allocated, so the
                    // count is read once per row instead of once per cell.
                    Dictionary<int, int> emptyTrail = new Dictionary<int, int>();

                    // The outer loop walks columns and the inner loop walks rows, so each Column
                    // receives its values in row order. Row 0 is the header, which is why j starts
                    // at 1.
                    for (var i = 0; i < total_rows; i++)
                    {
                        if (excel.Worksheets[0].Rows[0].Cells[i].Value != null)
                        {
                            // The header cell's text names the column, and the cells below it
                            // supply its values.
                            columns[i] = new Column(excel.Worksheets[0].Rows[0].Cells[i].Value.ToString(), total_cols);
                        }

                        for (var j = 1; j < total_cols; j++)
                        {
                            // The pass over the first column fills the cache for every row, and
                            // later columns find the key already present.
                            if (!emptyTrail.ContainsKey(j))
                                emptyTrail.Add(j, excel.Worksheets[0].Rows[j].AllocatedCells.Count);

                            // Empty cells become an empty string, so every kept row gives each
                            // named column one value.
                            string value = excel.Worksheets[0].Rows[j].Cells[i].Value != null ?
                                excel.Worksheets[0].Rows[j].Cells[i].Value.ToString() : string.Empty;

                            // A row with more allocated cells than the used column count is
                            // recorded in Errored under its row index instead of feeding the
                            // columns. Its cell values are joined with commas as the columns are
                            // walked: cells A, B and C give "A,B,C". The continue keeps each such
                            // value out of the column.
                            if (emptyTrail[j] > total_rows)
                            {
                                if (data.Errored.ContainsKey(j))
                                {
                                    data.Errored[j] += "," + value;
                                }
                                else
                                {
                                    data.Errored.Add(j, value);
                                }
                                continue;
                            }


                            // Values under an empty header are dropped, matching the null slot
                            // left in columns.
                            if (excel.Worksheets[0].Rows[0].Cells[i].Value != null)
                            {
                                columns[i].Values.Add(value);
                            }
                        }
                    }

                    // Assigned only after all values are gathered. The row loop below reads its
                    // rows from this table.
                    data.Table.Columns = columns;
                }
                else
                {
                    using (var reader = new System.IO.StreamReader(fileLocation))
                    {
                        // Any file that is not a workbook is parsed from the stream into data, and
                        // the reader is disposed before the rows are processed.
                        data = DataTable.New.Read(reader);
                    }
                }

               

                // These mappings come from the session. Element 0 gives the target type for each
                // column index, and element 1 lists the column indexes, as strings, that are left
                // out.
                var mappings = HttpSessionManager.Get<List<string[]>>(SessionKey.ImportColumns, null);
                var types = mappings[0];
                var fields = mappings[1];

                // Each list holds pairs built from form keys. Key is the submitted value (an id or
                // a marker) and Value is the source text after the key's prefix. The code below
                // matches a cell's text against Value, ignoring case, and then uses Key.
                List<Solvalix.Gemini.Commons.Entity.Pair<String, String>> listOfTypes = new List<Commons.Entity.Pair<string, string>>();
                List<Solvalix.Gemini.Commons.Entity.Pair<String, String>> listOfStatuses = new List<Commons.Entity.Pair<string, string>>();
                List<Solvalix.Gemini.Commons.Entity.Pair<String, String>> listOfPriorities = new List<Commons.Entity.Pair<string, string>>();
                List<Solvalix.Gemini.Commons.Entity.Pair<String, String>> listOfSeverities = new List<Commons.Entity.Pair<string, string>>();
                List<Solvalix.Gemini.Commons.Entity.Pair<String, String>> listOfComponents = new List<Commons.Entity.Pair<string, string>>();
                List<Solvalix.Gemini.Commons.Entity.Pair<String, String>> listOfVersions = new List<Commons.Entity.Pair<string, string>>();
                List<Solvalix.Gemini.Commons.Entity.Pair<String, String>> listOfResources = new List<Commons.Entity.Pair<string, string>>();
                List<Solvalix.Gemini.Commons.Entity.Pair<String, String>> listOfResolutions = new List<Commons.Entity.Pair<string, string>>();
                List<Solvalix.Gemini.Commons.Entity.Pair<String, String>> listOfReportedBy = new List<Commons.Entity.Pair<string, string>>();
                List<Solvalix.Gemini.Commons.Entity.Pair<String, String>> listOfAffectedVersions = new List<Commons.Entity.Pair<string, string>>();
                // Holds the custom field mappings from the form first and then the values met in
                // CF_ columns. Find returns the earliest match, so a form mapping with the same id
                // and text wins over a raw cell entry.
                List<Solvalix.Gemini.Commons.Entity.CustomField> listOfCustomfields = new List<Commons.Entity.CustomField>();
                
                // Loaded once for the whole import and searched for each row's Original Estimate
                // field.
                List<CustomFieldDto> customFields = CustomFieldManager.GetAll();
                
                // Each filter picks form keys by their prefix text. Each prefix is later cut off
                // by a fixed length equal to its character count.
                IEnumerable<string> mappedTypes         = Request.Form.AllKeys.Where(f => f.Contains("types-"));
                IEnumerable<string> mappedStatuses      = Request.Form.AllKeys.Where(f =>  f.Contains("statuses-"));
                IEnumerable<string> mappedPriorities    = Request.Form.AllKeys.Where(f =>  f.Contains("priorities-"));
                IEnumerable<string> mappedSeverities    = Request.Form.AllKeys.Where(f =>  f.Contains("severities-"));
                IEnumerable<string> mappedComponents    = Request.Form.AllKeys.Where(f =>  f.Contains("components-"));
                // StartsWith is used here so that "affectedversions-" keys, which also contain
                // "versions-", stay out of this list.
                IEnumerable<string> mappedVersions      = Request.Form.AllKeys.Where(f =>  f.StartsWith("versions-"));
                IEnumerable<string> mappedAffectedVersions = Request.Form.AllKeys.Where(f => f.Contains("affectedversions-"));

                IEnumerable<string> mappedResources     = Request.Form.AllKeys.Where(f =>  f.Contains("resources-"));
                IEnumerable<string> mappedResolutions   = Request.Form.AllKeys.Where(f =>  f.Contains("resolutions-"));
                IEnumerable<string> mappedReportedBy    = Request.Form.AllKeys.Where(f =>  f.Contains("reportedby-"));
                IEnumerable<string> mappedCustomfields  = Request.Form.AllKeys.Where(f =>  f.Contains("customfield-"));

                // Example: form key "types-Bug" with value "3" gives the pair Key "3", Value
                // "Bug", because Remove(0, 6) drops the six characters of "types-". Only the first
                // submitted value for each key is kept.
                foreach (string type in mappedTypes)
                {
                    listOfTypes.Add(new Solvalix.Gemini.Commons.Entity.Pair<string, string>(Request.Form.GetValues(type).First(), type.Remove(0, 6)));
                }

                foreach (string status in mappedStatuses)
                {
                    listOfStatuses.Add(new Solvalix.Gemini.Commons.Entity.Pair<string, string>(Request.Form.GetValues(status).First(), status.Remove(0, 9)));
                }

                foreach (string priority in mappedPriorities)
                {
                    listOfPriorities.Add(new Solvalix.Gemini.Commons.Entity.Pair<string, string>(Request.Form.GetValues(priority).First(), priority.Remove(0, 11)));
                }

                foreach (string severity in mappedSeverities)
                {
                    listOfSeverities.Add(new Solvalix.Gemini.Commons.Entity.Pair<string, string>(Request.Form.GetValues(severity).First(), severity.Remove(0, 11)));
                }

                foreach (string component in mappedComponents)
                {
                    listOfComponents.Add(new Solvalix.Gemini.Commons.Entity.Pair<string, string>(Request.Form.GetValues(component).First(), component.Remove(0, 11)));
                }

                foreach (string version in mappedVersions)
                {
                    listOfVersions.Add(new Solvalix.Gemini.Commons.Entity.Pair<string, string>(Request.Form.GetValues(version).First(), version.Remove(0, 9)));
                }

                foreach (string resource in mappedResources)
                {
                    listOfResources.Add(new Solvalix.Gemini.Commons.Entity.Pair<string, string>(Request.Form.GetValues(resource).First(), resource.Remove(0, 10)));
                }

                foreach (string resolution in mappedResolutions)
                {
                    listOfResolutions.Add(new Solvalix.Gemini.Commons.Entity.Pair<string, string>(Request.Form.GetValues(resolution).First(), resolution.Remove(0, 12)));
                }

                foreach (string reportedBy in mappedReportedBy)
                {
                    listOfReportedBy.Add(new Solvalix.Gemini.Commons.Entity.Pair<string, string>(Request.Form.GetValues(reportedBy).First(), reportedBy.Remove(0, 11)));
                }

                foreach (string affVer in mappedAffectedVersions)
                {
                    listOfAffectedVersions.Add(new Solvalix.Gemini.Commons.Entity.Pair<string, string>(Request.Form.GetValues(affVer).First(), affVer.Remove(0, 17)));
                }

                foreach (string customField in mappedCustomfields)
                {
                    // For a key such as "customfield-abc7-Red", fieldId becomes "abc7-Red". The id
                    // is read from the fourth character up to the first hyphen, giving 7, and the
                    // text after that hyphen, "Red", becomes ExistingDataFormatted. ExistingData
                    // holds the value submitted for that text.
                    var fieldId = customField.Remove(0, 12);
                    CustomField tempField       = new CustomField();
                    tempField.ExistingData      = Request.Form.GetValues(customField).First();
                    tempField.ExistingDataFormatted = fieldId.Substring(fieldId.IndexOf("-") + 1, fieldId.Count() - fieldId.IndexOf("-") - 1);
                    tempField.Id                = fieldId.Substring(3, fieldId.IndexOf("-")-3).ToInt();

                    listOfCustomfields.Add(tempField);
                }

                // One component manager is reused for every component the import creates, both
                // from Component columns and from M-type custom fields.
                var compManager = new ComponentManager(Cache, UserContext, GeminiContext);

                // These are the installed meta images. The first key containing each word becomes
                // the image of any type, priority, severity or status the import creates, or an
                // empty string when no key matches.
                var metaImages = ImageHelper.GetInstalledMetaImages(true, GeminiApp.UserContext().Url);

                var typeImages = metaImages.Where(u => u.Key.Contains("type"));
                var priorityImages = metaImages.Where(u => u.Key.Contains("priority"));
                var severityImages = metaImages.Where(u => u.Key.Contains("severity"));
                var statusImages = metaImages.Where(u => u.Key.Contains("status"));

                // Caches lookup rows per custom field id across all rows. Each field's lookup is
                // loaded once and is refreshed only after an insert.
                var issueLookUps = new Dictionary<int, List<CustomFieldLookupData>>();
                // Returned in the response. Only the type branch below sets it.
                bool isMetaChanged = false;

                // Project groups, matched by name to set an issue's visibility.
                List<ProjectGroup> textGroups = ProjectGroupManager.GetAll();

                // No rows are processed when the file produced no data or the session held no type
                // mappings. The response is still built in both cases.
                if (data != null && types != null)
                {
                    // Apps that accept imported fields. They are searched by app id and control id
                    // when a row has customapp_ columns.
                    var appsToImport = AppManager.Instance.GetImportableApps();
                    // Ids of the issues created so far in this run, in row order. ParentId values
                    // of the form R<n> index into this list.
                    var importedIssueIds = new List<int>();
                    // A one-based row counter, used as the Errored key for blank rows. An entry
                    // already stored under that key is left as it is and is not counted again.
                    int row = 0;
                    foreach (var dataRow in data.Table.Rows)
                    {
                        row++;

                        // A row that AllBlank accepts is recorded as "Blank" and produces no
                        // issue.
                        if (AllBlank(dataRow.Values))
                        {
                            if (!data.Errored.ContainsKey(row))
                            {
                                data.Errored.Add(row, "Blank");
                                errorsCount++;
                            }
                            continue;
                        }

                        // Per-row collections. addedAppItems maps a CF_ field id to the first cell
                        // text for it in this row. listedAppItems holds customapp_ column names
                        // with their text. issueCommentsAdded holds comment cells. All three are
                        // used after the issue is created.
                        var addedAppItems = new Dictionary<int, string>();
                        var listedAppItems = new List<Solvalix.Gemini.Commons.Entity.Pair<string, string>>();
                        var issueCommentsAdded = new List<string>();

                        // Every imported issue goes into the current project. Fields that no
                        // column sets keep the Issue defaults.
                        Issue issue = new Issue() { ProjectId = CurrentProject.Entity.Id };

                        // These counters decide whether the next id written to a pipe list needs a
                        // leading pipe. They are declared per row, not per column.
                        int numOfComps = 0; int resourceFilled = 0;
                        int numOfVersions = 0;
                        // The value's position in the row. It indexes the session types and is
                        // checked against the skipped list.
                        int colIndex = 0;

                        foreach (var value in dataRow.Values)
                        {
                            // Columns whose index is in the skipped mapping are passed over, but
                            // colIndex still advances at the end of the loop.
                            if (!fields.Contains(colIndex.ToString()))
                            {
                                string valueTrimmed = value.Trim();

                                // Type strings are checked in this order: the customapp_ prefix,
                                // then the CF_ prefix, then a number cast to
                                // ItemAttributeVisibility. Both prefix tests ignore case.
                                if (types[colIndex].StartsWith("customapp_", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    //This is app field
                                    //Add it to list and save it
                                    listedAppItems.Add(new Solvalix.Gemini.Commons.Entity.Pair<string, string>(types[colIndex], valueTrimmed));
                                }
                                else if (types[colIndex].StartsWith("CF_", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    CustomField field = new CustomField();
                                    field.ExistingData = valueTrimmed;
                                    field.ExistingDataFormatted = valueTrimmed;
                                    // The text after "CF_" is the custom field id, so "CF_12"
                                    // gives 12. Both data fields take the raw cell text, so a
                                    // later match by id and text finds this entry only when no
                                    // form mapping with the same id and text comes before it.
                                    field.Id = types[colIndex].Remove(0, 3).ToInt();
                                    if (!listOfCustomfields.Contains(field))
                                    {
                                        listOfCustomfields.Add(field);
                                    }

                                    // Only the first column for a given field id in a row is kept.
                                    if (!addedAppItems.ContainsKey(field.Id))
                                    {
                                        addedAppItems.Add(field.Id, valueTrimmed);
                                    }
                                }
                                else
                                {
                                    IssueType curIssueType = new IssueType();
                                    // Any other type string is read as a number and cast, so the
                                    // branch taken below depends on which enum member that number
                                    // is.
                                    var dataType = (Solvalix.Gemini.Commons.Permissions.ItemAttributeVisibility)types[colIndex].ToInt();
                                    if (dataType == ItemAttributeVisibility.Description && !valueTrimmed.IsEmpty())
                                    {
                                        // Line breaks in the text are converted to HTML form
                                        // before the description is stored.
                                        issue.Description = HtmlHelper.ConvertTextToHtmlNewLine(valueTrimmed);
                                    }
                                    else if (dataType == ItemAttributeVisibility.Title && !valueTrimmed.IsEmpty())
                                    {
                                        // Title text passes through ToMaxMore with 252 before it
                                        // is stored.
                                        issue.Title = valueTrimmed.ToMaxMore(252);
                                    }
                                    else if(dataType == ItemAttributeVisibility.Severity && !valueTrimmed.IsEmpty())
                                    {
                                        // The cell text is matched to a severity mapping, ignoring
                                        // case. A Key of "-5" makes the code create a severity
                                        // labelled with the mapped text in the current template
                                        // and replace the Key with the new id. Because the pair
                                        // lives in the shared list, later rows with the same text
                                        // reuse that id. Text with no mapping leaves SeverityId
                                        // unset.
                                        var typePair = listOfSeverities.Find(c => string.Compare(c.Value, valueTrimmed, StringComparison.InvariantCultureIgnoreCase) == 0);
                                        if (!ReferenceEquals(typePair, null) && typePair.Key == "-5")
                                        {
                                            var cur = new IssueSeverityDto();
                                            cur.Entity.TemplateId = CurrentProject.Template.Id;
                                            cur.Entity.Label = typePair.Value;
                                            cur.Entity.Image = severityImages.Any() ? severityImages.First().Key : string.Empty;
                                            typePair.Key = MetaManager.SeverityCreate(cur.Entity).Entity.Id.ToString();
                                            // The meta cache is invalidated after each creation so
                                            // that later reads see the new entry.
                                            Cache.Meta.Invalidate();
                                            
                                        }

                                        if (!ReferenceEquals(typePair, null))
                                            issue.SeverityId = typePair.Key.ToInt();
                                    }
                                    else if (dataType == ItemAttributeVisibility.Visibility && !valueTrimmed.IsEmpty())
                                    {
                                        // Visibility is set to the id of the project group whose
                                        // name equals the text, ignoring case. Unmatched text
                                        // leaves it unset.
                                        var typePair = textGroups.Find(c => string.Compare(c.Name, valueTrimmed, StringComparison.InvariantCultureIgnoreCase) == 0);
                                        
                                        if (!ReferenceEquals(typePair, null))
                                            issue.Visibility = typePair.Id;
                                    }
                                    else if (dataType == ItemAttributeVisibility.Type && !valueTrimmed.IsEmpty())
                                    {
                                        // Follows the same create-once pattern as severity, but
                                        // creating a type also sets isMetaChanged for the
                                        // response.
                                        var typePair = listOfTypes.Find(c => string.Compare(c.Value, valueTrimmed, StringComparison.InvariantCultureIgnoreCase) == 0);
                                        if (!ReferenceEquals(typePair, null) && typePair.Key == "-5")
                                        {
                                            var cur = new IssueTypeDto();
                                            cur.Entity.TemplateId = CurrentProject.Template.Id;
                                            cur.Entity.Label = typePair.Value;
                                            cur.Entity.Image = typeImages.Any() ? typeImages.First().Key : string.Empty;
                                            typePair.Key = MetaManager.TypeCreate(cur.Entity).Entity.Id.ToString();
                                            Cache.Meta.Invalidate();
                                            isMetaChanged = true;
                                        }

                                        if (!ReferenceEquals(typePair, null))
                                            issue.TypeId = typePair.Key.ToInt();
                                    }
                                    else if (dataType == ItemAttributeVisibility.Priority && !valueTrimmed.IsEmpty())
                                    {
                                        // Priority follows the same pattern: match the text,
                                        // create on the marker, and reuse the new id.
                                        var typePair = listOfPriorities.Find(c => string.Compare(c.Value, valueTrimmed, StringComparison.InvariantCultureIgnoreCase) == 0);
                                        if (!ReferenceEquals(typePair, null) && typePair.Key == "-5")
                                        {
                                            var cur = new IssuePriorityDto();
                                            cur.Entity.TemplateId = CurrentProject.Template.Id;
                                            cur.Entity.Label = typePair.Value;
                                            cur.Entity.Image = priorityImages.Any() ? priorityImages.First().Key : string.Empty;
                                            typePair.Key = MetaManager.PriorityCreate(cur.Entity).Entity.Id.ToString();
                                            Cache.Meta.Invalidate();
                                        }

                                        if (!ReferenceEquals(typePair, null))
                                            issue.PriorityId = typePair.Key.ToInt();
                                    }
                                    else if (dataType == ItemAttributeVisibility.Status && !valueTrimmed.IsEmpty())
                                    {
                                        // Status follows the same match, create and reuse pattern.
                                        var typePair = listOfStatuses.Find(c => string.Compare(c.Value, valueTrimmed, StringComparison.InvariantCultureIgnoreCase) == 0);
                                        if (!ReferenceEquals(typePair, null) && typePair.Key == "-5")
                                        {
                                            var cur = new IssueStatusDto();
                                            cur.Entity.TemplateId = CurrentProject.Template.Id;
                                            cur.Entity.Label = typePair.Value;
                                            cur.Entity.Image = statusImages.Any() ? statusImages.First().Key : string.Empty;
                                            typePair.Key = MetaManager.StatusCreate(cur.Entity).Entity.Id.ToString();
                                            Cache.Meta.Invalidate();
                                        }

                                        if (!ReferenceEquals(typePair, null))
                                            issue.StatusId = typePair.Key.ToInt();
                                    }
                                    else if (dataType == ItemAttributeVisibility.Resolution && !valueTrimmed.IsEmpty())
                                    {
                                        // Resolution follows the same pattern, except that the
                                        // created entry gets no image.
                                        var typePair = listOfResolutions.Find(c => string.Compare(c.Value, valueTrimmed, StringComparison.InvariantCultureIgnoreCase) == 0);
                                        if (!ReferenceEquals(typePair, null) && typePair.Key == "-5")
                                        {
                                            var cur = new IssueResolution();
                                            cur.Entity.TemplateId = CurrentProject.Template.Id;
                                            cur.Entity.Label = typePair.Value;
                                            typePair.Key = MetaManager.ResolutionCreate(cur.Entity).Entity.Id.ToString();
                                            Cache.Meta.Invalidate();
                                        }

                                        if (!ReferenceEquals(typePair, null))
                                            issue.ResolutionId = typePair.Key.ToInt();
                                    }
                                    else if (dataType == ItemAttributeVisibility.FixedInVersion)
                                    {
                                        // This branch also runs for empty text, in which case it
                                        // can only find a pair whose Value is empty. On a "-5" Key
                                        // it first checks the affected-version mappings for the
                                        // same text. It reuses that Key when it is a real id and
                                        // creates a project version otherwise.
                                        var typePair = listOfVersions.Find(c => string.Compare(c.Value, valueTrimmed, StringComparison.InvariantCultureIgnoreCase) == 0);
                                        if (!ReferenceEquals(typePair, null) && typePair.Key == "-5")
                                        {
                                            //Create or get the version.
                                            var ver = listOfAffectedVersions.Find(c => string.Compare(c.Value, valueTrimmed, StringComparison.InvariantCultureIgnoreCase) == 0);
                                            if (ver == null || (ver != null && ver.Key == "-5"))//Not exists in Affected either
                                            {
                                                //Create New Version
                                                var version = new VersionDto();
                                                version.Entity.ProjectId = CurrentProject.Entity.Id;
                                                version.Entity.Name = typePair.Value;
                                                // The new id is stored in the fixed-in mapping,
                                                // where the affected-versions branch also looks
                                                // before creating. Text that appears in both kinds
                                                // of column therefore gets one version.
                                                typePair.Key = VersionManager.Create(version.Entity).Entity.Id.ToString();
                                                Cache.Meta.Invalidate();
                                            }
                                            else //Found in affected
                                            {
                                                //Skipping Crate as already a version exists.
                                                typePair.Key = ver.Key;
                                            }
                                        }

                                        // A Key that does not convert to a nonzero number leaves
                                        // FixedInVersionId unset. The id is read from the first
                                        // pair with that text, which is the same pair found above.
                                        if (!ReferenceEquals(typePair, null) && typePair.Key.ToInt() != 0)
                                            issue.FixedInVersionId = listOfVersions.Find(c => string.Compare(c.Value, valueTrimmed, StringComparison.InvariantCultureIgnoreCase) == 0).Key.ToInt();
                                    }
                                    else if (dataType == ItemAttributeVisibility.Component)
                                    {
                                        // Each comma-separated name is trimmed and matched, and a
                                        // "-5" mapping creates a project component with Lead -1
                                        // and stores its id. Ids are joined into a pipe-delimited
                                        // list: "UI, API, UI" mapped to 4 and 9 gives "|4|9|". The
                                        // "|id|" test drops repeats, and unmatched names are
                                        // skipped.
                                        var array = Regex.Split(valueTrimmed, separator);
                                        var sb = new StringBuilder();
                                        foreach (var com in array)
                                        {
                                            var val = com.Trim();
                                            var comp = listOfComponents.Find(c => string.Compare(c.Value, val, StringComparison.InvariantCultureIgnoreCase) == 0);
                                            if (!ReferenceEquals(comp, null) && comp.Key == "-5")
                                            {
                                                var cur = new ComponentDto();
                                                cur.Entity.ProjectId = CurrentProject.Entity.Id;
                                                cur.Entity.Name = comp.Value;
                                                cur.Entity.Lead = -1;
                                                comp.Key = compManager.Create(cur.Entity).Entity.Id.ToString();
                                                Cache.Meta.Invalidate();
                                            }

                                            if (!ReferenceEquals(comp, null) && !sb.ToString().Contains("|" + comp.Key + "|"))
                                                sb.Append((numOfComps++) == 0 ? "|" + comp.Key + "|" : comp.Key + "|");
                                        }
                                        issue.Components = sb.ToString();
                                    }
                                    else if (dataType == ItemAttributeVisibility.AffectedVersions)
                                    {
                                        // Affected versions use the same split-and-join scheme as
                                        // components. Before creating a version for a "-5"
                                        // mapping, the code reuses a real id already held by the
                                        // fixed-in mapping for the same text.
                                        var array = Regex.Split(valueTrimmed, separator);
                                        var sb = new StringBuilder();
                                        foreach (var com in array)
                                        {
                                            var val = com.Trim();
                                            var comp = listOfAffectedVersions.Find(c => string.Compare(c.Value, val, StringComparison.InvariantCultureIgnoreCase) == 0);

                                            if (!ReferenceEquals(comp, null) && comp.Key == "-5")
                                            {
                                                //Get matching version from fixed version
                                                var ver = listOfVersions.Find(c => string.Compare(c.Value, val, StringComparison.InvariantCultureIgnoreCase) == 0);
                                                if (ver == null || (ver != null && ver.Key == "-5"))//Not exists in Affected either
                                                {
                                                    var cur = new VersionDto();
                                                    cur.Entity.ProjectId = CurrentProject.Entity.Id;
                                                    cur.Entity.Name = comp.Value;
                                                    comp.Key = VersionManager.Create(cur.Entity).Entity.Id.ToString();
                                                    Cache.Meta.Invalidate();
                                                }
                                                else //Found in affected
                                                {
                                                    //Skipping Crate as already a version exists in FIV
                                                    comp.Key = ver.Key;
                                                }
                                            }

                                            if (!ReferenceEquals(comp, null) && !sb.ToString().Contains("|" + comp.Key + "|"))
                                                sb.Append((numOfVersions++) == 0 ? "|" + comp.Key + "|" : comp.Key + "|");
                                        }
                                        issue.AffectedVersions = sb.ToString();
                                    }
                                    else if (dataType == ItemAttributeVisibility.PercentComplete && !valueTrimmed.IsEmpty())
                                    {
                                        // The text is converted with ToInt, and the result becomes
                                        // the percentage.
                                        issue.PercentComplete = valueTrimmed.ToInt();
                                    }
                                    else if (dataType == ItemAttributeVisibility.EstimatedTime && !valueTrimmed.IsEmpty())
                                    {
                                        // A value made only of digits is taken as a count of
                                        // minutes, so "150" gives 2 hours and 30 minutes.
                                        var isNumber = Regex.IsMatch(valueTrimmed, @"^\d+$");

                                        if (isNumber)
                                        {
                                            var allMins = valueTrimmed.ToInt();
                                            var hours = allMins / 60;
                                            var mins = allMins % 60;

                                            issue.EstimatedHours = hours;
                                            issue.EstimatedMinutes = mins;
                                        }
                                        else
                                        {
                                            // Otherwise the first number is the hours and the last
                                            // number is the minutes, so "2h 30m" gives 2 and 30; a
                                            // lone number is the hours, so "2h" gives 2 and 0.
                                            var hours = Regex.Match(valueTrimmed, @"\d+").Value.ToInt();
                                            var minutes = Regex.Matches(valueTrimmed, @"\d+").Count > 1 ? Regex.Match(valueTrimmed, @"\d+(?!\D*\d)").Value.ToInt() : 0;

                                            issue.EstimatedHours = hours;
                                            issue.EstimatedMinutes = minutes;
                                        }
                                    }
                                    else if (dataType == ItemAttributeVisibility.Start && !valueTrimmed.IsEmpty())
                                    {
                                        // Dates are parsed by IssueManager.ParseDate. A parsed
                                        // date with a year of 1753 or earlier is ignored, and so
                                        // is text that does not parse.
                                        var parsedTime = IssueManager.ParseDate(valueTrimmed);
                                        if (parsedTime.HasValue)
                                        {
                                            if (parsedTime.Value.Year > 1753)
                                                issue.StartDate = parsedTime;
                                        }
                                    }
                                    else if (dataType == ItemAttributeVisibility.Due && !valueTrimmed.IsEmpty())
                                    {
                                        // The due date follows the same parse and year rule as the
                                        // start date.
                                        var parsedTime = IssueManager.ParseDate(valueTrimmed);
                                        if (parsedTime.HasValue)
                                        {
                                            if (parsedTime.Value.Year > 1753)
                                                issue.DueDate = parsedTime;
                                        }
                                    }
                                    else if (dataType == ItemAttributeVisibility.Created && !valueTrimmed.IsEmpty())
                                    {
                                        // Created differs from the other dates. Text that does not
                                        // parse sets it to the current local time, while a parsed
                                        // date with a year of 1753 or earlier leaves the default.
                                        var parsedTime = IssueManager.ParseDate(valueTrimmed);
                                        if (parsedTime.HasValue)
                                        {
                                            if (parsedTime.Value.Year > 1753)
                                                issue.Created = parsedTime.Value;
                                        }
                                        else
                                        {
                                            issue.Created = DateTime.Now;
                                        }
                                    }
                                    else if (dataType == ItemAttributeVisibility.Closed && !valueTrimmed.IsEmpty())
                                    {
                                        // The closed date follows the same parse and year rule as
                                        // the start date.
                                        var parsedTime = IssueManager.ParseDate(valueTrimmed);
                                        if (parsedTime.HasValue)
                                        {
                                            if (parsedTime.Value.Year > 1753)
                                                issue.ClosedDate = parsedTime;
                                        }
                                    }
                                    else if (dataType == ItemAttributeVisibility.Repeat && !valueTrimmed.IsEmpty())
                                    {
                                        // The repeat text is stored as given.
                                        issue.Repeated = valueTrimmed;
                                    }
                                    else if (dataType == ItemAttributeVisibility.Points && !valueTrimmed.IsEmpty())
                                    {
                                        // Points take the number that ToInt makes of the text.
                                        issue.Points = valueTrimmed.ToInt();
                                    }
                                    else if (dataType == ItemAttributeVisibility.ReportedBy && !valueTrimmed.IsEmpty())
                                    {
                                        // The text is matched to a reported-by mapping, and the
                                        // mapped Key, read as a number, becomes the user id.
                                        // Unmatched text leaves ReportedBy unset.
                                        var verified = listOfReportedBy.Find(c => string.Compare(c.Value, valueTrimmed, StringComparison.InvariantCultureIgnoreCase) == 0);
                                        if (!ReferenceEquals(verified, null))
                                        {
                                            issue.ReportedBy = verified.Key.ToInt();
                                        }
                                    }
                                    else if (dataType == ItemAttributeVisibility.Resources)
                                    {
                                        // Resources use the same pipe-list scheme as components
                                        // but never create anything. Names without a mapping are
                                        // skipped.
                                        var array = Regex.Split(valueTrimmed, separator);
                                        var sb = new StringBuilder();
                                        foreach (var com in array)
                                        {
                                            var val = com.Trim();
                                            var verified = listOfResources.Find(c => string.Compare(c.Value, val, StringComparison.InvariantCultureIgnoreCase) == 0);
                                            if (!ReferenceEquals(verified, null) && !sb.ToString().Contains("|" + verified.Key + "|"))
                                                sb.Append((resourceFilled++) == 0 ? "|" + verified.Key + "|" : verified.Key + "|");
                                        }
                                        issue.Resources = sb.ToString();
                                    }
                                    else if (dataType == ItemAttributeVisibility.Comments && !valueTrimmed.IsEmpty())
                                    {
                                        // Comment text is held until the issue exists, because
                                        // each comment needs the issue's id.
                                        issueCommentsAdded.Add(valueTrimmed);
                                    }
                                    else if (dataType == ItemAttributeVisibility.OriginatorEmail && !valueTrimmed.IsEmpty())
                                    {
                                        var regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
                                        var match = regex.Match(valueTrimmed);
                                        if (match.Success)
                                        {
                                            issue.OriginatorType = IssueOriginatorType.Email;
                                        }
                                        issue.OriginatorData = valueTrimmed;
                                    }
                                    else if (dataType == ItemAttributeVisibility.ParentId && valueTrimmed.HasValue())
                                    {
                                        // A plain number is used directly as the parent id. A
                                        // value like "R2" instead refers to the second issue
                                        // created earlier in this run: with importedIssueIds [15,
                                        // 16] the parent is 16. "R0", a number past the count, or
                                        // other text that converts to 0 leaves the parent unset.
                                        int parenId = valueTrimmed.ToInt();

                                        //Check if Relative Parent System Provided
                                        if (parenId == 0 && valueTrimmed.StartsWith("R", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            string treatedValue = valueTrimmed.Substring(1);
                                            if (treatedValue.HasValue())
                                            {
                                                int actualValue = treatedValue.ToInt();
                                                if (actualValue > 0 && actualValue <= importedIssueIds.Count)
                                                {
                                                    parenId = importedIssueIds[actualValue - 1];
                                                }
                                            }
                                        }

                                        if (parenId != 0)
                                            issue.ParentIssueId = parenId;
                                    }
                                }
                            }
                            colIndex++;
                        }
                        // The issue is saved before any custom field, app field or comment is
                        // written, because all of those need its id.
                        var issueSaved = IssueManager.Create(issue, true);

                        // Recorded here so that R<n> parent references in the following rows count
                        // this row.
                        importedIssueIds.Add(issueSaved.Id);

                        // App columns are named with four underscore-separated parts. Only
                        // TestCaseStep and TestCaseExpectResult columns are grouped, by app id and
                        // control id: customapp_A1_C2_TestCaseStep goes under "A1_C2" with Key
                        // "TestCaseStep".
                        if (issueSaved != null && listedAppItems.Count > 0)
                        {
                            var newList = new Dictionary<string, List<Solvalix.Gemini.Commons.Entity.Pair<string, string>>>();

                            foreach (Solvalix.Gemini.Commons.Entity.Pair<string, string> single in listedAppItems)
                            {
                                var fieldDetails = single.Key.Split(new[] { '_' });

                                if (fieldDetails.Count() == 4)
                                {
                                    if (String.Compare(fieldDetails[3], "TestCaseStep", StringComparison.InvariantCultureIgnoreCase) == 0 ||
                                        String.Compare(fieldDetails[3], "TestCaseExpectResult", StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        var appKey = $"{fieldDetails[1]}_{fieldDetails[2]}";

                                        if (!newList.Keys.Contains(appKey))
                                            newList.Add(appKey, new List<Solvalix.Gemini.Commons.Entity.Pair<string, string>>());

                                        // Reassigning listedAppItems does not disturb the loop,
                                        // which keeps enumerating the list it started with. The
                                        // new pair goes into the group's list in newList.
                                        listedAppItems = newList[appKey];
                                        listedAppItems.Add(new Solvalix.Gemini.Commons.Entity.Pair<string, string>() {Key = fieldDetails[3], Value = single.Value});
                                    }
                                }
                            }
                            // Each group key is split back into app id and control id. The
                            // matching importable app receives all of the group's pairs in one
                            // call, with the saved issue in its arguments. Groups with no matching
                            // app are skipped.
                            foreach (var a in newList)
                            {
                                var fieldDetails = a.Key.Split(new[] {'_'});

                                if (fieldDetails.Count() == 2)
                                {
                                    var app = appsToImport.Find(w => (w.AppId == fieldDetails[0] && w.ControlId == fieldDetails[1]));
                                    if (app != null)
                                        app.ImportField(new ItemWidgetArguments(UserContext, GeminiContext, Cache, System.Web.HttpContext.Current.Request, issueSaved), a.Value);
                                }
                            }

                        }

                        // Becomes true when this row writes a custom field named Original
                        // Estimate. That stops the computed Original Estimate below from
                        // overwriting it.
                        var dataUpdated = false;
                        if (issueSaved != null && addedAppItems.Count > 0)
                        {
                            foreach (var item in addedAppItems)
                            {
                                // Finds the custom field entry with this id whose text matches the
                                // cell text. Form mappings sit earlier in the list than raw cell
                                // entries, so a mapping wins when both match.
                                var dataCustomField = listOfCustomfields.Find(c => c.Id == item.Key && string.Compare(c.ExistingDataFormatted, item.Value, StringComparison.InvariantCultureIgnoreCase) == 0);
                               
                                CustomFieldDto customField = CustomFieldManager.Get(dataCustomField.Id);

                                var issueDto = issueSaved.CustomFields.Get(dataCustomField.Id);

                                // The issue's stored data for the field is reused when it is a
                                // CustomFieldData. Otherwise a new record is built for this issue,
                                // project, field and current user.
                                var existingData = issueDto.Entity as CustomFieldData;

                                if (existingData == null)
                                {
                                    //It doesn't exists in DB hence lets create the place holder
                                    existingData = new CustomFieldData
                                    {
                                        IssueId = issueSaved.Id,
                                        ProjectId = issueSaved.Project.Id,
                                        CustomFieldId = customField.Entity.Id,
                                        UserId = UserContext.User.Entity.Id
                                    };
                                }

                                // Checked by name for every field written, so once it is true it
                                // stays true for the rest of the row.
                                if (!dataUpdated)
                                    dataUpdated = customField.Entity.Name.Equals("Original Estimate", StringComparison.InvariantCultureIgnoreCase);

                                var dataType = customField.Entity.Type;

                                // Handling depends on the field's type code. N stores a number, D
                                // stores a date under the same 1753 rule as issue dates, Y stores
                                // the text only when it equals "true", and R stores text with line
                                // breaks converted to HTML. Any other code is treated as a list
                                // value.
                                if (dataType == "N")
                                {
                                    existingData.NumericData = dataCustomField.ExistingDataFormatted.ToDouble();
                                }
                                else if (dataType == "D")
                                {
                                    var parsedTime = IssueManager.ParseDate(dataCustomField.ExistingDataFormatted);
                                    if (parsedTime.HasValue)
                                    {
                                        if (parsedTime.Value.Year > 1753)
                                            existingData.DateData = parsedTime;
                                    }
                                }
                                else if (dataType == "Y")
                                {
                                    // Any other text, including "false", leaves Data as it was.
                                    if (!dataCustomField.ExistingData.IsEmpty() && string.Compare(dataCustomField.ExistingData, "true", StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        existingData.Data = dataCustomField.ExistingData;
                                    }
                                }
                                else if (dataType == "R")
                                {
                                    existingData.Data = HtmlHelper.ConvertTextToHtmlNewLine(dataCustomField.ExistingData);
                                }
                                else
                                {
                                    //It should be multi, mutli-user, list of version, list of components
                                    if (customField.Entity.CanMultiSelect)
                                    {
                                        // Multi-select values are split on the separator and each
                                        // part is resolved on its own, so "Red, Blue" looks up
                                        // "Red" and "Blue" separately among the field's entries.
                                        var pair = item;

                                        //Split and loop else do below code for versions/components
                                        var array = Regex.Split(pair.Value, separator);
                                        var sb = new StringBuilder();
                                        foreach (var com in array)
                                        {
                                            var valueTrimmed = com.Trim();

                                            // Each part is matched by field id and text. An entry
                                            // whose ExistingData is "-5" gets a value created
                                            // according to the field's type code before it is
                                            // appended.
                                            var multiValue = listOfCustomfields.Find(c => c.Id == item.Key && string.Compare(c.ExistingDataFormatted, valueTrimmed, StringComparison.InvariantCultureIgnoreCase) == 0);

                                            if (!ReferenceEquals(multiValue, null) && multiValue.ExistingData == "-5")
                                            {
                                                // For fields that do not use static data, M creates
                                                // a project component, V creates a project version,
                                                // U clears the value, and any other code adds a row
                                                // to the field's lookup table.
                                                if (!customField.Entity.UseStaticData)
                                                {
                                                    //Now we need to create the value that was not found as this is multi.
                                                    if (dataType == "M")
                                                    {
                                                        var cur = new ComponentDto();
                                                        cur.Entity.ProjectId = CurrentProject.Entity.Id;
                                                        cur.Entity.Lead = -1;
                                                        cur.Entity.Name = multiValue.ExistingDataFormatted;
                                                        multiValue.ExistingData = compManager.Create(cur.Entity).Entity.Id.ToString();
                                                        Cache.Meta.Invalidate();
                                                    }
                                                    else if (dataType == "V")
                                                    {
                                                        var cur = new VersionDto();
                                                        cur.Entity.ProjectId = CurrentProject.Entity.Id;
                                                        cur.Entity.Name = multiValue.ExistingDataFormatted;
                                                        multiValue.ExistingData = VersionManager.Create(cur.Entity).Entity.Id.ToString();
                                                        Cache.Meta.Invalidate();
                                                    }
                                                    else if (dataType == "U")
                                                    {
                                                        // With a U code, unmatched text ends up as no value.
                                                        multiValue.ExistingData = string.Empty;
                                                    }
                                                    else
                                                    {
                                                        // The lookup is loaded into issueLookUps the first
                                                        // time this field needs it.
                                                        if (!issueLookUps.ContainsKey(customField.Entity.Id))
                                                            issueLookUps.Add(customField.Entity.Id, GeminiContext.CustomFields.LoadLookup(customField.Entity, CurrentProject.Entity.Id));

                                                        var lookup = issueLookUps[customField.Entity.Id];

                                                        // A row is inserted only when the lookup has an
                                                        // entry keyed by the field's own id. The new row
                                                        // keeps that key when that entry's text equals
                                                        // dataCustomField.ExistingDataFormatted, and
                                                        // otherwise takes the highest key plus one.
                                                        var info = lookup.Find(c => c.Key == customField.Entity.Id.ToString());
                                                        var intKey = customField.Entity.Id;

                                                        if (info != null)
                                                        {
                                                            if (!info.Value.Equals(dataCustomField.ExistingDataFormatted, StringComparison.InvariantCultureIgnoreCase))
                                                            {
                                                                intKey = lookup.Max(s => s.Key.ToInt()) + 1;
                                                            }

                                                            GeminiContext.CustomFields.InsertCustomFieldLookupRow(customField.Entity, intKey.ToString(), CurrentProject.Entity.Id, multiValue.ExistingDataFormatted, null);
                                                        }

                                                        // The lookup is reloaded after the insert and cached
                                                        // again, and the value's key is found by its text.
                                                        // If no row has that text, ExistingData stays "-5".
                                                        lookup = CustomFieldManager.LoadLookup(customField.Entity, CurrentProject.Entity.Id); 
                                                        issueLookUps[customField.Entity.Id] = lookup;

                                                        var value = lookup.Find(c => string.Compare(c.Value, multiValue.ExistingDataFormatted, StringComparison.InvariantCultureIgnoreCase) == 0);
                                                        if (value != null)
                                                        {
                                                            multiValue.ExistingData = value.Key;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // For static-data fields the text becomes both key
                                                    // and value of a new lookup entry on the field
                                                    // object, and the text itself is stored as the
                                                    // selected value.
                                                    var newValue = new CustomFieldLookupData
                                                        {
                                                            Key = multiValue.ExistingDataFormatted,
                                                            Value = multiValue.ExistingDataFormatted
                                                        };

                                                    customField.Entity.LookupData.Add(newValue);
                                                    multiValue.ExistingData = multiValue.ExistingDataFormatted;
                                                }
                                            }

                                            // A value is appended only if it is not already one of
                                            // the pipe-separated parts and is not "-10". Parts 3,
                                            // then 5, then 3 give "3|5|".
                                            if (!ReferenceEquals(multiValue, null) && !sb.ToString().Split('|').Contains(multiValue.ExistingData.Trim('|')) && multiValue.ExistingData != "-10")
                                            {
                                                //Avoid a double pipe when the existing data already ends with one.
                                                int indexOfLastPipe = multiValue.ExistingData.IndexOf("|", multiValue.ExistingData.Length - 1);
                                                // The search starts at the last character, so only a
                                                // trailing pipe counts: "7|" is appended as it is,
                                                // and "7" becomes "7|".
                                                if (indexOfLastPipe != -1)
                                                {
                                                    sb.Append(multiValue.ExistingData);
                                                }
                                                else
                                                {
                                                    sb.Append(multiValue.ExistingData + "|");
                                                }
                                            }
                                        }
                                        // The joined list replaces the matched entry's
                                        // ExistingData and is the text saved for the field.
                                        dataCustomField.ExistingData = sb.ToString();
                                        existingData.Data = dataCustomField.ExistingData;
                                    }
                                    else
                                    {
                                        //it will be select single or none
                                        if (dataCustomField.ExistingData == "-5")
                                        {
                                            // A single value marked "-5" is created by the same
                                            // type-code rules as multi-select values. A value
                                            // marked "-10" is saved as empty, and any other value
                                            // is saved as mapped.
                                            if (!customField.Entity.UseStaticData)
                                            {
                                                //Now we need to create the value that was not found.
                                                if (dataType == "M")
                                                {
                                                    var cur = new ComponentDto();
                                                    cur.Entity.ProjectId = CurrentProject.Entity.Id;
                                                    cur.Entity.Lead = -1;
                                                    cur.Entity.Name = dataCustomField.ExistingDataFormatted;
                                                    dataCustomField.ExistingData = compManager.Create(cur.Entity).Entity.Id.ToString();
                                                    Cache.Meta.Invalidate();
                                                }
                                                else if (dataType == "V")
                                                {
                                                    var cur = new VersionDto();
                                                    cur.Entity.ProjectId = CurrentProject.Entity.Id;
                                                    cur.Entity.Name = dataCustomField.ExistingDataFormatted;
                                                    dataCustomField.ExistingData = VersionManager.Create(cur.Entity).Entity.Id.ToString();
                                                    Cache.Meta.Invalidate();
                                                }
                                                else if (dataType == "U")
                                                {
                                                    dataCustomField.ExistingData = string.Empty;
                                                }
                                                else
                                                {
                                                    if (!issueLookUps.ContainsKey(customField.Entity.Id))
                                                        issueLookUps.Add(customField.Entity.Id, GeminiContext.CustomFields.LoadLookup(customField.Entity, CurrentProject.Entity.Id));

                                                    var lookup = issueLookUps[customField.Entity.Id];

                                                    // The new lookup key is one more than the largest
                                                    // key read as a number, and an empty lookup gives 1.
                                                    // Keys 1, 2 and 5 give 6.
                                                    int newKeyId = lookup.Select(s => s.Key.ToInt()).DefaultIfEmpty(0).Max() + 1;
                                                  
                                                    GeminiContext.CustomFields.InsertCustomFieldLookupRow(customField.Entity, newKeyId.ToString(), CurrentProject.Entity.Id, dataCustomField.ExistingDataFormatted, null);
                                                    
                                                    // After the insert the lookup is reloaded and
                                                    // cached, and the new row is found by its text to
                                                    // get the stored key.
                                                    lookup = CustomFieldManager.LoadLookup(customField.Entity, CurrentProject.Entity.Id);
                                                    issueLookUps[customField.Entity.Id] = lookup;

                                                    dataCustomField.ExistingData = lookup.Find(c => string.Compare(c.Value, dataCustomField.ExistingDataFormatted, StringComparison.InvariantCultureIgnoreCase) == 0).Key;

                                                    var value = lookup.Find(c => string.Compare(c.Value, dataCustomField.ExistingDataFormatted, StringComparison.InvariantCultureIgnoreCase) == 0);
                                                    if (value != null)
                                                    {
                                                        dataCustomField.ExistingData = value.Key;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Static-data fields get the same text-as-key entry
                                                // as in the multi-select branch.
                                                var newValue = new CustomFieldLookupData
                                                {
                                                    Key = dataCustomField.ExistingDataFormatted,
                                                    Value = dataCustomField.ExistingDataFormatted
                                                };

                                                customField.Entity.LookupData.Add(newValue);
                                                dataCustomField.ExistingData = dataCustomField.ExistingDataFormatted;
                                            }
                                        }
                                        else if (dataCustomField.ExistingData == "-10")
                                        {
                                            dataCustomField.ExistingData = string.Empty;
                                        }

                                        // Whatever ExistingData holds after these steps becomes
                                        // the saved text: an id, a lookup key or an empty string.
                                        existingData.Data = dataCustomField.ExistingData;
                                    }
                                }
                                //Update the custom field data.
                                CustomFieldManager.Update(existingData);
                            }
                        }

                        //Calculate original Estimate
                        if (issueSaved != null && !dataUpdated)
                        {
                            // Only a nonzero estimate from the row leads to an Original Estimate
                            // value. The field is found among all custom fields by the issue's
                            // project template and by name. The value is written as hours and
                            // minutes, so 2 and 30 give "2h 30m".
                            if (issueSaved.EstimatedHours != 0 || issueSaved.EstimatedMinutes != 0)
                            {
                                var originalEstimated = customFields.Find(c => c.Entity.TemplateId == issueSaved.Project.TemplateId && c.Entity.Name.Equals("Original Estimate", StringComparison.InvariantCultureIgnoreCase));

                                if (originalEstimated != null)
                                {
                                    var existingData = new CustomFieldData
                                    {
                                        IssueId = issueSaved.Id,
                                        ProjectId = issueSaved.Project.Id,
                                        CustomFieldId = originalEstimated.Entity.Id,
                                        UserId = UserContext.User.Entity.Id,
                                        Data = string.Format("{0}h {1}m", issueSaved.EstimatedHours, issueSaved.EstimatedMinutes)
                                    };

                                    // A new data record is built here each time instead of reading
                                    // the issue's existing one first.
                                    CustomFieldManager.Update(existingData);
                                }
                            }
                        }

                        if (issueSaved != null && issueCommentsAdded.Count > 0)
                        {
                            foreach (var item in issueCommentsAdded)
                            {
                                // A comment cell can hold several comments separated by "#!#". The
                                // parts are reversed before insertion, so "a#!#b#!#c" creates c,
                                // then b, then a. Each comment is public and attributed to the
                                // current user.
                                var strComments = Regex.Split(item, "#!#");
                                Array.Reverse(strComments);
                                foreach (var com in strComments)
                                {
                                    var comment = new IssueComment
                                    {
                                        Comment = HtmlHelper.ConvertTextToHtmlNewLine(com),
                                        IssueId = issueSaved.Entity.Id,
                                        ProjectId = CurrentProject.Entity.Id,
                                        Visibility = (int)ItemVisibility.Public,
                                        UserId = UserContext.User.Entity.Id
                                    };

                                    //Insert Comments
                                    IssueManager.IssueCommentCreate(comment);
                                }
                            }
                        }
                    }


                }
                
                response = new fe<bool, bool, string, string, Dictionary<int, string>, int, int>(isMetaChanged, true, ResourceKeys.Failed,
                ResourceKeys.Successful,
                data != null ? data.Errored : null,
                data != null ? data.Table.Rows.Count() - errorsCount : 0, 
                data != null ? data.Errored.Count() : 0).ToJson().Replace("<", @"\u003c").Replace(">", @"\u003e");
            }

            

            // The uploaded file is deleted whenever its path is inside the import folder, whether
            // or not the import ran. Any failure to delete is ignored and does not change the
            // response.
            try
            {
                if (isInImportFolder)
                {
                    System.IO.File.Delete(fileLocation);
                }
            }
            catch (Exception)
            {   }

            // The JSON string is returned as text/html content.
            return Content(response, "text/html");
        }

        /// <summary>
        /// Reports whether path resolves to a location inside folder. GetFullPath resolves relative
        /// segments, so "imports/../web.config" lands outside the folder and gives false. A
        /// trailing separator is added to the root so that a sibling such as "imports2" fails the
        /// prefix test against "imports". The comparison ignores case, and any exception during
        /// path resolution gives false.
        /// </summary>
        private static bool IsInFolder(string path, string folder)
        {
            try
            {
                string root = Path.GetFullPath(folder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }

                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
