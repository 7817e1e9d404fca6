// Замена Infragistics.Excel (stubs/Infragistics): запись книги в .xls (BIFF8) через NPOI (HSSF).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NpoiBorder = NPOI.SS.UserModel.BorderStyle;
using NpoiFill = NPOI.SS.UserModel.FillPattern;

namespace Infragistics.Excel
{
    internal static class NpoiWriter
    {
        public static void Write(Workbook workbook, Stream stream)
        {
            var wb = new HSSFWorkbook();
            var styles = new Dictionary<string, ICellStyle>();
            var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Worksheet ws in workbook.Worksheets)
            {
                ISheet sheet = wb.CreateSheet(SheetName(ws.Name, usedNames));
                foreach (WorksheetColumn col in ws.Columns)
                {
                    if (col.Width >= 0) sheet.SetColumnWidth(col.Index, Math.Min(col.Width, 255 * 256));
                    if (col.Hidden) sheet.SetColumnHidden(col.Index, true);
                }
                foreach (WorksheetRow row in ws.Rows)
                {
                    IRow r = sheet.CreateRow(row.Index);
                    if (row.Height > 0) r.Height = (short)Math.Min(row.Height, short.MaxValue);
                    foreach (WorksheetCell cell in row.Cells)
                    {
                        ICell c = r.CreateCell(cell.ColumnIndex);
                        bool isDate = SetValue(c, cell.Value);
                        CellFormat colFormat = ws.Columns.Items.ContainsKey(cell.ColumnIndex) ? ws.Columns[cell.ColumnIndex].Format : null;
                        var fmt = cell.Format.Over(row.Format.Over(colFormat));
                        string key = fmt.StyleKey(isDate);
                        ICellStyle st;
                        if (!styles.TryGetValue(key, out st)) { st = CreateStyle(wb, fmt, isDate, cell.Value); styles[key] = st; }
                        c.CellStyle = st;
                    }
                }
            }
            if (wb.NumberOfSheets == 0) wb.CreateSheet("Sheet1");
            wb.Write(stream);
        }

        /// <summary>
        /// Names are not checked when a sheet is added, so invalid characters, names over 31
        /// characters and duplicates are only repaired here at write time, whereas Infragistics
        /// rejects such a name when the worksheet is added.
        /// </summary>
        static string SheetName(string name, HashSet<string> used)
        {
            if (string.IsNullOrEmpty(name)) name = "Sheet";
            foreach (char ch in new[] { '[', ']', ':', '*', '?', '/', '\\' }) name = name.Replace(ch, '_');
            if (name.Length > 31) name = name.Substring(0, 31);
            string n = name; int i = 1;
            while (used.Contains(n)) { string suffix = "(" + (++i) + ")"; n = (name.Length + suffix.Length > 31 ? name.Substring(0, 31 - suffix.Length) : name) + suffix; }
            used.Add(n);
            return n;
        }

        /// <summary>Записывает значение; true, если это дата.</summary>
        static bool SetValue(ICell c, object v)
        {
            if (v == null || v is DBNull) return false;
            if (v is string) { c.SetCellValue((string)v); return false; }
            if (v is bool) { c.SetCellValue((bool)v); return false; }
            if (v is DateTime) { c.SetCellValue((DateTime)v); return true; }
            if (v is byte || v is sbyte || v is short || v is ushort || v is int || v is uint || v is long || v is ulong
                || v is float || v is double || v is decimal)
            {
                c.SetCellValue(Convert.ToDouble(v));
                return false;
            }
            // Any other value type is written as its ToString text, whereas Infragistics rejects a
            // cell value of an unsupported type when it is assigned.
            c.SetCellValue(v.ToString());
            return false;
        }

