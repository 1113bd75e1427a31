// Stand-in for GemBox.Spreadsheet (see ExcelFile.cs): cell styles. A CellStyle records only what
// the caller sets; when the workbook is saved or exported, StyleWriter lays those settings over
// the style the cell has in NPOI, sharing one NPOI style among cells that end up alike (a workbook
// holds a limited number of styles). Colours are exact in .xlsx and the nearest palette colour in .xls.

namespace GemBox.Spreadsheet
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Text;
    using NPOI.HSSF.UserModel;
    using NPOI.SS.UserModel;
    using NPOI.XSSF.UserModel;

    /// <summary>
    /// This stub knows only None, Solid and DarkVertical. GemBox's FillPatternStyle also has the
    /// gray patterns and other hatched patterns.
    /// </summary>
    public enum FillPatternStyle
    {
        None,
        Solid,
        DarkVertical
    }

    /// <summary>
    /// Only None and Thin exist here, and ApplyTo and ToCss give no line for every value but Thin.
    /// GemBox's LineStyle also has Medium, Thick, Double, dashed, dotted and other line styles.
    /// </summary>
    public enum LineStyle
    {
        None,
        Thin
    }

    /// <summary>
    /// This stub has only the four outer sides, and SetBorders looks at no other bits. GemBox's
    /// MultipleBorders also has diagonal and inside flags.
    /// </summary>
    [Flags]
    public enum MultipleBorders
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Left = 4,
        Right = 8,
        Outside = Top | Bottom | Left | Right
    }

    /// <summary>
    /// Only None and Single exist here. GemBox also offers Double and the accounting underlines.
    /// </summary>
    public enum UnderlineStyle
    {
        None,
        Single
    }

    /// <summary>
    /// Only these four values exist here. GemBox's HorizontalAlignmentStyle also has Fill, Justify,
    /// CenterAcross and Distributed.
    /// </summary>
    public enum HorizontalAlignmentStyle
    {
        General,
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Only these three values exist here. GemBox's VerticalAlignmentStyle also has Justify and
    /// Distributed.
    /// </summary>
    public enum VerticalAlignmentStyle
    {
        Top,
        Center,
        Bottom
    }

    /// <summary>
    /// Here a font holds only weight, colour and underline. GemBox's ExcelFont also has name, size,
    /// italic, strikeout and script position.
    /// </summary>
    public sealed class ExcelFont
    {
        public const int NormalWeight = 400;

        public const int BoldWeight = 700;

        internal int? WeightValue;
        internal Color? ColorValue;
        internal UnderlineStyle? UnderlineValue;

        public int Weight
        {
            get { return WeightValue ?? NormalWeight; }
            set { WeightValue = value; }
        }

        public Color Color
        {
            get { return ColorValue ?? Color.Black; }
            set { ColorValue = value; }
        }

        public UnderlineStyle UnderlineStyle
        {
            get { return UnderlineValue ?? UnderlineStyle.None; }
            set { UnderlineValue = value; }
        }
    }

    public sealed class ExcelFillPattern
    {
        internal FillPatternStyle? Style;
        internal Color BackgroundColor;
        internal Color PatternColor;

        public void SetPattern(FillPatternStyle patternStyle, Color backgroundColor, Color patternColor)
        {
            Style = patternStyle;
            BackgroundColor = backgroundColor;
            PatternColor = patternColor;
        }
    }

    public sealed class CellBorders
    {
        internal readonly SortedDictionary<MultipleBorders, KeyValuePair<Color, LineStyle>> Sides = new SortedDictionary<MultipleBorders, KeyValuePair<Color, LineStyle>>();

        public void SetBorders(MultipleBorders multipleBorders, Color lineColor, LineStyle lineStyle)
        {
            foreach (var side in new[] { MultipleBorders.Top, MultipleBorders.Bottom, MultipleBorders.Left, MultipleBorders.Right })
            {
                if ((multipleBorders & side) != 0)
                {
                    Sides[side] = new KeyValuePair<Color, LineStyle>(lineColor, lineStyle);
                }
            }
        }
    }

    /// <summary>
    /// This CellStyle covers only font, fill, borders, alignment and number format. GemBox's
    /// CellStyle also has settings such as wrap text, rotation, indent and cell protection, which
    /// this stub does not have.
    /// </summary>
    public sealed class CellStyle
    {
        private HorizontalAlignmentStyle? _horizontalAlignment;
        private VerticalAlignmentStyle? _verticalAlignment;

        public CellStyle()
        {
            Font = new ExcelFont();
            FillPattern = new ExcelFillPattern();
            Borders = new CellBorders();
        }

        public ExcelFont Font { get; private set; }

        public ExcelFillPattern FillPattern { get; private set; }

        public CellBorders Borders { get; private set; }

        public HorizontalAlignmentStyle HorizontalAlignment
        {
            get { return _horizontalAlignment ?? HorizontalAlignmentStyle.General; }
            set { _horizontalAlignment = value; }
        }

        public VerticalAlignmentStyle VerticalAlignment
        {
            get { return _verticalAlignment ?? VerticalAlignmentStyle.Bottom; }
            set { _verticalAlignment = value; }
        }

        public string NumberFormat { get; set; }

        /// <summary>
        /// Names every setting made, so that equal settings share one NPOI style.
        /// </summary>
        internal string Key
        {
            get
            {
                var key = new StringBuilder();

                key.Append(Font.WeightValue).Append('|').Append(Font.ColorValue.HasValue ? Font.ColorValue.Value.ToArgb().ToString(CultureInfo.InvariantCulture) : string.Empty);
                key.Append('|').Append(Font.UnderlineValue).Append('|').Append(FillPattern.Style);
                key.Append('|').Append(FillPattern.BackgroundColor.ToArgb()).Append('|').Append(FillPattern.PatternColor.ToArgb());

                foreach (var side in Borders.Sides)
                {
                    key.Append('|').Append(side.Key).Append(side.Value.Key.ToArgb()).Append(side.Value.Value);
                }

                return key.Append('|').Append(_horizontalAlignment).Append('|').Append(_verticalAlignment).Append('|').Append(NumberFormat).ToString();
            }
        }

        internal CellStyle Clone()
        {
            var copy = new CellStyle
            {
                _horizontalAlignment = _horizontalAlignment,
                _verticalAlignment = _verticalAlignment,
                NumberFormat = NumberFormat
            };

            copy.Font.WeightValue = Font.WeightValue;
            copy.Font.ColorValue = Font.ColorValue;
            copy.Font.UnderlineValue = Font.UnderlineValue;
            copy.FillPattern.Style = FillPattern.Style;
            copy.FillPattern.BackgroundColor = FillPattern.BackgroundColor;
            copy.FillPattern.PatternColor = FillPattern.PatternColor;

            foreach (var side in Borders.Sides)
            {
                copy.Borders.Sides[side.Key] = side.Value;
            }

            return copy;
        }

        /// <summary>
        /// The settings made, as inline CSS for the HTML export.
        /// </summary>
        internal string ToCss()
        {
            var css = new StringBuilder();

            if (Font.WeightValue.HasValue)
            {
                css.AppendFormat(CultureInfo.InvariantCulture, "font-weight: {0}; ", Font.WeightValue.Value);
            }

            if (Font.ColorValue.HasValue)
            {
                css.AppendFormat("color: {0}; ", Html(Font.ColorValue.Value));
            }

            if (Font.UnderlineValue == UnderlineStyle.Single)
            {
                css.Append("text-decoration: underline; ");
            }

            if (FillPattern.Style.HasValue && FillPattern.Style != FillPatternStyle.None)
            {
                css.AppendFormat("background-color: {0}; ", Html(FillPattern.BackgroundColor));
            }

            foreach (var side in Borders.Sides)
            {
                css.AppendFormat("border-{0}: {1} {2}; ", side.Key.ToString().ToLowerInvariant(), side.Value.Value == LineStyle.Thin ? "1px solid" : "none", Html(side.Value.Key));
            }

            if (_horizontalAlignment.HasValue && _horizontalAlignment != HorizontalAlignmentStyle.General)
            {
                css.AppendFormat("text-align: {0}; ", _horizontalAlignment.Value.ToString().ToLowerInvariant());
            }

            if (_verticalAlignment.HasValue)
            {
                css.AppendFormat("vertical-align: {0}; ", _verticalAlignment == VerticalAlignmentStyle.Center ? "middle" : _verticalAlignment.Value.ToString().ToLowerInvariant());
            }

            return css.ToString().TrimEnd();
        }

        internal void ApplyTo(ICellStyle style, IWorkbook workbook, IFont baseFont)
        {
            if (Font.WeightValue.HasValue || Font.ColorValue.HasValue || Font.UnderlineValue.HasValue)
            {
                var font = workbook.CreateFont();
                font.FontName = baseFont.FontName;
                font.FontHeight = baseFont.FontHeight;
                font.IsItalic = baseFont.IsItalic;
                font.IsBold = Font.WeightValue.HasValue ? Font.WeightValue.Value >= ExcelFont.BoldWeight : baseFont.IsBold;
                font.Underline = Font.UnderlineValue.HasValue ? (Font.UnderlineValue == UnderlineStyle.Single ? FontUnderlineType.Single : FontUnderlineType.None) : baseFont.Underline;
                font.Color = baseFont.Color;

                if (Font.ColorValue.HasValue)
                {
                    var xssfFont = font as XSSFFont;

                    if (xssfFont != null)
                    {
                        xssfFont.SetColor(ToXssf(Font.ColorValue.Value));
                    }
                    else
                    {
                        font.Color = ToPalette(workbook, Font.ColorValue.Value);
                    }
                }

                style.SetFont(font);
            }

            if (FillPattern.Style.HasValue)
            {
                var solid = FillPattern.Style == FillPatternStyle.Solid;

                style.FillPattern = FillPattern.Style == FillPatternStyle.None ? NPOI.SS.UserModel.FillPattern.NoFill : solid ? NPOI.SS.UserModel.FillPattern.SolidForeground : NPOI.SS.UserModel.FillPattern.ThickVerticalBands;
                SetFillColors(style, workbook, solid ? FillPattern.BackgroundColor : FillPattern.PatternColor, FillPattern.BackgroundColor);
            }

            foreach (var side in Borders.Sides)
            {
                SetBorder(style, workbook, side.Key, side.Value.Key, side.Value.Value == LineStyle.Thin ? BorderStyle.Thin : BorderStyle.None);
            }

            if (_horizontalAlignment.HasValue)
            {
                style.Alignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), _horizontalAlignment.Value.ToString());
            }

            if (_verticalAlignment.HasValue)
            {
                style.VerticalAlignment = (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), _verticalAlignment.Value.ToString());
            }

            if (NumberFormat != null)
            {
                style.DataFormat = workbook.CreateDataFormat().GetFormat(NumberFormat);
            }
        }

        private static void SetFillColors(ICellStyle style, IWorkbook workbook, Color foreground, Color background)
        {
            var xssfStyle = style as XSSFCellStyle;

            if (xssfStyle != null)
            {
                xssfStyle.SetFillForegroundColor(ToXssf(foreground));
                xssfStyle.SetFillBackgroundColor(ToXssf(background));
            }
            else
            {
                style.FillForegroundColor = ToPalette(workbook, foreground);
                style.FillBackgroundColor = ToPalette(workbook, background);
            }
        }

        private static void SetBorder(ICellStyle style, IWorkbook workbook, MultipleBorders side, Color color, BorderStyle line)
        {
            var xssfStyle = style as XSSFCellStyle;
            var index = xssfStyle == null ? ToPalette(workbook, color) : (short)0;

            switch (side)
            {
                case MultipleBorders.Top:
                    style.BorderTop = line;
                    if (xssfStyle != null) xssfStyle.SetTopBorderColor(ToXssf(color)); else style.TopBorderColor = index;
                    break;
                case MultipleBorders.Bottom:
                    style.BorderBottom = line;
                    if (xssfStyle != null) xssfStyle.SetBottomBorderColor(ToXssf(color)); else style.BottomBorderColor = index;
                    break;
                case MultipleBorders.Left:
                    style.BorderLeft = line;
                    if (xssfStyle != null) xssfStyle.SetLeftBorderColor(ToXssf(color)); else style.LeftBorderColor = index;
                    break;
                case MultipleBorders.Right:
                    style.BorderRight = line;
                    if (xssfStyle != null) xssfStyle.SetRightBorderColor(ToXssf(color)); else style.RightBorderColor = index;
                    break;
            }
        }

        private static XSSFColor ToXssf(Color color)
        {
            return new XSSFColor(new[] { color.R, color.G, color.B });
        }

        private static short ToPalette(IWorkbook workbook, Color color)
        {
            return ((HSSFWorkbook)workbook).GetCustomPalette().FindSimilarColor(color.R, color.G, color.B).Indexed;
        }

        private static string Html(Color color)
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:x2}{1:x2}{2:x2}", color.R, color.G, color.B);
        }
    }

    /// <summary>
    /// Lays the CellStyle settings of every worksheet over the cells' NPOI styles in a workbook whose
    /// sheets are in the same order.
    /// </summary>
    internal static class StyleWriter
    {
        public static void Apply(IWorkbook workbook, ExcelWorksheetCollection worksheets)
        {
            var made = new Dictionary<string, ICellStyle>();
            var index = 0;

            foreach (var worksheet in worksheets)
            {
                var sheet = workbook.GetSheetAt(index++);

                foreach (var entry in worksheet.Styles)
                {
                    var rowIndex = (int)(entry.Key >> 16);
                    var row = sheet.GetRow(rowIndex) ?? sheet.CreateRow(rowIndex);
                    var columnIndex = (int)(entry.Key & 0xFFFF);
                    var cell = row.GetCell(columnIndex) ?? row.CreateCell(columnIndex);
                    var baseStyle = cell.CellStyle;
                    var key = baseStyle.Index.ToString(CultureInfo.InvariantCulture) + "|" + entry.Value.Key;
                    ICellStyle style;

                    if (!made.TryGetValue(key, out style))
                    {
                        style = workbook.CreateCellStyle();
                        style.CloneStyleFrom(baseStyle);
                        entry.Value.ApplyTo(style, workbook, baseStyle.GetFont(workbook));
                        made.Add(key, style);
                    }

                    cell.CellStyle = style;
                }
            }
        }
    }
}
