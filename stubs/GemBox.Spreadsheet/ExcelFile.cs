// Stand-in for GemBox.Spreadsheet (not served by any package registry), written for this code base
// with the members its callers use, on top of NPOI (Apache POI for .NET), which reads and writes
// real .xlsx and .xls files and runs under Mono. A workbook lives in NPOI's model in the format it
// was loaded in (.xlsx for a new one); saving in the other format copies its sheets, values,
// formulas, hyperlinks, column widths and frozen panes across. Cell styles set through CellStyle are
// kept beside the cells and written onto NPOI's styles when the workbook is saved or exported, on
// top of the style the cell already has (as a loaded template's). CSV and HTML export write the
// first worksheet as it displays. No licence key is needed.

namespace GemBox.Spreadsheet
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using NPOI.HSSF.UserModel;
    using NPOI.SS.UserModel;
    using NPOI.XSSF.UserModel;

    public static class SpreadsheetInfo
    {
        /// <summary>
        /// Nothing to do: NPOI needs no licence key.
        /// </summary>
        public static void SetLicense(string serialKey)
        {
        }
    }

    public enum XlsxOptions
    {
        None,
        PreserveMakeCopy
    }

    public enum XlsOptions
    {
        None,
        PreserveAll
    }

    public enum CsvType
    {
        CommaDelimited
    }

    public class HtmlExporterOptions
    {
    }

    public sealed class DefinedName
    {
        internal DefinedName(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public sealed class ExcelFile
    {
        public ExcelFile()
        {
            Worksheets = new ExcelWorksheetCollection(this);
            Open(new XSSFWorkbook());
        }

        internal IWorkbook Workbook { get; private set; }

        public ExcelWorksheetCollection Worksheets { get; private set; }

        /// <summary>
        /// Every name defined in the workbook.
        /// </summary>
        public IEnumerable<DefinedName> DefinedNames
        {
            get { return Workbook.GetAllNames().Select(n => new DefinedName(n.NameName)).ToList(); }
        }

        public void LoadXlsx(string fileName, XlsxOptions options)
        {
            using (var stream = File.OpenRead(fileName))
            {
                Open(new XSSFWorkbook(stream));
            }
        }

        public void LoadXls(string fileName, XlsOptions options)
        {
            using (var stream = File.OpenRead(fileName))
            {
                Open(new HSSFWorkbook(stream));
            }
        }

        public void SaveXlsx(Stream stream)
        {
            Save(stream, true);
        }

        public void SaveXls(Stream stream)
        {
            Save(stream, false);
        }

        public void SaveCsv(Stream stream, CsvType csvType)
        {
            StyleWriter.Apply(Workbook, Worksheets);

            var worksheet = Worksheets[0];
            var formatter = new DataFormatter();
            var columns = worksheet.CalculateMaxUsedColumns();

            using (var writer = new StreamWriter(stream, new UTF8Encoding(true), 4096, true))
            {
                for (var r = 0; r < worksheet.Rows.Count; r++)
                {
                    var row = worksheet.Sheet.GetRow(r);

                    for (var c = 0; c < columns; c++)
                    {
                        if (c > 0)
                        {
                            writer.Write(',');
                        }

                        var text = ExcelCell.DisplayText(row == null ? null : row.GetCell(c), formatter);

                        if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                        {
                            text = "\"" + text.Replace("\"", "\"\"") + "\"";
                        }

                        writer.Write(text);
                    }

                    writer.Write("\r\n");
                }
            }
        }

        /// <summary>
        /// Writes the first worksheet as an HTML table, with the cell styles set through CellStyle
        /// as inline CSS and hyperlinks as links, and flushes the writer.
        /// </summary>
        public void SaveHtml(XmlWriter writer, HtmlExporterOptions options, bool exportWholeWorkbook)
        {
            StyleWriter.Apply(Workbook, Worksheets);

            var worksheet = Worksheets[0];
            var formatter = new DataFormatter();
            var columns = worksheet.CalculateMaxUsedColumns();

            writer.WriteStartElement("html");
            writer.WriteStartElement("head");
            writer.WriteStartElement("meta");
            writer.WriteAttributeString("charset", "utf-8");
            writer.WriteEndElement();
            writer.WriteElementString("title", worksheet.Sheet.SheetName);
            writer.WriteEndElement();
            writer.WriteStartElement("body");
            writer.WriteStartElement("table");
            writer.WriteAttributeString("style", "border-collapse: collapse");

            for (var r = 0; r < worksheet.Rows.Count; r++)
            {
                var row = worksheet.Sheet.GetRow(r);

                writer.WriteStartElement("tr");

                for (var c = 0; c < columns; c++)
                {
                    var cell = row == null ? null : row.GetCell(c);
                    var style = worksheet.FindStyle(r, c);

                    writer.WriteStartElement("td");

                    if (style != null && style.ToCss().Length > 0)
                    {
                        writer.WriteAttributeString("style", style.ToCss());
                    }

                    var text = ExcelCell.DisplayText(cell, formatter);

                    if (cell != null && cell.Hyperlink != null && !string.IsNullOrEmpty(cell.Hyperlink.Address))
                    {
                        writer.WriteStartElement("a");
                        writer.WriteAttributeString("href", cell.Hyperlink.Address);
                        writer.WriteString(text);
                        writer.WriteEndElement();
                    }
                    else
                    {
                        writer.WriteString(text);
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.Flush();
        }

        private void Open(IWorkbook workbook)
        {
            Workbook = workbook;
            Worksheets.Reload();
        }

        private void Save(Stream stream, bool xlsx)
        {
            var target = (Workbook is XSSFWorkbook) == xlsx ? Workbook : CopyTo(xlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook());

            StyleWriter.Apply(target, Worksheets);

            target.Write(stream, true);
        }

        /// <summary>
        /// Copies every sheet's content into an empty workbook of the other format. The cells' own
        /// styles stay behind (the two formats cannot share them); those set through CellStyle are
        /// written onto the copy when it is saved.
        /// </summary>
        private IWorkbook CopyTo(IWorkbook target)
        {
            foreach (var worksheet in Worksheets)
            {
                var source = worksheet.Sheet;
                var sheet = target.CreateSheet(source.SheetName);
                var helper = target.GetCreationHelper();

                for (var c = worksheet.CalculateMaxUsedColumns() - 1; c >= 0; c--)
                {
                    sheet.SetColumnWidth(c, source.GetColumnWidth(c));
                }

                ExcelWorksheet.ApplyPanes(sheet, worksheet.Panes);

                foreach (IRow row in source)
                {
                    var copy = sheet.CreateRow(row.RowNum);
                    copy.Height = row.Height;

                    foreach (var cell in row.Cells)
                    {
                        var cellCopy = copy.CreateCell(cell.ColumnIndex);

                        ExcelCell.CopyContent(cell, cellCopy);

                        if (cell.Hyperlink != null)
                        {
                            var link = helper.CreateHyperlink(cell.Hyperlink.Type);
                            link.Address = cell.Hyperlink.Address;
                            cellCopy.Hyperlink = link;
                        }
                    }
                }
            }

            return target;
        }
    }

    public sealed class ExcelWorksheetCollection : IEnumerable<ExcelWorksheet>
    {
        private readonly ExcelFile _file;
        private readonly List<ExcelWorksheet> _worksheets = new List<ExcelWorksheet>();

        internal ExcelWorksheetCollection(ExcelFile file)
        {
            _file = file;
        }

        public int Count
        {
            get { return _worksheets.Count; }
        }

        public ExcelWorksheet this[int index]
        {
            get { return _worksheets[index]; }
        }

        /// <summary>
        /// The worksheet of that name, or null.
        /// </summary>
        public ExcelWorksheet this[string name]
        {
            get { return _worksheets.Find(w => string.Equals(w.Sheet.SheetName, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public ExcelWorksheet Add(string name)
        {
            var worksheet = new ExcelWorksheet(_file, _file.Workbook.CreateSheet(name));
            _worksheets.Add(worksheet);

            return worksheet;
        }

        public IEnumerator<ExcelWorksheet> GetEnumerator()
        {
            return _worksheets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void Reload()
        {
            _worksheets.Clear();

            for (var i = 0; i < _file.Workbook.NumberOfSheets; i++)
            {
                _worksheets.Add(new ExcelWorksheet(_file, _file.Workbook.GetSheetAt(i)));
            }
        }
    }
}
