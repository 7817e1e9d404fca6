// Замена Infragistics.Excel (stubs/Infragistics): модель книги Excel (листы, строки, ячейки, колонки, формат
// ячеек: шрифт, рамки, заливка, ширина колонок в 1/256 символа). Запись настоящего .xls (BIFF8) передаётся NPOI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Infragistics.Excel
{
    public enum ExcelDefaultableBoolean { Default, True, False }
    public enum CellBorderLineStyle { Default, None, Thin, Medium, Dashed, Dotted, Thick, Double, Hair, MediumDashed, DashDot, MediumDashDot, DashDotDot, MediumDashDotDot, SlantedDashDot }
    public enum FillPatternStyle { Default, None, Solid, Gray50percent, Gray75percent, Gray25percent, Gray12percent, Gray6percent }
    public enum HorizontalCellAlignment { Default, General, Left, Center, Right, Fill, Justify, CenterAcrossSelection }
    public enum VerticalCellAlignment { Default, Top, Center, Bottom, Justify }
    public enum WorkbookFormat { Excel97To2003 }

    public interface IWorkbookFont
    {
        ExcelDefaultableBoolean Bold { get; set; }
        ExcelDefaultableBoolean Italic { get; set; }
        ExcelDefaultableBoolean Strikeout { get; set; }
        /// <summary>Высота шрифта в twips (1/20 пункта), -1 — не задана.</summary>
        int Height { get; set; }
        string Name { get; set; }
        Color Color { get; set; }
    }

    public interface IWorksheetCellFormat
    {
        IWorkbookFont Font { get; }
        CellBorderLineStyle BottomBorderStyle { get; set; }
        CellBorderLineStyle LeftBorderStyle { get; set; }
        CellBorderLineStyle RightBorderStyle { get; set; }
        CellBorderLineStyle TopBorderStyle { get; set; }
        FillPatternStyle FillPattern { get; set; }
        Color FillPatternForegroundColor { get; set; }
        Color FillPatternBackgroundColor { get; set; }
        string FormatString { get; set; }
        HorizontalCellAlignment Alignment { get; set; }
        VerticalCellAlignment VerticalAlignment { get; set; }
        ExcelDefaultableBoolean WrapText { get; set; }
    }

    internal class WorkbookFont : IWorkbookFont
    {
        public ExcelDefaultableBoolean Bold { get; set; }
        public ExcelDefaultableBoolean Italic { get; set; }
        public ExcelDefaultableBoolean Strikeout { get; set; }
        int height = -1;
        public int Height { get { return height; } set { height = value; } }
        public string Name { get; set; }
        public Color Color { get; set; }
    }

    /// <summary>Формат ячейки/строки/колонки; незаданные (Default) значения берутся с более общего уровня.</summary>
    internal class CellFormat : IWorksheetCellFormat
    {
        readonly WorkbookFont font = new WorkbookFont();
        public IWorkbookFont Font { get { return font; } }
        public CellBorderLineStyle BottomBorderStyle { get; set; }
        public CellBorderLineStyle LeftBorderStyle { get; set; }
        public CellBorderLineStyle RightBorderStyle { get; set; }
        public CellBorderLineStyle TopBorderStyle { get; set; }
        public FillPatternStyle FillPattern { get; set; }
        public Color FillPatternForegroundColor { get; set; }
        public Color FillPatternBackgroundColor { get; set; }
        public string FormatString { get; set; }
        public HorizontalCellAlignment Alignment { get; set; }
        public VerticalCellAlignment VerticalAlignment { get; set; }
        public ExcelDefaultableBoolean WrapText { get; set; }

        /// <summary>Слияние: значения this важнее значений fallback.</summary>
        internal CellFormat Over(CellFormat fallback)
        {
            if (fallback == null) return this;
            var r = new CellFormat();
            var f = fallback.font;
            r.font.Bold = font.Bold != ExcelDefaultableBoolean.Default ? font.Bold : f.Bold;
            r.font.Italic = font.Italic != ExcelDefaultableBoolean.Default ? font.Italic : f.Italic;
            r.font.Strikeout = font.Strikeout != ExcelDefaultableBoolean.Default ? font.Strikeout : f.Strikeout;
            r.font.Height = font.Height > 0 ? font.Height : f.Height;
            r.font.Name = font.Name ?? f.Name;
            r.font.Color = !font.Color.IsEmpty ? font.Color : f.Color;
            r.BottomBorderStyle = BottomBorderStyle != CellBorderLineStyle.Default ? BottomBorderStyle : fallback.BottomBorderStyle;
            r.LeftBorderStyle = LeftBorderStyle != CellBorderLineStyle.Default ? LeftBorderStyle : fallback.LeftBorderStyle;
            r.RightBorderStyle = RightBorderStyle != CellBorderLineStyle.Default ? RightBorderStyle : fallback.RightBorderStyle;
            r.TopBorderStyle = TopBorderStyle != CellBorderLineStyle.Default ? TopBorderStyle : fallback.TopBorderStyle;
            r.FillPattern = FillPattern != FillPatternStyle.Default ? FillPattern : fallback.FillPattern;
            r.FillPatternForegroundColor = !FillPatternForegroundColor.IsEmpty ? FillPatternForegroundColor : fallback.FillPatternForegroundColor;
            r.FillPatternBackgroundColor = !FillPatternBackgroundColor.IsEmpty ? FillPatternBackgroundColor : fallback.FillPatternBackgroundColor;
            r.FormatString = FormatString ?? fallback.FormatString;
            r.Alignment = Alignment != HorizontalCellAlignment.Default ? Alignment : fallback.Alignment;
            r.VerticalAlignment = VerticalAlignment != VerticalCellAlignment.Default ? VerticalAlignment : fallback.VerticalAlignment;
            r.WrapText = WrapText != ExcelDefaultableBoolean.Default ? WrapText : fallback.WrapText;
            return r;
        }

        internal string StyleKey(bool isDate)
        {
            return string.Join("|", font.Bold, font.Italic, font.Strikeout, font.Height, font.Name, font.Color.ToArgb(),
                BottomBorderStyle, LeftBorderStyle, RightBorderStyle, TopBorderStyle, FillPattern,
                FillPatternForegroundColor.ToArgb(), FillPatternBackgroundColor.ToArgb(), FormatString, Alignment, VerticalAlignment, WrapText, isDate);
        }
    }

    /// <summary>Книга Excel.</summary>
    public class Workbook
    {
        readonly WorksheetCollection worksheets;
        public Workbook() { worksheets = new WorksheetCollection(this); }
        /// <summary>
        /// The format argument is ignored, and Save always writes .xls (BIFF8); in Infragistics the
        /// format passed here sets the workbook's file format.
        /// </summary>
        public Workbook(WorkbookFormat format) : this() { }
        public WorksheetCollection Worksheets { get { return worksheets; } }
        /// <summary>Записывает книгу в файл .xls (BIFF8).</summary>
        public void Save(string fileName) { BIFF8Writer.WriteWorkbookToFile(this, fileName); }
        public void Save(Stream stream) { NpoiWriter.Write(this, stream); }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        readonly Workbook workbook;
        readonly List<Worksheet> items = new List<Worksheet>();
        internal WorksheetCollection(Workbook workbook) { this.workbook = workbook; }
        public int Count { get { return items.Count; } }
        public Worksheet this[int index] { get { return items[index]; } }
        public Worksheet this[string name]
        {
            get { foreach (var w in items) if (string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase)) return w; return null; }
        }
        /// <summary>
        /// The name is not validated or checked for duplicates here, unlike Infragistics, whose Add
        /// rejects invalid, over-long or repeated sheet names; in this stub such names are replaced
        /// only when the book is written.
        /// </summary>
        public Worksheet Add(string name)
        {
            var w = new Worksheet(workbook, name);
            items.Add(w);
            return w;
        }
        public void Remove(Worksheet w) { items.Remove(w); }
        public IEnumerator<Worksheet> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    /// <summary>Лист: строки и колонки создаются при первом обращении.</summary>
    public class Worksheet
    {
        readonly WorksheetRowCollection rows;
        readonly WorksheetColumnCollection columns;
        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook; Name = name;
            rows = new WorksheetRowCollection(this);
            columns = new WorksheetColumnCollection();
        }
        public Workbook Workbook { get; private set; }
        public string Name { get; set; }
        public WorksheetRowCollection Rows { get { return rows; } }
        public WorksheetColumnCollection Columns { get { return columns; } }
    }

    public class WorksheetRowCollection : IEnumerable<WorksheetRow>
    {
        readonly Worksheet sheet;
        internal readonly SortedDictionary<int, WorksheetRow> Items = new SortedDictionary<int, WorksheetRow>();
        internal WorksheetRowCollection(Worksheet sheet) { this.sheet = sheet; }
        public WorksheetRow this[int index]
        {
            get
            {
                if (index < 0 || index > 65535) throw new ArgumentOutOfRangeException("index");
                WorksheetRow r;
                if (!Items.TryGetValue(index, out r)) { r = new WorksheetRow(sheet, index); Items[index] = r; }
                return r;
            }
        }
        public int Count { get { return Items.Count; } }
        public IEnumerator<WorksheetRow> GetEnumerator() { return Items.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class WorksheetRow
    {
        readonly WorksheetCellCollection cells;
        internal readonly CellFormat Format = new CellFormat();
        internal WorksheetRow(Worksheet sheet, int index) { Worksheet = sheet; Index = index; cells = new WorksheetCellCollection(this); }
        public Worksheet Worksheet { get; private set; }
        public int Index { get; private set; }
        public WorksheetCellCollection Cells { get { return cells; } }
        public IWorksheetCellFormat CellFormat { get { return Format; } }
        /// <summary>Высота строки в twips (-1 — по умолчанию).</summary>
        public int Height { get; set; } = -1;
    }

    public class WorksheetCellCollection : IEnumerable<WorksheetCell>
    {
        readonly WorksheetRow row;
        internal readonly SortedDictionary<int, WorksheetCell> Items = new SortedDictionary<int, WorksheetCell>();
        internal WorksheetCellCollection(WorksheetRow row) { this.row = row; }
        public WorksheetCell this[int index]
        {
            get
            {
                if (index < 0 || index > 255) throw new ArgumentOutOfRangeException("index");
                WorksheetCell c;
                if (!Items.TryGetValue(index, out c)) { c = new WorksheetCell(row, index); Items[index] = c; }
                return c;
            }
        }
        public IEnumerator<WorksheetCell> GetEnumerator() { return Items.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class WorksheetCell
    {
        internal readonly CellFormat Format = new CellFormat();
        internal WorksheetCell(WorksheetRow row, int columnIndex) { Row = row; ColumnIndex = columnIndex; }
        internal WorksheetRow Row { get; private set; }
        public int RowIndex { get { return Row.Index; } }
        public int ColumnIndex { get; private set; }
        public Worksheet Worksheet { get { return Row.Worksheet; } }
        /// <summary>Значение: строка, число, дата, bool или null.</summary>
        public object Value { get; set; }
        public IWorksheetCellFormat CellFormat { get { return Format; } }
    }

    public class WorksheetColumnCollection : IEnumerable<WorksheetColumn>
    {
        internal readonly SortedDictionary<int, WorksheetColumn> Items = new SortedDictionary<int, WorksheetColumn>();
        public WorksheetColumn this[int index]
        {
            get
            {
                if (index < 0 || index > 255) throw new ArgumentOutOfRangeException("index");
                WorksheetColumn c;
                if (!Items.TryGetValue(index, out c)) { c = new WorksheetColumn(index); Items[index] = c; }
                return c;
            }
        }
        public IEnumerator<WorksheetColumn> GetEnumerator() { return Items.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class WorksheetColumn
    {
        internal readonly CellFormat Format = new CellFormat();
        internal WorksheetColumn(int index) { Index = index; Width = -1; }
        public int Index { get; private set; }
        /// <summary>Ширина в 1/256 ширины символа (-1 — по умолчанию).</summary>
        public int Width { get; set; }
        public bool Hidden { get; set; }
        public IWorksheetCellFormat CellFormat { get { return Format; } }
    }

    /// <summary>Запись книги в файл Excel 97-2003 (.xls).</summary>
    public class BIFF8Writer
    {
        public static void WriteWorkbookToFile(Workbook workbook, string fileName)
        {
            if (workbook == null) throw new ArgumentNullException("workbook");
            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                NpoiWriter.Write(workbook, fs);
        }
    }
}