        static ICellStyle CreateStyle(HSSFWorkbook wb, CellFormat f, bool isDate, object value)
        {
            ICellStyle st = wb.CreateCellStyle();
            var font = f.Font;
            if (font.Bold == ExcelDefaultableBoolean.True || font.Italic == ExcelDefaultableBoolean.True || font.Height > 0
                || !string.IsNullOrEmpty(font.Name) || !font.Color.IsEmpty || font.Strikeout == ExcelDefaultableBoolean.True)
            {
                IFont nf = wb.CreateFont();
                nf.IsBold = font.Bold == ExcelDefaultableBoolean.True;
                nf.IsItalic = font.Italic == ExcelDefaultableBoolean.True;
                nf.IsStrikeout = font.Strikeout == ExcelDefaultableBoolean.True;
                nf.FontHeight = font.Height > 0 ? Math.Min(font.Height, 8191) : 200;
                nf.FontName = string.IsNullOrEmpty(font.Name) ? "Arial" : font.Name;
                if (!font.Color.IsEmpty) nf.Color = ColorIndex(wb, font.Color);
                st.SetFont(nf);
            }
            st.BorderBottom = Border(f.BottomBorderStyle);
            st.BorderLeft = Border(f.LeftBorderStyle);
            st.BorderRight = Border(f.RightBorderStyle);
            st.BorderTop = Border(f.TopBorderStyle);
            if (f.FillPattern != FillPatternStyle.Default && f.FillPattern != FillPatternStyle.None)
            {
                st.FillPattern = Fill(f.FillPattern);
                st.FillForegroundColor = ColorIndex(wb, f.FillPatternForegroundColor.IsEmpty ? Color.Black : f.FillPatternForegroundColor);
                if (!f.FillPatternBackgroundColor.IsEmpty) st.FillBackgroundColor = ColorIndex(wb, f.FillPatternBackgroundColor);
            }
            string format = f.FormatString;
            if (format == null && isDate)
            {
                var d = (DateTime)value;
                format = d.TimeOfDay == TimeSpan.Zero ? "dd.mm.yyyy" : "dd.mm.yyyy hh:mm";
            }
            if (format != null) st.DataFormat = wb.CreateDataFormat().GetFormat(format);
            switch (f.Alignment)
            {
                case HorizontalCellAlignment.Left: st.Alignment = HorizontalAlignment.Left; break;
                case HorizontalCellAlignment.Center: st.Alignment = HorizontalAlignment.Center; break;
                case HorizontalCellAlignment.Right: st.Alignment = HorizontalAlignment.Right; break;
                case HorizontalCellAlignment.Justify: st.Alignment = HorizontalAlignment.Justify; break;
            }
            switch (f.VerticalAlignment)
            {
                case VerticalCellAlignment.Top: st.VerticalAlignment = VerticalAlignment.Top; break;
                case VerticalCellAlignment.Center: st.VerticalAlignment = VerticalAlignment.Center; break;
                case VerticalCellAlignment.Bottom: st.VerticalAlignment = VerticalAlignment.Bottom; break;
            }
            if (f.WrapText == ExcelDefaultableBoolean.True) st.WrapText = true;
            return st;
        }

        static short ColorIndex(HSSFWorkbook wb, Color c)
        {
            var pc = wb.GetCustomPalette().FindSimilarColor(c.R, c.G, c.B);
            return pc != null ? pc.Indexed : NPOI.HSSF.Util.HSSFColor.Black.Index;
        }

        static NpoiBorder Border(CellBorderLineStyle s)
        {
            switch (s)
            {
                case CellBorderLineStyle.Thin: return NpoiBorder.Thin;
                case CellBorderLineStyle.Medium: return NpoiBorder.Medium;
                case CellBorderLineStyle.Dashed: return NpoiBorder.Dashed;
                case CellBorderLineStyle.Dotted: return NpoiBorder.Dotted;
                case CellBorderLineStyle.Thick: return NpoiBorder.Thick;
                case CellBorderLineStyle.Double: return NpoiBorder.Double;
                case CellBorderLineStyle.Hair: return NpoiBorder.Hair;
                case CellBorderLineStyle.MediumDashed: return NpoiBorder.MediumDashed;
                case CellBorderLineStyle.DashDot: return NpoiBorder.DashDot;
                case CellBorderLineStyle.MediumDashDot: return NpoiBorder.MediumDashDot;
                case CellBorderLineStyle.DashDotDot: return NpoiBorder.DashDotDot;
                case CellBorderLineStyle.MediumDashDotDot: return NpoiBorder.MediumDashDotDot;
                case CellBorderLineStyle.SlantedDashDot: return NpoiBorder.SlantedDashDot;
                default: return NpoiBorder.None;
            }
        }

        static NpoiFill Fill(FillPatternStyle s)
        {
            switch (s)
            {
                case FillPatternStyle.Gray50percent: return NpoiFill.FineDots;
                case FillPatternStyle.Gray75percent: return NpoiFill.ThickHorizontalBands;
                case FillPatternStyle.Gray25percent: return NpoiFill.SparseDots;
                case FillPatternStyle.Gray12percent: return NpoiFill.LessDots;
                case FillPatternStyle.Gray6percent: return NpoiFill.LeastDots;
                default: return NpoiFill.SolidForeground;
            }
        }
    }
}
