/*
 * Turns filtered issue lists into GemBox.Spreadsheet workbooks and serializes them as xls, xlsx,
 * xlsm, csv or HTML bytes. ExportToExcel and CreateSummaryReport build a sheet from scratch out of
 * the user's grid columns. ExportToExcelXlsx loads a report template whose Definitions sheet lists
 * the columns, then fills its Data sheet and can expand each issue into one row per time entry and
 * per history entry. After the template row is copied, ParseFormula,
 * AnalizeCellReferenceInSharedFormulas and GetRowColumn re-point each copied formula's relative
 * references at its own row. ExportExcelFile is the last step and writes the chosen format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GemBox.Spreadsheet;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Foundation.Commons.Core;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Caching;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Foundation.Commons.Enums;
using System.Text;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Utility.Helpers;
using System.Data.SqlTypes;
using System.Web;
using Solvalix.Gemini.Infrastructure;
using MvcMiniProfiler;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class ExcelHelper
    {
        static int _filterBatchSize = 100;
        
        /// <summary>
        /// Splits a formula into a list that alternates between literal text (string) and relative
        /// cell references (int[] {row, column}, with -1 for an absolute part). A small state
        /// machine walks the characters. In state 0 it reads plain text, in state 1 it collects a
        /// run of letters, digits and '$', and in state 2 it copies a double-quoted literal
        /// unchanged, so text inside quotes is never read as a reference. Example: "=A2*B2" gives
        /// "=", {1,0}, "*", {1,1}.
        /// </summary>
        public static List<object> ParseFormula(ExcelFile ef, ExcelWorksheet ws, string formula)
        {
            List<object> list = new List<object>();

            var pos = 0;
            // Holds the literal text since the last reference; it is flushed into the list
            // whenever a reference is found.
            var st = new System.Text.StringBuilder();
            // Created only when a run starts in state 0, so it is non-null whenever pos is 1.
            System.Text.StringBuilder cellName = null;

            foreach(char c in formula)
            {
                switch (pos)
                {
                    case 0: 
                        // Digits also start a run, so numeric constants take the same path and are
                        // rejected later because they have no column letters.
                        if (Char.IsLetterOrDigit(c) || c == '$')
                        {
                            pos = 1;
                            cellName = new System.Text.StringBuilder();
                            cellName.Append(c);
                        }
                        else
                        {
                            // An opening quote switches to string-literal mode; the quote itself
                            // is kept in the text.
                            if (c == '"')
                            {
                                st.Append(c);
                                pos = 2;
                            }
                            else
                            {
                                st.Append(c);
                            }
                        }
                        break;
                    case 1: 
                        if (Char.IsLetterOrDigit(c) || c == '$')
                            cellName.Append(c);
                        else
                        {
                            var cellRef = cellName.ToString();

                            // A run followed directly by '(' is a function name such as SUM, so it
                            // is never looked up as a reference.
                            if (c != '(')
                            {
                                string tempPrefix;
                                string tempSuffix;
                                // On success the absolute parts come back as literal text. For
                                // example, "$A2" yields prefix "$A" and {1, -1}.
                                var cell = AnalizeCellReferenceInSharedFormulas(ef, ws, cellRef, out tempPrefix, out tempSuffix);

                                if (cell != null)
                                {
                                    // The absolute column text comes before the reference, so it
                                    // is appended to the current literal before that literal is
                                    // flushed.
                                    if (tempPrefix != null)
                                        st.Append(tempPrefix);

                                    list.Add(st.ToString());
                                    list.Add(cell);
                                    st = new System.Text.StringBuilder();

                                    // An absolute row such as "$2" follows the relative column, so
                                    // it starts the next literal, ahead of the delimiter character
                                    // that ended the run.
                                    if (tempSuffix != null)
                                        st.Append(tempSuffix);

                                    st.Append(c);
                                    pos = 0;

                                    // Skips the fallback below, which would otherwise also copy
                                    // the run as text.
                                    continue;
                                }
                            }

                            // The run is not a reference, so the run and the character that ended
                            // it are both kept as literal text.
                            st.Append(cellRef);
                            st.Append(c);

                            pos = 0;
                        }
                        break;
                    case 2: 
                        st.Append(c);
                        // A closing quote ends string mode. A doubled quote "" leaves string mode
                        // and re-enters it at once through state 0, which produces the same text.
                        if (c == '"')
                            pos = 0;
                        break;
                }
            }

            // A formula that ends inside a run, as in "=A1+B2", still has that run pending. It is
            // resolved here with no delimiter to append.
            if (pos == 1)
            {
                var cellRef = cellName.ToString();
                string prefix;
                string sufix;
                var cell = AnalizeCellReferenceInSharedFormulas(ef, ws, cellRef, out prefix, out sufix);

                if (cell != null)
                {
                    if (prefix != null)
                        st.Append(prefix);

                    list.Add(st.ToString());
                    list.Add(cell);

                    // On this path the suffix becomes its own string element, because nothing
                    // follows it.
                    if (sufix != null)
                        list.Add(sufix);

                    return list;
                }

                st.Append(cellRef);
            }

            // When the formula contains no references, the result is a single string equal to the
            // input.
            list.Add(st.ToString());

            return list;
        }          

        /// <summary>
        /// Parses a token such as "B7", "$B7" or "B$7" into {rowIndex, columnIndex} and returns
        /// null when the token is not a plain A1-style reference. State 0 reads an optional '$'
        /// before the column, state 1 reads the column letters, state 2 reads an optional '$'
        /// before the row, and state 3 reads the row digits. The goto statements pass the current
        /// character on to the next state, so it is not dropped. Relative parts come back as
        /// zero-based indexes; absolute parts come back as -1, with their text in prefix or sufix.
        /// </summary>
        public static int[] AnalizeCellReferenceInSharedFormulas(ExcelFile ef, ExcelWorksheet ws, string possibleCellReference, out string prefix, out string sufix)
        {
            prefix = null;
            sufix = null;

            // Tokens that match a named range or defined name return null, so they stay as text
            // and are never rewritten.
            if (IsNameInNamedRange(ef, ws, possibleCellReference))
                return null;

            bool isRowAbsolute = false;
            bool isColumnAbsolute = false;

            int rowIndex;
            int columnIndex = 0;

            int pos = 0;

            string columnReference = "";
            string rowReference = "";

            foreach (char c in possibleCellReference)
            {
                switch (pos)
                {
                    case 0:
                        pos = 1;
                        if (c == '$')
                        {
                            isColumnAbsolute = true;
                            break;
                        }
                        else
                            goto case 1;
                    case 1:
                        if (Char.IsLetter(c))
                            columnReference += c;
                        else
                        {
                            try
                            {
                                // A digit with no letters before it, such as the constant "100",
                                // has no column part and is rejected.
                                if (columnReference == string.Empty)
                                    return null;

                                // Column letters map to a zero-based index, for example "A" to 0
                                // and "AB" to 27. The catch treats any letter run the library
                                // refuses as not a reference.
                                columnIndex = ExcelColumnCollection.ColumnNameToIndex(columnReference);
                            }
                            catch
                            {
                                return null;
                            }

                            // The first non-letter ends the column and is reprocessed as the start
                            // of the row.
                            goto case 2;
                        }
                        break;
                    case 2:
                        pos = 3;
                        if(c == '$')
                        {
                            isRowAbsolute = true;
                            break;
                        }
                        else
                            goto case 3;
                    case 3:
                        // Any non-digit after the row has started, as in "A1B", means the token is
                        // not a reference.
                        if (Char.IsDigit(c))
                            rowReference += c;
                        else
                            return null;
                        break;
                }
            }

            // A token made only of letters, such as "TRUE" or a name, never reaches state 3 and is
            // rejected here.
            if (pos != 3 && String.IsNullOrEmpty(rowReference))
                return null;

            try
            {
                // Converts the row name to a zero-based index, for example "7" to 6. An empty row
                // after "$" makes the call throw, and the catch returns null.
                rowIndex = ExcelRowCollection.RowNameToIndex(rowReference);
            }
            catch
            {
                return null;
            }

            // When both parts are absolute there is nothing to shift, so the caller keeps the
            // token as text.
            if (isRowAbsolute && isColumnAbsolute)
                return null;
            
            // -1 marks a part that GetRowColumn must not emit, because its text travels in prefix
            // or sufix.
            var rowColumnIndex = new int[2] { -1, -1 };

            if (isRowAbsolute == true)
                sufix = "$" + rowReference;
            else
                rowColumnIndex[0] = rowIndex;

            if (isColumnAbsolute == true)
                prefix = "$" + columnReference;
            else
                rowColumnIndex[1] = columnIndex;

            return rowColumnIndex;
        }

        /// <summary>
        /// Compares the name exactly, case included, against the worksheet's named ranges and then
        /// the workbook's defined names.
        /// </summary>
        public static bool IsNameInNamedRange(ExcelFile ef, ExcelWorksheet ws, string name)
        {
            foreach(NamedRange nr in ws.NamedRanges)
            {
                if (nr.Name == name)
                    return true;
            }

            foreach (DefinedName nr in ef.DefinedNames)
            {
                if (nr.Name == name)
                    return true;
            }

            return false;
        }
            
        /// <summary>
        /// Converts a zero-based column index to its letter name. The leading letter comes from col
        /// / 26 and the method recurses on the remainder. Examples: 0 gives "A", 25 gives "Z", 27
        /// gives q = 1 and then "A" + GetColumn(1) = "AB", and 52 gives "BA".
        /// </summary>
        public static string GetColumn(int col)
        {
            if (col < 26)
            {
                return new string((char)(65 + (ushort)col), 1);
            }
            else
            {
                // Integer division already truncates, so Floor leaves the quotient unchanged.
                int q = Convert.ToInt32(Math.Floor((double)(col / 26)));
                return new string((char)(65 + (ushort)q - 1), 1) + GetColumn(col - q * 26);
            }
        }

        /// <summary>
        /// Rebuilds reference text from ParseFormula's index pair. The column index becomes
        /// letters, and the row index plus rowOffset becomes the row number. Example: {1, 0} with
        /// rowOffset 5 gives "A6". Parts equal to -1 are skipped, because their absolute text is
        /// already in the surrounding literals.
        /// </summary>
        public static string GetRowColumn(int [] rowColumn, int rowOffset)
        {
            var sb = new StringBuilder();

            if (rowColumn[1] != -1)
                sb.Append(GetColumn(rowColumn[1]));

            if (rowColumn[0] != -1)
                sb.Append(rowColumn[0] + rowOffset);

            return sb.ToString();
        }

        /// <summary>
        /// Every workbook in this class is created here, so the license is registered with the
        /// library before any ExcelFile exists.
        /// </summary>
        public static ExcelFile GetExcel()
        {
            SpreadsheetInfo.SetLicense("GEMBOX-LICENSE-KEY");
            return new ExcelFile();
        }

        /// <summary>
        /// Builds a single-sheet workbook from the current grid view. The header row comes from the
        /// user's visible columns, followed by one row per issue. option only adjusts cell
        /// formatting for the format ExportExcelFile will later write (borders for html, no
        /// hyperlink formulas for csv); this method saves nothing.
        /// </summary>
        public static ExcelFile ExportToExcel(BaseController controller, int? projectId, NavigationCard card, IssuesGridFilter filter, ProjectTemplatePageType templatePage, String option = "xls")
        {
            var sequenced = new List<IssueDto>();

            var issues = controller.IssueManager.GetFiltered(filter, false);

            // Sequenced or SLA-ordered issues are placed in front of the filtered list. Only one
            // mode applies, and ShowSequenced takes precedence.
            if(filter.ShowSequenced)
            {
                WorkspaceIssueSequence sequence = controller.NavigationCardsManager.GetSequencedIssues(card);
                sequenced = controller.IssueManager.GetSequenced(sequence, filter, issues);
                issues.InsertRange(0, sequenced);
            }
            else if(filter.ShowSLA)
            {
                sequenced = controller.IssueManager.GetSLASequenced(filter, issues);
                issues.InsertRange(0, sequenced);
            }
            
            List<string> columns = new List<string>();
            List<ScreenField> fieldsView = controller.GridManager.GetUserView(templatePage);
            // The column set is the user's saved view for templatePage, narrowed by the issue
            // types and projects the filter covers.
            columns = controller.GridManager.GetDisplayProperties(IssueFilterHelper.AggregateTypes(filter, controller.ProjectManager, controller.MetaManager), fieldsView, controller.ItemFilterManager.TransformFilter(filter).ProjectsIn);
            var columnData = controller.GridManager.DescribeGridColumns(columns, 0, GridFormatter.Excel);

            // Display data is keyed by issue id, so every issue in the list needs an entry here
            // for the row lookup below.
            var dictionaryDataColumns = controller.GridManager.GetDisplayData(issues, columnData, GridFormatter.Excel);
            var dictionaryDataColumsSequence = controller.GridManager.GetDisplayData(sequenced, columnData, GridFormatter.Excel);

            ExcelFile ef = GetExcel();
            ExcelWorksheet ws = ef.Worksheets.Add(controller.GetResource(ResourceKeys.Items));
            // Freezes the first row so the header stays visible while scrolling.
            ws.Panes = new WorksheetPanes(PanesState.Frozen, 0, 1, "A2", PanePosition.BottomLeft);
            

            int c = 0;
            // Tracks a width in characters for each column. It starts at the header text length
            // and grows with cell text up to 50.
            var maxColLength = new int[columnData.Count];

            foreach (ColumnInfoModel colinf in columnData)
            {
                ws.Cells[0, c].Value = colinf.name;
                ws.Cells[0, c].Style.Font.Color = System.Drawing.Color.White;
                ws.Cells[0, c].Style.FillPattern.SetPattern(FillPatternStyle.Solid, System.Drawing.Color.DarkBlue, System.Drawing.Color.DarkBlue);
                maxColLength[c++] = colinf.name.Count();
            }

            
            int r = 1;

            foreach (IssueDto item in issues)
            {
                // Rows follow the list order, so prepended sequenced issues come first.
                List<ColumnInfoModel> coldata = dictionaryDataColumns[item.Entity.Id];

                int j = 0;
                foreach (ColumnInfoModel colinf in coldata)
                {
                    // The typed value from GetColumn is written first; the branches below may
                    // replace it for text-like columns.
                    ws.Cells[r, j].Value = GetColumn(colinf);

                    // Comments columns show the last comment, HTML-decoded and converted to plain
                    // text, instead of the grid's formatted value.
                    if (string.Compare(colinf.Attribute.ToString(), ItemAttributeVisibility.Comments.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        ws.Cells[r, j].Value = HtmlHelper.ConvertHtmlToText(HttpUtility.HtmlDecode(item.LastComment), false);
                    }
                    else if (string.Compare(colinf.Attribute.ToString(), ItemAttributeVisibility.Description.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0 ||
                        string.Compare(colinf.Attribute.ToString(), ItemAttributeVisibility.Title.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0 ||
                        colinf.IsCustomField && colinf.FieldType != FieldType.Number && colinf.FieldType != FieldType.Date)
                    {
                        // Only non-empty text values are recomputed and HTML-decoded, so an entity
                        // such as &amp; appears as & in the sheet.
                        if (ws.Cells[r, j].Value != null && ws.Cells[r, j].Value != string.Empty)
                        {
                            ws.Cells[r, j].Value = GetColumn(colinf);
                            
                            string cellText = ws.Cells[r, j].Value.ToString();
                            if (colinf.Attribute == ItemAttributeVisibility.Description || (colinf.IsCustomField && colinf.FieldType == FieldType.Html))
                            {
                                // Drops one leading CRLF from description and HTML custom-field
                                // text.
                                if (cellText.StartsWith("\r\n"))
                                {
                                    cellText = cellText.Substring(2);
                                }                                
                            }
                            ws.Cells[r, j].Value = HttpUtility.HtmlDecode(cellText);
                        }
                    }

                    // HTML output gives every data cell a thin grey border and top-left alignment.
                    if (string.Compare(option, "html", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        ws.Cells[r, j].Style.Borders.SetBorders(MultipleBorders.Left | MultipleBorders.Right | MultipleBorders.Top | MultipleBorders.Bottom,
                            System.Drawing.Color.FromArgb(196, 197, 197), LineStyle.Thin);
                        ws.Cells[r, j].Style.HorizontalAlignment = HorizontalAlignmentStyle.Left;
                        ws.Cells[r, j].Style.VerticalAlignment = VerticalAlignmentStyle.Top;
                    }

                    // Example: a header "Status" (6 characters) and values of length 4 and 12 give
                    // a width of 12, while a 300-character description gives 50.
                    if (colinf.FormattedData != null && colinf.FormattedData.Length > maxColLength[j])
                    {
                        if (colinf.FormattedData.Length > 50)
                            maxColLength[j] = 50;
                        else
                            maxColLength[j] = colinf.FormattedData.Length;
                    }

                    // Titles become HYPERLINK formulas whose target is the column's cssClass and
                    // whose label is the formatted title; csv keeps plain text. EscapeFormulaText
                    // doubles quotes in both, so they cannot end the formula's string arguments
                    // early.
                    if (colinf.Attribute == ItemAttributeVisibility.Title && option != "csv")
                    {
                        var cell = ws.Cells[r, j];
                        cell.Style.Font.UnderlineStyle = UnderlineStyle.Single;
                        cell.Style.Font.Color = System.Drawing.Color.Blue;

                        cell.Formula = string.Format(@"=HYPERLINK(""{0}"", ""{1}"")", EscapeFormulaText(colinf.cssClass), EscapeFormulaText(colinf.FormattedData));

                        // For html, the cell also carries an external hyperlink and the title as
                        // its plain value.
                        if (string.Compare(option, "html", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            cell.Hyperlink.Location = colinf.cssClass;
                            cell.Hyperlink.IsExternal = true;

                            cell.Value = colinf.FormattedData;
                        }

                        // Title columns get a fixed width of 12 characters, overriding any longer
                        // title.
                        maxColLength[j] = 12;
                    }
                    j++;
                }
                
                r++;
            }

            int x = 0;
            
            // GemBox measures column width in 1/256 of a character, so 12 characters becomes 3072.
            // A column whose tracked width is 0 keeps its default width.
            foreach (int w in maxColLength)
            {
                if (w != 0)
                    ws.Columns[x].Width = w * 256;
                x++;
            }
            
            
            return ef;
        }

        /// <summary>
        /// Picks a typed cell value by field type, so numbers, dates and booleans are stored
        /// natively rather than as formatted text. HTML becomes plain text with leading line breaks
        /// trimmed. A boolean passes through, and any non-blank string counts as true. Numbers use
        /// the raw value, except estimated progress, which is divided by 100 (150 gives 1.5). Dates
        /// use the raw value. Every other type uses FormattedData.
        /// </summary>
        private static object GetColumn(ColumnInfoModel coldata)
        {
            var attributeType = coldata.FieldType;

            switch(attributeType)
            {
                case FieldType.Html:
                    return HtmlHelper.ConvertHtmlToText2(coldata.FormattedData).TrimStart(new char[] { '\r', '\n' });
                case FieldType.Bool:
                    if(coldata.RawValue is bool || coldata.RawValue is bool?)
                        return coldata.RawValue;
                    else
                        return !string.IsNullOrWhiteSpace((string)coldata.RawValue);
                case FieldType.Number:
                    if(coldata.Attribute == ItemAttributeVisibility.ProgressEstimatedTime)
                    {
                        return ((int)coldata.RawValue)/ 100.00;
                    }
                    else
                    {
                        return coldata.RawValue;
                    }
                    
                case FieldType.Date:
                    return coldata.RawValue;
                default:
                    return coldata.FormattedData;
            }
        }

        /// <summary>
        /// Serializes the workbook for option, matched case-insensitively, and returns the bytes
        /// together with the content type and file extension. xlsx and xlsm use the same xlsx
        /// writer and differ only in content type and extension. An unrecognized option leaves both
        /// out values empty and returns an empty array, because nothing is written to the stream.
        /// </summary>
        public static byte[] ExportExcelFile(ExcelFile file, String option, out string contentType, out string fileExtension)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                contentType = string.Empty;
                fileExtension = string.Empty;

                if (string.Compare(option, "xls", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    contentType = "application/vnd.ms-excel";
                    fileExtension = "xls";
                    file.SaveXls(stream);
                }
                else if (string.Compare(option, "xlsx", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    contentType = "application/vnd.openxmlformats";
                    fileExtension = "xlsx";

                    // The xlsx output goes to its own stream first and is then copied into the
                    // stream whose bytes are returned.
                    using (MemoryStream stream1 = new MemoryStream())
                    {
                        file.SaveXlsx(stream1);
                        stream1.WriteTo(stream);
                    }
                }
                else if (string.Compare(option, "xlsm", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    contentType = "application/vnd.ms-excel.sheet.macroEnabled.12";
                    fileExtension = "xlsm";

                    using (MemoryStream stream1 =  new MemoryStream())
                    {
                        file.SaveXlsx(stream1);
                        stream1.WriteTo(stream);
                    }
                }
                else if (string.Compare(option, "csv", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    contentType = "application/csv";
                    fileExtension = "csv";

                    file.SaveCsv(stream, CsvType.CommaDelimited);
                }
                else if (string.Compare(option, "html", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    HtmlExporterOptions hopt = new HtmlExporterOptions();

                    contentType = "text/html";
                    fileExtension = "html";

                    // UTF8Encoding(true) makes the writer emit a byte order mark at the start of
                    // the HTML.
                    System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(stream, new System.Text.UTF8Encoding(true));
                    file.SaveHtml(writer, hopt, false);
                }

                return stream.ToArray();
            }
        } 

        /// <summary>
        /// Wraps the template export in a profiler step named "Export To Excel" and delegates to
        /// the manager-based overload, using the controller's managers. That overload sets
        /// fileExtension to the format of the template it finds.
        /// </summary>
        public static ExcelFile ExportToExcelXlsx(BaseController controller, int? projectId, NavigationCard card, IssuesFilter filter, ProjectTemplatePageType templatePage, String template, ref string fileExtension)
        {
            var profiler = MiniProfilerHelper.Current;

            using (profiler.Step("Export To Excel"))
            {
                return ExportToExcelXlsx(controller.GridManager, controller.ProjectManager, controller.MetaManager, controller.IssueManager, controller.CustomFieldManager, projectId, card, filter, templatePage, template, ref fileExtension);
            }
        }

        /// <summary>
        /// Trims each issue's TimeEntries in place, so a time report lists only entries that meet
        /// the filter's time criteria. Nothing is changed unless a time criterion is set or the
        /// active-timers system filter is selected.
        /// </summary>
        static void ApplyTimeFilter(IssuesFilter filter, LinkedList<IssueDto> issues, GridManager gridManager)
        {
            if (filter.TimeLoggedAfter.HasValue() || filter.TimeLoggedBefore.HasValue() || filter.TimeLoggedBy.HasValue() || filter.SystemFilter == IssuesFilter.SystemFilterTypes.ActiveTimers || filter.TimeTypes.HasValue())
            {
                // The date strings are parsed once here rather than once per issue.
                var timeLoggedAfter = ParseDateString.GetDateForString(filter.TimeLoggedAfter);
                var timeLoggedBefore = ParseDateString.GetDateForString(filter.TimeLoggedBefore);

                var timeLogger = filter.GetTimeLoggedBy();
                var timeTypes = filter.GetTimeTypes();

                foreach (var issue in issues)
                {
                    RemoveIssueTimeEntries(filter, gridManager, timeLoggedAfter, issue, timeLoggedBefore, timeLogger, timeTypes);
                }
            }
        }

        /// <summary>
        /// Each criterion is a separate RemoveAll, so an entry must pass all of them to remain.
        /// Both date bounds include their whole day. With after on day A and before on day B,
        /// entries dated on A or B stay. Entries before midnight at the start of A go, and so do
        /// entries from midnight after B onward.
        /// </summary>
        private static void RemoveIssueTimeEntries(IssuesFilter filter, GridManager gridManager, DateTime? timeLoggedAfter, IssueDto issue, DateTime? timeLoggedBefore, List<int> timeLogger, List<int> timeTypes)
        {
            if (timeLoggedAfter.HasValue)
            {
                issue.TimeEntries.RemoveAll(t => t.Entity.EntryDate < timeLoggedAfter.Value.Date);
            }
            if (timeLoggedBefore.HasValue)
            {
                issue.TimeEntries.RemoveAll(t => t.Entity.EntryDate >= timeLoggedBefore.Value.Date.AddDays(1));
            }
            // An empty user list means no user restriction; it does not remove every entry.
            if (timeLogger.Count != 0)
            {
                issue.TimeEntries.RemoveAll(t => !timeLogger.Contains(t.Entity.UserId));
            }
            if (filter.SystemFilter == IssuesFilter.SystemFilterTypes.ActiveTimers)
            {
                // Active-timers reports keep only the current user's entries.
                issue.TimeEntries.RemoveAll(t => t.Entity.UserId != gridManager.UserContext.User.Entity.Id);
            }
            if (timeTypes.Count != 0)
            {
                // Entries without a time type are compared as type 0.
                issue.TimeEntries.RemoveAll(t => !timeTypes.Contains(t.Entity.TimeTypeId.GetValueOrDefault()));
            }
        }

        /// <summary>
        /// Fills a report template. It loads the template from the reports folder and stamps the
        /// Definitions sheet. It then reads column tokens from the first row of Definitions and
        /// writes rows into the Data sheet, adding extra rows for time entries or history when the
        /// tokens ask for them. Issues from projects where the user may not view this report are
        /// removed before rendering. fileExtension is set to the format of the template that was
        /// found.
        /// </summary>
        public static ExcelFile ExportToExcelXlsx(GridManager gridManager, ProjectManager projectManager, MetaManager metaManager, IssueManager issueManager, CustomFieldManager customFieldManager, int? projectId, NavigationCard card, IssuesFilter filter, ProjectTemplatePageType templatePage, String template, ref string fileExtension)
        {
            // Templates are looked up under App_data\reports in the application base directory.
            var folder = AppDomain.CurrentDomain.BaseDirectory + "App_data\\reports";

            var ef = GetExcel();

            // Lookup order is .xlsx, then .xls, then .xlsm. GetReportTemplatePath throws for a
            // name that resolves outside the folder.
            var pathx = GetReportTemplatePath(folder, template, ".xlsx");

            if(!File.Exists(pathx))
            {
                pathx = GetReportTemplatePath(folder, template, ".xls");
                if (!File.Exists(pathx))
                {
                    pathx = GetReportTemplatePath(folder, template, ".xlsm");
                    fileExtension = "xlsm";
                    // PreserveMakeCopy keeps template content the library does not model, so that
                    // content survives saving.
                    ef.LoadXlsx(pathx, XlsxOptions.PreserveMakeCopy);
                }
                else
                {
                    fileExtension = "xls";
                    ef.LoadXls(pathx, XlsOptions.PreserveAll);
                }
            }
            else
            {
                fileExtension = "xlsx";
                ef.LoadXlsx(pathx, XlsxOptions.PreserveMakeCopy);
            }

            // The template needs sheets named Definitions and Data. Row 0 of Definitions lists the
            // report columns.
            var appData = ef.Worksheets["Definitions"];

            var definitionsRow = appData.Rows[0];
            
            // Optional named ranges on Definitions receive the issues-page URL for the card, the
            // current time and the user's full name. The URL column is widened to the length of
            // the URL text.
            if (appData.NamedRanges["URL"] != null)
            {
                var reportUrl = NavigationHelper.GetIssuesPageUrl(card.Id, gridManager.UserContext.Config.Url);
                appData.NamedRanges["URL"].Range.Value = reportUrl;
                appData.Columns[appData.NamedRanges["URL"].Range.FirstColumnIndex].Width = (reportUrl ?? string.Empty).Length * 256;
            }
            if (appData.NamedRanges["DATE"] != null)
            {
                appData.NamedRanges["DATE"].Range.Value = DateTime.Now;
            }
            if (appData.NamedRanges["NAME"] != null)
                appData.NamedRanges["NAME"].Range.Value = gridManager.UserContext.User.Fullname;


            var ws = ef.Worksheets["Data"];

            ws.Panes = new WorksheetPanes(PanesState.Frozen, 0, 1, "A2", PanePosition.BottomLeft);

            // Column tokens wrapped in braces, such as {timecomment}, select special per-row
            // values in the rendering loop below.
            String refFormatTime = "{";

            // A time report, with one row per time entry, is needed when any brace token mentions
            // "time" and is not an SLA, estimate or per-issue total token. Example: {timecomment}
            // switches it on, but {timeloggedminutes} alone does not.
            var getTimeReport = definitionsRow.AllocatedCells.Any(f => f.Value != null && f.Value.ToString().StartsWith(refFormatTime) && f.Value.ToString().EndsWith("}") && f.Value.ToString().Contains("time", StringComparison.InvariantCultureIgnoreCase) && 
                !f.Value.ToString().Contains("sla", StringComparison.InvariantCultureIgnoreCase) && !f.Value.ToString().Contains("estimate", StringComparison.InvariantCultureIgnoreCase) && !f.Value.ToString().Contains("estimate", StringComparison.InvariantCultureIgnoreCase)
                && !f.Value.ToString().Equals("{timeloggedminutes}", StringComparison.InvariantCultureIgnoreCase) && 
                !f.Value.ToString().Equals("{remainingtimeminutes}", StringComparison.InvariantCultureIgnoreCase)
                && !f.Value.ToString().Equals("{excesstimeminutes}", StringComparison.InvariantCultureIgnoreCase) && 
                !f.Value.ToString().Equals("{estimaedtimewithkids}", StringComparison.InvariantCultureIgnoreCase) && !f.Value.ToString().Equals("{loggedtimewithkids}", StringComparison.InvariantCultureIgnoreCase));

            // Any brace token that mentions "history" expands each issue into one row per history
            // entry.
            var getHistory = definitionsRow.AllocatedCells.Any(f => f.Value != null && f.Value.ToString().StartsWith(refFormatTime) && f.Value.ToString().EndsWith("}") && f.Value.ToString().Contains("history", StringComparison.InvariantCultureIgnoreCase));
            
            // The predicate is true only when a time report is requested and the issue has no time
            // entries.
            var issues = issueManager.GetLargeFiltered(filter, dto => getTimeReport && dto.TimeEntries.Count == 0);

            // This must run before rows are counted, because the number of remaining time entries
            // decides how many rows each issue gets.
            ApplyTimeFilter(filter, issues, gridManager);

            var sequenced = new List<IssueDto>();

            if(filter.ShowSequenced)
            {
                var sequence = new NavigationCardsManager(issueManager).GetSequencedIssues(card);
                sequenced = issueManager.GetSequenced(sequence, filter, issues);
                
                // Each sequenced issue is inserted before the original first node, so the
                // sequenced block keeps its own order at the front of the list.
                var firstIssueInList = issues.First;

                sequenced.ForEach(s => { issues.AddBefore(firstIssueInList, s); });
            }
            else if (filter.ShowSLA)
            {
                var sequence = issueManager.GetSLASequenced(filter, issues);
                var firstIssueInList = issues.First;

                sequence.ForEach(s => { issues.AddBefore(firstIssueInList, s); });
            }
            
            // Report permission is checked once per distinct project, and then every issue of a
            // failing project is removed. Removal goes through a separate list because the linked
            // list cannot be changed while it is being enumerated.
            var projectIds = issues.Select(i => i.Entity.ProjectId).Distinct().ToList();

            var reportsManager = new ReportPermissionsManager(issueManager);
            var permission = reportsManager.Get(template);
            
            // CanViewReport receives a single-project list, so each project is judged on its own.
            var illegalProjectIds = projectIds.Where(p => !reportsManager.CanViewReport(issueManager.UserContext.PermissionsManager, issueManager.UserContext.User, permission, new List<int>() { p })).ToList();

            var issuesToRemove = new List<IssueDto>();
            foreach(var issue in issues)
            {
                if(illegalProjectIds.Contains(issue.Project.Id))
                    issuesToRemove.Add(issue);
            }
            
            issuesToRemove.ForEach(i => { issues.Remove(i); });


            var logManager = new LogManager(issueManager);
            logManager.LogDebug("Excel Report", string.Format("Excel Report {4} Requested - Card: {0} ({1}) User: {2} Issues Count: {3} ", card.Key, card.Id, card.UserId, issues.Count, template));
            
            var columns = new List<string>();

            // counter skips the first non-empty Definitions cell; only the cells after it name
            // columns.
            int counter = 0;
            List<CustomFieldDto> customFields = customFieldManager.GetAll();
            foreach(var cell in definitionsRow.AllocatedCells)
            {
                if (cell.Value != null)
                {
                    if (counter++ > 0)
                    {
                        // A "*" cell pulls in the user's grid view columns for templatePage and
                        // writes their names into the Data header row. This replaces any columns
                        // gathered before it.
                        if (cell.Value.ToString() == "*")
                        {
                            List<ScreenField> fieldsView = gridManager.GetUserView(templatePage);
                            columns = gridManager.GetDisplayProperties(IssueFilterHelper.AggregateTypes(filter, projectManager, metaManager), fieldsView, new ItemFilterManager(issueManager).TransformFilter(filter).ProjectsIn);

                            var columnData = gridManager.DescribeGridColumns(columns, 0, GridFormatter.Excel);

                            int c = 0;
                            var headerColLength = new int[columnData.Count];

                            foreach (ColumnInfoModel colinf in columnData)
                            {
                                ws.Cells[0, c].Value = colinf.name;
                                ws.Cells[0, c].Style.Font.Color = System.Drawing.Color.White;
                                ws.Cells[0, c].Style.FillPattern.SetPattern(FillPatternStyle.Solid, System.Drawing.Color.DarkBlue, System.Drawing.Color.DarkBlue);
                                headerColLength[c++] = colinf.name.Count();
                            }
                        }

                        // A "CF_<name>" cell adds a "cf_<id>" column for every custom field with
                        // that name, ignoring case. Several fields sharing a name give several
                        // adjacent columns.
                        if (cell.Value.ToString().StartsWith("CF_", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string name = cell.Value.ToString().Substring(3);
                            var cf = customFields.FindAll(f => string.Compare(f.Entity.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0);

                            foreach(var c in cf)
                            {
                                columns.Add("cf_" + c.Entity.Id);
                            }

                            continue;
                        }

                        // Any other cell value is used as a column key unchanged, brace tokens
                        // included.
                        columns.Add(cell.Value.ToString());
                    }
                }
            }
            
            var columnData2 = gridManager.DescribeGridColumns(columns, 0, GridFormatter.Excel);

            // Display data for all columns is computed once and keyed by issue id.
            var dictionaryDataColumns = gridManager.GetDisplayData(issues, columnData2, GridFormatter.Excel);

            Dictionary<int, List<ColumnInfoModel>> timeLoggedColumn = new Dictionary<int, List<ColumnInfoModel>>();

            if (getTimeReport)
            {
                // The TimeLogged column is fetched only as a gate: time-entry values are written
                // only when its formatted value for the issue is non-empty.
                timeLoggedColumn = gridManager.GetDisplayData(issues, gridManager.DescribeGridColumns(new List<string>() { "TimeLogged" }, 0, GridFormatter.Excel), GridFormatter.Excel);
            }

            var maxColLength = new int[columnData2.Count];

            int r = 1;

            // Each issue gets one row, plus one extra row for each time entry beyond the first and
            // each history entry beyond the first. Example: 3 issues, one of them with 4 remaining
            // time entries, give 3 + 3 = 6 rows.
            int insertedRows = issues.Count;
            
            if(getTimeReport)
            {
                foreach(var issue in issues)
                {
                    if (issue.TimeEntries.Count > 1)
                    {
                        insertedRows = insertedRows + (issue.TimeEntries.Count - 1);
                    }
                }
            }
          
            if(getHistory)
            {
                var historyRows = 0;

                foreach(var issue in issues)
                {
                   // History is fetched here only to count rows; it is fetched again for each
                   // issue when the rows are written.
                   var historyEntr = issueManager.GetHistory(issue).Count;

                   if (historyEntr > 0)
                   {
                        historyRows = historyRows + (historyEntr - 1);
                   }
                }
            
                if (historyRows > 0)
                {
                    insertedRows += historyRows;
                }
            }

            if (issues.Count > 0)
            {
                // Inserts insertedRows - 1 copies of template row 1, so rows 1 through
                // insertedRows all carry the template's formatting and formulas.
                ws.Rows[1].InsertCopy(insertedRows - 1, ws.Rows[1]);                
            }

            //fix formula cell references issue
            try
            {
                // Each formula in the copied rows is parsed and rebuilt so its relative references
                // point at its own row. For example, "=A2*B2" in row index 5 becomes "=A6*B6". Any
                // exception ends the rewriting, and rows already handled keep their new formulas.
                bool hasParsedFormula = false;
                var columnCount = ws.CalculateMaxUsedColumns();
                // Row index 1 is skipped. With offset 1, its references to row 2 would come out
                // unchanged anyway.
                for (int i = 2;i < insertedRows + 1; i++)
                {
                    for(int j = 0; j < columnCount; j++)
                    {
                        if(ws.Rows[i].Cells[j].Formula != null)
                        {
                            hasParsedFormula = true;
                            List<object> parsed = ExcelHelper.ParseFormula(ef, ws, ws.Rows[i].Cells[j].Formula);

                            StringBuilder sb = new StringBuilder();

                            foreach(object formulaElement in parsed)
                            {
                                if (formulaElement is string)
                                    sb.Append(formulaElement);
                                else
                                {
                                    var rowColumn = (int[])formulaElement;
                                    // i is the row offset: template row index 1 plus i gives the
                                    // one-based row name of row i.
                                    sb.Append(ExcelHelper.GetRowColumn(rowColumn, i));
                                }
                            }

                            ws.Rows[i].Cells[j].Formula = sb.ToString();
                        }                        
                    }
                    // hasParsedFormula is never reset, so this can end the loop only after row 2.
                    // All rows come from one template, so a formula-free row 2 means no row needs
                    // rewriting.
                    if (!hasParsedFormula)
                        break;
                }
            }
            catch
            {

            }
            //check refs and insert history if necessary
            Dictionary<string, bool> timeAssignedDisplated = new Dictionary<string, bool>();

            // pm resolves project label names for the {projectlabel} column.
            var pm = new ProjectLabelManager(issueManager);

            // Each issue writes (history entries or 1) × (time entries or 1) rows. i walks the
            // history oldest first, k walks the time entries, and r moves forward once per row
            // written.
            foreach (var item in issues)
            {
                List<ColumnInfoModel> coldata = dictionaryDataColumns[item.Entity.Id];
                var historyCount = 0;
                var rowInsert = 0;
                var timeEntries = new List<IssueTimeTrackingDto>();
                var timeNumber = new ColumnInfoModel();
                // History is loaded for every issue, but it adds rows only when a history token is
                // present.
                var historyAll = issueManager.GetHistory(item);

                if(getHistory && historyAll.Count > 0)
                { 
                    // Sorted oldest first, so row i shows the i-th change in time order.
                    historyAll.Sort((x, y) => x.Entity.Created.CompareTo(y.Entity.Created));
                    historyCount = historyAll.Count - 1;
                    rowInsert = 0;
                }

                string lastField = null;
                bool showProject = true;

                if (getTimeReport && item.TimeEntries.Count > 0)
                {
                    rowInsert = item.TimeEntries.Count - 1;
                    // The first TimeLogged cell for this issue serves as the gate for time values.
                    timeNumber = timeLoggedColumn[item.Entity.Id].First();
                    timeEntries = item.TimeEntries;

                    // Whether time-entry user details may be shown is cached in
                    // timeAssignedDisplated under the key "projectId|typeId", so the permission
                    // check runs once per project and item type.
                    var key = String.Format("{0}|{1}", item.Entity.ProjectId, item.Entity.TypeId);

                    if (timeAssignedDisplated.ContainsKey(key))
                        showProject = timeAssignedDisplated[key];
                    else
                    { 
                        showProject = issueManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Display, ItemAttributeVisibility.TimeEntryUser, item.Project, item);
                        timeAssignedDisplated.Add(key, showProject);
                    }
                } 
                // new row for time logged
                for (int i = 0; i <= historyCount; i++)
                {
                    for (int k = 0; k <= rowInsert; k++)
                    {
                        int j = 0;

                        foreach (ColumnInfoModel colinf in coldata)
                        {
                            // Adjacent custom-field columns with the same field collapse into one
                            // sheet column. A later empty value is skipped without moving j
                            // forward. A later non-empty value steps j back so it overwrites the
                            // previous cell. The last non-empty value wins.
                            if(colinf.IsCustomField)
                            { 

                                if(lastField == null)
                                { 
                                    lastField = colinf.field;
                                }
                                else if(string.Compare(lastField, colinf.field, StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    if(colinf.FormattedData.IsEmpty())
                                    { 
                                        continue;
                                    }
                                    else
                                    {
                                        j--;
                                    }
                                }
                                else
                                {
                                    lastField = colinf.field;
                                }
                            }
                            else
                            {
                                // A non-custom column breaks the chain, so only adjacent
                                // same-field custom columns collapse.
                                lastField = null;
                            }

                            // Marks brace tokens that mention "time", except timelogger. In
                            // time-report rows these first receive the entry's minutes; the later
                            // branches for tokens such as {timetype} then overwrite the cell.
                            var hourConsumed = false;

                            if(colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("time", StringComparison.InvariantCultureIgnoreCase)
                                && !colinf.field.Contains("timelogger", StringComparison.InvariantCultureIgnoreCase))
                            {
                                hourConsumed = true;
                            }

                            var value = new object();

                            if (getTimeReport && item.TimeEntries.Count > 0)
                            { 
                                if (hourConsumed)
                                { 
                                    try
                                    {
                                        // The value is left empty when the TimeLogged gate is
                                        // empty or time-entry users are hidden for this project
                                        // and type.
                                        if(timeNumber.FormattedData.HasValue() && showProject != false)
                                        {
                                            // Minutes for the k-th time entry; for example, 2
                                            // hours 15 minutes gives 135.
                                            value = (timeEntries[k].Entity.Hours * 60) + timeEntries[k].Entity.Minutes;
                                        }
                                        else
                                        {
                                            value = string.Empty;
                                        }
                                    }
                                    catch(Exception)
                                    {
                                        // Any failure while reading the entry leaves the cell
                                        // empty instead of stopping the export.
                                        value = string.Empty;
                                    }
                                }
                                else
                                {
                                    value = GetColumn(colinf); 
                                }
                            }
                            else
                            {
                                value = GetColumn(colinf); 
                            }
                            

                            // The chosen value is written first. In the chain below, branches test
                            // tokens by substring in order, and at most one of them rewrites the
                            // cell.
                            ws.Cells[r, j].Value = value;
                            
       
                            if (string.Compare(colinf.Attribute.ToString(), ItemAttributeVisibility.Comments.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                // The column literally named "Comments" lists every comment,
                                // separated by a dashed line; other comment columns show only the
                                // last comment.
                                if(colinf.field == "Comments" && item.Comments.Count > 0)
                                {
                                    ws.Cells[r, j].Value = HtmlHelper.ConvertHtmlToText2(HttpUtility.HtmlDecode(string.Join(Environment.NewLine + "-----------------------------------------------------------------------------" + Environment.NewLine, item.Comments.Select(s => s.Entity.Comment).ToList())));
                                }
                                else
                                {
                                    ws.Cells[r, j].Value = HtmlHelper.ConvertHtmlToText2(HttpUtility.HtmlDecode(item.LastComment));
                                }
                            }
                            else if ((string.Compare(colinf.Attribute.ToString(), ItemAttributeVisibility.Description.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0 ||
                                string.Compare(colinf.Attribute.ToString(), ItemAttributeVisibility.Title.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0 ||
                                colinf.IsCustomField && colinf.FieldType != FieldType.Number && colinf.FieldType != FieldType.Date)
                                && ws.Cells[r, j].Value != null && ws.Cells[r, j].Value != string.Empty)
                            {
                                // Text-like columns that have a value are recomputed and
                                // HTML-decoded.
                                ws.Cells[r, j].Value = GetColumn(colinf);
                                ws.Cells[r, j].Value = HttpUtility.HtmlDecode(ws.Cells[r, j].Value.ToString());
                            }
                            else if(string.Compare(colinf.field,"count()", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                // Every row gets 1, so summing the column gives the row count.
                                ws.Cells[r, j].Value = 1;
                            }
                            else if (showProject && colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("timelogger", StringComparison.InvariantCultureIgnoreCase) && timeNumber.FormattedData.HasValue() && timeEntries.Count() > 0)
                            {
                                ws.Cells[r, j].Value = timeEntries[k].Fullname;
                            }
                            else if (showProject && colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("timetype", StringComparison.InvariantCultureIgnoreCase) && timeNumber.FormattedData.HasValue() && timeEntries.Count() > 0)
                            {
                                ws.Cells[r, j].Value = timeEntries[k].TimeType;
                            }
                            else if (showProject && colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("timeentrydate", StringComparison.InvariantCultureIgnoreCase) && timeNumber.FormattedData.HasValue() && timeEntries.Count() > 0)
                            {
                                ws.Cells[r, j].Value = timeEntries[k].Entity.EntryDate;
                            }
                            else if (showProject && colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("timecomment", StringComparison.InvariantCultureIgnoreCase) && timeNumber.FormattedData.HasValue() && timeEntries.Count() > 0)
                            {
                                ws.Cells[r, j].Value = timeEntries[k].Entity.Comment;
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("parentitemid", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Shows 0 when the parent attribute is hidden or the item has no
                                // parent.
                                if(issueManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Display, ItemAttributeVisibility.ParentItemId, item.Project, item))
                                {
                                    ws.Cells[r, j].Value = item.Entity.ParentIssueId.GetValueOrDefault();
                                }
                                else
                                {
                                    ws.Cells[r, j].Value = 0;
                                }
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("estimateeffortminutes", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if(issueManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Display, ItemAttributeVisibility.ProgressEstimatedTime, item.Project, item))
                                {
                                    // Estimated effort in minutes; for example, 3 hours 30 minutes
                                    // gives 210.
                                    ws.Cells[r, j].Value = (item.Entity.EstimatedHours * 60) + item.Entity.EstimatedMinutes;
                                }
                                else
                                {
                                    ws.Cells[r, j].Value = string.Empty;
                                }
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("versionstartdate", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Version dates come from the item's fixed-in version, which is
                                // looked up again for each row. A missing version, a missing date
                                // or a hidden field leaves the cell empty.
                                if(item.Entity.FixedInVersionId.HasValue && issueManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Display, ItemAttributeVisibility.FixedInVersion, item.Project, item))
                                {
                                   var v = new VersionManager(issueManager).Get(item.Entity.FixedInVersionId.Value);

                                   if(v == null || !v.Entity.StartDate.HasValue)
                                   {
                                     ws.Cells[r, j].Value = string.Empty;
                                   }
                                   else
                                   {
                                       ws.Cells[r, j].Value = v.Entity.StartDate.Value;
                                   }
                                }
                                else
                                {
                                    ws.Cells[r, j].Value = string.Empty;
                                }
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("versionreleasedate", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (item.Entity.FixedInVersionId.HasValue && issueManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Display, ItemAttributeVisibility.FixedInVersion, item.Project, item))
                                {
                                    var v = new VersionManager(issueManager).Get(item.Entity.FixedInVersionId.Value);

                                    if (v == null || !v.Entity.ReleaseDate.HasValue)
                                    {
                                        ws.Cells[r, j].Value = string.Empty;
                                    }
                                    else
                                    {
                                        ws.Cells[r, j].Value = v.Entity.ReleaseDate.Value;
                                    }
                                }
                                else
                                {
                                    ws.Cells[r, j].Value = string.Empty;
                                }
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("timeloggedminutes", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if(issueManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Display, ItemAttributeVisibility.ProgressLoggedTime, item.Project, item))
                                {
                                    ws.Cells[r, j].Value = (item.LoggedHours * 60) + item.LoggedMinutes;
                                }
                                else
                                {
                                    ws.Cells[r, j].Value = string.Empty;
                                }
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("remainingtimeminutes", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // ExcessTimeOrTimeLeftMinutes holds one number whose meaning
                                // depends on IsExcessTime. It appears under remaining time only
                                // when the item is not over its estimate, and under excess time
                                // only when it is.
                                if (!item.IsExcessTime && issueManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Display, ItemAttributeVisibility.ProgressRemainingTime, item.Project, item))
                                {
                                    ws.Cells[r, j].Value = item.ExcessTimeOrTimeLeftMinutes;
                                }
                                else
                                {
                                    ws.Cells[r, j].Value = string.Empty;
                                }
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("excesstimeminutes", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (item.IsExcessTime && issueManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Display, ItemAttributeVisibility.ProgressExcessTime, item.Project, item))
                                {
                                    ws.Cells[r, j].Value = item.ExcessTimeOrTimeLeftMinutes;
                                }
                                else
                                {
                                    ws.Cells[r, j].Value = string.Empty;
                                }
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("slatimeleft", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // SLA columns require the item to have an SLA and the SLATime
                                // attribute to be visible.
                                if(item.SLA != null && issueManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Display, ItemAttributeVisibility.SLATime, item.Project, item))
                                {
                                    ws.Cells[r, j].Value = item.SLATimeLeftMinutes.GetValueOrDefault();
                                }
                                else
                                {
                                    ws.Cells[r, j].Value = string.Empty;
                                }
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("slatimepassed", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (item.SLA != null && issueManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Display, ItemAttributeVisibility.SLATime, item.Project, item))
                                {
                                    ws.Cells[r, j].Value = item.SLATimePassedMinutes.GetValueOrDefault();
                                }
                                else
                                {
                                    ws.Cells[r, j].Value = string.Empty;
                                }
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("slatimeallocated", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (item.SLA != null && issueManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Display, ItemAttributeVisibility.SLATime, item.Project, item))
                                {
                                    ws.Cells[r, j].Value = item.SLA.Time;
                                }
                                else
                                {
                                    ws.Cells[r, j].Value = string.Empty;
                                }
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("slaname", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (item.SLA != null && issueManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Display, ItemAttributeVisibility.SLATime, item.Project, item))
                                {
                                    ws.Cells[r, j].Value = item.SLA.Name;
                                }
                                else
                                {
                                    ws.Cells[r, j].Value = string.Empty;
                                }
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("estimaedtimewithkids", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (issueManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Display, ItemAttributeVisibility.ProgressEstimatedTime, item.Project, item))
                                {
                                    // For a parent item, the hierarchy is loaded onto the item
                                    // before the total including its children is read. Other items
                                    // use their own estimate in minutes.
                                    if (item.Entity.IsParent)
                                    {
                                        item.Hierarchy = issueManager.GetHierarchy(item.Entity, null, null);
                                        ws.Cells[r, j].Value = item.EstimatedIncludingKidsMinutes;
                                    }
                                    else
                                    {
                                        ws.Cells[r, j].Value = (item.EstimatedHours * 60) + item.EstimatedMinutes;
                                    }
                                }
                                else
                                {
                                    ws.Cells[r, j].Value = string.Empty;
                                }
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("loggedtimewithkids", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (issueManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Display, ItemAttributeVisibility.ProgressLoggedTime, item.Project, item))
                                {
                                    // Same pattern as the estimate above, using logged time.
                                    if (item.Entity.IsParent)
                                    {
                                        item.Hierarchy = issueManager.GetHierarchy(item.Entity, null, null);
                                        ws.Cells[r, j].Value = item.LoggedIncludingKidsMinutes;
                                    }
                                    else
                                    {
                                        ws.Cells[r, j].Value = (item.LoggedHours * 60) + item.LoggedMinutes;
                                    }
                                }
                                else
                                {
                                    ws.Cells[r, j].Value = string.Empty;
                                }
                            }
                            else if (colinf.field != null && colinf.field.Equals("{projectlabel}", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Shows the project label name, or an empty value when the project
                                // has no label or the label is not found.
                                string val = string.Empty;

                                if (item.Project.LabelId.GetValueOrDefault() != 0)
                                {
                                    var label = pm.Get(item.Project.LabelId.Value);
                                    if (label != null)
                                        val = label.Entity.Name;
                                }

                                ws.Cells[r, j].Value = val;
                            }
                            else if (colinf.Attribute == ItemAttributeVisibility.Title)
                            {
                                // A title cell that reaches this branch becomes an escaped
                                // hyperlink formula to cssClass, with its width fixed at 12.
                                var cell = ws.Cells[r, j];
                                cell.Style.Font.UnderlineStyle = UnderlineStyle.Single;
                                cell.Style.Font.Color = System.Drawing.Color.Blue;
                                cell.Formula = string.Format(@"=HYPERLINK(""{0}"", ""{1}"")", EscapeFormulaText(colinf.cssClass), EscapeFormulaText(colinf.FormattedData));
                                maxColLength[j] = 12;
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("historydate", StringComparison.InvariantCultureIgnoreCase) && historyAll.Count() > 0)
                            {
                                ws.Cells[r, j].Value = historyAll[i].Entity.Created.ToString();
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("historyuser", StringComparison.InvariantCultureIgnoreCase) && historyAll.Count() > 0)
                            {
                                ws.Cells[r, j].Value = historyAll[i].Entity.Fullname;
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("historyfield", StringComparison.InvariantCultureIgnoreCase) && historyAll.Count() > 0)
                            {
                                ws.Cells[r, j].Value = historyAll[i].Entity.FieldChanged;
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("historybeforevalue", StringComparison.InvariantCultureIgnoreCase) && historyAll.Count() > 0)
                            {
                                ws.Cells[r, j].Value = HtmlHelper.ConvertHtmlToText(historyAll[i].Entity.ValueBefore, true);
                            }
                            else if (colinf.field != null && colinf.field.StartsWith(refFormatTime) && colinf.field.EndsWith("}") && colinf.field.Contains("historyaftervalue", StringComparison.InvariantCultureIgnoreCase) && historyAll.Count() > 0)
                            {
                                ws.Cells[r, j].Value = HtmlHelper.ConvertHtmlToText(historyAll[i].Entity.ValueAfter, true);
                            }

                            j++;
                        }

                        r++;
                    }
                }
            }
                        
            // After all rows are written, every used column is auto-fitted to its content.
            var columnCount4 = ws.CalculateMaxUsedColumns();
            for (int i = 0; i < columnCount4; i++)
            {
                ws.Columns[i].AutoFit();
            }           

            return ef;
        }
 
        /// <summary>
        /// Builds a summary sheet for a card's report. Each issue is classed as new (created after
        /// ReportLastSent), updated (revised after it) or unchanged. Rows are ordered new, then
        /// updated, then unchanged. Column 0 holds a New or Updated label, and the grid columns
        /// start at column 1. Without a ReportLastSent, every issue counts as unchanged and the
        /// label column stays blank.
        /// </summary>
        public static ExcelFile CreateSummaryReport(GridManager gridManager, ProjectManager projectManager, MetaManager metaManager, IssueManager issueManager, IssuesFilter filter, ProjectTemplatePageType templatePage, NavigationCard card)
        {
            var tmpIssues = issueManager.GetLargeFiltered(filter, null);
            
            var sequenced = new List<IssueDto>();

            if(filter.ShowSequenced)
            {
                var sequence = new NavigationCardsManager(issueManager).GetSequencedIssues(card);
                sequenced = issueManager.GetSequenced(sequence, filter, tmpIssues);
                
                var firstNode = tmpIssues.First;

                sequenced.ForEach(s => { tmpIssues.AddBefore(firstNode, s); });
            }
            else if (filter.ShowSLA)
            {
                var sequence = issueManager.GetSLASequenced(filter, tmpIssues);
                var firstNode = tmpIssues.First;

                sequence.ForEach(s => { tmpIssues.AddBefore(firstNode, s); });
            }

            var logManager = new LogManager(issueManager);
            logManager.LogDebug("Excel Report", string.Format("Excel Summary Report Requested - Card: {0} ({1}) User: {2} Issues Count: {3} ", card.Key, card.Id, card.UserId, tmpIssues.Count));

            var updatedIssues = new List<IssueDto>();
            var newIssues = new List<IssueDto>();
            var issuesWithNoChanges = new List<IssueDto>();

            var foundIssues = new List<int>();
            // An issue id already seen is skipped, so each issue appears once, classed at its
            // first occurrence.
            foreach (var i in tmpIssues)
            {
                if (!foundIssues.Contains(i.Entity.Id))
                {
                    if(card.CardData.Reports.ReportLastSent.HasValue)
                    {
                        // Creation and revision times are converted from the user's time zone to
                        // UTC before being compared with ReportLastSent. Created is tested first,
                        // so an issue both created and revised since the last send counts as new.
                        if(card.CardData.Reports.ReportLastSent < i.Entity.Created.ToUtc(gridManager.UserContext.User.TimeZone))
                        {
                            newIssues.Add(i);
                        }
                        else if(card.CardData.Reports.ReportLastSent < i.Entity.Revised.ToUtc(gridManager.UserContext.User.TimeZone)) 
                        {
                            updatedIssues.Add(i);
                        }
                        else
                        {
                            issuesWithNoChanges.Add(i);
                        }
                    }
                    else
                    {
                        issuesWithNoChanges.Add(i);
                    }
                    
                    foundIssues.Add(i.Entity.Id);
                }
            }

            var issues = new List<IssueDto>();

            if (newIssues.Count > 0)
            {
                issues.AddRange(newIssues);
            }
            if (updatedIssues.Count > 0)
            {
                issues.AddRange(updatedIssues);
            }
            if (issuesWithNoChanges.Count > 0)
            {
                issues.AddRange(issuesWithNoChanges);
            }

            var ef = GetExcel();

            var ws = ef.Worksheets.Add(ResourceKeys.Items);

            ws.Panes = new WorksheetPanes(PanesState.Frozen, 0, 1, "A3", PanePosition.BottomLeft);

            var columns = new List<string>();

            IssuesGridFilter filtering = null;
            // The card's saved Issues-page options supply the display columns. Malformed JSON is
            // ignored, and then the user's default view for templatePage is used, as it is for new
            // cards.
            if (card.Options.ContainsKey(ProjectTemplatePageType.Issues.ToString()))
            {
                try
                {
                    filtering = card.Options[ProjectTemplatePageType.Issues.ToString()].FromJson<IssuesGridFilter>();
                }
                catch
                {
                }
            }

            List<ScreenField> fieldsView = card.IsNew || filtering == null ? gridManager.GetUserView(templatePage) : gridManager.GetUserView(filtering.DisplayColumns);
            columns = gridManager.GetDisplayProperties(IssueFilterHelper.AggregateTypes(filter, projectManager, metaManager), fieldsView, new ItemFilterManager(issueManager).TransformFilter(filter).ProjectsIn);

            var columnData = gridManager.DescribeGridColumns(columns, 0, GridFormatter.Excel);

            var dictionaryDataColumns = gridManager.GetDisplayData(issues, columnData, GridFormatter.Excel);

            int c = 0;

            // Column 0 is the label column, so its header is blank and the grid headers start at
            // column 1.
            ws.Cells[0, c++].Value = string.Empty;
            foreach (ColumnInfoModel colinf in columnData)
            {
                ws.Cells[0, c].Value = colinf.name;
                ws.Cells[0, c++].Style.Font.Weight = ExcelFont.BoldWeight;
            }
            
            int r = 1;

            foreach (IssueDto item in issues)
            {
                
                List<ColumnInfoModel> coldata = dictionaryDataColumns[item.Entity.Id];

                int j = 0;
                foreach (ColumnInfoModel colinf in coldata)
                {
                    // The label goes into column 0 before the first data column, and its j++
                    // shifts all data one column to the right.
                    if (j == 0)
                    {
                        if (card.CardData.Reports.ReportLastSent.HasValue)
                        {
                            if (card.CardData.Reports.ReportLastSent < item.Entity.Created.ToUtc(gridManager.UserContext.User.TimeZone))
                            {
                                ws.Cells[r, j++].Value = gridManager.UserContext.GetResource(ResourceKeys.New);
                            }
                            else if (card.CardData.Reports.ReportLastSent < item.Entity.Revised.ToUtc(gridManager.UserContext.User.TimeZone))
                            {
                                ws.Cells[r, j++].Value = gridManager.UserContext.GetResource(ResourceKeys.Updated);
                            }
                            else
                            {
                                ws.Cells[r, j++].Value = string.Empty;
                            }
                        }
                        else
                        {
                            ws.Cells[r, j++].Value = string.Empty;
                        }
                    }
                    ws.Cells[r, j].Value = GetColumn(colinf);

                    if (string.Compare(colinf.Attribute.ToString(), ItemAttributeVisibility.Comments.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        ws.Cells[r, j].Value = HtmlHelper.ConvertHtmlToText2(HttpUtility.HtmlDecode(item.LastComment));
                    }
                    else if ((string.Compare(colinf.Attribute.ToString(), ItemAttributeVisibility.Description.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0 || 
                        string.Compare(colinf.Attribute.ToString(), ItemAttributeVisibility.Title.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0 || 
                        colinf.IsCustomField && colinf.FieldType != FieldType.Number && colinf.FieldType != FieldType.Date)
                        && ws.Cells[r, j].Value != null && ws.Cells[r, j].Value != string.Empty)
                    {                       
                        ws.Cells[r, j].Value = GetColumn(colinf);
                        ws.Cells[r, j].Value = HttpUtility.HtmlDecode(ws.Cells[r, j].Value.ToString());
                    }
                    else if (colinf.Attribute == ItemAttributeVisibility.Title)
                    {
                        var cell = ws.Cells[r, j];
                        cell.Style.Font.UnderlineStyle = UnderlineStyle.Single;
                        cell.Style.Font.Color = System.Drawing.Color.Blue;

                        cell.Formula = String.Format(@"=HYPERLINK(""{0}"", ""{1}"")", colinf.cssClass, colinf.FormattedData);
                    }
                    j++;
                }

                r++;
            }

            var columnCount4 = ws.CalculateMaxUsedColumns();
            for (int i = 0; i < columnCount4; i++)
            {
                ws.Columns[i].AutoFit();
            }           

            return ef;
        }

        /// <summary>
        /// Doubles quotes for use inside a quoted formula string; for example, Say "hi" becomes Say
        /// ""hi"". Null stays null.
        /// </summary>
        private static string EscapeFormulaText(string text)
        {
            return text == null ? null : text.Replace("\"", "\"\"");
        }

        /// <summary>
        /// Resolves template + extension under folder and rejects any result outside it. For
        /// example, "..\other" resolves above the reports folder and throws ArgumentException. The
        /// root gets a trailing separator, so a sibling folder such as "reports2" cannot pass the
        /// prefix check.
        /// </summary>
        private static string GetReportTemplatePath(string folder, string template, string extension)
        {
            var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var path = Path.GetFullPath(Path.Combine(root, template + extension));

            if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Invalid report template name", "template");

            return path;
        }

        /// <summary>
        /// Replaces each of [ ] * ? / \ and ' with '-'; for example, "Q1/Q2" becomes "Q1-Q2".
        /// </summary>
        public static string SafeWorksheetName(string name)
        {
            return name.Replace('[', '-').Replace(']', '-').Replace('*', '-').Replace('?', '-').Replace('/', '-').Replace('\\', '-').Replace('\'', '-');
        }
    }
}
