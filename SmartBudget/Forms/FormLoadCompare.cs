/*
 * Asks whether to load a data package, listing each setting that differs as three columns: name,
 * value in the package and current value. The prompt changes when the list is empty. Two
 * checkboxes, both checked by default, let the user choose to replace existing files and merge
 * local dictionaries. The caller checks for DialogResult.Yes and then reads ReplaceFiles and
 * MergeDictionaries.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Загрузка пакета данных: различия пакета и текущих настроек ({название, в пакете, текущее}),
    /// замена существующих файлов и объединение справочников. Да — загружать.
    /// </summary>
    public class FormLoadCompare : Form
    {
        private readonly CheckBox m_replaceFiles;
        private readonly CheckBox m_mergeDictionaries;

        public FormLoadCompare(string[][] diffRows)
        {
            Text = "Загрузка данных";
            Size = new Size(560, 300);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            list.Columns.Add("Параметр", 150);
            list.Columns.Add("В пакете", 180);
            list.Columns.Add("Текущее значение", 180);
            // The first element of each inner array becomes the item text under "Параметр", and
            // the following elements fill the next columns.
            foreach (var row in diffRows)
                list.Items.Add(new ListViewItem(row));
            var label = new Label { Dock = DockStyle.Top, Height = 30, TextAlign = ContentAlignment.MiddleLeft };
            // An empty array means the package was exported with the same settings, and only the
            // wording of the question changes.
            label.Text = diffRows.Length == 0
                             ? "Пакет выгружен с теми же настройками. Загрузить данные?"
                             : "Пакет выгружен с другими настройками. Загрузить данные?";
            m_replaceFiles = new CheckBox { Text = "Заменять существующие файлы", Checked = true, Dock = DockStyle.Bottom };
            m_mergeDictionaries = new CheckBox { Text = "Объединять локальные справочники", Checked = true, Dock = DockStyle.Bottom };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.RightToLeft };
            var no = new Button { Text = "Нет", DialogResult = DialogResult.No };
            var yes = new Button { Text = "Да", DialogResult = DialogResult.Yes };
            buttons.Controls.Add(no);
            buttons.Controls.Add(yes);
            // The list is added first so it fills whatever is left after the top label and the
            // bottom-docked controls. Those are docked in reverse order of adding: buttons at the
            // very bottom, then the replace checkbox, then the merge checkbox.
            Controls.Add(list);
            Controls.Add(label);
            Controls.Add(m_mergeDictionaries);
            Controls.Add(m_replaceFiles);
            Controls.Add(buttons);
            // Enter answers Yes and Esc answers No.
            AcceptButton = yes;
            CancelButton = no;
        }

        /// <summary>Заменять существующие файлы кэша</summary>
        public bool ReplaceFiles
        {
            get { return m_replaceFiles.Checked; }
        }

        /// <summary>Объединять локальные справочники (иначе заменять)</summary>
        public bool MergeDictionaries
        {
            get { return m_mergeDictionaries.Checked; }
        }
    }
}
