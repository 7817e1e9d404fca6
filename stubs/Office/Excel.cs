// Замена Microsoft.Office.Interop.Excel (автоматизация Excel): приложение, книги, листы, ячейки.
// Книга держит значения ячеек в Infragistics.Excel.Workbook и при SaveAs записывает их в файл .xls.
// Открытая книга (Workbooks.Open) — файл на диске: его содержимое не читается, записи в ячейки
// попадают в файл только при SaveAs. Макросы (Run) не выполняются: вызов пишется в журнал приложения.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using IgWorkbook = Infragistics.Excel.Workbook;
using IgWorksheet = Infragistics.Excel.Worksheet;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Приложение Excel</summary>
    public class Application
    {
        private readonly Workbooks m_workbooks;

        public Application() { m_workbooks = new Workbooks(this); }

        public Workbooks Workbooks { get { return m_workbooks; } }

        public Workbook ActiveWorkbook { get; internal set; }

        /// <summary>Показ приложения: здесь только отметка в журнале с именем активной книги</summary>
        public bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; if (value && ActiveWorkbook != null) Trace.WriteLine("Excel: " + ActiveWorkbook.FullName); }
        }
        private bool m_visible;

        /// <summary>Список вызванных макросов (макросы VBA здесь не выполняются)</summary>
        public List<string> RunMacros = new List<string>();

        public object Run(object macro, params object[] args)
        {
            RunMacros.Add(Convert.ToString(macro));
            Trace.WriteLine("Excel: макрос " + macro + " не выполняется");
            return null;
        }

        public void Quit() { }
    }

    /// <summary>Класс приложения (new ApplicationClass())</summary>
    public class ApplicationClass : Application
    {
    }

    /// <summary>Книги приложения</summary>
    public class Workbooks
    {
        private readonly Application m_app;
        private readonly List<Workbook> m_items = new List<Workbook>();

        internal Workbooks(Application app) { m_app = app; }

        public int Count { get { return m_items.Count; } }

        /// <summary>Новая книга с одним листом (шаблон не поддерживается)</summary>
        public Workbook Add(object template)
        {
            return Register(new Workbook(m_app, null));
        }

        /// <summary>Открыть книгу из файла (остальные параметры Excel не используются)</summary>
        public Workbook Open(string filename, params object[] options)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("Файл не найден", filename);
            return Register(new Workbook(m_app, Path.GetFullPath(filename)));
        }

        private Workbook Register(Workbook book)
        {
            m_items.Add(book);
            m_app.ActiveWorkbook = book;
            return book;
        }
    }

    /// <summary>Книга</summary>
    public class Workbook
    {
        private readonly IgWorkbook m_book = new IgWorkbook();
        private readonly Sheets m_sheets;

        internal Workbook(Application app, string fullName)
        {
            Application = app;
            FullName = fullName ?? "Книга1";
            m_sheets = new Sheets(this);
            m_sheets.Add(m_book.Worksheets.Add("Лист1"));
        }

        public Application Application { get; private set; }
        public string FullName { get; private set; }
        public Sheets Worksheets { get { return m_sheets; } }
        public Sheets Sheets { get { return m_sheets; } }

        /// <summary>Сохранить книгу в файл .xls</summary>
        public void SaveAs(object filename, params object[] options)
        {
            string path = Path.GetFullPath(Convert.ToString(filename));
            m_book.Save(path);
            FullName = path;
        }

        public void Close(params object[] options) { }
    }

    /// <summary>Листы книги (нумерация с 1)</summary>
    public class Sheets
    {
        private readonly Workbook m_book;
        private readonly List<Worksheet> m_items = new List<Worksheet>();

        internal Sheets(Workbook book) { m_book = book; }

        internal void Add(IgWorksheet sheet) { m_items.Add(new Worksheet(sheet)); }

        public int Count { get { return m_items.Count; } }

        public object get_Item(object index)
        {
            if (index is string)
                return m_items.Find(w => w.Name == (string)index);
            return m_items[Convert.ToInt32(index) - 1];
        }

    }

    /// <summary>Лист</summary>
    public class Worksheet
    {
        private readonly IgWorksheet m_sheet;

        internal Worksheet(IgWorksheet sheet) { m_sheet = sheet; }

        public string Name { get { return m_sheet.Name; } set { m_sheet.Name = value; } }

        /// <summary>Ячейки листа: Cells[строка, колонка] (с 1)</summary>
        public Range Cells { get { return new Range(m_sheet, 0, 0); } }

        /// <summary>Ячейка по адресу вида "B3"</summary>
        public Range get_Range(object cell1, object cell2)
        {
            string address = Convert.ToString(cell1).Replace("$", "").Trim().ToUpperInvariant();
            int col = 0, i = 0;
            for (; i < address.Length && char.IsLetter(address[i]); i++)
                col = col * 26 + (address[i] - 'A' + 1);
            return new Range(m_sheet, int.Parse(address.Substring(i)) - 1, col - 1);
        }
    }

    /// <summary>Ячейка листа</summary>
    public class Range
    {
        private readonly IgWorksheet m_sheet;
        private readonly int m_row;
        private readonly int m_col;

        internal Range(IgWorksheet sheet, int row, int col) { m_sheet = sheet; m_row = row; m_col = col; }

        /// <summary>Ячейка относительно этой (строка и колонка с 1)</summary>
        public object this[object rowIndex, object columnIndex]
        {
            get { return new Range(m_sheet, m_row + Convert.ToInt32(rowIndex) - 1, m_col + Convert.ToInt32(columnIndex) - 1); }
        }

        public object Value2
        {
            get { return m_sheet.Rows[m_row].Cells[m_col].Value; }
            set { m_sheet.Rows[m_row].Cells[m_col].Value = value; }
        }

        public object Value { get { return Value2; } set { Value2 = value; } }
    }
}
