// Stand-in for GemBox.Spreadsheet (see ExcelFile.cs): worksheets, rows, columns, named ranges and
// frozen panes over NPOI's sheets. Indexes are zero-based, as in both libraries.

namespace GemBox.Spreadsheet
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using NPOI.SS.UserModel;
    using NPOI.SS.Util;

    public enum PanesState
    {
        Frozen
    }

    public enum PanePosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    /// <summary>
    /// Frozen panes: xSplit columns and ySplit rows stay in view, and the scrolling part starts at
    /// topLeftCell.
    /// </summary>
    public sealed class WorksheetPanes
    {
        public WorksheetPanes(PanesState state, int xSplit, int ySplit, string topLeftCell, PanePosition activePane)
        {
            State = state;
            XSplit = xSplit;
            YSplit = ySplit;
            TopLeftCell = topLeftCell;
            ActivePane = activePane;
        }

        public PanesState State { get; private set; }

        public int XSplit { get; private set; }

        public int YSplit { get; private set; }

        public string TopLeftCell { get; private set; }

        public PanePosition ActivePane { get; private set; }
    }

    public sealed class ExcelWorksheet
    {
        private readonly Dictionary<long, CellStyle> _styles = new Dictionary<long, CellStyle>();
        private WorksheetPanes _panes;

        internal ExcelWorksheet(ExcelFile file, ISheet sheet)
        {
            File = file;
            Sheet = sheet;
        }

        internal ExcelFile File { get; private set; }

        internal ISheet Sheet { get; private set; }

        internal int LastRowIndex
        {
            get { return File.Workbook.SpreadsheetVersion.LastRowIndex; }
        }

        internal int LastColumnIndex
        {
            get { return File.Workbook.SpreadsheetVersion.LastColumnIndex; }
        }

        internal IDictionary<long, CellStyle> Styles
        {
            get { return _styles; }
        }

        public CellRange Cells
        {
            get { return new CellRange(this, 0, 0, LastRowIndex, LastColumnIndex); }
        }

        public ExcelRowCollection Rows
        {
            get { return new ExcelRowCollection(this); }
        }

        public ExcelColumnCollection Columns
        {
            get { return new ExcelColumnCollection(this); }
        }

        public NamedRangeCollection NamedRanges
        {
            get { return new NamedRangeCollection(this); }
        }

        /// <summary>
        /// A sheet loaded from a file reports null here until Panes is set through this property,
        /// because the stub never reads a sheet's existing panes; GemBox instead reports the panes
        /// that the loaded file defines.
        /// </summary>
        public WorksheetPanes Panes
        {
            get
            {
                return _panes;
            }

            set
            {
                _panes = value;
                ApplyPanes(Sheet, value);
            }
        }

        /// <summary>
        /// The number of columns up to the last one used in any row.
        /// </summary>
        public int CalculateMaxUsedColumns()
        {
            var max = 0;

            foreach (IRow row in Sheet)
            {
                max = Math.Max(max, (int)row.LastCellNum);
            }

            return max;
        }

        internal static long Key(int row, int column)
        {
            return ((long)row << 16) | (uint)column;
        }

        /// <summary>
        /// NPOI is always asked for a freeze pane, and State and ActivePane are never passed on.
        /// GemBox, by contrast, keeps the pane state and active pane it is given in the saved file.
        /// </summary>
        internal static void ApplyPanes(ISheet sheet, WorksheetPanes panes)
        {
            if (panes == null)
            {
                return;
            }

            var topLeft = new CellReference(panes.TopLeftCell);
            sheet.CreateFreezePane(panes.XSplit, panes.YSplit, topLeft.Col, topLeft.Row);
        }

        internal CellStyle FindStyle(int row, int column)
        {
            CellStyle style;

            return _styles.TryGetValue(Key(row, column), out style) ? style : null;
        }

        internal CellStyle GetStyle(int row, int column)
        {
            var key = Key(row, column);
            CellStyle style;

            if (!_styles.TryGetValue(key, out style))
            {
                style = new CellStyle();
                _styles.Add(key, style);
            }

            return style;
        }

        internal void SetStyle(int row, int column, CellStyle style)
        {
            _styles[Key(row, column)] = style.Clone();
        }

        /// <summary>
        /// Inserts count copies of the source row (content and styles) before the row at index,
        /// moving that row and those below it down. The copies and the moved source row keep the
        /// source's formulas exactly as written; NPOI's adjustment of references to moved rows
        /// holds for every other cell.
        /// </summary>
        internal void InsertCopy(int index, int count, int source)
        {
            if (count <= 0)
            {
                return;
            }

            var sourceRow = Sheet.GetRow(source);
            var formulas = sourceRow == null
                ? new Dictionary<int, string>()
                : sourceRow.Cells.Where(c => c.CellType == CellType.Formula).ToDictionary(c => c.ColumnIndex, c => c.CellFormula);

            if (Sheet.PhysicalNumberOfRows > 0 && index <= Sheet.LastRowNum)
            {
                Sheet.ShiftRows(index, Sheet.LastRowNum, count, true, false);
            }

            var moved = _styles.Where(s => (int)(s.Key >> 16) >= index).ToList();

            foreach (var style in moved)
            {
                _styles.Remove(style.Key);
            }

            foreach (var style in moved)
            {
                _styles[style.Key + ((long)count << 16)] = style.Value;
            }

            if (source >= index)
            {
                source += count;
            }

            sourceRow = Sheet.GetRow(source);

            if (sourceRow == null)
            {
                return;
            }

            foreach (var formula in formulas)
            {
                sourceRow.GetCell(formula.Key).SetCellFormula(formula.Value);
            }

            for (var k = 0; k < count; k++)
            {
                var row = Sheet.CreateRow(index + k);
                row.Height = sourceRow.Height;

                foreach (var cell in sourceRow.Cells)
                {
                    var copy = row.CreateCell(cell.ColumnIndex);
                    copy.CellStyle = cell.CellStyle;

                    ExcelCell.CopyContent(cell, copy);

                    var style = FindStyle(source, cell.ColumnIndex);

                    if (style != null)
                    {
                        SetStyle(index + k, cell.ColumnIndex, style);
                    }
                }
            }
        }
    }

    public sealed class ExcelRowCollection
    {
        private readonly ExcelWorksheet _worksheet;

        internal ExcelRowCollection(ExcelWorksheet worksheet)
        {
            _worksheet = worksheet;
        }

        /// <summary>
        /// The number of rows up to the last one in use.
        /// </summary>
        public int Count
        {
            get { return _worksheet.Sheet.PhysicalNumberOfRows == 0 ? 0 : _worksheet.Sheet.LastRowNum + 1; }
        }

        public ExcelRow this[int index]
        {
            get { return new ExcelRow(_worksheet, index); }
        }

        /// <summary>
        /// "1" is row 0.
        /// </summary>
        public static int RowNameToIndex(string name)
        {
            var index = int.Parse(name, NumberStyles.None, CultureInfo.InvariantCulture) - 1;

            if (index < 0 || index > NPOI.SS.SpreadsheetVersion.EXCEL2007.LastRowIndex)
            {
                throw new ArgumentOutOfRangeException("name", name, "Not a row name.");
            }

            return index;
        }
    }

    public sealed class ExcelRow
    {
        private readonly ExcelWorksheet _worksheet;
        private readonly int _index;

        internal ExcelRow(ExcelWorksheet worksheet, int index)
        {
            _worksheet = worksheet;
            _index = index;
        }

        public CellRange Cells
        {
            get { return new CellRange(_worksheet, _index, 0, _index, _worksheet.LastColumnIndex); }
        }

        /// <summary>
        /// The cells from the first column up to the last one in use in this row.
        /// </summary>
        public IList<ExcelCell> AllocatedCells
        {
            get
            {
                var row = _worksheet.Sheet.GetRow(_index);
                var count = row == null ? 0 : Math.Max(0, (int)row.LastCellNum);

                return Enumerable.Range(0, count).Select(c => new ExcelCell(_worksheet, _index, c)).ToList();
            }
        }

        public void InsertCopy(int rowCount, ExcelRow sourceRow)
        {
            _worksheet.InsertCopy(_index, rowCount, sourceRow._index);
        }
    }

    public sealed class ExcelColumnCollection
    {
        private readonly ExcelWorksheet _worksheet;

        internal ExcelColumnCollection(ExcelWorksheet worksheet)
        {
            _worksheet = worksheet;
        }

        public ExcelColumn this[int index]
        {
            get { return new ExcelColumn(_worksheet, index); }
        }

        /// <summary>
        /// "A" is column 0, "AA" column 26.
        /// </summary>
        public static int ColumnNameToIndex(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length > 3 || !name.All(c => (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z')))
            {
                throw new ArgumentException("Not a column name.", "name");
            }

            var index = CellReference.ConvertColStringToIndex(name.ToUpperInvariant());

            if (index > NPOI.SS.SpreadsheetVersion.EXCEL2007.LastColumnIndex)
            {
                throw new ArgumentOutOfRangeException("name", name, "Not a column name.");
            }

            return index;
        }
    }

    public sealed class ExcelColumn
    {
        private const int MaxWidth = 255 * 256;

        private readonly ExcelWorksheet _worksheet;
        private readonly int _index;

        internal ExcelColumn(ExcelWorksheet worksheet, int index)
        {
            _worksheet = worksheet;
            _index = index;
        }

        /// <summary>
        /// In 1/256 of a character's width, at most 255 characters.
        /// </summary>
        public int Width
        {
            get { return (int)_worksheet.Sheet.GetColumnWidth(_index); }
            set { _worksheet.Sheet.SetColumnWidth(_index, Math.Max(0, Math.Min(MaxWidth, value))); }
        }

        public void AutoFit()
        {
            _worksheet.Sheet.AutoSizeColumn(_index);
        }
    }

    public sealed class NamedRange
    {
        internal NamedRange(string name, CellRange range)
        {
            Name = name;
            Range = range;
        }

        public string Name { get; private set; }

        public CellRange Range { get; private set; }
    }

    /// <summary>
    /// The workbook's names that refer to a block of cells on this worksheet.
    /// </summary>
    public sealed class NamedRangeCollection : IEnumerable<NamedRange>
    {
        private readonly List<NamedRange> _ranges = new List<NamedRange>();

        internal NamedRangeCollection(ExcelWorksheet worksheet)
        {
            var workbook = worksheet.File.Workbook;

            foreach (var name in workbook.GetAllNames())
            {
                if (name.IsFunctionName || string.IsNullOrEmpty(name.RefersToFormula))
                {
                    continue;
                }

                AreaReference area;

                try
                {
                    area = new AreaReference(name.RefersToFormula, workbook.SpreadsheetVersion);
                }
                catch (Exception)
                {
                    continue;
                }

                if (string.Equals(area.FirstCell.SheetName, worksheet.Sheet.SheetName, StringComparison.OrdinalIgnoreCase))
                {
                    _ranges.Add(new NamedRange(name.NameName, new CellRange(worksheet, area.FirstCell.Row, area.FirstCell.Col, area.LastCell.Row, area.LastCell.Col)));
                }
            }
        }

        /// <summary>
        /// The named range of that name, or null.
        /// </summary>
        public NamedRange this[string name]
        {
            get { return _ranges.Find(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<NamedRange> GetEnumerator()
        {
            return _ranges.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
