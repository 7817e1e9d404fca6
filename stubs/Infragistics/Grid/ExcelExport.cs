// Замена Infragistics UltraWinGrid.ExcelExport (stubs/Infragistics): UltraGridExcelExporter выводит видимые колонки
// (с заголовками) и строки грида, с дочерними строками и итогами, в лист Infragistics.Excel или в файл .xls.
using System;
using System.ComponentModel;
using System.Drawing;
using Infragistics.Excel;

namespace Infragistics.Win.UltraWinGrid.ExcelExport
{
    /// <summary>
    /// No export events are raised and grid appearances such as colours and fonts are not copied,
    /// unlike the Infragistics exporter, which raises events such as BeginExport and InitializeRow
    /// and carries the grid's appearance into the sheet.
    /// </summary>
    public class UltraGridExcelExporter : Component
    {
        public UltraGridExcelExporter() { }
        public UltraGridExcelExporter(IContainer container) : this() { if (container != null) container.Add(this); }

        /// <summary>Выводит грид в новую книгу и записывает её в файл .xls.</summary>
        public Workbook Export(UltraGrid grid, string fileName)
        {
            var wb = new Workbook();
            Export(grid, wb.Worksheets.Add("Sheet1"), 0, 0);
            BIFF8Writer.WriteWorkbookToFile(wb, fileName);
            return wb;
        }
        public Workbook Export(UltraGrid grid)
        {
            var wb = new Workbook();
            return Export(grid, wb.Worksheets.Add("Sheet1"), 0, 0);
        }
        public Workbook Export(UltraGrid grid, Workbook workbook)
        {
            return Export(grid, workbook.Worksheets.Add("Sheet" + (workbook.Worksheets.Count + 1)), 0, 0);
        }
        public Workbook Export(UltraGrid grid, Worksheet worksheet) { return Export(grid, worksheet, 0, 0); }

        /// <summary>Выводит грид в лист, начиная со строки startRow и колонки startColumn.</summary>
        public Workbook Export(UltraGrid grid, Worksheet worksheet, int startRow, int startColumn)
        {
            if (grid == null) throw new ArgumentNullException("grid");
            if (worksheet == null) throw new ArgumentNullException("worksheet");
            grid.UpdateData();
            int r = startRow;
            var band = grid.DisplayLayout.Bands[0];
            r = WriteHeader(worksheet, band, r, startColumn);
            foreach (UltraGridRow row in grid.Rows)
                if (!row.Hidden) r = WriteRow(worksheet, row, r, startColumn);
            // Only summaries of the first band are written, as one bold row after all data rows,
            // and summaries of child bands are dropped; only date columns keep their format.
            if (band.Summaries.Count > 0)
            {
                var cols = Visible(band);
                foreach (SummarySettings s in band.Summaries)
                {
                    int i = Array.IndexOf(cols, s.SummaryPositionColumn ?? s.SourceColumn);
                    if (i < 0) continue;
                    var cell = worksheet.Rows[r].Cells[startColumn + i];
                    object v = s.Value;
                    cell.Value = s.DisplayFormat == null || s.DisplayFormat == "{0}" ? v : s.SummaryText;
                    cell.CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                }
                r++;
            }
            return worksheet.Workbook;
        }

        static UltraGridColumn[] Visible(UltraGridBand band)
        {
            if (band.Columns.Count == 0) return new UltraGridColumn[0];
            return band.Columns[0].VisibleOrdered().ToArray();
        }

        static int WriteHeader(Worksheet ws, UltraGridBand band, int r, int c0)
        {
            var cols = Visible(band);
            for (int i = 0; i < cols.Length; i++)
            {
                var cell = ws.Rows[r].Cells[c0 + i];
                cell.Value = cols[i].Header.Caption;
                var f = cell.CellFormat;
                f.Font.Bold = ExcelDefaultableBoolean.True;
                f.BottomBorderStyle = f.TopBorderStyle = f.LeftBorderStyle = f.RightBorderStyle = CellBorderLineStyle.Thin;
                f.FillPattern = FillPatternStyle.Solid;
                f.FillPatternForegroundColor = Color.LightGray;
                var col = ws.Columns[c0 + i];
                int w = Math.Max(cols[i].Width, 40) * 256 / 7;
                if (col.Width < w) col.Width = Math.Min(w, 255 * 256);
            }
            return r + 1;
        }

        static int WriteRow(Worksheet ws, UltraGridRow row, int r, int c0)
        {
            var cols = Visible(row.Band);
            for (int i = 0; i < cols.Length; i++)
            {
                var gc = row.Cells[cols[i]];
                object v = gc.Value;
                if (v is DBNull) v = null;
                if (v != null && !(v is string) && !(v is DateTime) && !(v is bool) && !(v is IConvertible)) v = gc.Text;
                if (gc.IsCheckBox) v = UltraGridCell.ToBool(v);
                var cell = ws.Rows[r].Cells[c0 + i];
                cell.Value = v;
                var f = cell.CellFormat;
                f.BottomBorderStyle = f.TopBorderStyle = f.LeftBorderStyle = f.RightBorderStyle = CellBorderLineStyle.Thin;
                if (!string.IsNullOrEmpty(cols[i].Format) && v is DateTime) f.FormatString = ExcelDateFormat(cols[i].Format);
            }
            r++;
            var childBand = row.Band.ChildBand;
            if (childBand != null)
            {
                var children = row.ChildBands[0].Rows;
                if (children.Count > 0)
                {
                    r = WriteHeader(ws, childBand, r, c0 + 1);
                    foreach (UltraGridRow ch in children)
                        if (!ch.Hidden) r = WriteRow(ws, ch, r, c0 + 1);
                }
            }
            return r;
        }

        static string ExcelDateFormat(string netFormat)
        {
            if (netFormat.Length <= 1) return null;
            return netFormat.Replace("tt", "AM/PM").Replace("HH", "hh").Replace("H", "h");
        }
    }
}
