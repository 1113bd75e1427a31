// Stand-in for GemBox.Spreadsheet (see ExcelFile.cs): cells and blocks of cells over NPOI's cells.
// Reading a cell that does not exist gives null and creates nothing; writing creates it.

namespace GemBox.Spreadsheet
{
    using System;
    using NPOI.SS.Formula;
    using NPOI.SS.UserModel;

    public sealed class CellRange
    {
        private readonly ExcelWorksheet _worksheet;
        private readonly int _firstRow;
        private readonly int _firstColumn;
        private readonly int _lastRow;
        private readonly int _lastColumn;

        internal CellRange(ExcelWorksheet worksheet, int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            _worksheet = worksheet;
            _firstRow = firstRow;
            _firstColumn = firstColumn;
            _lastRow = lastRow;
            _lastColumn = lastColumn;
        }

        public int FirstColumnIndex
        {
            get { return _firstColumn; }
        }

        /// <summary>
        /// Row and column relative to the first cell of the range.
        /// </summary>
        public ExcelCell this[int row, int column]
        {
            get { return new ExcelCell(_worksheet, _firstRow + row, _firstColumn + column); }
        }

        /// <summary>
        /// The index-th cell, counting along the rows.
        /// </summary>
        public ExcelCell this[int index]
        {
            get
            {
                var width = _lastColumn - _firstColumn + 1;

                return new ExcelCell(_worksheet, _firstRow + index / width, _firstColumn + index % width);
            }
        }

        /// <summary>
        /// The value of the first cell; setting it sets every cell of the range.
        /// </summary>
        public object Value
        {
            get
            {
                return this[0].Value;
            }

            set
            {
                ForEach(cell => cell.Value = value);
            }
        }

        /// <summary>
        /// The style of the first cell; setting it gives every cell of the range a copy.
        /// </summary>
        public CellStyle Style
        {
            get
            {
                return this[0].Style;
            }

            set
            {
                ForEach(cell => cell.Style = value);
            }
        }

        public CellRange GetSubrangeAbsolute(int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            return new CellRange(_worksheet, firstRow, firstColumn, lastRow, lastColumn);
        }

        private void ForEach(Action<ExcelCell> action)
        {
            for (var r = _firstRow; r <= _lastRow; r++)
            {
                for (var c = _firstColumn; c <= _lastColumn; c++)
                {
                    action(new ExcelCell(_worksheet, r, c));
                }
            }
        }
    }

    public sealed class ExcelCell
    {
        private const int MaxTextLength = 32767;

        private readonly ExcelWorksheet _worksheet;
        private readonly int _row;
        private readonly int _column;

        internal ExcelCell(ExcelWorksheet worksheet, int row, int column)
        {
            _worksheet = worksheet;
            _row = row;
            _column = column;
        }

        /// <summary>
        /// A string, double, bool or DateTime (a formula gives its last calculated value), or null
        /// when the cell is empty. Numbers of any type are stored as double; text longer than a cell
        /// can hold (32767 characters) is cut to fit.
        /// </summary>
        public object Value
        {
            get
            {
                var cell = Find();

                if (cell == null)
                {
                    return null;
                }

                switch (cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType)
                {
                    case CellType.String:
                        return cell.StringCellValue;
                    case CellType.Boolean:
                        return cell.BooleanCellValue;
                    case CellType.Numeric:
                        return DateUtil.IsCellDateFormatted(cell) ? (object)cell.DateCellValue : cell.NumericCellValue;
                    default:
                        return null;
                }
            }

            set
            {
                if (value == null)
                {
                    var existing = Find();

                    if (existing != null)
                    {
                        existing.SetBlank();
                    }

                    return;
                }

                var cell = Create();

                if (value is string)
                {
                    var text = (string)value;
                    cell.SetCellValue(text.Length > MaxTextLength ? text.Substring(0, MaxTextLength) : text);
                }
                else if (value is bool)
                {
                    cell.SetCellValue((bool)value);
                }
                else if (value is DateTime)
                {
                    cell.SetCellValue((DateTime)value);

                    if (!DateUtil.IsADateFormat(cell.CellStyle.DataFormat, cell.CellStyle.GetDataFormatString()))
                    {
                        Style.NumberFormat = "yyyy-mm-dd hh:mm:ss";
                    }
                }
                else if (value is double || value is float || value is decimal || value is int || value is long || value is short || value is byte || value is uint || value is ulong || value is ushort || value is sbyte)
                {
                    cell.SetCellValue(Convert.ToDouble(value));
                }
                else
                {
                    Value = value.ToString();
                }
            }
        }

