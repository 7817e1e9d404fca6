/*
 * One form serves two dialogs, chosen by the constructor. The totals dialog sums the numeric cells
 * of the checked columns over rows given as string arrays. The search dialog edits a caller's list
 * of search parameters in place. In totals mode, columns whose non-empty cells all parse as
 * numbers start checked, and totals are counted on Load and on each button press, going both to
 * the list view and to Totals. In search mode the form reads its starting state from searchParams
 * and, on Find, writes the user's choice back into the same arrays for the caller to read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace LanvoNo.SmartBudget.Settings
{
    /// <summary>
    /// Итоги по отмеченным колонкам таблицы (ReferFormMode.Total) и поиск по полю (ReferFormMode.Search)
    /// </summary>
    public class FormDocumentSettingsReferUtils : Form
    {
        private readonly ReferFormMode m_mode;
        /// <summary>
        /// Entry index 1 is the shown header, and index 2 is parsed as the cell position in each
        /// row array. This field is null in search mode.
        /// </summary>
        private readonly List<string[]> m_columns;
        /// <summary>
        /// Rows are null in search mode, as m_searchParams is in totals mode.
        /// </summary>
        private readonly List<string[]> m_rows;
        private readonly List<string[]> m_searchParams;
        private readonly CheckedListBox m_columnList = new CheckedListBox { Dock = DockStyle.Left, Width = 220, CheckOnClick = true };
        private readonly ListView m_totals = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        private readonly TextBox m_searchText = new TextBox { Width = 300 };
        private readonly ComboBox m_fields = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
        private readonly CheckBox m_up = new CheckBox { Text = "Искать вверх", AutoSize = true };
        private readonly CheckBox m_fromCurrent = new CheckBox { Text = "С текущей позиции", AutoSize = true };
        private readonly CheckBox m_whole = new CheckBox { Text = "Совпадение целиком", AutoSize = true };
        /// <summary>
        /// Not read from searchParams, so each opening starts at "=".
        /// </summary>
        private readonly CheckBox m_equal = new CheckBox { Text = "Равно (иначе — не равно)", AutoSize = true, Checked = true };

        /// <summary>Итоги: columns — {метка, заголовок, номер колонки, ключ}, rows — тексты ячеек строк</summary>
        public FormDocumentSettingsReferUtils(List<string[]> columns, List<string[]> rows)
        {
            m_mode = ReferFormMode.Total;
            m_columns = columns;
            m_rows = rows;
            Text = "Итоги";
            Size = new Size(560, 360);
            StartPosition = FormStartPosition.CenterParent;
            foreach (string[] column in columns)
                m_columnList.Items.Add(column[1], IsNumeric(int.Parse(column[2])));
            m_totals.Columns.Add("Колонка", 200);
            m_totals.Columns.Add("Итого", 150);
            m_totals.Columns.Add("Строк", 80);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            var close = new Button { Text = "Закрыть", DialogResult = DialogResult.Cancel };
            var count = new Button { Text = "Подсчитать" };
            buttons.Controls.AddRange(new Control[] { close, count });
            Controls.Add(m_totals);
            Controls.Add(m_columnList);
            Controls.Add(buttons);
            CancelButton = close;
            count.Click += (s, e) => CountTotals();
            // Counting on Load fills the list as soon as the form opens, using the initially
            // checked numeric columns.
            Load += (s, e) => CountTotals();
        }

        /// <summary>Поиск: searchParams[0] — {нажатая кнопка, вверх, с текущей, целиком, ...}, далее поля {заголовок, ключ, функция, текст}</summary>
        public FormDocumentSettingsReferUtils(ReferFormMode mode, List<string[]> searchParams, object owner)
        {
            m_mode = mode;
            m_searchParams = searchParams;
            Text = "Поиск";
            Size = new Size(360, 230);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // Index 0 holds the button and flags, so the field list starts at index 1.
            for (int i = 1; i < searchParams.Count; i++) m_fields.Items.Add(searchParams[i][0]);
            if (m_fields.Items.Count > 0) m_fields.SelectedIndex = 0;
            // The text comes from the first field, matching SelectedIndex 0 set just above.
            m_searchText.Text = searchParams.Count > 1 ? searchParams[1][3] : "";
            // Only "1" checks a box; any other value leaves it unchecked.
            m_up.Checked = searchParams[0][1] == "1";
            m_fromCurrent.Checked = searchParams[0][2] == "1";
            m_whole.Checked = searchParams[0][3] == "1";
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            var find = new Button { Text = "Найти", DialogResult = DialogResult.OK };
            panel.Controls.AddRange(new Control[] { m_fields, m_searchText, m_up, m_fromCurrent, m_whole, m_equal, find });
            Controls.Add(panel);
            AcceptButton = find;
            // Find carries DialogResult.OK, so after Search writes the parameters a modal form
            // closes with OK.
            find.Click += (s, e) => Search();
        }

        public ReferFormMode Mode { get { return m_mode; } }

        /// <summary>Итоги: {заголовок, сумма, число строк} по отмеченным колонкам</summary>
        public List<string[]> Totals { get; private set; }

        /// <summary>
        /// Ordinary and non-breaking spaces (group separators) are stripped and a comma becomes a
        /// point before the invariant parse. For example, "1 234,50" becomes "1234.50", which gives
        /// 1234.50. "1,234.5" turns into "1.234.5" and fails, and null is treated as empty and
        /// fails.
        /// </summary>
        private static bool TryNumber(string text, out decimal value)
        {
            return decimal.TryParse((text ?? "").Replace(" ", "").Replace("\u00A0", "").Replace(',', '.'),
                                    NumberStyles.Number, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Empty cells are skipped, but a single non-numeric cell rejects the column, and a column
        /// with no filled cells is rejected too. For example, {"10", "", "x"} gives false, {"", ""}
        /// gives false, and {"1,5", "2"} gives true.
        /// </summary>
        private bool IsNumeric(int column)
        {
            decimal value;
            bool any = false;
            foreach (string[] row in m_rows)
            {
                if (string.IsNullOrEmpty(row[column])) continue;
                if (!TryNumber(row[column], out value)) return false;
                any = true;
            }
            return any;
        }

        /// <summary>Подсчет итогов отмеченных колонок</summary>
        public void CountTotals()
        {
            // Totals is replaced on every count, so it always matches the list view.
            Totals = new List<string[]>();
            m_totals.Items.Clear();
            // CheckedIndices line up with m_columns because the items were added in the same
            // order.
            foreach (int index in m_columnList.CheckedIndices)
            {
                int column = int.Parse(m_columns[index][2]);
                decimal sum = 0, value;
                int count = 0;
                foreach (string[] row in m_rows)
                    if (TryNumber(row[column], out value)) { sum += value; count++; }
                // The sum is formatted with ru-RU N2, so 15.5 is shown as "15,50" and 1234.5 as "1
                // 234,50". TryNumber can read that form back.
                var total = new[] { m_columns[index][1], sum.ToString("N2", CultureInfo.GetCultureInfo("ru-RU")), count.ToString() };
                Totals.Add(total);
                m_totals.Items.Add(new ListViewItem(total));
            }
        }

        /// <summary>
        /// Stores searchButton as the pressed button and the flags as "1" or "0", then writes the
        /// relation ("=" or "&lt;&gt;") and the text into the selected field's array.
        /// </summary>
        private void Search()
        {
            m_searchParams[0][0] = "searchButton";
            m_searchParams[0][1] = m_up.Checked ? "1" : "0";
            m_searchParams[0][2] = m_fromCurrent.Checked ? "1" : "0";
            m_searchParams[0][3] = m_whole.Checked ? "1" : "0";
            string[] field = m_searchParams[m_fields.SelectedIndex + 1];
            field[2] = m_equal.Checked ? "=" : "<>";
            field[3] = m_searchText.Text;
            // The chosen field's array is also placed at index 1, so the caller finds it first.
            // For example, with fields at indices 1 to 3, choosing the third puts params[3] into
            // slot 1 as well, so both slots hold the same array and the former first field drops
            // out of the list.
            if (m_fields.SelectedIndex + 1 != 1) m_searchParams[1] = field;
        }
    }
}
