/*
 * Builds a small two-column sheet with the export helper, turns it into xlsx bytes, writes them to
 * a temporary file and loads that file into a fresh workbook, checking that every cell survives
 * the round trip.
 */
using System;
using System.IO;
using GemBox.Spreadsheet;
using Solvalix.Gemini.Infrastructure.Helpers;
using Xunit;

namespace Gemini.Tests.Web
{
    /// <summary>
    /// 007's ExcelHelper writes a workbook the way the exports do (GetExcel, cells, ExportExcelFile
    /// "xlsx"), and the item import reads the file back as AjaxItemsController does.
    /// </summary>
    public class ExcelExportTests
    {
        [Fact]
        public void An_exported_xlsx_reads_back_with_its_cell_values_through_the_import()
        {
            var excel = ExcelHelper.GetExcel();
            var ws = excel.Worksheets.Add("Items");
            ws.Cells[0, 0].Value = "Title";
            ws.Cells[0, 1].Value = "Estimate";
            ws.Cells[1, 0].Value = "Printer out of paper";
            ws.Cells[1, 1].Value = 90;
            // Row 2 is given no estimate, so its second cell stays empty and should read back as
            // null.
            ws.Cells[2, 0].Value = "Screen flickers";

            string contentType, extension;
            var data = ExcelHelper.ExportExcelFile(excel, "xlsx", out contentType, out extension);
            Assert.Equal("xlsx", extension);

            // A Guid in "N" format gives each run its own file name.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + extension);
            File.WriteAllBytes(path, data);
            try
            {
                var imported = ExcelHelper.GetExcel();
                imported.LoadXlsx(path, XlsxOptions.None);
                var sheet = imported.Worksheets[0];

                // Two columns are used, because the header fills both even though the last row
                // fills one.
                Assert.Equal(2, sheet.CalculateMaxUsedColumns());
                Assert.Equal(3, sheet.Rows.Count);
                Assert.Equal("Title", sheet.Rows[0].Cells[0].Value.ToString());
                Assert.Equal("Estimate", sheet.Rows[0].Cells[1].Value.ToString());
                Assert.Equal("Printer out of paper", sheet.Rows[1].Cells[0].Value.ToString());
                // The estimate is compared as text, so the check holds whatever numeric type the
                // load returns.
                Assert.Equal("90", sheet.Rows[1].Cells[1].Value.ToString());
                Assert.Equal("Screen flickers", sheet.Rows[2].Cells[0].Value.ToString());
                Assert.Null(sheet.Rows[2].Cells[1].Value);
            }
            finally
            {
                // Runs even when an assertion fails, so no temporary file is left behind.
                File.Delete(path);
            }
        }
    }
}