        /// <summary>
        /// The formula with its leading "=", or null when the cell holds none. A formula that does not
        /// parse is not set, and the cell keeps its value.
        /// </summary>
        public string Formula
        {
            get
            {
                var cell = Find();

                return cell != null && cell.CellType == CellType.Formula ? "=" + cell.CellFormula : null;
            }

            set
            {
                if (value == null)
                {
                    var existing = Find();

                    if (existing != null && existing.CellType == CellType.Formula)
                    {
                        existing.SetCellFormula(null);
                    }

                    return;
                }

                try
                {
                    Create().SetCellFormula(value.StartsWith("=", StringComparison.Ordinal) ? value.Substring(1) : value);
                }
                catch (FormulaParseException)
                {
                }
            }
        }

        /// <summary>
        /// This cell's own style; setting it gives the cell a copy.
        /// </summary>
        public CellStyle Style
        {
            get { return _worksheet.GetStyle(_row, _column); }
            set { _worksheet.SetStyle(_row, _column, value); }
        }

        public ExcelHyperlink Hyperlink
        {
            get { return new ExcelHyperlink(this); }
        }

        internal ICell Find()
        {
            var row = _worksheet.Sheet.GetRow(_row);

            return row == null ? null : row.GetCell(_column);
        }

        internal ICell Create()
        {
            var row = _worksheet.Sheet.GetRow(_row) ?? _worksheet.Sheet.CreateRow(_row);

            return row.GetCell(_column) ?? row.CreateCell(_column);
        }

        internal void SetHyperlink(string location, bool isExternal)
        {
            var cell = Create();

            // NPOI adds a link beside the one the cell has, so the old one goes first.
            cell.RemoveHyperlink();

            if (location != null)
            {
                var link = _worksheet.File.Workbook.GetCreationHelper().CreateHyperlink(isExternal ? HyperlinkType.Url : HyperlinkType.Document);
                link.Address = location;
                cell.Hyperlink = link;
            }
        }

        /// <summary>
        /// The cell's value as it displays, using its number format; empty for an empty cell.
        /// </summary>
        internal static string DisplayText(ICell cell, DataFormatter formatter)
        {
            if (cell == null)
            {
                return string.Empty;
            }

            switch (cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType)
            {
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue ? "TRUE" : "FALSE";
                case CellType.Numeric:
                    return formatter.FormatRawCellContents(cell.NumericCellValue, cell.CellStyle.DataFormat, cell.CellStyle.GetDataFormatString());
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Copies the value or formula (as text) of one cell to another, in the same workbook or not.
        /// </summary>
        internal static void CopyContent(ICell from, ICell to)
        {
            switch (from.CellType)
            {
                case CellType.Formula:
                    try
                    {
                        to.SetCellFormula(from.CellFormula);
                    }
                    catch (FormulaParseException)
                    {
                    }

                    // On a formula cell this sets the last calculated value the formula keeps.
                    switch (from.CachedFormulaResultType)
                    {
                        case CellType.Numeric:
                            to.SetCellValue(from.NumericCellValue);
                            break;
                        case CellType.String:
                            to.SetCellValue(from.StringCellValue);
                            break;
                        case CellType.Boolean:
                            to.SetCellValue(from.BooleanCellValue);
                            break;
                    }

                    break;
                case CellType.Numeric:
                    to.SetCellValue(from.NumericCellValue);
                    break;
                case CellType.String:
                    to.SetCellValue(from.StringCellValue);
                    break;
                case CellType.Boolean:
                    to.SetCellValue(from.BooleanCellValue);
                    break;
                case CellType.Error:
                    to.SetCellErrorValue(from.ErrorCellValue);
                    break;
            }
        }
    }

    /// <summary>
    /// The link on a cell: an outside address (IsExternal) or a place in the workbook.
    /// </summary>
    public sealed class ExcelHyperlink
    {
        private readonly ExcelCell _cell;

        internal ExcelHyperlink(ExcelCell cell)
        {
            _cell = cell;
        }

        public string Location
        {
            get
            {
                var cell = _cell.Find();

                return cell == null || cell.Hyperlink == null ? null : cell.Hyperlink.Address;
            }

            set
            {
                _cell.SetHyperlink(value, IsExternal);
            }
        }

        public bool IsExternal
        {
            get
            {
                var cell = _cell.Find();

                return cell != null && cell.Hyperlink != null && cell.Hyperlink.Type == HyperlinkType.Url;
            }

            set
            {
                _cell.SetHyperlink(Location, value);
            }
        }
    }
}
